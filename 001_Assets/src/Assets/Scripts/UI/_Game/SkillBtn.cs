/*
 * Drives an in-game skill button. SetupBtn binds a PlayerSkill, takes its coin cost and subscribes
 * to its cooldown-end and placed-count events; OnDestroy removes those subscriptions. Each refresh
 * shows cooldown fill, charges, cost and whether the button can be used. A click or a drag either
 * casts the skill at once or starts placement through BeginPlacing. BeginPlacing works with
 * BuildManager, PlayerController and SkillManager's shared static drag flags, and slows game time
 * while placing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using UnityEngine.Events;

public class SkillBtn : PropBtn, IDragHandler
{
    PlayerSkill skill = null;
    private Text costTxt;
    private int cost;
    private Text num = null;
    private Text placeNum = null;
    /// <summary>
    /// Seconds between periodic sweep-light effects; it stays 0, which turns the sweep off, until
    /// SetupBtn sets it to 10.
    /// </summary>
    private float sweepInterval = 0f;
    /// <summary>
    /// Time.time of the last periodic sweep, compared against sweepInterval in Update.
    /// </summary>
    private float sweepTimestamp = 0f;

    /// <summary>
    /// 显示放置上限的时间戳。用于控制显示放置数量的文本的展示/隐藏
    /// </summary>
    private float showMaxNumTimestamp = 0f;

    /// <summary>
    /// 是否触发过最大放置数量的提示。用于控制最大放置数量的文本的闪烁次数（不作用于第一次刷新文本时触发的闪烁）
    /// </summary>
    private bool maxNumLimitHint = false;

    protected override void Start()
    {
        base.OnEnable();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (this.skill != null)
        {
            this.skill.OnSkillCdEnd -= SweepLight;
            PlayerSkillPlaceItem skillPlaceItem = this.skill as PlayerSkillPlaceItem;
            if (skillPlaceItem != null)
            {
                skillPlaceItem.OnPlaceNumChange -= ShowPlaceNum;
            }
        }
    }
    
    
    /// <summary>
    /// 此函数会在Awake函数中调用。
    /// </summary>
    public override void GetComps()
    {
        // The "cost", "num" and "placeNum" children must exist. The cost Text is looked up
        // including inactive objects because its parent is hidden whenever there is no cost. The
        // sprite is only copied here if a skill was already bound.
        base.GetComps();

        //获取金币文本
        this.costTxt = this.transform.Find("cost").GetComponentInChildren<Text>(true);
        this.num = this.transform.Find("num").GetComponent<Text>();
        this.placeNum = this.transform.Find("placeNum").GetComponent<Text>();

        if (this.skill != null)
        {
            if (this.image && this.btnImage)
            {
                this.image.sprite = this.btnImage.sprite = this.skill.img;
            }
        }
    }
    
    /// <summary>
    /// 配置详情面板
    /// </summary>
    /// <returns>true 可以展示详情面板；false 不展示详情面板</returns>
    public override bool SetupDetailPanel()
    {
        // 技能为空 不展示详情面板
        if (this.skill == null) return false;
        // 本面板是特别映射的，不会自动生成新的物体，用完直接隐藏。扩展另一个组件Spawn新的。
        detailPanel.DeactivateAllChild();
        // Children 0 and 1 are taken to be name and info. Upgrade lines start at child index 2,
        // which also serves as the template for cloning more lines.
        this.detailPanel.FindDeepChild("name").GetComponent<Text>().text = this.skill.GetTranslatedName();
        this.detailPanel.FindDeepChild("name").gameObject.SetActive(true);
        this.detailPanel.FindDeepChild("info").GetComponent<Text>().text = this.skill.GetTranslatedInfo();
        this.detailPanel.FindDeepChild("info").gameObject.SetActive(true);
        int idx = 0;
        // A skill with no upgrades still shows its name and info.
        if (this.skill.pssblUpgrades == null) return true;
        foreach (var upSOpt in this.skill.pssblUpgrades)
        {
            // An upgrade picked several times gets one line per pick. For example, two options
            // with currentCount 2 and 1 fill children 2, 3 and 4.
            for (int i = 0; i < upSOpt.currentCount; i++)
            {
                // The panel grows only when no spare child exists. Surplus lines left over from an
                // earlier skill stay hidden by DeactivateAllChild.
                if(this.detailPanel.childCount <= idx + 2)
                {
                    GameManager.Instance.Spawn(this.detailPanel.GetChild(2).gameObject, this.detailPanel);
                }
                this.detailPanel.GetChild(idx + 2).GetComponent<Text>().text = this.skill.GetTranslatedUpgradeName(upSOpt.upgradeIndex);
                this.detailPanel.GetChild(idx + 2).gameObject.SetActive(true);
                idx++;
            }
        }
        
        return true;
    }

    public void ShowPlaceNum()
    {
        // Only placeable items with a positive placement limit show a count.
        if (this.skill is not PlayerSkillPlaceItem skillPlaceItem) { return; }
        if(skillPlaceItem.maxPlaceNum <= 0) { return; }
        
        // Every call records its time. The delayed check below then hides the label only if no
        // newer call came within 1.5 s.
        showMaxNumTimestamp = Time.time;
        this.placeNum.gameObject.SetActive(true);
        placeNum.text = $"{skillPlaceItem.PlacedNum}/{skillPlaceItem.maxPlaceNum}";

        // Flashes red for 0.25 s and back for 0.25 s. The flag blocks another flash from starting
        // until the colour has returned.
        if(skillPlaceItem.PlacedNum >= skillPlaceItem.maxPlaceNum && !maxNumLimitHint)
        {
            maxNumLimitHint = true;
            float interval = 0.5f;
            var orgColor = placeNum.color;
            placeNum.DOColor(Color.red, interval * 0.5f).OnComplete(() => {
                placeNum.DOColor(orgColor, interval * 0.5f).OnComplete(() => {
                    maxNumLimitHint = false;
                });
            });
        }

        // Example: calls at t=0 and t=1 schedule checks at t=2 and t=3. The first check sees only
        // 1 s since the latest call and leaves the label visible. The second sees 2 s and hides
        // it.
        UpdateEx.DelayRun(2f, () =>
        {
            if (Time.time - showMaxNumTimestamp > 1.5f)
            {
                this.placeNum.gameObject.SetActive(false);
            }
        });
    }

    public virtual void OnDrag(PointerEventData eventData)
    {
        // The count is shown before any early return, so even a blocked drag shows how many items
        // are placed.
        ShowPlaceNum();

        if (!this.interactable || SkillManager.disableDrag) { return; }
        
        if (this.uiPanel == null || !this.uiPanel.gameObject.activeSelf) { return; }
        
        if (BuildManager.Instance.newBuildingId != EPropId.none || PlayerController.Instance.skillCircle)
        {
            // Clearing pointerDrag cancels this drag while a building or skill circle is already
            // being placed. Later drag events in the same gesture therefore do not restart
            // placement.
            eventData.pointerDrag = null;
            return;
        }

        // The pointer is turned into world space with the UI camera so it can be tested against
        // the skill panel's rect.
        Vector3 mousePos = UICamera.thisCamera.ScreenToWorldPoint(eventData.position);
        // 若鼠标在UISkillPanel中, 则无法开始拖拽
        if (UIManager.Instance.UISkillPanel.rectTransform.IsContainMouse(mousePos))
        {
            return;
        }

        BeginPlacing();

        // Killing tweens tagged with this object stops repeated presses from stacking punch
        // scales. SetUpdate(true) runs the tween on unscaled time, so it still plays while
        // BeginPlacing has slowed the game.
        DOTween.Kill(gameObject, false);
        transform.DOPunchScale(Vector2.one * 0.1f, 0.1f, 10, 1).SetUpdate(true).SetId(gameObject);
    }
    /// <summary>
    /// 点击技能按钮 要做的事情
    /// </summary>
    public override void OnClicked()
    {
        ShowPlaceNum();

        base.OnClicked();
        
        if (this.skill != null && !this.skill.bCooldown)
        {
            // In drag-based modes, skills that place nothing are cast straight away. Placement
            // skills in these modes start from OnDrag instead.
            if (GameManager.Instance.PlaceModeIsDrag() || GameManager.Instance.PlaceModeIsDragClick())
            {

                if (!(this.skill is PlayerSkillPlaceItem) && !(this.skill is PlayerSkillPlaceSkill))
                {
                    this.skill?.BeginSkill();
                }
            }
        }
        // In click mode, placement skills begin placing on click rather than on drag.
        if (this.skill != null && !this.skill.bCooldown && GameManager.Instance.PlaceModeIsClick())
        {
            if (this.skill is PlayerSkillPlaceItem || this.skill is PlayerSkillPlaceSkill)
            {
                BeginPlacing();
            }
        }

        DOTween.Kill(gameObject, false);
        transform.DOPunchScale(Vector2.one * 0.1f, 0.1f, 10, 1).SetUpdate(true).SetId(gameObject);
    }

    public override void Update()
    {
        base.Update();
        if (this.skill != null)
        {
            // Stackable skills keep sweeping while cooling down as long as at least one charge is
            // ready.
            if (!this.skill.bCooldown || (this.skill is IStackableSkill stackableSkill && stackableSkill.GetReadyNum() > 0)) 
            {
                if (this.sweepInterval > 0f)
                {
                    if (Time.time - sweepTimestamp > sweepInterval)
                    {
                        SweepLight();
                        sweepTimestamp = Time.time;
                    }
                }
            }
            
        }
    }
    
    /// <summary>
    /// Starts placement for the bound skill. Item skills get a building, and skill-circle skills
    /// get their circle set up by PlayerController. Afterwards it applies the shared slow-motion
    /// and drag state.
    /// </summary>
    private void BeginPlacing()
    {
        var gm = GameManager.Instance;
        var bdm = BuildManager.Instance;
        if (this.skill is PlayerSkillPlaceItem)
        {
            var lastSkill = (PlayerSkillPlaceItem)this.skill;
            lastSkill.BeginSkill();

            // If the skill already has an active placed item, that item is moved again instead of
            // a new one being built.
            if (lastSkill.placeItem && lastSkill.placeItem.gameObject.activeSelf)
            {
                bdm.newBuildingId = lastSkill.itemId;
                bdm.SetNewBuilding(lastSkill.placeItem, true, true);
            }
            else
            {
                bdm.BeginBuild(lastSkill.itemId, -1);
                if (gm.PlaceModeIsClick())
                {
                    // In click mode there is no pointer position to follow. The new building is
                    // spawned on the grid cell under the camera, 0.5 units lower, and that spot
                    // becomes the placing pivot.
                    Vector3 startPos = LandManager.Instance.SnapToGridPos(Camera.main.transform.position) + Vector3.down * 0.5f;
                    Transform newBuildingTrans = gm.Spawn(PropManager.GetPropGO(bdm.newBuildingId), startPos);// 生成新放置的建筑
                    newBuildingTrans.GetComponent<Building>().SetRotateSpace();
                    bdm.SetNewBuilding(newBuildingTrans, false, true);
                    bdm.OnDragBuilding?.Invoke(newBuildingTrans.GetComponent<Building>());
                    PlayerController.Instance.placingPosPivot = startPos;
                    PlayerController.Instance.placingTargetPosPivot = startPos;
                }
            }
        }
        else if (this.skill is PlayerSkillPlaceSkill)
        {
            PlayerController.Instance.SetupSkillCircle(this.skill as PlayerSkillPlaceSkill);
        }

        // The shared flag means the 0.1 time effect and the drag start time are applied only once
        // per drag, not again by a later call while a drag is already active.
        if (!SkillManager.draggingSkill)
        {
            gm.MultiplyTimeEffect(0.1f);
            SkillManager.draggingSkill = true;
            SkillManager.beginDragTimestamp = Time.unscaledTime;
        }

        if (gm.PlaceModeIsClick())
        {
            if (PlayerController.Instance.skillCircle != null)
            {
                // In click mode the skill circle is also moved to the grid cell under the camera,
                // and the on-screen placing controls are opened.
                Vector3 startPos = LandManager.Instance.SnapToGridPos(Camera.main.transform.position);
                PlayerController.Instance.skillCircle.transform.position = startPos;
                PlayerController.Instance.placingPosPivot = startPos;
                PlayerController.Instance.placingTargetPosPivot = startPos;
            }
            UIManager.Instance.UIPlacingControlPanel.SetActive(true);
        }
    }

    
    /// <summary>
    /// 应该在Update更新UI的时候调用
    /// </summary>
    public override void RefreshBtnInfo()
    {
        base.RefreshBtnInfo();
        if (this.skill != null)
        {
            // The fill follows the skill's cooldown fraction from CDPctg.
            this.btnImage.fillAmount = this.skill.CDPctg();

            if (this.skill is IStackableSkill)
            {
                IStackableSkill stackableSkill = (IStackableSkill)this.skill;
                int readyNum = stackableSkill.GetReadyNum();
                this.num.text = readyNum.ToString();
                // The charge count is only shown for skills that can hold more than one charge,
                // and only while at least one is ready.
                this.num.gameObject.SetActive(stackableSkill.GetMaxReadyNum() > 1 && readyNum > 0);
                // 当readyNum为0时，Image颜色变灰
                this.image.color = readyNum > 0 ? Color.white : Color.grey;
            }

            else if (this.cost > 0 && !this.costTxt.transform.parent.gameObject.activeSelf)
            {
                this.costTxt.text = cost.ToString();
                this.costTxt.transform.parent.gameObject.SetActive(true);
            }
            else if (this.cost <= 0 && this.costTxt.transform.parent.gameObject.activeSelf)
            {
                this.costTxt.transform.parent.gameObject.SetActive(false);
            }

            // The skill must be castable. Where the cost label is shown, the player's coins must
            // also cover the cost.
            this.interactable = this.skill.AbleToCast()
                && (!this.costTxt.gameObject.activeSelf || PlayerController.Instance.Coin.Value >= cost);
        }
    }

    public override bool IsInteractable()
    {
        return base.interactable;
    }

    public override void SetupBtn(object obj)
    {
        // Only coin-mine and air-strike skills set a cost. Any other skill leaves cost at its
        // current value, which starts at 0.
        this.skill = obj as PlayerSkill;
        if (this.skill is PlayerSkillPlaceCoinMine skillPlaceCoinMine)
        {
            this.cost = skillPlaceCoinMine.cost;
        }
        if(this.skill is PlayerSkillAirStrike skillAirStrike)
        {
            this.cost = skillAirStrike.cost;
        }
        var skillPlaceItem = this.skill as PlayerSkillPlaceItem;
        if (skillPlaceItem != null)
        {
            // These subscriptions are undone in OnDestroy so the skill does not keep calling a
            // destroyed button.
            skillPlaceItem.OnPlaceNumChange += ShowPlaceNum;
        }
        this.skill.OnSkillCdEnd += SweepLight;
        this.sweepInterval = 10f;
         
        base.SetupBtn(obj);
    }
}
