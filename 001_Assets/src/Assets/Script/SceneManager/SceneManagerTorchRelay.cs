/*
 * Torch relay stage of the infinity scene. It adds one stage-specific passive skill before the
 * base skill setup. GameOver stops the pending next-wave coroutine and hides the next-wave button,
 * then hands off to the base game over.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;

public class SceneManagerTorchRelay : SceneManagerInfinity {
    [HideInInspector]
    public Transform TorchEnd;
    [HideInInspector]
    public Dictionary<Vector3, int> AvailTorchPos = new();

    public override void InitializeSkill() {
        // Sea and desert have their own skill; every other stage gets the torch.
        if (thisStage == EStage.sea) {
            SkillManager.Instance.AddSkill(ESkillId.ps_lightningRod);
        } else if (thisStage == EStage.desert) {
            SkillManager.Instance.AddSkill(ESkillId.ps_windShield);
        } else {
            SkillManager.Instance.AddSkill(ESkillId.ps_torch);
        }
        base.InitializeSkill();
    }

    public override IEnumerator<float> GameOver(bool gameClear = false) {
        // Further calls after bGameOver is set do nothing.
        if (bGameOver) yield break;

        Timing.KillCoroutines(beginNextWaveCoroutineHandler);
        nextWaveBtn?.GetComponent<UIPanel>()?.SetActive(false);
        Timing.RunCoroutine(base.GameOver(gameClear));
    }
}
