/*
 * Drives a research screen with two tabs: player upgrades and installation upgrades. On activation
 * it copies each player upgrade's unlock flag from SdkManager.Player, wires the tab buttons and
 * builds the player tab. The installation tab is filtered by a stage dropdown. Both tabs reuse and
 * spawn child rows under fixed parents and share the origin rect fields that position each row's
 * level pips. Upgrade clicks send SdkManager.ResearchUpgrade; on success the level is read back
 * from the player data, rewards are granted, data is saved and the tab is rebuilt.
 */
using Framework.CoreKit.Runtime.Common;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;
using I2.Loc;
using BraroNia.Services.Core;
using Extensions;
using System.Linq;
using UniRx;

public class UIResearchPanel : UIInteractivePanel
{
    /// <summary>
    /// Set in Awake only while empty, so the first panel to wake keeps the slot; nothing here
    /// clears it.
    /// </summary>
    public static UIResearchPanel instance;

    public Transform pageSelectTf;

    public Sprite showSprite;
    public Sprite hideSprite;

    public Transform playerUpgradePage;
    public Transform installationUpgradePage;

    public Dropdown stageDropDown;
    public Transform list;

    public Transform resourcePage;

    /// <summary>
    /// True when width/height is at most 1.6. For example 1920x1200 gives 1.6 (true) and 1920x1080
    /// gives about 1.78 (false). It picks where the level pips are parented.
    /// </summary>
    protected bool bRatioCloseToSquare;

    /// <summary>
    /// This and the next three fields are copied once from the first player row's level rect, then
    /// reused by installation rows. The check is against default (0,0), so a value that really is
    /// zero is read again on each row.
    /// </summary>
    protected Vector2 originAnchorMin;

    protected Vector2 originAnchorMax;

    protected Vector2 originAnchorPos;

    protected Vector2 originSize;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    /// <summary>
    /// Sets every player upgrade's bUnlock to whether SdkManager.Player holds that id. It saves
    /// only when at least one flag flipped, so an unchanged set causes no write.
    /// </summary>
    public static void SyncPlayerUpgradeDataDict()
    {
        if (!CraftManager.Instance) return;

        bool changed = false;
        foreach (var (id, data) in CraftManager.Instance.PlayerUpgradeDataDict)
        {
            var oldBUnlock = data.bUnlock;
            data.bUnlock = SdkManager.Player.Exist(id);
            if (oldBUnlock != data.bUnlock) changed = true;
        }
        if (changed)
            GameManager.Instance?.SavePlayerUpgrade();
    }

    /// <summary>
    /// Syncs unlock flags before any row is built, because the rows read bUnlock for colour, pips
    /// and buttons.
    /// </summary>
    public override void OnActivate(params object[] objs)
    {
        base.OnActivate(objs);

        SyncPlayerUpgradeDataDict();

        bRatioCloseToSquare = (float)Screen.width / (float)Screen.height <= 16f / 10f;

        // Listeners are cleared before adding, so reactivating the panel does not stack duplicate
        // handlers on the tab buttons.
        pageSelectTf.GetChild(0).GetComponent<Button>().onClick.RemoveAllListeners();
        pageSelectTf.GetChild(0).GetComponent<Button>().onClick.AddListener(() =>
        {
            OpenPlayerUpgradePage();
        });

        pageSelectTf.GetChild(1).GetComponent<Button>().onClick.RemoveAllListeners();
        pageSelectTf.GetChild(1).GetComponent<Button>().onClick.AddListener(() =>
        {
            OpenInstallationUpgradePage();
        });

        // A null parent skips the toggle step, so this only closes every open info section on
        // whichever page is active.
        ShowInfo(null);

        // The player tab is opened first, which is what captures the origin rect fields before any
        // installation row uses them.
        OpenPlayerUpgradePage();

        //修复用滑动列表导致挡着不能按的问题
        playerUpgradePage.GetChild(0).GetChild(0).GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        // The scroll rect is enabled only after the panel's ActiveTime delay. OnDeactivate
        // disables it again, and the true flag there also reaches an inactive scroll rect.
        UpdateEx.DelayRun(ActiveTime, () =>
        {
            playerUpgradePage.GetComponentInChildren<ScrollRect>().enabled = true;
        },UpdateEx.UpdateType.Default,UpdateEx.TimeType.Default,UpdateEx.InstanceType.Default);
    }

    public override void OnDeactivate(params object[] objs)
    {
        playerUpgradePage.GetComponentInChildren<ScrollRect>(true).enabled = false;

        base.OnDeactivate(objs);
    }

    /// <summary>
    /// Intentionally empty: content is rebuilt on activation and after each upgrade instead.
    /// </summary>
    public override void RefreshPanel(params object[] objs)
    {
    }

    /// <summary>
    /// Builds the player list inside content. Child 0 is the template for advance hint rows, so
    /// rows start at index 1. Locked upgrades get a hint row before the first one of each unlock
    /// advance. Existing children are reused by index, missing ones are spawned, and leftovers are
    /// hidden.
    /// </summary>
    private void OpenPlayerUpgradePage()
    {
        var cfm = CraftManager.Instance;

        //修改页面选择按钮的交互性
        var playerUgBtn = pageSelectTf.GetChild(0).GetComponent<Button>();
        var IstallationUgBtn = pageSelectTf.GetChild(1).GetComponent<Button>();

        playerUgBtn.interactable = false;
        IstallationUgBtn.interactable = true;
        IstallationUgBtn.gameObject.SetActive(true);

        playerUpgradePage.gameObject.SetActive(true);

        installationUpgradePage.gameObject.SetActive(false);

        // SetUpdate(true) lets the punch run regardless of time scale. OnComplete restores the
        // scale to one in case the punch ended off size.
        playerUgBtn.transform.DOPunchScale(Vector3.one * 0.1f,0.1f).SetUpdate(true).OnComplete(()=>
        {
            playerUgBtn.transform.localScale = Vector3.one;
        });

        var content = playerUpgradePage.GetChild(0).GetChild(0);

        // Ids are sorted by unlockAdvance ascending, so each advance's hint row comes before its
        // upgrades.
        var upgrades = cfm.PlayerUpgradeDataDict.Values.ToList().OrderBy(pu => pu.unlockAdvance).Select(pu => pu.id).ToList();

        //简化数据时可能会隐藏中间阶，要主动添加一行
        List<int> addedAdvanceRow = new();
        // trueContentIdx is the child slot for the current upgrade. insertOffset starts at 1 to
        // skip the template and grows by one per inserted hint row.
        int trueContentIdx = 0;
        int insertOffset = 1;
        for (int contentIdx = 0; contentIdx < upgrades.Count; contentIdx++)
        {
            trueContentIdx = contentIdx + insertOffset;
            var ugIndex = upgrades[contentIdx];
            var ug = cfm.PlayerUpgradeDataDict[ugIndex];
            // Example: A (advance 0, unlocked), B and C (advance 2, locked), D (advance 3,
            // locked). A lands at slot 1. Then a hint goes at 2 and B at 3, C at 4, another hint
            // at 5 and D at 6.
            if (!ug.bUnlock && !addedAdvanceRow.Contains(ug.unlockAdvance))
            {
                addedAdvanceRow.Add(ug.unlockAdvance);

                // A hint is spawned from template child 0 when the slot is past the end or holds
                // an upgrade row (one with a "name" child). Otherwise the slot already holds a
                // hint row and it is reused.
                if (content.childCount <= trueContentIdx || content.GetChild(trueContentIdx).FindDeepChild("name"))
                {
                    var span = GameManager.Instance.Spawn(content.GetChild(0).gameObject, content);
                    span.SetSiblingIndex(trueContentIdx);

                    string hintStr = LocalizationManager.GetTranslation("UI/ResearchHouse/PlayerUgHint");
                    // The localized hint is formatted with the unlock advance number as its first
                    // argument.
                    span.GetComponentInChildren<Text>(true).text = string.Format(hintStr, ug.unlockAdvance);
                    span.gameObject.SetActive(true);
                }
                else
                {
                    var span = content.GetChild(contentIdx + insertOffset);
                    span.SetSiblingIndex(trueContentIdx);

                    string hintStr = LocalizationManager.GetTranslation("UI/ResearchHouse/PlayerUgHint");
                    span.GetComponentInChildren<Text>(true).text = string.Format(hintStr, ug.unlockAdvance);
                    span.gameObject.SetActive(true);
                }

                insertOffset++;
            }

            // Recomputed because a hint row may just have taken the old slot.
            trueContentIdx = contentIdx + insertOffset;

            // lv counts reached levels, so a next level exists only while lv is below the entry
            // count. For example lv 2 of 3 is true and 3 of 3 is false.
            var bAnyNextLv = ug.lv < ug.upgradeInfoEachLv.Count;

            // Any slot that is missing or holds a hint row gets a new upgrade row inserted there,
            // pushing later children down.
            if (content.childCount <= trueContentIdx || !content.GetChild(trueContentIdx).FindDeepChild("name"))
            {
                var upgradeRow = GameManager.Instance.Spawn(FindUpgradeRowTemplate(content).gameObject, content);
                upgradeRow.SetSiblingIndex(trueContentIdx);
            }

            // Background is grey when locked. Otherwise it alternates by slot parity, which shifts
            // as hint rows come and go, so it is recomputed on every build.
            var child = content.GetChild(trueContentIdx);
            child.gameObject.SetActive(true);

            child.FindDeepChild("name").GetComponent<Text>().text = ug.name;
            // The localized "next level" label is prefixed only when another level exists.
            child.FindDeepChild("info").GetComponent<Text>().text = $"{(bAnyNextLv ? Framework.Language.Lang.T("UI/Research/NextLevelDesc", "下一级：") : "")}{ug.info}";

            //每当解锁列，都会改变之前的行数，所以要onactivate中动态设置
            child.GetComponent<Image>().color = !ug.bUnlock ? Color.grey : trueContentIdx % 2 == 0 ? new Color(0.65f, 0.596f, 0.568f) : new Color(0.886f, 0.805f, 0.765f);

            var indiBtn = child.FindDeepChild("indicator").GetComponent<Button>();

            indiBtn.onClick.RemoveAllListeners();

            // Copied per iteration because trueContentIdx is declared outside the loop. A closure
            // over it would see only its final value.
            var sncIdx = trueContentIdx;
            indiBtn.onClick.AddListener(() =>
            {
                ShowInfo(content.GetChild(sncIdx));
            });

            // Only unlocked rows can expand their info.
            indiBtn.gameObject.SetActive(ug.bUnlock);

            var level = child.FindDeepChild("level");

            // All pips are hidden first, and the loop below reactivates only as many as this
            // upgrade has levels.
            level.DeactivateAllChild();

            if (originAnchorMin == default(Vector2))
            {
                originAnchorMin = level.GetComponent<RectTransform>().anchorMin;
            }
            if (originAnchorMax == default(Vector2))
            {
                originAnchorMax = level.GetComponent<RectTransform>().anchorMax;
            }
            if (originAnchorPos == default(Vector2))
            {
                originAnchorPos = level.GetComponent<RectTransform>().anchoredPosition;
            }
            if (originSize == default(Vector2))
            {
                originSize = level.GetComponent<RectTransform>().sizeDelta;
            }

            if (bRatioCloseToSquare)
            {
                //level一直作为indiBtn的子节点，会受progressbar的位置影响
                level.SetParent(child);
                // Near-square screens place the level strip directly under the row; wider screens
                // place it under child 0 with the captured rect restored.
                level.SetSiblingIndex(1);
            }
            else
            {
                level.SetParent(child.GetChild(0));
                level.SetSiblingIndex(2);

                level.GetComponent<RectTransform>().anchorMin = originAnchorMin;
                level.GetComponent<RectTransform>().anchorMax = originAnchorMax;
                level.GetComponent<RectTransform>().anchoredPosition = originAnchorPos;
                level.GetComponent<RectTransform>().sizeDelta = originSize;
            }

            // SetParent keeps the world transform by default, which can change localScale, so the
            // scale is reset afterwards.
            level.localScale = Vector3.one;

            Image imageCouldMove = null;//第一个没有达到的image

            // Locked upgrades show no pips. Example: lv 2 of 4 colours pips 0 and 1 with
            // finishColor and pips 2 and 3 black, and pip 2 becomes the one that may pulse.
            for (int lvIndex = 0; lvIndex < ug.upgradeInfoEachLv.Count; lvIndex++)
            {
                if (!ug.bUnlock)
                {
                    break;
                }

                // Missing pips are cloned from pip 0, so the strip needs at least one pip child.
                if (level.childCount <= lvIndex)
                {
                    var span = level.GetChild(0).gameObject;
                    GameManager.Instance.Spawn(span, level);
                }

                var span2 = level.GetChild(lvIndex);
                var image = span2.GetComponent<Image>();

                image.color = lvIndex < ug.lv ? finishColor : Color.black;

                if (lvIndex >= ug.lv && !imageCouldMove)
                {
                    imageCouldMove = image;
                }

                // Stops the looping colour tween from an earlier build before the pip is
                // recoloured.
                image.DOKill();

                span2.gameObject.SetActive(true);
            }

            // Stays true only if every cost entry is affordable; one short entry makes it false
            // for the rest.
            bool bAllMaterialSatisfied = true;
            //material
            if (bAnyNextLv && ug.bUnlock)
            {
                child.FindDeepChild("materials").gameObject.SetActive(true);

                // Costs are the next level's material list, copied with ToList so the appended
                // bird food price does not alter the config list. The price is truncated to int.
                List<FPropNum> materialsAndPrice = ug.upgradeInfoEachLv[ug.lv].matList.ToList();
                materialsAndPrice.Add(new FPropNum()
                {
                    id = EPropId.misc_birdfood,
                    num = (int)ug.upgradeInfoEachLv[ug.lv].price
                });

                for (int matIndex = 0; matIndex < materialsAndPrice.Count; matIndex++)
                {
                    var fPropNum = materialsAndPrice[matIndex];
                    var sta = new FItemStatus();
                    sta.bShowRequirement = FItemStatus.EShowRequirementMethod.Current;
                    sta.id = fPropNum.id;
                    sta.num = fPropNum.num;

                    // Bird food is checked against ItemManager.birdFood and every other id against
                    // SdkManager.Player. Owning exactly the required amount counts as enough.
                    bAllMaterialSatisfied = bAllMaterialSatisfied && !(((fPropNum.id == EPropId.misc_birdfood ? ItemManager.birdFood.Value : SdkManager.Player.GetValue<EPropId>(fPropNum.id)) < fPropNum.num));

                    // Cost entry i is shown on materials child i, so the row needs at least as
                    // many ItemBtn slots as entries.
                    child.FindDeepChild("materials").GetChild(matIndex).GetComponent<ItemBtn>().SetupBtn(sta);
                }
            }
            else
            {
                child.FindDeepChild("materials").gameObject.SetActive(false);
            }

            var ugBtn = child.FindDeepChild("ugBtn").GetComponent<Button>();

            var hightLight = child.FindDeepChild("hightlight");

            ugBtn.onClick.RemoveAllListeners();

            // The click opens this row's info without toggling it closed, requests the upgrade for
            // the captured ugIndex, and plays the highlight at click time whatever the request
            // result. Killing by the ugBtn id stops the previous click's highlight tweens first.
            ugBtn.onClick.AddListener(() =>
            {
                OnlyShowInfo(content.GetChild(sncIdx));

                DOTween.Kill(ugBtn);

                ugBtn.transform.DOPunchScale(Vector3.one * 0.2f, 0.2f).SetUpdate(true).OnComplete(() =>
                {
                    ugBtn.transform.localScale = Vector3.one;
                });

                UpgradePlayer(ugIndex);

                hightLight.GetComponent<CanvasGroup>().alpha = 1;
                hightLight.GetComponent<CanvasGroup>().DOFade(0, 0.5f).SetId(ugBtn);

                // The highlight child slides from x=300 to x=-300 while the group fades from 1 to
                // 0, both over 0.5 seconds.
                hightLight.GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector2(300, 0);
                hightLight.GetChild(0).GetComponent<RectTransform>().DOAnchorPosX(-300, 0.5f).SetId(ugBtn);
            });

            // The button shows only for unlocked upgrades with a next level, and it is clickable
            // only when every cost is met.
            if (bAnyNextLv && ug.bUnlock)
            {
                ugBtn.interactable = bAllMaterialSatisfied;
                ugBtn.gameObject.SetActive(true);
            }
            else
            {
                ugBtn.gameObject.SetActive(false);
            }

            // The first unreached pip pulses between normalColor and nextColor forever, but only
            // when the upgrade is affordable. The DOKill above stops it on the next build.
            if (imageCouldMove && bAllMaterialSatisfied && ug.bUnlock)
            {
                imageCouldMove.color = normalColor;
                imageCouldMove.DOColor(nextColor, refreshInterval).SetLoops(-1, LoopType.Yoyo);
            }
        }

        // Hides every child after the last used slot. With no upgrades trueContentIdx stays 0, so
        // all rows from 1 on are hidden.
        for (int i = trueContentIdx + 1; i < content.childCount; i++)
        {
            content.GetChild(i).gameObject.SetActive(false);
        }

        RefreshResource();
    }

    /// <summary>
    /// Returns the first child after the hint template that has a "name" descendant, falling back
    /// to child 1. Content therefore needs at least two children.
    /// </summary>
    private Transform FindUpgradeRowTemplate(Transform content)
    {
        for (int i = 1; i < content.childCount; i++)
        {
            if (content.GetChild(i).FindDeepChild("name")) return content.GetChild(i);
        }
        return content.GetChild(1);
    }

    /// <summary>
    /// Switches tabs and refills the dropdown with "all" and then each unlocked stage. It then
    /// shows the "all" selection.
    /// </summary>
    private void OpenInstallationUpgradePage()
    {
        pageSelectTf.GetChild(0).GetComponent<Button>().interactable = true;
        pageSelectTf.GetChild(1).GetComponent<Button>().interactable = false;

        pageSelectTf.GetChild(1).DOPunchScale(Vector3.one * 0.1f,0.1f).SetUpdate(true).OnComplete(()=>
        {
            pageSelectTf.GetChild(1).localScale = Vector3.one;
        });

        installationUpgradePage.gameObject.SetActive(true);

        playerUpgradePage.gameObject.SetActive(false);

        #region 填充dropdown

        stageDropDown.ClearOptions();

        // Option 0 is always "all", so option index i maps to dataList[i]. The listener passes the
        // option text, which the string overload maps back to a stage.
        List<Dropdown.OptionData> dataList = new();

        //第一个，all
        dataList.AddNew(new Dropdown.OptionData()
        {
            text = LocalizationManager.GetTranslation(ETranslateType.EStage + "/" + EStage.all),
        });

        foreach (var stage in StageManager.Instance.UnlockedStage)
        {
            dataList.AddNew(new Dropdown.OptionData()
            {
                text = LocalizationManager.GetTranslation(ETranslateType.EStage + "/" + stage),
            });
        }

        stageDropDown.AddOptions(dataList);

        stageDropDown.onValueChanged.RemoveAllListeners();
        stageDropDown.onValueChanged.AddListener((int i) =>
        {
            SelectInstallationPage(dataList[i].text);
        });
        #endregion

        SelectInstallationPage(EStage.all);
    }

    /// <summary>
    /// Tries stage values -1 through 6 and picks the first whose translation equals the text. With
    /// no match it falls back to all, and if two stages share a translation the lower value wins.
    /// </summary>
    public void SelectInstallationPage(string stageString)
    {
        EStage stage = EStage.all;
        for (int i = -1; i < 7; i++)
        {
            if (LocalizationManager.GetTranslation(ETranslateType.EStage + "/" + (EStage)i) == stageString)
            {
                stage = (EStage)i;
                break;
            }
        }
        SelectInstallationPage(stage);
    }

    /// <summary>
    /// Starts as none, so the first selection always resets the scroll position.
    /// </summary>
    protected EStage selectingStage = EStage.none;
    /// <summary>
    /// nextColor is the pulse target, and normalColor its start. finishColor marks reached player
    /// pips; installation pips use a literal of the same value. refreshInterval is the seconds for
    /// each yoyo half-cycle.
    /// </summary>
    public Color nextColor = new(1f, 0.45f, 0f);
    public Color normalColor = Color.black;
    public Color finishColor = new(1f, 0.45f, 0f);
    public float refreshInterval = 1f;

    public void SelectInstallationPage(EStage stage)
    {
        // The list scrolls back to the top only when the stage changes, so a rebuild after an
        // upgrade keeps the position.
        if (selectingStage != stage)
        {
            list.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        }
        selectingStage = stage;

        // count is the next free row slot. SetupInstallationBtn advances it only for rows it
        // fills.
        int count = 0;

        list.DeactivateAllChild();
        //遍历设施
        foreach (var (key, value) in CraftManager.Instance.InstallationDatasDict)
        {
            // Stages are matched by equality, so the "all" option lists installations whose stage
            // value is all.
            if (value.stage == stage)
            {
                SetupInstallationBtn(key, list, value, ref count);
            }
        }

        RefreshResource();

        //防止最下面遗漏，确保滚动条的大小和子物体数量相符
        LayoutRebuilder.ForceRebuildLayoutImmediate(list.GetComponent<RectTransform>());
    }

    /// <summary>
    /// Fills row count under page for one installation and advances count. Locked installations
    /// return early without advancing, so they leave no gap.
    /// </summary>
    public void SetupInstallationBtn(EPropId propId, Transform page,InstallationData installation, ref int count)
    {
        var bUnlock = installation.bUnlock;

        if (!installation.bUnlock)
        {
            return;
        }

        // Missing rows are cloned from row 0.
        if (page.childCount <= count)
        {
            var span = GameManager.Instance.Spawn(page.GetChild(0).gameObject, page);
        }

        var child = page.GetChild(count);

        var nameTxt = child.FindDeepChild("name").GetComponent<Text>();
        var info = child.FindDeepChild("infoParent").GetComponentInChildren<Text>(true);
        var materials = child.FindDeepChild("materials");
        var ugBtn = child.FindDeepChild("ugBtn").GetComponent<Button>();
        var newIndi = child.FindDeepChild("newIndicator");

        // A ref parameter cannot be captured by a lambda, so the current slot is copied into a
        // local for the click handlers.
        var count2 = count;//必须掌握这样的用法

        page.GetChild(count).FindDeepChild("indicator").GetComponent<Button>().onClick.RemoveAllListeners();
        page.GetChild(count).FindDeepChild("indicator").GetComponent<Button>().onClick.AddListener(() =>
        {
            ShowInfo(page.GetChild(count2));
        });

        ugBtn.onClick.RemoveAllListeners();
        ugBtn.onClick.AddListener(() =>
        {
            // On this tab the upgrade button only opens the row's info. UpgradeInstallation later
            // reads the id back from this row's BuildPrepBtn.
            OnlyShowInfo(page.GetChild(count2));
        });

        child.GetComponentInChildren<BuildPrepBtn>(true).SetupBtn(propId);

        child.GetComponentInChildren<BuildPrepBtn>(true).gameObject.SetActive(true);

        var level = installation.lv;

        var bAnyNextLv = level < installation.upgradeInfoEachLv.Count;

        nameTxt.text = bUnlock ? PropManager.GetProp(propId).GetTranslatedName() : "?";
        info.text = bUnlock ? $"{(bAnyNextLv ? Framework.Language.Lang.T("UI/Research/NextLevelDesc", "下一级：") : "")}{installation.info}" : "?";

        var levelParent = child.FindDeepChild("level");

        levelParent.DeactivateAllChild();

        // Uses the same parenting rules as player rows and the origin rect captured there.
        if (bRatioCloseToSquare)
        {
            levelParent.SetParent(child);
            levelParent.SetSiblingIndex(1);
        }
        else
        {
            levelParent.SetParent(child.GetChild(0));
            levelParent.SetSiblingIndex(2);

            levelParent.GetComponent<RectTransform>().anchorMin = originAnchorMin;
            levelParent.GetComponent<RectTransform>().anchorMax = originAnchorMax;
            levelParent.GetComponent<RectTransform>().anchoredPosition = originAnchorPos;
            levelParent.GetComponent<RectTransform>().sizeDelta = originSize;
        }

        levelParent.localScale = Vector3.one;

        Image imageCouldMove = null;//第一个没有达到的image

        // Unlike player rows, pips are drawn without an unlock check, and the next pip pulses
        // whether or not costs are met.
        for (int index = 0; index < installation.upgradeInfoEachLv.Count; index++)
        {
            if (levelParent.childCount <= index)
            {
                var span = levelParent.GetChild(0).gameObject;
                GameManager.Instance.Spawn(span, levelParent);
            }

            var span2 = levelParent.GetChild(index);
            var image = span2.GetComponent<Image>();

            image.color = index < level ? new Color(1f,0.45f,0f) : Color.black;

            image.DOKill();

            span2.gameObject.SetActive(true);

            if (!imageCouldMove && index >= level)
            {
                imageCouldMove = image;
            }
        }

        if (imageCouldMove)
        {
            imageCouldMove.color = normalColor;
            imageCouldMove.DOColor(nextColor, refreshInterval).SetLoops(-1, LoopType.Yoyo);
        }

        materials.DeactivateAllChild();
        bool bAllMaterialSatisfied = true;

        if (bUnlock && installation.upgradeInfoEachLv.Count > level)
        {
            // Costs are the next level's materials plus bird food, checked the same way as on
            // player rows.
            List<FPropNum> materialsAndPrice = installation.upgradeInfoEachLv[level].matList.ToList();
            materialsAndPrice.Add(new FPropNum()
            {
                id = EPropId.misc_birdfood,
                num = (int)installation.upgradeInfoEachLv[level].price
            });

            for (int i = 0; i < materialsAndPrice.Count; i++)
            {
                var fPropNum = materialsAndPrice[i];
                var sta = new FItemStatus();
                sta.bShowRequirement = FItemStatus.EShowRequirementMethod.Current;
                sta.id = fPropNum.id;
                sta.num = fPropNum.num;

                if (((fPropNum.id == EPropId.misc_birdfood ? ItemManager.birdFood.Value : SdkManager.Player.GetValue<EPropId>(fPropNum.id)) < fPropNum.num))
                {
                    bAllMaterialSatisfied = false;
                }
                materials.GetChild(i).GetComponent<ItemBtn>().SetupBtn(sta);
            }
        }

        if (bUnlock && level < installation.upgradeInfoEachLv.Count)
        {
            ugBtn.interactable = bAllMaterialSatisfied;
            ugBtn.gameObject.SetActive(true);
        }
        else
        {
            ugBtn.gameObject.SetActive(false);
        }

        // The new marker shows once: the flag is cleared and saved on its first display.
        if (installation.bNewInstallation)
        {
            newIndi.gameObject.SetActive(true);
            installation.bNewInstallation = false;
            GameManager.Instance.SaveInstallationDict();
        }
        else
        {
            newIndi.gameObject.SetActive(false);
        }

        child.gameObject.SetActive(true);

        ++count;
    }

    /// <summary>
    /// Upgrades the installation whose id sits on btn's BuildPrepBtn. The level is captured before
    /// the request, so rewards come from that level's entry, the same entry whose costs were shown.
    /// </summary>
    public void UpgradeInstallation(Transform btn)
    {
        var installationId = btn.GetComponentInChildren<BuildPrepBtn>(true).id;
        var dic = CraftManager.Instance.InstallationDatasDict;
        InstallationData installation = dic[installationId];
        if (installation == null) return;
        int level = installation.lv;

        // On failure a retry dialog opens and no local data changes.
        SdkManager.ResearchUpgrade(new ItemOperateRequest("upgradeInstallation"),
            installation.id).Subscribe(result =>
        {
            if (!result.IsOk())
            {
                DialogController.ShowLostConnectRetryDialog();
                return;
            }

            // The level is read back from SdkManager.Player rather than incremented. For example,
            // captured lv 1 grants the rewards in entry 1, even if the new level differs.
            UIManager.Instance.UIBirdfoodPanel.RefreshPanel();

            //升级
            installation.lv = SdkManager.Player.GetItem<EPropId>(installation.id).Level;

            var curLevelIfo = installation.upgradeInfoEachLv[level];

            foreach (var upgradeReward in curLevelIfo.upgradeRewards)
            {
                upgradeReward.GetReward();
            }

            GameManager.Instance.SaveInstallationDict();

            // Rebuilds the same stage, keeping the scroll position.
            SelectInstallationPage(selectingStage);

            //按钮动画
            DOTween.Kill(btn);

            var hightLight = btn.FindDeepChild("hightlight");

            hightLight.GetComponent<CanvasGroup>().alpha = 1;
            // Highlight tweens are tagged with btn so the DOTween.Kill(btn) above can stop an
            // earlier run.
            hightLight.GetComponent<CanvasGroup>().DOFade(0, 0.5f).SetId(btn);

            hightLight.GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector2(300, 0);
            hightLight.GetChild(0).GetComponent<RectTransform>().DOAnchorPosX(-300, 0.5f).SetId(btn);

            ResearchHouse.OnInstallationUpgrade?.Invoke(installation);

            AudioManager.Instance.PlaySFX(AudioManager.AudioType.sfx_research_upgrade);
        });

    }

    /// <summary>
    /// Mirrors UpgradeInstallation for player upgrades. Here OnUpgradePlayer fires before saving,
    /// and OnPlayerUpgrade fires after the page is rebuilt.
    /// </summary>
    public void UpgradePlayer(EPlayerUpgrade id)
    {
        var dic = CraftManager.Instance.PlayerUpgradeDataDict;
        PlayerUpgradeData playerUgInfo = dic[id];
        if (playerUgInfo == null) return;
        int level = playerUgInfo.lv;

        SdkManager.ResearchUpgrade(new ItemOperateRequest("upgradePlayer"),
            playerUgInfo.id).Subscribe(result =>
        {
            if (!result.IsOk())
            {
                DialogController.ShowLostConnectRetryDialog();
                return;
            }

            // The new level comes from SdkManager.Player, and rewards come from the entry at the
            // level captured before the request.
            UIManager.Instance.UIBirdfoodPanel.RefreshPanel();

            //升级
            playerUgInfo.lv = SdkManager.Player.GetItem<EPlayerUpgrade>(playerUgInfo.id).Level;

            var curLevelIfo = playerUgInfo.upgradeInfoEachLv[level];

            foreach (var upgradeReward in curLevelIfo.upgradeRewards)
            {
                upgradeReward.GetReward();
            }

            // The full player page rebuild that follows also recomputes unlock hint rows and pip
            // colours.
            CraftManager.Instance.OnUpgradePlayer?.Invoke(id);

            //存储
            GameManager.Instance.SavePlayerUpgrade();

            //更新页面
            OpenPlayerUpgradePage();

            ResearchHouse.OnPlayerUpgrade?.Invoke(playerUgInfo);

            AudioManager.Instance.PlaySFX(AudioManager.AudioType.sfx_research_upgrade);
        });
    }

    /// <summary>
    /// Opens the parent's info only if it is closed and never closes it. A null or already open
    /// parent does nothing, so the other rows are not collapsed either.
    /// </summary>
    public void OnlyShowInfo(Transform parent)
    {
        //仅仅显示，不会隐藏
        if (parent && !parent.FindDeepChild("infoParent").gameObject.activeSelf)
        {
            ShowInfo(parent);
        }
    }

    /// <summary>
    /// Toggles the parent's info section and swaps its indicator sprite. It then closes every other
    /// row's info on the active page and rebuilds that layout because row heights change.
    /// </summary>
    public void ShowInfo(Transform parent)
    {
        //点击自身
        if (parent && !parent.FindDeepChild("infoParent").gameObject.activeSelf)//自身隐藏时点击
        {
            parent.FindDeepChild("infoParent").gameObject.SetActive(true);
            parent.FindDeepChild("indicator").GetComponent<Image>().sprite = showSprite;//更新自身显示状态
        }
        else if (parent)
        {
            parent.FindDeepChild("infoParent").gameObject.SetActive(false);
            parent.FindDeepChild("indicator").GetComponent<Image>().sprite = hideSprite;//更新自身显示状态
        }

        //关闭其他所有显示的信息
        if (playerUpgradePage.gameObject.activeSelf)
        {
            // Hint rows have no "infoParent" and are skipped.
            var content = playerUpgradePage.GetChild(0).GetChild(0);//用于造rect的物体
            for (int i = 0; i < content.childCount; i++)
            {
                var child = content.GetChild(i);
                if (child != parent && child.FindDeepChild("infoParent"))
                {
                    child.FindDeepChild("infoParent").gameObject.SetActive(false);
                    child.FindDeepChild("indicator").GetComponent<Image>().sprite = hideSprite;
                }
            }

            LayoutRebuilder.ForceRebuildLayoutImmediate(playerUpgradePage.GetChild(0).GetChild(0).GetComponent<RectTransform>());
        }
        else if (installationUpgradePage.gameObject.activeSelf)
        {
            for (int i = 0; i < list.childCount; i++)
            {
                var child = list.GetChild(i);
                if (child != parent)
                {
                    child.FindDeepChild("infoParent")?.gameObject.SetActive(false);
                    child.FindDeepChild("indicator").GetComponent<Image>().sprite = hideSprite;
                }
            }

            LayoutRebuilder.ForceRebuildLayoutImmediate(list.GetComponent<RectTransform>());

        }

    }
    //刷新顶部显示的资源栏

    public void RefreshResource()
    {
        // Slots 0 and 1 show medals on the player tab or gear wheels on the installation tab. Slot
        // 2 always shows bird food.
        if (playerUpgradePage.gameObject.activeSelf)
        {
            var item = new FItemStatus { id = EPropId.misc_medal_s, num = SdkManager.Player.GetValue<EPropId>(EPropId.misc_medal_s) };
            var item2 = new FItemStatus { id = EPropId.misc_medal_m, num = SdkManager.Player.GetValue<EPropId>(EPropId.misc_medal_m) }; ;

            resourcePage.GetChild(0).GetComponent<ItemBtn>().SetupBtn(item);
            resourcePage.GetChild(1).GetComponent<ItemBtn>().SetupBtn(item2);
        }
        else if (installationUpgradePage.gameObject.activeSelf)
        {
            var item = new FItemStatus { id = EPropId.misc_gearWheel_s, num = SdkManager.Player.GetValue<EPropId>(EPropId.misc_gearWheel_s) };
            var item2 = new FItemStatus { id = EPropId.misc_gearWheel_m, num = SdkManager.Player.GetValue<EPropId>(EPropId.misc_gearWheel_m) }; ;

            resourcePage.GetChild(0).GetComponent<ItemBtn>().SetupBtn(item);
            resourcePage.GetChild(1).GetComponent<ItemBtn>().SetupBtn(item2);
        }

        var item3 = new FItemStatus { id = EPropId.misc_birdfood, num = ItemManager.birdFood.Value };

        resourcePage.GetChild(2).GetComponent<ItemBtn>().SetupBtn(item3);
    }

    /// <summary>
    /// Closing is delegated to PlayerController.Instance.Interact.
    /// </summary>
    public void CloseResearchPanel()
    {
        PlayerController.Instance.Interact();
    }
}
