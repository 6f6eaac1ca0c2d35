/*
 * Runs timeline cutscenes through a single scene instance. BeginCutscene plays a
 * DirectorController, spawning a copy when started by id. It points the Cinemachine target group
 * and cutscene camera at the director, hides gameplay UI, blocks player interaction and slides the
 * letterbox bars in. EndCutscene runs from the director's stopped event, or from Update once time
 * passes the duration; it undoes each step and restores the saved game scale. bOnCutscene blocks a
 * second start while one runs. Static helpers let timeline events drive the dialog panel,
 * portraits, letterbox and camera focus, and keep in-memory cutscene flags plus an actor list used
 * to despawn duplicates.
 */
using System;
using System.Collections.Generic;
using Bizzini.TimelineEzEvents;
using Cinemachine;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using Object = UnityEngine.Object;
using Sirenix.OdinInspector;
using Spine.Unity;

public class CutsceneManager : SerializedMonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; every static helper below reads through it, so they need a manager in the
    /// loaded scene.
    /// </summary>
    public static CutsceneManager Instance;

    /// <summary>
    /// Templates indexed by BeginCutscene(CutsceneId); the template itself is never played, a
    /// spawned copy is. A missing key makes the indexer throw KeyNotFoundException.
    /// </summary>
    public Dictionary<string, DirectorController> CutsceneDict = new();
    /// <summary>
    /// Also set directly by SetOnCutScene, which skips the director, camera and letterbox work.
    /// </summary>
    public bool bOnCutscene = false;

    public CinemachineVirtualCamera VCam_Cutscene;
    public CinemachineTargetGroup TargetGroup;
    //Cinematic
    public RectTransform UpperBound;
    public RectTransform BottomBound;

    /// <summary>
    /// The director now playing; EndCutscene clears it only when the stopped director is this one.
    /// SpawnEnemyAroundDirector and TargetGroupFocusDirector need it set.
    /// </summary>
    [HideInInspector] public DirectorController directorCtrl;
    [HideInInspector] public Dictionary<Transform, Transform> followMember = new();
    [HideInInspector] public Transform followMemberAncor;
    /// <summary>
    /// Enemies spawned by SpawnEnemyAroundDirector, grouped by a caller-chosen name; cleared in
    /// EndCutscene, so group names last for one cutscene.
    /// </summary>
    protected Dictionary<string, List<AIController>> ActorDict = new();
    /// <summary>
    /// Raised by BeginCutscene and EndCutscene, and also by SetOnCutScene.
    /// </summary>
    [HideInInspector] public UnityAction OnCutsceneBegin;
    [HideInInspector] public UnityAction OnCutsceneEnd;

    #region 紀錄有無看過過場
    public List<CutsceneId> SeenCutsceneList = new();

    /// <summary>
    /// Written only by SetCinematicView, not by BeginCutscene or EndCutscene even though they move
    /// the same bars; SetDialogContent reads it to choose the dialog lift.
    /// </summary>
    private bool onCinematicView = false;
    #endregion

    #region 過場Flag

    /// <summary>
    /// In-memory only: a flag reads false until SetFlag sets it, and Init replaces the whole
    /// dictionary.
    /// </summary>
    private Dictionary<CutsceneFlagId,bool> _cutsceneFlagDict;

    public static bool GetFlagState(CutsceneFlagId id)
    {
        if (Instance._cutsceneFlagDict == null)
        {
            Init();
        }
        // Reading an unknown id stores false for it, so the dictionary grows with every id
        // queried.
        if(!Instance._cutsceneFlagDict.ContainsKey(id))
            Instance._cutsceneFlagDict[id]=false;
        return Instance._cutsceneFlagDict[id];
    }
    public static void SetFlag(CutsceneFlagId id)
    {
        if (Instance._cutsceneFlagDict == null)
        {
            Init();
        }
        Instance._cutsceneFlagDict[id] = true;
    }

    /// <summary>
    /// Runs at load, but only builds the dictionary when Instance already exists; GetFlagState and
    /// SetFlag call it again while the dictionary is null.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void Init()
    {
        if (Instance)
        {
            Instance._cutsceneFlagDict = new Dictionary<CutsceneFlagId, bool>();
        }
    }
    #endregion
    
    #region Dialog

    public List<Sprite> dialogImgList=new();
    /// <summary>
    /// Keyed by EPortraitId.ToString(), so keys must match the enum member names exactly.
    /// </summary>
    public Dictionary<string, PortraitData> dialogPortraitData=new();
    public struct PortraitData
    {
        public Sprite image;
        public SkeletonDataAsset skeletonAsset;
        public string animName;
        public string skinName;
        public bool loop;
    }

    #endregion

    /// <summary>
    /// Game scale saved at BeginCutscene and handed back to MultiplyTimeEffect at EndCutscene, then
    /// reset to 1.
    /// </summary>
    protected float beginCutsceneGameScale = 1.0f;

    #region CachedActorList
    /// <summary>
    /// Static, so it outlives a manager instance; actors add themselves. Destroyed entries compare
    /// equal to null and are pruned by the duplicate scans; Logout empties it.
    /// </summary>
    [Tooltip("Need register on each actor's script")]
    public static List<GameObject> cachedActor = new();

    #endregion
     
    private void Awake()
    {
        // A newer manager wins: the older instance's whole GameObject is destroyed.
        if (Instance)
        {
            Debug.LogError("Has more than one Instance in the scene.");
            Destroy(Instance.gameObject);
        }
        Instance = this;
    }

    private void Start()
    {
        if (!VCam_Cutscene)
        {
            // The true argument lets the search include inactive children.
            VCam_Cutscene = GetComponentInChildren<CinemachineVirtualCamera>(true);
        }
        if (!TargetGroup)
        {
            TargetGroup = GetComponentInChildren<CinemachineTargetGroup>(true);
            // The LateUpdate mode is set only on a group found here, not on one assigned in the
            // inspector.
            TargetGroup.m_UpdateMethod = CinemachineTargetGroup.UpdateMethod.LateUpdate;
        }

        if (followMember == null)
        {
            followMember = new Dictionary<Transform, Transform>();
        }
        if (followMemberAncor == null)
        {
            followMemberAncor = (new GameObject()).transform;
        }

    }


    /// <summary>
    /// While a cutscene runs, a paused director is resumed every frame, and reaching initialTime
    /// plus duration ends it even if stopped never fires. EndCutscene unsubscribes from stopped, so
    /// this path and the event do not end the same director twice.
    /// </summary>
    private void Update()
    {
        if (bOnCutscene && directorCtrl && directorCtrl.Director)
        {
            if (directorCtrl.Director.state != PlayState.Playing)
            {
                directorCtrl.Director.Resume();
            }

            if ((directorCtrl.Director.time - directorCtrl.Director.initialTime) >= directorCtrl.Director.duration)
            {
                EndCutscene(directorCtrl.Director);
            }
        }
    }

    /// <summary>
    /// Despawns registered actors that share the template's Prop id first, then spawns a copy at
    /// the template's position and plays that copy.
    /// </summary>
    public void BeginCutscene(CutsceneId id)
    {
        if (bOnCutscene)
            return;

        RemoveDuplicatedActor(CutsceneDict[id]);
        Transform t = GameManager.Instance.Spawn(CutsceneDict[id].gameObject, CutsceneDict[id].transform.position);
        BeginCutscene(t.GetComponent<DirectorController>());
    }
    public void BeginCutscene(DirectorController inDirector)
    {
        if (bOnCutscene)
            return;

        directorCtrl = inDirector;
        // Played before the seen-list save and before bOnCutscene is set.
        directorCtrl.SetupAndPlay();
        //SaveThisCutsceneSeen
        GameManager.Instance.SaveSeenCutsceneList(directorCtrl.id);
        //Add member
        if (directorCtrl.actors.Count<=0)
        {
            // With no listed actors the camera frames the director transform itself; otherwise
            // each actor joins with weight and radius 1.
            TargetGroup.AddMember(directorCtrl.transform,1.0f,1.0f);
        }
        else
        {
            foreach (var tf in directorCtrl.actors)
            {
                TargetGroup.AddMember(tf,1.0f,1.0f);
            }
        }
        //Others
        bOnCutscene = true;
        // Raised from the 0 set in EndCutscene; Cinemachine shows the highest-priority live
        // camera.
        VCam_Cutscene.Priority = 10;
        UIManager.Instance.PausePanel.Close();
        if (PlayerController.Instance)
        {
            // Drops any card or skill drag in progress so nothing stays held under the cutscene.
            PlayerController.Instance.EndDragCard();
            PlayerController.Instance.EndDragSkill();
        }
        UIManager.Instance.ClearAllUI();
        UIManager.Instance.UILookAroundPanel.SetActive(false);

        //Control Game Time
        beginCutsceneGameScale = GameManager.Instance.GameScale;
        GameManager.Instance.MultiplyTimeEffect(1.0f);

        
        // Bar offset is the gap between 21:9 and the screen ratio, times 100, capped at 65. For
        // example, 16:9 gives (2.333-1.778)*100 ≈ 55.6, 4:3 gives 100 capped to 65, and 21:9 gives
        // 0. SetCinematicView and SetDialogContent use the same formula.
        float ratio = (float)Screen.width / Screen.height; 
        float _targetYOffset = (21.0f/9.0f-ratio)*100.0f;
        _targetYOffset = Mathf.Min(_targetYOffset, 65.0f);
        //Cinematic
        UpperBound.DOAnchorPosY(-_targetYOffset, 1.0f).SetUpdate(true).SetUpdate(true);
        UpperBound.DOAnchorPosY(-_targetYOffset, 1.0f).SetUpdate(true).SetUpdate(true);
        BottomBound.DOAnchorPosY(_targetYOffset,1.0f).SetUpdate(true).SetUpdate(true);
        OnCutsceneBegin?.Invoke();

        // Lets the director's own stop end the cutscene; EndCutscene removes this handler.
        directorCtrl.Director.stopped += (EndCutscene);
        // Interaction is switched off a frame later, so it stays on for the rest of this frame.
        UpdateEx.NextFrameRun(delegate { if (PlayerController.Instance) PlayerController.Instance.canInteract = false; });
    }
    
     
    /// <summary>
    /// Resets state in roughly the reverse order of BeginCutscene; reached from the stopped event,
    /// from Update, or by a direct call.
    /// </summary>
    public void EndCutscene(PlayableDirector playableDirector)
    {
        bOnCutscene = false;

        TargetGroup.RemoveMember(playableDirector.transform);
        // Clearing m_Targets after RemoveMember drops every target, including actors and spawned
        // enemies.
        TargetGroup.m_Targets = null;
        // Only the current director is forgotten and has its child Canvas hidden; stopping some
        // other director still ends the cutscene state.
        if (directorCtrl!=null && playableDirector.transform==directorCtrl.transform)
        {
            directorCtrl = null;
            playableDirector.GetComponentInChildren<Canvas>(true)?.gameObject.SetActive(false);
        }
        playableDirector.stopped -= EndCutscene;

        float ratio = (float)Screen.width / Screen.height; 
        float _targetYOffset = (21.0f/9.0f-ratio)*100.0f;
        _targetYOffset = Mathf.Min(_targetYOffset, 65.0f);
        //Cinematic
        UpperBound.DOAnchorPosY(_targetYOffset, 0.5f).SetUpdate(true).SetUpdate(true);
        BottomBound.DOAnchorPosY(-_targetYOffset,0.5f).SetUpdate(true).SetUpdate(true);

        VCam_Cutscene.Priority = 0;
        ActorDict.Clear();
        UIManager.Instance.ReturnAllUI();
        UIManager.Instance.UILookAroundPanel.SetActive(true);
        // The look-around panel starts at the cutscene camera's position.
        UIManager.Instance.UILookAroundPanel.transform.position = VCam_Cutscene.transform.position;

        GameManager.Instance.MultiplyTimeEffect(beginCutsceneGameScale);
        beginCutsceneGameScale = 1.0f;

        OnCutsceneEnd?.Invoke();
        if (PlayerController.Instance)
            PlayerController.Instance.canInteract = true;
    }



    /// <summary>
    /// Needs directorCtrl set. The enemy spawns at the director with the current wave count and
    /// joins the named group and the camera group. It is then told to walk to empty land from the
    /// director position.
    /// </summary>
    public void SpawnEnemyAroundDirector(EPropId id, string actorGroup)
    {
        Transform t = WaveManager.Instance.SpawnEnemy(id,directorCtrl.transform.position,WaveManager.Instance.WaveCount);
        if (!ActorDict.ContainsKey(actorGroup)) { ActorDict.Add(actorGroup, new List<AIController>()); }
        ActorDict[actorGroup].Add(t.GetComponent<AIController>());
        
        TargetGroup.AddMember(t,1.0f,1.0f);
        t.GetComponent<AIController>().SetCurrentAction(new AIActionWalkToEmptyLand()
            {spawnPos = CutsceneManager.Instance.directorCtrl.transform.position, bTotalEmpty = true});
    }
    /// <summary>
    /// Groups with fewer than num actors are skipped entirely; with exactly num all are used, and
    /// with more, num random ones are picked. Only actors with no current action get the animation.
    /// For example, with a group of 5 and num 3, three random picks are made, and any of them still
    /// walking ignores the call.
    /// </summary>
    public void RandomEnemyPlayAnm(string actorGroup, int num, string animName, bool bReset)
    {
        if(!ActorDict.ContainsKey(actorGroup) || ActorDict[actorGroup].Count<num)
            return;
        
        List<AIController> tempList = ActorDict[actorGroup];
        if (ActorDict[actorGroup].Count > num)
        {
            tempList = ActorDict[actorGroup].RandomItems(num, false);
        }
        
        foreach (var t in tempList)
        {
            if (t.currentAction == null)
            {
                t.SetCurrentAction(new AIActionPlayAnim()
                {
                    AnimationName = animName,
                    bResetAnim = bReset
                });
            }
        }
        
    }

    /// <summary>
    /// Turns each actor toward the x of the home base's center; empty or unknown groups do nothing.
    /// </summary>
    public void AllActorFaceHomebase(string actorGroup)
    {
        if (!ActorDict.ContainsKey(actorGroup) || ActorDict[actorGroup].Count <= 0)
            return;

        HomeBaseController homebase = HomeBaseController.Instance;
        foreach (var actor in ActorDict[actorGroup])
        {
            actor.SetFacing(homebase.transform.GetCenter().x);
        }
        
    }
    public void ScreenShake(float duration, float amplitude, float frequency)
    {
        // No shake happens when GameManager holds no CameraShaker.
        GameManager.Instance.CameraShaker?.ShakeCamera(duration,amplitude,frequency);
    }

    /// <summary>
    /// Replaces all camera targets with the director alone.
    /// </summary>
    public void TargetGroupFocusDirector()
    {
        TargetGroup.m_Targets = null;
        TargetGroup.AddMember(directorCtrl.transform,1.0f,1.0f);
    }
    public Sprite GetImageByIndex(int index)
    {
        // An out-of-range index returns null, so the panel gets no image.
        if (index < 0 || index >= dialogImgList.Count)
            return null;

        return dialogImgList[index];
    }
    public Sprite GetImageById(EPortraitId id)
    {
        if (!dialogPortraitData.ContainsKey(id.ToString()))
            return null;
        return dialogPortraitData[id.ToString()].image;
    }
    public PortraitData GetPortraitById(EPortraitId id)
    {
        if (!dialogPortraitData.ContainsKey(id.ToString()))
            return default;
        return dialogPortraitData[id.ToString()];
    }
    /// <summary>
    /// Needs the cutscene camera's body to be a CinemachineFramingTransposer. A local copy of the
    /// field is tweened on unscaled time and written into m_MinimumOrthoSize on each update.
    /// </summary>
    public void SetVCamMinOrthoSize(float minSize, float duration)
    {
        var framingComposer = VCam_Cutscene.GetCinemachineComponent<CinemachineFramingTransposer>();
        float cachedMinSize = framingComposer.m_MinimumOrthoSize;
        DOTween.To(() => cachedMinSize, x => cachedMinSize = x, minSize, duration)
            .SetUpdate(true)
            .OnUpdate(() =>
            {
                framingComposer.m_MinimumOrthoSize = cachedMinSize;
            });
    }

    /// <summary>
    /// go must be a GameObject with a RectTransform. Unlike the bar tweens, the move tween has no
    /// SetUpdate(true).
    /// </summary>
    public void MoveObject(FrameData frameData, EzEvent ezEvent, Object go, Vector2 endPos, float duration, Ease easeType)
    {
        float factor = (float)(ezEvent.LinkedEzClip.LinkedTimelineClip.ToLocalTime(ezEvent.LinkedPlayableDirector.time) /
                       ezEvent.LinkedEzClip.LinkedTimelineClip.duration);
        //Movement
        (go as GameObject).GetComponent<RectTransform>().DOAnchorPos(endPos, duration).SetEase(easeType);
    }
    #region StaticFunc

    /// <summary>
    /// Moves the bars like BeginCutscene and EndCutscene but touches no other cutscene state, and
    /// records the mode for SetDialogContent.
    /// </summary>
    public static void SetCinematicView(bool active)
    {
        RectTransform _upperBound = Instance.UpperBound;
        RectTransform _bottomBound = Instance.BottomBound;
        //切轉格局
        if (active)
        {
            float ratio = (float)Screen.width / Screen.height; 
            float _targetYOffset = (21.0f/9.0f-ratio)*100.0f;
            _targetYOffset = Mathf.Min(_targetYOffset, 65.0f);
            //Cinematic
            AnchorYMove(_upperBound, -_targetYOffset, 1.0f);
            AnchorYMove(_bottomBound, _targetYOffset, 1.0f);
        }
        else
        {
            float ratio = (float)Screen.width / Screen.height; 
            float _targetYOffset = (21.0f/9.0f-ratio)*100.0f;
            _targetYOffset = Mathf.Min(_targetYOffset, 65.0f);
            //Cinematic
            AnchorYMove(_upperBound, _targetYOffset, 0.5f);
            AnchorYMove(_bottomBound, -_targetYOffset, 0.5f);
        }
        Instance.onCinematicView = active;
    }

    /// <summary>
    /// Unscaled-time tween that writes the exact end y again when it completes.
    /// </summary>
    private static void AnchorYMove(RectTransform rect, float endValue, float duration)
    {
        rect.DOAnchorPosY(endValue, duration).SetUpdate(true).OnComplete(() =>
        {
            Vector2 pos = rect.anchoredPosition;
            pos.y = endValue;
            rect.anchoredPosition = pos;
        });
    }
    /// <summary>
    /// Flips cutscene state and raises the matching event without touching director, camera or
    /// bars. PlayerController.Instance is used without a null check here, so a player must exist.
    /// </summary>
    public static void SetOnCutScene(bool isOnCutScene)
    {
        var isOnCutSceneCache = isOnCutScene;
        CutsceneManager.Instance.bOnCutscene = isOnCutSceneCache;
        if (isOnCutSceneCache)
            CutsceneManager.Instance.OnCutsceneBegin?.Invoke();
        else
            CutsceneManager.Instance.OnCutsceneEnd?.Invoke();
        PlayerController.Instance.canInteract = !isOnCutSceneCache;
    }
    /// <summary>
    /// Shows or hides gameplay UI and the look-around panel together.
    /// </summary>
    public static void SetUi(bool active)
    {
        if (active)
            UIManager.Instance.ReturnAllUI();
        else
            UIManager.Instance.ClearAllUI();
        UIManager.Instance.UILookAroundPanel.SetActive(active);
    }
    /// <summary>
    /// Moves the dialog panel last among its siblings so it draws over them, then lifts it by the
    /// bar offset plus 70 in cinematic view, or by 70 otherwise; 16:9 in cinematic view gives about
    /// 125.6.
    /// </summary>
    public static void SetDialogContent(string content)
    {
        UIDialogPanel _uiDialogPanel = UIManager.Instance.UIDialogPanel;
        _uiDialogPanel.transform.SetAsLastSibling();
        float ratio = (float)Screen.width / Screen.height; 
        float _targetYOffset = (21.0f/9.0f-ratio)*100.0f;
        _targetYOffset = Mathf.Min(_targetYOffset, 65.0f);
        if (!Instance.onCinematicView)  _targetYOffset = 0;
        _uiDialogPanel.MoveVector.y = _targetYOffset + 70.0f;
        _uiDialogPanel.SetActive(true);
        _uiDialogPanel.SetContent(content);
    }

    //Read exact image index
    public static void SetDialogImg(int imgIndex)
    {
        UIDialogPanel _uiDialogPanel = UIManager.Instance.UIDialogPanel;
        Sprite img = Instance.GetImageByIndex(imgIndex);
        _uiDialogPanel.SetImage(img);
    }
    public static void SetDialogRightImg(int imgIndex)
    {
        UIDialogPanel _uiDialogPanel = UIManager.Instance.UIDialogPanel;
        Sprite img = Instance.GetImageByIndex(imgIndex);
        _uiDialogPanel.SetRightImage(img);
    }

    //Read strongly typed EPortraitId image
    public static void SetDialogImg(EPortraitId id)
    {
        UIDialogPanel _uiDialogPanel = UIManager.Instance.UIDialogPanel;
        Sprite img = Instance.GetImageById(id);
        _uiDialogPanel.SetImage(img);
    }
    /// <summary>
    /// An id with no entry passes a default PortraitData: null skeleton, null names and loop false.
    /// </summary>
    public static void SetDialogAnim(EPortraitId id)
    {
        UIDialogPanel _uiDialogPanel = UIManager.Instance.UIDialogPanel;
        PortraitData data = Instance.GetPortraitById(id);
        _uiDialogPanel.SetAnim(data.skeletonAsset, data.animName, data.skinName, data.loop);
    }
    public static void SetDialogRightImg(EPortraitId id)
    {
        UIDialogPanel _uiDialogPanel = UIManager.Instance.UIDialogPanel;
        Sprite img = Instance.GetImageById(id);
        _uiDialogPanel.SetRightImage(img);
    }
    public static void SetDialogRightAnim(EPortraitId id)
    {
        UIDialogPanel _uiDialogPanel = UIManager.Instance.UIDialogPanel;
        PortraitData data = Instance.GetPortraitById(id);
        _uiDialogPanel.SetRightAnim(data.skeletonAsset, data.animName, data.skinName, data.loop);
    }
    public static void DisableInfo()
    {
        UIDialogPanel _uiDialogPanel = UIManager.Instance.UIDialogPanel;
        _uiDialogPanel.SetActive(false);
    }

    /// <summary>
    /// Clears both portraits before disabling the image.
    /// </summary>
    public static void DisableDialogImg()
    {
        UIDialogPanel _uiDialogPanel = UIManager.Instance.UIDialogPanel;
        _uiDialogPanel.SetImage(null);
        _uiDialogPanel.SetRightImage(null);
        _uiDialogPanel.DisableImage();
    }






    /// <summary>
    /// Puts the director at the origin, then despawns every other registered actor sharing its Prop
    /// id and moves the director to that actor's position. Because the scan runs backward, several
    /// matches leave the director at the lowest-index one; no match leaves it at zero. A null
    /// director, or one without a Prop, does nothing.
    /// </summary>
    public static void AlignAndRemoveDuplicatedActor(DirectorController directorCtrl)
    {
        if(directorCtrl == null || !directorCtrl.TryGetComponent<Prop>(out var directorProp))
            return;

        directorCtrl.transform.position = Vector3.zero;
        // Runs backward so RemoveAt does not shift entries not yet visited.
        for (int i = cachedActor.Count - 1; i >= 0; i--)
        {
            GameObject cachedActorObject = cachedActor[i];
            if (cachedActorObject == null)
            {
                cachedActor.RemoveAt(i);
                continue;
            }
            if (cachedActorObject.TryGetComponent<Prop>(out var prop) && prop.id == directorProp.id
                                               && cachedActorObject != directorProp.gameObject)
            {
                directorCtrl.transform.position = cachedActorObject.transform.position;
                GameManager.Instance.Despawn(cachedActorObject.transform);
                cachedActor.RemoveAt(i);
            }
        }
    }
    /// <summary>
    /// Same scan as AlignAndRemoveDuplicatedActor, but the director stays where it is.
    /// </summary>
    public static void RemoveDuplicatedActor(DirectorController directorCtrl)
    {
        if(directorCtrl == null || !directorCtrl.TryGetComponent<Prop>(out var directorProp))
            return;

        for (int i = cachedActor.Count - 1; i >= 0; i--)
        {
            GameObject cachedActorObject = cachedActor[i];
            if (cachedActorObject == null)
            {
                cachedActor.RemoveAt(i);
                continue;
            }
            if (cachedActorObject.TryGetComponent<Prop>(out var prop) && prop.id == directorProp.id
                                               && cachedActorObject != directorProp.gameObject)
            {
                GameManager.Instance.Despawn(cachedActorObject.transform);
                cachedActor.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Drops all camera targets; FocusDirectorCtrl and StopFocusDirectorCtrl add or remove a single
    /// director.
    /// </summary>
    public static void ClearCameraFocus()
    {
        Instance.TargetGroup.m_Targets = null;
    }

    public static void FocusDirectorCtrl(DirectorController directorCtrl)
    {
        Instance.TargetGroup.AddMember(directorCtrl.transform,1.0f,1.0f);
    }
    public static void StopFocusDirectorCtrl(DirectorController directorCtrl)
    {
        Instance.TargetGroup.RemoveMember(directorCtrl.transform);
    }

    /// <summary>
    /// Clears the static actor list, which otherwise outlives the scene.
    /// </summary>
    public static void Logout()
    {
        cachedActor.Clear();
    }
    #endregion
}
