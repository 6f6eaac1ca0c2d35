/*
 * Rewards the most treasure buffs collected within one run that ended by clearing the final level.
 * Buffs raise a per-run counter, and OnInitiateMission resets it to zero. A final-level clear
 * lifts progress to that counter if it beats the current best.
 */
using UnityEngine.Events;
using UnityEngine;
public class GetTargetCountTechBuffAndClearAllLevel : TaskTarget
{
    [ES3Serializable]
    private int techBuffCount;
    public override void AddDelegate()
    {
        BuffManager.Instance.OnGetTreasureBuff+=OnGetTechBuff;
        if(GameManager.Instance.SceneManager_TD!=null) 
        {
            GameManager.Instance.SceneManager_TD.OnGameOver += OnGameOver;   
        }
        MissionManager.Instance.OnInitiateMission += OnInitiateMission;
	}
    public override void RemoveDelegate()
    {
		BuffManager.Instance.OnGetTreasureBuff-=OnGetTechBuff;
		if (GameManager.Instance.SceneManager_TD != null)
		{
			GameManager.Instance.SceneManager_TD.OnGameOver -= OnGameOver;
		}
		MissionManager.Instance.OnInitiateMission -= OnInitiateMission;
	}
	private void OnGetTechBuff(EBuffId id)
    {
        techBuffCount++;
		// Lets listeners refresh while the count changes, since TargetProgress itself is not set
		// here.
		base.OnTargetProgress?.Invoke();
    }
	private void OnGameOver(bool gameClear)
	{
		if (gameClear)
		{
			if (GameManager.Instance.SceneManager_TD.currentMission.Lv == GameManager.Instance.SceneManager_TD.TotalLevel) 
            {
                TargetProgress = Mathf.Max(techBuffCount, TargetProgress);
			}
		}
	}
    private void OnInitiateMission()
    {
        techBuffCount = 0;
    }
}
