/*
 * Drives the mail indicator above the camp mailbox. Start subscribes to the mail-list and
 * mail-panel-closed events, requests the mail list at once and then every interval seconds, and
 * claims leftover attachments once after one second. It also builds a UI spine graphic under the
 * title from the ovrdIndicator prefab. Each event, and a random 2 to 5 second timer in
 * FixedUpdate, recomputes the indicator from SdkManager.localMails. An unclaimed gift plays the
 * spine standby animation; otherwise unread mail shows a pulsing red dot, and when nothing is
 * pending both are hidden.
 */
using System;
using System.Linq;
using Builtin.Common.Framework;
using DG.Tweening;
using Framework.Resource;
using Newtonsoft.Json;
using RowData;
using Sirenix.OdinInspector;
using Spine.Unity;
using UniRx;
using UnityEngine;
using UnityEngine.Serialization;
using Observable = UniRx.Observable;

public class CampMail : Interactable
{
    private const string kTag = nameof(CampMail);

    public GameObject ovrdIndicator;
    public Reference<Sprite> newMail;

    /// <summary>
    /// Polling period in seconds; 2 * 60 gives two minutes.
    /// </summary>
    [SerializeField] private float interval = 2 * 60f;
    private IDisposable _disposable;

    private EventGroup _eventGroup = new EventGroup();

    private SkeletonGraphic _skeleton;
    [SerializeField] private NpcTitle title;
    /// <summary>
    /// Seconds until the next indicator refresh; after the first refresh it is reset to a random
    /// value from 2 to 5.
    /// </summary>
    [SerializeField] private float animInterval;

    private void Start()
    {
        _eventGroup ??= new EventGroup();
        _eventGroup.AddListener<Events.GetMails>(OnGetMail);
        _eventGroup.AddListener<Events.CloseUIMailPanel>(OnCloseUIMailPanel);
        _eventGroup.AddTo(this);

        SendGetMailsRequestInterval();
        
        UpdateEx.DelayRun(1f, SendClaimAttachment);

        if (title != null)
        {
            // The prefab is spawned only to read its SkeletonAnimation data asset and material. A
            // SkeletonGraphic is built from them under title.spineRoot and moved down 32 units,
            // then the spawned instance is despawned.
            var graphic = GameManager.Instance.Spawn(ovrdIndicator);
            var skeleton = graphic.GetComponent<SkeletonAnimation>();
            _skeleton = SkeletonGraphic.AddSkeletonGraphicComponent(title.spineRoot.gameObject,
                skeleton.skeletonDataAsset, skeleton.GetComponent<MeshRenderer>().material);
            title.spineRoot.gameObject.transform.SetLocalPositionY(-32);
            GameManager.Instance.Despawn(graphic);
        }
    }

    public override void OnEnable()
    {
        base.OnEnable();
        if (_skeleton != null && _skeleton.AnimationState != null)
        {
            _skeleton.AnimationState.Complete += AnimationState_Complete;
        }
    }

    private void FixedUpdate()
    {
        animInterval -= Time.fixedDeltaTime;
        if (animInterval <= 0 && _skeleton != null && _skeleton.AnimationState != null)
        {
            animInterval = UnityEngine.Random.Range(2f, 5f);
            RefreshIndicator();
        }
    }

    public override void OnDisable()
    {
        if (_skeleton != null && _skeleton.AnimationState != null)
        {
            _skeleton.AnimationState.Complete -= AnimationState_Complete;
        }
        base.OnDisable();
    }

    protected virtual void AnimationState_Complete(Spine.TrackEntry trackEntry)
    {
        // SetIndicator plays standby once; when it finishes, the track loops idle instead.
        if (trackEntry.Animation.Name == "standby")
        {
            _skeleton.AnimationState.SetAnimation(0, "idle", true);
        }
    }

    private void SendGetMailsRequestInterval()
    {
        SendGetMails();
        // Interval first emits only after one full period, which is why SendGetMails is called
        // directly above. AddTo(this) disposes the subscription when this GameObject is destroyed,
        // and _disposable lets ResendGetMailsRequest cancel and restart it.
        _disposable = Observable.Interval(TimeSpan.FromSeconds(interval))
            .Subscribe(_ =>
            {
                SendGetMails();
            })
            .AddTo(this);
    }

    private void SendGetMails()
    {
        SdkManager.SendGetMailsRequest();
    }

    private void SendClaimAttachment()
    {
        SdkManager.ClaimMailAttachments(1) // what an earlier session left, once: polling on would take what the mail panel's own claim waits for
            .Subscribe(
                null,
                exp =>
                {
                });
    }

    private void OnCloseUIMailPanel(Events.CloseUIMailPanel obj)
    {
        RefreshIndicator();
    }

    private void OnGetMail(Events.GetMails getMails)
    {
        RefreshIndicator();
    }

    private void RefreshIndicator()
    {
        // New mail means a mail that is unread and not deleted; a new gift means an attachment not
        // yet accepted on a mail that is not deleted.
        var haveNewMail = SdkManager.localMails.Any(t => !t.isRead && !t.isDeleted);
        var haveNewGift = SdkManager.localMails.Any(t => t.hasAttachment && !t.isAccepted && !t.isDeleted);
        SetIndicator(haveNewMail, haveNewGift);
    }

    private void ResendGetMailsRequest()
    {
        _disposable?.Dispose();
        SendGetMailsRequestInterval();
    }

    void SetIndicator(bool haveNewMail,bool haveNewGift)
    {
        // A pending gift takes priority over unread mail: the red dot is hidden and the spine
        // indicator is shown.
        if (haveNewGift)
        {
            title.redDot.gameObject.SetActive(false);
            title.spineRoot.gameObject.SetActive(true);
            _skeleton.AnimationState.SetAnimation(0, "standby", false);
            
            title.showRedDot = false;
        }
        else
        {
            title.spineRoot.gameObject.SetActive(false);
            if (haveNewMail)
            {
                var sprite = haveNewMail ? newMail.Get() : null;
                
                // If the sprite cannot be loaded, showRedDot is cleared, but the red dot object is
                // still activated and its tween replayed.
                if (sprite)
                {
                    title.redDot.sprite = sprite;
                    title.showRedDot = true;
                }
                else
                {
                    title.showRedDot = false;
                }
                
                title.redDot.gameObject.SetActive(true);
                title.redDot.GetComponent<DOTweenAnimation>().DOPlay();
            }
            else
            {
                title.redDot.gameObject.SetActive(false);
            }
        }
    }
}
