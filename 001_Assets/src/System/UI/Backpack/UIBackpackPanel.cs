/*
 * Runs the backpack screen: it lists the player's server items in a six-column grid, split by tag,
 * and shows a detail area for the selected item. When the panel becomes active, it builds the tag
 * buttons, selects All, and reloads the grid. SelectTag filters and sorts the items into
 * itemStatusList, which the table view's data-source callbacks read. Each cell that appears
 * installs a click action. That action fills the detail area and records the cell's index per tag
 * in tagIndexDict, so ReloadData can replay the click on that cell later. Skin items go to a
 * separate show page instead of the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Builtin.Common.Framework;
using BraroNia.Services.Core;
using Extensions;
using Framework.Factory;
using Framework.Language;
using Framework.Resource;
using Framework.UIKit;
using UIKit;
using UnityEngine;
using UnityEngine.UI;

using IResult = BraroNia.Services.Core.IResult<System.Collections.Generic.List<ServerItem>,
 Extensions.Err>;
using Lang = Framework.Language.Lang;

public class UIBackpackPanel : UIView, IUITableViewDelegate, IUITableViewDataSource, IUIGridViewDataSource
{
 [SerializeField]
 private UITableViewCell cellPrefab;

 public RectTransform contentMenu;
 public Image menuBg;
 public RectTransform pagesStorePage;
 public UITableView midGridUITableView;
 public RectTransform gridContent;
 public Text midTitleTxt;


 public Image imageIcon;
 public Text imageTypeText;
 public Text imageCollectionText;
 public Text contentTitleTxt;
 public ScrollableText contentInfoTxt;
 public ScrollableText contentGetwayTxt;
 public Button layoutButton;
 public RectTransform pagesShowPage;
 public UIBackpackShowPage pagesShowPageUIBackpackShowPage;
 /// <summary>
 /// Never returns null; an empty list is created on first read, so NumberOfCellsInTableView and
 /// PageSwitch can read it before any tag is selected.
 /// </summary>
 public List<ServerItem> itemStatusList
 {
  get => _itemStatusList ??= new List<ServerItem>();
  set => _itemStatusList = value;
 }
 #region Tag


 UIBackpackPanel.ETag _selectTagIndex;
 List<ServerItem> _itemStatusList;

 [SerializeField]
 ReferenceDict<ETag, Sprite> _tagIcons;
 Dictionary<ETag, BackpackTag> _tags;
 /// <summary>
 /// Remembers the last clicked grid index per tag, starting at 0, so switching back to a tag
 /// restores its selection. Only All, Character, Chest and Material get entries; ReloadData reads
 /// this with the current tag as the key.
 /// </summary>
 public Dictionary<ETag, int> tagIndexDict
 {
  get
  {
   if (_tagIndexDict == null)
   {
    _tagIndexDict = new Dictionary<ETag, int>();
    _tagIndexDict.Add(ETag.All, 0);
    _tagIndexDict.Add(ETag.Character, 0);
    _tagIndexDict.Add(ETag.Chest, 0);
    _tagIndexDict.Add(ETag.Material, 0);
   }

   return _tagIndexDict;
  }
 }
 #endregion

 BackpackItem _preSelectItem;
 Dictionary<ETag, int> _tagIndexDict;
 void Awake()
 {
  layoutButton.onClick.AddListener(JumpAction);
  
  // The table view pulls cell count, size, columns and cell contents from this panel through these
  // two references.
  midGridUITableView.@delegate = this;
  midGridUITableView.dataSource = this;
 }

 public override Task WillSetActive(bool active)
 {
  if (active)
  {
   // Tags are built before SelectTag runs, because SelectTag indexes _tags by the chosen tag.
   InitTags();
   SelectTag(ETag.All);
  }

  return base.WillSetActive(active);
 }

 public override void DidSetActive(bool active)
 {
  base.DidSetActive(active);
  if (active)
  {
   // The reload waits until after activation, once the grid is on screen, so the remembered cell
   // can be found among the loaded cells.
   ReloadData();
   
  }
 }

 void Update()
 {
  // Pressing F1 resets the view to the All tag and rebuilds the grid.
  if (Input.GetKeyDown(KeyCode.F1))
  {
   SelectTag(ETag.All);
   ReloadData();
  }
 }
 /// <summary>
 /// 初始化标签按钮
 /// </summary>
 void InitTags()
 {
  _tags ??= new Dictionary<ETag, BackpackTag>();
  // tagTypes and notifyTypes are parallel arrays: index i pairs a tag with its red-dot channel and
  // is also the spawn index of its button.
  var tagTypes = new[] { ETag.All, ETag.Chest, ETag.Character, ETag.Material, ETag.Skin };
  var notifyTypes = new[]
  {
   RedNoteNotify.BackpackSub, // 全部
   RedNoteNotify.BackpackBox, // 宝箱
   RedNoteNotify.BackpackTeam, // 拳手
   RedNoteNotify.BackpackMaterial, // 材料
   RedNoteNotify.BackpackSkin // 拳手皮肤
  };
  for (int i = 0; i < tagTypes.Length; i++)
  {
   var tagType = tagTypes[i];
   // Each button is requested by its position index under the menu background, and then stored in
   // _tags under its tag.
   var button = SpawnFactory.EasyGet<BackpackTag>(i, menuBg.transform);

   button.titleTxt.text = _tagTranslates.Value[tagType].T();
   button.bgIcon.sprite = _tagIcons.Get(tagType);
   button.SetNormalColor();
   // tagType is a fresh local on each pass, so each closure selects its own tag rather than the
   // last one in the loop.
   button.bgBtn.onClick.AddListener(() => SelectTag(tagType));

   var t = button.transform.Find("redDot");
   if (t && t.TryGetComponent<RedNoteBehaviour>(out var red))
   {
    red.SetNotifyType(notifyTypes[i]);
   }

   _tags[tagType] = button;
  }
 }

 void JumpAction()
 {
  
 }

 /// <summary>
 /// 重新加载数据
 /// </summary>
 void ReloadData()
 {
  midGridUITableView.ReloadData();
  // Replays the selection saved for the current tag after the rows are rebuilt.
  InitTabViewAndCardInfo(midGridUITableView, tagIndexDict[_selectTagIndex]);
 }

 /// <summary>
 /// 初始化单元格和物品详情
 /// </summary>
 void InitTabViewAndCardInfo(UITableView tableView, int index)
 {
  // The lookup only finds cells that are currently loaded, for example when the list is empty or
  // the index is off screen.
  var cell = tableView.GetLoadedCell<BackpackItem>(index);
  if (cell)
  {
   // Running the cell's stored click callback applies the same detail update and highlight as a
   // user tap.
   cell.objectItem.clickCallback.Invoke();
  }
  else
  {
   // With no cell to select, the title, info, icon and text fields of the detail area are all
   // cleared.
   ClickAction(string.Empty, string.Empty);
   InitContentInfo(null, string.Empty, string.Empty, string.Empty);
  }
 }
 
 /// <summary>
 /// 选择某个标签时
 /// </summary>
 /// <param name="eTag"></param>
 void SelectTag(ETag eTag)
 {
  _selectTagIndex = eTag;

  // 所有标签按钮
  foreach (var button in _tags) 
   button.Value.SetNormalColor();
  // 当前选中的标签设置为选中状态
  _tags[eTag].SetSelectColor();

  midTitleTxt.text = _tagTranslates.Value[eTag].T();

  // Sort keys run from high to low. Team items get 4 and skins get 3. For props, names ending in
  // _s, _m and _l get 0, 1 and 2, diamond and token get 2, and any other prop gets its rarity.
  // Anything else gets -1. For example, misc_chest_l (2) is listed before misc_chest_s (0).
  itemStatusList = SdkManager.apiPlayer.Value.items
   .Where(SelectItem)
   .OrderByDescending(t =>
   {
    if (t.KeyIs<EPropId>())
    {
     var key = (EPropId)t.Key;
     string text = key.ToString();
     if (text.EndsWith("_s")) return 0;
     if (text.EndsWith("_m")) return 1;
     if (text.EndsWith("_l")) return 2;
     if (key == EPropId.misc_diamond || key == EPropId.misc_token)
      return 2;
     
     return (int)key.GetProp().rarity;
    }
    if (t.KeyIs<ETeamId>())
    {
     return 4;
    }
    if (t.KeyIs<ETeamSkin>())
    {
     return 3;
    }
    return -1;
   })
   .ToList();
  // PageSwitch decides whether the grid or the skin show page displays the new list.
  PageSwitch(_selectTagIndex);
 }
 
 
 
 /// <summary>
 /// 切换页面
 /// </summary>
 /// <param name="eTag"></param>
 public void PageSwitch(ETag eTag)
 {
  switch (eTag)
  {
   // These four tags share the grid page; the list is never null here because the property creates
   // it.
   case ETag.All or ETag.Material or ETag.Chest or ETag.Character:
   {
    pagesStorePage.gameObject.SetActive(true);
    pagesShowPage.gameObject.SetActive(false);
    if (itemStatusList != null)
    {
     ReloadData();
    }    
    break;
   }
   case ETag.Skin:
   {
    pagesStorePage.gameObject.SetActive(false);
    pagesShowPage.gameObject.SetActive(true);
    // Skins skip the grid, and the filtered list is handed straight to the show page.
    pagesShowPageUIBackpackShowPage.Init(itemStatusList);
    break;
   }
   case ETag.End:
    break;
  }
 }
 
 /// <summary>
 /// 是否要显示？
 /// </summary>
 /// <param name="item"></param>
 /// <returns></returns>
 bool SelectItem(ServerItem item)
 {
  // Items with a count of zero are hidden unless the debug flag allows them.
  if (item.Cnt == 0 && !ValueDebug.backpackAllowShowZero)
   return false;

  if (item.KeyIs<EPropId>())
  {
   var key = (EPropId)item.Key;
   switch (key)
   {
    // Currency-like props are never listed under any tag.
    case EPropId.misc_diamond:
    case EPropId.misc_token:
    case EPropId.misc_birdfood:
     return false;
   }

   switch (_selectTagIndex)
   {
    case ETag.All:
     // Under All, assembly, installation, place-in and place-out items are left out. Material
     // applies the same rule and also removes chests.
     return key.IsItem() && !key.IsAssemblyItem() && !key.IsInstallationItem() && !key.IsPlaceInItem() && !key.IsPlaceOutItem();
    case ETag.Material:
     return key.IsItem() && !key.IsAssemblyItem() && !key.IsInstallationItem() && !key.IsPlaceInItem() && !key.IsPlaceOutItem() && !key.IsChestItem();
    case ETag.Chest:
     return key.IsChestItem();
   }
  }
  else if (item.KeyIs<ETeamId>())
  {
   switch (_selectTagIndex)
   {
    case ETag.All:
    case ETag.Character:
     //排除默认拳手（自定义拳手不计算）
     if (item.Key == -1)
      break;
     return true;
   }
  }
  else if (item.KeyIs<ETeamSkin>() && _selectTagIndex == ETag.Skin)
  {
   var key = (ETeamSkin)item.Key;
   var tid = key.ToTeamId();
   // For a skin, the player must own it. Owning both the skin and its team is enough. Otherwise
   // the team needs a preset and the key must not be a multiple of 100; for example, a key of 1200
   // is rejected.
   if (SdkManager.Player.Exist(key) && SdkManager.Player.Exist(tid))
    return true;
   if (!TeamManager.Instance.TeamPresetDict.ContainsKey(tid))
    return false;
   if (SdkManager.Player.Exist(key) && item.Key % 100 != 0)
    return true;
   return false;
  }
  return false;
 }
 /// <summary>
 /// 点击某个物品时
 /// </summary>
 /// <param name="title"></param>
 /// <param name="info"></param>
 public void ClickAction(string title, string info)
 {
  contentTitleTxt.text = title;
  contentInfoTxt.text = info;
  // The jump button is hidden on every selection; its handler is empty.
  layoutButton.SetVisible(false);
 }

 /// <summary>
 /// 物品详情
 /// </summary>
 /// <param name="sprite"></param>
 /// <param name="type"></param>
 /// <param name="collection"></param>
 /// <param name="getWay"></param>
 /// <param name="rotation"></param>
 void InitContentInfo(Sprite sprite, string type, string collection, string getWay, bool rotation = false)
 {
  imageIcon.gameObject.SetActive(sprite != null);
  if (sprite)
   SetSprite(imageIcon, sprite, 60f);
  imageTypeText.text = type;
  // Team items tilt the icon by 10 degrees around z; all other items reset it upright.
  imageIcon.transform.rotation = rotation ? Quaternion.Euler(new Vector3(0, 0, 10)) : Quaternion.identity;
  imageCollectionText.text = collection;
  contentGetwayTxt.text = getWay;
 }

 /// <summary>
 /// 详情图
 /// </summary>
 /// <param name="source"></param>
 /// <param name="sprite"></param>
 /// <param name="maxWH"></param>
 public void SetSprite(Image source, Sprite sprite, float maxWH = 56f)
 {
  source.sprite = sprite;
  var x = sprite.textureRect.width;
  var y = sprite.textureRect.height;
  // Shrinks the sprite so its longer side equals maxWH while keeping the aspect ratio. For
  // example, 120x60 with maxWH 60 gives a factor of 0.5, so the size becomes 60x30. Sprites that
  // already fit keep their native size.
  if (x > maxWH || y > maxWH)
  {
   var max = Mathf.Max(sprite.textureRect.width, sprite.textureRect.height);
   var multi = maxWH / max;
   x = multi * sprite.textureRect.width;
   y = multi * sprite.textureRect.height;
  }
  source.rectTransform.sizeDelta = new Vector2(x, y);
 }

 /// <summary>
 /// 当某个单元格出现在表格视图中时
 /// </summary>
 /// <param name="tableView"></param>
 /// <param name="index"></param>
 public void CellAtIndexInTableViewWillAppear(UITableView tableView, int index)
 {
  var cell = tableView.GetLoadedCell<BackpackItem>(index);
  var itemStatus = itemStatusList[index];
  // These locals are captured by the click closure below, so each cell's click shows the data it
  // was bound with. type and getWay stay empty for every kind.
  var title = string.Empty;
  var info = string.Empty;
  Sprite sprite = null;
  var type = string.Empty;
  var collection = string.Empty;
  var getWay = string.Empty;
  var rotation = false;
  if (itemStatus.KeyIs<EPropId>())
  {
   var key = (EPropId)itemStatus.Key;
   // 道具类型 (objectItem)
   cell.objectItem.SetData(key, itemStatus.Cnt);
   var prop = key.GetProp();
   title = prop.GetTranslatedName();
   info = prop.GetTranslatedInfo();
   sprite = prop.Image;
   collection = string.Format("UI/Backpack/CollectionNum".T("已拥有：{0}"), itemStatus.Cnt);
   // The three chest sizes report to the box red-dot channel; all other props report to the
   // material channel.
   if (key == EPropId.misc_chest_l || key == EPropId.misc_chest_m || key == EPropId.misc_chest_s)
   {
    cell.redDotRedNoteBehaviour.SetNotifyType(RedNoteNotify.BackpackBox, (ulong)key);
   }
   else
   {
    cell.redDotRedNoteBehaviour.SetNotifyType(RedNoteNotify.BackpackMaterial, (ulong)key);
   }
  }
  else if (itemStatus.KeyIs<ETeamId>())
  {
   var key = (ETeamId)itemStatus.Key;
   // ETeamId 类型 (objectItem)
   cell.objectItem.SetData(key, itemStatus.Cnt);
   var preset = TeamManager.Instance.GetPresetTeamByTeamId(key);
   if (cell.objectItem.icon.TryGetComponent<OverrideEnumDetail>(out var overrideEnumDetail) 
       && overrideEnumDetail.CanOverride(key))
   {
    title = overrideEnumDetail.GetName(key);
    info = overrideEnumDetail.GetInfo(key);
   }
   else
   {
    title = preset.GetTranslatedName();
    info = preset.GetTranslatedInfo();
   }
   sprite = preset.img;
   // The collected count is shown out of a fixed total of 3.
   collection = string.Format("UI/Backpack/Collection".T("【已收集：{0}/{1}】"), SdkManager.Player.GetValue(key),
    3);
   rotation = true;
   cell.redDotRedNoteBehaviour.SetNotifyType(RedNoteNotify.BackpackTeam, (ulong)key);
  }
  else if (itemStatus.KeyIs<ETeamSkin>())
  {
   var key = (ETeamSkin)itemStatus.Key;
   // ETeamSkin 类型 (objectItem)
   cell.objectItem.SetData(key, itemStatus.Cnt);

   var preset = TeamManager.Instance.GetPresetTeamByTeamId(key.ToTeamId());
   title = key.GetTranslatedName();
   info = preset.GetTranslatedInfo();
   cell.redDotRedNoteBehaviour.SetNotifyType(RedNoteNotify.BackpackSkin, (ulong)itemStatus.Key, (ulong)key);
  }
  cell.selectImg.gameObject.SetActive(false);
  cell.objectItem.SetAction(() =>
  {
   ClickAction(title, info);
   // 详情信息
   InitContentInfo(sprite, type, collection, getWay, rotation);
   // 红点处理
   if (cell.redDotRedNoteBehaviour)
    RedNoteMgr.instance.SetNotifyKeyValue(cell.redDotRedNoteBehaviour.notifyDesc, false);
   
   // Storing the index lets ReloadData reselect this cell when the tag is shown again.
   tagIndexDict[_selectTagIndex] = index;
   // Only one highlight is visible at a time: the previously clicked cell is unmarked before this
   // one is marked and remembered.
   _preSelectItem?.selectImg.gameObject.SetActive(false);
   cell.selectImg.gameObject.SetActive(true);
   cell.selectImg.transform.EasyPunch();
   _preSelectItem = cell;
  }); 
 }

 /// <summary>
 /// 当某个单元格从表格视图中消失时
 /// </summary>
 /// <param name="tableView"></param>
 /// <param name="index"></param>
 public void CellAtIndexInTableViewDidDisappear(UITableView tableView, int index)
 {
 }

 /// <summary>
 /// 获取单个单元格
 /// </summary>
 /// <param name="tableView"></param>
 /// <param name="index"></param>
 /// <returns></returns>
 public UITableViewCell CellAtIndexInTableView(UITableView tableView, int index)
 {
  // Cells come from a pool and are recycled when they scroll out, so their contents are rebound in
  // the WillAppear callback.
  return midGridUITableView.ReuseOrCreateCell(cellPrefab, UITableViewCellLifeCycle.RecycleWhenDisappeared);
 }

 /// <summary>
 /// 获取材料数量
 /// </summary>
 /// <param name="tableView"></param>
 /// <returns></returns>
 public int NumberOfCellsInTableView(UITableView tableView)
 {
  return itemStatusList.Count;
 }
 
 /// <summary>
 /// 每个物品的大小
 /// </summary>
 /// <param name="tableView"></param>
 /// <param name="index"></param>
 /// <returns></returns>
 public float LengthForCellInTableView(UITableView tableView, int index)
 {
  // Each cell is 80 units along the scroll direction.
  return 80;
 }

 /// <summary>
 /// 每一行有多少列
 /// </summary>
 /// <param name="grid"></param>
 /// <param name="rowIndex"></param>
 /// <returns></returns>
 public int NumberOfColumnPerRow(UITableView grid, int rowIndex)
 {
  // A fixed six columns per row; the last partial row is packed to the left or bottom.
  return 6;
 }

 /// <summary>
 /// 最后一行是否要左对齐或者右对齐
 /// </summary>
 /// <param name="grid"></param>
 /// <returns></returns>
 public UITableViewAlignment AlignmentOfCellsAtLastRow(UITableView grid)
 {
  return UITableViewAlignment.LeftOrBottom;
 }
 
 /// <summary>
 /// 标签名
 /// </summary>
 readonly Lazy<Dictionary<ETag, string>> _tagTranslates = new(() => new()
 {
  { ETag.All, "UI/Backpack/All" },
  { ETag.Character, "UI/Backpack/Character" },
  { ETag.Material, "UI/Backpack/Material" },
  { ETag.Chest, "UI/Backpack/Chest" },
  { ETag.Skin, "UI/Backpack/Skin" },
 });
 public enum ETag
 {
  All,
  Character,
  Material,
  Chest,
  Skin,
  /// <summary>
  /// Marks the end of the enum; PageSwitch ignores it, and it has no button.
  /// </summary>
  End
 }
}
