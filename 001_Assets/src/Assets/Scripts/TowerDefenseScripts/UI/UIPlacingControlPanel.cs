/*
 * Drives the on-screen controls for click-mode placement of a building or a skill circle. Start
 * wires the confirm, cancel and two rotate buttons, and ties Cancel to the start of each new wave.
 * Each LateUpdate glides the dragged object toward a grid-snapped target under the look-around
 * cursor, with a one-frame handoff once it arrives. Rotation replaces the dragged building with a
 * rotated variant and carries over its card and drag callbacks. Most state lives on the build and
 * player singletons, which are looked up lazily and cached.
 */
using DG.Tweening;
using Framework;
using Framework.UIKit;
using UnityEngine;
using UnityEngine.UI;

public class UIPlacingControlPanel : UIPanel {
    public static string path = "Assets/Prefabs/UI/TowerDefenseUI/UIPlacingControlPanel.prefab";
    public Button confirmBdBtn;
    public Button cancelBdBtn;
    public Button rotateLeftBtn;
    public Button rotateRightBtn;


    /// <summary>
    /// Cached on first access of bm; the other three backing fields below follow the same lazy
    /// pattern.
    /// </summary>
    private BuildManager _bm;

    private BuildManager bm {
        get {
            if (_bm == null) {
                _bm = BuildManager.Instance;
            }

            return _bm;
        }
    }

    private PlayerController _pc;

    private PlayerController pc {
        get {
            if (_pc == null) {
                _pc = PlayerController.Instance;
            }

            return _pc;
        }
    }

    private LandManager _lm;

    private LandManager lm {
        get {
            if (_lm == null) {
                _lm = LandManager.Instance;
            }

            return _lm;
        }
    }

    private SceneManagerTowerDefense _td;

    private SceneManagerTowerDefense td {
        get {
            if (_td == null) {
                _td = GameManager.Instance.SceneManager_TD;
            }

            return _td;
        }
    }


    /// <summary>
    /// The four panels are put in IndieIgnorePanel before any listeners are attached, so this
    /// panel's setup happens in one pass at Start.
    /// </summary>
    protected override void Start() {
        base.Start();
        IndieIgnorePanel.Add(UIManager.Instance.UIBuildPanel);
        IndieIgnorePanel.Add(UIManager.Instance.UISvIndicatorPanel);
        IndieIgnorePanel.Add(UIManager.Instance.UINextWavePanel);
        IndieIgnorePanel.Add(UIManager.Instance.UINextWaveSpawnerPanel);

        confirmBdBtn.onClick.AddListener(Confirm);
        cancelBdBtn.onClick.AddListener(Cancel);
        if (WaveManager.Instance != null) {
            // A new wave aborts any placement in progress through the same path as the cancel
            // button.
            WaveManager.Instance.OnBeginNextWave += Cancel;
        }

        rotateLeftBtn.onClick.AddListener(RotateLeft);
        rotateRightBtn.onClick.AddListener(RotateRight);
    }

    /// <summary>
    /// Calls both the building and the skill path without checking which one is active, then ends
    /// both drags and hides the panel.
    /// </summary>
    private void Confirm() {
        pc.CreateBuilding();
        pc.FireSkill();
        pc.EndDragCard();
        pc.EndDragSkill();

        SetActive(false);
    }

    private void Cancel() {
        pc.EndDragCard();
        pc.EndDragSkill();
        SetActive(false);
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        confirmBdBtn.onClick.RemoveListener(Confirm);
        cancelBdBtn.onClick.RemoveListener(Cancel);
        if (WaveManager.Instance != null) {
            WaveManager.Instance.OnBeginNextWave -= Cancel;
        }
    }

    void Update() {
        // Confirm is enabled when either the building position or the skill circle position is
        // valid; skillCircleAvail is refreshed only on grid arrival and in OnActivate.
        confirmBdBtn.interactable = pc.bPosAvail || skillCircleAvail;
    }

    /// <summary>
    /// Set on the frame the dragged object first reaches its target and consumed on the next frame,
    /// so grid logic runs once per arrival, not every frame.
    /// </summary>
    bool moveToNewGrid;
    bool skillCircleAvail;

    private void LateUpdate() {
        // Does nothing outside click placement mode or when nothing is being dragged.
        if (!GameManager.Instance.PlaceModeIsClick() || (bm.newBuilding == null && pc.skillCircle == null)) return;

        if (bm.newBuilding != null) {
            UpdateBuilding();
        }

        if (pc.skillCircle != null) {
            UpdateSkillCircle();
        }
    }

    private void UpdateBuilding() {
        var mPos = UIManager.Instance.UILookAroundPanel.transform.position;
        var curPos = bm.newBuilding.position;
        var building = bm.newBuilding.GetComponent<Building>();
        // Speed grows with distance but never drops below 30 units per second; with 4 units left
        // at dt 0.0167 the step is 0.0167 * 30 * 4 ≈ 2 units. Unscaled time keeps it moving while
        // the game is paused.
        var blockSpeed = Time.unscaledDeltaTime * 30f * Mathf.Max((pc.placingTargetPosPivot - curPos).magnitude, 1f);

        if (moveToNewGrid) {
            moveToNewGrid = false;
            pc.MoveNewBdToGrid(building);
        }

        // Captured before moving so an arrival is detected only on the frame the building reaches
        // the target, not while it is already resting there.
        var atTargetNow = bm.newBuilding.position == pc.placingTargetPosPivot;
        bm.newBuilding.position = Vector3.MoveTowards(curPos, pc.placingTargetPosPivot, blockSpeed);

        bm.OnDragBuilding?.Invoke(building);
        if (!moveToNewGrid && !atTargetNow && bm.newBuilding.position == pc.placingTargetPosPivot) {
            moveToNewGrid = true;
        }

        if (bm.IsAvailBuildPos(building, building.transform.position)) {
            bm.SetBdColor(ref bm.newBuilding, Color.white);
            building.OnDragToAvailPos?.Invoke();
        } else {
            bm.SetBdColor(ref bm.newBuilding, Color.red);
            building.OnDragToUnavailPos?.Invoke();
        }

        var snapMPos = lm.SnapToGridPos(mPos);
        if (snapMPos != pc.placingTargetPosPivot) {
            // The building's target sits half a unit below the snapped cursor point.
            pc.placingTargetPosPivot = snapMPos - Vector3.up * 0.5f;
        }
    }

    private void UpdateSkillCircle() {
        var mPos = UIManager.Instance.UILookAroundPanel.transform.position;
        var curPos = pc.skillCircle.transform.position;
        var blockSpeed = Time.unscaledDeltaTime * 30f * Mathf.Max((pc.placingTargetPosPivot - curPos).magnitude, 1f);

        if (moveToNewGrid) {
            moveToNewGrid = false;
            // On arrival the circle's committed pivot and its validity are updated, and it is
            // placed exactly on the pivot.
            pc.placingPosPivot = pc.placingTargetPosPivot;
            skillCircleAvail = pc.skillCircle.IsSkillAvail();
            pc.skillCircle.transform.position = pc.placingPosPivot;
        }

        var atTargetNow = (curPos == pc.placingTargetPosPivot);
        pc.skillCircle.transform.position = Vector3.MoveTowards(curPos, pc.placingTargetPosPivot, blockSpeed);
        if (!moveToNewGrid && !atTargetNow && pc.skillCircle.transform.position == pc.placingTargetPosPivot) {
            moveToNewGrid = true;
        }

        var snapMPos = lm.SnapToGridPos(mPos);
        if (snapMPos != pc.placingTargetPosPivot) {
            // Unlike buildings, the skill circle uses the snapped point directly with no vertical
            // offset.
            pc.placingTargetPosPivot = snapMPos;
        }
    }

    void RotateLeft() {
        RotateBuildingReplace(PropManager.GetRotateProp(bm.newBuildingId, true), true);
    }

    void RotateRight() {
        RotateBuildingReplace(PropManager.GetRotateProp(bm.newBuildingId, false), false);
    }

    /// <summary>
    /// rotateBd is the rotated variant prefab, or null when the same prefab should be reused with
    /// its card footprint rotated.
    /// </summary>
    void RotateBuildingReplace(Prop rotateBd, bool inverse) {
        if (!GameManager.Instance.PlaceModeIsClick() || bm.newBuilding == null) return;

        var orgBuildingComponent = bm.newBuilding.GetComponent<Building>();
        // The drag callbacks are saved from the old building so they can be moved onto the
        // replacement further down.
        var onToAvailAction = orgBuildingComponent.OnDragToAvailPos;
        var onToUnavailAction = orgBuildingComponent.OnDragToUnavailPos;
        var orgBound = orgBuildingComponent.GetBound();
        // The bound is shifted from the building's current position to the placing pivot, so the
        // graph update covers the cell the building occupies.
        orgBound.center = orgBound.center - orgBuildingComponent.transform.position + pc.placingPosPivot;
        if (LandManager.Instance.BlockMoveLayer.Contains(orgBuildingComponent.GetOrgBdLayer()) || orgBuildingComponent.GetOrgBdLayer() == (int)ELayer.Prop) {
            // Only buildings on a movement-blocking layer or the Prop layer affect the navigation
            // graphs, so only they trigger a rebuild.
            lm.UpdateGraphs(orgBound);
        }

        orgBuildingComponent.ToOrgLayer();

        GameManager.Instance.Despawn(orgBuildingComponent.transform);

        var card = bm.InHandCards[td.useCardIndex];
        var newBd = rotateBd;

        if (newBd) {
            card.id = newBd.id;
            card.space = newBd.GetComponent<Building>().space;
        } else {
            newBd = orgBuildingComponent;
            // No variant prefab: the card keeps its id and only its footprint is rotated in the
            // requested direction.
            card.space = BuildManager.GetRotateSpace(card.space, inverse);
        }

        // The replacement spawns at the old building's position, so the drag continues from where
        // it was.
        bm.newBuilding = GameManager.Instance.Spawn(newBd.gameObject, bm.newBuilding.position).transform;
        var newBdComponent = bm.newBuilding.GetComponent<Building>();
        newBdComponent.SetRotateSpace();
        newBdComponent.ToBuildLayer();
        if (bm.newBuilding.TryGetComponent<AIController>(out var ai)) {
            ai.SetBodyState(AIController.EAIBodyState.idle);
        }

        if (LandManager.Instance.BlockMoveLayer.Contains(newBdComponent.GetOrgBdLayer()) || newBdComponent.GetOrgBdLayer() == (int)ELayer.Prop) {
            var newBound = newBdComponent.GetBound();
            newBound.center = newBound.center - newBdComponent.transform.position + pc.placingPosPivot;
            // Graphs are rebuilt again for the new footprint at the pivot.
            lm.UpdateGraphs(newBound);
        }

        newBdComponent.inCard = card;
        bm.newBuildingId = newBd.id;
        newBdComponent.OnDragToAvailPos += onToAvailAction;
        newBdComponent.OnDragToUnavailPos += onToUnavailAction;
        orgBuildingComponent.OnDragToAvailPos = null;
        // Clearing the old component's callbacks keeps the despawned instance from firing them
        // after it is reused.
        orgBuildingComponent.OnDragToUnavailPos = null;

        UIManager.Instance.CreateRangeIndicator(newBdComponent);
        // Availability is recomputed at once because the rotated footprint may fit where the old
        // one did not, or the reverse.
        pc.bPosAvail = bm.IsAvailBuildPos(newBdComponent, newBdComponent.transform.position);
    }

    public override void OnActivate(params object[] objs) {
        base.OnActivate(objs);
        // Rotate buttons show only when a building is being dragged and its card allows rotation.
        bool rotatable = bm.newBuilding != null && bm.newBuilding.TryGetComponent(out Building bd) && bd.inCard.IsRotatable();
        rotateLeftBtn.gameObject.SetActive(rotatable);
        rotateRightBtn.gameObject.SetActive(rotatable);
        // Reset on each activation so a stale value from an earlier skill drag cannot enable
        // confirm.
        skillCircleAvail = false;
        if (pc.skillCircle != null) {
            skillCircleAvail = pc.skillCircle.IsSkillAvail();
            DeactivateByIndie(UIManager.Instance.UIBuildPanel);
        }
    }
}
