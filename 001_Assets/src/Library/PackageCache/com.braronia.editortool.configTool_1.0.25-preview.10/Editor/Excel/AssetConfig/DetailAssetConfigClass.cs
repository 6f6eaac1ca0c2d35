/*
 * Collects Detail table assets, queues those whose keys are new, and merges the queue into
 * configs. TryAdd records each asset, SetSomething runs SetRef and SetTerm on every asset and
 * groups repeated keys, and ApplyAdd copies queued assets into configs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Luban;

/// <summary>
/// 管理Detail表配置
/// </summary>
public partial class DetailAssetConfigClass
{
    #region 变量

    private bool _showAllConfigs;
    private bool _showWillAddConfigs;
    private bool _showConflictConfigs;

    #region 覆盖相等的配置

    public Dictionary<string, LPAsset> configs;

    private Dictionary<string, List<LPAsset>> _conflictConfigs;

    #endregion

    #region 单例

    private static DetailAssetConfigClass _instance;

    #endregion

    #region 设置之前的，将相应的设置为null

    public static void SetInstanceNull()
    {
        _instance = null;
    }

    #endregion

    #endregion
    

    #region 设置一些东西

    public void SetSomething()
    {
        foreach (var (_, config) in configs)
        {
            #region 设置一些值

            config.SetRef();
            
            config.SetTerm();

            #endregion
        }

        #region 并将所有的配置进行一些初始化
        
        foreach (LPAsset t in _allConfigs)
        {
            t.SetRef();
            t.SetTerm();
        }

        #endregion

        #region 查出所有有的冲突的后台配置

        // Rebuilt on each call. A key seen three times in _allConfigs maps to those three assets,
        // and keys seen once are left out.
        _conflictConfigs = new Dictionary<string, List<LPAsset>>();
        _allConfigs
            .GroupBy(t => t.key)
            .Where(t => t.Count() > 1)
            .ToList()
            .ForEach(t => { _conflictConfigs.Add(t.Key, t.ToList()); });

        #endregion
    }
    
    #endregion
    

    #region 增删查改

    /// <summary>
    /// 添加的工作
    /// </summary>
    /// <param name="key"></param>
    /// <param name="asset"></param>
    /// <returns></returns>
    public bool TryAdd(string key,LPAsset asset)
    {
        bool isContainKey = configs.ContainsKey(key);
        
        #region 优先把所有新增加的配置加上
        
        // Only the first asset for a key that configs lacks is queued. Later duplicates still join
        // _allConfigs and become conflicts.
        if (_allConfigs.All(t => t.key != key) && !isContainKey)
        {
            _willAddConfigs.Add(asset);
        }

        #endregion

        _allConfigs.Add(asset);
        // Tells whether configs already held the key, not whether the asset was queued.
        return isContainKey;
    }

    public void RemoveAll()
    {
        #region 移除所有的配置
        
        _allConfigs.Clear();
        configs.RemoveAll(t => configs[t] is LPAssetEnum);

        #endregion
        
    }

    /// <summary>
    /// 应用添加
    /// </summary>
    public void ApplyAdd()
    {
        _willAddConfigs.ForEach(t =>
        {
            // An existing key in configs keeps its entry, because TryAdd does not overwrite.
            configs.TryAdd(t.key, t);
        });
    }
    #endregion
}
