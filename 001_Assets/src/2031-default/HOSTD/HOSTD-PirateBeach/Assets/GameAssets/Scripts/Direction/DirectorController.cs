/*
 * Gives a cutscene a set of public hooks, mostly one step each, that drive AI actors, camera
 * focus, dialog, highlights, the hand indicator and tutorial UI while the cutscene plays.
 * SetupAndPlay comes first: it caches the PlayableDirector and AIController from this GameObject,
 * records spawnPos, can hide the renderers, binds timeline outputs to scene singletons by stream
 * name and starts playback. Methods that read director, ai or spawnPos depend on that having run.
 * Most other methods forward to singletons such as CutsceneManager, UIManager,
 * InteractEventManager and GameManager. Camera focus methods share CutsceneManager.followMember,
 * which maps each focused transform to a spawned anchor in the cutscene target group; each Add has
 * a matching Cancel that removes the member, despawns the anchor and deletes the key.
 */
using System.Collections.Generic;
using System.Linq;
using Bizzini.TimelineEzEvents;
using Cinemachine;
using DG.Tweening;
using I2.Loc;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.UI;

/// <summary>
/// Uses the inspector attributes on actors through SerializedMonoBehaviour. It expects a
/// PlayableDirector on the same GameObject, and an AIController for the movement and animation
/// methods.
/// </summary>
public class DirectorController : SerializedMonoBehaviour
{
    //! The ID point to the translation key. Raw key should be "Cutscene/[id]/[Order of dialog]", for example "Cutscene/CS_FKINTRO_04/6"
    public CutsceneId id;
    /// <summary>
    /// When true, SetupAndPlay disables every child Renderer before the timeline starts.
    /// ShowDirector turns them back on.
    /// </summary>
    public bool bHideOnStart;

    Transform moveTarget;
    /// <summary>
    /// Every GoTo method here hands this same Transform to its action. Repositioning it for one
    /// call therefore also moves it for any earlier action that still holds it.
    /// </summary>
    Transform MoveTarget // allow scr update targetPos, avoid game problem
    {
        get
        {
            // Unity's overloaded == also treats a destroyed object as null, so a new target is
            // created if the previous one was destroyed.
            if (moveTarget == null)
                moveTarget = new GameObject("diretorMoveTarget").transform;
            return moveTarget;
        }
    }

    /// <summary>
    /// Set by SetupAndPlay. Until then it is null, so Director also returns null.
    /// </summary>
    PlayableDirector director;
    public PlayableDirector Director { get => director; }
    /// <summary>
    /// Cached by SetupAndPlay. It stays null if the GameObject has no AIController, which is why
    /// several methods use ai?. or check ai before using it.
    /// </summary>
    AIController ai;


    /// <summary>
    /// Available after SetupAndPlay()
    /// </summary>
    Vector3 spawnPos;

    /// <summary>
    /// Deprecated: Only used for view transform info, but this is why Dictionary is not available here
    /// </summary>
    [ListDrawerSettings(DraggableItems = false, Expanded = true)]
    [VerticalGroup("Actor"), LabelText("Actors")] public List<Transform> actors;
    #region Dialog
    public List<string> dialogs = new List<string>();
    /// <summary>
    /// Rebuilds dialogs by requesting the terms for index 0, 1, 2 and so on, stopping at the first
    /// index whose lookup returns null. A gap in the numbering therefore hides all later lines. For
    /// example, if terms 0, 1 and 3 exist, dialogs ends with two entries.
    /// </summary>
    void UpdateDialogs()
    {
        dialogs.Clear();
        int i = 0;
        // i++ passes the current index and then advances it, so this first request uses 0 and the
        // loop's first request uses 1.
        string term = LocalizationManager.GetTermTranslation("Cutscene/" + id + "/" + i++);
        while (term != null)
        {
            dialogs.Add(term);
            term = LocalizationManager.GetTermTranslation("Cutscene/" + id + "/" + i++);
        }
    }
    #endregion

    public void SetupAndPlay()
    {
        // When this debug switch is set, the method returns before caching anything, so director,
        // ai and spawnPos stay unset.
        if (ValueDebug.blockCutscene)
            return;

        // Each lookup runs only while its cached field is empty, so repeated calls reuse the first
        // result.
        if (!director)
            director = this.GetComponent<PlayableDirector>();
        if (!ai)
            ai = GetComponent<AIController>();

        // spawnPos is the fixed start point of MoveDirectorToLand's arc, so it must hold the
        // position at the moment play begins.
        spawnPos = transform.position; // ! should be after everything setup

        //character will hide after scene loaded, so some initial setting(like catTrain_StarScene are needed).
        if (bHideOnStart)
        {
            foreach (var renderer in GetComponentsInChildren<Renderer>())
            {
                renderer.enabled = false;
            }
        }

        // Each timeline output whose stream name contains one of these substrings is bound to the
        // matching singleton's GameObject. Checks run in this order and the first match wins, so a
        // name containing both CutsceneManager and GameManager binds to CutsceneManager. Outputs
        // that match none are left untouched.
        foreach (var e in director.playableAsset.outputs)
        {
            if (e.streamName.Contains("CutsceneManager"))
            {
                director.SetGenericBinding(e.sourceObject, CutsceneManager.Instance.gameObject);
            }
            else if (e.streamName.Contains("DirectorController"))
            {
                director.SetGenericBinding(e.sourceObject, this.gameObject);
            }
            else if (e.streamName.Contains("GameManager"))
            {
                director.SetGenericBinding(e.sourceObject, GameManager.Instance.gameObject);
            }
            else if (e.streamName.Contains("SceneManagerCamp"))
            {
                director.SetGenericBinding(e.sourceObject, GameManager.Instance.SceneManager_CMP.gameObject);
            }
            else if (e.streamName.Contains("AudioManager"))
            {
                director.SetGenericBinding(e.sourceObject, AudioManager.Instance.gameObject);
            }
        }
        // Playback starts only after every binding is set, so the first evaluated frame already
        // targets the scene objects.
        director.Play();
    }

    /// <summary>
    /// Reverses the bHideOnStart hiding. Passing true includes renderers on inactive children. The
    /// first Canvas under this object is reactivated even if it is inactive, and the ?. skips that
    /// step when no Canvas exists.
    /// </summary>
    public void ShowDirector()
    {
        foreach (var renderer in GetComponentsInChildren<Renderer>(true))
        {
            renderer.enabled = true;
        }
        transform.GetComponentInChildren<Canvas>(true)?.gameObject.SetActive(true);
    }

    public void ToggleCollider(bool value)
    {
        // Requires a Collider2D on this same GameObject.
        GetComponent<Collider2D>().enabled = value;
    }

    /// <summary>
    /// Finds a descendant by name at any depth and tweens its RectTransform's anchored position to
    /// endPos over duration with the given ease. Once started, the tween's progress is driven by
    /// DOTween, not by the timeline clip.
    /// </summary>
    public void MoveObject(FrameData frameData, EzEvent ezEvent, string objectName, Vector2 endPos, float duration, Ease easeType)
    {
        Transform hierarchyObj = this.transform.FindDeepChild(objectName); 
        var progress = ezEvent.LinkedEzClip.LinkedTimelineClip.ToLocalTime(ezEvent.LinkedPlayableDirector.time) / ezEvent.LinkedEzClip.LinkedTimelineClip.duration;
        hierarchyObj.GetComponent<RectTransform>().DOAnchorPos(endPos, duration).SetEase(easeType);

    }
    /// <summary>
    /// DEBUG PURPOSE
    /// </summary>
    public void MoveDirectorToLand(FrameData frameData, EzEvent ezEvent)
    {
        // progress is the fraction of the linked clip already played: 0 at the clip's start and 1
        // at its end. It is computed by converting the director's time to clip-local time and
        // dividing by the clip duration.
        var progress = (float)(ezEvent.LinkedEzClip.LinkedTimelineClip.ToLocalTime(ezEvent.LinkedPlayableDirector.time) / ezEvent.LinkedEzClip.LinkedTimelineClip.duration);
        // The landing point is looked up again from spawnPos on every call.
        var endPos = LandManager.Instance.GetClosestAvailLandPos(spawnPos);
        // -(p-0.5)^2+0.25 is 0 at p=0 and p=1 and peaks at 0.25 when p=0.5. The factor 4 scales
        // that peak to 1 unit. For example, p=0.75 gives (-0.0625+0.25)*4 = 0.75.
        Vector3 height = (-(progress - .5f) * (progress - .5f) + .25f) * 4 * Vector3.up;
        // Interpolates from spawnPos toward endPos+height. Because height is also multiplied by
        // progress, the actual lift is height*p: 0.5 units at p=0.5, 0.5625 at p=0.75, with a peak
        // of about 0.59 near p=2/3. At p=1 the lift is zero and the object lands exactly on
        // endPos.
        transform.position = spawnPos + (endPos + height - spawnPos) * progress;
    }

    public void FaceHomebase()
    {
        // Only the x coordinate of the home base centre is passed.
        ai.SetFacing(HomeBaseController.Instance.transform.GetCenter().x);
    }

    public void SearchTarget()
    {
        // Replaces the AI's action with a new AIActionSearchTarget on every call.
        ai.SetCurrentAction(new AIActionSearchTarget());
    }

    public void SpineAttack()
    {
        // Scans the AI's requirement entries in order for an AIActionSpineAttack whose entry meets
        // all requirements against ai.aiInfo. It sets that action only while ai.currentAction is
        // null. The inner break leaves only the current entry's action list; the outer loop keeps
        // going over later entries, and each of them is gated by the same null check.
        void DoAIAction()
        {
            foreach (var e in ai.ActionRequirementList)
            {
                foreach (var a in e.actions)
                {
                    if (a is AIActionSpineAttack && e.MeetAllRequirements(ai.aiInfo))
                    {
                        if (ai.currentAction != null)
                        {
                            break;
                        }
                        ai.SetCurrentAction(a);
                        break;
                    }
                }
            }
        }
        DoAIAction();
    }

    public void GoToPlayAnim(Vector3 pos, string animName, float moveForceMod, string runAnimName = "run")
    {
        // The shared target moves before the null-conditional call, so it is repositioned even
        // when there is no AI. The action carries animName, uses runAnimName as its override,
        // passes moveForceMod through and always sets bConstraintArea.
        MoveTarget.position = pos;
        ai?.SetCurrentAction(new AIActionGoToPlayAnim()
        {
            target = MoveTarget,
            animName = animName,
            MoveForceMod = moveForceMod,
            ovrdAnimName = runAnimName,
            bConstraintArea = true
        });
    }

    public void GoToBuildingPlayAnim(string buildingId, Vector3 offset, string animName, float moveForceMod, string runAnimName = "run")
    {
        // Returns early when there is no camp scene manager, for example outside the camp scene.
        if (GameManager.Instance.SceneManager_CMP == null)
            return;

        // Enum.Parse is case-sensitive and throws ArgumentException for a name that is not an
        // EPropId member, so the string must match a member name exactly.
        var propId = (EPropId)System.Enum.Parse(typeof(EPropId), buildingId);
        var bd = GameManager.Instance.SceneManager_CMP.GetCampBuilding(propId);

        // The target is the building's position plus offset.
        MoveTarget.position = bd.position + offset;

        ai?.SetCurrentAction(new AIActionGoToPlayAnim()
        {
            target = MoveTarget,
            animName = animName,
            MoveForceMod = moveForceMod,
            ovrdAnimName = runAnimName,
            bConstraintArea = true
        });
    }



    public void GoToPlayAnimFixedDuration(Vector3 pos, string animName, float duration, string runAnimName = "run")
    {
        // Works like GoToPlayAnim but builds an AIActionGoToByDurationPlayAnim, which carries
        // duration instead of a move-force multiplier.
        MoveTarget.position = pos;
        ai?.SetCurrentAction(new AIActionGoToByDurationPlayAnim()
        {
            target = MoveTarget,
            animName = animName,
            duration = duration,
            ovrdAnimName = runAnimName,
            bConstraintArea = true
        });
    }

    public void PlayAnim(string animName, bool bReset)
    {
        // Starts the animation only when the AI has no current action. If anything is running, the
        // call does nothing, so a request that arrives during a move is dropped.
        if (ai && ai.currentAction == null)
            ai.SetCurrentAction(new AIActionPlayAnim() { AnimationName = animName, bResetAnim = bReset });
    }
    public void PlayAnimLoop(string animName)
    {
        // Uses the same idle-only rule as PlayAnim, with a looping animation action.
        if (ai && ai.currentAction == null)
            ai.SetCurrentAction(new AIActionPlayAnimLoop() { AnimationName = animName });
    }

    public void ActorPlayAnim(int index, string animName, bool bReset)
    {
        // index selects from the inspector's actors list; an index outside the list throws
        // ArgumentOutOfRangeException. Like PlayAnim, the actor gets the animation only when it
        // has no current action.
        var actorAI = actors[index].GetComponent<AIController>();
        if (actorAI && actorAI.currentAction == null)
            actorAI.SetCurrentAction(new AIActionPlayAnim() { AnimationName = animName, bResetAnim = bReset });
    }

    public void ActorPlayAnim(EPropId npcId, string animName, bool bReset)
    {
        // Finds the NPC in CutsceneManager.cachedActor by its Prop id. If none matches, it logs a
        // warning and returns. Because Any and First use the same predicate, First cannot throw
        // afterward. Unlike the index overload, this one replaces any current action instead of
        // waiting for the actor to be idle.
        if (CutsceneManager.cachedActor.Any(g => g.TryGetComponent(out Prop prop) && prop.id == npcId) == false)
        {
            Debug.LogWarning("Cannot find certain NPC");
            return; // not exist
        }

        if (CutsceneManager.cachedActor.First(g => g.TryGetComponent(out Prop prop) && prop.id == npcId).TryGetComponent(out AIController actor))
        {
            actor.SetCurrentAction(new AIActionPlayAnim() { 
                AnimationName = animName,
                bResetAnim = bReset,
            });
        }   
    }

    /// <summary>
    /// Adds an Interval to the action. A call with only three arguments resolves to the overload
    /// above, because C# prefers the candidate that needs no default values.
    /// </summary>
    public void ActorPlayAnim(EPropId npcId, string animName, bool bReset, float interval = 1f)
    {
        if (CutsceneManager.cachedActor.Any(g => g.TryGetComponent(out Prop prop) && prop.id == npcId) == false)
        {
            Debug.LogWarning("Cannot find certain NPC");
            return; // not exist
        }

        if (CutsceneManager.cachedActor.First(g => g.TryGetComponent(out Prop prop) && prop.id == npcId).TryGetComponent(out AIController actor))
        {
            actor.SetCurrentAction(new AIActionPlayAnim()
            {
                AnimationName = animName,
                Interval = interval,
                bResetAnim = bReset,
            });
        }
    }

    public void ActorPlayAnimLoop(EPropId npcId, string animName)
    {
        // Uses the same id lookup as ActorPlayAnim, then replaces the NPC's current action with a
        // looping animation.
        if (CutsceneManager.cachedActor.Any(g => g.TryGetComponent(out Prop prop) && prop.id == npcId) == false)
        {
            Debug.LogWarning("Cannot find certain NPC");
            return; // not exist
        }

        if (CutsceneManager.cachedActor.First(g => g.TryGetComponent(out Prop prop) && prop.id == npcId).TryGetComponent(out AIController actor))
        {
            actor.SetCurrentAction(new AIActionPlayAnimLoop() { AnimationName = animName });
        }
    }

    public void ActorFaceRight(EPropId npcId)
    {
        // Facing is stored as the sign of localScale.x: this method writes exactly 1 and
        // ActorFaceLeft writes -1. The y and z values are kept.
        if (CutsceneManager.cachedActor.Any(g => g.TryGetComponent(out Prop prop) && prop.id == npcId) == false)
        {
            Debug.LogWarning("Cannot find certain NPC");
            return; // not exist
        }
        var actor = CutsceneManager.cachedActor.First(g => g.TryGetComponent(out Prop prop) && prop.id == npcId);


        // localScale returns a copy of the struct, so the edited value has to be assigned back to
        // take effect.
        var actualScale = actor.transform.localScale;
        actualScale.x = 1;
        actor.transform.localScale = actualScale;
    }

    public void ActorFaceLeft(EPropId npcId)
    {
        if (CutsceneManager.cachedActor.Any(g => g.TryGetComponent(out Prop prop) && prop.id == npcId) == false)
        {
            Debug.LogWarning("Cannot find certain NPC");
            return; // not exist
        }
        var actor = CutsceneManager.cachedActor.First(g => g.TryGetComponent(out Prop prop) && prop.id == npcId);


        var actualScale = actor.transform.localScale;
        // Uses the same lookup as ActorFaceRight, with x set to -1.
        actualScale.x = -1;
        actor.transform.localScale = actualScale;
    }

    public void ActorGoToPlayAnim(int index, Vector3 pos, string animName, float moveForceMod, string runAnimName = "run")
    {
        var actorAI = actors[index].GetComponent<AIController>();
        // The shared MoveTarget is moved before the actor's AI is checked. Since the target is
        // shared, an earlier GoTo action given to the main AI or to another actor now points at
        // pos as well.
        MoveTarget.position = pos;
        if (actorAI is null)
            return;
        actorAI.SetCurrentAction(new AIActionGoToPlayAnim()
        {
            target = MoveTarget,
            animName = animName,
            MoveForceMod = moveForceMod,
            ovrdAnimName = runAnimName,
            bConstraintArea = true
        });
    }

    public void DespawnSelf()
    {
        // Passes this object to GameManager.Despawn instead of destroying it directly.
        GameManager.Instance.Despawn(transform);
    }

    public void SetDialogContent(string content)
    {
        // Shows the given text as-is. SetInfo is the variant that looks the text up by index.
        CutsceneManager.SetDialogContent(content);

    }
    /// <summary>
    /// Get dialog using game41cutscene.csv, get key via "Cutscene/[id]/[textIndex]" where 0 is the 1st dialog, 1 is the 2nd...etc
    /// </summary>
    /// <param name="textIndex"></param>
    public void SetInfo(int textIndex)
    {
        // Both enum values in the key format as their member names, so the key is built from the
        // ETranslateType.Cutscene name, this controller's id and textIndex.
        CutsceneManager.SetDialogContent(LocalizationManager.GetTranslation($"{ETranslateType.Cutscene}/{id}/{textIndex}"));
    }

    /// <summary>
    /// (-1) for disable img, [0,1,2..], for sprites in the dialogManeger's section. <br/>
    /// [path: Prefabs/UI/CSV_Dialog/DialogManager.prefab, section: img_Dialog]
    /// </summary>
    /// <param name="imgIndex"></param>
    public void SetDialogImg(int imgIndex)
    {
        CutsceneManager.SetDialogImg(imgIndex);
    }
    /// <summary>
    /// (-1) for disable img, [0,1,2..], for sprites in the dialogManeger's section. <br/>
    /// [path: Prefabs/UI/CSV_Dialog/DialogManager.prefab, section: img_RightDialog]
    /// </summary>
    /// <param name="imgIndex"></param>
    public void SetDialogRightImg(int imgIndex)
    {
        CutsceneManager.SetDialogRightImg(imgIndex);
    }
    /// <summary>
    /// (default) for disable img, [circty, bearty, lucky], for sprites and anim in the dialogManeger's section. <br/>
    /// [path: Prefabs/UI/CSV_Dialog/DialogManager.prefab, section: img_Dialog]
    /// </summary>
    /// <param name="imgIndex"></param>
    public void SetDialogImg(EPortraitId id)
    {
        CutsceneManager.SetDialogImg(id);
    }
    /// <summary>
    /// (default) for disable img, [circty, bearty, lucky], for sprites and anim in the DialogManager.prefab's section. <br/>
    /// [path: Prefabs/UI/CSV_Dialog/DialogManager.prefab, section: img_RightDialog]
    /// </summary>
    /// <param name="imgIndex"></param>
    public void SetDialogRightImg(EPortraitId id)
    {
        CutsceneManager.SetDialogRightImg(id);
    }
    /// <summary>
    /// (default) for disable img, [circty, bearty, lucky], for sprites and anim in the DialogManager.prefab's section. <br/>
    /// [path: Prefabs/UI/CSV_Dialog/DialogManager.prefab, section: img_RightDialog]
    /// </summary>
    /// <param name="imgIndex"></param>
    public void SetDialogAnim(EPortraitId id)
    {
        CutsceneManager.SetDialogAnim(id);
    }
    /// <summary>
    /// (default) for disable img, [circty, bearty, lucky], for sprites and anim in the DialogManager.prefab's section. <br/>
    /// [path: Prefabs/UI/CSV_Dialog/DialogManager.prefab, section: img_RightDialog]
    /// </summary>
    /// <param name="imgIndex"></param>
    public void SetDialogRightAnim(EPortraitId id)
    {
        CutsceneManager.SetDialogRightAnim(id);
    }

    public void DisableInfo()
    {
        CutsceneManager.DisableInfo();
    }

    public void DisableDialogImg()
    {
        CutsceneManager.DisableDialogImg();
    }

    public void SetDialogPanelActiveTime(float activeTime)
    {
        // Writes the dialog panel's ActiveTime directly instead of going through CutsceneManager.
        UIManager.Instance.UIDialogPanel.ActiveTime = activeTime;
    }

    public bool OnMouseClick()
    {
        // Reads PlayerController's static click flag at the moment of the call; it does not wait
        // for a click.
        return PlayerController.OnMouseClick;
    }

    public void SetRmvBtnActive(bool active)
    {
        UIManager.Instance.UIBdRmvBtn.gameObject.SetActive(active);
    }

    public void SetPos(Vector3 pos)
    {
        // Without an AIController the call is ignored. The moved transform is this GameObject's,
        // because ai comes from GetComponent on it.
        if (ai != null)
        {
            ai.transform.position = pos;
            // avoid move to action pos
            ai.SetCurrentAction(null);
        }
    }

    public void SetPosByBuilding(string buildingId, Vector3 offset)
    {
        // Works like SetPos, but the position is a camp building's position plus offset. It
        // returns early if there is no camp scene manager or no AI.
        if (GameManager.Instance.SceneManager_CMP == null || ai == null)
            return;

        var propId = (EPropId)System.Enum.Parse(typeof(EPropId), buildingId);
        var bd = GameManager.Instance.SceneManager_CMP.GetCampBuilding(propId);

        ai.transform.position = bd.position + offset;
        // avoid move to action pos
        ai.SetCurrentAction(null);
    }

    public void SkipBossIntro(float outTimeTolerance)
    {
        // Acts only while CutsceneManager reports a cutscene in progress. It hides this object's
        // Canvas, re-enables the collider, jumps near the end, clears the cutscene flag, and then
        // stops the director after outTimeTolerance seconds. For example, with a 20 s timeline and
        // a tolerance of 0.5, time becomes 19.5 and Stop runs 0.5 s later.
        if (CutsceneManager.Instance.bOnCutscene)
        {
            // The director is looked up here instead of read from the cached field, so this works
            // even if SetupAndPlay never ran.
            var dir = transform.GetComponent<PlayableDirector>();
            transform.GetComponentInChildren<Canvas>(true)?.gameObject.SetActive(false);

            ToggleCollider(true); // ! should has a direct sol

            dir.time = dir.duration - outTimeTolerance;
            // Evaluate applies the timeline state at the new time right away instead of on the
            // next frame.
            dir.Evaluate();
            CutsceneManager.Instance.bOnCutscene = false;

            UpdateEx.DelayRun(outTimeTolerance, dir.Stop);
        }
    }

    #region Group
    public void AddBuildingAnchorToFocus(string buildingId, float radius, Vector3 offset)
    {
        // The string overloads let a caller pass the building as text. Enum.Parse throws for names
        // that are not EPropId members.
        var propId = (EPropId)System.Enum.Parse(typeof(EPropId), buildingId);
        AddBuildingAnchorToFocus(propId, radius, offset);
    }
    public void CancelFocusBuildingAnchor(string buildingId)
    {
        var propId = (EPropId)System.Enum.Parse(typeof(EPropId), buildingId);
        CancelFocusBuildingAnchor(propId);
    }

    /// <summary>
    /// Creates one anchor per building from followMemberAncor at the building position plus offset,
    /// and caches it in followMember. A later call for the same building reuses that anchor, so a
    /// new offset does not move it. The anchor is then passed to TargetGroup.AddMember with weight
    /// 1 and the given radius.
    /// </summary>
    public void AddBuildingAnchorToFocus(EPropId id, float radius, Vector3 offset)
    {
        var mgr = CutsceneManager.Instance;
        if (GameManager.Instance.SceneManager_CMP == null)
            return;
        var bd = GameManager.Instance.SceneManager_CMP.GetCampBuilding(id);
        if (!mgr.followMember.ContainsKey(bd))
        {
            mgr.followMember[bd] = GameManager.Instance.Spawn(mgr.followMemberAncor.gameObject, bd.position + offset);
        }
        mgr.TargetGroup.AddMember(mgr.followMember[bd], 1, radius);
    }
    /// <summary>
    /// Reverses AddBuildingAnchorToFocus. The anchor is removed from the target group before it is
    /// despawned, so the group never refers to a despawned object; then the key is dropped. If no
    /// anchor exists for the building, it logs an error and does nothing.
    /// </summary>
    public void CancelFocusBuildingAnchor(EPropId id)
    {
        var mgr = CutsceneManager.Instance;
        if (GameManager.Instance.SceneManager_CMP == null)
            return;
        var Target = GameManager.Instance.SceneManager_CMP.GetCampBuilding(id);
        if (!mgr.followMember.ContainsKey(Target))
        {
            Debug.LogError("Not found bd anchor: " + id.ToString() + ", may caused by calling this function befor add bd anchor");
            return;
        }
        mgr.TargetGroup.RemoveMember(mgr.followMember[Target]);
        GameManager.Instance.Despawn(mgr.followMember[Target]);
        mgr.followMember.Remove(Target);
    }

    public void AddEnemyToFocus(EPropId enmId)
    {
        // Takes the first EnemyWaveDict key whose Enemy component has enmId, so when several
        // enemies share an id, only the first found is focused. Returns quietly when none matches.
        var Target = WaveManager.Instance.EnemyWaveDict.Keys.FirstOrDefault(e => e.TryGetComponent(out Enemy enm) && enm.id == enmId);
        if (Target == null)
        {
            return;
        }

        var mgr = CutsceneManager.Instance;
        if (!mgr.followMember.ContainsKey(Target))
        {
            // The anchor is placed 2 units above the enemy's position at the time of the call.
            mgr.followMember[Target] = GameManager.Instance.Spawn(mgr.followMemberAncor.gameObject, Target.position + Vector3.up * 2);
        }
        mgr.TargetGroup.AddMember(mgr.followMember[Target], 1, 1);
    }

    public void CancelFocusEnemy(EPropId enmId)
    {
        var mgr = CutsceneManager.Instance;
        var Target = WaveManager.Instance.EnemyWaveDict.Keys.FirstOrDefault(e => e.TryGetComponent(out Enemy enm) && enm.id == enmId);
        // When no enemy in EnemyWaveDict has the id, the fallback searches followMember's own
        // keys. This lets an anchor be released after its enemy has left the wave dictionary.
        if (Target == null)
        {
            Target = mgr.followMember.Keys.FirstOrDefault(t => t.TryGetComponent(out Enemy enm) && enm.id == enmId);
            if (Target != null)
            {
                mgr.TargetGroup.RemoveMember(mgr.followMember[Target]);
                GameManager.Instance.Despawn(mgr.followMember[Target]);
                mgr.followMember.Remove(Target);
            }
            return;
        }
        if (!mgr.followMember.ContainsKey(Target))
        {
            return;
        }
        mgr.TargetGroup.RemoveMember(mgr.followMember[Target]);
        GameManager.Instance.Despawn(mgr.followMember[Target]);
        mgr.followMember.Remove(Target);
    }

    public void AddPirateToFocus()
    {
        // Focuses the pirate boat held by the TD scene's SpawnPirateBoat, with radius 2. Returns
        // quietly when there is no spawner or no boat.
        var spawner = GameManager.Instance.SceneManager_TD.GetComponent<SpawnPirateBoat>();
        if (spawner == null || spawner.pirateBoat == null)
        {
            return;
        }

        var Target = spawner.pirateBoat;
        var mgr = CutsceneManager.Instance;
        if (!mgr.followMember.ContainsKey(Target))
        {
            mgr.followMember[Target] = GameManager.Instance.Spawn(mgr.followMemberAncor.gameObject, Target.position + Vector3.up * 2);
        }
        mgr.TargetGroup.AddMember(mgr.followMember[Target], 1, 2);
    }

    public void CancelFocusPirate()
    {
        // Releases the pirate anchor in the same order as the other Cancel methods: remove from
        // the group, despawn, drop the key.
        var spawner = GameManager.Instance.SceneManager_TD.GetComponent<SpawnPirateBoat>();
        if (spawner == null || spawner.pirateBoat == null)
        {
            return;
        }

        var mgr = CutsceneManager.Instance;
        var Target = spawner.pirateBoat;
        if (!mgr.followMember.ContainsKey(Target))
        {
            return;
        }
        mgr.TargetGroup.RemoveMember(mgr.followMember[Target]);
        GameManager.Instance.Despawn(mgr.followMember[Target]);
        mgr.followMember.Remove(Target);
    }

    public void SpawnFakePirate()
    {
        // Each call subscribes one more handler to the static OnPirateBoatDefeat event. When the
        // event fires, the handler reads the current boat's position. After 2.5 seconds it spawns
        // a new boat there, calls Bribed on it, and adds an attack-range offset buff of -20 with a
        // duration of 999.
        PirateBoat.OnPirateBoatDefeat += () =>
        {
            var pirateSpawner = GameManager.Instance.SceneManager_TD.GetComponent<SpawnPirateBoat>();
            if (pirateSpawner == null || pirateSpawner.pirateBoat == null)
            {
                return;
            }
            // The position is read when the event fires, not after the delay.
            var pirateBoatPos = pirateSpawner.pirateBoat.transform.position;

            UpdateEx.DelayRun(2.5f, () =>
            {
                // pirateBoat is read again after SpawnBoat, so it refers to whatever boat the
                // spawner holds at that point.
                pirateSpawner.SpawnBoat(pirateBoatPos);
                pirateSpawner.pirateBoat.GetComponent<PirateBoat>().Bribed();
                pirateSpawner.pirateBoat.GetComponent<BuffComponent>().AddBuff(new FBuffOvrdInfo()
                {
                    id = EBuffId.basebf_atkRangeOffset,
                    ovrdDuration = 999,
                    ovrdVal = -20,
                });
            });
        };
    }

    public void DesertGodSetFocus(bool focus)
    {
        // Toggles focus on the SpawnSet's object. false removes an existing anchor. true creates
        // the anchor if it is missing and adds it with radius 2. false with no anchor does
        // nothing.
        var set = GameManager.Instance.SceneManager_TD.GetComponent<SpawnSet>();
        if (set == null || set.set == null)
        {
            return;
        }

        var mgr = CutsceneManager.Instance;
        if (mgr.followMember.ContainsKey(set.set) && focus == false)
        {
            mgr.TargetGroup.RemoveMember(mgr.followMember[set.set]);
            GameManager.Instance.Despawn(mgr.followMember[set.set]);
            mgr.followMember.Remove(set.set);
        }
        else if (focus)
        {
            if (!mgr.followMember.ContainsKey(set.set))
            {
                mgr.followMember[set.set] = GameManager.Instance.Spawn(mgr.followMemberAncor.gameObject, set.set.position + Vector3.up * 2);
            }
            mgr.TargetGroup.AddMember(mgr.followMember[set.set], 1, 2);
        }
    }
    #endregion
    #region SetCamera
    public void SetInteractable(bool bInteract)
    {
        PlayerController.Instance.canInteract = bInteract;
    }

    public void SetUIInteractable(bool bInteractable)
    {
        // The UI block object is active when interaction is disabled, so the flag is inverted.
        InteractEventManager.Instance.uiBlock.gameObject.SetActive(!bInteractable);
    }

    public void SetBdInteractable(bool bInteractable)
    {
        // Applies to every building in PlacedBuildingsList that has an Interactable, writing the
        // inverted value to tampDisableInteractable.
        foreach (var e in BuildManager.Instance.PlacedBuildingsList)
        {
            if (e.TryGetComponent(out Interactable bd))
                bd.tampDisableInteractable = !bInteractable;
        }

    }

    public void SetVCamMinOrthoSize(float minSize, float duration)
    {
        var cine = CutsceneManager.Instance.VCam_Cutscene;
        var framingComposer = cine.GetCinemachineComponent<CinemachineFramingTransposer>();
        float size = framingComposer.m_MinimumOrthoSize;
        // DOTween animates the captured local size from the current minimum to minSize over
        // duration, and OnUpdate copies it into m_MinimumOrthoSize on each tick. Calling again
        // before the tween ends starts a second tween that also writes the field.
        DOTween.To(() => size, x => size = x, minSize, duration).OnUpdate(() =>
        {
            framingComposer.m_MinimumOrthoSize = size;
        });
    }

    public void SetVCamMaxOrthoSize(float maxSize, float duration)
    {
        var cine = CutsceneManager.Instance.VCam_Cutscene;
        var framingComposer = cine.GetCinemachineComponent<CinemachineFramingTransposer>();
        float size = framingComposer.m_MaximumOrthoSize;
        // Uses the same tween pattern as SetVCamMinOrthoSize, applied to the maximum ortho size.
        DOTween.To(() => size, x => size = x, maxSize, duration).OnUpdate(() =>
        {
            framingComposer.m_MaximumOrthoSize = size;
        });
    }

    public void TargetGroupFocusDirector()
    {
        // Setting m_Targets to null drops every current member before this transform is added with
        // weight 1 and radius 1. Anchors still held in followMember are not despawned here.
        CutsceneManager.Instance.TargetGroup.m_Targets = null;
        CutsceneManager.Instance.TargetGroup.AddMember(transform, 1, 1);
    }

    public void ScreenShake(float duration, float amplitude, float frequency)
    {
        // The shake is skipped when GameManager has no CameraShaker reference.
        GameManager.Instance.CameraShaker?.ShakeCamera(duration, amplitude, frequency);
    }

    public void SetUi(bool active)
    {
        CutsceneManager.SetUi(active);
    }
    public void SetCinematicView(bool active)
    {
        CutsceneManager.SetCinematicView(active);
    }

    public void SetCutsceneCamPriority(bool priority)
    {
        // true gives priority 10 and false gives 5. Cinemachine compares this against the other
        // virtual cameras' priorities to pick the live camera.
        CutsceneManager.Instance.VCam_Cutscene.Priority = priority? 10: 5;
    }

    public void SetSkillDragable(bool dragable)
    {
        // SkillManager stores a disable flag, so the argument is negated.
        SkillManager.disableDrag = !dragable;
    }

    public void SetOnCutScene(bool isOnCutScene)
    {
        CutsceneManager.SetOnCutScene(isOnCutScene);
    }

    public void SetCutsceneFlag(CutsceneFlagId id)
    {
        CutsceneManager.SetFlag(id);
    }

    public void RemoveDuplicatedActor()
    {
        CutsceneManager.RemoveDuplicatedActor(this);
    }

    public void AlignAndRemoveDuplicatedActor()
    {
        // Unity's overloaded comparison makes this == null true for a destroyed component, so a
        // call that arrives after destruction returns early.
        if (this == null)
            return;

        CutsceneManager.AlignAndRemoveDuplicatedActor(this);
    }

    public void AlignLookAroundPanel()
    {
        UIManager.Instance.UILookAroundPanel.transform.position = CutsceneManager.Instance.VCam_Cutscene.transform.position;
    }

    public void FocusLand(int landIndex)
    {
        // Lands are matched by their id field, not by dictionary key. If no land has landIndex, it
        // logs an error and returns. The anchor is placed at the land's position and added with
        // radius 3.
        var land = LandManager.Instance.posLandDict.Values.FirstOrDefault(l => l.id == landIndex);
        if (land == null)
        {
            Debug.LogError($"not found land of index {landIndex}");
            return;
        }
        var mgr = CutsceneManager.Instance;
        if (!mgr.followMember.ContainsKey(land.transform))
        {
            mgr.followMember[land.transform] = GameManager.Instance.Spawn(mgr.followMemberAncor.gameObject, land.transform.position);
        }
        mgr.TargetGroup.AddMember(mgr.followMember[land.transform], 1, 3);
    }
    /// <summary>
    /// reset camera focus to Main actor(If there is any)
    /// </summary>
    public void ClearFocusTarget()
    {
        CutsceneManager.ClearCameraFocus();
    }

    public void FocusMainActor()
    {
        CutsceneManager.FocusDirectorCtrl(this);
    }

    public void StopFocusMainActor()
    {
        CutsceneManager.StopFocusDirectorCtrl(this);
    }

    #endregion
    #region HighLight
    // Highlight a ui 
    public void SetHightLight(UiPanelId panelId, float delay)
    {
        DeactiveHighLight();
        // The null first argument means no explicit RectTransform; the panel id selects the
        // target. -1 stands where the child-index overload passes childIndex. The last argument is
        // false here and true in SetHightLightDisableClick.
        InteractEventManager.Instance.SetHighLight(null, delay, panelId, -1, false);
    }
    public void SetHightLightDisableClick(UiPanelId panelId, float delay)
    {
        DeactiveHighLight();
        InteractEventManager.Instance.SetHighLight(null, delay, panelId, -1, true);
    }
    // Highlight an ui child in a ui group
    public void SetHightLight(UiPanelId panelId, int childIndex, float delay)
    {
        DeactiveHighLight();
        InteractEventManager.Instance.SetHighLight(null, delay, panelId, childIndex, false);
    }
    // Highlight a rect not related to ui in ect. in pixel space offset to screen middle
    public void SetHightLight(Vector2 pos, Vector2 size, Vector2 min, Vector2 max, float delay)
    {
        DeactiveHighLight();
        InteractEventManager.Instance.SetHighLight(pos, size, min, max, delay);
    }
    public void SetHightLightScreenSpace(Vector2 pivot, Vector2 size)
    {
        DeactiveHighLight();
        InteractEventManager.Instance.SetHighLightAbsoluteRect(pivot.x, pivot.y, size.x, size.y);
    }
    public void SetHightLightViewportSpace(Vector2 y, Vector2 x)
    {
        DeactiveHighLight();
        // Arguments are passed as x.x, y.x, x.y, y.y, so x holds the two horizontal values and y
        // the two vertical ones, with each vector's first component paired first.
        InteractEventManager.Instance.SetHighLightRelativeRect(x.x, y.x, x.y, y.y);
    }
    public void SetHightLightToNewTeamBtn(float delay)
    {
        DeactiveHighLight();
        foreach (Transform e in UIManager.Instance.uiPanelDict[UiPanelId.missionHubAllTeamsPanel].transform)
        {
            // Checks the team panel's direct children in order and highlights the first
            // MissionTeamContainer whose team is neither housekeeper nor none and already exists
            // in TeamInfoDict. It returns after the first hit and logs an error if no child
            // qualifies.
            if (e.TryGetComponent(out MissionTeamContainer container) && container.teamId != ETeamId.housekeeper && container.teamId != ETeamId.none && TeamManager.Instance.TeamInfoDict.ContainsKey(container.teamId))
            {
                InteractEventManager.Instance.SetHighLight(e.rectTransform(), delay, UiPanelId.none, -1);
                return;
            }
        }
        Debug.LogError($"Not found new team in panel");
    }

    public void DeactiveHighLight()
    {
        InteractEventManager.Instance.DisableHighLight();
    }
    #endregion
    #region HandIndicator
    /// <summary>
    /// Set hand pos to Canvas Screen space<br/>
    /// AKA.<br/>
    /// offset: relate to screen canvas, unit in pixel<br/>
    /// vp pivot: relate to screen canvas, using viewport space. (0~1)_XY<br/>
    /// </summary> 
    public void ActiveHandPoint(Vector2 offsetRelateToScreen, Vector2 viewPortPivot)
    {
        var canvas = UIManager.Instance.WindowUICanvas.GetComponent<Canvas>();
        // The offset is given in canvas reference pixels. Multiplying by the canvas scale factor
        // turns it into screen pixels.
        offsetRelateToScreen *= canvas.scaleFactor;

        var screenSize = new Vector2(Screen.width, Screen.height);
        var cam = UICamera.thisCamera;
        var indic = InteractEventManager.Instance.handIndicator;

        indic.gameObject.SetActive(true);
        indic.SwitchToPointer();

        var worldPixelPivot = Vector2.Scale(screenSize, viewPortPivot);
        // The viewport pivot (0..1) is scaled by screen size into pixels and the offset is added.
        // The UI camera then converts that point to world space, and subtracting the camera
        // position makes it camera-relative. For example, on 1920x1080 with pivot (0.5,0.5),
        // offset (100,0) and scale factor 2, the screen point is (1160,540).
        var worldPos = cam.ScreenToWorldPoint(worldPixelPivot + offsetRelateToScreen) - cam.transform.position;
        indic.SetTargetPos(worldPos, Vector3.zero, true);
    }
    public void ActiveHandPoint(Vector2 offsetRelateToScreen, Vector2 viewPortPivot, string animName, bool autoFlip)
    {
        // Sets the position first, then the animation, on the same indicator.
        ActiveHandPoint(offsetRelateToScreen, viewPortPivot);
        InteractEventManager.Instance.handIndicator.SetAnim(animName, autoFlip);
    }
    public void ActiveHandPoint(UiPanelId panelId, Vector2 pivot)
    {
        var indic = InteractEventManager.Instance.handIndicator;

        indic.gameObject.SetActive(true);
        indic.SwitchToPointer();
        // Points at the whole panel using the given pivot. The animated overload below passes
        // Vector2.zero.
        indic.SetRectTarget(UIManager.Instance.uiPanelDict[panelId], pivot);
    }
    public void ActiveHandPoint(UiPanelId panelId, int childIndex)
    {
        var indic = InteractEventManager.Instance.handIndicator;

        indic.gameObject.SetActive(true);
        indic.SwitchToPointer();
        // GetChild throws for a childIndex outside the panel's child count.
        indic.SetRectTarget(UIManager.Instance.uiPanelDict[panelId].transform.GetChild(childIndex).rectTransform());
    }
    public void ActiveHandPoint(UiPanelId panelId, string animName, bool autoFlip)
    {
        ActiveHandPoint(panelId, Vector2.zero);
        InteractEventManager.Instance.handIndicator.SetAnim(animName, autoFlip);
    }
    /// <summary>
    /// Set hand pos to world space, offset to world space.
    /// </summary>
    public void ActiveHandPoint(Vector2 worldPos)
    {
        var indic = InteractEventManager.Instance.handIndicator;
        indic.gameObject.SetActive(true);
        indic.SwitchToPointer();
        indic.SetTargetPos(worldPos, Vector3.zero);
    }
    public void ActiveHandPoint(Vector2 worldPos, string animName, bool autoFlip)
    {
        ActiveHandPoint(worldPos);
        InteractEventManager.Instance.handIndicator.SetAnim(animName, autoFlip);
    }

    public void ActiveHandPointToPirate()
    {
        // The ?. avoids a throw when there is no TD scene manager. In that case, and when there is
        // no boat, the hand points one unit right and one unit down from the main camera's
        // position.
        var spawner = GameManager.Instance.SceneManager_TD?.GetComponent<SpawnPirateBoat>();
        if (spawner == null || spawner.pirateBoat == null)
        {
            var indic = InteractEventManager.Instance.handIndicator;

            indic.gameObject.SetActive(true);
            indic.SwitchToPointer();
            indic.SetTargetPos(Camera.main.transform.position + Vector3.right + Vector3.down, Vector3.zero);
            return;
        }
        else
        {
            var indic = InteractEventManager.Instance.handIndicator;

            indic.gameObject.SetActive(true);
            indic.SwitchToPointer();
            // Targets the boat's transform instead of a fixed position.
            indic.SetTarget(spawner.pirateBoat.transform, Vector3.zero);
        }
    }

    public void ActiveHandPointToWaveBtn()
    {
        // Takes the first NextWaveBtn under the next-wave panel. GetComponentsInChildren without
        // true skips inactive objects, and [0] throws IndexOutOfRangeException when none is found.
        var btn = UIManager.Instance.UINextWavePanel.GetComponentsInChildren<NextWaveBtn>()[0];
        var indic = InteractEventManager.Instance.handIndicator;
        indic.gameObject.SetActive(true);
        indic.SwitchToPointer();
        indic.SetRectTarget(btn.GetComponent<RectTransform>());
    }

    public void ActiveHandPointToWaveInfoBtn()
    {
        // Finds a descendant named WaveInfo anywhere under the window canvas.
        var btn = UIManager.Instance.WindowUICanvas.FindDeepChild("WaveInfo");
        var indic = InteractEventManager.Instance.handIndicator;
        indic.gameObject.SetActive(true);
        indic.SwitchToPointer();
        indic.SetRectTarget(btn.GetComponent<RectTransform>());
    }

    public void SetHandAnimation(string animName, bool autoFlip)
    {
        InteractEventManager.Instance.handIndicator.SetAnim(animName, autoFlip);
    }

    public void SetHandAutoHide(bool hide)
    {
        InteractEventManager.Instance.handIndicator.SetAutoHideByIndiePanel(hide);
    }

    public void DeactiveHandPoint()
    {
        // Undoes ActiveHandPoint: hides the indicator, switches it back to clicker mode and resets
        // its target to the origin.
        var indic = InteractEventManager.Instance.handIndicator;

        indic.gameObject.SetActive(false);
        indic.SwitchToClicker();
        indic.SetTargetPos(Vector3.zero, Vector3.zero);
    }
    #endregion
    #region InfoBoard
    /// <summary>
    /// offset: relate to screen canvas, unit in pixel
    /// vp pivot: relate to screen canvas, using viewport space. (0~1)_XY
    /// </summary>
    public void ActiveInfoBoard(Vector2 offsetRelateToScreen, Vector2 viewPortPivot, int textIndex)
    {
        var canvas = UIManager.Instance.WindowUICanvas.GetComponent<Canvas>();
        offsetRelateToScreen *= canvas.scaleFactor;

        var screenSize = new Vector2(Screen.width, Screen.height);
        var cam = UICamera.thisCamera;
        var infoBoard = InteractEventManager.Instance.infoBoard;

        infoBoard.gameObject.SetActive(true);
        var worldPixelPivot = Vector2.Scale(screenSize, viewPortPivot) + offsetRelateToScreen;
        // Applies the same pixel math as ActiveHandPoint, then divides by the UI camera's pixel
        // size to turn the point back into a 0..1 fraction. For example, on 1920x1080 with pivot
        // (0.25,0.5) and no offset, the pixel point is (480,540), which becomes (0.25,0.5) when
        // the camera covers the full screen.
        var screenPivot = new Vector2(worldPixelPivot.x / cam.pixelWidth, worldPixelPivot.y / cam.pixelHeight);
        InteractEventManager.Instance.SetInfoBoardPos(screenPivot.x, screenPivot.y);

        // Uses the same key format as SetInfo. The first Text under the board receives the
        // translation.
        var translation = LocalizationManager.GetTranslation($"{ETranslateType.Cutscene}/{id}/{textIndex}");
        infoBoard.GetComponentInChildren<Text>().text = translation;
    }

    public void DeactiveInfoBoard()
    {
        InteractEventManager.Instance.infoBoard.gameObject.SetActive(false);
        // Hides the info board and resets its position.
        InteractEventManager.Instance.ResetInfoBoardPos();
    }
    #endregion

    #region Ui Lock & Panel Control
    /// <summary>
    /// [DEPRECATED] Instance not exist during Loading Screen
    /// </summary>
    public void AssignCurrentDirectorCtrl()
    {
        CutsceneManager.Instance.directorCtrl = this;
    }
    /// <summary>
    /// [DEPRECATED] Instance not exist during Loading Screen
    /// </summary>
    public void UnassignCurrentDirectorCtrl()
    {
        CutsceneManager.Instance.directorCtrl = null;
    }

    public void SetUiPanelActive(UiPanelId panelId, bool active)
    {
        // Prefers the panel's own UIPanel.SetActive. If the panel has no UIPanel, or that call
        // throws, the exception is swallowed and the GameObject's active state is set directly.
        if (UIManager.Instance.uiPanelDict[panelId].TryGetComponent(out UIPanel panel))
        {
            try
            {
                panel.SetActive(active); // may cause esc bug
                return;
            } catch { } // if false, set gameobject active directly.
        }
        UIManager.Instance.uiPanelDict[panelId].gameObject.SetActive(active);
    }

    public void SetMainTaskPanelActive(bool active)
    {
        UIManager.Instance.UIMainTaskPanel.SetActive(active);
    }
    public void SetCampBdInteractableExclusive(string interactableId, bool unlock)
    {
        var propId = (EPropId)System.Enum.Parse(typeof(EPropId), interactableId);
        SetCampBdInteractableExclusive(propId, unlock);
    }
    public void SetCampBdInteractableExclusive(EPropId interactableId, bool unlock)
    {
        // Works on the direct children of the first descendant named Buildings under LandManager.
        // With unlock true, each building whose Prop id matches gets canInteract true on its first
        // Interactable. Every other building, and the matching ones when unlock is false, gets
        // canInteract false on all of its Interactables. Unlock false therefore disables all of
        // them.
        var buildingsFolder = LandManager.Instance.transform.FindDeepChild("Buildings");
        for (int i = 0; i < buildingsFolder.childCount; i++)
        {
            var bd = buildingsFolder.GetChild(i);
            if (bd.TryGetComponent(out Prop prop) && prop.id == interactableId && unlock && bd.TryGetComponent(out Interactable target))
            {
                target.canInteract = true;
            }
            else
            {
                // TryGetComponent only decides whether the loop runs; every Interactable on the
                // object is then disabled.
                if (bd.TryGetComponent(out Interactable interactable))
                {
                    foreach (var e in bd.GetComponents<Interactable>())
                    {
                        e.canInteract = false;
                    }
                }
            }
        }
    }

    public void SetCanClosePanel(bool canClose)
    {
        PlayerController.Instance.canCloseUIPanel = canClose;
    }

    public void SpawnNpc(EPropId npcId, Vector3 pos)
    {
        // Spawns the prefab only when no cached actor already has this Prop id; the g != null
        // check skips empty entries. After spawning, the NPC is added to the unlocked list and
        // that list is saved.
        if (CutsceneManager.cachedActor.Any(g => g != null && g.TryGetComponent(out Prop prop) && prop.id == npcId) == false)
        {
            GameManager.Instance.Spawn(PropManager.GetPropGO(npcId), pos);
            NpcManager.Instance.UnlockedNPC.AddNew(npcId);
            GameManager.Instance.SaveUnlockedNPC();
        }
        else
        {
            Debug.LogWarning("try to spawn an exist npc");
        }
    }

    public void SpawnNpcAtLand(EPropId npcId, int landIndex, Vector3 localPos, bool disableBattle)
    {
        if (CutsceneManager.cachedActor.Any(g => g != null && g.TryGetComponent(out Prop prop) && prop.id == npcId) == false)
        {
            var land = LandManager.Instance.posLandDict.Values.FirstOrDefault(l => l.id == landIndex);
            if (land == null)
            {
                Debug.LogError($"not found land of index {landIndex}");
                return;
            }
            // The spawn point is the land's CenterPos plus localPos.
            var worldPos = land.CenterPos + localPos;
            var go = GameManager.Instance.Spawn(PropManager.GetPropGO(npcId), worldPos);
            if (disableBattle)
            {
                go.GetComponent<AIController>()?.AIPause();
                // With disableBattle, the NPC's AI is paused and its HPComponent is destroyed.
                // Object.Destroy takes effect at the end of the frame.
                Object.Destroy(go.GetComponent<HPComponent>());
            }
            NpcManager.Instance.UnlockedNPC.AddNew(npcId);
            GameManager.Instance.SaveUnlockedNPC();
        }
        else
        {
            Debug.LogWarning("try to spawn an exist npc");
        }
    }

    public void UpdateCampBdInteractable()
    {
        GameManager.Instance.SceneManager_CMP.UpdateCampLand();
    }

    public void PauseGame()
    {
        // The "cutscene" reason string matches the one ResumeGame passes.
        GameManager.Instance.GamePause("cutscene");

    }
    public void ResumeGame()
    {
        GameManager.Instance.GameResume(false, "cutscene");
    }
    public void AnayzeTrack(string progress)
    {
        // Sends a tutorial_progress analytics event with the given string as its camp_progress
        // property. The last argument is an empty string.
        ThinkingData.Analytics.TDAnalytics.Track("tutorial_progress",
        new Dictionary<string, object>()
        {
                    { "camp_progress", progress },
        },
        "");
    }
    #endregion
}
