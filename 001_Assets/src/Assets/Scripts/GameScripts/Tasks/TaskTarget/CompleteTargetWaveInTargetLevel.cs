/*
 * Counts clears of one wave number while the current TD mission is at level lv, using
 * WaveManager's per-wave clear event.
 */
using I2.Loc;
using UnityEngine;
public class CompleteTargetWaveInTargetLevel : TaskTarget
{
    public int lv;
    public int wave;
    public override void AddDelegate()
    {
        if (WaveManager.Instance != null)
        {
            WaveManager.Instance.OnClearEnemyOfWave += WaveClearListener;
        }
    }
    public override void RemoveDelegate()
    {
        if (WaveManager.Instance != null)
        {
            WaveManager.Instance.OnClearEnemyOfWave -= WaveClearListener;
        }
    }
    private void WaveClearListener(int waveId)
    {
        // Both must match: with lv 2 and wave 5, wave 5 of level 3 is ignored.
        if(GameManager.Instance.SceneManager_TD.currentMission.Lv==lv&&wave==waveId)
        {
            TargetProgress++;
        }
    }
    public override string GetTargetInfo(Vector2Int taskID, int targetIndex)
    {
        // Passes lv and wave as the first and second format arguments.
        return string.Format(LocalizationManager.GetTranslation(ETranslateType.Task.ToString()+"/"+string.Format("Task{0}-{1}",taskID.x,taskID.y)+"/"+ETranslateType.TaskTargetInfo.ToString()+"/"+(targetIndex+1)), lv, wave);
    }
}
