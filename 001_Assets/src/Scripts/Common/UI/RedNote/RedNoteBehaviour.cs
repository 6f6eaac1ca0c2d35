/*
 * A red note view that registers itself with RedNoteMgr under a notify type. It shows or hides its
 * GameObject with the state of the key built from that type and its parameters. SetNotifyType
 * moves the registration and reads the current count and state; OnDestroy removes the
 * registration.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// 挂在红点物体上：登记到 RedNoteMgr 的某个 key，按 key 的状态显示/隐藏自己，numText 显示数量
public class RedNoteBehaviour : MonoBehaviour
{
    public RedNoteNotify notifyType;
    public List<ulong> idParamList = new List<ulong>();
    public Text numText;

    [NonSerialized] public string notifyDesc;

    private bool _registered;
    private bool _state;
    private int _num;

    public bool state
    {
        get => _state;
        set
        {
            _state = value;
            gameObject.SetActive(value);
        }
    }

    public int num
    {
        get => _num;
        set
        {
            _num = value;
            // A count of 0 or less shows empty text instead of "0".
            if (numText) numText.text = value > 0 ? value.ToString() : string.Empty;
        }
    }

    /// 改为监听 notify + 参数对应的红点
    public void SetNotifyType(RedNoteNotify notify, params ulong[] ids)
    {
        var mgr = RedNoteMgr.instance;
        // Unregisters under the old type before switching, so the note is not left registered
        // under two types.
        if (_registered) mgr.UnRegisterNotify(notifyType, this);
        notifyType = notify;
        idParamList = new List<ulong>(ids ?? Array.Empty<ulong>());
        mgr.RegisterNotify(notify, this);
        _registered = true;
        notifyDesc = mgr.BuildKey(notify, idParamList);
        num = mgr.GetNotifyNum(notifyDesc);
        state = mgr.GetNotifyValue(notifyDesc);
    }

    protected virtual void OnDestroy()
    {
        if (_registered) RedNoteMgr.instance.UnRegisterNotify(notifyType, this);
        _registered = false;
    }
}
