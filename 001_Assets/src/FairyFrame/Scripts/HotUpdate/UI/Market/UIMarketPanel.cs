/*
 * Runs a market panel with six pages: chest opening, a currency shop with month cards and an ad
 * reward, real-money charge items, bird-food and diamond exchanges, and a recovery page that turns
 * items into bird food. Each tab button calls an Open*Page method. That method first calls
 * DeactivateAllShopPage, which hides every page and resets the tab colours, then shows its own
 * page and fills a scroll list by reusing or spawning copies of the list's first child. Most stock
 * lists are built lazily from the server "Market" table, filtered by EMarketId number ranges, and
 * wrapped in FStockItem objects. Purchases go through SdkManager market calls whose results are
 * subscribed to. On success the page refreshes its counts and Buy plays the left button's "handup"
 * animation. Awake registers the panel with UIManager, initialises every page and wires the
 * listeners; OnActivate triggers timed stock refresh, hides the paid tabs when charging is closed
 * and opens the requested page.
 */
using Cfg;
using System;
using System.Collections.Generic;
using System.Linq;
using BraroNia.Infra.Extensions;
using BraroNia.Infra.Tools;
using BraroNia.Payment.V1;
using BraroNia.Services.Accounts.Features;
using static BraroNia.Services.Accounts.Features.Payment;
using BraroNia.Services.Core;
using DG.Tweening;
using Extensions;
using Framework.Audio;
using Framework.Language;
using Framework.LocalAssets;
using Framework.UI;
using Generated;
using I2.Loc;
using Newtonsoft.Json;
using Plugins.Common.Framework;
using Plugins.Tools;
using Scripts.Framework;
using Scripts.Framework.Behaviours;
using Scripts.HotUpdate;
using Scripts.HotUpdate.UI;
using Scripts.Platforms;
using Scripts.Plugins.Common.ResTable;
using Spine;
using Spine.Unity;
using TEngine;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// Scene-bound panel: every public RectTransform, Button, Text and component field below is
/// assigned in the inspector, and many methods also reach row parts by fixed child index, so
/// reordering children in the prefab changes what these methods write to.
/// </summary>
public class UIMarketPanel : UIInteractivePanel
{
    /// <summary>
    /// Page selector passed as the first OnActivate argument. OpenChocie maps BuyToken to the
    /// charge page and BuyDiamond to the token shop page, so the names do not match the Open
    /// methods one to one.
    /// </summary>
    public enum UIMarketType
    {
        Chest,
        BuyToken,
        BuyDiamond,
        BirdFood,
        DiamondEx
    }

    public SkeletonGraphic leftBtnSg;
    public RectTransform diamondExchangePage;
    public RectTransform gameObjectBgsTsf0;
    public Button diamondExchangePageHelpBtn;
    public RectTransform scrollListDiamond;
    public RectTransform diamondExchangePageExchange;
    public ObjectItem diamondBgObjectItem;
    public Button diamondBgCloseBtn;
    public Button diamondBgConfirmBtn;
    public Text diamondBgDescTxt;
    public PropComponent diamondExchangePagePropComponent;
    public RectTransform recoveryPage;
    public RectTransform recoveryPanelBgs;
    public Button bgsHelpBtn1;
    public RectTransform scrollListRecovery;
    public RectTransform recoveryPageExchange;
    public ObjectItem diamondBgObjectItem1;
    public Button diamondBgCloseBtn1;
    public Button diamondBgConfirmBtn1;
    public Text diamondBgDescTxt1;
    public PropComponent recoveryPagePropComponent;
    public UIMarketNotice noticePageUIMarketNotice;
    public RectTransform pageSelectBtn0;
    public Text image1BoxNumTxt0;
    public RectTransform pageSelectBtn2;
    public RectTransform pageSelectBtn1;
    public RectTransform pageSelectBtn3;
    public RectTransform pageSelectBtn4;
    public RectTransform pageSelectBtn5;
    public RectTransform chestOpenPage;
    public RectTransform gameObjectBgsTsfTsfTsf2;
    public Text labelsTextTMPTxt;
    public UIMarketBoxScrollView gameObjectScrollViewUIMarketBoxScrollView;
    public RectTransform gameObjectBoxGroup;
    public Button chestOpenPageOneTimeBtn;
    public Button chestOpenPageTenTimeBtn;
    public Text image1BoxNumTxt1;
    public Button arrowsArrowLeftBtn;
    public Button arrowsArrowRightBtn;
    public RectTransform pssbleListContent;
    public Button chestOpenPageProbabilityBtn;
    public Button chestOpenPageHelpBtn;
    public Text labelsPanelTipTxt0;
    public RectTransform chestOpenPageExchange;
    public Text image1Text;
    public ObjectItem image1FromObjectItem;
    public ObjectItem image1ToObjectItem;
    public Button image1GiveupBtn;
    public Button image1ConfirmBtn;
    public Text image1Text1Txt;
    public RectTransform image1Confirm1;
    public Button confirm1Image1Btn;
    public PropComponent chestOpenPagePropComponent;
    public RectTransform chestOpenPageBoxMask;
    public SkeletonGraphic boxShowShowMovieSg;
    public RectTransform tokenShopPage;
    public RectTransform gameObjectBgsTsfTsfTsfTsf3;
    public RectTransform contentGiftList;
    public RectTransform scrollListTsf0;
    public RectTransform tokenShopPageExchange;
    public ObjectItem bgTokenObjectItem;
    public Button bgTokenCloseBtn;
    public Button bgTokenConfirmBtn;
    public Text bgTokenDescTxt;
    public PropComponent tokenShopPagePropComponent;
    public RectTransform chargePage;
    public RectTransform gameObjectBgsTsfTsfTsfTsfTsf4;
    public Button chargePageHelpBtn;
    public RectTransform scrollListTsfTsf1;
    public Button bgsProbabilityBtn1;
    public RectTransform chargePageExchange;
    public ObjectItem bgObjectItem;
    public Button bgCloseBtn;
    public Button bgConfirmBtn;
    public Text confirmText1;
    public Text bgDescTxt0;
    public PropComponent chargePagePropComponent;
    public RectTransform birdFoodPage;
    public RectTransform gameObjectBgsTsfTsfTsfTsfTsfTsf5;
    public RectTransform scrollListBirdFood;
    public Button birdFoodPageHelpBtn;
    public RectTransform birdFoodPageExchange;
    public ObjectItem bgObjectItem1;
    public Button bgCloseBtn0;
    public Button bgConfirmBtn0;
    public Text bgDescTxt1;
    public PropComponent birdFoodPagePropComponent;
    private long _nextFrame;
    /// <summary>
    /// Scratch buffer returned by GetClaimedOrderIdList. It is cleared on every call, so a caller
    /// must finish with the returned list before calling again.
    /// </summary>
    private List<Guid> _tempOrderList = new List<Guid>();
    /// <summary>
    /// Product id from a SKU's Item_config, mapped to that SKU's Id when a finished order
    /// references the SKU. UpdateSKUList rebuilds it and uses it to decide which SKU of a product
    /// is still offered.
    /// </summary>
    private Dictionary<string, Guid> _productToIdDict = new Dictionary<string, Guid>();
    /// <summary>
    /// Number of SKUs that share each product id, counted in UpdateSKUList; a count above one marks
    /// a product that has more than one SKU type.
    /// </summary>
    private Dictionary<string, int> _productToNumDict = new Dictionary<string, int>();
    /// <summary>
    /// Set to false by RefreshItems when no SKU produced a charge row and the embedded fallback
    /// list is used instead.
    /// </summary>
    private bool _validData = true;
    private long _interval = 1000L;

    private List<ulong> _tmpList = new List<ulong>(1);
    /// <summary>
    /// Chest purchase stocks searched by ShowExchange for the single-chest and ten-chest offers of
    /// each chest size; both kinds must be present for every chest that can be bought there.
    /// </summary>
    public List<FStockItem> diamondShopStocks = new List<FStockItem>();
    /// <summary>
    /// Rows of the charge page, rebuilt by UpdateSKUList in ascending price order and drawn by
    /// RefreshItems in the same order as the scroll list children.
    /// </summary>
    public List<ChargeItem> chargeStocks = new List<ChargeItem>();
    public List<FStockItem> tokenShopStocks = new List<FStockItem>();
    public List<FStockItem> birdFoodStocks = new List<FStockItem>();
    private List<FStockItem> _birdFoodStocksConfig = new List<FStockItem>();
    public List<FStockItem> diamondExchangeStocks = new List<FStockItem>();
    private List<FStockItem> _tokenShopConfig = new List<FStockItem>();
    private List<FStockItem> _giftTokenShopConfig = new List<FStockItem>();
    private List<FStockItem> _diamondExchangeConfig = new List<FStockItem>();
    public List<FStockItem> recoveryStocks = new List<FStockItem>();
    private List<FStockItem> _recoveryExchangeConfig = new List<FStockItem>();
    
    #region 宝箱

    /// <summary>
    /// Chest content lists handed to the notice page by ShowChestNotice; the table-driven variants
    /// are the chestXSource properties below.
    /// </summary>
    public List<ChestItem> chestS = new List<ChestItem>();
    public List<ChestItem> chestM = new List<ChestItem>();
    public List<ChestItem> chestL = new List<ChestItem>();
    /// <summary>
    /// Spine animation names for the chest graphic: idle between opens, open for a normal roll,
    /// open2 when the roll gave a team.
    /// </summary>
    private string _boxIdle = "idle";
    private string _boxOpen = "open";
    private string _boxOpen2 = "open2";
    /// <summary>
    /// Chest size currently shown, 0 small, 1 medium, 2 large. ShowChestContent sets it, and the
    /// roll buttons and exchange dialog use it to pick the chest EPropId.
    /// </summary>
    private int _currentType;
    /// <summary>
    /// Scroll-view selection index. It drives the label and counter X offsets, the large-chest tip
    /// and UpdateBoxStatus, and is kept separate from _currentType.
    /// </summary>
    private int _selectBoxIndex;

    /// <summary>
    /// Each key below pairs with the default text after it in Lang.T(key, fallback); the fallback
    /// is used when the key has no translation, and templates with {0} or {1} are filled by
    /// string.Format at the call site.
    /// </summary>
    private const string kBirdFoodNotice = "UI/Market/BirdFoodNotice";

    private const string kBirdFoodReplaceNotice = "鸟食商店公告内容";

    private const string kBirdFoodStockDesc = "UI/Market/StockDesc";

    private const string kBirdFoodStockDescReplace = "库存{0}";

    private const string kChargeNotice = "UI/Market/ChargeNotice";
    private const string kChargeCountDown = "UI/Market/ChargeCountDown";

    private const string kChargeReplaceNotice = "金羽币兑换公告内容";

    private const string kChargeFirst = "UI/Market/ChargeFirst";

    private const string kChargeReplaceFirst = "首充双倍";

    private const string kChargeFirstAdd = "UI/Market/ChargeFirstAdd";

    private const string kChargeReplaceFirstAdd = "首充双倍\n+{0}";
    private const string kChargeBuy = "UI/Market/ChargeBuyDesc";

    private const string kChargeBuyReplace = "购买￥{0}";

    private const string kChargeExtraReward = "UI/Market/ChargeExtraReward";

    private const string kChargeExtraRewardDesc = "额外\n+{0} x{1}";

    private const string kChestNotice = "UI/Market/ChestNotice";

    private const string kChestReplaceNotice = "保底信息公告";

    private const string kChestProbabilityNotice = "UI/Market/ChestProbabilityNotice";

    private const string kChestReplaceProbabilityNotice = "概率公示内容";

    private const string kChestOwnNum = "UI/Market/ChestExchangeOwn";

    private const string kChestOwnNumReplace = "(当前拥有{0}个)";

    private const string kChestExchangeTitle = "UI/Market/ChestExchangeTitle";

    private const string kChestExchangeTitleReplace = "开启{0}个宝箱";
    /// <summary>
    /// Tab button colours: the normal pair is applied to every tab by SetSelectBtnColor, and the
    /// select pair is applied by each Open*Page to its own tab afterwards.
    /// </summary>
    private Color _normalColor = new Color(0.48235294f, 0.3019608f, 0.41568628f);
    private Color _normalTextColor = new Color(1f, 1f, 1f);
    private Color _selectColor = new Color(0.99607843f, 0.92941177f, 0.9529412f);
    private Color _selectTextColor = new Color(0.8666667f, 1f, 0.3254902f);
    public Sprite halfMonthCardSprite;
    public Sprite monthCardSprite;

    /// <summary>
    /// Lazy accessor. Any of the three source getters triggers InitChestSource, which fills all
    /// three lists at once. The lists stay non-null even when the table has fewer than three
    /// entries, so the build happens at most once per panel.
    /// </summary>
    public List<ChestItem> chestSSource
    {
        get
        {
            if (_chestSSource == null)
            {
                InitChestSource();
            }
            return _chestSSource;
        }
    }

    public List<ChestItem> chestMSource
    {
        get
        {
            if (_chestMSource == null)
            {
                InitChestSource();
            }
            return _chestMSource;
        }
    }

    public List<ChestItem> chestLSource
    {
        get
        {
            if (_chestLSource == null)
            {
                InitChestSource();
            }
            return _chestLSource;
        }
    }
    private List<ChestItem> _chestSSource;
    private List<ChestItem> _chestMSource;
    private List<ChestItem> _chestLSource;

    /// <summary>
    /// Builds the probability lists for the three chest sizes from the "OpenChest" server table.
    /// Entry 0 feeds small, entry 1 medium and entry 2 large. Only "Random" beans are read.
    /// </summary>
    private void InitChestSource()
    {
        _chestSSource = new List<ChestItem>();
        _chestLSource = new List<ChestItem>();
        _chestMSource = new List<ChestItem>();

        List<IServerConfig> chestConfigs = ServerDataTable.GetConfigs("OpenChest");
        // With fewer than three chest configs all three lists stay empty, and ShowChestContent
        // then draws no rows.
        if (chestConfigs.Count >= 3)
        {
            List<ChestItem> chestsMap = null;
            for (int i = 0; i < 3; i++)
            {
                switch (i)
                {
                    case 0:
                        chestsMap = _chestSSource;
                        break;
                    case 1:
                        chestsMap = _chestMSource;
                        break;
                    default:
                        chestsMap = _chestLSource;
                        break;
                }

                ServerConfig single  = (ServerConfig) chestConfigs[i];
                List<ServerBean> beans = single.beans;
                float skinP = 0;
                float teamP= 0;
                float travelPlanP = 0;
                foreach (var bean in beans)
                {
                    // Other bean types, such as costs, do not belong in the drop table.
                    if(bean.configType != "Random") continue;
                    var config = EnumDataTable.instance.Get(bean.tid, bean.key);
                    // Item drops keep one row each, with the bean's range as the weight that
                    // ShowChestContent turns into a percentage.
                    if (config.e is EPropId)
                    {
                        var propId = (EPropId) config.e;
                        chestsMap.Add(new ChestItem() {id = propId, num = bean.cnt, portion = bean.range});
                    } else if(config.e is ETeamSkin)
                    {
                        ETeamSkin skinId = (ETeamSkin) config.e;
                        // Skins, teams and scenes are not listed one by one; their weights are
                        // summed into a single summary row per kind, added after the loop.
                        skinP += bean.range;
                    }
                    else if(config.e is ETeamId)
                    {
                        ETeamId teamId = (ETeamId) config.e;
                        teamP += bean.range;
                    }else if(config.e is EScene)
                    {
                        EScene eScene = (EScene) config.e;
                        travelPlanP += bean.range;
                    }
                }

                if (teamP > 0)
                {
                    chestsMap.Add(new ChestItem() {id = EPropId.misc_teams, num = 1, portion = teamP});
                }

                if (skinP > 0)
                {
                    // Only the skin total is rounded. For example, two skin beans with ranges 0.4
                    // and 0.35 give skinP 0.75 and a portion of 1, while team and travel-plan
                    // totals keep their fractions.
                    chestsMap.Add(new ChestItem() {id = EPropId.misc_skins, num = 1, portion = Mathf.Round(skinP)});
                }

                if (travelPlanP > 0)
                {
                    chestsMap.Add(new ChestItem() {id = EPropId.misc_travelPlans, num = 1, portion = travelPlanP});
                }
            }
        }
        
    }

    #endregion

    public List<Sprite> diamondLvSprites = new List<Sprite>();
    public Dictionary<int, Sprite> chargeSpriteDict = new Dictionary<int, Sprite>();
    public int guaranteedRollCount = 20;

    private float _costIconMaxHeight = 24;

    public bool closeCharge = false;
    public bool jumpSign = false;
    public static bool getSkuResult = false;

    #region LeftBtn Action

    private Vector2 randomTime = new Vector2(5, 10);
    private float _randomTime = 0f;
    private readonly List<string> _animationQueue = new List<string>();
    
    #endregion

    #region 钻石充值

    private const string kDiamondShopNotice = "UI/Market/DiamondShopNotice";

    private const string kDiamondShopReplaceNotice = "钻石商店公告";

    #endregion

    /// <summary>
    /// Shows the bird food counter in this page's currency strip; skipped when the page reference
    /// is not assigned.
    /// </summary>
    private void InitBirdFoodPanel()
    {
        if (birdFoodPage)
        {
            List<PropData> props = new List<PropData>
            {
                new PropData(EPropId.misc_birdfood)
            };
            birdFoodPagePropComponent.Init(props);
        }
    }

    /// <summary>
    /// Lazy list of bird food stocks. It is rebuilt only while empty, so a table with no matching
    /// entries is scanned again on every access, and a filled list is kept until the panel is
    /// rebuilt.
    /// </summary>
    public List<FStockItem> birdFoodShopConfig
    {
        get
        {
            if (_birdFoodStocksConfig.Count <= 0)
            {
                InitBirdFoodShopConfig();
            }

            return _birdFoodStocksConfig;
        }
    }

    /// <summary>
    /// Clears and refills the bird food stock list from every "Market" config that passes
    /// CheckBirdFoodConfigValid, keeping table order, which is also the row order.
    /// </summary>
    private void InitBirdFoodShopConfig()
    {
        _birdFoodStocksConfig.Clear();
        List<IServerConfig> marketConfigs = ServerDataTable.GetConfigs("Market");
        foreach (ServerConfig config in marketConfigs)
        {
            if (config == null) continue;
            if (CheckBirdFoodConfigValid(config))
            {
                FStockItem item = new FStockItem(config);

                EMarketId marketId = (EMarketId) config.trigger.e;
                _birdFoodStocksConfig.Add(item);
            }
        }
    }

    /// <summary>
    /// Rejects a config only when a Trigger bean resolves to an EMarketId outside 4000 to 4009
    /// inclusive. For example, 4005 passes and 4010 fails. A config with no EMarketId trigger
    /// passes.
    /// </summary>
    private bool CheckBirdFoodConfigValid(ServerConfig config)
    {
        foreach (var bean in config.beans)
        {
            if (bean.configType == "Trigger")
            {
                var enumConfig = EnumDataTable.instance.Get(bean.tid, bean.key);
                if (enumConfig.e is EMarketId)
                {
                    EMarketId id =(EMarketId) enumConfig.e;
                    if ((int) id < 4000 || (int) id > 4009)
                        return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Opens the bird food page. The existing exchange dialog is hidden first so it cannot stay
    /// over the new list. Each row is then redrawn with current stock counts, because GetStockNum
    /// reads the player's purchase counters at draw time.
    /// </summary>
    public void OpenBirdFoodPage()
    {
        DeactivateAllShopPage();
        HideBirdFoodExchange();
        birdFoodPage.gameObject.SetActive(true);

        pageSelectBtn3.GetComponent<Image>().color = _selectColor;
        pageSelectBtn3.GetComponentInChildren<Text>().color = _selectTextColor;
        scrollListBirdFood.gameObject.SetActive(true);

        // Rows are pooled. All children are hidden, and index i reuses child i or spawns a copy of
        // child 0, so the list needs its template child even when empty.
        scrollListBirdFood.DeactivateAllChild();
        for (int i = 0; i < birdFoodShopConfig.Count; i++)
        {
            if (scrollListBirdFood.childCount <= i)
            {
                GameManager.Instance.Spawn(scrollListBirdFood.GetChild(0).gameObject, scrollListBirdFood);
            }

            FStockItem item = birdFoodShopConfig[i];
            Prop prop = PropManager.GetProp(item.item.id);
            Transform btn = scrollListBirdFood.GetChild(i);
            InitBirdFoodItemDetail(btn, item, prop);
        }
        
        birdFoodPagePropComponent.UpdateComponent();
        AnalyzeManager.MarketPageChange("birdfoodPage");
    }

    /// <summary>
    /// The help button only hides the product list; nothing here shows it again, and
    /// OpenBirdFoodPage re-activates it on the next open.
    /// </summary>
    public void AddBirdFoodCallBack()
    {
        birdFoodPageHelpBtn.onClick.AddListener(() =>
        {
            scrollListBirdFood.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Removes the listeners added for this page, including each row's click handler, so a
    /// destroyed panel leaves no callbacks that capture it.
    /// </summary>
    public void ClearBirdFoodListener()
    {
        birdFoodPageHelpBtn?.onClick.RemoveAllListeners();
        for (int i = 0; i < scrollListBirdFood.childCount; i++)
        {
            var child = scrollListBirdFood.GetChild(i);
            child.GetComponent<Button>()?.onClick?.RemoveAllListeners();
        }

        bgCloseBtn0?.onClick.RemoveAllListeners();
        bgConfirmBtn0?.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// Remaining purchases for a stock are maxExchange minus the player's counter for its market
    /// id, floored at zero. For example, limit 5 and 3 used gives 2, and 7 used gives 0. A null
    /// stock, or a negative limit, also yields 0.
    /// </summary>
    public int GetStockNum(FStockItem stock)
    {
        if (stock != null)
        {
            int limit = stock.maxExchange;
            int used = SdkManager.Player.GetValue<EMarketId>(stock.marketId);
            return Math.Max(limit - used, 0);
        }
        return 0;
    }

    /// <summary>
    /// Fills one stock row. Child 4 is the reward icon, 2 the title, 5 the cost group, 6 the free
    /// marker and 3 the remaining-stock text. The click handler is replaced rather than added, so
    /// reopening the page does not stack handlers.
    /// </summary>
    public void InitBirdFoodItemDetail(Transform btn, FStockItem stock, Prop prop)
    {
        if (!btn) return;
        var item = btn.GetChild(4).GetComponent<ObjectItem>();
        item.SetData(stock.item.id, stock.item.num, ObjectItem.ObjectItemStyle.Reward);
        // A non-empty ovrdTitle from the config wins over the prop's translated name.
        btn.GetChild(2).GetComponent<Text>().text = !string.IsNullOrEmpty(stock.ovrdTitle) ? stock.ovrdTitle : prop.GetTranslatedName();
        
        SetCostSprite(btn.GetChild(5).GetComponentInChildren<Image>(true), PropManager.GetProp(stock.price.id).Image, _costIconMaxHeight);
        btn.GetChild(5).GetComponentInChildren<Text>(true).text = stock.price.num.ToString();
        btn.GetChild(5).gameObject.SetActive(stock.price.num > 0);
        btn.GetChild(6).gameObject.SetActive(stock.price.num <= 0);

        btn.GetChild(3).GetComponent<Text>().text = string.Format(Lang.T(kBirdFoodStockDesc, kBirdFoodStockDescReplace), GetStockNum(stock));
        btn.gameObject.SetActive(true);
        btn.GetComponent<Button>().onClick?.RemoveAllListeners();
        btn.GetComponent<Button>().onClick?.AddListener(() =>
        {
            btn.DOPunchScale(Vector3.one * 0.1f, 0.1f, 10, 1).SetUpdate(true).OnComplete(() =>
            {
                btn.localScale = Vector3.one;
            });
            // A free stock skips the dialog and buys one unit right away. The reward panel is
            // opened directly from the stock's own item and count, not from the server result.
            if (stock.price.num <= 0)
            {
                var request = new ItemOperateRequest("freeChest");
                SdkManager.MarketBuy(request, stock.marketId, 1).Subscribe(result =>
                {
                    if (!result.IsOk())
                    {
                        DialogController.ShowLostConnectRetryDialog();
                        return;
                    }
                    AnalyzeManager.MarketExchange("birdfoodPage", stock.item.id, stock.item.num, stock.price.id, stock.price.num);
                    
                    UIManager.Instance.UIItemDisplayPanel.SetActive(true, new Dictionary<EPropId, int> {{stock.item.id, stock.item.num}});
                    Buy();
                });
                return;
            }
            // For a paid stock, the dialog maximum is the smaller of stock left and affordable
            // units. For example, owning 250 with price 100 and 5 left gives min(5, 2) = 2.
            int exChangeMax = GetStockNum(stock);
            if (exChangeMax > 0)
            {
                int own = SdkManager.Player.GetValue<EPropId>(stock.price.id);
                int needCost = stock.price.num;
                if (needCost > own)
                {
                    CantExchangeHandle(btn, 1);
                    return;
                }
                int canBuy = needCost == 0 ? 999 : own / needCost ;
                ShowBirdFoodExchange(stock, prop, Mathf.Min(exChangeMax, canBuy));
            }
            else
            {
                CantExchangeHandle(btn, 2);
                return;
            }
        });

    }

    /// <summary>
    /// Error feedback for a row: the row shakes, and with type 1 (cannot afford) the cost text
    /// flashes red and the bird food entry in the currency strip is locked. With type 2 (out of
    /// stock) the remaining-stock text flashes red.
    /// </summary>
    private void CantExchangeHandle(Transform btn, int type)
    {
            float time = 0.5f;
            // Completing running tweens on the row first keeps repeated taps from stacking
            // rotations and resets any punch scale.
            DOTween.Kill(btn, true);
            btn.DOShakeRotation(time, 20, 10, 90).SetUpdate(true);
            switch (type)
            {
                case 1:
                    // 有可能为钻石
                    Text costText = btn.GetChild(5).GetComponentInChildren<Text>();
                    if (costText)
                    {
                        DOTween.Kill(costText, true);
                        costText.color = Color.red;
                        costText.DOColor(Color.white, time).SetUpdate(true);
                    }
                    birdFoodPagePropComponent.ItemLockHandle(EPropId.misc_birdfood);
                    break;
                case 2:
                    Text exchangeText = btn.GetChild(3).GetComponentInChildren<Text>();
                    if (exchangeText)
                    {
                        DOTween.Kill(exchangeText, true);
                        exchangeText.color = Color.red;
                        exchangeText.DOColor(Color.white, time).SetUpdate(true);
                    }
                    break;
            }
            
    }
    private void HideBirdFoodExchange()
    {
        birdFoodPageExchange.gameObject.SetActive(false);
    }

    /// <summary>
    /// Opens the quantity dialog. MultipleCmp is limited to maxExchange, and its change callback
    /// rewrites both totals. For example, item 10 and price 5 at value 3 show "30" and "15 / own".
    /// The owned amount is read once when the dialog opens.
    /// </summary>
    private void ShowBirdFoodExchange(FStockItem stock, Prop prop, int maxExchange)
    {
        var buyItem = birdFoodPageExchange.GetChild(0).GetChild(7);
        var paySkuPanel = birdFoodPageExchange.GetChild(0).GetChild(8);
        var costText = paySkuPanel.GetComponent<Text>();
        var buyText = buyItem.GetChild(1).GetComponent<Text>();

        int own = SdkManager.Player.GetValue<EPropId>(stock.price.id);
        MultipleCmp mcp =
            birdFoodPageExchange.GetChild(0).GetChild(6).GetComponent<MultipleCmp>();
        mcp.Init(maxExchange, () =>
        {
            buyText.text = $"{stock.item.num * mcp.value}";
            costText.text = $"{stock.price.num * mcp.value} / {own}";
        });

        if (!birdFoodPageExchange.gameObject.activeInHierarchy)
        {
            birdFoodPageExchange.gameObject.SetActive(true);
        }

        SetCostSprite(buyItem.GetChild(0).GetComponent<Image>(), PropManager.GetProp(stock.item.id).Image, 20);
        SetCostSprite(paySkuPanel.GetChild(0).GetComponent<Image>(), PropManager.GetProp(stock.price.id).Image, 20);
        buyText.text = $"{stock.item.num * mcp.value}";
        costText.text = $"{stock.price.num * mcp.value} / {own}";
        // Both buttons are cleared before adding, so only the latest stock is bought when the
        // dialog is reused for another row.
        bgCloseBtn0.onClick.RemoveAllListeners();
        bgConfirmBtn0.onClick.RemoveAllListeners();

        bgCloseBtn0.onClick.AddListener(HideBirdFoodExchange);
        bgConfirmBtn0.onClick.AddListener(() =>
        {
            HideBirdFoodExchange();
            // The dialog closes before the check, so confirming with a zero quantity just closes
            // it without a request.
            if (mcp.value <= 0)
                return;
            ExchangeHandle(stock.marketId, "birdfoodExchange", mcp.value,
                () =>
                {
                    UpdateBirdFoodStockNum();
                    AnalyzeManager.MarketExchange("birdfoodPage", stock.item.id, stock.item.num, stock.price.id, stock.price.num);
                });
        });
    }

    /// <summary>
    /// Refreshes only the remaining-stock texts after an exchange. It walks every child, shown or
    /// not, and indexes the stock list by child index.
    /// </summary>
    private void UpdateBirdFoodStockNum()
    {
        for (int i = 0; i < scrollListBirdFood.childCount; i++)
        {
            FStockItem item = birdFoodShopConfig[i];
            Prop prop = PropManager.GetProp(item.item.id);
            scrollListBirdFood.GetChild(i).GetChild(3).GetComponent<Text>().text = string.Format(Lang.T(kBirdFoodStockDesc, kBirdFoodStockDescReplace), GetStockNum(item));
        }
    }

    /// <summary>
    /// Shows token and diamond counters on the charge page's currency strip when the page exists.
    /// </summary>
    private void InitChargePanel()
    {
        if (chargePage)
        {
            List<PropData> props = new List<PropData>
            {
                new PropData(EPropId.misc_token),
                new PropData(EPropId.misc_diamond)
            };
            chargePagePropComponent.Init(props);
        }
    }

    /// <summary>
    /// Shape of a SKU's Item_config JSON: count of the reward, product id shared by related SKUs,
    /// and propId written as two numbers joined by an underscore.
    /// </summary>
    public struct ChargeItemConfig
    {
        public int count;
        public string productId;
        public string propId;
    }

    /// <summary>
    /// One charge row built from a store SKU. Its rewards come from the "MarketCharge" server table
    /// entry whose trigger matches the market id encoded in the SKU's Item_config.
    /// </summary>
    public struct ChargeItem
    {
        public int count;
        public List<RewardItem> rewards;
        public EMarketId marketId;
        public SKU sku;

        /// <summary>
        /// Shown item for the row: the first reward, or none when the table gave no rewards.
        /// </summary>
        public EPropId propId
        {
            get
            {
                if (rewards == null || rewards.Count <= 0) return EPropId.none;
                return rewards.First().id;
            }
        }

        /// <summary>
        /// Decodes Item_config. A propId such as "7_12" is split and looked up as
        /// EnumDataTable.Get(7, 12) to obtain the market id; int.Parse throws when either part is
        /// not a number. With fewer than two parts the default market id is kept.
        /// </summary>
        public ChargeItem(SKU sku)
        {
            this.sku = sku;
            rewards = new List<RewardItem>();
            count = 0;
            marketId = EMarketId.rmb2token_gp_0;

            ChargeItemConfig itemConfig = JsonConvert.DeserializeObject<ChargeItemConfig>(sku.Item_config);
            count = itemConfig.count;
            string[] propIdInfo = itemConfig.propId.Split("_");
            if (propIdInfo.Length >= 2)
            {
                marketId = (EMarketId) EnumDataTable.instance.Get(int.Parse(propIdInfo[0]), int.Parse(propIdInfo[1])).e;
            }
            // Every "MarketCharge" config with the same trigger contributes its EPropId reward
            // beans, in table order; the first one becomes propId.
            List<IServerConfig> marketChargeConfigs = ServerDataTable.GetConfigs("MarketCharge");
            foreach (ServerConfig serverConfig in marketChargeConfigs)
            {
                if ((EMarketId) serverConfig.trigger.e != marketId) continue;
                foreach (var bean in serverConfig.beans)
                {
                    if (bean.configType == "Reward")
                    {
                        var config = EnumDataTable.instance.Get(bean.tid, bean.key);

                        if (config.e is EPropId)
                        {
                            EPropId propId = (EPropId) config.e;
                            rewards.Add(new RewardItem() {id = propId, num = bean.cnt});
                        }
                    }
                }
            }
        }
    }

    public enum EPayResult
    {
        Success,
        Failed,
        Cancel
    }

    /// <summary>
    /// Collects the Sku_id of every finished order, skipping entries without an order.
    /// UpdateSKUList then checks SKU Ids against this list.
    /// </summary>
    private List<Guid> GetClaimedOrderIdList(List<ClientOrder> orders)
    {
        _tempOrderList.Clear();
        foreach (ClientOrder clientOrder in orders)
        {
            if (clientOrder.Order != null && clientOrder.Order.Status == OrderStatus.Finished)
            {
                _tempOrderList.Add(clientOrder.Order.Sku_id);
            }
        }
        return _tempOrderList;
    }

    /// <summary>
    /// Fetches the store SKUs and the player's orders, then rebuilds chargeStocks and redraws. It
    /// is async void and runs from Awake and after free purchases, so the page can show before it
    /// completes. If either fetch returns nothing, the lists are left cleared and the page is not
    /// redrawn.
    /// </summary>
    private async void UpdateSKUList()
    {
        if (SdkManager.BlockPayment()) return;
        var skuLis = await SdkManager.ListSku().Take(1).ToTask(); // the cached list stays open
        var ordersResult = await SdkManager.ListOrder().ToTask();
        _productToIdDict.Clear();
        _productToNumDict.Clear();
        chargeStocks.Clear();

        if (skuLis == null || ordersResult == null || skuLis.Data == null)
        {
            return;
        }

        List<Guid> claimedOrderIdList = GetClaimedOrderIdList(ordersResult.Data);

        // First pass over the unsorted list: record which product ids already have a finished
        // purchase, and count the SKUs per product id.
        for(int i = 0; i < skuLis.Data.Count; i++)
        {
            var marketId = skuLis.Data[i];
            var item = JsonConvert.DeserializeObject<ChargeItemConfig>(marketId.Item_config);
            if (claimedOrderIdList.IndexOf(marketId.Id) >= 0)
            { 
                _productToIdDict[item.productId] = marketId.Id;
            }
            _productToNumDict.AddOrPlus(item.productId, 1);
        }

        // Rows appear cheapest first; the comparer subtracts the prices.
        skuLis.Data.Sort((a, b) => a.Price - b.Price);

        foreach (var sku in skuLis.Data)
        {
            if (sku == null) continue; 
            var item = JsonConvert.DeserializeObject<ChargeItemConfig>(sku.Item_config);
            // Filter: a Repeatable SKU whose product was already bought is dropped, and a
            // Migrating SKU is dropped while its product is unbought and shares its id with
            // another SKU. For example, product P has Repeatable R and Migrating M. Before any
            // purchase only R is listed; once R has a finished order only M is listed.
            if (!_productToIdDict.ContainsKey(item.productId) || sku.Type != SKUType.Repeatable)
            {
                if (sku.Type != SKUType.Migrating || _productToIdDict.ContainsKey(item.productId) || _productToNumDict[item.productId] <= 1)
                {
                    chargeStocks.Add(new ChargeItem(sku));
                }
            }
        }
        RefreshItems();
    }

    /// <summary>
    /// Lays out the charge rows from the current chargeStocks without fetching; OpenChargePage
    /// calls it on each open.
    /// </summary>
    private void RefreshItems()
    {
        scrollListTsfTsf1.gameObject.SetActive(true);
        scrollListTsfTsf1.DeactivateAllChild();
        if (chargeStocks.Count == 0)
        {
            // With no SKU rows the panel marks its data invalid and deserializes the JSON list on
            // the next line into chargeStocks, so the loop below still has rows to lay out.
            _validData = false;
            string model = "[{\"count\":1,\"rewards\":[{\"id\":342,\"num\":5}],\"sku\":{\"id\":\"80e6ef8b-279c-4680-a2e6-baefc1ef268f\",\"type\":1,\"name\":\"25_3000\",\"desc\":\"25_3000\",\"price\":99,\"loc_price\":\"\",\"item_config\":\"{\\\"count\\\": 1, \\\"productId\\\": \\\"com.braronia.birdcamp.gp.25_3000\\\", \\\"propId\\\": \\\"25_3000\\\"}\",\"pay_type\":6},\"marketId\":3000,\"propId\":342},{\"count\":1,\"rewards\":[{\"id\":342,\"num\":10},{\"id\":190,\"num\":40}],\"sku\":{\"id\":\"5d5cb63d-cfc3-4024-a380-797fb38cbc11\",\"type\":1,\"name\":\"25_3001\",\"desc\":\"25_3001\",\"price\":199,\"loc_price\":\"\",\"item_config\":\"{\\\"count\\\": 1, \\\"productId\\\": \\\"com.braronia.birdcamp.gp.25_3001\\\", \\\"propId\\\": \\\"25_3001\\\"}\",\"pay_type\":6},\"marketId\":3001,\"propId\":342},{\"count\":1,\"rewards\":[{\"id\":342,\"num\":25},{\"id\":190,\"num\":120}],\"sku\":{\"id\":\"b670ffc4-5274-4b72-b85c-b1e52d67997d\",\"type\":1,\"name\":\"25_3002\",\"desc\":\"25_3002\",\"price\":499,\"loc_price\":\"\",\"item_config\":\"{\\\"count\\\": 1, \\\"productId\\\": \\\"com.braronia.birdcamp.gp.25_3002\\\", \\\"propId\\\": \\\"25_3002\\\"}\",\"pay_type\":6},\"marketId\":3002,\"propId\":342},{\"count\":1,\"rewards\":[{\"id\":342,\"num\":50},{\"id\":190,\"num\":360}],\"sku\":{\"id\":\"e1ed4a41-7014-463a-9cda-9e21c2467a61\",\"type\":1,\"name\":\"25_3003\",\"desc\":\"25_3003\",\"price\":999,\"loc_price\":\"\",\"item_config\":\"{\\\"count\\\": 1, \\\"productId\\\": \\\"com.braronia.birdcamp.gp.25_3003\\\", \\\"propId\\\": \\\"25_3003\\\"}\",\"pay_type\":6},\"marketId\":3003,\"propId\":342}]";
            chargeStocks = JsonConvert.DeserializeObject<List<ChargeItem>>(model);
        }

        for (int i = 0; i < chargeStocks.Count; i++)
        {
            if (scrollListTsfTsf1.childCount <= i)
            {
                GameManager.Instance.Spawn(scrollListTsfTsf1.GetChild(0).gameObject, scrollListTsfTsf1);
            }

            ChargeItem item = chargeStocks[i];
            Prop prop = PropManager.GetProp(item.propId);
            Transform btn = scrollListTsfTsf1.GetChild(i);
            // A row whose first reward has no Prop is skipped and stays hidden from the earlier
            // deactivation, but it still occupies its index.
            if (prop)
            {
                InitItemDetail(btn, item, prop);
            }
        }

        //临时隐藏充值折扣
        gameObjectBgsTsfTsfTsfTsfTsf4.GetChild(4).gameObject.SetActive(false);
    }


    /// <summary>
    /// Opens the charge page by redrawing the last fetched SKU rows; it does not fetch again, that
    /// happens in UpdateSKUList.
    /// </summary>
    public void OpenChargePage()
    {
        DeactivateAllShopPage();
        HideChargeExchange();
        RefreshItems();

        chargePage.gameObject.SetActive(true);

        pageSelectBtn2.GetComponent<Image>().color = _selectColor;
        pageSelectBtn2.GetComponentInChildren<Text>().color = _selectTextColor;

        chargePagePropComponent.UpdateComponent();
        AnalyzeManager.MarketPageChange("chargePage");
    }

    /// <summary>
    /// The help button hides the charge list, and the probability button opens the shared notice
    /// page in mode 1.
    /// </summary>
    public void AddChargeCallBack()
    {
        chargePageHelpBtn.onClick.AddListener(() =>
        {
            scrollListTsfTsf1.gameObject.SetActive(false);
        });
        bgsProbabilityBtn1.onClick.AddListener(() =>
        {
            noticePageUIMarketNotice.Startup(1);
        });
    }

#region 商品工具

    /// <summary>
    /// Repeatable SKUs get the first-charge badge; after their first purchase UpdateSKUList stops
    /// listing them.
    /// </summary>
    bool CheckStockFirstCharge(ChargeItem stock)
    {
        return stock.sku.Type == SKUType.Repeatable;
    }
    /// <summary>
    /// 限时礼包，需要倒计时
    /// </summary>
    /// <param name="stock"></param>
    /// <returns></returns>
    bool CheckStockLimitTime(FStockItem stock)
    {
        return !string.IsNullOrEmpty(stock.sellEndTime) && stock.vSellEndTime > NtpEx.UtcNow;
    }
    /// <summary>
    /// 打折礼包
    /// </summary>
    /// <param name="stock"></param>
    /// <returns></returns>
    bool CheckDiscount(FStockItem stock)
    {
        return stock.originPrice != null;
    }

#endregion

#region 充值

    private void ChargePanelUpdate()
    {
    }

    /// <summary>
    /// Fills one charge row. Child 1 is the reward icon, 2 the title, 3 the price, 4 the free
    /// marker, 5 the discount, 6 the first-charge badge, 7 the time-limit mark and 8 the
    /// extra-reward label. The icon uses a sprite keyed by the market id number in chargeSpriteDict
    /// when one exists, otherwise the prop image.
    /// </summary>
    public void InitItemDetail(Transform btn, ChargeItem stock, Prop prop)
    {
        if (!btn) return;
        ObjectItem objItem = btn.GetChild(1).GetComponent<ObjectItem>();
        objItem.SetData(stock.propId, stock.count, ObjectItem.ObjectItemStyle.Gift);
        objItem.SetRewardSprite(chargeSpriteDict.ContainsKey((int)stock.marketId) ? chargeSpriteDict[(int)stock.marketId] : prop.Image, 56);

        // With a SKU name present the title becomes the first reward's name and amount, such as
        // "Name x5"; otherwise the prop name.
        btn.GetChild(2).GetComponent<Text>().text =
            !string.IsNullOrEmpty(stock.sku.Name)
                ? $"{DetailUtils.Name(stock.rewards.First().id)} x{stock.rewards.First().num}"
                : prop.GetTranslatedName();
        bool isFreeStock = stock.sku.Price > 0;
        btn.GetChild(3).gameObject.SetActive(isFreeStock);
        btn.GetChild(4).gameObject.SetActive(!isFreeStock);

        // Discount and time-limit flags are fixed to false here, so the discount and time-limit
        // children stay hidden and the localized store price, or "---" when it is empty, is always
        // shown.
        bool discountSign = false;
        btn.GetChild(5).gameObject.SetActive(discountSign);
        if (!discountSign)
        {
            btn.GetChild(3).GetComponentInChildren<Text>(true).text = string.IsNullOrEmpty(stock.sku.Loc_price) ? "---" : stock.sku.Loc_price;
            btn.GetChild(3).gameObject.SetActive(true);
        }

        bool timeLimitSign = false;
        btn.gameObject.SetActive(true);
        btn.GetChild(7).gameObject.SetActive((timeLimitSign && discountSign));
        var firstSignImg = btn.GetChild(6).gameObject;
        bool firstToken = CheckStockFirstCharge(stock);
        firstSignImg.SetActive(firstToken);
        if (firstToken)
        {
            firstSignImg.GetComponentInChildren<Text>(true).text = Lang.T(kChargeFirst, kChargeReplaceFirst);
        }

        GameObject extraObj = btn.GetChild(8).gameObject;
        var extraRewardSign = stock.rewards.Count > 1;
        extraObj.SetActive(extraRewardSign);
        // A second reward becomes the extra label. Literal backslash-n sequences in the translated
        // template are turned into line breaks before formatting, for example giving "extra" on
        // one line and "+Name x40" on the next.
        if (stock.rewards.Count > 1)
        {
            string extraRewardName = PropManager.GetProp(stock.rewards[1].id).GetTranslatedName();
            int extraRewardNum = stock.rewards[1].num;
            extraObj.GetComponentInChildren<Text>(true).text =
                 string.Format(Lang.T(kChargeExtraReward, kChargeExtraRewardDesc).Replace("\\n", "\n"), extraRewardName, extraRewardNum);
        }

        btn.GetComponent<Button>().onClick?.RemoveAllListeners();
        btn.GetComponent<Button>().onClick?.AddListener(() =>
        {
            btn.DOPunchScale(Vector3.one * 0.1f, 0.1f, 10, 1).SetUpdate(true).OnComplete(() =>
            {
                btn.localScale = Vector3.one;
            });
            // A zero-price SKU is paid at once without the confirm dialog. After success the SKU
            // list is fetched again, so the filter in UpdateSKUList can swap the row.
            if (stock.sku.Price <= 0)
            {
                Pay(stock.sku,  () =>
                {
                    Buy();
                    UpdateSKUList();
                });
                return;
            }
            ShowChargeExchange(stock, prop);
        });
    }

    private void HideChargeExchange()
    {
        chargePageExchange.gameObject.SetActive(false);
    }

    /// <summary>
    /// Confirm dialog for a paid SKU. It opens only when the store supplied a localized price
    /// string. The description joins all rewards with "+", for example "A x10+B x40".
    /// </summary>
    private void ShowChargeExchange(ChargeItem stock, Prop prop)
    {
        if (string.IsNullOrEmpty(stock.sku.Loc_price)) return;

        if (!chargePageExchange.gameObject.activeInHierarchy)
        {
            chargePageExchange.gameObject.SetActive(true);
        }

        bgCloseBtn.onClick.RemoveAllListeners();
        bgConfirmBtn.onClick.RemoveAllListeners();
        bgObjectItem.SetData(stock.propId, stock.count, ObjectItem.ObjectItemStyle.Gift);
        bgObjectItem.SetRewardSprite(chargeSpriteDict.ContainsKey((int)stock.marketId) ? chargeSpriteDict[(int)stock.marketId] : prop.Image, 56);
        confirmText1.text = string.Format(Lang.T(kChargeBuy, kChargeBuyReplace), stock.sku.Loc_price);
        bgDescTxt0.text = string.Join("+", stock.rewards.Select(t => string.Format("{0} x{1}", DetailUtils.Name(t.id), t.num)));

        bgCloseBtn.onClick.AddListener(HideChargeExchange);
        // On successful delivery the dialog is hidden and badges refreshed. Analytics records the
        // first reward with no cost item, since the price is in real money.
        bgConfirmBtn.onClick.AddListener(() =>
        {
            Pay(stock.sku, () =>
            {
                Buy();
                HideChargeExchange();
                UpdateFirstSign();
                AnalyzeManager.MarketExchange("chargePage", stock.propId, stock.count, EPropId.none, 0);
            });
        });
    }

    /// <summary>
    /// Pays for the first listed SKU with a no-op success callback.
    /// </summary>
    public async void PayTest()
    {
        var skuLis = await SdkManager.ListSku().Take(1).ToTask(); // the cached list stays open
        if (skuLis.Data.Count > 0)
        {
            Pay(skuLis.Data[0],() => {});
        }
    }

    /// <summary>
    /// Pays for one unit of the SKU; a null SKU only logs an error.
    /// </summary>
    public void Pay(SKU sku, Action successCallback)
    {
        if (sku != null)
        {
            Builtin.Log.Debugger.Info($"找到了对应的{sku.Id}");
            SendPayRequest(sku, 1, successCallback);
        }
        else
        {
            Builtin.Log.Debugger.Error("没有配置SKU");
        }
    }

    /// <summary>
    /// Starts a store purchase for cnt units. The local DoPay builds an AdvancedRequest that
    /// attaches to the paid-items callback while waiting and detaches afterwards. It sends
    /// Purchase, classifies the result with CheckPurchaseResult and then asks for paid-item
    /// notification. On delivery it runs successCallback; on failure it shows a dialog telling the
    /// player to restart if already charged.
    /// </summary>
    public void SendPayRequest(SKU sku, int cnt, Action successCallback)
    {
        void DoPay()
        {
            new AdvancedRequest(
                    listener => BraroNiaServiceExtension.onPayItemsCallback += listener,
                    listener => BraroNiaServiceExtension.onPayItemsCallback -= listener, 1)
                .SendRequest<IResult<Order, Failure<PurchaseErrorKind>>, NotifyPaidItemsResponse>(
                    SdkManager.Purchase(sku, cnt),
                    CheckPurchaseResult,
                    SdkManager.NotifyPaidItems(3, 2f, true),
                    result =>
                    {
                        Builtin.Log.Debugger.Info("发货成功");
                        successCallback?.Invoke();
                    },
                    () =>
                    {
                        Builtin.Log.Debugger.Info("发货失败");
                        DialogController.instance.ShowDialog(Lang.T("Common/OperateError", "操作失败"),
                            Lang.T("Common/MarketChargeError", "发货失败，请稍后重试，如已支付，请重启游戏后查看。"),
                            Lang.T("Common/Yes", "好的"), "");
                    },
                    10f);
        }

        // Guest accounts that are not bound first get a warning that the purchase record would be
        // lost; the dialog offers binding or paying directly, and only the second choice reaches
        // DoPay.
        if (SdkManager.IsGuestLogin() && !SdkManager.IsGuestBind())
        {
            DialogController.instance.ShowDialog(Lang.T("UI/Market/GuestChargeTipsTitle", "购买提示"),
                Lang.T("UI/Market/GuestChargeTipsInfo", "尚未进行账号绑定，卸载后充值记录将会丢失，无法找回"),
                Lang.T("UI/Market/GuestChargeToBind", "前去绑定"),
                Lang.T("UI/Market/PayDirectly", "直接支付"),
                false, false, false, SdkManager.GuestBind, DoPay);
            return;
        }
        DoPay();
    }

    /// <summary>
    /// Maps the store result to the request's next step. An InvalidOrderState failure means the
    /// order is already past payment, so the request should try to claim it. Any other failure
    /// counts as a cancel. A success is confirmed with the SDK and then normally waits for the
    /// server's delivery notification.
    /// </summary>
    private static AdvancedRequest.CheckType CheckPurchaseResult(IResult<Order, Failure<PurchaseErrorKind>> result)
    {
        if (!result.IsOk())
        {
            Failure<PurchaseErrorKind> failure = result.Error;
            bool alreadyConfirmed = failure != null && failure.Error == PurchaseErrorKind.InvalidOrderState;
            if (alreadyConfirmed)
            {
                Builtin.Log.Debugger.Info($"订单已经确认：{result.Error?.Error}");
                return AdvancedRequest.CheckType.FailedThenTryClaim;
            }
            Builtin.Log.Debugger.Info($"支付取消：{result.Error?.Error}");
            return AdvancedRequest.CheckType.Cancel;
        }

        Builtin.Log.Debugger.Info("支付成功 准备确认订单");
        SdkManager.ConfirmOrder(result.Unwrap());
        if (SdkManager.IsGooglePlay() && SdkManager.IsiOS())
        {
            Builtin.Log.Debugger.Info("谷歌和iOS支付 并没有服务器通知");
            return AdvancedRequest.CheckType.FailedThenTryClaim;
        }
        Builtin.Log.Debugger.Info("等待服务器通知");
        return AdvancedRequest.CheckType.WaitClaimNotify;
    }
    
    /// <summary>
    /// Re-evaluates the badge on Repeatable rows after a purchase. The loop is bounded by the
    /// smaller of the row and stock counts so neither list is read past its end.
    /// </summary>
    private void UpdateFirstSign()
    {
        int count = Mathf.Min(scrollListTsfTsf1.childCount, chargeStocks.Count);
        for (int i = 0; i < count; i++)
        {
            ChargeItem item = chargeStocks[i];
            Transform btn = scrollListTsfTsf1.GetChild(i);
            if (!btn) continue;
            if (item.sku.Type == SKUType.Repeatable)
            {
                bool firstChargeSign = CheckStockFirstCharge(item);
                btn.GetChild(7).gameObject.SetActive(firstChargeSign);
            }
        }
    }

    /// <summary>
    /// Removes every listener set up by the charge page, including per-row click handlers.
    /// </summary>
    public void ClearChargeListener()
    {
        chargePageHelpBtn?.onClick.RemoveAllListeners();
        bgsProbabilityBtn1?.onClick.RemoveAllListeners();
        for (int i = 0; i < scrollListTsfTsf1.childCount; i++)
        {
            var child = scrollListTsfTsf1.GetChild(i);
            child.GetComponent<Button>()?.onClick?.RemoveAllListeners();
        }

        bgCloseBtn?.onClick.RemoveAllListeners();
        bgConfirmBtn?.onClick.RemoveAllListeners();
    }

#endregion

#region 开宝箱

    /// <summary>
    /// Returns the Spine graphic of the box at index in the chest scroll view's first child, or
    /// null when the index is past the last box.
    /// </summary>
    public SkeletonGraphic GetBoxMovieByIndex(int index)
    {
        Transform boxList = gameObjectScrollViewUIMarketBoxScrollView.transform.GetChild(0);
        if (boxList.childCount <= index)
        {
            return null;
        }

        Transform box = boxList.GetChild(index);
        if (box)
        {
            return box.GetComponent<UIMarketBox>().graphic;
        }
        return null;
    }

    /// <summary>
    /// Plays idle once, without looping, on the given graphic; the index argument is not used.
    /// </summary>
    public void PlayBoxIdle(int index, SkeletonGraphic boxMovie)
    {
        if (boxMovie)
        {
            PlayBoxMovie(boxMovie, _boxIdle, () => { });
        }
    }

    /// <summary>
    /// Runs the chest-opening animation. Both roll buttons are disabled until the caller's callback
    /// turns them back on. The selected box is hidden and a shared show graphic takes its skin and
    /// position, then slides to local (0, -70) while the mask blocks input.
    /// </summary>
    public void PlayBoxOpen(int index, string openMovie, Action callBack)
    {
        chestOpenPageOneTimeBtn.interactable = false;
        chestOpenPageTenTimeBtn.interactable = false;
        SkeletonGraphic boxMovie = GetBoxMovieByIndex(index);
        if (boxMovie)
        {
            boxMovie.gameObject.SetActive(false);
            boxShowShowMovieSg.Skeleton.SetSkin(boxMovie.Skeleton.Skin);
            Transform showRoot = boxShowShowMovieSg.transform.parent;
            showRoot.position = boxMovie.transform.position;
            DOTween.Kill(showRoot, true);
            showRoot.gameObject.SetActive(true);
            showRoot.DOLocalMove(new Vector3(0, -70, 0), 0.3f).SetUpdate(true);
            chestOpenPageBoxMask.gameObject.SetActive(true);
            // When the open animation finishes, the show graphic returns to idle and is parked far
            // above the screen, at y 9999, instead of being deactivated, so it can be reused for
            // the next roll.
            PlayBoxMovie(boxShowShowMovieSg, openMovie, () =>
            {
                PlayBoxIdle(index, boxShowShowMovieSg);
                showRoot.position = new Vector3(0, 9999, 0);
                callBack?.Invoke();
            });
        }
    }

    /// <summary>
    /// Plays a non-looping animation on track 0 and runs callBack when it completes. callBack is
    /// invoked without a null check, and nothing runs if the graphic is missing.
    /// </summary>
    public void PlayBoxMovie(SkeletonGraphic graphic, string animationName, Action callBack)
    {
        if (graphic)
        {
            graphic.AnimationState.SetAnimation(0, animationName, false).Complete += _ =>
            {
                callBack.Invoke();
            };
        }
    }

    /// <summary>
    /// Starts on the small chest with its probability list and a diamond counter. B-test builds
    /// hide the probability button.
    /// </summary>
    public void InitChestPanel()
    {
        ShowChestContent(0);
        _selectBoxIndex = 0;
        List<PropData> props = new List<PropData>
        {
            new PropData(EPropId.misc_diamond)
        };
        chestOpenPagePropComponent.Init(props);
        if (SdkManager.IsBTest())
        {
            chestOpenPageProbabilityBtn.gameObject.SetActive(false);
        }
    }

    public void AddChestCallBack()
    {
        chestOpenPageProbabilityBtn.onClick.AddListener(ShowChestNoticeByTable);
        chestOpenPageOneTimeBtn?.onClick.AddListener(() =>
        {
            LuckyRoll(_currentType, 1);
        });
        // Ten-roll button count: with more than ten chests, or one or none, it asks for ten, which
        // leads to the buy dialog when too few are owned. With 2 to 10 chests it opens exactly the
        // owned amount; for example, owning 4 opens 4.
        chestOpenPageTenTimeBtn?.onClick.AddListener(() =>
        {
            int rollCount = 10;
            EPropId chestId = _currentType == 0 ? EPropId.misc_chest_s
                : _currentType == 1 ? EPropId.misc_chest_m : EPropId.misc_chest_l;
            int own = SdkManager.Player.GetValue<EPropId>(chestId);
            if (own > 10 || own <= 1)
            {
                rollCount = 10;
            }
            else
            {
                rollCount = own;
            }
            LuckyRoll(_currentType, rollCount);
        });
        // Scroll selection and chest-count events keep the selected box, tip and counters current;
        // ClearChestListener removes the event subscription.
        gameObjectScrollViewUIMarketBoxScrollView.OnSelectionChanged(BoxGrpAnimationHandle);
        GameEvent.AddEventListener<Dictionary<object, int>>(EventIds.event_chestChange, UpdateBoxStatus);
    }

    /// <summary>
    /// Shows the notice with the public chest lists, whereas ShowChestNoticeByTable, used by the
    /// probability button, passes the lists built from the server table.
    /// </summary>
    public void ShowChestNotice()
    {
        noticePageUIMarketNotice.chestL = chestL;
        noticePageUIMarketNotice.chestM = chestM;
        noticePageUIMarketNotice.chestS = chestS;
        noticePageUIMarketNotice.currentType = _currentType;
        noticePageUIMarketNotice.Startup(0);
    }

    public void ShowChestNoticeByTable()
    {
        noticePageUIMarketNotice.chestL = chestLSource;
        noticePageUIMarketNotice.chestM = chestMSource;
        noticePageUIMarketNotice.chestS = chestSSource;
        noticePageUIMarketNotice.currentType = _currentType;
        noticePageUIMarketNotice.Startup(0);
    }

    /// <summary>
    /// Item display events: showing the reward hides the box mask, and hiding it returns all three
    /// boxes to visible idle after an open.
    /// </summary>
    public void OnItemDisplayShow()
    {
        chestOpenPageBoxMask.gameObject.SetActive(false);
    }

    public void OnItemDisplayHide()
    {
        ShowBoxMovieByIndex(0);
        ShowBoxMovieByIndex(1);
        ShowBoxMovieByIndex(2);
    }

    private void ShowBoxMovieByIndex(int index)
    {
        SkeletonGraphic boxMovie = GetBoxMovieByIndex(index);
        if (boxMovie)
        {
            boxMovie.gameObject.SetActive(true);
            boxMovie.AnimationState.SetAnimation(0, "idle", false);
        }
    }

    /// <summary>
    /// Selecting another box hides both arrows and redraws the tip and contents for the new index.
    /// </summary>
    private void BoxGrpAnimationHandle(int index)
    {
        _selectBoxIndex = index;
        arrowsArrowLeftBtn.gameObject.SetActive(false);
        arrowsArrowRightBtn.gameObject.SetActive(false);
        UpdateTipContent();
        ShowChestContent(_selectBoxIndex);
    }

    /// <summary>
    /// Draws the drop table of chest index into pooled rows. Each row shows icon, count and weight
    /// as a percentage of all weights in that chest. For example, weights 30, 50 and 20 give "30%",
    /// "50%" and "20%".
    /// </summary>
    public void ShowChestContent(int index)
    {
        _currentType = index;
        // UpdateBoxStatus reads _selectBoxIndex, not the index passed here, to choose which chest
        // count to show.
        UpdateBoxStatus();
        pssbleListContent.DeactivateAllChild();
        List<ChestItem> chests = index == 0 ? chestSSource : index == 1 ? chestMSource : chestLSource;
        float total = chests.Sum(it => it.portion);
        for (int i = 0; i < chests.Count; i++)
        {
            if (pssbleListContent.childCount <= i)
            {
                GameManager.Instance.Spawn(pssbleListContent.GetChild(0).gameObject, pssbleListContent);
            }

            Transform row = pssbleListContent.GetChild(i);
            row.GetChild(0).GetComponent<Image>().sprite = PropManager.GetProp(chests[i].id).Image;
            row.GetChild(1).GetComponent<Text>().text = chests[i].num.ToString();
            row.GetChild(2).GetComponent<Text>().text = (chests[i].portion * 100 / total).ToString() + "%";
            row.gameObject.SetActive(true);
        }
        pssbleListContent.parent.gameObject.SetActive(true);

        EPropId chestId = index == 0 ? EPropId.misc_chest_s
            : index == 1 ? EPropId.misc_chest_m : EPropId.misc_chest_l;
        Prop chestProp = PropManager.GetProp(chestId);
        labelsTextTMPTxt.text = chestProp.GetTranslatedName();
        // The label follows the selected box: index 0, 1 and 2 give X offsets of -165, 0 and 165.
        labelsTextTMPTxt.transform.localPosition =
            labelsTextTMPTxt.transform.localPosition.SetX((_selectBoxIndex - 1) * 165);

        Image icon = chestOpenPageOneTimeBtn.transform.GetChild(2).GetComponent<Image>();
        if (icon)
        {
            icon.sprite = chestProp.Image;
            // Button icons are sized at 7 percent of the sprite's texture rect; for example, a 400
            // by 300 sprite becomes 28 by 21.
            icon.rectTransform.sizeDelta = new Vector2(chestProp.Image.textureRect.width * 0.07f,
                chestProp.Image.textureRect.height * 0.07f);
        }

        icon = chestOpenPageTenTimeBtn.transform.GetChild(2).GetComponent<Image>();
        if (icon)
        {
            icon.sprite = chestProp.Image;
            icon.rectTransform.sizeDelta = new Vector2(chestProp.Image.textureRect.width * 0.07f,
                chestProp.Image.textureRect.height * 0.07f);
        }
    }

    /// <summary>
    /// Opens rollCount chests of the given size. If the player owns fewer, the buy dialog opens for
    /// the shortfall instead; for example, owning 3 with a request of 10 offers 7.
    /// </summary>
    public void LuckyRoll(int index, int rollCount)
    {
        EPropId chestId = index == 0 ? EPropId.misc_chest_s
            : index == 1 ? EPropId.misc_chest_m : EPropId.misc_chest_l;
        int own = SdkManager.Player.GetValue<EPropId>(chestId);
        if (own < rollCount)
        {
            ShowExchange(index, rollCount - own, rollCount);
            return;
        }
        ExchangeChest(chestId, rollCount, index);
    }

    /// <summary>
    /// Sends the open request for owned chests. The reward panel is held back with hideReward until
    /// the open animation ends. Both roll counters get a zero entry for this chest before any
    /// increment, so the += and reads below find the key.
    /// </summary>
    private void ExchangeChest(EPropId chestId, int rollCount, int chestIndex)
    {
        UIManager.Instance.UIItemDisplayPanel.hideReward = true;
        if (!GameManager.Instance.LuckyRollCount.Value.ContainsKey(chestId))
        {
            GameManager.Instance.LuckyRollCount.Value[chestId] = 0;
        }

        if (!GameManager.Instance.LastGetTeamsTicketRollCount.Value.ContainsKey(chestId))
        {
            GameManager.Instance.LastGetTeamsTicketRollCount.Value[chestId] = 0;
        }

        var request = new ItemOperateRequest("luckyRoll");
        SdkManager.MarketOpenChest(request, chestId, rollCount).Subscribe(result =>
        {
            // On failure the held-back reward display is released, the buttons and box graphics
            // restored, and the retry dialog shown.
            if (!result.IsOk())
            {
                ShowItemRewardPanel();
                chestOpenPageOneTimeBtn.interactable = true;
                chestOpenPageTenTimeBtn.interactable = true;
                OnItemDisplayShow();
                OnItemDisplayHide();
                DialogController.ShowLostConnectRetryDialog();
                return;
            }

            var propDict = new Dictionary<EPropId, int>();
            var teamDict = new Dictionary<ETeamId, int>();
            // Server items are split into prop and team tallies, summing duplicates of the same
            // key.
            foreach (ServerItem serverItem in result.Unwrap())
            {
                if (serverItem.KeyIs<EPropId>())
                {
                    propDict.AddOrPlus((EPropId) serverItem.Key, serverItem.Cnt);
                }
                else if (serverItem.KeyIs<ETeamId>())
                {
                    teamDict.AddOrPlus((ETeamId) serverItem.Key, serverItem.Cnt);
                }
            }

            bool getTeam = false;
            GameManager.Instance.LuckyRollCount.Value[chestId] += rollCount;
            // A team or ticket drop records how many rolls had been made at that point: the total
            // roll count minus the chests still owned after this open.
            if (teamDict.Count > 0 || propDict.ContainsKey(EPropId.misc_ticket))
            {
                int left = SdkManager.Player.GetValue<EPropId>(chestId);
                GameManager.Instance.LastGetTeamsTicketRollCount.Value[chestId] =
                    GameManager.Instance.LuckyRollCount.Value[chestId] - left;
                getTeam = teamDict.Count > 0;
            }

            // Reassigning Value with fresh copies gives each holder a new dictionary instance; the
            // in-place edits above alone would leave the same instance.
            GameManager.Instance.LuckyRollCount.Value =
                GameManager.Instance.LuckyRollCount.Value.ToDictionary(entry => entry.Key, entry => entry.Value);
            GameManager.Instance.LastGetTeamsTicketRollCount.Value =
                GameManager.Instance.LastGetTeamsTicketRollCount.Value.ToDictionary(entry => entry.Key, entry => entry.Value);

            AudioManager.Instance.PlaySFX(getTeam ? AudioManager.AudioType.OpenChestTeam : AudioManager.AudioType.OpenChest, null, 1);
            // open2 is used when a team dropped. The reward panel, tip, counters and buttons are
            // updated only after the animation completes.
            PlayBoxOpen(_currentType, getTeam ? _boxOpen2 : _boxOpen, () =>
            {
                ShowItemRewardPanel();
                UpdateTipContent();
                AnalyzeManager.LuckRollAnalyticsTrack(chestId, rollCount, teamDict, propDict);
                UpdateBoxStatus();
                Buy();
                Market.OnLuckyRoll?.Invoke();
                chestOpenPageOneTimeBtn.interactable = true;
                chestOpenPageTenTimeBtn.interactable = true;
            });
        });
    }

    /// <summary>
    /// Lets the item display show rewards again after ExchangeChest had set hideReward.
    /// </summary>
    public void ShowItemRewardPanel()
    {
        UIManager.Instance.UIItemDisplayPanel.hideReward = false;
    }

    /// <summary>
    /// Only the large chest, index 2, shows a tip. Its number is the large chest item's Level,
    /// floored at 0, once roll tracking has an entry for the large chest, and 0 before that.
    /// </summary>
    public void UpdateTipContent()
    {
        if (GameManager.Instance.LastGetTeamsTicketRollCount.Value.ContainsKey(EPropId.misc_chest_l))
        {
            int level = SdkManager.Player.GetItem<EPropId>(EPropId.misc_chest_l).Level;
            labelsPanelTipTxt0.text = _selectBoxIndex == 2
                ? string.Format(LocalizationManager.GetTranslation("UI/Market/ChestTip"), Mathf.Max(0, level))
                : string.Empty;
            return;
        }

        labelsPanelTipTxt0.text = _selectBoxIndex == 2
            ? string.Format(LocalizationManager.GetTranslation("UI/Market/ChestTip"), 0)
            : string.Empty;
    }

    /// <summary>
    /// Refreshes counts and the ten-roll label for the selected chest. The dictionary parameter
    /// exists only to match the chest-change event signature and is ignored; an unexpected index
    /// falls back to the small chest.
    /// </summary>
    private void UpdateBoxStatus(Dictionary<object, int> dict = null)
    {
        EPropId chestId = EPropId.misc_chest_s;
        switch (_selectBoxIndex)
        {
            case 0:
                chestId = EPropId.misc_chest_s;
                break;
            case 1:
                chestId = EPropId.misc_chest_m;
                break;
            case 2:
                chestId = EPropId.misc_chest_l;
                break;
        }
        UpdateChestNum(chestId);
        UpdateRightBtnTime(chestId);
    }

    /// <summary>
    /// The label uses the same rule as the ten-roll click handler: "x10" unless the player owns 2
    /// to 10 chests, in which case it shows the owned count.
    /// </summary>
    private void UpdateRightBtnTime(EPropId chestId)
    {
        int own = SdkManager.Player.GetValue<EPropId>(chestId);
        if (own > 10 || own <= 1)
        {
            chestOpenPageTenTimeBtn.transform.GetChild(0).GetComponent<Text>().text =
                string.Format(Lang.T("UI/Market/ChestOpenTip"), 10);
            chestOpenPageTenTimeBtn.transform.GetChild(1).GetComponent<Text>().text = "x10";
            return;
        }

        chestOpenPageTenTimeBtn.transform.GetChild(0).GetComponent<Text>().text =
            string.Format(Lang.T("UI/Market/ChestOpenTip"), own);
        chestOpenPageTenTimeBtn.transform.GetChild(1).GetComponent<Text>().text = $"x{own}";
    }

    /// <summary>
    /// Shows the selected chest count under its box, and a total badge on the chest tab capped as
    /// "99+". For example, 60 + 30 + 15 = 105 shows "99+", and 0 hides the badge.
    /// </summary>
    private void UpdateChestNum(EPropId chestId)
    {
        image1BoxNumTxt1.transform.parent.localPosition =
            image1BoxNumTxt1.transform.parent.localPosition.SetX((_selectBoxIndex - 1) * 165);
        image1BoxNumTxt1.text = $"x{SdkManager.Player.GetValue<EPropId>(chestId)}";
        int total = SdkManager.Player.GetValue<EPropId>(EPropId.misc_chest_s)
                    + SdkManager.Player.GetValue<EPropId>(EPropId.misc_chest_m)
                    + SdkManager.Player.GetValue<EPropId>(EPropId.misc_chest_l);
        image1BoxNumTxt0.text = total > 0 ? (total > 99 ? "99+" : total.ToString()) : string.Empty;
        image1BoxNumTxt0.transform.parent.gameObject.SetActive(total > 0);
    }

    /// <summary>
    /// Opens the chest page. Old chest content and the buy dialog are hidden before the page is
    /// shown again, then the counters, label texts and box graphics are refreshed.
    /// </summary>
    public void OpenChestPage()
    {
        HideAllChestContent();
        HideExchange();
        DeactivateAllShopPage();

        pageSelectBtn0.GetComponent<Image>().color = _selectColor;
        pageSelectBtn0.GetComponentInChildren<Text>().color = _selectTextColor;

        chestOpenPage.gameObject.SetActive(true);
        pssbleListContent.parent.gameObject.SetActive(true);
        labelsTextTMPTxt.gameObject.SetActive(true);
        UpdateBoxStatus();
        UpdateI2();
        OnItemDisplayHide();
        chestOpenPagePropComponent.UpdateComponent();
        AnalyzeManager.MarketPageChange("chestPage");
    }

    /// <summary>
    /// Refreshes the localized tip and the chest name label for the current chest.
    /// </summary>
    private void UpdateI2()
    {
        UpdateTipContent();
        EPropId chestId = _currentType == 0 ? EPropId.misc_chest_s
            : _currentType == 1 ? EPropId.misc_chest_m : EPropId.misc_chest_l;
        Prop chestProp = PropManager.GetProp(chestId);
        labelsTextTMPTxt.text = chestProp.GetTranslatedName();
    }

    public void HideAllChestContent()
    {
        chestOpenPage.gameObject.SetActive(false);
        pssbleListContent.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Resets the dialog's alpha to zero so the fade in ShowExchange always starts from
    /// transparent.
    /// </summary>
    public void HideExchange()
    {
        chestOpenPageExchange.gameObject.SetActive(false);
        chestOpenPageExchange.GetComponent<CanvasGroup>().alpha = 0;
    }

    /// <summary>
    /// Buy dialog for count missing chests. For count 10 or more it uses the stock whose reward is
    /// at least ten chests and charges that price once; otherwise it uses the single-chest stock
    /// times count. For example, 7 missing at unit price 30 costs 210, while 14 missing costs one
    /// ten-pack price.
    /// </summary>
    public void ShowExchange(int index, int count, int rollCount)
    {
        chestOpenPageExchange.GetComponent<CanvasGroup>().DOFade(1, 0.2f).SetEase(Ease.OutBack).SetUpdate(true);
        EPropId chestId = index == 0 ? EPropId.misc_chest_s
            : index == 1 ? EPropId.misc_chest_m : EPropId.misc_chest_l;
        chestOpenPageExchange.gameObject.SetActive(true);
        FStockItem stock = diamondShopStocks
            .Where(item => item.item.id == chestId)
            .First(item => count >= 10 ? item.item.num >= 10 : item.item.num < 10);
        int price = count >= 10 ? stock.price.num : stock.price.num * count;
        Prop priceProp = PropManager.GetProp(stock.price.id);
        bool enough = SdkManager.Player.GetValue<EPropId>(stock.price.id) >= price;
        // A price the player cannot pay is coloured red with rich text, and the extra confirm
        // option routes to the token shop page.
        string priceText = enough ? price.ToString() : $"<color=#E35555>{price}</color>";
        chestOpenPageExchange.GetChild(0).GetChild(1).GetComponent<Text>().text =
            string.Format(LocalizationManager.GetTranslation("UI/Market/ChestExchange"),
                priceText, priceProp.GetTranslatedName(), count, PropManager.GetProp(chestId).GetTranslatedName());
        chestOpenPageExchange.GetChild(0).GetChild(9).GetComponent<Text>().text =
            string.Format(Lang.T(kChestExchangeTitle, kChestExchangeTitleReplace), rollCount);

        if (!enough)
        {
            image1Confirm1.gameObject.SetActive(true);
            confirm1Image1Btn.onClick.RemoveAllListeners();
            confirm1Image1Btn.onClick.AddListener(() =>
            {
                HideExchange();
                OpenTokenShopPage();
            });
        }
        image1Confirm1.gameObject.SetActive(!enough);

        image1Text1Txt.text = string.Format(Lang.T(kChestOwnNum, kChestOwnNumReplace),
            SdkManager.Player.GetValue<EPropId>(chestId));
        image1FromObjectItem.SetData(stock.price.id, price, ObjectItem.ObjectItemStyle.Reward);
        image1ToObjectItem.SetData(chestId, count, ObjectItem.ObjectItemStyle.Reward);

        image1GiveupBtn.onClick.RemoveAllListeners();
        image1GiveupBtn.onClick.AddListener(HideExchange);
        image1ConfirmBtn.onClick.RemoveAllListeners();
        image1ConfirmBtn.onClick.AddListener(() =>
        {
            // Ten-chest packs are bought by pack count, so a count of exactly 10 is sent as 1
            // pack.
            if (stock.marketId == EMarketId.diamond2chest_s_10
                || stock.marketId == EMarketId.diamond2chest_m_10
                || stock.marketId == EMarketId.diamond2chest_l_10)
            {
                if (count == 10)
                {
                    count /= 10;
                }
            }
            BuyChest(stock.price.id, price, chestId, count, index, stock.marketId);
        });
    }

    /// <summary>
    /// Buys chests with currency, rechecking the balance. After success it opens every chest of
    /// that size the player now owns through LuckyRoll.
    /// </summary>
    public void BuyChest(EPropId propId, int price, EPropId chestId, int count, int index, EMarketId id)
    {
        HideExchange();
        int own = SdkManager.Player.GetValue<EPropId>(propId);
        if (price > own)
        {
            chestOpenPagePropComponent.ItemLockHandle(EPropId.misc_diamond);
            return;
        }

        var request = new ItemOperateRequest("buyChest");
        SdkManager.MarketBuy(request, id, count, false).Subscribe(result =>
        {
            if (!result.IsOk())
            {
                DialogController.ShowLostConnectRetryDialog();
                return;
            }
            AnalyzeManager.MarketExchange("chestPage", chestId, count, propId, price);
            LuckyRoll(index, SdkManager.Player.GetValue<EPropId>(chestId));
        });
    }

    /// <summary>
    /// Removes chest-page button listeners and the chest-change event subscription added in
    /// AddChestCallBack.
    /// </summary>
    public void ClearChestListener()
    {
        chestOpenPageProbabilityBtn?.onClick.RemoveAllListeners();
        chestOpenPageOneTimeBtn?.onClick.RemoveAllListeners();
        chestOpenPageTenTimeBtn?.onClick.RemoveAllListeners();
        image1GiveupBtn?.onClick.RemoveAllListeners();
        image1ConfirmBtn?.onClick.RemoveAllListeners();
        GameEvent.RemoveEventListener<Dictionary<object, int>>(EventIds.event_chestChange, UpdateBoxStatus);
    }

#endregion
    
    /// <summary>
    /// Registers the panel with UIManager before initialising, so other code can reach it, then
    /// builds pages and wires buttons once for the panel's lifetime.
    /// </summary>
    private void Awake()
    {
        UIManager.Instance.UIMarketPanel = this;
        InitPanel();
        AddCallBack();
    }

    /// <summary>
    /// The SKU fetch is started first but is asynchronous, so the other pages initialise while it
    /// runs.
    /// </summary>
    private void InitPanel()
    {
        UpdateSKUList();
        InitChestPanel();
        InitChargePanel();
        InitTokenPanel();
        InitBirdFoodPanel(); 
        InitDiamondExPanel();
        InitRecoveryPanelPropCmp();
    }

    /// <summary>
    /// 定时自动刷新的检查。
    /// </summary>
    private void CheckRefreshTime()
    {
        List<IServerConfig> marketConfigs = ServerDataTable.GetConfigs("Market");
        foreach (ServerConfig config in marketConfigs)
        {
            if (CheckConfigNextTimeFresh(config))
            {
                var flushMarketItem = new ItemOperateRequest("market");
                SdkManager.MarketCronRefresh(flushMarketItem).Subscribe();
                break;
            }
        }
    }

    /// <summary>
    /// A config needs refresh when its triggering market id has no cron expression and the player's
    /// record for it has a NextTime earlier than the current network time.
    /// </summary>
    private bool CheckConfigNextTimeFresh(ServerConfig config)
    {
        foreach (var bean in config.beans)
        {
            if (bean.configType == "Trigger")
            {
                var enumConfig = EnumDataTable.instance.Get(bean.tid, bean.key);
                
                if (enumConfig.e is EMarketId)
                {
                    EMarketId marketId = (EMarketId) enumConfig.e;
                    if (string.IsNullOrEmpty(EnumDataTable.GetEnumConfig(marketId).cron))
                    {
                        if (SdkManager.Player.GetItem<EMarketId>(marketId).NextTime < NtpEx.UtcNow)
                        {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// 18:9 设备
    /// 屏幕的高度会额外补充1080 导致上下边距增加
    /// </summary>
    void UpdatePanelScale()
    {
        float ratio = Screen.width * 1f / Screen.height;

        float scaleBase = 1;
        
        if (ratio >= 1.96f || ratio <= 1.44f)
        {
            scaleBase = 0.88f;
        }
        

        Vector3 scaleFinal = new Vector3(scaleBase, scaleBase, scaleBase);

        if (gameObjectBgsTsf0.transform.localScale != scaleFinal)
        {
            // bg
            gameObjectBgsTsf0.transform.localScale = scaleFinal;
            gameObjectBgsTsfTsfTsf2.transform.localScale = scaleFinal;
            gameObjectBgsTsfTsfTsfTsf3.transform.localScale = scaleFinal;
            gameObjectBgsTsfTsfTsfTsfTsf4.transform.localScale = scaleFinal;
            gameObjectBgsTsfTsfTsfTsfTsfTsf5.transform.localScale = scaleFinal;
            recoveryPanelBgs.transform.localScale = scaleFinal;

            // The height is divided by the scale so the scaled height still fills the parent. For
            // example, a parent of 1080 at 0.88 gives (1080 - 96) * 0.96 / 0.88, about 1073.5.
            // Every background takes the first one's width.
            float height = (base.transform.parent.GetComponent<RectTransform>().sizeDelta.y - 96) * 0.96f / scaleBase;
            gameObjectBgsTsf0.sizeDelta = new Vector2(gameObjectBgsTsf0.sizeDelta.x, height);
            gameObjectBgsTsfTsfTsf2.sizeDelta = new Vector2(gameObjectBgsTsf0.sizeDelta.x, height);
            gameObjectBgsTsfTsfTsfTsf3.sizeDelta = new Vector2(gameObjectBgsTsf0.sizeDelta.x, height);
            gameObjectBgsTsfTsfTsfTsfTsf4.sizeDelta = new Vector2(gameObjectBgsTsf0.sizeDelta.x, height);
            gameObjectBgsTsfTsfTsfTsfTsfTsf5.sizeDelta = new Vector2(gameObjectBgsTsf0.sizeDelta.x, height);
            recoveryPanelBgs.sizeDelta = new Vector2(gameObjectBgsTsf0.sizeDelta.x, height);
        }
    }

    /// <summary>
    /// Tabs 0 to 5 open the chest, token shop, charge, bird food, diamond exchange and recovery
    /// pages; each page then adds its own listeners.
    /// </summary>
    private void AddCallBack()
    {
        leftBtnSg?.GetComponent<Button>().onClick.AddListener(OnLiCaiClick);
        // 选择商店页
        pageSelectBtn0.GetComponent<Button>().onClick
            .AddListener(OpenChestPage);

        pageSelectBtn1.GetComponent<Button>().onClick
            .AddListener(OpenTokenShopPage);

        pageSelectBtn2.GetComponent<Button>().onClick
            .AddListener(OpenChargePage);

        pageSelectBtn3.GetComponent<Button>().onClick
            .AddListener(OpenBirdFoodPage);

        pageSelectBtn4.GetComponent<Button>().onClick
            .AddListener(OpenDiamondExchangePage);
        
        pageSelectBtn5.GetComponent<Button>().onClick
            .AddListener(OpenRecoveryPage);

        AddChestCallBack();
        AddChargeCallBack();
        AddBirdFoodCallBack();
        AddDiamondExchangeCallBack();
    }

    /// <summary>
    /// Removes every listener added in AddCallBack and by the page methods, plus the item display
    /// event handlers.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        leftBtnSg?.GetComponent<Button>().onClick.RemoveAllListeners();
        pageSelectBtn0.GetComponent<Button>().onClick.RemoveAllListeners();
        pageSelectBtn1.GetComponent<Button>().onClick.RemoveAllListeners();
        pageSelectBtn2.GetComponent<Button>().onClick.RemoveAllListeners();
        pageSelectBtn3.GetComponent<Button>().onClick.RemoveAllListeners();
        pageSelectBtn4.GetComponent<Button>().onClick.RemoveAllListeners();
        pageSelectBtn5.GetComponent<Button>().onClick.RemoveAllListeners();
        ClearChestListener();
        ClearChargeListener();
        ClearBirdFoodListener();
        ClearDiamondExchangeListener();
        ClearItemDisplayListener();
    }

    /// <summary>
    /// Called whenever the panel is shown. Charging closes for B-test builds or blocked payment,
    /// and closeCharge never resets here, so the token shop and charge tabs stay hidden once it is
    /// set.
    /// </summary>
    public override void OnActivate(params object[] objs)
    {
        base.OnActivate(objs);
        
        CheckRefreshTime();

        closeCharge = SdkManager.IsBTest() || closeCharge;
        if (SdkManager.BlockPayment())
        {
            closeCharge = true;
        }

        if (closeCharge)
        {
            pageSelectBtn1.gameObject.SetActive(false);
            pageSelectBtn2.gameObject.SetActive(false);
        }

        UpdatePanelScale();
        jumpSign = false;
        UIMarketType choice = UIMarketType.Chest;
        // A UIMarketType argument opens that page and sets jumpSign, which makes Close just hide
        // the panel; without it the chest page opens.
        if (objs != null && objs.Length >= 1 
                         && objs[0] is UIMarketType)
        {
            choice = (UIMarketType) objs[0];
            jumpSign = true;
        }
        OpenChocie(choice);

        AnalyzeManager.OpenMarket();
    }

    /// <summary>
    /// Dispatches the requested page; the recovery page has no UIMarketType value, so it opens only
    /// from its tab.
    /// </summary>
    private void OpenChocie(UIMarketType choice)
    {
        switch (choice)
        {
            case UIMarketType.Chest:
                OpenChestPage();
                break;
            case UIMarketType.BuyToken:
                OpenChargePage();
                break;
            case UIMarketType.BuyDiamond:
                OpenTokenShopPage();
                break;
            case UIMarketType.BirdFood:
                OpenBirdFoodPage();
                break;
            case UIMarketType.DiamondEx:
                OpenDiamondExchangePage();
                break;
        }
    }

    /// <summary>
    /// Hides every page and the notice, then resets all tab colours so the Open method that follows
    /// can highlight its own tab.
    /// </summary>
    public void DeactivateAllShopPage()
    {
        if (chestOpenPage.gameObject.activeInHierarchy)
        {
            chestOpenPage.gameObject.SetActive(false);
        }
        if (tokenShopPage.gameObject.activeInHierarchy)
        {
            tokenShopPage.gameObject.SetActive(false);
        }
        if (chargePage.gameObject.activeInHierarchy)
        {
            chargePage.gameObject.SetActive(false);
        }
        if (birdFoodPage.gameObject.activeInHierarchy)
        {
            birdFoodPage.gameObject.SetActive(false);
        }
        if (diamondExchangePage.gameObject.activeInHierarchy)
        {
            diamondExchangePage.gameObject.SetActive(false);
        }
        if (recoveryPage.gameObject.activeInHierarchy)
        {
            recoveryPage.gameObject.SetActive(false);
        }
        if (noticePageUIMarketNotice.gameObject.activeInHierarchy)
        {
            noticePageUIMarketNotice.gameObject.SetActive(false);
        }

        SetSelectBtnColor();
    }

    /// <summary>
    /// Tabs 1 and 2 are null-checked but the others are not, so those four must always be assigned.
    /// </summary>
    private void SetSelectBtnColor()
    {
        pageSelectBtn0.GetComponent<Image>().color = _normalColor;
        pageSelectBtn0.GetComponentInChildren<Text>().color = _normalTextColor;

        if (pageSelectBtn1 != null)
        {
            pageSelectBtn1.GetComponent<Image>().color = _normalColor;
            pageSelectBtn1.GetComponentInChildren<Text>().color = _normalTextColor;
        }

        if (pageSelectBtn2 != null)
        {
            pageSelectBtn2.GetComponent<Image>().color = _normalColor;
            pageSelectBtn2.GetComponentInChildren<Text>().color = _normalTextColor;
        }

        pageSelectBtn3.GetComponent<Image>().color = _normalColor;
        pageSelectBtn3.GetComponentInChildren<Text>().color = _normalTextColor;

        pageSelectBtn4.GetComponent<Image>().color = _normalColor;
        pageSelectBtn4.GetComponentInChildren<Text>().color = _normalTextColor;
        
        pageSelectBtn5.GetComponent<Image>().color = _normalColor;
        pageSelectBtn5.GetComponentInChildren<Text>().color = _normalTextColor;
    }

    /// <summary>
    /// Back handling: an open notice closes first. Otherwise a panel opened for a specific page
    /// just hides, and one opened normally ends the player's interaction through PlayerController.
    /// </summary>
    public override void Close()
    {
        
        if (noticePageUIMarketNotice.gameObject.activeInHierarchy)
        {
            noticePageUIMarketNotice.HideNoticePop();
        }
        else
        {
            if (jumpSign)
            {
                SetActive(false);
            }
            else
            {
                PlayerController.Instance.Interact(null);
            }
            
        }

    }
    
    /// <summary>
    /// Awaits the first SKU list emission without using it, and is skipped once getSkuResult is
    /// true.
    /// </summary>
    public async void GetSkuList()
    {
        if (!getSkuResult)
        {
            await SdkManager.ListSku().Take(1).ToTask(); // the cached list stays open
        }
    }

    /// <summary>
    /// While the left button is visible, the idle timer counts down by frame time and is re-rolled
    /// between 5 and 10 seconds once it drops below zero.
    /// </summary>
    private void Update()
    {
        if (leftBtnSg.gameObject.activeInHierarchy)
        {
            if (_randomTime < 0)
            {
                ResetRandom();
            }

            _randomTime -= Time.deltaTime;
        }
        ChargePanelUpdate();
    }

    /// <summary>
    /// Queues an animation name once, to be played by Loop after the current animation, and
    /// restarts the timer.
    /// </summary>
    private void IdleAnimation(string animationName)
    {
        if (!_animationQueue.Contains(animationName))
        {
            _animationQueue.Add(animationName);
        }

        ResetRandom();
    }

    /// <summary>
    /// Plays an animation at once on track 0, replacing whatever was playing, then returns to the
    /// queued or idle animation through Loop when it completes.
    /// </summary>
    private void RandomAnimation(string animationName)
    {
        if (!leftBtnSg || leftBtnSg.AnimationState == null)
        {
            return;
        }
        TrackEntry te = leftBtnSg.AnimationState.SetAnimation(0, animationName, false);
        ResetRandom();
        te.Complete += _ =>
        {
            Loop();
        };
    }

    private void ResetRandom()
    {
        _randomTime = Random.Range(randomTime.x, randomTime.y);
    }


    private void OnLiCaiClick()
    {
        RandomAnimation("buy");
    }

    private void Buy()
    {
        RandomAnimation("handup");
    }

    /// <summary>
    /// Buys time units of a stock. The item-change listener is added before the request so the item
    /// change from this purchase opens the reward display, and ShowItemDisplay removes it after one
    /// use. callBack runs only when the result is OK.
    /// </summary>
    private void ExchangeHandle(EMarketId stockMarketId, string eventName, int time, Action callBack)
    {
        GameEvent.AddEventListener<Dictionary<object, int>>(EventIds.event_itemChange, ShowItemDisplay);
        var item = new ItemOperateRequest(eventName);
        SdkManager.MarketBuy(item, stockMarketId, time, false).Subscribe(result =>
        {
            if (!result.IsOk())
            {
                DialogController.ShowLostConnectRetryDialog();
                return;
            }

            callBack?.Invoke();
        });
    }

#region Play Anim    

    /// <summary>
    /// Queues the next animation after the current one: a queued name plays once, otherwise idle
    /// loops. Spine raises Complete at the end of each idle cycle too, so names queued meanwhile
    /// start after the running cycle.
    /// </summary>
    private void Loop()
    {
        string name = _animationQueue.Count > 0 ? _animationQueue.RemoveFirst() : "idle";
        bool isLoop = name == "idle";

        leftBtnSg.AnimationState.AddAnimation(0, name, isLoop, 0).Complete += _ =>
        {
            Loop();
        };
    }
    /// <summary>
    /// Sets the sprite and sizes the image to the sprite times scale, shrinking to fit 100 on the
    /// longer side. For example, 256x128 at 0.5 gives 128x64, which exceeds 100, so the result is
    /// 100x50.
    /// </summary>
    protected void SetRewardSprite(Image image, Sprite sprite, float scale, float maxWidth = 100, float maxHeight = 100)
    {
        image.sprite = sprite;

        float width = sprite.textureRect.width * scale;
        float height = sprite.textureRect.height * scale;
        if (width > 100 || height > 100)
        {
            float max = Mathf.Max(sprite.textureRect.width, sprite.textureRect.height);
            scale = 100 / max;
            width = scale * sprite.textureRect.width;
            height = scale * sprite.textureRect.height;
        }

        image.rectTransform.sizeDelta = new Vector2(width, height);
    }

#region Buy From Monthcard

    public bool testExchangeLimit;

    #endregion

#endregion
    /// <summary>
    /// Item display listeners follow the panel's enabled state: added on enable, removed on disable
    /// and on destroy.
    /// </summary>
    private void OnEnable()
    {
        GameEvent.AddEventListener(EventIds.event_ItemDisplayPanelShow, OnItemDisplayShow);
        GameEvent.AddEventListener(EventIds.event_ItemDisplayPanelHide, OnItemDisplayHide);
    }

    private void ClearItemDisplayListener()
    {
        GameEvent.RemoveEventListener(EventIds.event_ItemDisplayPanelShow, OnItemDisplayShow);
        GameEvent.RemoveEventListener(EventIds.event_ItemDisplayPanelHide, OnItemDisplayHide);
    }

    /// <summary>
    /// Shows only gains from an item change: entries with negative counts, such as spent diamonds,
    /// are removed first. For example, {diamond: -300, birdfood: 50} shows birdfood 50.
    /// </summary>
    private void ShowItemDisplay(Dictionary<object, int> showItemList)
    {
        GameEvent.RemoveEventListener<Dictionary<object, int>>(EventIds.event_itemChange, ShowItemDisplay);
        showItemList.RemoveAll(t => showItemList[t] < 0);
        UIManager.Instance.UIItemDisplayPanel?.SetActive(true, showItemList);
    }

    private void OnDisable()
    {
        ClearItemDisplayListener();
    }


    #region 钻石兑换

    /// <summary>
    /// Shows the diamond counter on the diamond exchange page's currency strip when that page
    /// exists.
    /// </summary>
    private void InitDiamondExPanel()
    {
        if (diamondExchangePage)
        {
            List<PropData> props = new List<PropData>
            {
                new PropData(EPropId.misc_diamond)
            };
            diamondExchangePagePropComponent.Init(props);
        }
    }

    /// <summary>
    /// Lazy list, but OpenDiamondExchangePage clears it on every open, because CheckConfigValid
    /// depends on the player's current team status.
    /// </summary>
    public List<FStockItem> diamondExchangeConfig
    {
        get
        {
            if (_diamondExchangeConfig.Count <= 0)
            {
                InitDiamondExchangeConfig();
            }

            return _diamondExchangeConfig;
        }
    }

    private void InitDiamondExchangeConfig()
    {
        List<IServerConfig> marketConfigs = ServerDataTable.GetConfigs("Market");
        foreach (ServerConfig config in marketConfigs)
        {
            if (config == null) continue;
            if (CheckConfigValid(config))
            {
                _diamondExchangeConfig.Add(new FStockItem(config));
            }
        }
    }

    /// <summary>
    /// Accepts market ids 1000 to 1999, minus the three ten-chest packs and two other listed ids. A
    /// team reward is shown only while the player's status for that team is above 0 and below
    /// Enhanced, so unowned or fully enhanced teams are hidden.
    /// </summary>
    private bool CheckConfigValid(ServerConfig config)
    {
        foreach (var bean in config.beans)
        {
            if (bean.configType == "Trigger")
            {
                var enumConfig = EnumDataTable.instance.Get(bean.tid, bean.key);
                if (enumConfig.e is EMarketId)
                {
                    EMarketId id = (EMarketId) enumConfig.e;
                    if ((int) id < 1000 || (int) id >= 2000
                        || id == EMarketId.diamond2chest_s_10
                        || id == EMarketId.diamond2chest_m_10
                        || id == EMarketId.diamond2chest_l_10
                        || id == EMarketId.diamond2warMaster
                        || id == EMarketId.diamond2doveTeam)
                    {
                        return false;
                    }
                }
            }
            else if (bean.configType == "Reward")
            {
                var enumConfig = EnumDataTable.instance.Get(bean.tid, bean.key);
                if (enumConfig.e is ETeamId)
                {
                    ETeamId id = (ETeamId) enumConfig.e;
                    if (SdkManager.Player.GetValue<ETeamId>(id) <= 0
                        || SdkManager.Player.GetValue<ETeamId>(id) >= (int) ETeamStatus.Enhanced)
                    {
                        return false;
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Rebuilds and redraws the diamond exchange list from fresh config on each open.
    /// </summary>
    public void OpenDiamondExchangePage()
    {
        _diamondExchangeConfig.Clear();
        var config = diamondExchangeConfig;
        DeactivateAllShopPage();
        HideDiamondExchange();
        InitDiamondExchangePanel();
        scrollListDiamond.DeactivateAllChild();
        for (int i = 0; i < diamondExchangeConfig.Count; i++)
        {
            if (scrollListDiamond.childCount <= i)
            {
                GameManager.Instance.Spawn(scrollListDiamond.GetChild(0).gameObject, scrollListDiamond);
            }

            FStockItem item = diamondExchangeConfig[i];
            Transform btn = scrollListDiamond.GetChild(i);
            // Team contract stocks have no prop id. They are drawn with the preset team's name in
            // the contract template and its image, and a row whose preset team is not found is
            // left hidden.
            if (item.item.id == EPropId.none || (int)item.item.id == 0)
            {
                var teamPre = TeamManager.Instance.GetPresetTeamByTeamId(item.item.teamId);
                if (teamPre != null)
                {
                    InitDiamondExchangeItemDetail(btn, item,
                        Lang.TF("ETeamId/itemName", "{0}契约", teamPre.GetTranslatedName()), teamPre?.img);
                }
            }
            else
            {
                Prop prop = PropManager.GetProp(item.item.id);
                InitDiamondExchangeItemDetail(btn, item,
                    prop.GetTranslatedName(), prop.Image);
            }
        }

        diamondExchangePagePropComponent.UpdateComponent();
        AnalyzeManager.MarketPageChange("diamondExchangePage");
    }

    /// <summary>
    /// Fills one diamond exchange row with the same child layout as the bird food rows. The
    /// remaining-stock text and child 1 show only for limited stocks, that is when maxExchange is
    /// above 0.
    /// </summary>
    public void InitDiamondExchangeItemDetail(Transform btn, FStockItem stock, string name, Sprite source)
    {
        if (!btn) return;
        var item = btn.GetChild(4).GetComponent<ObjectItem>();
        if (stock.item.id == EPropId.none || (int)stock.item.id == 0)
        {
            item.SetData(stock.item.teamId, stock.item.num , ObjectItem.ObjectItemStyle.Reward);
        }
        else
        {
            item.SetData(stock.item.id, stock.item.num, ObjectItem.ObjectItemStyle.Reward);
        }
        btn.GetChild(2).GetComponent<Text>().text =
            !string.IsNullOrEmpty(stock.ovrdTitle) ? stock.ovrdTitle : name;

        SetCostSprite(btn.GetChild(5).GetComponentInChildren<Image>(true), PropManager.GetProp(stock.price.id).Image, _costIconMaxHeight);
        btn.GetChild(5).GetComponentInChildren<Text>(true).text = stock.price.num.ToString();
        btn.GetChild(5).gameObject.SetActive(stock.price.num > 0);
        btn.GetChild(6).gameObject.SetActive(stock.price.num <= 0);
        btn.GetChild(1).gameObject.SetActive(stock.maxExchange > 0);
        btn.GetChild(3).gameObject.SetActive(stock.maxExchange > 0);
        btn.GetChild(3).GetComponent<Text>().text =
            stock.maxExchange > 0
                ? string.Format(
                    Lang.T(kBirdFoodStockDesc, kBirdFoodStockDescReplace), GetStockNum(stock))
                : "";

        btn.gameObject.SetActive(true);

        btn.GetComponent<Button>().onClick?.RemoveAllListeners();
        btn.GetComponent<Button>().onClick?.AddListener(() =>
        {
            btn.DOPunchScale(Vector3.one * 0.1f, 0.1f, 10, 1).SetUpdate(true).OnComplete(() =>
            {
                btn.localScale = Vector3.one;
            });
            // Unlimited stocks cap the dialog by affordability only. Limited stocks use min(stock
            // left, affordable); for example, 3 left with 1000 owned at a price of 300 gives
            // min(3, 3) = 3, and 0 left shakes the row as out of stock.
            if (stock.maxExchange <= 0)
            {
                int own = SdkManager.Player.GetValue<EPropId>(stock.price.id);
                int needCost = stock.price.num;
                if (needCost > own)
                {
                    DiamondCantExchangeHandle(btn, diamondExchangePagePropComponent, EPropId.misc_diamond);
                    return;
                }
                int canBuy =  needCost == 0 ? 999 : own / needCost ;
                ShowDiamondExchange(stock, source, canBuy);
            }
            else
            {
                int exChangeMax = GetStockNum(stock);
                if (exChangeMax > 0)
                {
                    int own = SdkManager.Player.GetValue<EPropId>(stock.price.id);
                    int needCost = stock.price.num;
                    if (needCost > own)
                    {
                        DiamondCantExchangeHandle(btn, diamondExchangePagePropComponent, EPropId.misc_diamond);
                        return;
                    }
                    int canBuy =  needCost == 0 ? 999 : own / needCost ;
                    ShowDiamondExchange(stock, source, Mathf.Min(exChangeMax, canBuy));
                }
                else
                {
                    CantExchangeHandle(btn, 2);
                    return;
                }
            }
        });
    }

    /// <summary>
    /// Cannot-afford feedback for pages other than bird food: the row shakes, the cost text flashes
    /// red, and the given currency is locked in the given currency strip.
    /// </summary>
    private void DiamondCantExchangeHandle(Transform btn, PropComponent propComponent, EPropId propId)
    {
        float time = 0.5f;
        DOTween.Kill(btn, true);
        btn.DOShakeRotation(time, 20, 10, 90).SetUpdate(true);
        // 有可能为钻石
        Text costText = btn.GetChild(5).GetComponentInChildren<Text>();
        if (costText)
        {
            DOTween.Kill(costText, true);
            costText.color = Color.red;
            costText.DOColor(Color.white, time).SetUpdate(true);
        }
        propComponent.ItemLockHandle(propId);
    }

    /// <summary>
    /// Shows the diamond exchange page and highlights its tab; the list is drawn by the caller.
    /// </summary>
    private void InitDiamondExchangePanel()
    {
        diamondExchangePage.gameObject.SetActive(true);

        pageSelectBtn4.GetComponent<Image>().color = _selectColor;
        pageSelectBtn4.GetComponentInChildren<Text>().color = _selectTextColor;
    }

    public void AddDiamondExchangeCallBack()
    {
        diamondExchangePageHelpBtn.onClick.AddListener(() =>
        {
        });
    }

    /// <summary>
    /// Removes this page's help and dialog listeners; row click handlers are replaced on each draw
    /// instead.
    /// </summary>
    public void ClearDiamondExchangeListener()
    {
        diamondExchangePageHelpBtn.onClick.RemoveAllListeners();

        diamondBgCloseBtn.onClick.RemoveAllListeners();
        diamondBgConfirmBtn.onClick.RemoveAllListeners();
    }
    
    private void HideDiamondExchange()
    {
        diamondExchangePageExchange.gameObject.SetActive(false);
    }

    /// <summary>
    /// Quantity dialog for a diamond exchange. When one unit already costs more than the player
    /// owns, only the currency lock plays and the dialog stays closed. Otherwise it opens with
    /// totals that follow MultipleCmp as in the bird food dialog.
    /// </summary>
    private void ShowDiamondExchange(FStockItem stock, Sprite source, int maxExchange)
    {
        var buyItem = diamondExchangePageExchange.GetChild(0).GetChild(7);
        var paySkuPanel = diamondExchangePageExchange.GetChild(0).GetChild(8);
        var costText = paySkuPanel.GetComponent<Text>();
        var buyText = buyItem.GetChild(1).GetComponent<Text>();

        int own = SdkManager.Player.GetValue<EPropId>(stock.price.id);
        MultipleCmp mcp =
            diamondExchangePageExchange.GetChild(0).GetChild(6).GetComponent<MultipleCmp>();
        mcp.Init(maxExchange, () =>
        {
            buyText.text = $"{stock.item.num * mcp.value}";
            costText.text = $"{stock.price.num * mcp.value} / {own}";
        });

        if (stock == null) return;
        if (stock.price.num > own)
        {
            diamondExchangePagePropComponent.ItemLockHandle(EPropId.misc_diamond);
        }
        else
        {
            diamondExchangePageExchange.gameObject.SetActive(true);

            diamondBgCloseBtn.onClick.RemoveAllListeners();
            diamondBgCloseBtn.onClick.AddListener(HideDiamondExchange);
            diamondBgConfirmBtn.onClick.RemoveAllListeners();
            diamondBgConfirmBtn.onClick.AddListener(() =>
            {
                HideDiamondExchange();
                if (mcp.value <= 0)
                    return;
                ExchangeHandle(stock.marketId, "diamondExhcange", mcp.value,
                    () =>
                    {
                        // Only limited stocks refresh their counters after a purchase. Analytics
                        // records the team id instead of the prop id for team contracts.
                        if (stock.maxExchange > 0)
                        {
                            UpdateDiamondStockNum();
                        }
                        if (stock.item.id == EPropId.none || (int)stock.item.id == 0)
                        {
                            AnalyzeManager.MarketExchange("diamondExchangePage", stock.item.teamId, stock.item.num, 
                                stock.price.id, stock.price.num);
                            return;
                        }
                        AnalyzeManager.MarketExchange("diamondExchangePage", stock.item.id, stock.item.num, 
                            stock.price.id, stock.price.num);
                    });
            });
            
            // Team contracts show the preset team image as the bought icon, and props show their
            // own image.
            Sprite monthCardSprite = null;
            if (stock.item.id == EPropId.none)
            {
                monthCardSprite = TeamManager.Instance.GetPresetTeamByTeamId(stock.item.teamId).img;
                buyText.text = $"{stock.item.num * mcp.value}";
                costText.text = $"{stock.price.num * mcp.value} / {own}";
            }
            else
            {
                monthCardSprite= PropManager.GetProp(stock.item.id).Image;
                buyText.text = $"{stock.item.num * mcp.value}";
                costText.text = $"{stock.price.num * mcp.value} / {own}";
            }

            SetCostSprite(buyItem.GetChild(0).GetComponent<Image>(), monthCardSprite, 20);
            SetCostSprite(paySkuPanel.GetChild(0).GetComponent<Image>(), PropManager.GetProp(stock.price.id).Image, 20);
        }
    }

    /// <summary>
    /// Rewrites remaining-stock texts after an exchange, bounded by the smaller of row and stock
    /// counts; unlimited stocks get an empty text.
    /// </summary>
    private void UpdateDiamondStockNum()
    {
        int cnt = Mathf.Min(scrollListDiamond.childCount, diamondExchangeConfig.Count);
        for (int i = 0; i < cnt; i++)
        {
            FStockItem item = diamondExchangeConfig[i];
            scrollListDiamond.GetChild(i).GetChild(3).GetComponent<Text>().text =
                item.maxExchange > 0
                    ? string.Format(
                        Lang.T(kBirdFoodStockDesc, kBirdFoodStockDescReplace), GetStockNum(item))
                    : "";
        }
    }

    #endregion

    #region 鸟刷刷售卖

    /// <summary>
    /// Enum config cached on first access. Its max caps how much bird food the recovery page may
    /// hand out, compared with the player's misc_birdfood market counter.
    /// </summary>
    private EnumBean _birdFoodChangeConfig;
    public EnumBean birdFoodChangeConfig
    {
        get
        {
            if (_birdFoodChangeConfig == null)
            {
                var cfg = EnumDataTable.instance.Get(25, 1);
                _birdFoodChangeConfig = cfg;
            }

            return _birdFoodChangeConfig;
        }
    }

    /// <summary>
    /// Bird food still obtainable from recovery. For example, a max of 500 with 420 used leaves 80,
    /// and 520 used leaves 0.
    /// </summary>
    public int canGetBirdFood
    {
        get
        {
            return Mathf.Max(0, birdFoodChangeConfig.max - SdkManager.Player.GetValue<EMarketId>(EMarketId.misc_birdfood));
        }
    }
    #endregion

    #region 回收
    /// <summary>
    /// Tip text found once through a fixed child path under the recovery background and then
    /// cached.
    /// </summary>
    private UnityEngine.UI.Text _recoverTip;

    public UnityEngine.UI.Text recoverTip
    {
        get
        {
            if (!_recoverTip)
                _recoverTip = recoveryPanelBgs.GetChild(1).GetChild(1).GetComponent<Text>();
            return _recoverTip;
        }
    }

    /// <summary>
    /// Lazy recovery stock list. Unlike the diamond exchange it is not cleared on open, so it is
    /// built once while it has entries.
    /// </summary>
    public List<FStockItem> recoveryExchangeConfig
    {
        get
        {
            if (_recoveryExchangeConfig.Count <= 0)
            {
                InitRecoveryExchangeConfig();
            }

            return _recoveryExchangeConfig;
        }
    }

    private void InitRecoveryExchangeConfig()
    {
        List<IServerConfig> marketConfigs = ServerDataTable.GetConfigs("Market");
        foreach (ServerConfig config in marketConfigs)
        {
            if (config == null) continue;
            if (CheckRecoveryConfigValid(config))
            {
                _recoveryExchangeConfig.Add(new FStockItem(config));
            }
        }
    }

    /// <summary>
    /// Accepts only configs whose triggering market id is 5000 to 5006 inclusive; configs without
    /// an EMarketId trigger pass.
    /// </summary>
    private bool CheckRecoveryConfigValid(ServerConfig config)
    {
        foreach (var bean in config.beans)
        {
            if (bean.configType == "Trigger")
            {
                var enumConfig = EnumDataTable.instance.Get(bean.tid, bean.key);
                if (enumConfig.e is EMarketId)
                {
                    EMarketId id = (EMarketId) enumConfig.e;
                    if ((int) id < 5000 || (int) id > 5006)
                    {
                        return false;
                    }
                }
            }
        }
        return true;
    }
    private void InitRecoveryPanelPropCmp()
    {
        if (recoveryPage)
        {
            List<PropData> props = new List<PropData>
            {
                new PropData(EPropId.misc_birdfood)
            };
            recoveryPagePropComponent.Init(props);
        }
    }

    /// <summary>
    /// Besides hiding the dialog, resets the currency strip to bird food only, undoing the extra
    /// price item a row click adds.
    /// </summary>
    private void HideRecoveryExchange()
    {
        recoveryPageExchange.gameObject.SetActive(false);
        List<PropData> props = new List<PropData>
        {
            new PropData(EPropId.misc_birdfood)
        };
        recoveryPagePropComponent.Init(props);
        recoveryPagePropComponent.UpdateComponent();
    }

    private void InitRecoveryPanel()
    {
        recoveryPage.gameObject.SetActive(true);

        pageSelectBtn5.GetComponent<Image>().color = _selectColor;
        pageSelectBtn5.GetComponentInChildren<Text>().color = _selectTextColor;
    }
    
    private void UpdateRecoveryStockNum()
    {
        for (int i = 0; i < scrollListRecovery.childCount; i++)
        {
            FStockItem item = recoveryExchangeConfig[i];
            scrollListRecovery.GetChild(i).GetChild(3).GetComponent<Text>().text =
                item.maxExchange > 0
                    ? string.Format(
                        Lang.T(kBirdFoodStockDesc, kBirdFoodStockDescReplace), GetStockNum(item))
                    : "";
        }
    }

    /// <summary>
    /// After a recovery exchange, refreshes each row's owned count of its price item, then the cap
    /// tip.
    /// </summary>
    private void UpdateRecoveryItemNum()
    {
        for (int i = 0; i < scrollListRecovery.childCount; i++)
        {
            FStockItem item = recoveryExchangeConfig[i];
            Transform btn = scrollListRecovery.GetChild(i);
            int hadNum = SdkManager.Player.GetValue<EPropId>(item.price.id);
            btn.GetChild(1).gameObject.SetActive(true);
            btn.GetChild(3).gameObject.SetActive(true);
            btn.GetChild(3).GetChild(1).GetComponent<Text>().text = String.Format("{0}", hadNum);
        }
        UpdateRecoverTipContent();
    }

    /// <summary>
    /// Tip shows the stock hint followed by used and maximum bird food from recovery, such as
    /// "420/500" in the template's wording.
    /// </summary>
    private void UpdateRecoverTipContent()
    {
        var tip = recoverTip;
        if (tip)
            tip.text = Lang.T("UI/Market/StockTip") + "，" +
                       string.Format(Lang.T("UI/Market/RecoverOverTipContent"),
                           SdkManager.Player.GetValue<EMarketId>(EMarketId.misc_birdfood),
                           birdFoodChangeConfig.max);
    }
    
    /// <summary>
    /// Quantity dialog for recovery. When one unit costs more than the player owns, only the price
    /// item is locked; otherwise the dialog opens with totals that follow MultipleCmp. Close and
    /// confirm use the second set of diamond dialog buttons.
    /// </summary>
    private void ShowRecoveryExchange(FStockItem stock, Prop prop, int maxExchange)
    {
        var buyItem = recoveryPageExchange.GetChild(0).GetChild(7);
        var paySkuPanel = recoveryPageExchange.GetChild(0).GetChild(8);
        var costText = paySkuPanel.GetComponent<Text>();
        var buyText = buyItem.GetChild(1).GetComponent<Text>();

        int own = SdkManager.Player.GetValue<EPropId>(stock.price.id);
        MultipleCmp mcp =
            recoveryPageExchange.GetChild(0).GetChild(6).GetComponent<MultipleCmp>();
        mcp.Init(maxExchange, () =>
        {
            buyText.text = $"{stock.item.num * mcp.value}";
            costText.text = $"{stock.price.num * mcp.value} / {own}";
        });

        if (stock == null) return;
        if (stock.price.num > own)
        {
            recoveryPagePropComponent.ItemLockHandle(stock.price.id);
        }
        else
        {
            recoveryPageExchange.gameObject.SetActive(true);

            diamondBgCloseBtn1.onClick.RemoveAllListeners();
            diamondBgCloseBtn1.onClick.AddListener(HideRecoveryExchange);
            diamondBgConfirmBtn1.onClick.RemoveAllListeners();
            diamondBgConfirmBtn1.onClick.AddListener(() =>
            {
                HideRecoveryExchange();
                if (mcp.value <= 0)
                    return;
                ExchangeHandle(stock.marketId, "RecoveryExhcange", mcp.value,
                    () =>
                    {
                        UpdateRecoveryItemNum();
                        AnalyzeManager.MarketExchange("recyclePage", stock.item.id, stock.item.num, 
                            stock.price.id, stock.price.num);
                    });
            });
            SetCostSprite(buyItem.GetChild(0).GetComponent<Image>(), PropManager.GetProp(stock.item.id).Image, 20);
            SetCostSprite(paySkuPanel.GetChild(0).GetComponent<Image>(), PropManager.GetProp(stock.price.id).Image, 20);
            buyText.text = $"{stock.item.num * mcp.value}";
            costText.text = $"{stock.price.num * mcp.value} / {own}";
        }
    }

    /// <summary>
    /// Sets the sprite and shrinks it to fit maxWH on its longer side, keeping the aspect ratio.
    /// For example, 64x32 with a limit of 24 becomes 24x12, and a 20x16 sprite keeps its size.
    /// </summary>
    public void SetCostSprite(Image source, Sprite sprite, float maxWH = 56)
    {
        source.sprite = sprite;
        var rt = source;
  
        float width = sprite.textureRect.width;
        float height = sprite.textureRect.height;
        if (width > maxWH || height > maxWH)
        {
            float max = Mathf.Max(sprite.textureRect.width, sprite.textureRect.height);
            float scale = maxWH / max;
            width = scale * sprite.textureRect.width;
            height = scale * sprite.textureRect.height;
        }
        rt.rectTransform.sizeDelta = new Vector2(width, height);
    }

    /// <summary>
    /// Fills a recovery row. Child 3 shows how many of the price item the player owns, with its
    /// icon limited to 18, instead of a stock count.
    /// </summary>
    public void InitRecoveryItemDetail(Transform btn, FStockItem stock, Prop prop)
    {
        if (!btn) return;
        var item = btn.GetChild(4).GetComponent<ObjectItem>();
        item.SetData(stock.item.id, stock.item.num, ObjectItem.ObjectItemStyle.Reward);
        btn.GetChild(2).GetComponent<Text>().text =
            !string.IsNullOrEmpty(stock.ovrdTitle) ? stock.ovrdTitle : prop.GetTranslatedName();

        SetCostSprite(btn.GetChild(5).GetComponentInChildren<Image>(true), PropManager.GetProp(stock.price.id).Image, _costIconMaxHeight);
        btn.GetChild(5).GetComponentInChildren<Text>(true).text = stock.price.num.ToString();
        btn.GetChild(5).gameObject.SetActive(stock.price.num > 0);
        btn.GetChild(6).gameObject.SetActive(stock.price.num <= 0);

        int hadNum = SdkManager.Player.GetValue<EPropId>(stock.price.id);
        btn.GetChild(1).gameObject.SetActive(true);
        btn.GetChild(3).gameObject.SetActive(true);
        btn.GetChild(3).GetChild(1).GetComponent<Text>().text = String.Format("{0}", hadNum);
        var icon = btn.GetChild(3).GetChild(1).GetChild(0).GetComponent<Image>();
        SetCostSprite(icon, PropManager.GetProp(stock.price.id).Image, 18);

        btn.gameObject.SetActive(true);
        btn.GetComponent<Button>().onClick?.RemoveAllListeners();
        btn.GetComponent<Button>().onClick?.AddListener(() =>
        {
            // The bird food cap is checked before anything else: a click is refused when the cap
            // is reached or when even one unit would exceed it. For example, 80 left with 100 per
            // unit is refused.
            if (SdkManager.Player.GetValue<EMarketId>(EMarketId.misc_birdfood) >= birdFoodChangeConfig.max)
            {
                RecoverOverflowHandle();
                return;
            }

            if (canGetBirdFood < stock.item.num)
            {
                RecoverOverflowHandle();
                return;
            }

            
            btn.DOPunchScale(Vector3.one * 0.1f, 0.1f, 10, 1).SetUpdate(true).OnComplete(() =>
            {
                btn.localScale = Vector3.one;
            });

            // The currency strip switches to bird food plus this row's price item while its dialog
            // is open.
            List<PropData> props = new List<PropData>
            {
                new PropData(EPropId.misc_birdfood),
                new PropData(stock.price.id)
            };
            recoveryPagePropComponent.Init(props);
            recoveryPagePropComponent.UpdateComponent();
            if (stock.price.num <= 0)
            {
                var request = new ItemOperateRequest("freeDiamond");
                SdkManager.MarketBuy(request, stock.marketId, 1).Subscribe(result =>
                {
                    if (!result.IsOk())
                    {
                        DialogController.ShowLostConnectRetryDialog();
                        return;
                    }
                    AnalyzeManager.MarketExchange("recyclePage", stock.item.id, stock.item.num, 
                        stock.price.id, stock.price.num);
                    Buy();
                });
                return;
            }

            if (stock.maxExchange <= 0)
            {
                int own = SdkManager.Player.GetValue<EPropId>(stock.price.id);
                int needCost = stock.price.num;
                if (needCost > own)
                {
                    DiamondCantExchangeHandle(btn, recoveryPagePropComponent, stock.price.id);
                    return;
                }
                // The dialog maximum is also limited by the cap. For example, owning 7 at a price
                // of 2 gives 3, while 250 bird food left at 100 per unit gives 2, so 2 is used.
                int canBuy =  needCost == 0 ? 999 : own / needCost ;
                // 用现有的量和鸟食现有量取小值
                canBuy = Mathf.Min(canBuy, canGetBirdFood / stock.item.num) ;
                ShowRecoveryExchange(stock, prop, canBuy);
            }
            else
            {
                int exChangeMax2 = GetStockNum(stock);
                if (exChangeMax2 > 0)
                {
                    int own = SdkManager.Player.GetValue<EPropId>(stock.price.id);
                    int needCost = stock.price.num;
                    if (needCost > own)
                    {
                        DiamondCantExchangeHandle(btn, recoveryPagePropComponent, stock.price.id);
                        return;
                    }
                    int canBuy = Mathf.Min(exChangeMax2, needCost == 0 ? 999 : own / needCost);
                    // 用现有的量和鸟食现有量取小值
                    canBuy = Mathf.Min(canBuy, canGetBirdFood / stock.item.num) ;
                    ShowRecoveryExchange(stock, prop, canBuy);
                }
                else
                {
                    CantExchangeHandle(btn, 2);
                    return;
                }
            }
        });
    }

    /// <summary>
    /// Shown when a recovery would push bird food past the cap.
    /// </summary>
    private void RecoverOverflowHandle()
    {
        DialogController.instance.ShowDialog(Lang.T("Common/OperateError", "操作失败"), Lang.T("UI/Market/RecoverOverflowContent", "已达到兑换鸟食的最大上限"),
            Lang.T("Common/Confirm", "确认"), "");
    }

    /// <summary>
    /// Opens the recovery page, draws a row per recovery stock, and refreshes the cap tip and the
    /// currency strip.
    /// </summary>
    public void OpenRecoveryPage()
    {
        DeactivateAllShopPage();
        HideRecoveryExchange();
        InitRecoveryPanel();
        scrollListRecovery.DeactivateAllChild();
        for (int i = 0; i < recoveryExchangeConfig.Count; i++)
        {
            if (scrollListRecovery.childCount <= i)
            {
                GameManager.Instance.Spawn(scrollListRecovery.GetChild(0).gameObject, scrollListRecovery);
            }

            FStockItem item = recoveryExchangeConfig[i];
            Prop prop = PropManager.GetProp(item.item.id);
            Transform btn = scrollListRecovery.GetChild(i);
            InitRecoveryItemDetail(btn, item, prop);
        }
        UpdateRecoverTipContent();
        recoveryPagePropComponent.UpdateComponent();
        AnalyzeManager.MarketPageChange("recyclePage");
    }
    #endregion
    
    #region 月卡

    /// <summary>
    /// Monthly card to diamond stock, kept out of the normal list by InitTokenShopConfig and
    /// offered through the month card row's second button.
    /// </summary>
    private FStockItem monthCardToDiamondItem;

    /// <summary>
    /// Shows token and diamond counters on the token shop's currency strip when the page exists.
    /// </summary>
    private void InitTokenPanel()
    {
        if (tokenShopPage)
        {
            List<PropData> props = new List<PropData>
            {
                new PropData(EPropId.misc_token),
                new PropData(EPropId.misc_diamond)
            };
            tokenShopPagePropComponent.Init(props);
        }
    }
    
    /// <summary>
    /// Both token lists come from one builder, so an empty list on either getter rebuilds both.
    /// </summary>
    public List<FStockItem> tokenShopConfig
    {
        get
        {
            if (_tokenShopConfig.Count <= 0)
            {
                InitTokenShopConfig();
            }

            return _tokenShopConfig;
        }
    }

    public List<FStockItem> giftTokenShopConfig
    {
        get
        {
            if (_giftTokenShopConfig.Count <= 0)
            {
                InitTokenShopConfig();
            }

            return _giftTokenShopConfig;
        }
    }

    /// <summary>
    /// Splits the token shop stocks: the ad reward, the month card and the monthly card to diamond
    /// stock are set aside, and everything else goes to the normal list in table order.
    /// </summary>
    private void InitTokenShopConfig()
    {
        _tokenShopConfig.Clear();
        _giftTokenShopConfig.Clear();
        List<IServerConfig> marketConfigs = ServerDataTable.GetConfigs("Market");
        FStockItem adFree = null;
        FStockItem fSpexial = null;
        foreach (ServerConfig config in marketConfigs)
        {
            if(config == null) continue;
            if (CheckTokenConfigValid(config))
            {
                FStockItem item = new FStockItem(config);

                EMarketId marketId = (EMarketId) config.trigger.e;
                if (marketId == EMarketId.ad2diamond)
                {
                    adFree = item;
                }
                else if (marketId == EMarketId.token2monthCard)
                {
                    fSpexial = item;
                }
                else if (marketId == EMarketId.monthCard2diamond)
                {
                    monthCardToDiamondItem = item;
                }
                else
                {
                    _tokenShopConfig.Add(item);
                }
            
            }
        }

        // The month card list gets the month card stock appended after the scan. The ad reward
        // goes to the front of the normal list only when ads are not blocked.
        _giftTokenShopConfig.Add(fSpexial);
        if (adFree != null && !SdkManager.BlockAd())
        {
            _tokenShopConfig.Insert(0, adFree);
        }
    }

    /// <summary>
    /// Accepts market ids 2000 to 2999 except the half-month card. A Condition bean with count 0
    /// shows the stock only while its market counter is 0 or less; with count 1 or more, only once
    /// the counter reaches that count. The first such Condition bean decides the result, so beans
    /// after it are not examined.
    /// </summary>
    private bool CheckTokenConfigValid(ServerConfig config)
    {
        foreach (var bean in config.beans)
        {
            if (bean.configType == "Trigger")
            {
                var enumConfig = EnumDataTable.instance.Get(bean.tid, bean.key);
                if (enumConfig.e is EMarketId)
                {
                    EMarketId id = (EMarketId) enumConfig.e;
                    if ((int) id < 2000 || (int) id >= 3000)
                    {
                        return false;
                    }

                    if (id == EMarketId.token2halfMonthCard)
                    {
                        return false;
                    }
                }
            }
            else if (bean.configType == "Condition")
            {
                var enumConfig = EnumDataTable.instance.Get(bean.tid, bean.key);
                if (enumConfig.e is EMarketId)
                {
                    EMarketId marketId = (EMarketId) enumConfig.e;
                    if (bean.cnt == 0)
                    {
                        return SdkManager.Player.GetValue<EMarketId>(marketId) <= 0;
                    }

                    if (bean.cnt >= 1)
                    {
                        return SdkManager.Player.GetValue<EMarketId>(marketId) >= bean.cnt;
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Disables the button and shows child 7 when the stock can no longer be bought.
    /// </summary>
    public void SetBtnStatus(Transform item, bool activate)
    {
        Button btn = item.GetComponent<Button>();
        if (btn)
        {
            btn.interactable = activate;
            item.GetChild(7).gameObject.SetActive(!activate);
        }
    }

    /// <summary>
    /// Month cards use their own sprites. Otherwise the reward amount picks one of seven tier
    /// sprites, halved first for first-buy doubles. For example, 600 with firstSign counts as 300
    /// and picks index 2. A non-empty list must hold seven sprites.
    /// </summary>
    private Sprite GetDiamondNumToSprite(FStockItem stockItem)
    {
        Sprite retImg = null;
        switch (stockItem.marketId)
        {
            case EMarketId.token2monthCard:
                return monthCardSprite;
            case EMarketId.token2halfMonthCard:
                return halfMonthCardSprite;
        }
        if(diamondLvSprites.Count > 0)
        {
            int num = stockItem.firstSign ? stockItem.item.num / 2 : stockItem.item.num;
            if (num < 100)
            {
                retImg = diamondLvSprites[0];
            }
            else if (num >= 100 && num < 200)
            {
                retImg = diamondLvSprites[1];
            }
            else if (num >= 200 && num < 500)
            {
                retImg = diamondLvSprites[2];
            }
            else if (num >= 500 && num < 1000)
            {
                retImg = diamondLvSprites[3];
            }
            else if (num >= 1000 && num < 2000)
            {
                retImg = diamondLvSprites[4];
            }
            else if (num >= 2000 && num < 4000)
            {
                retImg = diamondLvSprites[5];
            }
            else
            {
                retImg = diamondLvSprites[6];
            }
        }
        return retImg;
    }

    /// <summary>
    /// Opens the token shop, first notifying the ad SDK of the daily free diamond scenario, then
    /// redraws both lists.
    /// </summary>
    public void OpenTokenShopPage()
    {
        SdkManager.CallEntryAdScenario(SdkManager.AD.DailyFreeDiamond);
        DeactivateAllShopPage();
        HideTokenExchange();

        tokenShopPage.gameObject.SetActive(true);

        pageSelectBtn1.GetComponent<Image>().color = _selectColor;
        pageSelectBtn1.GetComponentInChildren<Text>().color = _selectTextColor;
        
        InitTokenScrollItems();
        tokenShopPagePropComponent.UpdateComponent();
        AnalyzeManager.MarketPageChange("tokenShopPage");
    }
    
    /// <summary>
    /// Draws the month card list and the normal list. The layout rebuild waits a frame so newly
    /// activated rows are measured.
    /// </summary>
    private void InitTokenScrollItems()
    {
        // 月卡
        contentGiftList.DeactivateAllChild();
        for (int i = 0; i < giftTokenShopConfig.Count; i++)
        {
            if (contentGiftList.childCount <= i)
            {
                GameManager.Instance.Spawn(contentGiftList.GetChild(0).gameObject, contentGiftList);
            }

            FStockItem item = giftTokenShopConfig[i];
            Prop prop = PropManager.GetProp(item.item.id);
            Transform btn = contentGiftList.GetChild(i);
            InitMonthCardItem(btn, item, prop);
        }
        
        scrollListTsf0.DeactivateAllChild();
        for (int i = 0; i < tokenShopConfig.Count; i++)
        {
                if (scrollListTsf0.childCount <= i)
                {
                    GameManager.Instance.Spawn(scrollListTsf0.GetChild(0).gameObject, scrollListTsf0);
                }

            FStockItem item = tokenShopConfig[i];
            Prop prop = PropManager.GetProp(item.item.id);
            Transform btn = scrollListTsf0.GetChild(i);
            InitStockItem(btn, item, prop);
            
        }

        UpdateEx.NextFrameRun(() =>
        {
            LayoutRebuilder.MarkLayoutForRebuild(contentGiftList.parent.rectTransform());
            
        });
    }

    /// <summary>
    /// Fills the month card row: remaining days, the price with its currency icon, and a double
    /// marker for first buy. Button 1 buys the card; button 2 claims the monthly card to diamond
    /// stock.
    /// </summary>
    private void InitMonthCardItem(Transform btn, FStockItem stock, Prop prop)
    {
        btn.gameObject.SetActive(true);
        string countDown = GetTokenRemainTime(stock);
        btn.GetChild(0).GetChild(0).GetComponent<Text>().text = countDown;
        btn.GetChild(0).gameObject.SetActive(!string.IsNullOrEmpty(countDown));
        Prop monthCardProp = PropManager.GetProp(stock.price.id);
        Text priceText =  btn.GetChild(1).GetChild(1).GetChild(0).GetComponent<Text>();
        priceText.text = stock.price.num.ToString();
        priceText.transform.GetChild(0).GetComponent<Image>().sprite = monthCardProp.Image;
        //翻倍
        btn.GetChild(1).GetChild(1).GetChild(1).gameObject.SetActive(stock.firstSign);
        //设置图片
        Sprite monthCardSprite = GetDiamondNumToSprite(stock);
        if (btn.GetChild(1).TryGetComponent(out Button buyBtn))
        {
            buyBtn.onClick.RemoveAllListeners();
            buyBtn.onClick?.AddListener(() =>
            {
                ShowTokenExchange(stock, monthCardSprite, btn, true);
            });
        }
        //  豪华月卡领取回钻按钮
        bool activeOveLux = SdkManager.Player.GetValue<ESpecialPrivilege>(ESpecialPrivilege.MonthlyCard) > 0;
        activeOveLux = activeOveLux && (monthCardToDiamondItem.maxExchange < 0 
                        || SdkManager.Player.GetValue<EMarketId>(monthCardToDiamondItem.marketId)  <  monthCardToDiamondItem.maxExchange);
        Transform oveLuxBtnTsf = btn.GetChild(2).GetChild(0);
        oveLuxBtnTsf.GetChild(0).gameObject.SetActive(activeOveLux);
        oveLuxBtnTsf.GetChild(1).gameObject.SetActive(activeOveLux);
        oveLuxBtnTsf.GetChild(2).gameObject.SetActive(activeOveLux);
        if (btn.GetChild(2).TryGetComponent(out Button useMonthCard))
        {
            useMonthCard.onClick.RemoveAllListeners();
            if (activeOveLux || testExchangeLimit)
            {
                useMonthCard.onClick?.AddListener(() =>
                {
                    if (monthCardToDiamondItem != null)
                    {
                        ShowTokenExchange(monthCardToDiamondItem, monthCardSprite, btn.GetChild(2), true);
                    }
                });
            }
        }
    }

    /// <summary>
    /// Fills a normal token row. Child 1 is the reward, 2 the name, 3 the price, 4 the free marker,
    /// 5 remaining time, 6 the first-buy double badge and 8 a red note.
    /// </summary>
    private void InitStockItem(Transform btn, FStockItem stock, Prop prop)
    {
        btn.gameObject.SetActive(true);
        ObjectItem item = btn.GetChild(1).GetComponent<ObjectItem>();
        item.SetData(stock.item.id, stock.item.num, ObjectItem.ObjectItemStyle.Gift);
        //给道具图片动态设置图片
        Sprite source = GetDiamondNumToSprite(stock);
        item.SetRewardSprite(source, 56);
        btn.GetChild(2).GetComponent<Text>().text = GetTokenShopItemName(stock, prop, true);
        btn.GetChild(3).GetComponentInChildren<Image>(true).sprite =
            stock.price.num > 0 ? PropManager.GetProp(stock.price.id).Image : null;
        btn.GetChild(3).GetComponentInChildren<Text>(true).text = stock.price.num.ToString();
        btn.GetChild(3).gameObject.SetActive(stock.price.num > 0);
        btn.GetChild(4).gameObject.SetActive(stock.price.num <= 0);
        btn.GetChild(5).GetComponent<Text>().text = GetTokenRemainTime(stock);
        btn.GetChild(6).gameObject.SetActive(stock.firstSign);
        SetBtnStatus(btn, stock.maxExchange < 0 || SdkManager.Player.GetValue<EMarketId>(stock.marketId) < stock.maxExchange);

        btn.GetComponent<Button>().onClick?.RemoveAllListeners();
        btn.GetComponent<Button>().onClick?.AddListener(() =>
        {
            ShowTokenExchange(stock, source, btn, false);
        });

        // The ad reward row shows a red note while today's ad claims are below that market id's
        // configured max.
        int maxExchange =  EnumDataTable.GetEnumConfig(EMarketId.ad2diamond).max;
        bool showNote = stock.marketId == EMarketId.ad2diamond
                            && SdkManager.Player.GetValue<EMarketId>(EMarketId.ad2diamond) < maxExchange;
        btn.GetChild(8).gameObject.SetActive(showNote);
        if (showNote && btn.GetChild(8).TryGetComponent(out RedNoteBehaviour noteBehaviour))
        {
            noteBehaviour.SetNotifyType(RedNoteNotify.MarketToken, 2000ul);
        }
    }


    /// <summary>
    /// Month cards use a key made from the enum name. Other stocks show a name and amount, where
    /// the list view halves first-buy amounts to show the base amount. For example, 200 with
    /// firstSign lists as "x100" while the confirm dialog says 200; a non-empty ovrdTitle replaces
    /// both.
    /// </summary>
    private string GetTokenShopItemName(FStockItem stock, Prop prop, bool itemName = false)
    {
        switch (stock.marketId)
        {
            case EMarketId.token2monthCard:
            case EMarketId.token2halfMonthCard:
                return Lang.T($"UI/Market/{stock.marketId}");
            default:
                float num = itemName && stock.firstSign ? stock.item.num * 0.5f : stock.item.num;
                if (string.IsNullOrEmpty(stock.ovrdTitle))
                    return $"{prop.GetTranslatedName()} x{num}";
                else
                    return stock.ovrdTitle;
        }
    }

    /// <summary>
    /// For month cards, the days left are the privilege item's NextTime plus its Cnt days minus
    /// now, truncated to whole days. For example, NextTime 3 days ago with Cnt 30 gives 27; zero or
    /// fewer gives an empty string, which hides the label.
    /// </summary>
    private string GetTokenRemainTime(FStockItem stock)
    {
        string retStr= String.Empty;
        switch (stock.marketId)
        {
            case EMarketId.token2monthCard:
            case EMarketId.token2halfMonthCard:
                ServerItem item = SdkManager.Player.GetItem<ESpecialPrivilege>((ESpecialPrivilege)(stock.item.id));
                DateTime startTime = item.NextTime;
                int day = (startTime.AddDays(item.Cnt) - NtpEx.UtcNow).Days;
                retStr = day > 0? string.Format(Lang.T("UI/Market/tokenMonthCardRemainDesc", "剩余{0}天"), Mathf.Max(0,day)): String.Empty;
                break;
        }
        return  retStr;
    }

    /// <summary>
    /// Buys one unit through the market. First-buy and month card purchases change which stocks
    /// qualify, so both lists are rebuilt; other purchases only update this row's button. Month
    /// card purchases also request a market refresh.
    /// </summary>
    private void BuyTokenItem(FStockItem stock, Transform btn)
    {
        var item = new ItemOperateRequest("tokenExchange");
        SdkManager.MarketBuy(item, stock.marketId, 1).Subscribe(result =>
        {
            if (!result.IsOk())
            {
                DialogController.ShowLostConnectRetryDialog();
                return;
            }
            AnalyzeManager.MarketExchange("tokenShopPage", stock.item.id, stock.item.num, stock.price.id, stock.price.num);

            Buy();

            if (stock.firstSign || stock.marketId == EMarketId.token2monthCard
                || stock.marketId == EMarketId.token2halfMonthCard
                || stock.marketId == EMarketId.monthCard2diamond)
            {
                InitTokenShopConfig();
                InitTokenScrollItems();
            }
            else
            {
                SetBtnStatus(btn, stock.maxExchange < 0 || SdkManager.Player.GetValue<EMarketId>(stock.marketId) < stock.maxExchange);
            }
            GameEvent.Send(EventIds.event_tokenShopBuyItem);

            if (stock.marketId == EMarketId.token2monthCard
                || stock.marketId == EMarketId.token2halfMonthCard)
            {
                var flushMarketItem = new ItemOperateRequest("market");
                SdkManager.MarketCronRefresh(flushMarketItem).Subscribe();
            }
        });
    }

    /// <summary>
    /// Cannot-afford feedback for token rows: month card rows keep the price text under child 1 and
    /// normal rows under child 3. That text flashes red and the token is locked in the currency
    /// strip.
    /// </summary>
    private void TokenCantExchangeHandle(Transform btn, PropComponent propComponent, EPropId propId, bool gift = false)
    {
        float time = 0.5f;
        DOTween.Kill(btn, true);
        Text t = null;
        if (gift)
        {
            var e = btn.GetChild(1);
            if (e)
            {
                t = e.GetComponentInChildren<Text>();
            }
        }
        else
        {
            t = btn.GetChild(3).GetComponentInChildren<Text>();
        }
        if (t)
        {
            DOTween.Kill(t, true);
            t.color = Color.red;
            t.DOColor(Color.white, time).SetUpdate(true);
        }
        propComponent.ItemLockHandle(propId);
    }
    
    /// <summary>
    /// Handles a token shop click. Free stocks require a watched ad and buy on completion, or show
    /// a not-ready message. Paid stocks check the balance and, for month cards, the day limit
    /// before opening the confirm dialog.
    /// </summary>
    private void ShowTokenExchange(FStockItem stock, Sprite source, Transform btn, bool gift)
    {
        if (stock != null)
        {
            if(stock.price.num <= 0)
            {
                // 加载广告
                if (SdkManager.IsAdReady(SdkManager.AD.DailyFreeDiamond))
                {
                    SdkManager.PlayAd(SdkManager.AD.DailyFreeDiamond, () =>
                    {
                        BuyTokenItem(stock, btn);
                        AnalyzeManager.PlayAd("freeDiamond");
                    });
                }
                else
                {
                    UIManager.Instance.ShowInfo(Lang.T("UI/AdReady", "Ads are preparing"));
                }
                return;
            }
            // 其他货币购买
            int own = SdkManager.Player.GetValue<EPropId>(stock.price.id);
            if (stock.price.num > own)
            {
                TokenCantExchangeHandle(btn, tokenShopPagePropComponent, EPropId.misc_token, gift);
            }
            else
            {
                if (stock.marketId == EMarketId.token2halfMonthCard
                    || stock.marketId == EMarketId.token2monthCard)
                {
                    // A month card is refused when Claimed is above the configured maximum minus
                    // this card's count plus one. For example, a maximum of 60 and a card count of
                    // 30 blocks once Claimed exceeds 31.
                    int cnt = EMarketIdConfig.monthCardConfig[stock.marketId].Item3;
                    if (SdkManager.Player.GetItem<ESpecialPrivilege>(ESpecialPrivilege.MonthlyCard)
                            .Claimed > ESpecialPrivilegeConfig.configs[ESpecialPrivilege.MonthlyCard].Item1 - cnt + 1)
                    {
                        DialogController.instance.ShowDialog(Lang.T("Common/OperateError", "操作失败"),
                            Lang.TF("UI/Market/MonthCardIsLimit", "最多购买{0}天月卡",
                                ESpecialPrivilegeConfig.configs[ESpecialPrivilege.MonthlyCard].Item1),
                            Lang.T("Common/Confirm", "确认"), "");
                        return;
                    }
                }

                tokenShopPageExchange.gameObject.SetActive(true);
                bgTokenCloseBtn.onClick.RemoveAllListeners();
                bgTokenCloseBtn.onClick.AddListener(HideTokenExchange);

                bgTokenConfirmBtn.onClick.RemoveAllListeners();
                bgTokenConfirmBtn.onClick.AddListener(() =>
                {
                    HideTokenExchange();
                    // The balance is checked again on confirm, because it may have changed while
                    // the dialog was open.
                    if (SdkManager.Player.GetValue<EPropId>(stock.price.id) >= stock.price.num)
                    {
                        BuyTokenItem(stock, btn);
                    }
                    else
                    {
                        float time = 0.5f;
                        var t = btn.GetChild(4).GetComponentInChildren<Text>();
                        if (t)
                        {
                            var oldColor = t.color;
                            t.color = Color.red;
                            t.DOColor(oldColor, time).SetUpdate(true);
                        }
                        
                        tokenShopPagePropComponent.ItemLockHandle(EPropId.misc_token);
                    }
                });

                bgTokenObjectItem.SetData(stock.item.id, stock.item.num, ObjectItem.ObjectItemStyle.Gift);
                bgTokenObjectItem.SetRewardSprite(source, 56);

                string itemName = GetTokenShopItemName(stock, PropManager.GetProp(stock.item.id));
                bgTokenDescTxt.text = string.Format(Lang.T("UI/Market/tokenConfrimDesc", "使用{0}个{1}兑换{2}？"),
                    stock.price.num, PropManager.GetProp(stock.price.id).GetTranslatedName(), itemName);
            }
        }
    }

    private void HideTokenExchange()
    {
        tokenShopPageExchange.gameObject.SetActive(false);
    }
    #endregion

    /// <summary>
    /// One drop-table row: the shown item, its count, and its relative weight within the chest.
    /// </summary>
    public struct ChestItem
    {
        public EPropId id;
        public int num;
        public float portion;
    }

    public struct RewardItem
    {
        public EPropId id;
        public int num;
    }

    /// <summary>
    /// Market stock decoded from a server config's beans. Trigger sets the market id and limit,
    /// Consume the price, Reward the items, and Condition the first-buy flag.
    /// </summary>
    public class FStockItem
    {
        public Sprite ovrdImg;
        public string ovrdTitle;
        public int stockId;

        public EMarketId marketId;

        public FPropNum item;

        public FPropNum price;

        /// <summary>
        /// Set to the same value as price by the Consume bean.
        /// </summary>
        public FPropNum originPrice;

        public FPropNum firstBuyExtraItem;

        public string sellEndTime;

        public string stockDesc;

        /// <summary>
        /// Purchase limit from the trigger's enum config. Token shop checks treat negative values
        /// as unlimited, while GetStockNum floors any limit minus uses at zero.
        /// </summary>
        public int maxExchange;

        /// <summary>
        /// True when the config's Condition bean has a count of 0 or less, except for the month
        /// card; pages use it for double-reward badges and halved list amounts.
        /// </summary>
        public bool firstSign;

        public EStockType stockType;

        public EFirstChargeType firstChargeType;

        /// <summary>
        /// True while a first-charge type is set and the player has no record of it yet.
        /// </summary>
        public bool firstBuy
        {
            get
            {
                if (firstChargeType == EFirstChargeType.none)
                {
                    return false;
                }
                return !SdkManager.Player.Exist<EFirstChargeType>(firstChargeType);
            }
        }

        /// <summary>
        /// Sell end time parsed from the config string, or the current network time when none is
        /// set; DateTime.Parse throws on an unparsable string.
        /// </summary>
        public DateTime vSellEndTime
        {
            get
            {
                if (string.IsNullOrEmpty(sellEndTime))
                {
                    return NtpEx.UtcNow;
                }
                return DateTime.Parse(sellEndTime);
            }
        }

        public List<FPropNum> items = new List<FPropNum>();

        /// <summary>
        /// Price and original price start as none with 0, so a config without a Consume bean yields
        /// a free stock that the pages treat as the free branch.
        /// </summary>
        public FStockItem(ServerConfig config)
        {
            price = new FPropNum
            {
                id = EPropId.none,
                num = 0
            };

            originPrice = new FPropNum
            {
                id = EPropId.none,
                num = 0
            };
            foreach (ServerBean bean in config.beans)
            {
                switch (bean.configType)
                {
                    case "Trigger":
                        var triggerConfig = EnumDataTable.instance.Get(bean.tid, bean.key);

                        EMarketId stockMarketId = (EMarketId) triggerConfig.e;
                        marketId = stockMarketId;
                        maxExchange = triggerConfig.max;
                        // Market ids 1015 to 1023 are team contracts: the offset from 1015 selects
                        // the team from TEAM_ONE onward. The limit becomes min(2, Enhanced minus
                        // the team's status plus contracts already bought). For example, 1017 maps
                        // to TEAM_ONE + 2.
                        if ((int) stockMarketId >= 1015 && (int) stockMarketId <= 1023)
                        {
                            ETeamId teamId = (ETeamId) ((int) ETeamId.TEAM_ONE +
                                                        ((int) stockMarketId - 1015));
                            maxExchange = Mathf.Min(2, (((int) ETeamStatus.Enhanced)
                                                        - SdkManager.Player.GetValue<ETeamId>(teamId)
                                                        + SdkManager.Player.GetValue<EMarketId>(stockMarketId)));
                        }
                        break;
                    case "Consume":
                        var config1 = EnumDataTable.instance.Get(bean.tid, bean.key);
                        EPropId priceItemId = (EPropId) config1.e;
                        price.id = priceItemId;
                        price.num = bean.cnt;
                        originPrice.id = priceItemId;
                        originPrice.num = bean.cnt;
                        break;
                    // Every supported reward is kept in items, and the first one becomes item.
                    // Teams are stored with EPropId.none and their teamId, and special privileges
                    // are cast into the EPropId range.
                    case "Reward":
                        var config2 = EnumDataTable.instance.Get(bean.tid, bean.key);
                        if (config2.e is EPropId)
                        {
                            EPropId id = (EPropId) config2.e;
                            FPropNum obj = new FPropNum
                            {
                                id = id,
                                num = bean.cnt
                            };
                            items.Add(obj);
                            if (item == null)
                                item = obj;
                        } else if (config2.e is ETeamId)
                        {
                            ETeamId id = (ETeamId) config2.e;
                            FPropNum obj = new FPropNum
                            {
                                id = EPropId.none,
                                num = bean.cnt,
                                teamId = id
                            };
                            items.Add(obj);
                            if (item == null)
                                item = obj;
                        } else if (config2.e is ESpecialPrivilege)
                        {
                            ESpecialPrivilege id = (ESpecialPrivilege) config2.e;
                            FPropNum obj = new FPropNum
                            {
                                id = (EPropId) id,
                                num = bean.cnt
                            };
                            items.Add(obj);
                            if (item == null)
                                item = obj;
                        }

                        break;
                    case "Condition":
                        // This check reads marketId, so it relies on the Trigger bean coming
                        // before the Condition bean in the config.
                        firstSign = bean.cnt <= 0;
                        if (marketId == EMarketId.token2monthCard)
                        {
                            firstSign = false;
                        }
                        break;
                }
            }
        }
    }
}
