/*
 * Applies card buffs to this unit's special artillery attack and adds effects to every special
 * projectile it fires. The buff handlers keep mirrored modifiers for energy per enemy hit,
 * blow-away strength, push count, a multiplied slow factor, a stacked all-direction chance, a
 * damage upgrade and an extra bullet count. When the special action spawns a projectile,
 * OnSpawnSpecialAtkProp adds a rock push damage prop and clears the shared hit list. It then hooks
 * hit and sub-prop events, may start a slow trail coroutine, and may fire extra copies through
 * SpawnAtkPropOffsetAngle, which hooks each copy the same way.
 */
using System.Collections.Generic;
using System.Linq;
using MEC;
using UnityEngine;

public class Artillery : MonoBehaviour
{
    [SerializeField]
    public int atkActionId;

    [SerializeField]
    public int specialAtkActionId;

    [SerializeField]
    public AttackProp slowArea;

    [SerializeField]
    public AttackProp rockPushDmg;

    [SerializeField]
    public float slowExsitInterval = 4;

    [SerializeField]
    public GameObject slowChipEffect;

    private float perEnemyHitRcvEnergy;
    private float blowValue;
    private float slowPctgValue = 1;
    private float allDirPssblt;
    private int extraPushNum;
    private float specialAtkUpgrade;
    private int extraSpecialBullet;

    private EnergyComponent _energyComp;
    private BuffComponent buffComp;
    private AIController aiCtrl;
    private AIActionSpineAttack atkAction;
    private AIActionSpineAttack specialAtkAction;
    private List<Transform> specialAtkTarget;

    private void Awake()
    {
        _energyComp = GetComponent<EnergyComponent>();
        buffComp = GetComponent<BuffComponent>();
        if (buffComp)
        {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }

        aiCtrl = GetComponent<AIController>();

        // Direct casts throw InvalidCastException when an id names an action of another class;
        // only the special action's spawns get the added effects.
        atkAction = (AIActionSpineAttack)aiCtrl.GetActionById(atkActionId);
        specialAtkAction = (AIActionSpineAttack)aiCtrl.GetActionById(specialAtkActionId);
        specialAtkAction.OnSpawnAtkProp += OnSpawnSpecialAtkProp;
    }

    private void OnDestroy()
    {
        if (buffComp)
        {
            buffComp.OnAddBuff -= OnAddBuff;
            buffComp.OnRemoveBuff -= OnRemoveBuff;
        }
    }

    void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_artilleryBigStoneRcvEnergy)
        {
            perEnemyHitRcvEnergy += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_artilleryBigStoneBlow)
        {
            blowValue += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_artilleryMaxPushNum)
        {
            extraPushNum += (int)buff.val;
        }
        else if (buff.id == EBuffId.cardbf_artilleryBigStoneChip)
        {
            // Chip buffs multiply the slow factor, which starts at 1, and removal divides it back:
            // 0.8 × 0.5 = 0.4, and removing the 0.5 returns 0.8.
            slowPctgValue *= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_artilleryPssbltAllDirBigStone)
        {
            // Chances stack as 1 - (1 - p)(1 - v): 0.3 then 0.5 gives 0.3 + 0.7 × 0.5 = 0.65.
            if (allDirPssblt == 0f)
            {
                allDirPssblt = buff.val;
            }
            else
            {
                allDirPssblt += (1 - allDirPssblt) * buff.val;
            }
        }
        else if (buff.id == EBuffId.cardbf_artillerySpecialAtkUpgrade)
        {
            specialAtkUpgrade += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_extraSpecialBullet)
        {
            extraSpecialBullet += (int)buff.val;
        }
    }

    void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_artilleryBigStoneRcvEnergy)
        {
            perEnemyHitRcvEnergy -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_artilleryBigStoneBlow)
        {
            blowValue -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_artilleryMaxPushNum)
        {
            extraPushNum -= (int)buff.val;
        }
        else if (buff.id == EBuffId.cardbf_artilleryBigStoneChip)
        {
            slowPctgValue /= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_artilleryPssbltAllDirBigStone)
        {
            // Inverts the stacking: (0.65 - 0.5) / 0.5 = 0.3. A value of 1 or more has no inverse,
            // so the chance resets to 0.
            if (buff.val >= 1)
            {
                allDirPssblt = 0f;
            }
            else
            {
                allDirPssblt = (allDirPssblt - buff.val) / (1 - buff.val);
            }
        }
        else if (buff.id == EBuffId.cardbf_artillerySpecialAtkUpgrade)
        {
            specialAtkUpgrade -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_extraSpecialBullet)
        {
            extraSpecialBullet -= (int)buff.val;
        }
    }

    void OnSpawnSpecialAtkProp(AttackProp atkProp)
    {
        if (specialAtkTarget == null) specialAtkTarget = new();

        // The push damage scales the owner's damage by 1 + specialAtkUpgrade: 40 with an upgrade
        // of 0.25 gives 50, and MDamage scales the same way.
        var rockPushDmgObj = GameManager.Instance.Spawn(rockPushDmg.gameObject, atkProp.transform.position, transform);
        var rockPushDmgObjScript = rockPushDmgObj.GetComponent<AttackProp>();
        FAtkParam rockAtkParam = new FAtkParam(0);
        rockAtkParam.Damage = atkProp.OwnerAtkPrm.Damage * (1 + specialAtkUpgrade);
        rockAtkParam.MDamage = atkProp.OwnerAtkPrm.MDamage * (1 + specialAtkUpgrade);
        rockPushDmgObjScript.SetupAllProp(
            transform,
            rockAtkParam,
            null,
            atkProp.newDir,
            null,
            rockPushDmg.gameObject
        );

        // Computed from the source prefab's value each volley, so the result is its base plus
        // extraPushNum whatever this instance held before.
        atkProp.maxEffectedNum = atkProp.orgAtkProp.GetComponent<AttackProp>().maxEffectedNum + extraPushNum;

        // Clearing here starts a volley: every projectile of it, extra copies included, shares
        // this list, so each distinct enemy gives energy once per volley.
        specialAtkTarget.Clear();
        InitSpecialAtkProp(atkProp);

        // With a chance of 0 this never fires. The copies at 90, 180 and 270 degrees are spawned
        // in the next frame, half a unit above this unit.
        if (UnityEngine.Random.value < allDirPssblt)
        {
            UpdateEx.NextFrameRun(() =>
            {
                SpawnAtkPropOffsetAngle(atkProp, transform.position + Vector3.up * 0.5f, 90);
                SpawnAtkPropOffsetAngle(atkProp, transform.position + Vector3.up * 0.5f, 180);
                SpawnAtkPropOffsetAngle(atkProp, transform.position + Vector3.up * 0.5f, 270);
            });
        }

        // Extra bullets fan out in 5 degree steps from the original direction; two extra bullets
        // fly at 5 and 10 degrees.
        for (int i = 0; i < extraSpecialBullet; i++)
        {
            float angle = (i + 1) * 5;
            SpawnAtkPropOffsetAngle(atkProp, transform.position + Vector3.up * 0.5f, angle);
        }
    }

    void InitSpecialAtkProp(AttackProp atkProp)
    {
        atkProp.OnHitTarget += OnSpecialAtkPropHit;
        atkProp.OnSpawnSubAtkProp += OnSpecialAtkSpawnSubAtkProp;

        // A slow trail is left only once chip buffs have brought the slow factor below 1.
        if (slowPctgValue < 1)
        {
            Timing.RunCoroutine(SpecialAtkUpdate(atkProp));
        }
    }

    void OnSpecialAtkSpawnSubAtkProp(AttackProp atkProp)
    {
        // Overwrites an existing blow-away entry instead of adding a second, so this code keeps at
        // most one in the list.
        if (blowValue > 0)
        {
            if (atkProp.ExtraAtkPropBuffInfoList.Any(b => b.id == EBuffId.dbf_randomBlowAway))
            {
                atkProp.ExtraAtkPropBuffInfoList.First(b => b.id == EBuffId.dbf_randomBlowAway).ovrdVal = blowValue;
            }
            else
            {
                atkProp.ExtraAtkPropBuffInfoList.Add(new FBuffOvrdInfo()
                {
                    id = EBuffId.dbf_randomBlowAway,
                    ovrdVal = blowValue,
                });
            }
        }

        // When the sub-prop explodes its blow-away entries are stripped, whether or not this call
        // added one.
        atkProp.OnExplode += a =>
        {
            atkProp.ExtraAtkPropBuffInfoList.RemoveAll(b => b.id == EBuffId.dbf_randomBlowAway);
        };
    }

    void OnSpecialAtkPropHit(FHitInfo info)
    {
        // Energy is gained per enemy, not per hit: an enemy struck by three projectiles of one
        // volley yields perEnemyHitRcvEnergy once.
        if (!specialAtkTarget.Contains(info.reciever))
        {
            specialAtkTarget.Add(info.reciever);
            if (perEnemyHitRcvEnergy > 0)
            {
                _energyComp.RecoverEnergy(perEnemyHitRcvEnergy);
            }
        }
    }

    IEnumerator<float> SpecialAtkUpdate(AttackProp atkProp)
    {
        // The slow area starts at the projectile's position with 0.1 damage and is stretched each
        // frame to cover its path.
        AttackProp slowAtkProp = GameManager.Instance.Spawn(slowArea.gameObject, atkProp.transform.position, transform)
            .GetComponent<AttackProp>();
        slowAtkProp.SetupAllProp(transform,
            new FAtkParam()
            {
                Damage = 0.1f,
            },
            null,
            default
        );

        BoxCollider2D slowAtkPropCol = slowAtkProp.GetComponent<BoxCollider2D>();

        Vector3 lastSpawnChipPos = Vector3.zero;
        List<Transform> chips = new();
        while (atkProp.gameObject.activeSelf)
        {
            // Grows the collider's world bounds to include the projectile, moves the transform so
            // that position plus collider offset lands on the new centre, and sets the size to
            // match, treating the collider as unscaled and unrotated.
            Bounds col = slowAtkPropCol.bounds;
            col.Encapsulate(atkProp.transform.position);
            slowAtkProp.transform.position = col.center - new Vector3(slowAtkPropCol.offset.x, slowAtkPropCol.offset.y);
            slowAtkPropCol.size = col.size;

            // A chip drops only after the projectile has moved at least 0.2 units (0.04 squared)
            // from the last chip and only on walkable ground; the first one needs 0.2 units from
            // the world origin, where the last position starts.
            if ((atkProp.transform.position - lastSpawnChipPos).sqrMagnitude >= 0.04f &&
                LandManager.Instance.IsAvailWalkPos(atkProp.transform.position))
            {
                lastSpawnChipPos = atkProp.transform.position;
                Vector3 startPos = atkProp.transform.position + (Vector3)Random.insideUnitCircle * 0.3f;
                Quaternion startRot = Quaternion.Euler(0, 0, Random.Range(0, 360));
                chips.Add(GameManager.Instance.Spawn(slowChipEffect, startPos, startRot, transform));
            }

            yield return Timing.WaitForOneFrame;
        }

        // Once the projectile is inactive, the area lingers slowExsitInterval seconds, then chips
        // go oldest first, one every 0.03 s, so 20 chips take about 0.6 s.
        yield return Timing.WaitForSeconds(slowExsitInterval);
        GameManager.Instance.Despawn(slowAtkProp.transform);
        while (chips.Count > 0)
        {
            GameManager.Instance.Despawn(chips.First());
            chips.RemoveFirst();
            yield return Timing.WaitForSeconds(0.03f);
        }
    }

    void SpawnAtkPropOffsetAngle(AttackProp atkProp, Vector3 beginPos, float angle, AttackProp setupProp = null)
    {
        // Uses setupProp's source prefab only when atkProp has none; direction and attack
        // parameters also come from setupProp when it is given.
        GameObject orgAtkProp = atkProp.orgAtkProp;
        if (orgAtkProp == null && setupProp != null)
        {
            orgAtkProp = setupProp.orgAtkProp;
        }

        Transform atkPropObj = GameManager.Instance.Spawn(orgAtkProp, beginPos);
        AttackProp atkPropObjScript = atkPropObj.GetComponent<AttackProp>();
        // Activated and hooked before setup, so the copy joins the volley's hit list and may leave
        // its own slow trail.
        atkPropObjScript.gameObject.SetActive(true);
        InitSpecialAtkProp(atkPropObjScript);

        Vector3 newAtkDir = Quaternion.Euler(0, 0, angle) * (
            setupProp == null ? atkProp.newDir : setupProp.newDir
        );

        FAtkParam newAtkParam = setupProp == null ? atkProp.OwnerAtkPrm : setupProp.OwnerAtkPrm;

        atkPropObjScript.SetupAllProp(
            transform,
            newAtkParam,
            null,
            newAtkDir,
            null,
            orgAtkProp
        );

        // Each copy gets its own push damage prop, scaled from atkProp's owner damage even when
        // setupProp gave the copy its parameters.
        Transform rockPushDmgObj = GameManager.Instance.Spawn(rockPushDmg.gameObject, atkPropObjScript.transform.position,
            transform);
        AttackProp rockPushDmgObjScript = rockPushDmgObj.GetComponent<AttackProp>();
        FAtkParam rockAtkParam = new FAtkParam(0);
        rockAtkParam.Damage = atkProp.OwnerAtkPrm.Damage * (1 + specialAtkUpgrade);
        rockAtkParam.MDamage = atkProp.OwnerAtkPrm.MDamage * (1 + specialAtkUpgrade);
        rockPushDmgObjScript.SetupAllProp(
            transform,
            rockAtkParam,
            null,
            newAtkDir,
            null,
            rockPushDmg.gameObject
        );
    }
}
