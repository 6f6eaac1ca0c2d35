/*
 * Builds a catalogue of candidate enemy squads for a wave generator to draw from.
 * GenerateEnemySuqadList crosses squad sizes, spawn intervals and neighbouring pairs in
 * pssbleEnemies, then sorts the result by BP so callers can filter by BP range. HasEnemy and
 * HasEnemyInBpRange only query the stored list, so they reflect the last generation or any manual
 * edits.
 */
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;
using UnityEngine;
using Sirenix.OdinInspector;

[CreateAssetMenu(fileName = "EnemySquadPreset", menuName = "ScriptableObjects/EnemySquadPreset")]
public class EnemySquadPreset : SerializedScriptableObject
{
    #region Setting
    public Vector2 intervalRange;
    #endregion

    /// <summary>
    /// Overwrites every entry of the squad at SquadInfoIndex with id and keeps the entry count
    /// unchanged.
    /// </summary>
    private void Swap(int SquadInfoIndex, EPropId id)
    {
        var squadInfo = enemySquadList[SquadInfoIndex];
        for (int i = squadInfo.enemies.Count - 1; i >= 0; i--)
        {
            squadInfo.enemies.RemoveAt(i);
            squadInfo.enemies.Insert(i, id);
        }
    }
    /// <summary>
    /// Squad sizes run from squadCountRange.x to squadCountRange.y. Each adjacent pair k, k+1
    /// yields one squad per split: l+1 of k and i-l of k+1. The last enemy yields a squad of only
    /// itself. Example: sizes 1–2, intervals 1–2 and enemies A, B give 8 squads, because size 1 is
    /// built at interval 1 only and size 2 at both intervals.
    /// </summary>
    public void GenerateEnemySuqadList()
    {
        int eachSqdCountMax = squadCountRange.x - 1;
        int eachSqdCountMin = squadCountRange.y - 1;
        enemySquadList.Clear();
        for (int i = eachSqdCountMax; i < eachSqdCountMin + 1; i++)
        {
            for (float j = intervalRange.x; j <= intervalRange.y; j++)
            {
                for (int k = 0; k < pssbleEnemies.Count; k++)
                {
                    if (k + 1 < pssbleEnemies.Count)
                    {
                        for (int l = 0; l < i + 1; l++)
                        {
                            var squad = new WaveManager.FEnemySquadInfo();
                            squad.enemies.Add(pssbleEnemies[k], l + 1); //Add previous enemy
                            squad.enemies.Add(pssbleEnemies[k + 1], i - l);
                            squad.interval = j;
                            enemySquadList.Add(squad);
                        }
                    }
                    else
                    {
                        var squad = new WaveManager.FEnemySquadInfo();
                        squad.enemies.Add(pssbleEnemies[k], i + 1);
                        squad.interval = j;
                        enemySquadList.Add(squad);
                    }
                }
                if (i <= 0)
                    break; //Only use first interval value, because interval doesn't matter if there is only one member in each squad
            }
        }
        enemySquadList.Sort((WaveManager.FEnemySquadInfo a, WaveManager.FEnemySquadInfo b) => a.BP.CompareTo(b.BP));
    }
    public bool HasEnemy(EPropId enmId)
    {
        return enemySquadList.Any((WaveManager.FEnemySquadInfo sqd) =>
        {
            return sqd.enemies.Any((id) => id == enmId);
        });
    }
    public bool HasEnemyInBpRange(EPropId enmId, Vector2 bpRange)
    {
        foreach (var sqdInfo in enemySquadList)
        {
            // Both bounds are exclusive, so a squad whose BP equals bpRange.x or bpRange.y does
            // not count.
            if (sqdInfo.enemies.Any((id) => id == enmId && sqdInfo.BP > bpRange.x && sqdInfo.BP < bpRange.y))
                return true;
        }
        return false;
    }

    public EStage stage = EStage.none;
    public List<WaveManager.FEnemySquadInfo> enemySquadList = new List<WaveManager.FEnemySquadInfo>();
    public List<EPropId> pssbleEnemies = new List<EPropId>();
    public Vector2Int squadCountRange = Vector2Int.one;
}
