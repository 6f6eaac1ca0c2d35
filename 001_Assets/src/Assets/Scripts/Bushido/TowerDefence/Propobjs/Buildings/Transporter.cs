/*
 * Plays a one-shot Spine entry animation that keeps a passenger hidden until the animation's
 * "show" event, then reveals it and fires OnShowPassager; when the animation completes, the
 * transporter despawns itself through GameManager. Setup is needed for each use, since OnDisable
 * unhooks the handlers and clears the passenger and callback.
 */
using Sirenix.OdinInspector;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;

public class Transporter : MonoBehaviour
{
    public string AnimName = "debut";
    protected SkeletonAnimation skeleAnim;
    protected Transform passager;
    public UnityAction OnShowPassager;

    public void Setup(Transform inPassageer)
    {
        skeleAnim = GetComponent<SkeletonAnimation>();
        if (skeleAnim)
        {
            skeleAnim.AnimationState.Event += AnimationState_Event;
            skeleAnim.AnimationState.Complete += AnimationState_Complete;
            // Not looping, so Complete fires once the entry animation ends.
            skeleAnim.AnimationState.SetAnimation(0, AnimName, false);
        }

        passager = inPassageer;
        passager?.gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        if (skeleAnim)
        {
            skeleAnim.AnimationState.Event -= AnimationState_Event;
            skeleAnim.AnimationState.Complete -= AnimationState_Complete;
        }
        passager = null;
        OnShowPassager = null;
    }

    private void AnimationState_Event(TrackEntry trackEntry, Spine.Event e)
    {
        if (e.Data.Name == "show")
        {
            passager?.gameObject.SetActive(true);
            OnShowPassager?.Invoke();
        }
    }

    private void AnimationState_Complete(TrackEntry trackEntry)
    {
        // The name check keeps the completion of any other animation from despawning the
        // transporter.
        if (trackEntry.Animation.Name == AnimName)
        {
            GameManager.Instance.Despawn(transform, 0f);
        }
    }
}
