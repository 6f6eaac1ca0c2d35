/*
 * Makes a tower that collects souls from nearby units as they die, circles the souls around
 * itself, and fires them as attack props. A death reported by SurroundUnitDieCounter is claimed by
 * at most one tower. Claiming it spawns a soul, raises soulCount and the search action's target
 * count, and adds the soul to soulObjs 0.8 s later; AbsorbSoul then moves it into orbit every
 * frame. Interacting releases every stored soul. Update then blocks interaction and shows a
 * progress bar until releaseSoulCd has passed. Normal shots can also release a single soul by
 * chance. Card buffs tune the cooldown, capacity, returned souls, release chance and revive buff.
 */
using System.Collections.Generic;
using System.Collections;
using Framework;
using Framework.AStar;
using Spine.Unity;
using DG.Tweening;
using UnityEngine;
using Sirenix.OdinInspector;
using cfg;
using MEC;
using System.Linq;
using Framework.Physics;

public class NecroTower : Interactable
{
    public int atkActionId, searchActionId;

    public GameObject soulObj;
    public int maxSoulCount;
    public Vector3 soulOffset;
    public float soulMoveSpd = 3;
    public float releaseSoulCd = 15;
    
    public AttackProp soulAtkProp;
    
    public float soulRotateSpd;

    public UnityEngine.ParticleSystem getSoulVFX;
    
    public Vector3 progressBarOffset = Vector3.up * 0.5f;

    /// <summary>
    /// Counts claimed souls, including any still in the 0.8 s delay before they join soulObjs, so
    /// for a moment it can exceed soulObjs.Count.
    /// </summary>
    [HideInInspector] public int soulCount;
    
    private List<GameObject> soulObjs = new List<GameObject>();

    private UICraftProgress progressBar;

    private AIController ai;
    private BuffComponent buffComp;
    private AIActionSpineAttack atkAction;
    private AIActionSearchMultiTarget searchAction;
    private SurroundUnitDieCounter dieCounter;

    /// <summary>
    /// How many released souls come back into orbit after their prop explodes; ReleaseSoul caps it
    /// at the number released.
    /// </summary>
    private int soulReturn;
    private float atkReleaseSoulPssblt;

    /// <summary>
    /// Given as a clone to each dying unit in range while its val is at most 1; the halo card
    /// scales val.
    /// </summary>
    private FBuff reviveBuff;

    private float lastReleaseTime;//上次释放灵魂的时间，用于计算CD和进度条
    private void Awake()
    {
        if (!ai)
        {
            ai = GetComponent<AIController>();
        }
        if (!buffComp)
        {
            buffComp = GetComponent<BuffComponent>();
        }
        if (buffComp != null)
        {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }
        // A change to the attack range is passed on to the death counter, so it keeps watching the
        // matching area.
        ai.OnModRange += OnModRange;
        if (dieCounter == null)
        {
            dieCounter = GetComponent<SurroundUnitDieCounter>();
        }
        dieCounter.OnUnitDie += OnSurroundAllyDie;
        // 额外的灵魂效果，可能会用
        reviveBuff ??= new FBuff() {
            id = EBuffId.bf_reviveMultiplier,
            duration = 1,
            val = 1,
            bExistAfterDie = true,
            stackType = FBuff.StackType.discardOld,
            distinguishSender = true,
            distinguishSenderId = true
        };
        // Both actions are used without a null check, so the ids must match a spine attack and a
        // multi-target search action on the AI.
        atkAction = ai.GetActionById(atkActionId) as AIActionSpineAttack;
        atkAction.OnSpawnAtkProp += OnSpawnAtkProp;
        searchAction = ai.GetActionById(searchActionId) as AIActionSearchMultiTarget;
    }

    public override void OnEnable()
    {
        base.OnEnable();
        // A new orbit coroutine starts on every enable, tied to this GameObject through
        // CancelWith.
        Timing.RunCoroutine(AbsorbSoul().CancelWith(gameObject));

        // Leftover souls are despawned and counts cleared, so a reused tower starts empty.
        soulCount = 0;
        foreach (var soulObj in soulObjs)
        {
            GameManager.Instance.Despawn(soulObj.transform, 0);
        }
        soulObjs.Clear();
    }

    /// <summary>
    /// Static, so all towers share it: the first tower to claim a death blocks the others, and the
    /// entry is cleared on the next frame.
    /// </summary>
    static List<Transform> countedDieAllies = new List<Transform>();
    private void OnSurroundAllyDie(FHitInfo hitInfo)
    {
        //看存储是否已满，看目标是否已被记录（可能死的瞬间会触发两次），看目标地盘是否符合拾取标准（邻近区域）
        if (soulCount < maxSoulCount && !countedDieAllies.Contains(hitInfo.reciever) && IsValidTowerToAbsorbSoul(hitInfo.reciever) )
        {
            // Each stored soul raises the search action's target count by one, and releasing souls
            // lowers it again.
            searchAction.targetNum ++;
            soulCount ++;
            Transform soulTrans = GameManager.Instance.Spawn(soulObj, hitInfo.reciever.position, transform);
            countedDieAllies.Add(hitInfo.reciever);
            UpdateEx.NextFrameRun(()=>countedDieAllies.Remove(hitInfo.reciever));
            // The soul joins the orbit list only after 0.8 s; until then soulCount already
            // includes it.
            0.8f.DelayRun(()=>soulObjs.Add(soulTrans.gameObject));
        }
        // Runs whether or not a soul was claimed. A clone is added, so each unit holds its own
        // copy.
        if (reviveBuff.val <= 1 && hitInfo.reciever.TryGetComponent(out BuffComponent buffComp))
        {
            buffComp.AddBuff(reviveBuff.Clone());
        }
    }
    //检查如果拥有此灵魂，则地盘范围内是否还有其他几头比这个距离更近且有足够空位的咒术人，有则是false，否则是true
    bool IsValidTowerToAbsorbSoul(Transform allyTrans)
    {
        // Finds buildings in a box the size of this tower's modified attack range, centred on the
        // dead unit.
        var cols = EasyPhysics.OverlapBoxAll(allyTrans.position, ai.ModedAtkRange, 0, LayerMask.GetMask("Building"));
        foreach(var col in cols)
        {
            if (col && col.transform != transform && col.TryGetComponent(out NecroTower tower))//找到了另一个咒术人，检查它是否符合要求
            {
                // Another tower counts only if it is at least as close to the dead unit as this
                // one and still has room for a soul.
                if ( (col.transform.position - allyTrans.position).magnitude <= (transform.position - allyTrans.position).magnitude)//找到一个较近的咒术人，检查有没有空位
                {
                    if (tower.soulCount < tower.maxSoulCount)
                    {
                        return false;
                    }
                }
            }
        }
        EasyPhysics.Release(cols);

        return true;
    }

    void Update()
    {
        // When the cooldown has passed, interaction is allowed again and the progress bar is
        // hidden.
        if (Time.time - lastReleaseTime > releaseSoulCd && !canInteract)
        {
            canInteract = true;
            if (progressBar) progressBar.gameObject.SetActive(false);
        }
        //进度条的激活条件有所不同
        else if (!canInteract)
        {
            if (!progressBar)
            {
                progressBar = UIManager.Instance.CreateCraftProgress(transform, progressBarOffset);
                progressBar.SetImgSprite(null);  // 随便放张图上去......不然不开图片骑士碰撞会有问题......
            }
            // Shows the remaining cooldown: with a 15 s cooldown and the release 5 s ago, the bar
            // gets 10 of 15.
            progressBar?.UpdateBar(releaseSoulCd - Time.time + lastReleaseTime, releaseSoulCd);
            if (progressBar && !progressBar.gameObject.activeSelf)
            {
                progressBar.gameObject.SetActive(true);
            }
        }

        // The bond check is turned on only while the tower holds no souls.
        canCheckBond = soulCount == 0;
    }

    public override void OnDisable()
    {
        base.OnDisable();
        canInteract = true;
    }
    #region 射击释放灵魂buff
    private void OnSpawnAtkProp(AttackProp atkProp)
    {
        if (Random.value < atkReleaseSoulPssblt && searchAction.targetNum > 1) //为了符合玩家直觉，这里把最后一个灵魂留给A出去的子弹
        {
            // A shot releases one soul, with no return.
            Timing.RunCoroutine(ReleaseSoul(1));
        }
    }
    #endregion

    public override void BeginInteract()
    {
        if (soulObjs.Count > 0)
        {
            // Releases every orbiting soul, with soulReturn of them set to come back.
            Timing.RunCoroutine(ReleaseSoul(soulObjs.Count, soulReturn));
            PlayerController.Instance.Interact(null);
            lastReleaseTime = Time.time;
        }
    }

    private IEnumerator<float> ReleaseSoul(int num, int returnNum = 0)
    {
        // Clamps the request to the souls present and the returns to the release count. With 5
        // souls and 2 returns, the interval is 0.2 s and targetNum drops by 3.
        if (num <= 0) yield break;
        num = Mathf.Min(soulObjs.Count, num);
        returnNum = Mathf.Min(returnNum, num);
        // 1秒内发射完
        float releaseInterval = 1f / num;
        var cols = EasyPhysics.OverlapBoxAll(ai.GetSearchBound().center, ai.GetSearchBound().size, 0, (int)ai.HitLayers);
        // With no target in the search area, nothing is changed and no soul is spent.
        if (cols.TryLength() == 0) yield break;

        canInteract = false;
        searchAction.targetNum -= num - returnNum;
        int start = soulObjs.Count - num;
        // Walks backwards so that RemoveAt does not shift the indices still to be visited. In the
        // 5-and-2 example, indices 4 to 2 are despawned, and indices 0 and 1 are hidden but stay
        // in the list.
        for (int i = soulObjs.Count - 1; i >= start; i--)
        {
            var soulObj = soulObjs[i];
            if (i < start + returnNum)
            {
                soulObj.SetActive(false);
            }
            else
            {
                GameManager.Instance.Despawn(soulObj.transform, 0);
                soulObjs.RemoveAt(i);
            }
        }

        soulCount -= num - returnNum;

        for (int i = 0; i < num; i++)
        {
            // 释放魂魄
            AttackProp soulAtkPp = GameManager.Instance.Spawn(soulAtkProp.gameObject, ai.aiInfo.firePoint.position).GetComponent<AttackProp>();

            soulAtkPp.SetupAllProp(transform, atkAction.AtkPrm, cols.TryRandomItem().transform, default, null);

            // The first returnNum props bring a soul back when they explode; the count check keeps
            // it within the hidden souls left.
            if (i < returnNum && i < soulObjs.Count)
            {
               soulAtkPp.OnExplode += OnSoulExplode;
            }

            yield return Timing.WaitForSeconds(releaseInterval);
        }

        EasyPhysics.Release(cols);
    }

    private void OnSoulExplode(AttackProp atkPp)
    {
        if (soulObjs == null || soulObjs.Count == 0) return;
        // Turns the first hidden soul back on at the blast point; AbsorbSoul keeps moving hidden
        // souls too, so it flies back into orbit from there.
        var effectObj = soulObjs.First(s => !s.activeSelf);
        effectObj.SetActive(true);
        effectObj.transform.position = atkPp.transform.position;
    }
    
    // 吸取灵魂动画
    private IEnumerator<float> AbsorbSoul()
    {
        // 没有取消这个协程 in gameObjPool......
        while (true)
        {
            for (int i = 0; i < soulObjs.Count; i++)
            {
                var soulObj = soulObjs[i];
                // Spaces the souls evenly round a circle that turns over time: with 4 souls the
                // offsets are 0, π/2, π and 3π/2 radians.
                float radAngle = Mathf.PI * 2 * i / soulObjs.Count + Time.time * soulRotateSpd;
                float radius = 0.5f;
                Vector3 endPos = transform.position + soulOffset;
                Vector3 orbitPos = new Vector3(Mathf.Sin(radAngle), Mathf.Cos(radAngle), 0) * radius + endPos;
                var movedPos = Vector3.MoveTowards(soulObj.transform.position, orbitPos,
                    soulMoveSpd * Time.deltaTime);

                // The pickup effect plays only on the frame a soul first moves within 0.75, that
                // is 1.5 × radius, of the centre.
                if ((soulObj.transform.position - endPos).magnitude > radius * 1.5f)
                {
                    if ((movedPos - endPos).magnitude <= radius * 1.5f)
                    {
                        GameManager.Instance.Spawn(getSoulVFX.gameObject, endPos);
                    }
                }
                
                soulObj.transform.position = movedPos;
            }

            yield return Timing.WaitForOneFrame;
        }
    }
    
    #region 事件

    private void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_necroTowerCdMod)
        {
            // Cooldown cards stack by multiplication, and removal divides the same factor back
            // out.
            releaseSoulCd *= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_necroTowerMaxSoul)
        {
            // Values are truncated to whole souls, both when added and when removed.
            maxSoulCount += (int) buff.val;
        }
        else if (buff.id == EBuffId.cardbf_necroTowerSoulReturn)
        {
            soulReturn += (int)buff.val;
        }
        else if (buff.id == EBuffId.cardbf_necroTowerAtkPssbltReleaseSoul)
        {
            atkReleaseSoulPssblt += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_reviveModHalo)
        {
            // Once the product rises above 1, dying units no longer receive the revive buff.
            reviveBuff.val *= buff.val;
        }
    }

    private void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_necroTowerCdMod)
        {
            releaseSoulCd /= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_necroTowerMaxSoul)
        {
            maxSoulCount -= (int) buff.val;
        }
        else if (buff.id == EBuffId.cardbf_necroTowerSoulReturn)
        {
            soulReturn -= (int)buff.val;
        }
        else if (buff.id == EBuffId.cardbf_necroTowerAtkPssbltReleaseSoul)
        {
            atkReleaseSoulPssblt -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_reviveModHalo)
        {
            reviveBuff.val /= buff.val;
        }
    }

    private void OnModRange()
    {
        dieCounter.SetRange();
    }
    #endregion
}
