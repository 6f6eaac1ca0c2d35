/*
 * Unlocks the questionnaire for the player in the camp scene: detection starts detectingDelay
 * seconds after the camp enter event and ends on camp exit. The progression reuses a
 * UIQuestionnairePanel already under the window canvas or spawns one from uiPrefab, then raises
 * its unlock index and shows its button.
 */
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// 0: ...?
// 1: none
public class ShowQuestionaryEvent : InteractEvent
{
    public float detectingDelay = 0;
    public GameObject uiPrefab;

    public override void AssignEventTrigger()
    {
        var sc = GameManager.Instance.SceneManager_CMP;
        if (sc != null) {
            sc.OnEnterCamp += DelayBeginDetecting;
            sc.OnExitCamp += EndDetecting;
        }
    }

    public override void UnassignEventTrigger()
    {
        var sc = GameManager.Instance.SceneManager_CMP;
        if (sc != null) {
            sc.OnEnterCamp -= DelayBeginDetecting;
            sc.OnExitCamp -= EndDetecting;
        }
    }

    private void DelayBeginDetecting()
    {
        UpdateEx.DelayRun(detectingDelay, this.TryBeginDetecting);
    }

    /// <summary>
    /// interact事件的執行流程，事件的內容。
    /// return 'float.NegativeInfinity' to stop
    /// </summary>
    /// <returns></returns>
    public override IEnumerator<float> EventProgression()
    {
        GameManager game = GameManager.Instance;
        RectTransform uiCanvas = UIManager.Instance.WindowUICanvas;
        UIQuestionnairePanel questionnaryPanel = uiCanvas.GetComponentInChildren<UIQuestionnairePanel>();
        if (questionnaryPanel == null) {
            questionnaryPanel = game.Spawn(uiPrefab, uiCanvas).GetComponent<UIQuestionnairePanel>();
        }
        // Sibling index 0 makes the panel the first child of the canvas, so Unity's UI draws it
        // beneath the canvas's other children.
        questionnaryPanel.transform.SetSiblingIndex(0);

        questionnaryPanel.questionnaireUnlockIndex.Value++; // 讓玩家可以打開問卷
        questionnaryPanel.SetQuestionnaireBtnActive(true, true);


        yield return 0;
    }
}
