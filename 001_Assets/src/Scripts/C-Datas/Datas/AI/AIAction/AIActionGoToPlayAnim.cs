/*
 * Walks the owner to target, or to targetPosition when target is unset. It then faces that point,
 * switches to playing animName and invokes OnMoveComplete. Move force can be scaled or overridden
 * for the trip and is restored on exit. With stopOnStuck set, the walk ends early when the owner
 * barely moves.
 */
using System.Collections;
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

public class AIActionGoToPlayAnim : AIActionGoPath
{
    [HideInInspector]
    public Transform target;
    [HideInInspector]
    public Vector3 targetPosition;
    public string animName;

    //when complete, do action
    public UnityAction OnMoveComplete;

    public bool stopOnStuck;
    public float MoveForceMod = 1f;
    /// <summary>
    /// A negative value means no override. A value of 0 or more replaces the scaled force, and it
    /// is reset to -1 on exit.
    /// </summary>
    public float MoveForceOvrd = -1f;

    private float orgMoveForce = -1f;
    float _stopTimeThreshold;

    Queue<float> _moveDistQueue;
    Queue<float> _moveTickQueue;

    Vector3 _lastTickPos;
    public override void BeginAction()
    {
        if(stopOnStuck)
        {
            _moveDistQueue ??= new Queue<float>();
            _moveTickQueue ??= new Queue<float>();

            _moveDistQueue.Clear();
            _moveTickQueue.Clear();

            _stopTimeThreshold = 0.4f;
        }

        if (orgMoveForce <= 0f)
        {
            orgMoveForce = aiInfo.owner.MoveForce;
        }

        // Example: an original force of 10 with MoveForceMod 1.5 gives 15, unless MoveForceOvrd is
        // 0 or above.
        aiInfo.owner.MoveForce = orgMoveForce * MoveForceMod;

        if (MoveForceOvrd >= 0f)
        {
            aiInfo.owner.MoveForce = MoveForceOvrd;
        }

        if (target) 
        {
            aiInfo.path = ABPath.Construct(aiInfo.ownerCenter, target.GetCenter());
        }
        else
        {
            aiInfo.path = ABPath.Construct(aiInfo.ownerCenter, targetPosition);
        }
        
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

    public override void TickAction(float tick)
    {
        if(stopOnStuck)
        {
            _moveDistQueue.Enqueue(Vector3.Distance(_lastTickPos, aiInfo.owner.transform.position));
            _moveTickQueue.Enqueue(tick);

            // This is a sliding window over recent ticks. Once the summed tick time passes 0.4 s,
            // less than 0.2 units of total movement in the window counts as stuck. Otherwise the
            // oldest sample is dropped. Example: ticks of 0.1 s moving 0.03 each reach 0.5 s and
            // 0.15 units, so the owner idles and the action finishes.
            if(_moveTickQueue.Sum() > _stopTimeThreshold)
            {
                if (_moveDistQueue.Sum() < .2f)
                {
                    aiInfo.owner.SetBodyState(AIController.EAIBodyState.idle);
                    isDone = true;
                    return;
                }
                else
                {
                    _moveDistQueue.Dequeue();
                    _moveTickQueue.Dequeue();
                }
            }
            
            // Recorded after the check, so the next tick measures the distance moved since this
            // one.
            _lastTickPos = aiInfo.owner.transform.position;
        }
        
        base.TickAction(tick);
    }

    public override void ActionAfterMove()
    {
        aiInfo.owner.SetBodyState(AIController.EAIBodyState.idle);

        if (target)
        {
            aiInfo.owner.SetFacing(target.position.x);
        }
        else
        {
            aiInfo.owner.SetFacing(targetPosition.x);
        }
        aiInfo.owner.SetCurrentAction(new AIActionPlayAnim { AnimationName = animName });
        //do other stuff
        OnMoveComplete?.Invoke();
        base.ActionAfterMove();
    }

    public override void ExitAction()
    {
        // Skips all restoring when the owner info or the owner is gone.
        if (aiInfo == null || aiInfo.owner == null)
            return;

        aiInfo.owner.MoveForce = orgMoveForce;
        orgMoveForce = -1f;
        MoveForceOvrd = -1f;
        target = null;
        base.ExitAction();
    }
}
