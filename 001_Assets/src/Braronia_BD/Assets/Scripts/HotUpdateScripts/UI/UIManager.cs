/*
 * Acts as the scene's UI hub. It holds scene panels and prefabs, creates window panels from asset
 * paths the first time they are read, and spawns world-space widgets such as progress bars,
 * indicators and range rings under the world canvas. It also drives the building control
 * indicator: its button events go back through OnControlCallback into PlayerController and
 * BuildManager to confirm, remove, nudge or rotate the building being placed. On-screen tips are
 * queued with a staggered delay from a small cycled pool. Awake must run first, because
 * CreatePanel and every lazily created panel go through the static Instance and its
 * WindowUICanvas.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Framework.Factory;
using Framework.Resource;
using Framework.UIKit;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake. CreatePanel reads WindowUICanvas through this field, not through the
    /// current object, so lazy panels need it set first.
    /// </summary>
    public static UIManager Instance;
    /// <summary>
    /// Parent for spawned world-space widgets. If it is unassigned, the progress and indicator
    /// factories return null instead of spawning. SetupPanel fills it by name when empty.
    /// </summary>
    public RectTransform WorldUICanvas;
    /// <summary>
    /// Parent for lazily created window panels and for spawned tips. SetupPanel fills it by name
    /// when empty.
    /// </summary>
    public RectTransform WindowUICanvas;

    /// <summary>
    /// Lazy panel pattern shared by every similar property below. The `!field` test uses Unity's
    /// object truthiness, so a destroyed panel counts as missing and a new inactive one is built
    /// from its asset path on the next read. Assigning null through the setter forces the same
    /// rebuild.
    /// </summary>
    public UIBlackScreenPanel UIBlackScreenPanel
    {
        get
        {
            if (!_uIBlackScreenPanel)
            {
                _uIBlackScreenPanel = CreatePanel<UIBlackScreenPanel>(UIBlackScreenPanel.path);
            }

            return _uIBlackScreenPanel;
        }
        set => _uIBlackScreenPanel = value;
    }

    public UISlider UISliderPrefab;
    public UICraftProgress UICraftProgressPrefab;
    public UICraftProgress UIRemoveProgressPrefab;
    public UIBuffIndicator UIBuffIndicatorPrefab;
    public UIInteractiveIndicator UIInteractiveIndicatorPrefab;
    public UIHomebaseHitIndicator UIHomebaseHitIndicatorPrefab;
    public RangeIndicator rangeIndicatorPrefab;
    /// <summary>
    /// Range indicators spawned by AddIndicator. The list is created on first use, and
    /// ClearAllRangeIndicators despawns and empties it.
    /// </summary>
    private List<Transform> rangeIndicators;
    public ControlIndicator controlIndicatorPrefab;
    /// <summary>
    /// Spawned only once, by whichever of ShowControlIndicator or RefreshControlIndicator runs
    /// first. After that it is only shown and hidden.
    /// </summary>
    public ControlIndicator controlIndicator;
    /// <summary>
    /// Building the control indicator currently acts on. Switching to another building clears the
    /// old one's buildingDir.
    /// </summary>
    public Building controlBuilding;
    public UILookAroundPanel UILookAroundPanel;
    public UISvIndicatorPanel UISvIndicatorPanel;
    public UIBirdfoodPanel UIBirdfoodPanel;
    public UIMapPanel UIMapPanel;
    public UITopPanel UITopPanel;
    public UISkillPanel UISkillPanel;
    public UIBdWorldPanel UIBdWorldPanel;
    private UIBlackScreenPanel _uIBlackScreenPanel;
    public UINextWavePanel UINextWavePanel;
    public UINextWavePanel UINextWaveSpawnerPanel;
    public UIBuildPanel UIBuildPanel;
    public BuildRemoveBtn UIBdRmvBtn;

    private UIEnchantPanel _uIEnchantPanel;
    public UIEnchantPanel UIEnchantPanel
    {
        get
        {
            if (!_uIEnchantPanel)
            {
                _uIEnchantPanel = CreatePanel<UIEnchantPanel>(UIEnchantPanel.path);
            }

            return _uIEnchantPanel;
        }
        set => _uIEnchantPanel = value;
    }
    private UISkillUgPanel _uISkillUgPanel;
    public UISkillUgPanel UISkillUgPanel
    {
        get
        {
            if (!_uISkillUgPanel)
            {
                _uISkillUgPanel = CreatePanel<UISkillUgPanel>(UISkillUgPanel.path);
            }
            return _uISkillUgPanel;
        }
        set => _uISkillUgPanel = value;
    }

    /// <summary>
    /// Overwritten on every ShowControlIndicator call, including with null, and run by the Detail
    /// and Interact buttons.
    /// </summary>
    public Action interactCallback;

    private UIMajorShopPanel _uIMajorShopPanel;

    public UIMajorShopPanel UIMajorShopPanel
    {
        get
        {
            if (!_uIMajorShopPanel)
            {
                _uIMajorShopPanel = CreatePanel<UIMajorShopPanel>(global::UIMajorShopPanel.path);
            }

            return _uIMajorShopPanel;
        }
        set => _uIMajorShopPanel = value;
    }

    private UICardRemoverPanel _uICardRemoverPanel;

    public UICardRemoverPanel UICardRemoverPanel
    {
        get
        {
            if (!_uICardRemoverPanel)
            {
                _uICardRemoverPanel = CreatePanel<UICardRemoverPanel>(global::UICardRemoverPanel.path);
            }

            return _uICardRemoverPanel;
        }
        set => _uICardRemoverPanel = value;
    }

    private UITechBuffPanel _uITechBuffPanel;
    public UITechBuffPanel UITechBuffPanel
    {
        get
        {
            if (!_uITechBuffPanel)
            {
                _uITechBuffPanel = CreatePanel<UITechBuffPanel>(global::UITechBuffPanel.path);
            }

            return _uITechBuffPanel;
        }
        set => _uITechBuffPanel = value;
    }

    private UIInteractiveWindowPanel _uIInteractiveWindowPanel;
    public UIInteractiveWindowPanel UIInteractiveWindowPanel
    {
        get
        {
            if (!_uIInteractiveWindowPanel)
            {
                _uIInteractiveWindowPanel = CreatePanel<UIInteractiveWindowPanel>(global::UIInteractiveWindowPanel.path);
            }

            return _uIInteractiveWindowPanel;
        }
        set => _uIInteractiveWindowPanel = value;
    }
    public UIPanel UIClearUIPanel;

    private UIGameOverPanel _uIGameOverPanel;

    public UIGameOverPanel UIGameOverPanel
    {
        get
        {
            if (!_uIGameOverPanel)
            {
                _uIGameOverPanel = CreatePanel<UIGameOverPanel>(UIGameOverPanel.path);
            }

            return _uIGameOverPanel;
        }
        set => _uIGameOverPanel = value;
    }

    private UICardDetailPanel _uICardDetailPanel;

    public UICardDetailPanel UICardDetailPanel
    {
        get
        {
            if (!_uICardDetailPanel)
            {
                _uICardDetailPanel = CreatePanel<UICardDetailPanel>(UICardDetailPanel.path);
            }

            return _uICardDetailPanel;
        }
        set => _uICardDetailPanel = value;
    }

    /// <summary>
    /// The getter is private because the only reader is DelayShowInfo, which uses this object as
    /// the template for spawning pooled tips.
    /// </summary>
    public UITips UITips
    {
        private get;
        set;
    }

    private UINextLevelPanel _uiNextLevelPanel;

    public UINextLevelPanel UINextLevelPanel
    {
        get
        {
            if (!_uiNextLevelPanel)
            {
                _uiNextLevelPanel = CreatePanel<UINextLevelPanel>(UINextLevelPanel.path);
            }

            return _uiNextLevelPanel;
        }
        set => _uiNextLevelPanel = value;
    }

    public UIDialogPanel UIDialogPanel;
    public UIRewardPanel UIRewardPanel;

    private UIDataPanel _uIDataPanel;
    public UIDataPanel UIDataPanel
    {
        get
        {
            if (!_uIDataPanel)
            {
                _uIDataPanel = CreatePanel<UIDataPanel>(UIDataPanel.path);
            }
            return _uIDataPanel;
        }
        set => _uIDataPanel = value;
    }

    private UIMissionLvClearPanel _uIMissionLvClearPanel;
    public UIMissionLvClearPanel UILvClearPanel
    {
        get
        {
            if (!_uIMissionLvClearPanel)
            {
                _uIMissionLvClearPanel = CreatePanel<UIMissionLvClearPanel>(UIMissionLvClearPanel.path);
            }
            return _uIMissionLvClearPanel;
        }
        set => _uIMissionLvClearPanel = value;
    }

    private UIEnemySelectPanel _uIEnemySelectPanel;

    public UIEnemySelectPanel UIEnemySelectPanel
    {
        get
        {
            if (!_uIEnemySelectPanel)
            {
                _uIEnemySelectPanel = CreatePanel<UIEnemySelectPanel>(UIEnemySelectPanel.path);
            }

            return _uIEnemySelectPanel;
        }
        set => _uIEnemySelectPanel = value;
    }

    private UICurseSelectPanel _uICurseSelectPanel;

    public UICurseSelectPanel UICurseSelectPanel
    {
        get
        {
            if (!_uICurseSelectPanel)
            {
                _uICurseSelectPanel = CreatePanel<UICurseSelectPanel>(UICurseSelectPanel.path);
            }

            return _uICurseSelectPanel;
        }
        set => _uICurseSelectPanel = value;
    }

    private UIRewardSelectPanel _uIRewardSelectPanel;

    public UIRewardSelectPanel UIRewardSelectPanel
    {
        get
        {
            if (!_uIRewardSelectPanel)
            {
                _uIRewardSelectPanel = CreatePanel<UIRewardSelectPanel>(UIRewardSelectPanel.path);
            }

            return _uIRewardSelectPanel;
        }
        set => _uIRewardSelectPanel = value;
    }

    private UITeamSelectPanel _uITeamSelectPanel;

    public UITeamSelectPanel UITeamSelectPanel
    {
        get
        {
            if (!_uITeamSelectPanel)
            {
                _uITeamSelectPanel = CreatePanel<UITeamSelectPanel>(UITeamSelectPanel.path);
            }

            return _uITeamSelectPanel;
        }
        set => _uITeamSelectPanel = value;
    }
    public UIPanel UICoinPanel;

    public Button UIPauseBtn;

    public Transform UICancelBuildBtn;
    private UIItemDisplayPanel _uIItemDisplayPanel;
    public UIItemDisplayPanel UIItemDisplayPanel
    {
        get
        {
            if (!_uIItemDisplayPanel)
            {
                _uIItemDisplayPanel = CreatePanel<UIItemDisplayPanel>(UIItemDisplayPanel.path);
            }

            return _uIItemDisplayPanel;
        }
        set => _uIItemDisplayPanel = value;
    }

    public UIMainTaskPanel UIMainTaskPanel;
    public UIMarketPanel UIMarketPanel;
    /// <summary>
    /// Replaced by a new empty dictionary in Awake.
    /// </summary>
    public Dictionary<UiPanelId, RectTransform> uiPanelDict;
    private UIChallengePanel _uIChallengePanel;

    public static bool noTween;

    public UIChallengePanel UIChallengePanel
    {
        get
        {
            if (!_uIChallengePanel)
            {
                _uIChallengePanel = CreatePanel<UIChallengePanel>(UIChallengePanel.path);
            }

            return _uIChallengePanel;
        }
        set => _uIChallengePanel = value;
    }
    private UIPlacingControlPanel _uIPlacingControlPanel;
    public UIPlacingControlPanel UIPlacingControlPanel
    {
        get
        {
            if (!_uIPlacingControlPanel)
            {
                _uIPlacingControlPanel = CreatePanel<UIPlacingControlPanel>(UIPlacingControlPanel.path);
            }

            return _uIPlacingControlPanel;
        }
        set => _uIPlacingControlPanel = value;
    }

    private UIPausePanel _pausePanel;
    public UIPausePanel PausePanel
    {
        get
        {
            if (!_pausePanel)
            {
                _pausePanel = CreatePanel<UIPausePanel>(UIPausePanel.path);
            }
            return _pausePanel;
        }
        set => _pausePanel = value;
    }

    private UIEvaluatePanel _evaluatePanel;
    public UIEvaluatePanel EvaluatePanel
    {
        get
        {
            if (!_evaluatePanel)
            {
                _evaluatePanel = CreatePanel<UIEvaluatePanel>(UIEvaluatePanel.path);
            }
            return _evaluatePanel;
        }
        set => _evaluatePanel = value;
    }
    
    /// <summary>
    /// Fills each reference that is still empty, whether never assigned or destroyed, by searching
    /// the scene, so references set in the inspector are kept.
    /// </summary>
    public void SetupPanel()
    {
        // Both canvases are looked up by exact object name with no null check, so the scene must
        // contain "UIWindowCanvas" and "UIWorldCanvas_UI" when this runs.
        if (!WindowUICanvas)
            WindowUICanvas = GameObject.Find("UIWindowCanvas").GetComponent<RectTransform>();

        if (!WorldUICanvas)
            WorldUICanvas = GameObject.Find("UIWorldCanvas_UI").GetComponent<RectTransform>();

        if (!UILookAroundPanel)
            UILookAroundPanel = FindObjectOfType<UILookAroundPanel>();

        if (!UIBirdfoodPanel)
            UIBirdfoodPanel = FindObjectOfType<UIBirdfoodPanel>();

        if (!UIMapPanel)
            UIMapPanel = FindObjectOfType<UIMapPanel>();

        if (!UISkillPanel)
            UISkillPanel = FindObjectOfType<UISkillPanel>();

        if (!UIBdWorldPanel)
            UIBdWorldPanel = FindObjectOfType<UIBdWorldPanel>();

        if (!UINextWavePanel)
            UINextWavePanel = FindObjectOfType<UINextWavePanel>();

        if (!UIBuildPanel)
            UIBuildPanel = FindObjectOfType<UIBuildPanel>();

        // These lookups use `?.`, so a missing object leaves the field null instead of throwing.
        // UITips must still be found before any ShowInfo call, because tips are cloned from it.
        if (!UITips)
            UITips = GameObject.Find("UITips")?.GetComponent<UITips>();

        if (!UIClearUIPanel)
            UIClearUIPanel = GameObject.Find("UIClearUIPanel")?.GetComponent<UIPanel>();

        if (!UIDialogPanel)
            UIDialogPanel = GameObject.Find("UIDialogPanel")?.GetComponent<UIDialogPanel>();

        if (!UIRewardPanel)
            UIRewardPanel = FindObjectOfType<UIRewardPanel>();

        if (!UIBdRmvBtn)
            UIBdRmvBtn = FindObjectOfType<BuildRemoveBtn>();

        if (!UICoinPanel)
            UICoinPanel = GameObject.Find("CoinPanel")?.GetComponent<UIPanel>();
    }

    private void Awake()
    {
        // When a second manager wakes, the earlier instance's whole GameObject is destroyed and
        // the newest one becomes Instance.
        if (Instance != null)
        {
            Debug.LogError("Has more than one Instance in the scene.");
            Destroy(Instance.gameObject);
        }

        Instance = this;
        // Replaces the field-initialized collections with new empty ones, so panel tracking starts
        // empty for each manager.
        uiPanelDict = new Dictionary<UiPanelId, RectTransform>();

        ActiveUIPanelList = new List<IPanel>();
        LastUIPanelDict = new Dictionary<IPanel, List<IPanel>>();
    }

    /// <summary>
    /// Shows the clear-UI panel, which hides other UI. Panels passed in are added to its
    /// IndieIgnorePanel list before it activates. The list is not emptied here, so entries carry
    /// over to later calls. Nothing happens if the clear panel was never found.
    /// </summary>
    public void ClearAllUI(List<UIPanel> ignorePanels = null)
    {
        if (UIClearUIPanel)
        {
            if (ignorePanels != null)
            {
                for (var i = 0; i < ignorePanels.Count; i++)
                {
                    var ignorePanel = ignorePanels[i];
                    UIClearUIPanel.IndieIgnorePanel.Add(ignorePanel);
                }
            }

            UIClearUIPanel.SetActive(true);
        }
    }

    /// <summary>
    /// Hides the clear-UI panel again. If it is not active yet, it hides it later instead of doing
    /// nothing.
    /// </summary>
    public void ReturnAllUI()
    {
        if (UIClearUIPanel.gameObject.activeInHierarchy)
        {
            UIClearUIPanel.SetActive(false);
        }
        else
        {
            // Covers a return that arrives before the clear panel is shown. The next
            // event_uiPanel_hide event that finds the clear panel active will hide it.
            TEngine.GameEvent.AddEventListener(EventIds.event_uiPanel_hide, AwaitClearUIPanelShow);
        }
    }

    /// <summary>
    /// Runs on each event_uiPanel_hide event. It unregisters itself only once the clear panel is
    /// active, and then deactivates it. Events raised while the panel is still inactive are ignored
    /// and the listener stays registered.
    /// </summary>
    private void AwaitClearUIPanelShow()
    {
        if (UIClearUIPanel.gameObject.activeInHierarchy)
        {
            TEngine.GameEvent.RemoveEventListener(EventIds.event_uiPanel_hide, AwaitClearUIPanelShow);
            UIClearUIPanel.SetActive(false);
        }
    }

    #region slider with world position

    /// <summary>
    /// Unlike the other factories, this one has no guards. It needs GameManager, the slider prefab
    /// and WorldUICanvas to be present.
    /// </summary>
    public UISlider CreateSlider(Vector3 pos)
    {
        return GameManager.Instance.Spawn(UISliderPrefab.gameObject, pos, WorldUICanvas).GetComponent<UISlider>();
    }

    /// <summary>
    /// Spawns the remove-progress widget at the owner's position plus the offset, and stores both
    /// so the widget knows what it belongs to. Example: owner at (2,0,0) with offset (0,1,0) spawns
    /// at (2,1,0).
    /// </summary>
    public UICraftProgress CreateRemoveProgress(Transform owner, Vector3 offset, EPropId id)
    {
        if (!WorldUICanvas) return null;
        UICraftProgress uiProgress = GameManager.Instance.Spawn(UIRemoveProgressPrefab.gameObject, owner.position + offset, WorldUICanvas).GetComponent<UICraftProgress>();
        uiProgress.owner = owner;
        uiProgress.offset = offset;
        // The remove-progress prefab must have a BuildPrepBtn somewhere in its children; it is set
        // up with the prop id being removed.
        uiProgress.GetComponentInChildren<BuildPrepBtn>().SetupBtn(id);
        return uiProgress;
    }

    public UICraftProgress CreateCraftProgress(Transform owner, Vector3 offset)
    {
        if (!WorldUICanvas) return null;
        UICraftProgress uiProgress = GameManager.Instance.Spawn(UICraftProgressPrefab.gameObject, owner.position + offset, WorldUICanvas).GetComponent<UICraftProgress>();
        uiProgress.owner = owner;
        uiProgress.offset = offset;
        return uiProgress;
    }

    /// <summary>
    /// Returns null when the canvas, GameManager or prefab is missing. `?.` also returns null if
    /// Spawn gives nothing back.
    /// </summary>
    public UIInteractiveIndicator CreateInteractiveIndicator(Vector3 pos)
    {
        if (!WorldUICanvas || !GameManager.Instance || !UIInteractiveIndicatorPrefab)
            return null;
        return GameManager.Instance.Spawn(UIInteractiveIndicatorPrefab.gameObject, pos, WorldUICanvas)?.GetComponent<UIInteractiveIndicator>();
    }

    public UIHomebaseHitIndicator CreateHomebaseHitIndicator(Vector3 pos)
    {
        if (!WorldUICanvas || !GameManager.Instance || !UIHomebaseHitIndicatorPrefab)
            return null;
        return GameManager.Instance.Spawn(UIHomebaseHitIndicatorPrefab.gameObject, pos, WorldUICanvas)?.GetComponent<UIHomebaseHitIndicator>();
    }

    public UIBuffIndicator CreateBuffIndicator(Vector3 pos)
    {
        if (!WorldUICanvas || !GameManager.Instance || !UIBuffIndicatorPrefab)
            return null;
        var indicator = GameManager.Instance.Spawn(UIBuffIndicatorPrefab.gameObject, pos, WorldUICanvas)?.GetComponent<UIBuffIndicator>();
        // Moving the buff indicator to sibling index 0 makes it the world canvas's first child, so
        // UGUI draws it behind widgets spawned later.
        indicator?.transform.SetSiblingIndex(0);
        return indicator;
    }

    /// <summary>
    /// Points the control indicator at a building, orients and centres the building, checks whether
    /// its spot is buildable, and shows the indicator in the given mode. It does nothing without
    /// GameManager, the prefab or a building.
    /// </summary>
    public void ShowControlIndicator(Building inBd, ControlIndicator.ShowMode showMode, Action interactCallback = null)
    {
        if (GameManager.Instance == null || controlIndicatorPrefab == null)
            return;

        if (inBd == null)
            return;

        // OnControlCallback is subscribed only here, when the indicator is first spawned, so
        // repeated calls never add the handler twice.
        if (controlIndicator == null)
        {
            controlIndicator = GameManager.Instance.Spawn(controlIndicatorPrefab.gameObject).GetComponent<ControlIndicator>();
            controlIndicator.onControl += OnControlCallback;
        }

        // Leaving another building clears its stored direction, so it gets the recommended
        // direction again the next time it is selected.
        if (controlBuilding && controlBuilding != inBd)
        {
            controlBuilding.buildingDir = null;
        }

        // Stored even when null. A call without a callback therefore turns off Detail and Interact
        // until one is passed again.
        this.interactCallback = interactCallback;

        controlBuilding = inBd;
        var dir = PropManager.GetRecommendDir(controlBuilding.id);
        // A direction already stored on the building wins over the recommended one. This is what
        // keeps orientation through the arrow-button nudges, which call back into this method.
        dir = controlBuilding.buildingDir ?? dir;
        BuildingPlaceHelper.SetBuildingCenter(controlBuilding, dir);
        var availPos = BuildManager.Instance.IsAvailBuildPos(controlBuilding, controlBuilding.transform.position);
        controlBuilding.bAvailPos = availPos;
        controlBuilding.buildingDir = dir;
        // With smoothMode on, the position is left to SetControlIndicatorPos or the indicator
        // itself. Otherwise it snaps to the placement helper.
        if (!ControlIndicator.smoothMode)
            controlIndicator.transform.position = BuildingPlaceHelper.instance.transform.position;
        // Confirm is clickable only when IsAvailBuildPos accepted the building's current position.
        controlIndicator.layoutConfirmBtn.interactable = inBd.bAvailPos;
        controlIndicator.SetShowMode(showMode);
        controlIndicator.gameObject.SetActive(true);
    }

    public void SetControlIndicatorPos(Vector3 pos)
    {
        if (controlIndicator == null)
            return;
        controlIndicator.transform.position = pos;
    }

    /// <summary>
    /// Like ShowControlIndicator, but it forces an explicit direction, which defaults to LF,
    /// through SetBuilding. It also leaves the show mode and interactCallback untouched.
    /// </summary>
    public void RefreshControlIndicator(Building inBd, EDir eDir = EDir.LF)
    {
        if (GameManager.Instance == null || controlIndicatorPrefab == null)
            return;

        if (inBd == null)
            return;

        if (controlIndicator == null)
        {
            controlIndicator = GameManager.Instance.Spawn(controlIndicatorPrefab.gameObject).GetComponent<ControlIndicator>();
            controlIndicator.onControl += OnControlCallback;
        }

        // The previous building's direction is always cleared, even when it is the same building,
        // and is then set again to eDir below.
        if (controlBuilding)
        {
            controlBuilding.buildingDir = null;
        }

        controlBuilding = inBd;
        BuildingPlaceHelper.SetBuilding(controlBuilding, eDir);
        var availPos = BuildManager.Instance.IsAvailBuildPos(controlBuilding, controlBuilding.transform.position);
        controlBuilding.bAvailPos = availPos;
        controlBuilding.buildingDir = eDir;
        if (!ControlIndicator.smoothMode)
            controlIndicator.transform.position = BuildingPlaceHelper.instance.transform.position;
        controlIndicator.layoutConfirmBtn.interactable = inBd.bAvailPos;
        controlIndicator.gameObject.SetActive(true);
    }

    /// <summary>
    /// Only deactivates the indicator. controlBuilding and interactCallback stay as they are for
    /// the next Show call.
    /// </summary>
    public void HideControlIndicator()
    {
        if (controlIndicator == null)
            return;
        controlIndicator.gameObject.SetActive(false);
    }

    //处理控制指示器子类控件按下事件
    private void OnControlCallback(ControlIndicator.ControlType controlType)
    {
        // Handles button presses from the control indicator. Confirm, Delete and Cancel hide it.
        // Detail and Interact leave it shown. Arrows and rotation rebuild its state.
        switch (controlType)
        {
            // Confirm calls into building creation, skill firing and both drag-end methods in
            // turn, whichever drag is active.
            case ControlIndicator.ControlType.Confirm:
                PlayerController.Instance.CreateBuilding();
                PlayerController.Instance.FireSkill();
                PlayerController.Instance.EndDragCard();
                PlayerController.Instance.EndDragSkill();
                HideControlIndicator();
                break;
            case ControlIndicator.ControlType.Delete:

                // bRemovingBd is true only while TearDownBuild runs, and removeBuilding is set to
                // the controlled building beforehand.
                BuildManager.Instance.bRemovingBd = true;
                BuildManager.Instance.removeBuilding = controlBuilding.transform;
                BuildManager.Instance.TearDownBuild();
                BuildManager.Instance.bRemovingBd = false;
                HideControlIndicator();
                break;
            case ControlIndicator.ControlType.Cancel:
                PlayerController.Instance.EndDragCard();
                PlayerController.Instance.EndDragSkill();
                HideControlIndicator();
                break;
            // Detail and Interact both just run the stored callback and keep the indicator
            // visible.
            case ControlIndicator.ControlType.Detail:
                interactCallback?.Invoke();
                break;
            case ControlIndicator.ControlType.Interact:
                interactCallback?.Invoke();
                break;
            // Each arrow moves the building one world unit, then re-runs ShowControlIndicator with
            // the current mode. That recomputes centre and availability, but no callback is
            // passed, so interactCallback becomes null.
            case ControlIndicator.ControlType.Left:
                controlBuilding.transform.position += Vector3.left;
                ShowControlIndicator(controlBuilding, controlIndicator.showMode);
                break;
            case ControlIndicator.ControlType.Right:
                controlBuilding.transform.position += Vector3.right;
                ShowControlIndicator(controlBuilding, controlIndicator.showMode);
                break;
            case ControlIndicator.ControlType.Up:
                controlBuilding.transform.position += Vector3.up;
                ShowControlIndicator(controlBuilding, controlIndicator.showMode);
                break;
            case ControlIndicator.ControlType.Down:
                controlBuilding.transform.position += Vector3.down;
                ShowControlIndicator(controlBuilding, controlIndicator.showMode);
                break;
            // Looks up the rotated counterpart of the building being placed. The second argument
            // is true for clockwise and false for counterclockwise.
            case ControlIndicator.ControlType.Clockwise:
                RotateBuildingReplace(PropManager.GetRotateProp(BuildManager.Instance.newBuildingId, true), true);
                break;
            case ControlIndicator.ControlType.Counterclockwise:
                RotateBuildingReplace(PropManager.GetRotateProp(BuildManager.Instance.newBuildingId, false), false);
                break;
            default:
                // Any control type not listed above throws.
                throw new ArgumentOutOfRangeException(nameof(controlType), controlType, null);
        }
    }

    /// <summary>
    /// Swaps the building being placed for a rotated version and carries over the card, drag
    /// handlers, range indicators and control indicator. It does nothing if nothing is being
    /// placed.
    /// </summary>
    private void RotateBuildingReplace(Prop rotateBd, bool inverse, EDir edir = EDir.RT)
    {
        var buildManager = BuildManager.Instance;
        var landManager = LandManager.Instance;
        var playerController = PlayerController.Instance;
        var sceneTd = GameManager.Instance.SceneManager_TD;

        if (buildManager.newBuilding == null)
            return;
        var preBuilding = buildManager.newBuilding.GetComponent<Building>();
        // The old building's drag-availability delegates are copied before it is despawned, so
        // they can be attached to the replacement.
        var onDragToAvailPos = preBuilding.OnDragToAvailPos;
        var onDragToUnavailPos = preBuilding.OnDragToUnavailPos;
        var bound = preBuilding.GetBound();
        // Keeps only the bound's offset from the building and re-bases it on the placement pivot.
        // Example: centre (5,2,0), building at (5,1,0), pivot (3,3,0) gives (3,4,0).
        bound.center = bound.center - preBuilding.transform.position + playerController.placingPosPivot;
        // The land graphs are refreshed over the old footprint only when the building's original
        // layer is a move-blocking layer or Land.
        if (landManager.BlockMoveLayer.Contains(preBuilding.GetOrgBdLayer()) || preBuilding.GetOrgBdLayer() == (int)ELayer.Land)
            landManager.UpdateGraphs(bound);
        preBuilding.ToOrgLayer();
        GameManager.Instance.Despawn(preBuilding.transform);

        // The card in hand at useCardIndex is the one updated to match the new building.
        var card = buildManager.InHandCards[sceneTd.useCardIndex];

        // If a rotated prop exists, the card takes its id and space. Otherwise the same building
        // is re-spawned, and the card's space is rotated with GetRotateSpace in the requested
        // direction.
        if (rotateBd)
        {
            card.id = rotateBd.id;
            card.space = rotateBd.GetComponent<Building>().space;
        }
        else
        {
            rotateBd = preBuilding;
            card.space = BuildManager.GetRotateSpace(card.space, inverse);
        }
        
        // The replacement spawns where the previous newBuilding was. That transform reference is
        // still read here, even though its object was despawned above.
        buildManager.newBuilding = GameManager.Instance.Spawn(rotateBd.gameObject, buildManager.newBuilding.position);
        var newBd = buildManager.newBuilding.GetComponent<Building>();
        newBd.SetRotateSpace();
        newBd.ToBuildLayer();
        if (newBd.TryGetComponent(out AIController ai))
        {
            ai.SetBodyState(AIController.EAIBodyState.idle);
        }

        // Same pivot-based bound and layer rule as for the old footprint, now applied to the new
        // building.
        if (landManager.BlockMoveLayer.Contains(newBd.GetOrgBdLayer()) || newBd.GetOrgBdLayer() == (int)ELayer.Land)
        {
            var bounds = newBd.GetBound();
            bounds.center = bounds.center - newBd.transform.position + playerController.placingPosPivot;
            landManager.UpdateGraphs(bounds);
        }

        newBd.inCard = card;
        buildManager.newBuildingId = rotateBd.id;
        // Handlers move to the new building, and the old instance's delegates are nulled so it no
        // longer holds them.
        newBd.OnDragToAvailPos += onDragToAvailPos;
        newBd.OnDragToUnavailPos += onDragToUnavailPos;
        preBuilding.OnDragToAvailPos = null;
        preBuilding.OnDragToUnavailPos = null;
        CreateRangeIndicator(newBd);
        playerController.bPosAvail = buildManager.IsAvailBuildPos(newBd, newBd.transform.position);

        // Both rotation buttons pass no edir, so the control indicator is always refreshed with
        // RT.
        RefreshControlIndicator(newBd, edir);
    }

    /// <summary>
    /// Despawns every tracked range indicator and empties the list, creating the list on first use.
    /// </summary>
    public void ClearAllRangeIndicators()
    {
        if (rangeIndicators == null) rangeIndicators = new List<Transform>();

        foreach (var item in rangeIndicators)
        {
            GameManager.Instance.Despawn(item);
        }

        rangeIndicators.Clear();
    }

    /// <summary>
    /// Rebuilds range indicators for one building and the props related to it. It does nothing
    /// without GameManager or the prefab.
    /// </summary>
    public void CreateRangeIndicator(Building inBd)
    {
        if (!GameManager.Instance || !rangeIndicatorPrefab)
            return;

        // Existing indicators are cleared before the null check, so passing null simply removes
        // them all.
        ClearAllRangeIndicators();

        if (!inBd) return;

        AddIndicator(inBd);
        // A rally flag also shows range rings for every servant held by the home base.
        if (inBd.id == EPropId.pi_rallyFlag)
        {
            foreach (var servant in HomeBaseController.Instance.containServants)
            {
                AddIndicator(servant);
            }
        }
        
        // If the building being placed, or the one being removed, is a CraftBarrack of the same
        // kind as pi_assemblyHawk_i, every other placed building of that kind also gets a ring.
        if ((BuildManager.Instance.newBuilding && BuildManager.Instance.newBuilding.GetComponent<CraftBarrack>() && BuildManager.Instance.newBuilding.GetComponent<Building>().id.IsSameKind(EPropId.pi_assemblyHawk_i)) 
            || (BuildManager.Instance.removeBuilding && BuildManager.Instance.removeBuilding.GetComponent<CraftBarrack>() && BuildManager.Instance.removeBuilding.GetComponent<Building>().id.IsSameKind(EPropId.pi_assemblyHawk_i)))
        {
            foreach (var bd in BuildManager.Instance.PlacedBuildingsList)
            {
                if (bd == inBd) continue;
                if (bd.id.IsSameKind(EPropId.pi_assemblyHawk_i))
                {
                    AddIndicator(bd);
                }
            }
        }
    }

    /// <summary>
    /// Gives each prop at most one indicator. If one already exists, Setup runs again instead of
    /// spawning another. The search is linear over the list.
    /// </summary>
    private void AddIndicator(Prop prop)
    {
        if (rangeIndicators == null)
            rangeIndicators = new List<Transform>();
        foreach (Transform item in rangeIndicators)
        {
            if (item.GetComponent<RangeIndicator>().prop == prop)
            {
                item.GetComponent<RangeIndicator>().Setup(prop);
                return;
            }
        }
        rangeIndicators.Add(GameManager.Instance.Spawn(rangeIndicatorPrefab.gameObject));
        rangeIndicators.Last().GetComponent<RangeIndicator>().Setup(prop);

    }

    #endregion

    #region notify message

    /// <summary>
    /// Seconds of delay added per tip still waiting or animating.
    /// </summary>
    [SerializeField]
    private float interval = 0.5f;

    private readonly List<UITips> _tips = new List<UITips>();
    /// <summary>
    /// Tips started but not finished. It goes up when a tip is queued and down in the tip's
    /// animationDone callback.
    /// </summary>
    private int _count = 0;

    /// <summary>
    /// 显示提示 - 直接展示在屏幕上
    /// </summary>
    /// <param name="info">文字信息</param>
    /// <param name="icon">图片信息</param>
    public void ShowInfo(string info, Sprite icon = null)
    {
        // Drops pooled tips whose objects were destroyed. If all are gone, the pool is rebuilt.
        _tips.RemoveAll(t => t == null || t.gameObject == null);
        StartCoroutine(DelayShowInfo(info, icon));
    }

    /// <summary>
    /// StartCoroutine runs this body synchronously up to its first yield, so the delay and the
    /// _count increment happen inside ShowInfo. Three calls in one frame with _count at 0 wait 0,
    /// 0.5 and 1.0 seconds.
    /// </summary>
    private IEnumerator DelayShowInfo(string info, Sprite icon = null)
    {
        var delayTime = _count * interval;

        // The pool is created lazily with two clones of the UITips template under the window
        // canvas.
        if (_tips.Count == 0)
        {
            const int count = 2;
            for (var i = 0; i < count; i++)
            {
                _tips.Add(GameManager.Instance.Spawn(UITips.gameObject, WindowUICanvas).GetComponent<UITips>());
            }
        }

        // The tip returned by RemoveLast is put back at the front, so tips are reused in rotation.
        // With two pooled tips, a third quick message reuses the first tip.
        var infoPanel = _tips.RemoveLast();
        _tips.Insert(0, infoPanel);

        _count++;
        // The wait uses real time, so it is not affected by Time.timeScale, for example while
        // paused.
        if (delayTime > 0)
            yield return new WaitForSecondsRealtime(delayTime);

        infoPanel.SetActive(true, info, icon);

        // This assignment replaces any earlier animationDone on a reused tip, so each tip holds
        // only the decrement for its latest message.
        infoPanel.animationDone = () => { _count--; };
    }

    #endregion

    #region Panel Mgr

    /// <summary>
    /// Assigned new empty collections again in Awake.
    /// </summary>
    public List<IPanel> ActiveUIPanelList = new List<IPanel>();
    public Dictionary<IPanel, List<IPanel>> LastUIPanelDict = new Dictionary<IPanel, List<IPanel>>();

    /// <summary>
    /// Parents the panel under the singleton's WindowUICanvas, so Instance must already be set when
    /// this is called.
    /// </summary>
    public T CreatePanel<T>(string path) where T : Component
    {
        return CreatePanel<T>(path, Instance.WindowUICanvas);
    }

    /// <summary>
    /// Loads the prefab synchronously from its asset path and spawns it under root through
    /// SpawnFactory.
    /// </summary>
    public T CreatePanel<T>(string path, Transform root) where T : Component
    {
        var panel = SpawnFactory.Spawn(AssetsLoader.LoadAssetSync<T>(path), root);
        // New panels start inactive. The lazy properties return hidden panels, and callers must
        // show them.
        panel.gameObject.SetActive(false);
        return panel;
    }

    #endregion
}
