/*
 * Victory panel that plays a one-shot Spine animation, closes itself when that animation raises an
 * event, and animates its title. While enabled, its GameObject is registered with the blur command
 * buffer.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Spine;

/// <summary>
/// 胜利界面
/// </summary>
public class UIMissionLvClearPanel : UIPanel
{
    public static string path = "Assets/Prefabs/UI/UIMissionLvClearPanel.prefab";

    public Text title;
    public Spine.Unity.SkeletonGraphic skeletonGraphic;

    public override void OnActivate(params object[] objs)
    {
        var transDur = 0.3f;
        base.OnActivate(objs);
        // The handler is attached to the track entry returned by this SetAnimation call, so any
        // Spine event fired by this playback closes the panel.
        skeletonGraphic.AnimationState.SetAnimation(0, "animation", false).Event += (args, e) =>
        {
            SetActive(false);
        };

        // The title is reset first because the previous activation slid it 500 units left.
        title.transform.localScale = Vector3.one;
        title.transform.position = title.transform.parent.position;
        // A punch of strength one with 10 vibrations over 0.6 seconds, starting 0.1 seconds in;
        // the slide-out follows at 1.5 seconds.
        title.rectTransform.DOPunchScale(Vector2.one, transDur * 2f, 10).SetDelay(0.1f);
        title.rectTransform.DOAnchorPos(Vector2.left * 500f, transDur).SetEase(Ease.InOutBack).SetDelay(1.5f);
    }
    
    protected override void OnDeactivateComplete()
    {
        base.OnDeactivateComplete();
    }

    void OnEnable(){
        // Paired with OnDisable so the blur registration lives exactly as long as the panel is
        // enabled.
        DualKawaseBlurCommandBuffer.Register(this.gameObject);
    }

    void OnDisable(){
        DualKawaseBlurCommandBuffer.UnRegister(this.gameObject);
    }
}
