/*
 * Crossbower adds extra arrows alongside each projectile fired by its attack action with id 2.
 * Card buffs of one kind add to or subtract from arrowNum. When the attack spawns a projectile, a
 * coroutine spawns that many arrows beside the fire point, all aimed the same way as the main one.
 */
using MEC;
using System.Collections.Generic;
using UnityEngine;

public class Crossbower : MonoBehaviour
{
    /// <summary>
    /// The action id looked up in Awake, whose projectile spawns trigger the extra arrows.
    /// </summary>
    int atkActionId = 2;

    BuffComponent buffComp;
    AIActionSpineAttack atkAction;
    AIController aiCtrl;
    int arrowNum;

    private void Awake()
    {
        buffComp = GetComponent<BuffComponent>();
        if (buffComp != null)
        {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }

        aiCtrl = GetComponent<AIController>();
        atkAction = aiCtrl.GetActionById(atkActionId) as AIActionSpineAttack;
        atkAction.OnSpawnAtkProp += OnSpawnAtkProp;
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

    void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_xBowerExtraArrow)
        {
            // The cast truncates fractional values, and OnRemoveBuff subtracts the same truncated
            // amount.
            arrowNum += (int)buff.val;
        }
    }

    void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_xBowerExtraArrow)
        {
            arrowNum -= (int)buff.val;
        }
    }

    private void OnSpawnAtkProp(AttackProp spawnedProp)
    {
        // arrowNum is passed by value, so a buff change while the coroutine runs does not change
        // this volley.
        Timing.RunCoroutine(SpawnParallelAtkProp(spawnedProp, arrowNum));
    }

    IEnumerator<float> SpawnParallelAtkProp(AttackProp spawnedProp, int parallelNum)
    {
        float spawnDelay = 0.02f;
        float initDir = Random.value > 0.5 ? 1 : -1;
        for (int i = 0; i < parallelNum; i++)
        {
            // Pairs spawn together: even indexes wait 0.02 s, and odd ones follow in the same
            // frame.
            yield return Timing.WaitForSeconds(i % 2 == 0 ? spawnDelay : 0);
            Vector3 newPos = aiCtrl.aiInfo.firePoint.position;
            // Direction is read from the main arrow on every iteration and also used as each new
            // arrow's flight direction.
            var shotDir = spawnedProp.transform.right;
            // Offset is perpendicular to the shot, flipping side each arrow, at distance i/2+1:
            // i=0 and i=1 are 1 unit out on opposite sides, and i=2 is 2 units out.
            newPos += Quaternion.Euler(0, 0, 90 * initDir) * shotDir * (i / 2 + 1);
            initDir *= -1;

            var childProp = GameManager.Instance.Spawn(atkAction.AtkProp, newPos);
            childProp.GetComponent<AttackProp>().SetupAllProp(aiCtrl.transform, atkAction.AtkPrm, trgt: null, shotDir);
        }
    }
}
