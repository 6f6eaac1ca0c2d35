/*
 * Counts lands that reach buildCount buildings. Confirmed builds are grouped by land id, and the
 * first time a land's group reaches buildCount that land is recorded and progress rises by one.
 * Removals take the building out of its land's group, but a land already recorded never counts
 * again. Buildings with no land are ignored, and so is every event while SceneManager_CMP is set.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine.Events;
using UnityEngine;
public class BuildCertainCountInOneLandTargetTimes : TaskTarget
{
    public int buildCount;
    /// <summary>
    /// Buildings currently standing on each land id. It is a HashSet, so a repeated confirm of the
    /// same building does not count twice.
    /// </summary>
    private Dictionary<int, HashSet<Building>> landBuildingsDict = new Dictionary<int, HashSet<Building>>();
    /// <summary>
    /// Land ids already credited, which keeps each land to one increment.
    /// </summary>
    private HashSet<int> completedLand = new HashSet<int>();
    public override void AddDelegate()
    {
        BuildManager.Instance.OnConfirmBuild += OnConfirmBuild;
        BuildManager.Instance.OnPreRemoveBuilding += OnPreRemoveBuilding;
    }
    public override void RemoveDelegate()
    {
        BuildManager.Instance.OnConfirmBuild -= OnConfirmBuild;
        BuildManager.Instance.OnPreRemoveBuilding -= OnPreRemoveBuilding;
    }
    private void OnConfirmBuild(Building building)
    {
        if(building.OnLand==null||GameManager.Instance.SceneManager_CMP)
            return;
        int landID=building.OnLand.id;
        if(landBuildingsDict==null)
            landBuildingsDict=new Dictionary<int, HashSet<Building>>();
        if(!landBuildingsDict.ContainsKey(landID))
            landBuildingsDict[landID]=new HashSet<Building>();
        landBuildingsDict[landID].Add(building);
		if (completedLand == null)
			completedLand = new HashSet<int>();
		if (landBuildingsDict[landID].Count>=buildCount&&!completedLand.Contains(landID))
		{
			completedLand.Add(landID);
			TargetProgress++;   
        }
    }
	private void OnPreRemoveBuilding(Building building, bool returnMat = false)
	{
		if (building.OnLand == null || GameManager.Instance.SceneManager_CMP)
			return;
        int landID = building.OnLand.id;
        if (landBuildingsDict == null)
			landBuildingsDict = new Dictionary<int, HashSet<Building>>();
		if (!landBuildingsDict.ContainsKey(landID))
			landBuildingsDict[landID] = new HashSet<Building>();
		landBuildingsDict[landID].Remove(building);
	}
    public override string GetTargetInfo(Vector2Int taskID, int targetIndex)
    {
        return string.Format(LocalizationManager.GetTranslation(ETranslateType.Task.ToString()+"/"+string.Format("Task{0}-{1}",taskID.x,taskID.y)+"/"+ETranslateType.TaskTargetInfo.ToString()+"/"+(targetIndex+1)), targetValue, buildCount);
    }
}
