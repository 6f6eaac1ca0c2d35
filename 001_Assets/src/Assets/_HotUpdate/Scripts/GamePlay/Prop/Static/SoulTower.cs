/*
 * Turns a tower into a hub for nearby craft barracks. When a servant of a hooked barrack starts
 * reviving, a soul object is spawned that orbits the tower, adds an attack buff and widens its
 * laser. When the servant comes back, the soul is removed, and three seconds later so are its
 * bonuses. Barracks are hooked and unhooked through build, removal, range-change and establish
 * events, and cachedBarrack keeps each one subscribed only once. Card buffs on the tower change
 * counters that the revive handlers and OnSpawnAtkProp read, while AbsorbSoul moves the souls
 * every frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Framework.Physics;
using Framework.Sound;
using MEC;
using PathologicalGames;
using Sirenix.OdinInspector;
using Thinksquirrel.CShake;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

public class SoulTower:MonoBehaviour
{
    public int atkActionId;

    public GameObject soulObj;
    
    public float incDmgScale = 1f;

    public int maxSoulCount;

    public Vector3 soulOffset;

    public float initLaserWidthOffset;

    public float laserWidthOffset;

    public float soulMoveSpd = 3f;

    public float ancestorDuration;

    public float atkSpdDuration;

    public float soulRotateSpd;

    public float atkGainSoulDuration = 8f;

    public GameObject bulletTrail;
    
    public GameObject bulletTrailWithAoeDmg;
    
    /// <summary>
    /// Servants of hooked barracks that have begun reviving but not yet revived; it is compared
    /// with maxSoulCount to decide whether a revive gets or frees a soul.
    /// </summary>
    private int revivingCount;
    
    /// <summary>
    /// Souls already orbiting; delayMoveSoulObjs holds new souls for their first 0.8 s, and
    /// atkGainSoulObjs holds souls won from attacks.
    /// </summary>
    private List<GameObject> soulObjs = new List<GameObject>();
    
    private List<GameObject>  delayMoveSoulObjs = new List<GameObject>();
    
    private List<GameObject> atkGainSoulObjs = new List<GameObject>();
    
    /// <summary>
    /// Barracks whose events and servants' deadly-damage events are currently subscribed.
    /// </summary>
    private HashSet<CraftBarrack> cachedBarrack = new HashSet<CraftBarrack>();

    /// <summary>
    /// All three lists count toward the maxSoulCount cap.
    /// </summary>
    private int SoulCount => soulObjs.Count + delayMoveSoulObjs.Count + atkGainSoulObjs.Count;

    private Building building;

    private AIController ai;

    private BuffComponent buffComp;

    private FBuff atkOffsetBf;

    private FBuff laserWidthBf;
    
    private AIActionSpineAttack atkAction;

    private int reflectNum;
    private FBuff laserReflectBf;

    private FBuff delayDieBf;
    
    private FBuff laserRangeDmgBf;

    private FBuff allyReviveAtkSpdBf;

    private int ancestorCount;

    private float atkGainSoulPsblt;
    
    private void Awake()
    {
        if (!building)
        {
            building = GetComponent<Building>();
        }

        if (!ai)
        {
            ai = GetComponent<AIController>();
        }

        if (!buffComp)
        {
            buffComp = GetComponent<BuffComponent>();
        }

        if (buffComp)
        {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }

        // Buff templates that card buffs change in place. delayDie starts at zero duration, so it
        // is not applied until a card adds time.
        delayDieBf = new FBuff()
        {
            id = EBuffId.basebf_delayDie,
            duration = 0f
        };
        
        laserReflectBf = new FBuff()
        {
            id = EBuffId.atkprpbf_laserReflectCountOffset,
        };
        
        laserRangeDmgBf = new FBuff()
        {
            id = EBuffId.atkprpbf_attenuOffset,
        };

        allyReviveAtkSpdBf = new FBuff()
        {
            id = EBuffId.basebf_atkSpdOffset,
            duration = atkSpdDuration,
            distinguishSender = true,
            distinguishSenderId = true,
            stackType = FBuff.StackType.discardOld
        };
        
        atkOffsetBf = new FBuff()
        {
            id = EBuffId.basebf_atkPctgOffset,
            val = incDmgScale,
            duration = 999f
        };
        
        laserWidthBf = new FBuff()
        {
            id = EBuffId.atkprpbf_laserWidthOffset,
            val = initLaserWidthOffset,
            duration = 999f
        };
        
        // BuildManager is a singleton that outlives this tower, so these two handlers are removed
        // again in OnDestroy.
        building.OnEstablished += OnEstablished;
        building.OnUnestablished += OnUnestablished;
        BuildManager.Instance.OnConfirmBuild += OnConfirmBuild;
        BuildManager.Instance.OnRemoveBuild += OnRemoveBd;
        ai.OnModRange += OnModRange;

        atkAction = ai.GetActionById(atkActionId) as AIActionSpineAttack;
        atkAction.OnSpawnAtkProp += OnSpawnAtkProp;
    }
    
    private void OnEnable()
    {
        // Restarted on every enable and tied to this GameObject; the lists below are emptied so
        // souls left over from an earlier life are despawned.
        Timing.RunCoroutine(AbsorbSoul().CancelWith(gameObject));
        
        revivingCount = 0;
        
        foreach (var so in soulObjs)
        {
            GameManager.Instance.Despawn(so.transform);
        }
        soulObjs.Clear();
        
        foreach (var so in delayMoveSoulObjs)
        {
            GameManager.Instance.Despawn(so.transform);
        }
        delayMoveSoulObjs.Clear();
        
        foreach (var so in atkGainSoulObjs)
        {
            GameManager.Instance.Despawn(so.transform);
        }
        atkGainSoulObjs.Clear();
    }

    private void OnDestroy()
    {
        BuildManager.Instance.OnConfirmBuild -= OnConfirmBuild;
        BuildManager.Instance.OnRemoveBuild -= OnRemoveBd;
    }

    /// <summary>
    /// With chance atkGainSoulPsblt and room under the cap, an attack spawns an extra soul that
    /// adds the attack buff and removes it again after atkGainSoulDuration.
    /// </summary>
    private void OnSpawnAtkProp(AttackProp atkProp)
    {
        if (atkGainSoulPsblt > 0f && Random.value < atkGainSoulPsblt && SoulCount < maxSoulCount)
        {
            buffComp.AddBuff(atkOffsetBf);

            var tf = GameManager.Instance.Spawn(soulObj, transform.position, transform);
            atkGainSoulObjs.Add(tf.gameObject);

            UpdateEx.DelayRun(atkGainSoulDuration, () =>
            {
                // The delayed removal takes whichever attack-gained soul is oldest at that moment
                // and does nothing if OnBeginRevive already emptied the list.
                if (atkGainSoulObjs.Count == 0)
                {
                    return;
                }
                GameManager.Instance.Despawn(atkGainSoulObjs[0].transform);
                atkGainSoulObjs.RemoveAt(0);

                buffComp.RemoveBuff(atkOffsetBf);
            });
        }
        
        atkProp.AtkPropModBuffList.Add(laserWidthBf);
        // Integer division: 5 souls with reflectNum 2 gives 5/2*2 = 4 extra reflections.
        laserReflectBf.val = SoulCount / 2 * reflectNum;
        atkProp.AtkPropModBuffList.Add(laserReflectBf);

        // Each spawned prop gets exactly one trail: bulletTrail when range damage has a positive
        // value, otherwise bulletTrailWithAoeDmg.
        atkProp.GetComponent<AttackProp>().VfxDelayDespawn.Clear();
        if (laserRangeDmgBf.val > 0f)
        {
            atkProp.AtkPropModBuffList.Add(laserRangeDmgBf);
            atkProp.VfxDelayDespawn.Add(bulletTrail);
            return;
        }
        atkProp.VfxDelayDespawn.Add(bulletTrailWithAoeDmg);
    }
    
    /// <summary>
    /// Each matched card buff adds its value to one tower parameter, and OnRemoveBuff reverses it.
    /// The casts to int truncate, so both sides change by the same whole amount.
    /// </summary>
    private void OnAddBuff(FBuff buff, BuffComponent _)
    {
        if (buff.id == EBuffId.cardbf_soulTowerDelayDie)
        {
            delayDieBf.duration += buff.val;
            return;
        }
        
        if (buff.id == EBuffId.cardbf_soulTowerMaxReviveCount)
        {
            maxSoulCount += (int)buff.val;
            return;
        }

        if (buff.id == EBuffId.cardbf_soulTowerReflect)
        {
            reflectNum += (int)buff.val;
            return;
        }

        if (buff.id == EBuffId.cardbf_soulTowerRangeDmg)
        {
            laserRangeDmgBf.val += buff.val;
            return;
        }

        if (buff.id == EBuffId.cardbf_soulTowerAncestor)
        {
            ancestorCount += (int)buff.val;
            return;
        }

        if (buff.id == EBuffId.cardbf_soulTowerDamageOffset)
        {
            atkOffsetBf.val += (int)buff.val;
            return;
        }

        if (buff.id == EBuffId.cardbf_soulTowerReviveIncAtkSpd)
        {
            allyReviveAtkSpdBf.val += buff.val;
            return;
        }

        if (buff.id == EBuffId.cardbf_soulTowerAtkGainSoul)
        {
            atkGainSoulPsblt += buff.val;
        }
    }
    
    private void OnRemoveBuff(FBuff buff, BuffComponent _)
    {
        if (buff.id == EBuffId.cardbf_soulTowerDelayDie)
        {
            delayDieBf.duration -= buff.val;
            return;
        }

        if (buff.id == EBuffId.cardbf_soulTowerMaxReviveCount)
        {
            maxSoulCount -= (int)buff.val;
            return;
        }

        if (buff.id == EBuffId.cardbf_soulTowerReflect)
        {
            reflectNum -= (int)buff.val;
            return;
        }
        
        if (buff.id == EBuffId.cardbf_soulTowerRangeDmg)
        {
            laserRangeDmgBf.val -= buff.val;
            return;
        }
        
        if (buff.id == EBuffId.cardbf_soulTowerAncestor)
        {
            ancestorCount -= (int)buff.val;
            return;
        }

        if (buff.id == EBuffId.cardbf_soulTowerDamageOffset)
        {
            atkOffsetBf.val -= (int)buff.val;
            return;
        }

        if (buff.id == EBuffId.cardbf_soulTowerReviveIncAtkSpd)
        {
            allyReviveAtkSpdBf.val -= buff.val;
            return;
        }

        if (buff.id == EBuffId.cardbf_soulTowerAtkGainSoul)
        {
            atkGainSoulPsblt -= buff.val;
        }
    }

    private void OnConfirmBuild(Building buildComp)
    {
        if (buildComp.TryGetComponent(out CraftBarrack barrack))
        {
            if (buildComp.GetBound().Intersects(ai.GetSearchBound()))
            {
                TryAddBarrack(barrack);
            }
        }
    }
    
    private void OnRemoveBd(Building buildComp, bool bReturnMat)
    {
        if (buildComp.TryGetComponent(out CraftBarrack barrack))
        {
            if (buildComp.GetBound().Intersects(ai.GetSearchBound()))
            {
                TryRemoveBarrack(barrack);
            }
        }
    }

    private void OnModRange()
    {
        AddBarrackInRange();
    }

    private void OnEstablished()
    {
        AddBarrackInRange();
    }

    private void OnUnestablished()
    {
        // Removes through First() in a loop because TryRemoveBarrack changes the set, which cannot
        // happen while it is being iterated.
        while (cachedBarrack.Count > 0)
        {
            TryRemoveBarrack(cachedBarrack.First());
        }
    }
    
    /// <summary>
    /// Called when a servant of a hooked barrack starts reviving, and also from TryAddBarrack for a
    /// revive already under way.
    /// </summary>
    private void OnBeginRevive(Servant sv)
    {
        // With ancestor cards, a temporary ancestor servant is spawned where the servant fell and
        // given the barrack's rally point.
        if (ancestorCount > 0)
        {
            var tAncestor = GameManager.Instance.Spawn(PropManager.GetPropGO(EPropId.sv_ancestor), sv.transform.position)
                .GetComponent<Servant>();
            tAncestor.AliveTime = ancestorDuration;
            tAncestor.localRallyPoint = sv.barrack.GetLocalRallyPoint();
        }
        revivingCount++;

        // Past the cap no soul is made, e.g. with a cap of 3 the fourth servant reviving at once
        // gets none.
        if (revivingCount > maxSoulCount)
        {
            return;
        }

        // At the cap, the oldest attack-gained soul and its buff make room, so revive souls take
        // precedence.
        if (SoulCount >= maxSoulCount && atkGainSoulObjs.Count > 0)
        {
            GameManager.Instance.Despawn(atkGainSoulObjs[0].transform);
            atkGainSoulObjs.RemoveAt(0);
            buffComp.RemoveBuff(atkOffsetBf);
        }

        buffComp.AddBuff(atkOffsetBf);

        var soulTrans = GameManager.Instance.Spawn(soulObj, sv.transform.position, transform);
        delayMoveSoulObjs.Add(soulTrans.gameObject);
        
        // The soul waits 0.8 s outside the orbit list, then AbsorbSoul starts moving it.
        UpdateEx.DelayRun(.8f, () =>
        {
            delayMoveSoulObjs.Remove(soulTrans.gameObject);
            soulObjs.Add(soulTrans.gameObject);
        });
        
        laserWidthBf.val += laserWidthOffset;
    }
    
    /// <summary>
    /// Reverses OnBeginRevive. While revivingCount is still at or above the cap, the servant that
    /// returned was one that got no soul, so nothing is freed. Example: cap 3 with 4 reviving gives
    /// 3 after the decrement, so all three souls stay.
    /// </summary>
    private void OnRevive(Servant sv)
    {
        if (allyReviveAtkSpdBf.val > 0f && sv != null)
        {
            sv.GetComponent<BuffComponent>().AddBuff(allyReviveAtkSpdBf);
        }
        
        revivingCount--;
        if (revivingCount >= maxSoulCount)
        {
            return;
        }
        
        if (soulObjs.Count > 0)
        {
            GameManager.Instance.Despawn(soulObjs[0].transform);
            soulObjs.RemoveAt(0);
        }
        else if (delayMoveSoulObjs.Count > 0)
        {
            GameManager.Instance.Despawn(delayMoveSoulObjs[0].transform);
            delayMoveSoulObjs.RemoveAt(0);
        }

        // The attack buff and laser width added per soul are taken back 3 s after the revive.
        UpdateEx.DelayRun(3f, () =>
        {
            buffComp.RemoveBuff(atkOffsetBf);
            laserWidthBf.val -= laserWidthOffset;
        });
        
    }

    /// <summary>
    /// For a hooked servant about to take deadly damage, a clone of the delay-die template carrying
    /// this hit is added. Cloning keeps the template's hitInfo unset. The local buffComp is the
    /// receiver's, not the tower's.
    /// </summary>
    private void OnGetDeadlyDmg(FHitInfo hitInfo)
    {
        if (hitInfo.reciever && hitInfo.reciever.TryGetComponent(out BuffComponent buffComp) && delayDieBf.duration > 0f)
        {
            var buff = delayDieBf.Clone();
            buff.hitInfo = hitInfo;
            buffComp.AddBuff(buff);
        }
        
    }

    /// <summary>
    /// Places souls evenly on a 0.5-radius circle in the XY plane around the tower plus soulOffset,
    /// turning at soulRotateSpd radians per second and moving each soul at most soulMoveSpd units
    /// per second. With 4 souls the base angles are 0, π/2, π and 3π/2, and angle 0 sits directly
    /// above the centre, since x uses sine and y uses cosine.
    /// </summary>
    private IEnumerator<float> AbsorbSoul()
    {
        while (true)
        {
            var soulCount = soulObjs.Count + atkGainSoulObjs.Count;
            for (int i = 0; i < soulCount; i++)
            {
                GameObject soulObj = null;
                if (i < soulObjs.Count)
                {
                    soulObj = soulObjs[i];
                }
                else
                {
                    soulObj = atkGainSoulObjs[i - soulObjs.Count];
                }
                
                
                var rad = (2 * Mathf.PI * i / soulCount) + Time.time * soulRotateSpd;
                var radius = .5f;
                Vector3 offset = new Vector3(Mathf.Sin(rad), Mathf.Cos(rad), 0f) * radius + transform.position + soulOffset;
                soulObj.transform.position =
                    Vector3.MoveTowards(soulObj.transform.position, offset, soulMoveSpd * Time.deltaTime);
                
            }
            yield return Timing.WaitForOneFrame;
        }
    }

    private void AddBarrackInRange()
    {
        // Uses the attack bound, unlike the build and removal handlers, which test against the
        // search bound; only colliders matching the layer mask 1 << 22 are checked.
        var colliders = EasyPhysics.OverlapBoxAll(ai.GetAtkBound().center, ai.GetAtkBound().size, 0f, 1 << 22);
        foreach (var collider in colliders)
        {
            if (collider && collider.TryGetComponent(out CraftBarrack barrack))
            {
                TryAddBarrack(barrack);
            }
        }
        EasyPhysics.Release(colliders);
    }

    private void TryAddBarrack(CraftBarrack barrack)
    {
        if (cachedBarrack.Contains(barrack))
        {
            return;
        }

        // Only servants in the barrack at this moment get the deadly-damage hook.
        foreach (var server in barrack.containServants)
        {
            var hp = server.GetComponent<HPComponent>();
            hp.OnPreGetDeadlyDamage += OnGetDeadlyDmg;
        }
        
        cachedBarrack.Add(barrack);
        barrack.OnBeginReviving += OnBeginRevive;
        barrack.OnServantRivive += OnRevive;

        // A barrack that is mid-revive when hooked is counted at once, so its later OnRevive keeps
        // revivingCount balanced.
        if (barrack.revivingSv != null)
        {
            OnBeginRevive(barrack.revivingSv);
        }
    }

    private void TryRemoveBarrack(CraftBarrack barrack)
    {
        if (!cachedBarrack.Contains(barrack))
        {
            return;
        }

        foreach (var server in barrack.containServants)
        {
            var hp = server.GetComponent<HPComponent>();
            hp.OnPreGetDeadlyDamage -= OnGetDeadlyDmg;
        }
        
        cachedBarrack.Remove(barrack);
        barrack.OnBeginReviving -= OnBeginRevive;
        barrack.OnServantRivive -= OnRevive;

        // Passing null balances an unfinished revive without giving any servant the attack-speed
        // buff.
        if (barrack.revivingSv != null)
        {
            OnRevive(null);
        }
    }
}
