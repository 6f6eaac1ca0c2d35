/*
 * Turns a long-pressed UI element into a tooltip. Detail.Generated reads the element's Spine
 * skeleton or sprite asset name, looks it up in DetailAssetConfigClass.instance.configs, and fills
 * name and info; for EPropId entries it also fills level stats in props. DetailController polls
 * every frame. GetUI hides all views, then picks the long-press gesture with the highest key whose
 * current UI element is still the one it started on. It regenerates lastDetail only when that
 * element changes and places the view for that key beside it inside the canvas. GetGo separately
 * records the scene object under the same gesture.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Framework;
using Framework.Behaviours.Interface;
using Lean.CodeGen;
using Lean.Pool;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Spine.Unity;
using HedgehogTeam.EasyTouch;
using UnityEngine.UI.Extensions;
using Framework.Factory;

/// <summary>
/// Holds one tooltip's text and stats; nothingToShow marks the fallback built when no config
/// matches, which GetUI skips instead of showing.
/// </summary>
[Serializable]
public class Detail
{
    /// <summary>
    /// Sprite names that are not looked up themselves: GetSpriteName replaces them with the name of
    /// a child SkeletonGraphic's data asset or of another child Image's sprite.
    /// </summary>
    public static string[] ignores =
    {
        "UIList07_28",
        "UIList07_29",
        "UIList07_30",
        "UIList07_42",
        "MarketUI_1_1",
        "MissionUI_1_7"
    };

    public string name;
    public string info;
    public bool showCollector = false;
    /// <summary>
    /// Read only by the parameterless SetPropDetail, which takes the prop id from map.extInfo.
    /// </summary>
    public DetailViewMap map;

    /// <summary>
    /// Filled with the keys hp, atkSpd, dmg and range; stays null when no SetPropDetail overload
    /// runs, as for LPAssetExt entries or non-EPropId ids.
    /// </summary>
    public Dictionary<string, string> props;
    public bool nothingToShow = false;

    /// <summary>
    /// Builds a Detail for a UI transform and never returns null; when nothing matches, it returns
    /// a not-recorded entry with showCollector and nothingToShow set.
    /// </summary>
    public static Detail Generated(Transform transform)
    {
        // The skeleton is tried first, so because of the short-circuit || a visible
        // SkeletonGraphic on the same transform wins over an Image. If both fail, name is null and
        // the fallback text is just the prefix, since concatenating null adds nothing.
        if (GetSkeImageName(transform, out var name) || GetSpriteName(transform, out name))
        {
            // A name missing from configs, a null name from GetSpriteName, or a config of any
            // other type all fall out of the switch to the fallback below.
            if (name != null && DetailAssetConfigClass.instance.configs.TryGetValue(name, out var config))
            {
                switch (config)
                {
                    case LPAssetEnum assetEnum:
                    {
                        // An OverrideEnumDetail on the same transform may replace the text for
                        // this id; props are still built from the enum id either way.
                        if (transform.TryGetComponent<OverrideEnumDetail>(out var over) && over.CanOverride(assetEnum.id))
                        {
                            return new Detail
                            {
                                name = over.GetName(assetEnum.id),
                                info = over.GetInfo(assetEnum.id),
                            }.SetPropDetail(assetEnum.id);
                        }

                        return new Detail { name = assetEnum.Name(), info = assetEnum.Info() }.SetPropDetail(assetEnum.id);
                    }
                    // Ext assets carry only text, so props stays null.
                    case LPAssetExt assetExt:
                        return new Detail { name = assetExt.Name(), info = assetExt.Info() };
                }
            }
        }

        // 返回收录提示
        return new Detail
        {
            name = "没有收录" + name,
            info = "没有收录" + name,
            showCollector = true,
            nothingToShow = true
        };
    }

    /// <summary>
    /// Requires an Image with a sprite and non-zero alpha. For ignored sprite names it searches the
    /// subtree: first the first SkeletonGraphic from GetComponentsInChildren, which also checks
    /// trans itself. Otherwise it takes the first other Image whose own GetSpriteName succeeds,
    /// recursing through nested ignored sprites.
    /// </summary>
    private static bool GetSpriteName(Transform trans, out string name)
    {
        if (trans.TryGetComponent<Image>(out var image) && image.sprite != null && image.color.a != 0)
        {
            name = image.sprite.name;
            if (ignores.Contains(name))
            {
                var skes = trans.GetComponentsInChildren<SkeletonGraphic>();
                if (skes.Length > 0)
                {
                    name = skes[0].skeletonDataAsset.name;
                    return true;
                }

                var images = trans.GetComponentsInChildren<Image>();
                if (images.Length > 0)
                {
                    foreach (var uImage in images)
                    {
                        if (uImage != image)
                        {
                            // Each failing recursive call sets name to null. So if every other
                            // image fails, the method still returns true but with a null name;
                            // with no other images, the ignored name itself is kept.
                            if (GetSpriteName(uImage.transform, out name)) return true;
                        }
                    }
                }
            }

            return true;
        }

        name = null;
        return false;
    }

    /// <summary>
    /// Succeeds only for a SkeletonGraphic with an assigned data asset and non-zero alpha; the
    /// asset's name is the lookup key.
    /// </summary>
    private static bool GetSkeImageName(Transform trans, out string name)
    {
        if (trans.TryGetComponent<SkeletonGraphic>(out var skel) && skel.skeletonDataAsset != null && skel.color.a != 0)
        {
            name = skel.skeletonDataAsset.name;
            return true;
        }

        name = null;
        return false;
    }

    /// <summary>
    /// Resets props to a new, empty dictionary first, so it returns an empty set when map or
    /// map.extInfo is missing or bPropId is false.
    /// </summary>
    Detail SetPropDetail()
    {
        props = new Dictionary<string, string>();
        if (map != null && map.extInfo != null)
        {
            if (map.extInfo.bPropId)
            {
                var prop = PropManager.GetProp(map.extInfo.propId);
                var hp = prop.GetComponent<HPComponent>();


                var ai = prop.GetComponent<AIController>();
                // PropTimeNumDict must not be empty here, since First() throws on an empty
                // dictionary.
                if (PropManager.IsAssemblyItem(map.extInfo.propId))
                {
                    var craft = prop.GetComponent<CraftBarrack>();
                    var firstProp = craft.PropTimeNumDict.First().Key;
                    var firstPropObj = PropManager.GetProp(firstProp);
                    var firstHp = firstPropObj.GetComponent<HPComponent>();
                    var firstAi = firstPropObj.GetComponent<AIController>();
                }


                var level = prop.GetComponent<LevelComponent>();
                // When the prop has no LevelComponent or no level entries, the first related prop
                // that has levels supplies them; if none does, the stat keys are skipped.
                if (level == null || level.levelInfos.Count <= 0)
                {
                    foreach (var relId in prop.relatedProp)
                    {
                        var relProp = PropManager.GetProp(relId);
                        if (!relProp.GetComponent<LevelComponent>() || relProp.GetComponent<LevelComponent>().levelInfos.Count <= 0)
                        {
                            continue;
                        }
                        else
                        {
                            level = relProp.GetComponent<LevelComponent>();
                            break;
                        }
                    }
                }

                // level is a UnityEngine.Object, so this test also fails for a destroyed
                // component. Stats come from the entry at currentLv, e.g. currentLv 2 reads
                // levelInfos[2].
                if (level && level.levelInfos.Count > 0)
                {
                    props.Add("hp", level.levelInfos[level.currentLv].maxHp.ToString());
                    props.Add("atkSpd", level.levelInfos[level.currentLv].baseAtkSpd.ToString());
                    props.Add("dmg", level.levelInfos[level.currentLv].baseAtk.ToString());
                }

                // range is added only when GetRange() is above 2, independently of the level
                // stats.
                if (prop.GetRange() > 2)
                {
                    props.Add("range", prop.GetRange().ToString());
                }
            }
        }


        return this;
    }

    /// <summary>
    /// Only EPropId ids produce stats; any other enum type returns this with props left null.
    /// </summary>
    Detail SetPropDetail(Enum enumId)
    {
        EPropId typeId;
        if (enumId is EPropId)
        {
            typeId = (EPropId)enumId;
        }
        else
        {
            return this;
        }

        props = new Dictionary<string, string>();


        var prop = PropManager.GetProp(typeId);
        var hp = prop.GetComponent<HPComponent>();


        var ai = prop.GetComponent<AIController>();
        // Same non-empty PropTimeNumDict precondition as in the parameterless overload.
        if (PropManager.IsAssemblyItem(typeId))
        {
            var craft = prop.GetComponent<CraftBarrack>();
            var firstProp = craft.PropTimeNumDict.First().Key;
            var firstPropObj = PropManager.GetProp(firstProp);
            var firstHp = firstPropObj.GetComponent<HPComponent>();
            var firstAi = firstPropObj.GetComponent<AIController>();
        }


        var level = prop.GetComponent<LevelComponent>();
        if (level == null || level.levelInfos.Count <= 0)
        {
            foreach (var relId in prop.relatedProp)
            {
                var relProp = PropManager.GetProp(relId);
                if (!relProp.GetComponent<LevelComponent>() || relProp.GetComponent<LevelComponent>().levelInfos.Count <= 0)
                {
                    continue;
                }
                else
                {
                    level = relProp.GetComponent<LevelComponent>();
                    break;
                }
            }
        }

        if (level && level.levelInfos.Count > 0)
        {
            // A negative currentLv is read as level 0, so currentLv -1 takes its stats from
            // levelInfos[0].
            int index = Mathf.Max(level.currentLv, 0);
            props.Add("hp", level.levelInfos[index].maxHp.ToString());
            props.Add("atkSpd", level.levelInfos[index].baseAtkSpd.ToString());
            props.Add("dmg", level.levelInfos[index].baseAtk.ToString());
        }

        if (prop.GetRange() > 2)
        {
            props.Add("range", prop.GetRange().ToString());
        }


        return this;
    }
}

/// <summary>
/// Singleton that drives the long-press tooltip; each gesture key gets its own DetailView, created
/// on first use and reused after that.
/// </summary>
public class DetailController : BaseMonoBehaviour
{
    /// <summary>
    /// Views keyed by long-press gesture key; GetDetailView adds one per new key.
    /// </summary>
    public Dictionary<int, DetailView> detailViews = new Dictionary<int, DetailView>();

    public static DetailController instance;
    public Canvas uiCanvas;
    /// <summary>
    /// Set by GetGo when the long-pressed scene object is the one the press began on; GetGo does
    /// not clear it when the press ends.
    /// </summary>
    public GameObject lastPickedGo;
    /// <summary>
    /// Together with lastDetail, caches the last described element, so Detail.Generated and
    /// SetDetail run only when the pressed element changes. Reset to null when no long press is
    /// active.
    /// </summary>
    public GameObject lastPickedUI;
    public Detail lastDetail;

    // 缓存 ui
    public DetailView detailViewPrefab;

    /// <summary>
    /// The first instance to wake keeps the static reference; later ones do not replace it.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    /// <summary>
    /// GetUI runs first and hides every view before deciding whether to show one again this frame.
    /// </summary>
    private void Update()
    {
        GetUI();
        GetGo();
    }


    /// <summary>
    /// Mirrors GetUI for scene objects, using GetCurrentPickedObject and startPickedGo under the
    /// same highest-key gesture.
    /// </summary>
    void GetGo()
    {
        if (PlayerController.Instance.longPressGestures == null
            || PlayerController.Instance.longPressGestures.Count <= 0) return;

        var maxKey = PlayerController.Instance.longPressGestures.Keys.Max();
        if (PlayerController.Instance.longPressGestures.TryGetValue(maxKey, out var gesture)
            && PlayerController.Instance.startPickedGo.TryGetValue(maxKey, out var startPickedObj))
        {
            var pickedObject = gesture.GetCurrentPickedObject();

            if (pickedObject != null
                && pickedObject != null
                && pickedObject == startPickedObj)
            {
                lastPickedGo = pickedObject;
            }
        }
    }

    void GetUI()
    {
        // Hiding first means a view stays up only while the press continues on its starting
        // element; GetDetailView reactivates it below.
        Hide();

        if (PlayerController.Instance.longPressGestures == null
            || PlayerController.Instance.longPressGestures.Count <= 0)
        {
            lastPickedUI = null;
            return;
        }

        // Of several concurrent long presses, only the one with the highest key is used, and that
        // key also selects the view.
        var maxKey = PlayerController.Instance.longPressGestures.Keys.Max();
        if (PlayerController.Instance.longPressGestures.TryGetValue(maxKey, out var gesture)
            && PlayerController.Instance.startPickedUI.TryGetValue(maxKey, out var startPickedObj))
        {
            var pickedObject = gesture.GetCurrentFirstPickedUIElement();
            //如果存在优先显示UI上的详情

            if (pickedObject != null
                && pickedObject != null
                && pickedObject == startPickedObj)
            {
                bool flag = false;

                // Equals(null) is false, so after a reset the first pressed element always
                // regenerates its Detail.
                if (!pickedObject.Equals(lastPickedUI))
                {
                    flag = true;
                    lastPickedUI = pickedObject;
                    lastDetail = Detail.Generated(lastPickedUI.transform);
                }

                // Fallback details are not shown; the views stay hidden from the Hide call above.
                if (lastDetail.nothingToShow)
                {
                    return;
                }

                // The view's first child is repositioned every frame, while SetDetail runs only
                // when the element changed.
                var detailView = GetDetailView(maxKey);
                var detailViewTrans = detailView.transform.GetChild(0);
                detailViewTrans.position = GetPosition(pickedObject, detailViewTrans.rectTransform());
                if (flag) detailView.SetDetail(lastDetail);
            }
        }
    }


    /// <summary>
    /// Extra gap beyond touching edges: offset.y for placements above and below, offset.x for left
    /// and right.
    /// </summary>
    public Vector2 offset;

    /// <summary>
    /// Tries four placements of the detail rect around the target's center (above, below, left,
    /// right), each at half the summed heights or widths plus offset, in the parent canvas's local
    /// space. SetContainOffset pushes each one inside the canvas. The first, in the order top,
    /// left, right, bottom, that still does not cover the target's center is returned in world
    /// space. If all four cover it, Vector3.zero is returned.
    /// </summary>
    Vector3 GetPosition(GameObject target, RectTransform detailRectTransform)
    {
        var targetRect = target.transform.rectTransform();
        var targetRectRect = targetRect.rect;
        Vector3 targetCenter = targetRectRect.center;
        // Sizes are taken from each rect as they are, without scaling between the target, detail
        // and canvas spaces.
        var detailViewRectTransformRect = detailRectTransform.rect;
        // Example: target height 100, detail height 200 and offset.y 10 give (100 + 200) * 0.5 +
        // 10 = 160, so the top candidate's lower edge sits 10 units above the target's top edge.
        Vector3 offsetVecY = ((targetRectRect.height + detailViewRectTransformRect.height) * 0.5f + offset.y) * Vector3.up;
        Vector3 offsetVecX = ((targetRectRect.width + detailViewRectTransformRect.width) * 0.5f + offset.x) * Vector3.right;

        var rectTrans = targetRect.GetParentCanvas().rectTransform();
        var canvasRect = rectTrans.rect;
        // The target's center goes through world space into canvas local space, so the candidate
        // rects and the canvas rect share coordinates.
        var pos = rectTrans.InverseTransformPoint(targetRect.TransformPoint(targetCenter));

        var topRectLocalRect = new Rect(Vector3.zero, detailViewRectTransformRect.size) { center = (Vector2)(pos + offsetVecY) };
        var bottomLocalRect = new Rect(Vector3.zero, detailViewRectTransformRect.size) { center = (Vector2)(pos - offsetVecY) };
        var leftLocalRect = new Rect(Vector3.zero, detailViewRectTransformRect.size) { center = (Vector2)(pos - offsetVecX) };
        var rightLocalRect = new Rect(Vector3.zero, detailViewRectTransformRect.size) { center = (Vector2)(pos + offsetVecX) };

        Vector2 topOffset = SetContainOffset(canvasRect, topRectLocalRect);
        Vector2 bottomOffset = SetContainOffset(canvasRect, bottomLocalRect);
        Vector2 leftOffset = SetContainOffset(canvasRect, leftLocalRect);
        Vector2 rightOffset = SetContainOffset(canvasRect, rightLocalRect);
        topRectLocalRect.center += topOffset;
        bottomLocalRect.center += bottomOffset;
        leftLocalRect.center += leftOffset;
        rightLocalRect.center += rightOffset;

        // A candidate pulled back over the target's center would cover it, so the next side is
        // tried. Example: on a canvas spanning y -960 to 960, a target center at 900 puts the top
        // candidate at 960 to 1160. Shifting it down by 200 to fit gives 760 to 960, which
        // contains 900, so it is rejected.
        if (!topRectLocalRect.Contains(pos))
        {
            return rectTrans.TransformPoint(topRectLocalRect.center);
        }
        else if (!leftLocalRect.Contains(pos))
        {
            return rectTrans.TransformPoint(leftLocalRect.center);
        }
        else if (!rightLocalRect.Contains(pos))
        {
            return rectTrans.TransformPoint(rightLocalRect.center);
        }
        else if (!bottomLocalRect.Contains(pos))
        {
            return rectTrans.TransformPoint(bottomLocalRect.center);
        }

        return default;
    }

    /// <summary>
    /// Returns the shift that moves small inside big on each axis, checking the minimum edge first:
    /// big xMin -540 and small xMin -600 give x 60. When small is larger than big on an axis, only
    /// its minimum edge is aligned.
    /// </summary>
    private static Vector2 SetContainOffset(Rect big, Rect small)
    {
        var offset = Vector2.zero;
        if (big.xMin > small.xMin)
        {
            offset.x = big.xMin - small.xMin;
        }
        else if (big.xMax < small.xMax)
        {
            offset.x = big.xMax - small.xMax;
        }

        if (big.yMin > small.yMin)
        {
            offset.y = big.yMin - small.yMin;
        }
        else if (big.yMax < small.yMax)
        {
            offset.y = big.yMax - small.yMax;
        }

        return offset;
    }

    /// <summary>
    /// True when any cached view is active in the hierarchy.
    /// </summary>
    public static bool IsShowDetail()
    {
        if (instance == null || instance.detailViews == null || instance.detailViews.Count == 0)
        {
            return false;
        }

        foreach (var detailView in instance.detailViews.Values)
        {
            if (detailView.gameObject.activeInHierarchy)
            {
                return true;
            }
        }

        return false;
    }


    /// <summary>
    /// Reuses the view for this key, activating it and making it the last sibling so it draws above
    /// the others. Otherwise it spawns one under the second child of a battle scene manager with at
    /// least two children, or else under uiCanvas.
    /// </summary>
    public DetailView GetDetailView(int index)
    {
        if (detailViews.TryGetValue(index, out var detailView))
        {
            detailView.gameObject.SetActive(true);
            detailView.transform.SetAsLastSibling();
            return detailView;
        }

        Transform parent = uiCanvas.transform;
        if (GameManager.Instance.SceneManager_TD
            && GameManager.Instance.SceneManager_TD is SceneManagerBattle sdb)
        {
            if (sdb && sdb.transform.childCount >= 2)
            {
                parent = sdb.transform.GetChild(1);
            }
        }

        detailView = Framework.Factory.SpawnFactory.Spawn<DetailView, Transform>(detailViewPrefab, parent);
        // Clicking the view's own Button hides it; the next frame's GetUI decides again whether to
        // show it.
        detailView.GetComponent<Button>().onClick.AddListener(() => { detailView.gameObject.SetActive(false); });
        detailView.controller = this;
        detailViews.Add(index, detailView);
        return detailView;
    }

    void Hide()
    {
        foreach (var (key, v) in detailViews)
        {
            v.gameObject.SetActive(false);
        }
    }
}
