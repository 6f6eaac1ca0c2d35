/*
 * CrossbowTower turns card buffs on the crossbow tower into effects on each shot. OnAddBuff and
 * OnRemoveBuff add up card values into two internal projectile buffs, a list of extra-arrow
 * chances and a fixed extra-arrow count. Each time the attack action spawns a projectile,
 * OnSpawnAtkProp attaches the internal buffs, rolls each chance, and adds the fixed count when no
 * empty position surrounds the building. It then starts a coroutine that spawns that many parallel
 * arrows beside the fire point.
 */
using MEC;
using System.Collections.Generic;
using UnityEngine;

public class CrossbowTower : MonoBehaviour
{
    BuffComponent buffComp;
    AIController aiCtrl;
    AIActionSpineAttack atkAction;

    // 箭道建筑内置增益
    List<float> parallelPssblt = new List<float>();
    FBuff lengthenRangeBf;
    FBuff splitBf;
    // 周围格子填满时的额外箭支
    int parallelNumByFillGrid;

    private void Awake()
    {
        buffComp = GetComponent<BuffComponent>();
        if (buffComp != null)
        {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }

        aiCtrl = GetComponent<AIController>();
        atkAction = aiCtrl.GetActionOfType<AIActionSpineAttack>() as AIActionSpineAttack;
        atkAction.OnSpawnAtkProp += OnSpawnAtkProp;

        lengthenRangeBf = new FBuff() { id = EBuffId.atkprpbf_lengthenRangeByBarrier };
        splitBf = new FBuff() { id = EBuffId.atkprpbf_splitByBarrier };
    }

    private void OnDestroy()
    {
        if (buffComp != null)
        {
            buffComp.OnAddBuff -= OnAddBuff;
            buffComp.OnRemoveBuff -= OnRemoveBuff;
        }
        atkAction.OnSpawnAtkProp -= OnSpawnAtkProp;
    }

    // 触发额外箭支和扩大射程
    private void OnSpawnAtkProp(AttackProp atkProp)
    {
        int parallelNum = 0;
        SetupAtkProp(atkProp);
        // Each chance is rolled on its own, so {0.3, 0.5} gives 0, 1 or 2 extra arrows.
        foreach (var item in parallelPssblt)
        {
            if (Random.value <= item) parallelNum++;
        }
        if (BuildManager.Instance.IsNoEmptyPosSurrounding(GetComponent<Building>()))
        {
            parallelNum += parallelNumByFillGrid;
        }
        // The count is decided here, so buffs that change while the coroutine runs do not change
        // how many arrows it spawns.
        Timing.RunCoroutine(SpawnParallelAtkProp(parallelNum));
    }

    IEnumerator<float> SpawnParallelAtkProp(int parallelNum)
    {
        float spawnDelay = 0.02f;
        var ownerForward = GetComponent<Prop>().id.GetRotatableDir().GetVector2();
        float initDir = Random.value > 0.5 ? 1 : -1;
        for (int i = 0; i < parallelNum; i++)
        {
            // Arrows come in pairs: each even index waits 0.02 s, and the odd one after it spawns
            // in the same frame.
            yield return Timing.WaitForSeconds(i % 2 == 0 ? spawnDelay : 0);
            Vector3 newPos = aiCtrl.aiInfo.firePoint.position;
            // Offset is the facing direction turned ±90° about Z, with the side flipping on each
            // arrow and distance i/2+1. So i=0 is 1 unit on one side, i=1 is 1 unit on the other,
            // and i=2 and i=3 are 2 units out.
            newPos += Quaternion.Euler(0, 0, 90 * initDir) *
                ownerForward * (i / 2 + 1);
            initDir *= -1;

            var childProp = GameManager.Instance.Spawn(atkAction.AtkProp, newPos);

            var parallelAtkProp = childProp.GetComponent<AttackProp>();
            parallelAtkProp.bOutRangeExplode = false;
            // Range is the larger of the two AtkRange components, and reaching it does not explode
            // the arrow. Both fields are set back to true and 0 when the arrow despawns.
            parallelAtkProp.maxRange = Mathf.Max(aiCtrl.AtkRange.x, aiCtrl.AtkRange.y);
            parallelAtkProp.OnDespawn += () =>
            {
                parallelAtkProp.bOutRangeExplode = true;
                parallelAtkProp.maxRange = 0;
            };
            SetupAtkProp(parallelAtkProp);

            parallelAtkProp.SetupAllProp(aiCtrl.transform, atkAction.AtkPrm, trgt: null, ownerForward);
        }
    }

    // 从设定的属性准备子属性加成列表
    private void SetupAtkProp(AttackProp atkProp)
    {
        // An internal buff is attached only when its summed value is positive, with whatever value
        // it has when the shot spawns.
        if (lengthenRangeBf.val > 0) atkProp.AtkPropModBuffList.Add(lengthenRangeBf);
        if (splitBf.val > 0) atkProp.AtkPropModBuffList.Add(splitBf);
    }

    private void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_xbowTowerSplitByBarrier)
        {
            splitBf.val += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_xbowTowerLengthenByBarrier)
        {
            lengthenRangeBf.val += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_xbowTowerParallelByPssblt)
        {
            // Each chance card adds one entry, and duplicates are allowed.
            parallelPssblt.Add(buff.val);
        }
        else if (buff.id == EBuffId.cardbf_xbowTowerParallelByFillGrid)
        {
            // The cast truncates, for example 1.9 adds 1. Removal truncates the same way, so the
            // count balances.
            parallelNumByFillGrid += (int)buff.val;
        }
    }

    private void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_xbowTowerSplitByBarrier)
        {
            splitBf.val -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_xbowTowerLengthenByBarrier)
        {
            lengthenRangeBf.val -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_xbowTowerParallelByPssblt)
        {
            // List.Remove drops only the first entry equal to this value, so one of two equal
            // chances stays.
            parallelPssblt.Remove(buff.val);
        }
        else if (buff.id == EBuffId.cardbf_xbowTowerParallelByFillGrid)
        {
            parallelNumByFillGrid -= (int)buff.val;
        }
    }
}
