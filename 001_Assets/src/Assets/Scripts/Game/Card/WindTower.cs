/*
 * Extends a tower's single attack with card buffs. Every projectile it spawns receives modifier
 * buffs and a collision hook. It may also spawn extra parallel projectiles. The extra count comes
 * from one independent roll per stored possibility, plus a fixed bonus when BuildManager reports
 * no empty position around this building. A coroutine spawns these extras offset sideways from the
 * fire point and sets each one up the same way. On collision, non-enemy props receive an armor
 * buff and enemies receive a vulnerable buff. Buff add/remove keep every modifier as a running
 * sum.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;
using UnityEngine.Events;


public class WindTower : MonoBehaviour
{
    BuffComponent buffComp;
    AIController aiCtrl;
    AIActionSpineAttack atkAction;
    /// <summary>
    /// Templates whose val is the summed card buff value; each is attached to a prop only while
    /// positive.
    /// </summary>
    FBuff lengthenRangeBf, splitBf;
    /// <summary>
    /// Extra parallel projectiles added when the surroundings are full.
    /// </summary>
    int parallelNumByFillGrid;
    /// <summary>
    /// Override infos passed to AddBuff on collision; their ovrdVal sums card buff values.
    /// </summary>
    FBuffOvrdInfo vulnerableBf, armorBf;

    /// <summary>
    /// One chance per ParallelByPssblt buff, rolled separately on every attack.
    /// </summary>
    List<float> parallelPssblt = new List<float>();

    /// <summary>
    /// Read only in Awake, so later changes do not alter the override durations.
    /// </summary>
    public float extraBuffDuration = 3;

    void Awake()
    {
        buffComp = GetComponent<BuffComponent>();
        if (buffComp != null)
        {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }
        aiCtrl = GetComponent<AIController>();
        aiCtrl.OnChangeAction += OnChangeAction;
        atkAction = aiCtrl.GetActionOfType<AIActionSpineAttack>() as AIActionSpineAttack;
        atkAction.OnSpawnAtkProp += OnSpawnAtkProp;

        lengthenRangeBf = new FBuff() { id = EBuffId.atkprpbf_lengthenRangeByBarrier };
        splitBf = new FBuff() { id = EBuffId.atkprpbf_splitByBarrier };

        // ovrdVal starts at 1, and TryAddArmorBf requires it above 1, so vulnerability applies
        // only after some harmfulWind value is added.
        vulnerableBf = new FBuffOvrdInfo() { id = EBuffId.bdgdbf_vulnerable, ovrdVal = 1, ovrdDuration = extraBuffDuration, ovrdPossibility = 1 };
        armorBf = new FBuffOvrdInfo() { id = EBuffId.cardbf_solidWindShieldOffset, ovrdDuration = extraBuffDuration, ovrdPossibility = 1 };
    }
    /// <summary>
    /// Detaches every handler added in Awake from the components this tower subscribed to.
    /// </summary>
    void OnDestroy()
    {
        if (buffComp != null)
        {
            buffComp.OnAddBuff -= OnAddBuff;
            buffComp.OnRemoveBuff -= OnRemoveBuff;
        }
        aiCtrl.OnChangeAction -= OnChangeAction;
        atkAction.OnSpawnAtkProp -= OnSpawnAtkProp;
    }

    void OnChangeAction()
    {
    }


    private void OnSpawnAtkProp(AttackProp atkProp)
    {
        int parallelNum = 0;
        SetupAtkProp(atkProp);
        // With chances {0.5, 0.3}, each roll passes independently, giving 0, 1 or 2 extra
        // projectiles.
        foreach (var item in parallelPssblt)
        {
            if (Random.value <= item)
                parallelNum++;
        }
        if (BuildManager.Instance.IsNoEmptyPosSurrounding(GetComponent<Building>()))
        {
            parallelNum += parallelNumByFillGrid;
        }

        // Runs on MEC's Timing scheduler rather than as a Unity coroutine.
        if (parallelNum > 0)
            Timing.RunCoroutine(SpawnParallelAtkProp(parallelNum));
    }

    IEnumerator<float> SpawnParallelAtkProp(int parallelNum)
    {
        var spawnDelay = 0.02f;
        var ownerForward = PropManager.GetRotatableDir(GetComponent<Prop>().id).GetVector2();
        // The first side is random, and each later projectile switches to the opposite side.
        var initDir = Random.value > 0.5f ? 1 : -1f;
        for (int i = 0; i < parallelNum; ++i)
        {
            // Waits 0.02s before each even index and not before odd ones, so projectiles appear in
            // pairs.
            yield return Timing.WaitForSeconds((i % 2 == 0) ? spawnDelay : 0);
            var spawnPos = aiCtrl.aiInfo.firePoint.position;
            // Forward is rotated 90° to point sideways, then scaled by i/2+1: i=0 and i=1 sit one
            // unit out on opposite sides, and i=2 and i=3 sit two units out.
            spawnPos += Quaternion.Euler(0, 0, 90f * initDir) * (Vector3)ownerForward * (i / 2 + 1);
            initDir = initDir * -1;

            var parallelAtkProp = GameManager.Instance.Spawn(atkAction.AtkProp, spawnPos).GetComponent<AttackProp>();
            // Parallel props fly up to the larger attack-range component without exploding at
            // range end; OnDespawn restores these two fields on that instance.
            parallelAtkProp.bOutRangeExplode = false;
            parallelAtkProp.maxRange = Mathf.Max(aiCtrl.AtkRange.x, aiCtrl.AtkRange.y);
            parallelAtkProp.OnDespawn += () =>
             {
                 parallelAtkProp.bOutRangeExplode = true;
                 parallelAtkProp.maxRange = 0;
             };
            SetupAtkProp(parallelAtkProp);
            parallelAtkProp.SetupAllProp(aiCtrl.transform, atkAction.AtkPrm, null, ownerForward, null, null);
        }
    }

    void SetupAtkProp(AttackProp atkProp)
    {
        if (lengthenRangeBf.val > 0)
            atkProp.AtkPropModBuffList.Add(lengthenRangeBf);
        if (splitBf.val > 0)
            atkProp.AtkPropModBuffList.Add(splitBf);
        // Each prop set up here, original or parallel, gets its own collision hook.
        atkProp.OnColliderEnter += TryAddArmorBf;
    }

    void TryAddArmorBf(Collider2D col)
    {
        if (!col.GetComponent<BuffComponent>())
            return;

        // Armor goes only to non-enemy props, and only while the summed solidWind value is
        // positive.
        if (armorBf.ovrdVal > 0 && col.TryGetComponent<Prop>(out var col1) && !PropManager.IsEnemy(col1.id))
        {
            col.GetComponent<BuffComponent>().AddBuff(armorBf);
        }
        if (vulnerableBf.ovrdVal > 1 && col.TryGetComponent<Prop>(out var col2) && PropManager.IsEnemy(col2.id))
        {
            col.GetComponent<BuffComponent>().AddBuff(vulnerableBf);
        }
    }

    private void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_windTowerSplitByBarrier)
        {
            splitBf.val += buff.val;
            return;
        }
        if (buff.id == EBuffId.cardbf_windTowerLengthenByBarrier)
        {
            lengthenRangeBf.val += buff.val;
            return;
        }
        if (buff.id == EBuffId.cardbf_windTowerParallelByPssblt)
        {
            this.parallelPssblt.Add(buff.val);
            return;
        }
        if (buff.id == EBuffId.cardbf_windTowerParallelByFillGrid)
        {
            this.parallelNumByFillGrid += (int)buff.val;
            return;
        }

        if (buff.id == EBuffId.cardbf_harmfulWind)
        {
            vulnerableBf.ovrdVal += buff.val;
            return;
        }
        if (buff.id == EBuffId.cardbf_solidWind)
        {
            armorBf.ovrdVal += buff.val;
            return;
        }
    }
    private void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_windTowerSplitByBarrier)
        {
            splitBf.val -= buff.val;
            return;
        }
        if (buff.id == EBuffId.cardbf_windTowerLengthenByBarrier)
        {
            lengthenRangeBf.val -= buff.val;
            return;
        }
        if (buff.id == EBuffId.cardbf_windTowerParallelByPssblt)
        {
            // Removes the first entry equal to the buff's value, which undoes one earlier Add.
            this.parallelPssblt.Remove(buff.val);
            return;
        }
        if (buff.id == EBuffId.cardbf_windTowerParallelByFillGrid)
        {
            this.parallelNumByFillGrid -= (int)buff.val;
            return;
        }

        if (buff.id == EBuffId.cardbf_harmfulWind)
        {
            vulnerableBf.ovrdVal -= buff.val;
            return;
        }
        if (buff.id == EBuffId.cardbf_solidWind)
        {
            armorBf.ovrdVal -= buff.val;
            return;
        }
    }

}
