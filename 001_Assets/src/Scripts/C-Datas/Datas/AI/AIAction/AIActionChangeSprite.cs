/*
 * Sets the owner's SpriteRenderer to sprite when the action starts. Reset restores resetSprite,
 * and leaves the current sprite unchanged when resetSprite is unassigned.
 */
using UnityEngine;
using cfg;
using AYellowpaper.SerializedCollections;
using UnityEngine.Events;
using Gondola.Fresh.SoundFramework;
using Spine.Unity;
using Spine;

public class AIActionChangeSprite : AIAction
{
    public Sprite sprite;
    public Sprite resetSprite;

    public override void BeginAction()
    {
        aiInfo.owner.GetComponent<SpriteRenderer>().sprite = sprite;
        base.BeginAction();
    }

    public override void Reset()
    {
        base.Reset();
        if(resetSprite != null)
        {
            aiInfo.owner.GetComponent<SpriteRenderer>().sprite = resetSprite;
        }
    }
}
