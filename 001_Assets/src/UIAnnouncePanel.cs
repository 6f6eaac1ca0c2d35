/*
 * Shows an announcement for the current mission's advance level when the announce-start event
 * arrives, then reports back with the announce-end event. Awake subscribes to the start and check
 * events and to cutscene begin; OnDestroy unsubscribes them. Play either ends at once or fades the
 * panel in, fills the level text, starts the Spine graphic and plays the DOTween sequence. Every
 * exit path goes through SendEvent, which sends the end event and hides the panel. The Spine
 * graphic is frozen and hidden by default and freezes again when its "out" event fires.
 */
using DG.Tweening;
using Framework.UIKit;
using I2.Loc;
using TEngine;
using UnityEngine;
using UnityEngine.UI;

public class UIAnnouncePanel : UIView
{
    public static string path = "Assets/Prefabs/UI/UIAnnouncePanel.prefab";

    private DOTweenSequence _sequence;
    public Image bg;
    public Text level;
    public Text desc;
    public Spine.Unity.SkeletonGraphic graphic;
    public CanvasGroup canvasGroup;
    Spine.TrackEntry track;
    
    CanvasGroup _canvasGroup;
    /// <summary>
    /// Puts the panel in its hidden rest state: empty texts, transparent group, frozen and inactive
    /// Spine graphic. A cutscene that begins ends any running announcement through SendEvent.
    /// </summary>
    private void Awake()
    {
        _sequence = GetComponent<DOTweenSequence>();
        _canvasGroup = GetComponent<CanvasGroup>();
        
        GameEvent.AddEventListener(EventIds.event_announce_start, Play);
        GameEvent.AddEventListener(EventIds.event_announce_check, CheckActive);
        
        level.text = string.Empty;
        desc.text = string.Empty;
        canvasGroup.alpha = 0;
        graphic.freeze = true;
        graphic.gameObject.SetActive(false);
        if (CutsceneManager.Instance)
            CutsceneManager.Instance.OnCutsceneBegin += SendEvent;
    }

    /// <summary>
    /// Keeps the panel active only while a TD scene manager exists and no CMP scene manager does.
    /// </summary>
    void CheckActive()
    {
        gameObject.SetActive(GameManager.Instance.SceneManager_TD &&
                             !GameManager.Instance.SceneManager_CMP);
    }

    /// <summary>
    /// Pairs with the two subscriptions in Awake and must remove the same handlers, or the
    /// destroyed panel would still receive events.
    /// </summary>
    void ClearListener()
    {
        GameEvent.RemoveEventListener(EventIds.event_announce_start, Play);
        GameEvent.RemoveEventListener(EventIds.event_announce_check, CheckActive);
    }
    
    private void OnDestroy()
    {
        ClearListener();
        if (CutsceneManager.Instance)
            CutsceneManager.Instance.OnCutsceneBegin -= SendEvent;
    }

    /// <summary>
    /// Skips the announcement and still sends the end event when there is no game manager, TD scene
    /// or current mission, while guiding, or when the mission's advance is 0. Senders of the start
    /// event can therefore always wait for the end event.
    /// </summary>
    public void Play()
    {
        if (GameManager.Instance == null 
            || !GameManager.Instance.SceneManager_TD
            || GameManager.Instance.SceneManager_TD.currentMission == null 
            || GameManager.Instance.IsGuiding()
            || (GameManager.Instance.SceneManager_TD && GameManager.Instance.SceneManager_TD.currentMission != null && GameManager.Instance.SceneManager_TD.currentMission.advance == 0)
           )
        {
            SendEvent();
            return;
        }
        if (GameManager.Instance.SceneManager_TD)
        {
            gameObject.SetActive(true);
            if (canvasGroup)
            {
                // Starts from alpha 0 so the 1.5 second fade-in runs from fully transparent on
                // every Play.
                canvasGroup.alpha = 0;
                canvasGroup.DOFade(1, 1.5f);
            }
            if (graphic)
            {
                graphic.gameObject.SetActive(true);
                graphic.freeze = false;
                // The handler unsubscribes itself on the "out" event, so each Play adds it once
                // and it runs until that event.
                graphic.AnimationState.Event += AnimationState_Event;
            }

            SetLevelInfo();
            if (_sequence)
            {
                // The end event is sent only when the sequence completes, so the announcement's
                // length follows the sequence.
                _sequence.DOPlay().OnComplete(SendEvent);
            }
        }
        else
        {
            SendEvent();
        };
    }

    /// <summary>
    /// Builds localization keys from the mission type and advance. For example, an infinity mission
    /// with advance 3 reads "Advance/Infinity3/Name" and "Advance/Infinity3/Info". Any other
    /// mission type leaves both texts empty.
    /// </summary>
    void SetLevelInfo()
    {
        var lv = string.Empty;
        var des = string.Empty;
        if (GameManager.Instance.SceneManager_TD && GameManager.Instance.SceneManager_TD.currentMission != null)
        {
            switch (GameManager.Instance.SceneManager_TD.MissionType)
            {
                case EMissionType.infinity:
                    lv = LocalizationManager.GetTranslation("Advance/Infinity" + GameManager.Instance.SceneManager_TD.currentMission.advance + "/Name");
                    des = LocalizationManager.GetTranslation("Advance/Infinity" + GameManager.Instance.SceneManager_TD.currentMission.advance + "/Info");
                    break;
                case EMissionType.encounter:
                    lv = LocalizationManager.GetTranslation("Advance/Encounter" + GameManager.Instance.SceneManager_TD.currentMission.advance + "/Name");
                    des = LocalizationManager.GetTranslation("Advance/Encounter" + GameManager.Instance.SceneManager_TD.currentMission.advance + "/Info");
                    break;
                case EMissionType.simulateTraining:
                    lv = LocalizationManager.GetTranslation("Advance/SimulateTraining" + GameManager.Instance.SceneManager_TD.currentMission.advance + "/Name");
                    des = LocalizationManager.GetTranslation("Advance/SimulateTraining" + GameManager.Instance.SceneManager_TD.currentMission.advance + "/Info");
                    break;
            }
        }
        if (level) level.text = lv;
        if (desc) desc.text = des;
    }
    
    /// <summary>
    /// Plays the sequence backwards and, when that completes, also ends the announcement through
    /// SendEvent.
    /// </summary>
    public void Rewind()
    {
        if (_sequence)
        {
            _sequence.DORewind().OnComplete(SendEvent);
        }
    }

    /// <summary>
    /// Removes itself from the track's Complete event before freezing and hiding the graphic, so it
    /// runs once per subscription.
    /// </summary>
    void FreezeSpine(Spine.TrackEntry trackEntry)
    {
        trackEntry.Complete -= FreezeSpine;
        if (graphic)
        {
            graphic.freeze = true;
            graphic.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Resumes the frozen Spine graphic at half speed, so the animation goes on toward its "out"
    /// event.
    /// </summary>
    public void PlaySpineOutAnim()
    {
        if (graphic)
        {
            graphic.timeScale = 0.5f;
            graphic.freeze = false;
        }
    }
    
    /// <summary>
    /// Freezes the graphic on the frame of the "out" event and drops the handler, leaving the
    /// skeleton still on that pose.
    /// </summary>
    void AnimationState_Event(Spine.TrackEntry trackEntry, Spine.Event e){
        if (e.Data.Name == "out" && graphic)
        {
            graphic.AnimationState.Event -= AnimationState_Event;
            graphic.freeze = true;
        }
    }

    /// <summary>
    /// Sends the end event before it deactivates the panel.
    /// </summary>
    void SendEvent()
    {
        GameEvent.Send(EventIds.event_announce_end);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// The empty override makes the escape button do nothing on this panel.
    /// </summary>
    protected override void OnEscapeBtnClick()
    {
    }
}
