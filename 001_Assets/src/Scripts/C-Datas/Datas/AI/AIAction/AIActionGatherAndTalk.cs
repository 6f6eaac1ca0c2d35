/*
 * AIActionGatherAndTalk walks the owner to the free land spot nearest gatherPoint and waits until
 * every participant has arrived. It then replaces itself with an AIActionTalk aimed at the others.
 * AIActionTalk loops a talk animation and turns toward a random listener every 0.5 to 3.5 seconds.
 * On each completed animation it may make listeners show an emotion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using cfg;
using AYellowpaper.SerializedCollections;
using UnityEngine.Events;
using Gondola.Fresh.SoundFramework;
using Spine.Unity;
using Spine;
using Pathfinding;

public class AIActionGatherAndTalk : AIActionGoPath
{
    public float talkTime = 0f;

    [HideInInspector]
    public List<NPC> participants = new List<NPC>();

    [HideInInspector] public Vector3 gatherPoint;
    public override void BeginAction()
    {
        // Aims half a unit above the available land position nearest gatherPoint.
        aiInfo.path = ABPath.Construct(aiInfo.ownerCenter,
            LandManager.Instance.GetClosestAvailLandPos(gatherPoint) + Vector3.up * 0.5f);

        aiInfo.path.nnConstraint.constrainArea = bConstraintArea;
        aiInfo.ownerSeeker.StartPath(aiInfo.path);
        if (aiInfo.ownerSkeleAnim)
        {
            aiInfo.ownerSkeleAnim.AnimationState.Event += AnimationState_Event;
        }
        lastTime = Time.fixedTime;
        canMove = true;
        isReady = true;
    }

    public override void ActionAfterMove()
    {
        aiInfo.owner.SetBodyState(AIController.EAIBodyState.idle);
        // A participant counts as ready within squared distance 0.5 (about 0.71 units) of
        // gatherPoint or of the last point of its own path. If any participant is still away and
        // either has no path or is short of its path end, the method returns without finishing the
        // action.
        foreach (var p in participants) 
        {
            if(Vector3.SqrMagnitude(p.transform.GetCenter() - gatherPoint) > 0.5f)
            {
                if(p.ai.aiInfo.path != null && p.ai.aiInfo.path.vectorPath.Count > 0)
                {
                    if(Vector3.SqrMagnitude(p.transform.GetCenter() 
                        - p.ai.aiInfo.path.vectorPath.Last()) > 0.5f)
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
                
            }
        }
        //唠唠
        isDone = true;
        // Marks the gathering done and hands the owner a talk action.
        aiInfo.owner.SetCurrentAction(new AIActionTalk { Interval = talkTime,
            targetList = participants.FindAll(p => (p != aiInfo.ownerNPC)) });
    }
}

public class AIActionTalk : AIActionPlayAnim
{
    public List<NPC> targetList;
    float pauseInterval;
    private float lastTalkTime;

    public override void BeginAction()
    {
        AnimationName = "talk";
        if (aiInfo.ownerSkeleAnim)
        {
            aiInfo.owner.SetFacing(targetList.RandomItem().transform.position.x);
            aiInfo.owner.SetBodyState(AIController.EAIBodyState.anim, AnimationName);
            aiInfo.ownerSkeleAnim.AnimationState.Complete += AnimationState_Complete;

            aiInfo.owner.GetComponent<AudioComponent>()?.PlayAudio(AudioManager.AudioType.sfx_npc_talk);
        }
        lastTime = Time.fixedTime;
        pauseInterval = UnityEngine.Random.Range(.5f, 3.5f);
        lastTalkTime = Time.fixedTime;
        isReady = true;
    }

    public override void TickAction(float tick)
    {
        base.TickAction(tick);

        // Example: with the last talk at 10.0 and pauseInterval 2.0, the owner turns and restarts
        // the talk at the first tick after 12.0.
        if(Time.fixedTime - lastTalkTime > pauseInterval)
        {
            aiInfo.owner.SetFacing(targetList.RandomItem().transform.position.x);
            aiInfo.owner.SetBodyState(AIController.EAIBodyState.anim, AnimationName);
            lastTalkTime = Time.fixedTime;
            pauseInterval = UnityEngine.Random.Range(.5f, 3.5f);
        }
    }

    protected override void AnimationState_Complete(TrackEntry trackEntry)
    {
        if (trackEntry.Animation.Name == AnimationName)
        {
            aiInfo.owner.SetBodyState(AIController.EAIBodyState.idle);
        }

        //表情
        foreach (var target in targetList)
        {
            if(target.emotions.Count > 0)
            {
                // Each listener with emotions has a 25% chance per completed animation, whichever
                // animation it was.
                if(UnityEngine.Random.value < 0.25f)
                {
                    target.ai.SetBodyState(AIController.EAIBodyState.anim,
                        target.emotions.RandomItem());
                }
            }
        }
    }
}
