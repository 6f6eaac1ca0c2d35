/*
 * Shows a popup of reward items. Each dictionary entry passed in becomes a pooled ObjectItem under
 * itemPanel, and the popup plays a particle effect and a sound. While hideReward is true, incoming
 * reward dictionaries are copied into rewardStack instead of being shown, and setting hideReward
 * back to false passes them to ShowReward. Closing runs the stored callbacks and sends hide
 * events, but calls made within _waitTime seconds of the last show are ignored. The static event
 * group is shared by all instances and is disposed when any instance is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Builtin.Common.Framework;
using Configs;
using Coffee.UIExtensions;
using static Events;
using Framework.Factory;
using Proto.Enums;
using TEngine;
using UnityEngine;
using UnityEngine.UI;
using GameEvent = TEngine.GameEvent;
using EventGroup = Builtin.Common.Framework.EventGroup;

public class UIItemDisplayPanel : UIPanel
{
    public ObjectItem prefabsObjectItem;
    public RectTransform itemPanel;
    /// <summary>
    /// Set from the second argument of ShowReward when it is an Action, and cleared on each close.
    /// </summary>
    private System.Action closeCallback;
    public System.Action OnConfirm;

    private readonly List<ObjectItem> _pools = new List<ObjectItem>();

    private static EventGroup _eventGroup = new EventGroup();

    /// <summary>
    /// Static, so it affects every instance: when true, treasure fragments are shown as a random
    /// unlocked treasure.
    /// </summary>
    public static bool treasureMode = false;
    [SerializeField]
    private float _waitTime = 0.5f;
    private bool _hideReward;
    /// <summary>
    /// Setting this to false shows every queued reward at once; setting it to true only defers
    /// later OnActivate calls.
    /// </summary>
    public bool hideReward
    {
        get
        {
            return _hideReward;
        }
        set
        {
            _hideReward = value;
            if (value == false)
            {
                PopReward();
            }
        }
    }

    public Queue<object[]> rewardStack;
    public static string path = "Assets/Prefabs/UI/UIItemDisplayPanel.prefab";
    private void Awake()
    {
        prefabsObjectItem.gameObject.SetActive(false);
    }

    private float _activateTime;

    /// <summary>
    /// While hidden, only a dictionary in objs[0] is kept; a callback in objs[1] or any
    /// non-dictionary payload is dropped.
    /// </summary>
    public override void OnActivate(params object[] objs)
    {
          if (hideReward)
        {
           if( objs[0] is IDictionary items)
           {
                // The entries are copied, so later changes to the caller's dictionary do not alter
                // the queued reward.
                Dictionary<object, object> rewards = new Dictionary<object, object>();
                foreach(DictionaryEntry item in items)
                {
                    rewards.Add(item.Key, item.Value);
                }
                rewardStack ??= new Queue<object[]>();
                rewardStack.Enqueue(new object[] { rewards });
           }
        }
        else
            ShowReward(objs);
    }

    public void PopReward()
    {
        // Each queued payload is passed to ShowReward in the order it arrived.
        while (rewardStack != null && rewardStack.Count > 0)
        {
            var objs = rewardStack.Dequeue();
            ShowReward(objs);
        }
    }

    public void ShowReward(object[] objs)
    {
        // Starts the close delay checked by ClosePanel; treasure items extend it further.
        _activateTime = Time.unscaledTime;
        if (objs.Length > 0)
        {

            transform.SetAsLastSibling();
            // Old items are hidden only when bActive is false, so rewards shown while it is true
            // are added to the items already displayed.
            if (!bActive)
                itemPanel.DeactivateAllChild();
            GetComponentInChildren<UIParticle>(true).Play();
            if (objs[0] is IDictionary items)
            {
                foreach (DictionaryEntry item in items)
                {
                    // Values must convert to int; keys that are not enums are skipped by SetBtn.
                    SetBtn(item.Key, Convert.ToInt32(item.Value));
                }
            }
            if (objs.Length > 1 && objs[1] is Action action)
            {
                closeCallback = action;
            }
            AudioManager.Instance.PlaySFX(AudioManager.AudioType.sfx_material_get);
        }
        base.OnActivate(objs);
        EventMessage<ItemDisplayPanelShow>.Send(null);
        GameEvent.Send(EventIds.event_ItemDisplayPanelShow);
    }

    public ObjectItem GetItem()
    {
        // Reuses the first inactive item and spawns a new pooled one only when every existing item
        // is active.
        var objectItem = _pools.FirstOrDefault(t => !t.gameObject.activeSelf);
        if (objectItem == null)
        {
            objectItem = SpawnFactory.Spawn<ObjectItem, RectTransform>(prefabsObjectItem, itemPanel);
            _pools.Add(objectItem);
        }
        objectItem.gameObject.SetActive(true);
        return objectItem;
    }

    public void SetBtn(object objId, int number = 1)
    {
        if (objId is Enum id)
        {
            SetItemData(id, number);
        }
    }

    Enum GetRandomTreasure()
    {
        Enum result = EPropId.misc_ticket;
        // Picks uniformly among keys whose value is true, falling back to misc_ticket when there
        // are none; with three such keys, Random.Range(0, 3) yields index 0, 1 or 2.
        var filterDatas = BuffManager.Instance.TreasureUnlockDict.Where(data => data.Value).ToArray();
        if(filterDatas.Length > 0)
        {
            result = (Enum)filterDatas[UnityEngine.Random.Range(0, filterDatas.Length)].Key;
        }
        return result;
    }

    void SetItemData(Enum id, int number)
    {
        var item = GetItem();
        if (treasureMode && (EPropId)id == EPropId.misc_treasureFrag)
        {

            var finalId = GetRandomTreasure();
            // A ticket result is shown with quantity 5 and a treasure with 1, and the fragment id
            // and count are passed along as well.
            item.SetData(finalId, (EPropId)finalId == EPropId.misc_ticket ? 5 :  1, EPropId.misc_treasureFrag, number, 1f, 0.2f, true);
            // Each converted fragment adds 1.4 seconds to the close delay.
            _activateTime += 2 * 0.7f;
        }
        else
            item.SetData(id, number);
        item.LineLightEffect();
    }

    /// <summary>
    /// 关闭物品弹出界面
    /// </summary>
    public void ClosePanel()
    {
        // With _waitTime 0.5 and a show at 10.0, a call at 10.3 is ignored and one at 10.6 closes
        // the panel.
        if (Time.unscaledTime - _activateTime < _waitTime)
            return;
        SetActive(false);
        closeCallback?.Invoke();
        OnConfirm?.Invoke();
        closeCallback = null;
        EventMessage<ItemDisplayPanelHide>.Send(null);
        GameEvent.Send(EventIds.event_ItemDisplayPanelHide);
    }

    public static void AddListener<T>(Action<T> callBack)
    {
        // Rebuilds the group if RemoveAllListener has set it to null.
        _eventGroup ??= new EventGroup();
        _eventGroup.AddListener( callBack);
    }

    public static void RemoveAllListener()
    {
        _eventGroup ??= new EventGroup();
        _eventGroup.Dispose();
        _eventGroup = null;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        RemoveAllListener();
    }
}
