/*
 * A neutral NPC that offers three choices. Choice 0 plays a transform animation, spawns an enemy
 * at the animation's event and then despawns. Choice 1 grants 100 coins, plays a give animation,
 * then despawns. Any other choice spawns a servant, adds it to the home base and despawns at once.
 * Names and descriptions are looked up under keys of the form Prop/<prop id>/<n>/<kind>, where n
 * is the button index, or 4 when no button is given. Each choice fires the neutral-NPC interaction
 * event.
 */
using UnityEngine;
using Spine.Unity;
using UnityEngine.Events;

public class Set : Interactable
{
    public int TotalPlayNum = 1;
    public SkeletonAnimation skeleAnim;

    /// <summary>
    /// transformAnim is also compared against Spine event names, so the transform animation must
    /// fire an event with the same name for the enemy to spawn.
    /// </summary>
    protected string transformAnim = "transform";
    protected string giveAnim = "atk3";

    public static UnityAction OnSetDefeat;


    private void Start()
    {
        // Falls back to the first SkeletonAnimation in the children when none is assigned.
        if(!skeleAnim)
        {
            skeleAnim = GetComponentInChildren<SkeletonAnimation>();
        }
    }

    public override int GetBtnNum()
    {
        // Fixed at three buttons, matching the three branches of OnInteract.
        return 3;
    }

    public override string GetName(Transform btn = null)
    {
        if (!btn)
        {
            // With no button the panel header uses the slot 4 key, e.g.
            // Prop/<id>/4/PropInteractiveName.
            return I2.Loc.LocalizationManager.GetTranslation(ETranslateType.Prop.ToString() + "/" + GetComponent<Prop>().id.ToString()
                        + "/" + (4).ToString() + "/" + ETranslateType.PropInteractiveName.ToString());
        }
        if (btn.parent.GetSiblingIndex()==0)
        {
            return I2.Loc.LocalizationManager.GetTranslation(ETranslateType.Prop.ToString() + "/" + GetComponent<Prop>().id.ToString()
                + "/" + (0).ToString() + "/" + ETranslateType.PropInteractiveName.ToString());
        }
        else if (btn.parent.GetSiblingIndex() == 1)
        {
            return I2.Loc.LocalizationManager.GetTranslation(ETranslateType.Prop.ToString() + "/" + GetComponent<Prop>().id.ToString()
                + "/" + (1).ToString() + "/" + ETranslateType.PropInteractiveName.ToString());
        }
        else
        {
            // Any index other than 0 or 1 uses the slot 2 key, matching the servant branch.
            return I2.Loc.LocalizationManager.GetTranslation(ETranslateType.Prop.ToString() + "/" + GetComponent<Prop>().id.ToString()
                + "/" + (2).ToString() + "/" + ETranslateType.PropInteractiveName.ToString());
        }
    }

    public override string GetInfo(Transform btn = null)
    {
        if (!btn)
        {
            return I2.Loc.LocalizationManager.GetTranslation(ETranslateType.Prop.ToString() + "/" + GetComponent<Prop>().id.ToString()
                        + "/" + (4).ToString() + "/" + ETranslateType.PropInteractiveInfo.ToString());
        }
        if (btn.parent.GetSiblingIndex() == 0)
        {
            return I2.Loc.LocalizationManager.GetTranslation(ETranslateType.Prop.ToString() + "/" + GetComponent<Prop>().id.ToString()
                + "/" + (0).ToString() + "/" + ETranslateType.PropInteractiveInfo.ToString());
        }
        else if (btn.parent.GetSiblingIndex() == 1)
        {
            return I2.Loc.LocalizationManager.GetTranslation(ETranslateType.Prop.ToString() + "/" + GetComponent<Prop>().id.ToString()
                + "/" + (1).ToString() + "/" + ETranslateType.PropInteractiveInfo.ToString());
        }
        else
        {
            return I2.Loc.LocalizationManager.GetTranslation(ETranslateType.Prop.ToString() + "/" + GetComponent<Prop>().id.ToString()
                + "/" + (2).ToString() + "/" + ETranslateType.PropInteractiveInfo.ToString());
        }
    }

    public override bool CheckInteractable()
    {
        return base.CheckInteractable() && interactCount < TotalPlayNum;
    }

    public override void OnInteract(Transform btn = null)
    {
        base.OnInteract(btn);
        if (btn.parent.GetSiblingIndex()==0)
        {
            // Both handlers are subscribed only on this path, and each removes itself once its
            // animation's name matches.
            skeleAnim.AnimationState.SetAnimation(0, transformAnim, false);
            skeleAnim.AnimationState.Event += AnimationState_Event;
            skeleAnim.AnimationState.Complete += AnimationState_Complete;
        }
        else if (btn.parent.GetSiblingIndex() == 1)
        {
            PlayerController.Instance.AddCoin(100);
            skeleAnim.AnimationState.SetAnimation(0, giveAnim, false);
            // The give path needs only the Complete handler, which despawns this object when atk3
            // finishes.
            skeleAnim.AnimationState.Complete += AnimationState_Complete;
        }
        else
        {
            var gSvTsf = GameManager.Instance.Spawn(PropManager.GetPropGO(EPropId.nsv_set), transform.position);
            HomeBaseController.Instance.AddServant(gSvTsf.GetComponent<Servant>());
            // The servant path despawns immediately, with no animation.
            GameManager.Instance.Despawn(transform);
        }
        GameManager.Instance.SceneManager_TD.OnInteractWithNeutralNPC?.Invoke();
    }

    private void AnimationState_Complete(Spine.TrackEntry trackEntry)
    {
        // Complete fires for every track entry, so the name check limits despawning to the two
        // choice animations.
        if(trackEntry.Animation.Name == transformAnim || trackEntry.Animation.Name == giveAnim)
        {
            skeleAnim.AnimationState.Complete -= AnimationState_Complete;
            GameManager.Instance.Despawn(transform);
        }
    }

    private void AnimationState_Event(Spine.TrackEntry trackEntry, Spine.Event e)
    {
        // The enemy appears at the event mid-animation, before Complete despawns this object.
        if(e.Data.Name == transformAnim)
        {
            skeleAnim.AnimationState.Event -= AnimationState_Event;
            GameManager.Instance.Spawn(PropManager.GetPropGO(EPropId.nenm_set), transform.position);
        }
    }
}
