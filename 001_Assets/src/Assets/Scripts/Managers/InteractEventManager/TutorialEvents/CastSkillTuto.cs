/*
 * Shows a skill tutorial in tower defense when the next-wave button is clicked, with game over
 * calling EndDetecting. EventProgression opens the info board, points a drag-right hand at the
 * skill panel and sweeps light over the skill buttons that are interactable. It closes everything
 * once a skill is in progress or 5 seconds pass.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;

public class CastSkillTuto : InteractEvent
{
    public override void AssignEventTrigger()
    {
        if(GameManager.Instance.SceneManager_TD != null)
        {
            WaveManager.Instance.OnClickNextWaveBtn += TryBeginDetecting;
            SceneManagerTowerDefense sceneMgr = GameManager.Instance.SceneManager_TD;
            sceneMgr.OnGameOver += OnGameOver;
        }
    }

    public override void UnassignEventTrigger()
    {
        if(GameManager.Instance.SceneManager_TD != null)
        {
            WaveManager.Instance.OnClickNextWaveBtn -= TryBeginDetecting;
            SceneManagerTowerDefense sceneMgr = GameManager.Instance.SceneManager_TD;
            sceneMgr.OnGameOver -= OnGameOver;
        }
    }
    
    private void OnGameOver(bool clear)
    {
        EndDetecting();
    }

    public override IEnumerator<float> EventProgression()
    {   
        // prepare
        HandIndicator hand = InteractEventManager.Instance.handIndicator;
        Transform infoBoard = InteractEventManager.Instance.infoBoard;
        
        infoBoard.gameObject.SetActive(true);
        hand.gameObject.SetActive(true);
        hand.SetRectTarget(UIManager.Instance.UISkillPanel.rectTransform(), Vector2.zero);
        InteractEventManager.Instance.SetInfoBoardPos(0.3f, 0.4f);

        // sweep light the useable skills
        foreach (SkillBtn skillBtn in UIManager.Instance.UISkillPanel.GetComponentsInChildren<SkillBtn>())
        {
            // Non-interactable buttons are skipped, so only skills usable right now are
            // highlighted.
            if (skillBtn.interactable)
            {
                skillBtn.SweepLight();
            }
        }
        
        InteractEventManager.Instance.SetInfoBoardText(GetText(0));
        
        hand.SwitchToDragRight();
        SetLocalTime();

        // The 5-second limit counts from the SetLocalTime just above; the hand and board are
        // hidden on either outcome.
        yield return Timing.WaitUntilTrue(() => SkillManager.Instance.isDuringSkill || AfterLastSetLocalTime(5f));

        InteractEventManager.Instance.ResetInfoBoardPos();
        infoBoard.gameObject.SetActive(false);
        hand.SetRectTarget(null);
        hand.gameObject.SetActive(false);
    }
}
