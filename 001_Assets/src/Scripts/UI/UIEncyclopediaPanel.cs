/*
 * Drives an in-game encyclopedia with four sections reached from a pick panel: team cards, enemies
 * grouped by unlocked stage, installations grouped by stage, and NPCs. Each section's Open method
 * caches child references, hides every other view through CloseAll, builds or refreshes a category
 * list and then fills a nine-slot item grid through ChangePage. ChangePage in turn calls
 * SelectItem to fill the name, picture, level badge and detail or unlock text. A switch button
 * swaps the item grid for the category list with short DOTween scale and fade sequences, and
 * picking a category swaps back. The bSwitchPage flag, the selecting fields and the lazily built
 * enemy and installation dictionaries are shared by these calls, so a section must be opened
 * before its select and switch methods run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Framework.Language;
using I2.Loc;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class UIEncyclopediaPanel : UIInteractivePanel
{
    /// <summary>
    /// Menu of section buttons. OnActivate wires its children at indexes 1 to 4 to the cards,
    /// enemies, installations and NPC sections, so those children must carry a Button.
    /// </summary>
    public Transform pickPanel;
    public override void OnActivate(params object[] objs)
    {
        // Returns early when already active, so a repeated activation neither re-wires buttons nor
        // resets the open section.
        if (bActive) return;
        base.OnActivate(objs);
        
        // Each handler is removed before it is added, so reactivating the panel after a
        // deactivation leaves one listener per button instead of stacking duplicates.
        pickPanel.GetChild(1).GetComponent<Button>().onClick.RemoveListener(OpenCards);
        pickPanel.GetChild(2).GetComponent<Button>().onClick.RemoveListener(OpenEnemies);
        pickPanel.GetChild(3).GetComponent<Button>().onClick.RemoveListener(OpenInstallations);
        pickPanel.GetChild(4).GetComponent<Button>().onClick.RemoveListener(OpenNpcs);
        
        pickPanel.GetChild(1).GetComponent<Button>().onClick.AddListener(OpenCards);
        pickPanel.GetChild(2).GetComponent<Button>().onClick.AddListener(OpenEnemies);
        pickPanel.GetChild(3).GetComponent<Button>().onClick.AddListener(OpenInstallations);
        pickPanel.GetChild(4).GetComponent<Button>().onClick.AddListener(OpenNpcs);
        
        // Back buttons are cleared entirely, which drops any listener set elsewhere. All four then
        // point at OpenPickPanel, so backing out of a section returns to the menu rather than
        // closing the panel.
        cardUIPanelTop.backBtn.onClick.RemoveAllListeners();
        enemyUIPanelTop.backBtn.onClick.RemoveAllListeners();
        installationUIPanelTop.backBtn.onClick.RemoveAllListeners();
        npcUIPanelTop.backBtn.onClick.RemoveAllListeners();
        
        cardUIPanelTop.backBtn.onClick.AddListener(OpenPickPanel);
        enemyUIPanelTop.backBtn.onClick.AddListener(OpenPickPanel);
        installationUIPanelTop.backBtn.onClick.AddListener(OpenPickPanel);
        npcUIPanelTop.backBtn.onClick.AddListener(OpenPickPanel);

        cardUIPanelTop.panelStatus = PanelStatus.SubPanel;
        enemyUIPanelTop.panelStatus = PanelStatus.SubPanel;
        installationUIPanelTop.panelStatus = PanelStatus.SubPanel;
        npcUIPanelTop.panelStatus = PanelStatus.SubPanel;
        
        // Activation always lands on the menu, and the CloseAll inside it also restores a section
        // left in its switched state.
        OpenPickPanel();
        
        // Headings are set on every activation, so they follow the language current at that time.
        RefreshLocalization();
    }

    private void RefreshLocalization()
    {
        cardUIPanelTop.SetSubName(Lang.T("UI/Encyclopedia/Cards", "卡牌"));
        enemyUIPanelTop.SetSubName(Lang.T("UI/Encyclopedia/Enemy", "敌人"));
        installationUIPanelTop.SetSubName(Lang.T("UI/Encyclopedia/Installation", "装置"));
        npcUIPanelTop.SetSubName(Lang.T("UI/Encyclopedia/Npc", "访客"));
    }
    protected override void OnDeactivateComplete()
    {
        base.OnDeactivateComplete();
    }
    
    /// <summary>
    /// Hides every section through CloseAll, which also clears selectingItem, then shows only the
    /// menu.
    /// </summary>
    public void OpenPickPanel()
    {
        CloseAll();
        pickPanel.gameObject.SetActive(true);
    }

    public void ClosePanel()
    {
        PlayerController.Instance.Interact(null);
    }
    
    public void OpenCards()
    {
        // References are looked up once by child name and kept in fields. The lookups expect
        // children named team, card and switch under cardPanel, with each list's RectTransform as
        // the first child of its container.
        if(!teamList) teamList = cardPanel.FindDeepChild("team").GetChild(0).GetComponent<RectTransform>();
        if(!cardList) cardList = cardPanel.FindDeepChild("card").GetChild(0).GetComponent<RectTransform>();
        var switchTf = cardPanel.FindDeepChild("switch");
        if(!switchQuestionImg) switchQuestionImg = switchTf.Find("question").GetComponent<Image>();
        if(!switchImage) switchImage = switchTf.Find("image").GetComponent<Image>();
        if(!switchIcon) switchIcon = switchTf.Find("icon").GetComponent<Image>();
        // The switch button is looked up on every call, including inactive children, because its
        // listener is replaced further down.
        var switchBtn = switchTf.GetComponentInChildren<UnityEngine.UI.Button>(true);
        if(!switchNameTxt) switchNameTxt = switchTf.Find("name").GetComponent<Text>();
        if(!switchInfoTxt) switchInfoTxt = switchTf.Find("info").GetComponent<Text>();
        
        CloseAll();
        cardPanel.gameObject.SetActive(true);
        
        // Builds the team buttons, then collapses the team list horizontally and shows the card
        // grid's container, so the section opens on the cards of selectingTeam.
        SetupTeamList();
        teamList.localScale = new Vector3(0, 1, 0);
        cardList.parent.gameObject.SetActive(true);
        
        // Selecting the remembered team fills the switch header and shows page 0 of that team's
        // cards.
        SelectTeam(selectingTeam);

        // Clears the switch lock. The header then fades from its question image to the selected
        // team's image while the icon fades in, each fade half lasting 0.1 s.
        bSwitchPage = false;
        FadeSwitchAnimation(switchQuestionImg, switchImage);
        FadeSwitchAnimation(null, switchIcon);
        // Replacing the listener keeps a single SwitchTeam handler however often the section is
        // opened.
        switchBtn.onClick.RemoveAllListeners();
        switchBtn.onClick.AddListener(SwitchTeam);
    }

    public void OpenEnemies()
    {
        // Same one-time lookup as in OpenCards, using children named stage, enemy and switch.
        if(!enemyStageList) enemyStageList = enemyPanel.FindDeepChild("stage").GetChild(0).GetComponent<RectTransform>();
        if(!enemyList) enemyList = enemyPanel.FindDeepChild("enemy").GetChild(0).GetComponent<RectTransform>();
        var switchTf = enemyPanel.FindDeepChild("switch");
        if(!enemySwitchQuestionImg) enemySwitchQuestionImg = switchTf.Find("question").GetComponent<Image>();
        if(!enemySwitchImg) enemySwitchImg = switchTf.Find("image").GetComponent<Image>();
        if(!enemySwitchIcon) enemySwitchIcon = switchTf.Find("icon").GetComponent<Image>();
        var switchBtn = switchTf.GetComponentInChildren<UnityEngine.UI.Button>(true);
        if(!enemySwitchNameTxt) enemySwitchNameTxt = switchTf.Find("name").GetComponent<Text>();
        if(!enemySwitchInfoTxt) enemySwitchInfoTxt = switchTf.Find("info").GetComponent<Text>();
        
        CloseAll();
        enemyPanel.gameObject.SetActive(true);
        
        // The stage-to-enemy map is built only on the first open and reused as is afterwards. The
        // loop walks every enum value from nenemy001 to nene184 inclusive. It keeps an id only
        // when its stage is unlocked and not none, a prop exists for it, and it is an ordinary
        // enemy or a boss.
        if(enemyDict is null)
        {
            enemyDict = new Dictionary<EStage, List<EPropId>>();
            
            for (var id = EPropId.nenemy001; id <= EPropId.nene184; id++)
            {
                EStage stage = PropManager.GetEnemyInStage(id);
                if(!StageManager.Instance.UnlockedStage.Contains(stage) || stage == EStage.none || !PropManager.GetProp(id)) continue;
                if(PropManager.IsOrdinaryEnemy(id) || PropManager.IsBoss(id))
                {
                    // AddOrDiscard is given a fresh list for the stage, and the indexer on the
                    // next line reads that stage's list, so ids of one stage gather in one list.
                    enemyDict.AddOrDiscard(stage, new List<EPropId>());
                    enemyDict[stage].AddNew(id);
                }
            }
        }
        
        // Stage buttons are built from enemyDict's keys, then the enemy grid is shown with the
        // stage list collapsed, mirroring OpenCards.
        SetupEnemyStageList();
        enemyList.parent.gameObject.SetActive(true);
        
        enemyStageList.localScale = new Vector3(0, 1, 0);
        
        // Reopens the last chosen stage, which is sea by default. SelectEnemyStage looks this
        // stage up in enemyDict.
        SelectEnemyStage(selectingEnemyStage);
        
        bSwitchPage = false;
        FadeSwitchAnimation(enemySwitchQuestionImg, enemySwitchImg);
        FadeSwitchAnimation(null, enemySwitchIcon);
        switchBtn.onClick.RemoveAllListeners();
        switchBtn.onClick.AddListener(SwitchEnemyStage);
    }

    public void OpenInstallations()
    {
        // Same lookup pattern as the other sections, with children named stage, installation and
        // switch.
        if(!installationStageList) installationStageList = installationPanel.FindDeepChild("stage").GetChild(0).GetComponent<RectTransform>();
        if(!installationList) installationList = installationPanel.FindDeepChild("installation").GetChild(0).GetComponent<RectTransform>();
        var switchTf = installationPanel.FindDeepChild("switch");
        if(!installationSwitchQuestionImg) installationSwitchQuestionImg = switchTf.Find("question").GetComponent<Image>();
        if(!installationSwitchImg) installationSwitchImg = switchTf.Find("image").GetComponent<Image>();
        if(!installationSwitchIcon) installationSwitchIcon = switchTf.Find("icon").GetComponent<Image>();
        var switchBtn = switchTf.GetComponentInChildren<UnityEngine.UI.Button>(true);
        if(!installationSwitchNameTxt) installationSwitchNameTxt = switchTf.Find("name").GetComponent<Text>();
        if(!installationSwitchInfoTxt) installationSwitchInfoTxt = switchTf.Find("info").GetComponent<Text>();
        
        CloseAll();
        installationPanel.gameObject.SetActive(true);
        
        // Built once from the craft data. An installation is kept when its stage is all or an
        // unlocked stage, so EStage.all becomes a category of its own.
        if(installationDict is null)
        {
            installationDict = new Dictionary<EStage, List<EPropId>>();
            foreach (var data in CraftManager.Instance.InstallationDatasDict)
            {
                if(data.Value.stage != EStage.all && !StageManager.Instance.UnlockedStage.Contains(data.Value.stage)) continue;
                installationDict.AddOrDiscard(data.Value.stage, new List<EPropId>());
                installationDict[data.Value.stage].AddNew(data.Key);
            }
        }
        
        // Mirrors OpenEnemies: it builds the stage buttons, shows the grid, collapses the stage
        // list, reselects the remembered stage (all by default) and rewires the switch button.
        SetupInstallationStageList();
        installationList.parent.gameObject.SetActive(true);
        
        installationStageList.localScale = new Vector3(0, 1, 0);
        
        SelectInstallationStage(selectingInstallationStage);
        
        bSwitchPage = false;
        FadeSwitchAnimation(installationSwitchQuestionImg, installationSwitchImg);
        FadeSwitchAnimation(null, installationSwitchIcon);
        switchBtn.onClick.RemoveAllListeners();
        switchBtn.onClick.AddListener(SwitchInstallationStage);
    }

    public void OpenNpcs()
    {
        //>Load the npc list.
        if (!npcList)
        {
            // The NPC section has no category list or switch button, only the item grid.
            npcList = npcPanel.FindDeepChild("npc").GetChild(0).GetComponent<RectTransform>();
        }
        
        
        CloseAll();
        npcPanel.gameObject.SetActive(true);
        
        // Built once from ids between nnpc1 and nnpc21, excluding nnpc21. An id is kept when it
        // has a prop and IsNpcSv is false for it.
        if(npcIdList is null)
        {
            npcIdList = new List<EPropId>();
            for (int i = (int)EPropId.nnpc1; i < (int)EPropId.nnpc21; ++i)
            {
                if(PropManager.GetProp((EPropId)i) && !PropManager.IsNpcSv((EPropId)i))
                {
                    npcIdList.AddNew((EPropId)i);
                }
            }
        }
        
        
        //>Initialize page.
        ChangePage(npcPanel, npcIdList, 0, false);
    }
        
    /// <summary>
    /// Last item shown by SelectItem. When the same id is selected again, the grid outlines and the
    /// punch animation are skipped. CloseAll resets it to none.
    /// </summary>
    private EPropId selectingItem = EPropId.none;
    /// <summary>
    /// Per-item position offsets that UpdateSkeletonGraphic adds to the skeleton's anchored
    /// position. Ids without an entry get a zero offset.
    /// </summary>
    public Dictionary<EPropId, Vector2> modelOffset = new ();

    public Transform cardPanel;
    private Dictionary<ETeamId, Transform> _teamTransforms;
    private ETeamId selectingTeam = ETeamId.none;
    /// <summary>
    /// True while a section's category list is showing in place of its item grid, and shared by all
    /// three switchable sections. It blocks repeated switch presses and tells CloseAll to restore
    /// the grid.
    /// </summary>
    private bool bSwitchPage = false;
    private RectTransform teamList;
    private RectTransform cardList;
    private Image switchQuestionImg;
    private Image switchImage;
    private Image switchIcon;
    private Text switchNameTxt;
    private Text switchInfoTxt;
    
    /// <summary>
    /// Swaps the card grid for the team list. It outlines the current team, shrinks the grid and
    /// grows the list over two 0.1 s steps, fades the header back to its question image and hides
    /// the icon. The page buttons are hidden because they belong to the grid.
    /// </summary>
    private void SwitchTeam()
    {
        if(bSwitchPage) return;
        bSwitchPage = true;
        
        ShowSelectedTeamOutline();
        ScaleSwitchAnimation(cardList, teamList);
        FadeSwitchAnimation(switchImage, switchQuestionImg);
        FadeSwitchAnimation(switchIcon, null);
        
        switchNameTxt.text = LocalizationManager.GetTranslation("UI/TrainCamp/TeamList");
        switchInfoTxt.text = LocalizationManager.GetTranslation("UI/TrainCamp/SelectTeam");
        
        cardPanel.FindDeepChild("pagination").DeactivateAllChild();
    }

    public UIPanelTop cardUIPanelTop;
    
    public UIPanelTop enemyUIPanelTop;
    
    public UIPanelTop installationUIPanelTop;
    
    public UIPanelTop npcUIPanelTop;
    
    /// <summary>
    /// Backgrounds chosen by GetSpriteByEStage. defaultEnvSprite covers every other stage and also
    /// the card and NPC sections.
    /// </summary>
    public Sprite seaEnvSprite;
    public Sprite desertEnvSprite;
    public Sprite iceEnvSprite;
    public Sprite swampEnvSprite;
    public Sprite defaultEnvSprite;
    public Transform enemyPanel;
    /// <summary>
    /// Stage to enemy ids, built lazily by OpenEnemies.
    /// </summary>
    private Dictionary<EStage, List<EPropId>> enemyDict;
    /// <summary>
    /// One stage button per stage, filled by SetupEnemyStageList and read by the outline and
    /// selection code.
    /// </summary>
    private Dictionary<EStage, Transform> _enemyStageTransforms;
    private EStage selectingEnemyStage = EStage.sea;
    private RectTransform enemyStageList;
    private RectTransform enemyList;
    private Image enemySwitchQuestionImg;
    private Image enemySwitchImg;
    private Image enemySwitchIcon;
    private Text enemySwitchNameTxt;
    private Text enemySwitchInfoTxt;
    
    public Transform installationPanel;
    /// <summary>
    /// Stage to installation ids, built lazily by OpenInstallations. EStage.all may appear as a
    /// key.
    /// </summary>
    private Dictionary<EStage, List<EPropId>> installationDict;
    private Dictionary<EStage, Transform> _installationStageTransforms;
    private EStage selectingInstallationStage = EStage.all;
    private RectTransform installationStageList;
    private RectTransform installationList;
    private Image installationSwitchQuestionImg;
    private Image installationSwitchImg;
    private Image installationSwitchIcon;
    private Text installationSwitchNameTxt;
    private Text installationSwitchInfoTxt;
    
    public Transform npcPanel;
    private RectTransform npcList;
    private List<EPropId> npcIdList;
    
    /// <summary>
    /// Same swap as SwitchTeam for the enemy section, with the stage list taking the place of the
    /// team list.
    /// </summary>
    private void SwitchEnemyStage()
    {
        if (bSwitchPage) return;
        bSwitchPage = true;
        ShowSelectedEnemyStageOutline();
        ScaleSwitchAnimation(enemyList, enemyStageList);
        FadeSwitchAnimation(enemySwitchImg, enemySwitchQuestionImg);
        FadeSwitchAnimation(enemySwitchIcon, null);
        
        enemySwitchNameTxt.text = LocalizationManager.GetTranslation("UI/Encyclopedia/StageList");
        enemySwitchInfoTxt.text = LocalizationManager.GetTranslation("UI/Encyclopedia/SelectStage");
        
        enemyPanel.FindDeepChild("pagination").DeactivateAllChild();
    }
    
    /// <summary>
    /// Installation counterpart of SwitchEnemyStage.
    /// </summary>
    private void SwitchInstallationStage()
    {
        if (bSwitchPage) return;
        bSwitchPage = true;
        ShowSelectedInstallationStageOutline();
        ScaleSwitchAnimation(installationList, installationStageList);
        FadeSwitchAnimation(installationSwitchImg, installationSwitchQuestionImg);
        FadeSwitchAnimation(installationSwitchIcon, null);
        
        installationSwitchNameTxt.text = LocalizationManager.GetTranslation("UI/Encyclopedia/StageList");
        installationSwitchInfoTxt.text = LocalizationManager.GetTranslation("UI/Encyclopedia/SelectStage");
        
        installationPanel.FindDeepChild("pagination").DeactivateAllChild();
    }

    /// <summary>
    /// Builds one button per team preset. The list is rebuilt only when the cached map is missing
    /// or its size differs from the number of presets; otherwise only the names are translated
    /// again. Team ids are sorted in both branches, so child i always matches team i in enum order.
    /// </summary>
    private void SetupTeamList()
    {
        var teamIds = TeamManager.Instance.TeamPresetDict.Keys.ToList();
        if (_teamTransforms is null || _teamTransforms.Count != teamIds.Count)
        {
            _teamTransforms = new Dictionary<ETeamId, Transform>(teamIds.Count);
            teamIds.Sort();
            for (int i = 0; i < teamIds.Count; i++)
            {
                var id = teamIds[i];
                // Child 0 is the template. When the list has fewer children than teams, another
                // copy is spawned into it before child i is read. Example: 3 children and 5 teams
                // spawn copies at i = 3 and i = 4.
                if (teamList.childCount <= i)
                    GameManager.Instance.Spawn(teamList.GetChild(0).gameObject, teamList);
                var type = teamList.GetChild(i);
                var img = type.Find("image").GetComponent<Image>();
                var txt = type.Find("name").GetComponent<Text>();

                img.sprite = TeamManager.Instance.TeamPresetDict[id].img;
                txt.text = LocalizationManager.GetTranslation(ETranslateType.ETeamId + "/" + id);

                type.GetComponent<Button>().onClick.RemoveAllListeners();
                // id is a fresh local in each iteration, so each lambda captures its own team. A
                // click hands the choice to SelectTypeWithIndex, which swaps back to the card grid
                // and calls SelectTeam midway through the animation.
                type.GetComponent<Button>().onClick.AddListener(() =>
                {
                    SelectTypeWithIndex(id, _teamTransforms, teamList, cardList, SelectTeam,
                        switchQuestionImg, switchImage, switchIcon);
                });

                _teamTransforms.Add(id, type);
            }
        }
        else
        {
            teamIds.Sort();
            for (int i = 0; i < teamIds.Count; i++)
            {
                var id = teamIds[i];
                var type = teamList.GetChild(i);
                var txt = type.Find("name").GetComponent<Text>();
                
                txt.text = LocalizationManager.GetTranslation(ETranslateType.ETeamId + "/" + id);
            }
        }
    }
    
    /// <summary>
    /// Same rebuild rule as SetupTeamList, except that stages keep enemyDict's key order instead of
    /// being sorted.
    /// </summary>
    private void SetupEnemyStageList()
    {
        var enemyStages = enemyDict.Keys.ToList();
        if (_enemyStageTransforms is null || _enemyStageTransforms.Count != enemyStages.Count)
        {
            _enemyStageTransforms = new Dictionary<EStage, Transform>(enemyStages.Count);
            for (int i = 0; i < enemyStages.Count; i++)
            {
                var id = enemyStages[i];
                if (enemyStageList.childCount <= i)
                    GameManager.Instance.Spawn(enemyStageList.GetChild(0).gameObject, enemyStageList);
                var seg = enemyStageList.GetChild(i);
                var img = seg.Find("image").GetComponent<Image>();
                var txt = seg.Find("name").GetComponent<Text>();

                // Each stage in the dictionary needs an entry in StageInfoDict for its image.
                img.sprite = StageManager.Instance.StageInfoDict[id].img;
                txt.text = LocalizationManager.GetTranslation(ETranslateType.EStage + "/" + id);

                seg.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
                seg.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() =>
                {
                    SelectTypeWithIndex(id, _enemyStageTransforms, enemyStageList, enemyList, SelectEnemyStage,
                        enemySwitchQuestionImg, enemySwitchImg, enemySwitchIcon);
                });

                _enemyStageTransforms.Add(id, seg);
            }
        }
    }
        
    /// <summary>
    /// Builds the installation stage buttons like SetupEnemyStageList. When the count still
    /// matches, only the names are translated again, with child i paired with key i.
    /// </summary>
    private void SetupInstallationStageList()
    {
        var installationStages = installationDict.Keys.ToList();
        if (_installationStageTransforms is null || _installationStageTransforms.Count != installationStages.Count)
        {
            _installationStageTransforms = new Dictionary<EStage, Transform>(installationStages.Count);
            for (int i = 0; i < installationStages.Count; i++)
            {
                var id = installationStages[i];
                if (installationStageList.childCount <= i)
                    GameManager.Instance.Spawn(installationStageList.GetChild(0).gameObject, installationStageList);
                var seg = installationStageList.GetChild(i);
                var img = seg.Find("image").GetComponent<Image>();
                var txt = seg.Find("name").GetComponent<Text>();

                img.sprite = StageManager.Instance.StageInfoDict[id].img;
                txt.text = LocalizationManager.GetTranslation(ETranslateType.EStage + "/" + id);

                seg.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
                seg.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() =>
                {
                    SelectTypeWithIndex(id, _installationStageTransforms, installationStageList, installationList, SelectInstallationStage,
                        installationSwitchQuestionImg, installationSwitchImg, installationSwitchIcon);
                });

                _installationStageTransforms.Add(id, seg);
            }
        }
        else
        {
             for (int i = 0; i < installationStages.Count; i++)
             {
                 var id = installationStages[i];
                 var type = installationStageList.GetChild(i);
                 var txt = type.Find("name").GetComponent<Text>();
            
                 txt.text = LocalizationManager.GetTranslation(ETranslateType.EStage + "/" + id);
             }
        }
    }

    /// <summary>
    /// Shared by all three category lists. An id missing from the button map is ignored. Otherwise
    /// the category list shrinks away and the item grid grows in, and callback runs at the midpoint
    /// so the grid is refilled while hidden. bSwitchPage is cleared only when the whole sequence
    /// completes, so the switch button stays locked during the 0.2 s swap.
    /// </summary>
    public void SelectTypeWithIndex<T>(T id, Dictionary<T, Transform> _transformsDict, RectTransform typeList, RectTransform propList, Action<T> callback,
        Image questionImg, Image img, Image icon)
    {
        if (!_transformsDict.ContainsKey(id)) return;
        ScaleSwitchAnimation(typeList, propList, () =>
        {
            callback.Invoke(id);
        }, ()=>
        {
            bSwitchPage = false;
        });
        
        // The header fades from the question image to the category image and the icon fades in,
        // the reverse of the Switch methods.
        FadeSwitchAnimation(questionImg, img);
        FadeSwitchAnimation(null, icon);
    }

    /// <summary>
    /// Two 0.1 s horizontal scale tweens around a midpoint callback. First hide shrinks to zero
    /// width. Then the parents of both transforms swap active state and switching runs. Finally
    /// show grows from its current x scale to 1. The parents are toggled, not the transforms
    /// themselves, and the total length is 0.2 s.
    /// </summary>
    public static Sequence ScaleSwitchAnimation(RectTransform hide, RectTransform show, TweenCallback switching = null, TweenCallback complete = null)
    {
        var seq = DOTween.Sequence();
        seq.Append(hide.DOScaleX(0f, 0.1f));
        seq.AppendCallback(() =>
        {
            hide.parent.gameObject.SetActive(false);
            show.parent.gameObject.SetActive(true);
            switching?.Invoke();
        });
        seq.Append(show.DOScaleX(1f, 0.1f));
        seq.OnComplete(complete);
        return seq;
    }

    /// <summary>
    /// Fades hide to alpha 0, runs switching, then fades show to alpha 1, each step taking 0.1 s. A
    /// null graphic is replaced by an interval of the same length, so every sequence lasts 0.2 s
    /// and parallel fades stay in step.
    /// </summary>
    public static Sequence FadeSwitchAnimation(Graphic hide, Graphic show, TweenCallback switching = null, TweenCallback complete = null)
    {
        var seq = DOTween.Sequence();
        if(hide) seq.Append(hide.DOFade(0f, 0.1f));
        else seq.AppendInterval(0.1f);
        seq.AppendCallback(switching);
        if(show) seq.Append(show.DOFade(1f, 0.1f));
        else seq.AppendInterval(0.1f);
        seq.OnComplete(complete);
        return seq;
    }
    

    /// <summary>
    /// Raises Library.OnCheckTeam when it has subscribers, records the team, and refreshes the
    /// outlines and header. It then shows page 0 of the preset's cards with isTeam set, so unowned
    /// cards are dimmed. The preset lookup expects teamId to be a key, and CloseAll passes
    /// ETeamId.none here.
    /// </summary>
    public void SelectTeam(ETeamId teamId)
    {
        Library.OnCheckTeam?.Invoke(teamId);
        selectingTeam = teamId;
        ShowSelectedTeamOutline();
        var preset = TeamManager.Instance.TeamPresetDict[selectingTeam];
        switchImage.sprite = preset.img;
        switchNameTxt.text = LocalizationManager.GetTranslation(ETranslateType.ETeamId + "/" + teamId);
        switchInfoTxt.text = LocalizationManager.GetTranslation("UI/TrainCamp/SwitchTeam");
        ChangePage(cardPanel, preset.cards, 0, true);
    }
    
    /// <summary>
    /// Records the stage, updates the outlines and header, and shows page 0 of a sorted copy of the
    /// stage's ids; the list stored in enemyDict keeps its order.
    /// </summary>
    public void SelectEnemyStage(EStage stage)
    {
        selectingEnemyStage = stage;
        ShowSelectedEnemyStageOutline();
        var list = enemyDict[stage];
        // The second OrderBy is stable, so non-bosses (false) come first and bosses last, and each
        // group keeps the name order from the first sort. Example: a boss nenemy002 with nenemy005
        // and nenemy001 gives nenemy001, nenemy005, nenemy002.
        list = list.OrderBy(id => id.ToString()).OrderBy(id => PropManager.IsBoss(id)).ToList();
        
        enemySwitchImg.sprite = StageManager.Instance.StageInfoDict[stage].img;
        enemySwitchNameTxt.text = LocalizationManager.GetTranslation(ETranslateType.EStage + "/" + stage);
        enemySwitchInfoTxt.text = LocalizationManager.GetTranslation("UI/Encyclopedia/SwitchStage");
        
        ChangePage(enemyPanel, list, 0);
    }
    
    /// <summary>
    /// Unlike enemies, installations keep the order in which they were added while installationDict
    /// was built.
    /// </summary>
    public void SelectInstallationStage(EStage stage)
    {
        selectingInstallationStage = stage;
        ShowSelectedInstallationStageOutline();
        var list = installationDict[stage];
        
        installationSwitchImg.sprite = StageManager.Instance.StageInfoDict[stage].img;
        installationSwitchNameTxt.text = LocalizationManager.GetTranslation(ETranslateType.EStage + "/" + stage);
        installationSwitchInfoTxt.text = LocalizationManager.GetTranslation("UI/Encyclopedia/SwitchStage");
        
        ChangePage(installationPanel, list, 0);
    }
    
    /// <summary>
    /// Fills the panel's list child with at most nine items for the given zero-based page. It
    /// reuses child slots and clones child 0 when more are needed. Item i goes to slot i - page *
    /// 9, so page 1 puts items 9 to 17 into slots 0 to 8. Slots past the page's items stay
    /// deactivated. itemList must contain index page * 9, since the first item of the page is
    /// selected at the end.
    /// </summary>
    public void ChangePage(Transform panel, List<EPropId> itemList, int page, bool isTeam = false)
    {
        var list = panel.FindDeepChild("list");
        const int maxContain = 9;
        list.DeactivateAllChild();
        for (int i = page * maxContain; i < (1 + page) * maxContain; i++)
        {
            if(i >= itemList.Count) break;
            var id = itemList[i];
            if(list.childCount <= (i - page * maxContain)) GameManager.Instance.Spawn(list.GetChild(0).gameObject, list);
            var item = list.GetChild(i - page * maxContain);
            item.GetComponent<BuildPrepBtn>().SetupBtn(id);
            // Clearing the event first drops the handler left from an earlier fill of this slot,
            // so a click selects only this id.
            item.GetComponent<BuildPrepBtn>().OnClickEvent = null;
            item.GetComponent<BuildPrepBtn>().OnClickEvent += (tf) =>
            {
                SelectItem(panel, list, id);
            };
            
            // For team cards, items that SdkManager.Player.Exist reports as not owned are dimmed
            // to gray 0.2 on both the image and the skeleton graphic. Owned items are set back to
            // white because slots are reused.
            if (isTeam)
            {
                var btn = item.GetComponent<BuildPrepBtn>();
                btn.SetupBtn(id);
                var ignoreNum = !SdkManager.Player.Exist(id);
                btn.image.color = ignoreNum ? new Color(0.2f, 0.2f, 0.2f) : Color.white;
                btn.skeleImgSkeletonGraphic.color = ignoreNum ? new Color(0.2f, 0.2f, 0.2f) : Color.white;
            }
            
            item.gameObject.SetActive(true);
            // Turning the component off and on again runs its OnDisable and OnEnable after the new
            // id has been set.
            item.GetComponent<BuildPrepBtn>().enabled = false;
            item.GetComponent<BuildPrepBtn>().enabled = true;
        }

        // The page count is ceil(count / 9), so 20 items give 3 pages. Page buttons are shown only
        // when there is more than one page. Their labels are 1-based, and the current page's
        // button is not interactable.
        var paginationList = panel.FindDeepChild("pagination");
        var length = Mathf.CeilToInt((float)itemList.Count / maxContain);
        paginationList.DeactivateAllChild();
        if (length > 1)
        {
            for (int i = 0; i < length; i++)
            {
                // Copied into a loop-local so each button's lambda keeps its own page number.
                // These buttons call ChangePage with isTeam left at false.
                int pageID = i;
                if (paginationList.childCount <= i) GameManager.Instance.Spawn(paginationList.GetChild(0).gameObject, paginationList);
                paginationList.GetChild(i).GetComponent<Text>().text = (pageID + 1).ToString();
                paginationList.GetChild(i).GetComponent<Button>().onClick.RemoveAllListeners();
                paginationList.GetChild(i).GetComponent<Button>().onClick.AddListener(() =>
                {
                    ChangePage(panel, itemList, pageID);
                });
                paginationList.GetChild(i).GetComponent<Button>().interactable = i != page;
                paginationList.GetChild(i).gameObject.SetActive(true);
            }
        }

        // Selects the first item of the new page, which refreshes the name, picture and details.
        SelectItem(panel, list, itemList[page * maxContain]);
    }

    /// <summary>
    /// Maps a stage to its environment background. Stages without a case, such as all, use
    /// defaultEnvSprite.
    /// </summary>
    public Sprite GetSpriteByEStage(EStage stage)
    {
        Sprite returnSp = defaultEnvSprite;
        switch (stage)
        {
            case EStage.sea: returnSp = seaEnvSprite; break;
            case EStage.desert: returnSp = desertEnvSprite; break;
            case EStage.snowfield: returnSp = iceEnvSprite; break;
            case EStage.swamp: returnSp = swampEnvSprite; break;
        }
        return returnSp;
    }
    
    /// <summary>
    /// Only the enemy and installation sections choose a background by their selected stage; any
    /// other panel gets defaultEnvSprite. Does nothing when bg is null.
    /// </summary>
    private void SetSpriteBg(Transform panel, Image bg)
    {
        if (bg)
        {
            Sprite sp = defaultEnvSprite;
            if (panel == enemyPanel)
            {
                sp = GetSpriteByEStage(selectingEnemyStage);
            }
            else if (panel == installationPanel)
            {
                sp = GetSpriteByEStage(selectingInstallationStage);
            }
            bg.sprite = sp;
        }
    }

    /// <summary>
    /// State left by SelectItem for ChangeStyle: the item's skeleton graphic, its panel and the id
    /// currently drawn.
    /// </summary>
    private SkeletonGraphic _currentSkeletonGraphic;
    private Transform _currentPanel;
    private EPropId _lastId = EPropId.none;
    /// <summary>
    /// Two-way pairs filled by ChangeStyle. Once an id maps to its alternate, the alternate maps
    /// back, so repeated presses toggle between the two.
    /// </summary>
    private Dictionary<EPropId, EPropId> _switchDict = new();
    
    /// <summary>
    /// The style button appears only when the prop has a CraftBarrack with entries and show is
    /// true, which SelectItem passes in the static image case. The animation button appears only
    /// when the skeleton is active and its controller lists an animation whose name contains ATK in
    /// any letter case. The first such name is the one played.
    /// </summary>
    private void UpdateBtnStyle(CraftBarrack craftBarrack, Button styleBtn, Button animBtn, bool show, SkeletonGraphic skeleGraph)
    {
        if (craftBarrack && craftBarrack.PropTimeNumDict.Count > 0 && styleBtn && show)
        {
            styleBtn.gameObject.SetActive(true);
            styleBtn.onClick.RemoveAllListeners();
            styleBtn.onClick.AddListener(ChangeStyle);
        }
        else if (styleBtn)
        {
            styleBtn.gameObject.SetActive(false);
        }
        
        if(!animBtn) return;
        animBtn.interactable = true;
        if (skeleGraph && skeleGraph.gameObject.activeInHierarchy)
        {
            var ctrl = skeleGraph.GetComponent<SkeletonAnimationController>();
            var keyWord = "ATK";
            var contain = false;
            var name = string.Empty;
            foreach (var animation in ctrl.animations)
            {
                name = animation.Name;
                contain = name.ToUpper().Contains(keyWord);
                if(contain) break;
            }
            // Any attack animation still running from an earlier item is stopped before the button
            // is rewired.
            if(_enumerator != null) StopCoroutine(_enumerator);
            animBtn.gameObject.SetActive(contain);
            animBtn.onClick.RemoveAllListeners();
            if (contain)
            {
                animBtn.onClick.AddListener(() =>
                {
                    if(_enumerator != null) StopCoroutine(_enumerator);
                    // Plays the attack twice, with the button locked until it finishes.
                    _enumerator = PlayAtkAnim(name, skeleGraph, ctrl, 2, animBtn);
                    StartCoroutine(_enumerator);
                });
            }
        }
        else
        {
            animBtn.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Handle to the running PlayAtkAnim coroutine, so it can be stopped when the item changes or
    /// the button is pressed again.
    /// </summary>
    private IEnumerator _enumerator = null;
    /// <summary>
    /// Unfreezes the graphic and plays the named animation num times, each time waiting for its
    /// duration as stored in the skeleton data. It then returns the controller to a looping IDLE
    /// and unlocks the button. Example: a 0.8 s attack with num 2 takes 1.6 s.
    /// </summary>
    private IEnumerator PlayAtkAnim(string name, SkeletonGraphic graphic, SkeletonAnimationController ctrl, int num, Button animBtn)
    {
        animBtn.interactable = false;
        graphic.freeze = false;
        for (int i = 0; i < num; i++)
        {
            graphic.AnimationState.SetAnimation(0, name, false);
            var length = graphic.AnimationState.Data.SkeletonData.FindAnimation(name).Duration;
            yield return new WaitForSeconds(length);
        }
        ctrl.SetSingleLoopAnimation("IDLE");
        animBtn.interactable = true;
    }
    
    /// <summary>
    /// Toggles the shown item between its own look and an alternate prop, the first key of its
    /// CraftBarrack.PropTimeNumDict. Example: for A with first key B, one press shows B and stores
    /// both A to B and B to A; a second press shows A again. Returns unchanged when there is no
    /// Image named img beside the skeleton, or when there is neither a mapping nor a barrack.
    /// </summary>
    private void ChangeStyle()
    {
        var prop = PropManager.GetProp(_lastId);
        var imgTf = _currentSkeletonGraphic.transform.parent.Find("img");
        if(!imgTf || !imgTf.TryGetComponent<Image>(out var imgGraph)) return;
        var newId = EPropId.none;
        if (_switchDict.ContainsKey(_lastId)) newId = _switchDict[_lastId];
        else if(prop.TryGetComponent<CraftBarrack>(out var barrack))
        {
            newId = barrack.PropTimeNumDict.First().Key;
            _switchDict.AddOrEdit(_lastId, newId);
            _switchDict.AddOrEdit(newId, _lastId);
        }
        else return;
        var newProp = PropManager.GetProp(newId);
        string skin = GetPropSkin(_currentPanel, newProp);
        // Same choice as in SelectItem. A static sprite is used when the new prop has no skin, or
        // for a card with no team selected unless it is a building buff. Otherwise its skeleton is
        // loaded with that skin.
        if (string.IsNullOrEmpty(skin) || _currentPanel == cardPanel && selectingTeam == ETeamId.none && !PropManager.IsBuildingBuff(newId))
        {
            imgGraph.gameObject.SetActive(true);
            _currentSkeletonGraphic.gameObject.SetActive(false);
            imgGraph.sprite = newProp.Image;
        }
        else
        {
            _currentSkeletonGraphic.gameObject.SetActive(true);
            imgGraph.gameObject.SetActive(false);
            _currentSkeletonGraphic.skeletonDataAsset = newProp.skeleAnim.skeletonDataAsset;
            UpdateSkeletonGraphic(_currentSkeletonGraphic, skin, newProp.id);
        }
        _lastId = newId;
    }

    /// <summary>
    /// Fills a section's detail area for one item. It outlines the grid slot, decides whether the
    /// item is unlocked, sizes the name backing and tints the art. It then chooses a sprite or a
    /// skeleton, sets the building-buff icon and level badge, fills the detail info or the unlock
    /// list, and finally sets up the style and attack buttons.
    /// </summary>
    public void SelectItem(Transform panel, Transform itemList, EPropId id)
    {
        var namePanel = panel.FindDeepChild("namePanel").GetComponent<RectTransform>();
        var bg = namePanel.Find("bg").GetComponent<RectTransform>();
        var nameTxt = namePanel.GetComponentInChildren<Text>(true);
        
        var imgPanel = panel.FindDeepChild("imgPanel");
        var skeleImg = imgPanel.GetComponentInChildren<SkeletonGraphic>(true);
        // Children looked up with ?. are optional. bdbfImg, detailInfo, styleBtn and animBtn may
        // be absent and are checked before use.
        var bdbfImg = imgPanel.FindDeepChild("bdbfImg")?.GetComponent<Image>();
        var imgImg = imgPanel.Find("img").GetComponent<Image>();
        var bgImg = imgPanel.FindDeepChild("cardDetailImgBg").GetComponent<Image>();
        var lvImg = imgPanel.Find("lvBg").GetChild(0).GetComponent<Image>();
        
        var unlockList = panel.FindDeepChild("unlocks");
        var detailInfo = panel.FindDeepChild("right").Find("detailInfo")?.GetComponent<DetailInfo>();
        var styleBtn = imgPanel.Find("styleBtn")?.GetComponent<Button>();
        var animBtn = imgPanel.Find("animBtn")?.GetComponent<Button>();

        _currentSkeletonGraphic = skeleImg;
        _currentPanel = panel;
        //> Scale new selecting element slightly.
        _lastId = id;
        // Only when the id differs from the previous selection are all slot outlines set to 0 and
        // the matching slot given width 5 and a short punch. SetUpdate(true) lets the punch run
        // regardless of time scale, and the scale is forced back to one when it completes.
        if (selectingItem != id)
        {
            for (int x = 0; x < itemList.childCount; x++)
            {
                var child = itemList.GetChild(x);
                var item = child.GetComponent<BuildPrepBtn>();
                child.GetComponent<Outline>().OutlineWidth = 0;
                if (item.id == id)
                {
                    child.GetComponent<Outline>().OutlineWidth = 5;
                    child.DOPunchScale(Vector2.one * 0.1f, 0.1f, 10, 1).SetUpdate(true).OnComplete(() =>
                    {
                        child.localScale = Vector3.one;
                    });
                }
            }
        }

        selectingItem = id;
        
        var prop = PropManager.GetProp(id);
        
        // An item counts as unlocked when any of these lists it: the team cards, unlocked enemies,
        // CraftManager's unlocked list, unlocked NPCs, or installation data marked bUnlock. Locked
        // items show dashes for the name and description and darkened art.
        var unlock = TeamManager.Instance.GetAllCard().Contains(id) || MissionManager.Instance.UnlockedEnemyList.Contains(id)
                     || CraftManager.Instance.UnlockedBtSvList.Contains(id) || NpcManager.Instance.UnlockedNPC.Contains(id) || (CraftManager.Instance.InstallationDatasDict.ContainsKey(id) && CraftManager.Instance.InstallationDatasDict[id].bUnlock);
        
        nameTxt.text = unlock ? prop.GetTranslatedName() : "---";
        // Rebuilding the layout now makes rect.width reflect the new text in this same frame. The
        // width is divided by bg's x scale so the scaled backing matches the panel; for example, a
        // panel 300 wide with bg scale 1.5 gives sizeDelta.x 200.
        LayoutRebuilder.ForceRebuildLayoutImmediate(namePanel);
        var width = namePanel.rect.width / bg.localScale.x;
        bg.sizeDelta = new Vector2(width, bg.sizeDelta.y);
        var desc = unlock ? prop.GetTranslatedInfo() : "----";
        
        string currentSkin = GetPropSkin(panel, prop);
        var skeleGraph = skeleImg;
        var gray = new Color(0.2f, 0.2f, 0.2f);
        if (unlock)
        {
            bgImg.color = Color.white;
            imgImg.color = Color.white;
            skeleGraph.color = Color.white;
            if (animBtn && animBtn.TryGetComponent<Image>(out var animImg)) animImg.color = Color.white;
            if (styleBtn && styleBtn.TryGetComponent<Image>(out var styleImgg)) styleImgg.color = Color.white;
        }
        else
        {
            bgImg.color = gray;
            imgImg.color = gray;
            // The skeleton is darkened further than the other images, 0.1 against 0.2.
            skeleGraph.color = new Color(0.1f, 0.1f, 0.1f);
            if (animBtn && animBtn.TryGetComponent<Image>(out var animImg)) animImg.color = gray;
            if (styleBtn && styleBtn.TryGetComponent<Image>(out var styleImgg)) styleImgg.color = gray;
        }
        
        var cb = prop.GetComponent<CraftBarrack>();
        SetSpriteBg(panel, bgImg);
        // A static image is used when there is no skin, or for a card while no team is selected
        // unless it is a building buff; otherwise the skeleton is shown. && binds tighter than ||,
        // so the card condition forms one group.
        if (string.IsNullOrEmpty(currentSkin) || panel == cardPanel && selectingTeam == ETeamId.none && !PropManager.IsBuildingBuff(id))
        {
            skeleGraph.gameObject.SetActive(false);
            imgImg.gameObject.SetActive(true);
            imgImg.sprite = prop.Image;
        }
        else
        {
            Debug.Log(id);
            imgImg.gameObject.SetActive(false);
            skeleGraph.gameObject.SetActive(true);
            // Skeleton data comes from the prop itself, or else from the first prop listed in its
            // CraftBarrack.
            if (prop.skeleAnim)
            {
                skeleGraph.skeletonDataAsset = prop.skeleAnim.skeletonDataAsset;
            }
            else if (cb)
            {
                var key = cb.PropTimeNumDict.First().Key;
                var newProp = PropManager.GetProp(key);
                skeleGraph.skeletonDataAsset = newProp.skeleAnim.skeletonDataAsset;
            }
            UpdateSkeletonGraphic(skeleGraph, currentSkin, id);
        }

        if (bdbfImg && PropManager.IsBuildingBuff(id))
        {
            bdbfImg.sprite = prop.Image;
            bdbfImg.gameObject.SetActive(true);
        }  
        else if (bdbfImg)
        {
            bdbfImg.gameObject.SetActive(false); 
        }

        // When the prop has no levels, the first related prop that has levels is used instead.
        // prop then stays replaced for the rest of the method, including SetBuffList. The badge
        // sprite is set only for a current level above 0, indexing lvSprites by that level.
        var lvc = prop.GetComponent<LevelComponent>();
        if (!lvc || lvc.levelInfos.Count <= 0)
        {
            foreach (var relatedId in prop.relatedProp)
            {
                var relatedProp = PropManager.GetProp(relatedId);
                if (relatedProp.GetComponent<LevelComponent>() && relatedProp.GetComponent<LevelComponent>().levelInfos.Count > 0)
                {
                    prop = relatedProp;
                    lvc = relatedProp.GetComponent<LevelComponent>();
                    break;
                }
            }
        }
        if (lvc && lvc.levelInfos.Count > 0)
        {
            var curLvID = lvc.currentLv;
            if (curLvID > 0)
            {
                lvImg.GetComponent<Image>().sprite = TeamManager.Instance.lvSprites[curLvID];
            }
        }
        
        if (detailInfo)
        {
            // Detail info, when present, receives the card type info and a list for its section.
            // Cards get their buffs when BuffManager has any for the id; the other sections get
            // encounter names. For the NPC section GetAdvList returns no entries, so that list is
            // empty.
            detailInfo.ShowDetail(new FCardTypeInfo(id));
            if (panel == cardPanel)
            {
                if (BuffManager.Instance.CardBuffsDict.TryGetValue(id, out var list))
                {
                    detailInfo.SetBuffList(list, prop);
                }
            }
            else if(panel == enemyPanel)
            {
                var advList = GetAdvList(panel, id);
                var encList = new List<string>();
                for (int i = 0; i < advList.Count; i++)
                {
                    // Each encounter id becomes its localized name through the key
                    // Advance/Encounter{id}/Name.
                    encList.Add(LocalizationManager.GetTranslation($"Advance/Encounter{advList[i]}/Name"));
                }
                detailInfo.SetListContent(encList);
            }
            else if(panel == npcPanel)
            {
                var advList = GetAdvList(panel, id);
                var encList = new List<string>();
                for (int i = 0; i < advList.Count; i++)
                {
                    encList.Add(LocalizationManager.GetTranslation($"Advance/Encounter{advList[i]}/Name"));
                }
                detailInfo.SetListContent(encList);
            }
            else if(panel == installationPanel)
            {
                var advList = GetAdvList(panel, id);
                var encList = new List<string>();
                for (int i = 0; i < advList.Count; i++)
                {
                    encList.Add(LocalizationManager.GetTranslation($"Advance/Encounter{advList[i]}/Name"));
                }
                detailInfo.SetListContent(encList);
            }
            detailInfo.SetDesc(desc);
            detailInfo.lvShow = false;
        }
        else if (unlockList)
        {
            unlockList.DeactivateAllChild();

            if (panel == npcPanel)
            {
                var sceneList = new List<EScene>();
                // An NPC whose preset requires a scene lists only that scene. Otherwise every camp
                // scene from DecorationManager is listed.
                if (NpcManager.Instance.NPCPresetDict.ContainsKey(id)
                    && NpcManager.Instance.NPCPresetDict[id].require is not null
                    && NpcManager.Instance.NPCPresetDict[id].require is FUnlockRequireScene require)
                {
                    sceneList.AddNew(require.checkScene);
                }
                else
                {
                    foreach (var v in DecorationManager.Instance.CampSceneList)
                    {
                        sceneList.AddNew(v.scene);
                    }
                }
                
                for (int i = 0; i < sceneList.Count; i++)
                {
                    if (unlockList.childCount <= i) GameManager.Instance.Spawn(unlockList.GetChild(0).gameObject, unlockList);
                    unlockList.GetChild(i).GetComponent<Text>().text = LocalizationManager.GetTranslation($"EScene/{sceneList[i]}");
                    unlockList.GetChild(i).gameObject.SetActive(true);
                }
            }
            else
            {
                var advList = GetAdvList(panel, id);
                for (int i = 0; i < advList.Count; i++)
                {
                    if (unlockList.childCount <= i) GameManager.Instance.Spawn(unlockList.GetChild(0).gameObject, unlockList);
                    unlockList.GetChild(i).GetComponent<Text>().text = LocalizationManager.GetTranslation($"Advance/Encounter{advList[i]}/Name");
                    unlockList.GetChild(i).gameObject.SetActive(true);
                }
            }
        }
        
        // The style button is offered only in the static image case, when the skin is empty.
        UpdateBtnStyle(cb, styleBtn, animBtn, string.IsNullOrEmpty(currentSkin), skeleGraph);
    }

    /// <summary>
    /// Returns the skin to draw, or an empty string meaning no skeleton. Cards with a team use that
    /// team's current skin, or the literal i when the team has no info entry. Otherwise a prop with
    /// skeleton animation uses its initial skin, with an empty name turned into default.
    /// </summary>
    private string GetPropSkin(Transform panel, Prop prop)
    {
        string currentSkin = string.Empty;
        if (panel == cardPanel && selectingTeam != ETeamId.none)
        {
            if (TeamManager.Instance.TeamInfoDict.TryGetValue(selectingTeam, out var teamInfo))
            {
                currentSkin = teamInfo.currentSkin;
            }
            else
            {
                currentSkin = "i";
            }
        }
        else if (prop.skeleAnim)
        {
            currentSkin = prop.skeleAnim.initialSkinName;
            if (currentSkin == "") currentSkin = "default";
        }
        return currentSkin;
    }
    
    /// <summary>
    /// Returns at once when there is no controller. Otherwise it reinitializes the graphic with the
    /// skin while the graphic and its controller are disabled, fits the rect to the skeleton bounds
    /// and scales it to 0.8. X is -width * 0.8 * center plus the item's offset; width 200 and
    /// center 0.5 give -80. Y is -87 plus the offset. On the next frame, in unscaled time, both
    /// components are re-enabled and the animation from GetSpineAnimName loops.
    /// </summary>
    private void UpdateSkeletonGraphic(SkeletonGraphic skeleGraph, string currentSkin, EPropId id)
    {
        var ctrl = skeleGraph.GetComponent<SkeletonAnimationController>();
        if (!ctrl) return;
        ctrl.Clear();
        ctrl.enabled = false;
        skeleGraph.initialSkinName = currentSkin;
        skeleGraph.Clear();
        skeleGraph.Initialize(true);
        skeleGraph.enabled = false;
        skeleGraph.MatchRectTransformWithBounds();
        skeleGraph.rectTransform.localScale = Vector3.one * 0.8f;
        var center = skeleGraph.skeletonDataAsset.FindBonesCenter();
        modelOffset.TryGetValue(id, out var offset);
        skeleGraph.rectTransform.anchoredPosition = new Vector2(
            -skeleGraph.rectTransform.sizeDelta.x * 0.8f * center + offset.x, -87 + offset.y);
        var animName = GetSpineAnimName(id);
        UpdateEx.NextFrameRun(() =>
        {
            skeleGraph.enabled = true;
            skeleGraph.GetComponent<SkeletonAnimationController>().enabled = true;
            skeleGraph.GetComponent<SkeletonAnimationController>().SetSingleLoopAnimation(animName);
        }, UpdateEx.UpdateType.Default, UpdateEx.TimeType.Unscaled, UpdateEx.InstanceType.Default);
    }

    /// <summary>
    /// Most props loop idle; the two land buff installations use animations of their own.
    /// </summary>
    private string GetSpineAnimName(EPropId propId)
    {
        string animName = "idle";
        switch (propId)
        {
            case EPropId.ist_landBuff_immuneSandStorm:
                animName = "Desert"; break;
            case EPropId.ist_landBuff_immuneBlizzard:
                animName = "snowfield"; break;
        }
        return animName;
    }

    /// <summary>
    /// Reloads the encounter data on every call, then collects the ids of encounters that can spawn
    /// the item. It searches enemies for the enemy section and installations for the installation
    /// section; any other panel gets an empty list. Each encounter id is added at most once because
    /// the finders return after the first hit, and the result is sorted ascending.
    /// </summary>
    private List<int> GetAdvList(Transform panel, EPropId id)
    {
        var advList = new List<int>();
        
        AdvanceManager.Instance.LoadAllEncounterAdvanceSceneManagerDictData();
        foreach (var (encounterId, tdList) in AdvanceManager.Instance.EncounterAdvanceSceneManagerDict)
        {
            if (panel == enemyPanel)
            {
                FindEnemy(id, encounterId, tdList, ref advList);
            }
            else if (panel == installationPanel)
            {
                FindInstallation(id, encounterId, tdList, ref advList);
            }
        }
        
        advList.Sort();
        
        return advList;
    }

    /// <summary>
    /// Adds advId once and stops as soon as any wave preset of any tower defense scene can hold the
    /// enemy.
    /// </summary>
    private void FindEnemy(EPropId id, int advId, List<SceneManagerTowerDefense> tdList, ref List<int> advList)
    {
        foreach (var td in tdList)
        {
            foreach (var waveEnemyPresets in td.LevelWaveEnemyDict.Values)
            {
                if (waveEnemyPresets.Any(p => HasEnemy(id, p)))
                {
                    advList.Add(advId);
                    return;
                }
            }
        }
    }
    
    /// <summary>
    /// An enemy counts when any possible boss spawn has it. It also counts when a squad in the
    /// wave's pool can field it within BaseBpRange, or within that range times 2 or times 4 when
    /// GetDoubleBpPsblt or GetTripleBpPsblt is positive for the wave.
    /// </summary>
    private bool HasEnemy(EPropId id, LevelWaveEnemyPreset enemyPreset)
    {
        if (enemyPreset.wavePssbleBossSpawnInfo.Values.Any(info => info.Any(v => v.HasEnemy(id)))) return true;
        
        // seq is the 1-based wave number used to pick the pool and the chances. It advances only
        // for waves whose pool was found, so after a wave with no pool the next wave reuses the
        // same number.
        var seq = 1;
        foreach(var predInfo in enemyPreset.waveEnemyInfoList)
        {
            var pool = enemyPreset.wavePssbleEnemyList.LastAvailItem(seq);
            if (pool is not null)
            {
                foreach (var squadPreset in pool)
                {
                    if(squadPreset.HasEnemyInBpRange(id, predInfo.BaseBpRange)) return true;
                    var dualRange = predInfo.BaseBpRange * 2f;
                    if (enemyPreset.GetDoubleBpPsblt(seq) > 0 && squadPreset.HasEnemyInBpRange(id, dualRange)) return true;
                    // Doubled again, so this is four times BaseBpRange.
                    var tripleRange = dualRange * 2f;
                    if (enemyPreset.GetTripleBpPsblt(seq) > 0 && squadPreset.HasEnemyInBpRange(id, tripleRange))
                        return true;
                }

                seq++;
            }
        }

        return false;
    }

    /// <summary>
    /// Same scan as FindEnemy, testing installations instead.
    /// </summary>
    private void FindInstallation(EPropId id, int advId, List<SceneManagerTowerDefense> tdList, ref List<int> advList)
    {
        foreach (var td in tdList)
        {
            foreach (var waveEnemyPresets in td.LevelWaveEnemyDict.Values)
            {
                if (waveEnemyPresets.Any(p => HasInstallation(id, p)))
                {
                    advList.Add(advId);
                    return;
                }
            }
        }
    }
    
    /// <summary>
    /// Neutral building ids are first mapped to the id whose name has nbd in place of nsbd. The
    /// item counts when it is in the installation pool, or, under the extra land condition, in the
    /// enemy installation pool; both need a positive installationPssblt. It also counts when it is
    /// among any wave's fixed installations, or in the prespawn pool with a positive prespawn
    /// chance.
    /// </summary>
    private bool HasInstallation(EPropId id, LevelWaveEnemyPreset enemyPreset)
    {
        if (PropManager.IsNeutralBuilding(id))
            Enum.TryParse(id.ToString().Replace("nsbd", "nbd"), out id);
        if (enemyPreset.installationPssblt > 0 && (
                enemyPreset.installationPool.Contains(id) || (
                    enemyPreset.enemyInstallationPssblt > 0 && enemyPreset.enemyInstallationPool.Contains(id) &&
                    enemyPreset.waveLandCountDict.Keys.Max() > 1)) || // 陆地超过1陆才可通过敌方建筑池生成
            enemyPreset.waveFixInstallationDict.Values.Contains(id) ||
            enemyPreset.prespawnedBdPssblt > 0 && enemyPreset.prespawnedBdPool.Contains(id)) return true;

        return false;
    }

    /// <summary>
    /// Gives the selected team's image an outline of width 3 and clears all the others. Needs
    /// _teamTransforms, built by SetupTeamList.
    /// </summary>
    private void ShowSelectedTeamOutline()
    {
        foreach (var (id, type) in _teamTransforms)
        {
            type.Find("image").GetComponent<Outline>().OutlineWidth = id == selectingTeam ? 3 : 0;
        }
    }
    
    /// <summary>
    /// Same outline rule for enemy stages; needs SetupEnemyStageList to have run.
    /// </summary>
    private void ShowSelectedEnemyStageOutline()
    {
        foreach (var (id, type) in _enemyStageTransforms)
        {
            type.Find("image").GetComponent<Outline>().OutlineWidth = id == selectingEnemyStage ? 3 : 0;
        }
    }
    
    /// <summary>
    /// Same outline rule for installation stages; needs SetupInstallationStageList to have run.
    /// </summary>
    private void ShowSelectedInstallationStageOutline()
    {
        foreach (var (id, type) in _installationStageTransforms)
        {
            type.Find("image").GetComponent<Outline>().OutlineWidth = id == selectingInstallationStage ? 3 : 0;
        }
    }

    /// <summary>
    /// Back behaviour. From a section it returns to the menu, and only from the menu does it close
    /// the whole panel; when neither is active, nothing happens.
    /// </summary>
    public override void Close()
    {
        if (cardPanel.gameObject.activeInHierarchy || enemyPanel.gameObject.activeInHierarchy || installationPanel.gameObject.activeInHierarchy || npcPanel.gameObject.activeInHierarchy)
        {
            OpenPickPanel();
        }
        else if(pickPanel.gameObject.activeInHierarchy)
        {
            base.Close();
        }
    }
    
    /// <summary>
    /// Hides every view. If a section was left with its category list showing, its default category
    /// is selected and its item grid's scale is set back to one, so the next open shows a
    /// full-width grid. Cards fall back to ETeamId.none and both stage sections to EStage.sea.
    /// </summary>
    public void CloseAll()
    {
        if (bSwitchPage)
        {
            if (cardPanel.gameObject.activeSelf)
            {
                SelectTeam(ETeamId.none);
                cardList.localScale = Vector3.one;
            }
            else if (enemyPanel.gameObject.activeSelf)
            {
                SelectEnemyStage(EStage.sea);
                enemyList.localScale = Vector3.one;
            }
            else if (installationPanel.gameObject.activeSelf)
            {
                SelectInstallationStage(EStage.sea);
                installationList.localScale = Vector3.one;
            }
        }

        pickPanel.gameObject.SetActive(false);
        cardPanel.gameObject.SetActive(false);
        enemyPanel.gameObject.SetActive(false);
        installationPanel.gameObject.SetActive(false);
        npcPanel.gameObject.SetActive(false);
        // Cleared so that the next SelectItem refreshes the slot outlines even for the same id.
        selectingItem = EPropId.none;
    }
}
