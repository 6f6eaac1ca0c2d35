/*
 * Plays the animation on the PhoenixTower owner and makes every other dot in its activatingDot
 * list play the same animation and Interval through a new AIActionPlayAnim. The owner's "shoot"
 * event spawns the phoenix, and events are not passed on to the base handler.
 */
using Spine;
using UnityEngine;
using Event = Spine.Event;

public class AIActionSpawnPhoenix : AIActionPlayAnim
{
    PhoenixTower phoenix = null;
    public override void BeginAction()
    {
        base.BeginAction();
        phoenix = aiInfo.owner.GetComponent<PhoenixTower>();
        foreach (var dot in phoenix.magicCircleDot.activatingDot)
        {
            if (dot == phoenix.magicCircleDot)
                continue;
            dot.GetComponent<AIController>().SetCurrentAction(new AIActionPlayAnim()
            {
                AnimationName = this.AnimationName,
                Interval = this.Interval
            });
        }
    }

    protected override void AnimationState_Event(TrackEntry trackEntry, Event e)
    {
        if (e.Data.Name == "shoot")
        {
            phoenix.SpawnPhoenix();
        }
    }
}
