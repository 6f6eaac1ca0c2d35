/*
 * Plays a search animation on the owner's land, once per land. An unsearched land is marked with a
 * null entry, and a coin flip picks the success or fail animation. When the success animation
 * completes, a ruin building is placed at a random free spot and recorded for that land.
 */
using System;
using UnityEngine;
using cfg;
using AYellowpaper.SerializedCollections;
using UnityEngine.Events;
using Gondola.Fresh.SoundFramework;
using Spine.Unity;
using Spine;
using Pathfinding;

public class AIActionSearchRuin : AIActionPlayAnim
{
    public string succName = "search";
    public string failName = "searchFail";

    protected FLandInfo onLand;

    public override void BeginAction()
    {
        onLand = LandManager.Instance.GetLandByPos(aiInfo.ownerCenter);
        // Off any land, or on a land already searched, the action finishes at once.
        if (onLand == null || GameManager.Instance.SceneManager_TD.RuinOnLandDict.ContainsKey(onLand))
        {
            isReady = true;
            isDone = true;
            return;
        }

        GameManager.Instance.SceneManager_TD.RuinOnLandDict.Add(onLand,null);

        AnimationName = UnityEngine.Random.value < 0.5f ? succName : failName;
        base.BeginAction();
    }

    public override void ExitAction()
    {
        onLand = null;
        base.ExitAction();
    }

    protected override void AnimationState_Complete(TrackEntry trackEntry)
    {
        if (trackEntry.Animation.Name == succName)
        {
            var list = LandManager.Instance.GetAllAvailableLandPosNonAlloc(onLand); 
            var pos = list.RandomItem();
            LandManager.Instance.ReleaseGetAllAvailableLandPos(list);

            // A position equal to default is treated as no free spot, and the land keeps its null
            // entry.
            if (pos != default)
            {
                var go = GameManager.Instance.Spawn(PropManager.GetPropGO(EPropId.pi_ruinCross), pos);
                BuildManager.Instance.SetNewBuilding(go);
                BuildManager.Instance.ConfirmBuild(go, true);
                GameManager.Instance.SceneManager_TD.RuinOnLandDict[onLand] = go;
            }
        }

        base.AnimationState_Complete(trackEntry);
    }
}
