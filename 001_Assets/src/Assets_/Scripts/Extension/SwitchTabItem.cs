/*
 * Drives a tab button whose selected and unselected nodes swap with its state. It can grow in
 * height to reveal child tabs. It belongs to a numbered group in which one id is shown as
 * selected. BindClickEvent wires the button to Execute and registers the item in the static
 * tabGroup, and OnDestroy takes it out again. Execute runs a bound callback or toggles its own
 * expand state. It then refreshes every item in the group and marks each ancestor tab selected.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SwitchTabItem : MonoBehaviour
{
    public Button button;
    public Transform selectNode;
    public Transform unSelectNode;
    public Text selectText;
    public Text unSelectText;
    public RedNoteBehaviour redNoteBehaviour;

    /// <summary>
    /// Seconds of resize tween per child, so with three children and 0.1 both Expand and Contract
    /// last 0.3 seconds.
    /// </summary>
    public float speed = 0.1f;

    public int groupId = -1;

    public int id = -1;

    /// <summary>
    /// Captured in Awake; it is the collapsed height and the base that Expand adds child heights
    /// to.
    /// </summary>
    protected float defaultHeight;

    protected List<SwitchTabItem> childTabList = new List<SwitchTabItem>();

    /// <summary>
    /// Shared by every SwitchTabItem and keyed by group id. AddGroup adds entries, and OnDestroy
    /// removes items but leaves an emptied list in place.
    /// </summary>
    public static Dictionary<int, List<SwitchTabItem>> tabGroup = new Dictionary<int, List<SwitchTabItem>>();
    
    public string title
    {
        get
        {
            if (!selectText) return string.Empty;
            return selectText.text;
        }
        set
        {
            if (selectText) selectText.text = value;
            if (unSelectText) unSelectText.text = value;
        }

    }

    private bool _selected;

    public bool selected
    {
        get { return _selected; }
        set
        {
            // Only this item's nodes change here; other items in the group are not updated.
            _selected = value;
            SetState(_selected);
        }
    }

    private Action<SwitchTabItem> _clickAction;

    private void Awake()
    {
        // Replaces any inspector-assigned Button with the one on this object, which may be null.
        button = GetComponent<Button>();
        defaultHeight = transform.rectTransform().sizeDelta.y;

        // If the child is missing the field keeps its value; if the child exists but has no Text,
        // TryGetComponent sets the field to null.
        selectNode.Find("selectText")?.TryGetComponent<Text>(out selectText);
        unSelectNode.Find("unSelectText")?.TryGetComponent<Text>(out unSelectText);
    }

    public virtual void SetState(bool select)
    {
        if (selectNode)
        {
            selectNode.gameObject.SetActive(select);
        }

        if (unSelectNode)
        {
            unSelectNode.gameObject.SetActive(!select);
        }
    }

    /// 设置目标组ID下的只有制定的ID 其他的ID Tab都是未选中状态
    public void SetGroupAllItemState(int groupId, int id)
    {
        // Uses SetState, so the matching item shows selected and the rest unselected while their
        // selected flags stay as they were.
        if (tabGroup.TryGetValue(groupId, out var list))
        {
            foreach (var item in list)
            {
                item.SetState(item.id == id);
            }
        }

        //父节点也需要设置状态
        SwitchTabItem parent = this.parentTab;
        // Walks the parentTab chain so every ancestor shows as selected too.
        while (parent != null)
        {
            parent.SetState(true);
            parent = parent.parentTab;
        }
    }

    /// 执行点击事件
    public void Execute()
    {
        if (_clickAction != null)
        {
            // With a callback bound, this item's selected flag and height are left unchanged.
            _clickAction.Invoke(this);
            SetGroupAllItemState(groupId, id);
        }
        else
        {
            // Grows when about to become selected and shrinks when about to become unselected;
            // flipping selected then swaps the nodes.
            if (!selected)
                Expand();
            else
                Contract();
            selected = !selected;
            SetGroupAllItemState(groupId, id);
        }
    }

    /// 绑定自身点击事件、独立分组刷新
    public void BindClickEvent(Action<SwitchTabItem> clickAction, int groupId, int id)
    {
        if (clickAction != null)
        {
            // On a later bind only the callback is swapped; the listener added by the first bind
            // stays.
            if (_clickAction != null)
            {
                //如果已经绑定了，两个分开，自己点击调用clickAction外也调用SetGroupAllItemState
                _clickAction = clickAction;
            }
            else
            {
                _clickAction = clickAction;
                if (button)
                {
                    // Any other runtime listeners on the button are dropped before Execute is
                    // added.
                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(() => { Execute(); });
                }
            }
        }
        else if (button)
        {
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => { Execute(); });
        }

        // Each call adds the item to the group list again, so binding twice to one group lists it
        // twice.
        AddGroup(groupId);
        this.id = id;
    }

    private void AddGroup(int id)
    {
        groupId = id;
        if (tabGroup.ContainsKey(groupId))
        {
            tabGroup[groupId].Add(this);
            return;
        }

        tabGroup.Add(groupId, new List<SwitchTabItem>() { this });
    }

    private void OnDestroy()
    {
        if (tabGroup.ContainsKey(groupId))
        {
            if (tabGroup.TryGetValue(groupId, out var list))
            {
                // Remove takes out only the first occurrence of this item.
                if (list.Contains(this)) list.Remove(this);
            }
        }
    }

    #region 托管二级Tab

    public SwitchTabItem parentTab;

    /// 添加子节点，互相绑定
    public void AddChildTabItem(SwitchTabItem item)
    {
        if (!childTabList.Contains(item))
        {
            childTabList.Add(item);
            // The child becomes a transform child, which Expand counts through childCount.
            item.transform.SetParent(transform);
            item.parentTab = this;
        }
    }

    /// 移除子节点
    public void RemoveChildTabItem(SwitchTabItem item)
    {
        if (childTabList.Contains(item))
        {
            childTabList.Remove(item);
            item.parentTab = null;
            item.transform.SetParent(null);
        }
    }

    #endregion

    /// 展开
    public void Expand()
    {
        // Counts every transform child and treats each one as tall as the first. For example, a
        // default height of 80 with three children of 40 gives 80 + 40 × 3 = 200.
        var childCount = transform.childCount;
        var rect = transform.rectTransform();
        if (childCount > 0)
        {
            var rectH = transform.GetChild(0).rectTransform();
            // Stops any running size tween so expand and contract do not overlap.
            DOTween.Kill(rect);
            rect.DOSizeDelta(new Vector2(rect.sizeDelta.x,
                defaultHeight + rectH.sizeDelta.y * childCount), speed * childCount);
        }
    }

    /// 收缩
    public void Contract()
    {
        var childCount = transform.childCount;
        var rect = transform.rectTransform();
        DOTween.Kill(rect);
        // With no children the duration is zero, so the height snaps back at once.
        rect.DOSizeDelta(new Vector2(rect.sizeDelta.x, defaultHeight), speed * childCount);
    }
}
