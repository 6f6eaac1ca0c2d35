/*
 * Central registry for red-dot state. StartUp must run first: it creates one value item per enum
 * member, keyed by the member's name, wires the fixed parent/child relations, and then initialises
 * auto-init components queued earlier. Keys with parameters, such as "BackpackBox-5", are built on
 * demand and linked upward to their shorter prefixes. Setting a leaf with SetNotifyKeyValue walks
 * the reverse child-to-parent map and recomputes each parent, stopping wherever a parent's state
 * does not change.
 */
using System;
using System.Collections.Generic;
using Builtin.Common.Framework;
using UnityEngine;

public class RedNoteMgr : SingletonClass<RedNoteMgr>,ISingleton
{
    /// <summary>
    /// Enum member to its name, which is the base key for that notify type.
    /// </summary>
    private Dictionary<RedNoteNotify, string>           _notifyStrDict;
    /// <summary>
    /// Every known key, base or with parameters, to its state item; SetNotifyKeyValue ignores keys
    /// that are not present here.
    /// </summary>
    private Dictionary<string, RedNoteValueItem>        _notifyItemMap;
    /// <summary>
    /// Reverse index from a child key to the owner keys whose checkers must run again when that
    /// child changes.
    /// </summary>
    private Dictionary<string, List<string>>            _checkOwnDict;
    /// <summary>
    /// Owner key to the checker that ORs its children.
    /// </summary>
    private Dictionary<string, RedNoteCheckMgr>         _checkDict;
    /// <summary>
    /// Key to the handle told about state changes; only some notify types get one.
    /// </summary>
    private Dictionary<string, IRedNoteHandle>          _handleDict;
    public string GetNotifyStr(RedNoteNotify redNoteNotify)
    {
        _notifyStrDict.TryGetValue(redNoteNotify, out var value);
        return value;
    }
    private bool _init = false;
    /// <summary>
    /// Before StartUp, each item is queued once and later initialised by HandleAutoInit; after
    /// StartUp it is initialised at once.
    /// </summary>
    public void AddAutoList(RedNoteBehviourAutoInit item)
    {
        if(_init)
        {
            item.Init();
        }
        else
        {
            if(!_autoInitList.Contains(item))
            {
                _autoInitList.Add(item);
            }
        }
    }

    /// <summary>
    /// Runs once, and later calls do nothing. The order matters: the relation config needs the enum
    /// names from InitData, and queued components need both in place before they register.
    /// </summary>
    public void StartUp()
    {
        if(!_init)
        {
            InitData();
            InitRedNoteConfig();
            HandleAutoInit();
            _init = true;
        }
    }

    private void InitData()
    {
        _notifyStrDict = new Dictionary<RedNoteNotify, string>();
        _notifyItemMap = new Dictionary<string, RedNoteValueItem>();
        _checkOwnDict = new Dictionary<string, List<string>>();
        _checkDict = new Dictionary<string, RedNoteCheckMgr>();
        // Created before the item loop below because RedNoteValueItem.Init calls SetHandleDict,
        // which reads this map.
        _handleDict = new Dictionary<string, IRedNoteHandle>();

        // Each enum member becomes a base key equal to its name; for example, BackpackBox maps to
        // "BackpackBox".
        var redNoteTypes = (RedNoteNotify[])Enum.GetValues(typeof(RedNoteNotify));
        foreach (var redNoteType in redNoteTypes)
        {
            string notify = redNoteType.ToString();
            
            var item = new RedNoteValueItem();
            item.Init(notify, redNoteType);
            _notifyStrDict.Add(redNoteType, notify);
            _notifyItemMap.Add(notify, item);
        }
    }

    /// <summary>
    /// The first call for a key wins. Types not listed get no handle, so GetHandleByKey returns
    /// null for them and SetNotifyKeyValue skips the handle call.
    /// </summary>
    public void SetHandleDict(string key, RedNoteNotify noteNotify)
    {
        if (!_handleDict.ContainsKey(key))
        {
            switch (noteNotify)
            {
                case RedNoteNotify.BackpackMain:
                case RedNoteNotify.BackpackBox:
                case RedNoteNotify.BackpackTeam:
                case RedNoteNotify.BackpackMaterial:
                case RedNoteNotify.BackpackSkin:
                case RedNoteNotify.BuffMain:
                case RedNoteNotify.SceneMain:
                case RedNoteNotify.BackpackSub:
                    this._handleDict.Add(key, BackpageRedNoteHandle.instance);
                    break;
                case RedNoteNotify.MarketMain:
                case RedNoteNotify.MarketChest:
                case RedNoteNotify.MarketToken:
                    this._handleDict.Add(key, MarketRedNoteHandle.instance);
                    break;
                case RedNoteNotify.NoticeMain:
                    this._handleDict.Add(key, NoticeRedNoteHandle.instance);
                    break;
            }
        }
    }

    public IRedNoteHandle GetHandleByKey(string key)
    {
        _handleDict.TryGetValue(key, out var res);
        return res;
    }

    /// <summary>
    /// A key can have several parents. BackpackSkin is a child of both BackpackMain and
    /// MissionMain, so a change to it re-checks both. BackpackMain reaches BackpackBox,
    /// BackpackTeam and BackpackMaterial only through BackpackSub.
    /// </summary>
    private void InitRedNoteConfig()
    {
        AddDic(RedNoteNotify.BackpackMain, new List<RedNoteNotify> { RedNoteNotify.BackpackSub, RedNoteNotify.BackpackSkin });
        AddDic(RedNoteNotify.BackpackSub, new List<RedNoteNotify> { RedNoteNotify.BackpackBox, RedNoteNotify.BackpackTeam, RedNoteNotify.BackpackMaterial });
        AddDic(RedNoteNotify.MarketMain, new List<RedNoteNotify> { RedNoteNotify.MarketChest, RedNoteNotify.MarketToken });
        AddDic(RedNoteNotify.MissionMain,new List<RedNoteNotify>{RedNoteNotify.BackpackSkin});
        // Registered with no children; this checker only gains children if GetOrNewNotifyValueItem
        // later adds keys with parameters under SignInMain.
        AddDic(RedNoteNotify.SignInMain,new List<RedNoteNotify>());
        AddDic(RedNoteNotify.TaskMain, new List<RedNoteNotify>{RedNoteNotify.TaskMainDevelopment,RedNoteNotify.TaskDaily,RedNoteNotify.TaskAchieve});
    }
    
    /// <summary>
    /// Starts the backpack and market handles; StartUp does not call this.
    /// </summary>
    public void InitCampRedNoteRelation()
    {
        BackpageRedNoteHandle.instance.Startup();
        MarketRedNoteHandle.instance.Startup();
    }

    //扫一遍场景初始化红点交给红点组件处理
    private void HandleAutoInit()
    {
        // Walks backwards so RemoveAt does not shift entries not yet visited. Entries that test
        // false are dropped without Init, and the list ends empty.
        for (int i = _autoInitList.Count - 1; i >= 0; i--)
        {
            var item = _autoInitList[i];
            if (item)
            {
                item.Init();            
            }
            _autoInitList.RemoveAt(i);
        }
    }

    public void RegisterNotify(RedNoteNotify notify, RedNoteBehaviour behaviour)
    {
        // Creates the item and its chain of prefix keys if the behaviour's key is new.
        var item = GetOrNewNotifyValueItem(notify, behaviour.idParamList);
        item.AddRedNoteBehaviour(behaviour);
    }

    public void UnRegisterNotify(RedNoteNotify notify, RedNoteBehaviour behaviour)
    {
        // Also creates the item if it does not exist yet, so unregistering never meets a missing
        // key.
        var item = GetOrNewNotifyValueItem(notify, behaviour.idParamList);
        item.RemoveNoteBehaviour(behaviour);
    }

    /// <summary>
    /// 根据类型和参数获取红点item
    /// </summary>
    public RedNoteValueItem GetOrNewNotifyValueItem(RedNoteNotify notify,List<ulong> paramList = null)
    {
        string fullKey = BuildKey(notify, paramList);
        var item = GetNotifyValueItem(fullKey);
        if (null != item)
        {
            return item;
        }
        
        // Worked trace for BackpackBox with params [7, 9]. The keys "BackpackBox-7-9",
        // "BackpackBox-7" and "BackpackBox" are visited in that order, and the list loses its last
        // element on each pass. Each missing item is created, and every shorter key gets a checker
        // that lists the previous, longer key as a child. The loop ends after the base key, when i
        // drops below zero.
        string parentKey = string.Empty;
        var tempParamList = new List<ulong>(paramList);
        int i = tempParamList.Count;
        while (i >= 0)
        {
            string key = BuildKey(notify, tempParamList);
            //parent没注册过key, 创建一个新的
            if (!_notifyItemMap.ContainsKey(key))
            {
                var tempItem =  new RedNoteValueItem();
                tempItem.Init(key, notify);
                _notifyItemMap.Add(key, tempItem); 
            }

            // False on the first pass, which handles the full key itself and so has no child key
            // to link yet.
            if (tempParamList.Count < paramList.Count)
            {
                bool needCalc;
                if (!_checkDict.TryGetValue(key, out var mgr))
                {
                    mgr = new RedNoteCheckMgr(key);
                    needCalc = mgr.AddChild(parentKey);
                }
                else
                {
                    needCalc = mgr.AddChild(parentKey);
                }
                // Only a new link is indexed. For a newly made checker, AddDic also stores it in
                // _checkDict.
                if(needCalc)
                {
                    AddDic(mgr);
                }
            }
            parentKey = key;
            i--;
            if (i >= tempParamList.Count)
            {
                continue;
            }
            if (tempParamList.Count > 0)
            {
                tempParamList.RemoveAt(i);
            }  
        }
        item = _notifyItemMap[fullKey];
        return item;
    }

    /// <summary>
    /// Returns an empty string for an unknown notify type. Otherwise one RedNoteStructDic per
    /// notify name reuses the key for any parameter list that is equal element by element. For
    /// example, BackpackBox with [5] gives "BackpackBox-5", and with null or no params it gives
    /// just "BackpackBox".
    /// </summary>
    public string BuildKey(RedNoteNotify notifyType,List<ulong> paramList)
    {
        string target = GetNotifyStr(notifyType);
        if (target == null)
        {
            return string.Empty;
        }
        
        if (!_keyDic.TryGetValue(target, out var structDic))
        {
            structDic = new RedNoteStructDic();
            _keyDic[target] = structDic;
        }

        return structDic.TryGetKey(target, paramList);
    }
    
    /// <summary>
    /// 设置红点活跃状态
    /// </summary>
    public void SetNotifyKeyValue(string key, bool value)
    {
        // Keys with no item, meaning ones never created by StartUp or GetOrNewNotifyValueItem, are
        // ignored.
        if (!_notifyItemMap.TryGetValue(key, out var item))
        {
            return;
        }
        // Only a real change notifies the handle and the parents, and this is what ends the upward
        // recursion through CheckRedNote.
        if (item.SetRedNoteState(value))
        {
            GetHandleByKey(key)?.SetRedNoteState(key, value);
            CalcRedNoteRelation(key);
        }
    }
    
    /// <summary>
    /// 计算上级红点 (通知上级计算)
    /// </summary>
    public void CalcRedNoteRelation(string key)
    {
        // Each parent checker ORs its children again and writes the result back through
        // SetNotifyKeyValue, so a change climbs for as long as states keep flipping.
        if (_checkOwnDict.TryGetValue(key, out var parentList))
        {
            foreach (string str in parentList)
            {
                if (_checkDict.TryGetValue(str, out var mgr))
                {
                    mgr.CheckRedNote();
                }
            }
        }
    }
    
    /// <summary>
    /// 设定红点关系内容
    /// </summary>
    private void AddDic(RedNoteNotify owner, List<RedNoteNotify> childList)
    {
        AddDic(new RedNoteCheckMgr(owner, childList));
    }
    /// <summary>
    /// Replaces any checker already stored for this owner, then adds the owner to each child's
    /// parent list without duplicates.
    /// </summary>
    private void AddDic(RedNoteCheckMgr checker)
    {
        var owner = checker.ownerStr;
        _checkDict[owner] = checker;
        var childList = checker.childListStr;
        foreach (var child in childList)
        {
            if (!_checkOwnDict.TryGetValue(child, out var list))
            {
                list = new List<string>();
                _checkOwnDict.Add(child, list);
            }
            if (!list.Contains(owner))
            {
                list.Add(owner);
            }
        }
    }

    /// <summary>
    /// 设置一个keyStruct到全局字典用以转换
    /// </summary>
    public void SetKeyConvertDic(string key, RedNoteKeyStruct keyStruct)
    {
        // RedNoteStructDic calls this each time it creates a key struct; a later call with the
        // same key overwrites the entry.
        _keyConvertDic[key] = keyStruct;
    }

    /// <summary>
    /// Joins the name and the params with '-' in list order: [3] gives "X-3", and [1,2,3,4] takes
    /// the StringBuilder path and gives "X-1-2-3-4". A null or empty list returns the bare name.
    /// </summary>
    public static string GetKeyString(string notify, List<ulong> paramList)
    {
        if (paramList == null || paramList.Count == 0)
        {
            return notify;
        }

        string retKey;
        if (paramList.Count <= 1)
        {
            retKey = $"{notify}-{paramList[0]}";
            return retKey;
        }

        if (paramList.Count <= 2)
        {
            retKey = $"{notify}-{paramList[0]}-{paramList[1]}";
            return retKey;
        }

        if (paramList.Count <= 3)
        {
            retKey = $"{notify}-{paramList[0]}-{paramList[1]}-{paramList[2]}";
            return retKey;
        }
        
        var strBuilder = new System.Text.StringBuilder();
        strBuilder.Append(notify + "-");
        for (int i = 0; i < paramList.Count; ++i)
        {
            strBuilder.Append(paramList[i]);
            if (i != paramList.Count - 1)
            {
                strBuilder.Append("-");
            }
        }
        return strBuilder.ToString();
        
    }

    /// <summary>
    /// 获取红点值的item
    /// </summary>
    public RedNoteValueItem GetNotifyValueItem(string key)
    {
        _notifyItemMap.TryGetValue(key, out var res);
        return res;
    }

    /// <summary>
    /// 获取红点状态
    /// </summary>
    public bool GetNotifyValue(string key)
    {
        // False both for unknown keys and for inactive items.
        return _notifyItemMap.TryGetValue(key, out var item) && item.GetRedNoteState();
    }
    
    /// <summary>
    /// 获取红点数量
    /// </summary>
    public int GetNotifyNum(string key)
    {
        // Returns 0 for unknown keys.
        if (_notifyItemMap.TryGetValue(key, out var item))
        {
            return item.GetRedNoteNum();
        }
        return 0;
    }

    private readonly Dictionary<string, RedNoteKeyStruct> _keyConvertDic = new Dictionary<string, RedNoteKeyStruct>();
    /// <summary>
    /// Notify name to its cache of key structs for parameter lists, filled lazily by BuildKey.
    /// </summary>
    private readonly Dictionary<string, RedNoteStructDic> _keyDic = new Dictionary<string, RedNoteStructDic>();  
    /// <summary>
    /// Components waiting for StartUp; HandleAutoInit empties it.
    /// </summary>
    private List<RedNoteBehviourAutoInit> _autoInitList = new List<RedNoteBehviourAutoInit>();

    /// <summary>
    /// Empty lifecycle hooks; all setup happens in StartUp.
    /// </summary>
    public void OnCreate(object createParam)
    {
    }

    public void OnUpdate()
    {
    }

    public void OnDestroy()
    {
    }
}
