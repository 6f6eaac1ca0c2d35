/*
 * Adds card-upgrade effects to a unit's parabolic attack. Buff events fill probability lists and
 * adjust a jump count and a slow strength. On each spawned attack prop, OnSpawnAtkProp rolls the
 * jump count, sets it on the prop and attaches a slow once the slow has been strengthened. It also
 * starts a coroutine that may fire extra heal shells, with the same jump count, at allies in range
 * or at a random point.
 */
using System.Collections.Generic;
using Framework.Physics;
using MEC;
using UnityEngine;

public class Cannon : MonoBehaviour {

    public float extraBuffDuration = 1;

    public AttackProp healAtkProp;

    public FAtkParam healParam;
    
    private List<float> jumpPssblt = new List<float>();

    private List<float> healPssblt = new List<float>();

    private BuffComponent buffComp;

    private AIController aiCtrl;

    private AIActionSpineAttack atkAction;

    private int jumpNumByFillGrid;

    private FBuffOvrdInfo slowBuff;

    private void Awake() {
        buffComp = GetComponent<BuffComponent>();
        if (buffComp != null) {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }
        
        aiCtrl = GetComponent<AIController>();

        aiCtrl.OnChangeAction += OnChangeAction;
        atkAction = aiCtrl.GetActionOfType<AIActionSpineAttack>() as AIActionSpineAttack;
        atkAction.OnSpawnAtkProp += OnSpawnAtkProp;

        // ovrdVal starts at 1, the neutral value for the multiplying slow buffs, and at 1 the slow
        // is not attached.
        slowBuff = new FBuffOvrdInfo { id = EBuffId.dbf_slow50, ovrdDuration = 1, ovrdVal = 1 };
    }

    private void OnDestroy() {
        if (buffComp != null) {
            buffComp.OnAddBuff -= OnAddBuff;
            buffComp.OnRemoveBuff -= OnRemoveBuff;
        }

        aiCtrl.OnChangeAction -= OnChangeAction;
        atkAction.OnSpawnAtkProp -= OnSpawnAtkProp;
    }

    private void OnChangeAction() {
    }

    private void OnSpawnAtkProp(AttackProp atkProp) {
        int jumpNum = 0;
        // Each probability is rolled on its own, so entries 0.5 and 0.3 give two extra jumps with
        // a chance of 0.15.
        foreach (float p in jumpPssblt) {
            if (Random.value <= p) {
               jumpNum++; 
            }
        }

        // Adds the fixed bonus when BuildManager reports no empty position around this building.
        if (BuildManager.Instance.IsNoEmptyPosSurrounding(GetComponent<Building>())) {
            jumpNum += jumpNumByFillGrid;
        }
        
        Timing.RunCoroutine(SpawnHealCannon(jumpNum));
        if (slowBuff.ovrdVal < 1) {
            atkProp.ExtraAtkPropBuffInfoList.Add(slowBuff);
        }

        atkProp.parabolaJumpNum = jumpNum;
    }

    private IEnumerator<float> SpawnHealCannon(int jumpNum) {
        float spawnDelay = 0.1f;
        for (int i = 0; i < healPssblt.Count; i++) {
            if (Random.value < healPssblt[i]) {
                // A success at an even index waits 0.1 s first and one at an odd index waits 0. If
                // entries 0 and 1 both succeed, they fire back to back 0.1 s after the start.
                yield return Timing.WaitForSeconds((i % 2 == 0) ? spawnDelay : 0);
                // Aims at a collider in HealLayers inside the attack bound. When none is found, it
                // aims toward a random point in that bound.
                var targetCol = EasyPhysics.OverlapBox(aiCtrl.GetAtkBound().center, aiCtrl.GetAtkBound().size, 0, aiCtrl.HealLayers);
                var healCcn = GameManager.Instance.Spawn(healAtkProp.gameObject, aiCtrl.aiInfo.firePoint.position)
                    .GetComponent<AttackProp>();
                healCcn.parabolaJumpNum = jumpNum;
                if (targetCol != null) {
                    healCcn.SetupAllProp(aiCtrl.transform, healParam, targetCol.transform);
                }
                else {
                    Vector3 dir = aiCtrl.GetAtkBound().RandomPointInside() - aiCtrl.aiInfo.firePoint.position;
                    healCcn.SetupAllProp(aiCtrl.transform, healParam, targetDir: dir);
                }
            }
        }
    }

    private void OnAddBuff(FBuff buff, BuffComponent buffComp) {
        if (buff.id == EBuffId.cardbf_pssbltHealCannon) {
            healPssblt.Add(buff.val);
        }
        else if (buff.id == EBuffId.cardbf_cannonSlow) {
            // Slow buffs multiply: vals of 0.8 and 0.5 give an ovrdVal of 0.4, and removal divides
            // each one back out.
            slowBuff.ovrdVal *= buff.val;
        } 
        else if (buff.id == EBuffId.cardbf_cannonJumpByFillGrid) {
            jumpNumByFillGrid += (int)buff.val;
        }
        else if (buff.id == EBuffId.cardbf_cannonJumpByPssblt) {
            jumpPssblt.Add(buff.val);
        }
    }

    private void OnRemoveBuff(FBuff buff, BuffComponent buffComp) {
        if (buff.id == EBuffId.cardbf_pssbltHealCannon) {
            // List.Remove drops the first equal value, which is enough because equal probabilities
            // are interchangeable.
            healPssblt.Remove(buff.val);
        }
        else if (buff.id == EBuffId.cardbf_cannonSlow) {
            slowBuff.ovrdVal /= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_cannonJumpByFillGrid) {
            jumpNumByFillGrid -= (int)buff.val;
        }
        else if (buff.id == EBuffId.cardbf_cannonJumpByPssblt) {
            jumpPssblt.Remove(buff.val);
        }
    }
}
