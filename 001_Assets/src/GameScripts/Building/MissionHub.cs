/*
 * Gives an NPC title a Spine graphic built from the skeleton data and material of a briefly
 * spawned indicator. It then plays a one-shot "standby" every 5 to 8 seconds and goes back to a
 * looping "idle" when that completes. Awake builds the graphic, OnEnable and OnDisable add and
 * remove the completion handler, and FixedUpdate drives the timer.
 */
using QuickEye.UGUI;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class MissionHub : Interactable
{
    public GameObject ovrdIndicator;
    private NpcTitle _title;
    private SkeletonGraphic _skeleton;

    void Awake()
    {
        // NpcTitle is read from the first child of the first child; without it no graphic is
        // built, and the timer and handlers skip their work.
        _title = transform.GetChild(0).GetChild(0).GetComponent<NpcTitle>();
        if(ovrdIndicator != null && _title != null)
        {
            var go = GameManager.Instance.Spawn(ovrdIndicator);
            var sa = go.GetComponent<SkeletonAnimation>();
            _skeleton = SkeletonGraphic.AddSkeletonGraphicComponent(_title.spineRoot.gameObject, sa.skeletonDataAsset, sa.GetComponent<MeshRenderer>().material);
            GameManager.Instance.Despawn(go);
        }
    }

    public override void OnEnable()
    {
        base.OnEnable();
        if(_skeleton != null && _skeleton.AnimationState != null)
            _skeleton.AnimationState.Complete += AnimationState_Complete;
    }

    private float animInterval;

    void FixedUpdate()
    {
        // animInterval starts at 0, so the first FixedUpdate that has a skeleton plays standby at
        // once.
        animInterval -= Time.fixedDeltaTime;
        if (animInterval <= 0 && _skeleton != null && _skeleton.AnimationState != null)
        {
            animInterval = Random.Range(5f, 8f);
            _skeleton.AnimationState.SetAnimation(0, "standby", false);
        }
    }

    public override void OnDisable()
    {
        if(_skeleton != null && _skeleton.AnimationState != null)
            _skeleton.AnimationState.Complete -= AnimationState_Complete;
        base.OnDisable();
    }

    protected virtual void AnimationState_Complete(TrackEntry trackEntry)
    {
        if (trackEntry.Animation.Name == "standby")
            _skeleton.AnimationState.SetAnimation(0, "idle", true);
    }
}
