/*
 * Fills root with one item per PropData, reusing existing children by position and spawning the
 * rest from the prefab, and binds each item's number text to the prop's reactive count.
 * _propIdList, _itemBtns and _props share indexes, which ItemLockHandle relies on to find a prop's
 * button. Subscriptions live in _subs and are disposed when Init runs again or the component is
 * destroyed.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;

public struct PropData
{
    public EPropId propId;
    public bool addBtnShow;

    public PropData(EPropId id, bool showAddBtn = false)
    {
        propId = id;
        addBtnShow = showAddBtn;
    }
}

public class PropComponent : MonoBehaviour
{
    public GameObject prefab;
    public Transform root;

    private List<ReactiveProperty<int>> _props = new List<ReactiveProperty<int>>();
    private List<ItemExtendBtn> _itemBtns = new List<ItemExtendBtn>();
    private List<PropData> _propIdList = new List<PropData>();
    private CompositeDisposable _subs = new CompositeDisposable();

    /// <summary>
    /// appointPrefab overrides prefab; with no prefab or no root it returns early and keeps the
    /// previous items and bindings.
    /// </summary>
    public void Init(List<PropData> propList, GameObject appointPrefab = null)
    {
        var useRes = appointPrefab;
        if (useRes == null)
        {
            useRes = prefab;
        }

        if (useRes == null || root == null)
        {
            return;
        }

        // Stores the caller's list itself rather than a copy, so the caller and this component
        // share it, including the Clear in OnDestroy.
        _propIdList = propList;
        _itemBtns.Clear();
        _props.Clear();
        _subs.Clear();
        // All children are hidden first and only the first propList.Count are reactivated, so
        // surplus children from a longer earlier list stay hidden.
        root.DeactivateAllChild();

        for (var i = 0; i < propList.Count; i++)
        {
            var propId = propList[i].propId;
            var cntProperty = EnumDataTable.GetCntProperty(propId);
            Transform item = null;
            if (i < root.transform.childCount)
            {
                item = root.GetChild(i);
            }
            else
            {
                item = GameManager.Instance.Spawn(useRes, root).transform;
            }

            item.gameObject.SetActive(true);
            var itemBg = item.GetComponent<ItemExtendBtn>();
            if (itemBg != null)
            {
                cntProperty.SubscribeToText(itemBg.vNumText).AddTo(_subs);
            }
     
            var fStatus = new FItemStatus()
            {
                id = propId,
                num = SdkManager.Player.GetValue(propId)
            };

            itemBg.SetupBtn(fStatus);
            itemBg.UpdateStyle(propList[i].addBtnShow);
            _itemBtns.Add(itemBg);
            _props.Add(cntProperty);
        }
    }

    public void UpdateComponent()
    {
        int count = _itemBtns.Count;
        for (int i = 0; i < count; i++)
        {
            _itemBtns[i].gameObject.SetActive(true);
            _itemBtns[i].gameObject.transform.localRotation = Quaternion.Euler(0, 180, 0);
        }
    }

    public void ItemLockHandle(EPropId propId)
    {
        int count = _propIdList.Count;
        for (var i = 0; i < count; i++)
        {
            // Only the first entry with this id is handled; a destroyed button ends the search.
            if (_propIdList[i].propId == propId)
            {
                var btn = _itemBtns[i];
                if (!btn)
                {
                    break;
                }

                btn.ItemLackHandle();
                return;
            }
        }
    }

    private void OnDestroy()
    {
        _subs.Clear();
        _props.Clear();
        _itemBtns.Clear();
        _propIdList.Clear();
    }
}
