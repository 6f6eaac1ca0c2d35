/*
 * Wraps ES3 storage behind four named slots, each a cached, gzip-compressed, AES-encrypted file in
 * the player's id folder. Load, Save and the other accessors work on the in-memory cache after
 * CheckCached has loaded the file once per settings object. Save then pushes into a throttled
 * subject kept per file path, so a burst of saves collapses into one ForceSave. ForceSave writes
 * the cache to disk, stamps LastSaveTime and may upload the main slot, then runs pending done
 * callbacks. Logout drops the settings and cache flags so the next access rebuilds paths for the
 * current player.
 */
using System;
using System.Collections.Generic;
using UniRx;
using Exception = System.Exception;
using Builtin;
using Builtin.Log;
using Log = Builtin.Log;
using JetBrains.Annotations;
using UnityEngine;

public static class SaveEx
{
    /// <summary>
    /// File name used for the Main slot.
    /// </summary>
    public const string kSaveKey = "SaveFile";
    
    private static Dictionary<string, ES3Settings> _settings;
    /// <summary>
    /// Built lazily on first use, so paths take whatever player id exists then; access before
    /// userState is set lands under unknown/.
    /// </summary>
    private static Dictionary<string, ES3Settings> settings => _settings ??= new ()
    {
        {
            "Main",
            new ES3Settings(GetPath(kSaveKey),
                ES3.Location.Cache, ES3.CompressionType.Gzip, ES3.EncryptionType.AES)
        },
        {
            "Temp",
            new ES3Settings(GetPath("Temp"),
                ES3.Location.Cache, ES3.CompressionType.Gzip, ES3.EncryptionType.AES)
        },
        {
            "ApiPlayerData",
            new ES3Settings(GetPath("ApiPlayerData"),
                ES3.Location.Cache, ES3.CompressionType.Gzip, ES3.EncryptionType.AES)
        },
        {
            "RequestQueue",
            new ES3Settings(GetPath("RequestQueue"),
                ES3.Location.Cache, ES3.CompressionType.Gzip, ES3.EncryptionType.AES)
        },
    };

    private static string GetPath(string name)
    {
        if (SdkManager.userState != null)
        {
            // For player id abc and name Temp this gives abc/Temp.es3.
            return $"{SdkManager.userState.User.PlayerId}/{name}.es3";
        }

        Log.Debugger.Warning("未获取到玩家id，采用未知路径", "W", true);
        return $"unknown/{name}.es3";
    }

    /// <summary>
    /// 设置存储完成后的回调
    /// </summary>
    /// <param name="callback"></param>
    public static void AddCallback(Action callback)
    {
        // Pending callbacks are run by the next ForceSave and cleared there.
        _saveDoneCallbacks.AddOrDiscard(callback);
    }
    
    /// <summary>
    /// 高频调用专用，使用时自行释放资源
    /// </summary>
    public static void SaveRaw(string str, string name = null)
    {
        // Writes straight to the file by switching the shared settings' location for a moment,
        // then reloads the file into the cache so later cached loads see the new text. Location is
        // restored afterwards, and no ForceSave is triggered.
        var settings = GetSettings(name);
        var location = settings.location;
        settings.location = ES3.Location.File;
        ES3.SaveRaw(str, settings);
        ES3.CacheFile(settings);
        settings.location = location;
    }
    
    /// <summary>
    /// 省略了Save，StoreCachedFile，CacheFile 的调用,建议使用key开头
    /// </summary>
    public static void Save<T>(string key, T value, string name = null)
    {
        // The warning applies only to the main slot, where name is empty.
        if (G.isEnteredFromTitle && !SdkManager.KVSave.isFetched && string.IsNullOrEmpty(name))
        {
            Log.Debugger.Warning($"保存 {key} 早于 KVSave 加载，其值会被覆盖覆盖", "W", ValueDebug.kvsaveEarlyLog);
        }
        
        var settings = GetSettings(name);
        
        // Makes sure the slot's file is in the cache before the key is written into it.
        CheckCached(name);
        ES3.Save(key, value, settings);

        // One throttled subject per file path, created on the first save to that path.
        if (!SubjectContainer<string>.ContainsKey(settings.path))
        {
            SubjectContainer<string>.Create(settings.path, ForceSave);
        }
        
        // Passes the slot name and key; the actual disk write happens later in ForceSave.
        SubjectContainer<string>.Trigger(settings.path, name, key);
    }
    
    /// <summary>
    /// SubjectContainer 用于Save时，禁止直接使用 SubjectContainer 来操作
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public static class SubjectContainer<T>
    {
        /// <summary>
        /// Subjects keyed by file path; each forwards the latest (name, debugKey) pair after
        /// throttling.
        /// </summary>
        private static readonly Dictionary<string, Subject<(string, string)>> _triggers = new Dictionary<string, Subject<(string, string)>>();
        /// <summary>
        /// Shared by every path of this T and cleared after each throttled emission, so it collects
        /// keys saved since the last flush.
        /// </summary>
        private static System.Collections.Generic.List<string> keys = new System.Collections.Generic.List<string>();

        [PublicAPI]
        public static bool ContainsKey(string key)
        {
            return _triggers.ContainsKey(key);
        }
    
        public static void Create(string key, Func<(string, string), IObservable<T>> observable)
        {
            if (!_triggers.ContainsKey(key))
            {
                _triggers[key] = new Subject<(string, string)>();
                // Throttle emits only the last value after saveThrottle seconds with no new
                // trigger, so three saves 0.1s apart produce one call.
                _triggers[key]
                    .Throttle(TimeSpan.FromSeconds(ValueDebug.saveThrottle))
                    .Subscribe(args =>
                    {
                        // Subscribing is what runs the returned observable's work.
                        observable(args)?.Subscribe();
                        keys.Clear();
                    });
            }
        }
    
        public static void Trigger(string method, string name = null, string debugKey = null)
        {
            if (!_triggers.TryGetValue(method, out var trigger))
            {
                // Create must have been called for this key first.
                throw new Exception("不存在Key:" + method);
            }
            keys.Add(debugKey);
            // Joins every key saved since the last flush, e.g. gold and level give "gold, level".
            debugKey = string.Join(", ", keys);
            trigger.OnNext((name, debugKey));
        }
    }

    /// <summary>
    /// 将缓存写入文件，主存档额外记录保存时间并上传
    /// </summary>
    static IObservable<string> ForceSave((string name, string debugKey) nameKey)
    {
        string name = nameKey.name;
        string debugKey = nameKey.debugKey;
        // Work runs inside Observable.Create, so nothing happens until it is subscribed.
        return Observable.Create<string>(observer => 
        {
            try
            {
                // 仅Main保存执行上传
                if (string.IsNullOrEmpty(name) || name == "Main")
                {
                    var settings = GetSettings(name);
                    // Stamped into the cache just before the store; SaveChecker compares this
                    // value.
                    ES3.Save<long>("LastSaveTime", NtpEx.UTCNowStampMS, settings);
                    
                    if (!GameManager.IsGamePlaying())
                    {
                        // Upload is skipped while the game is playing.
                        SdkManager.UploadSaveToServer(debugKey, -1);
                    }
                }
            }
            finally
            {
                // In finally so the cache still reaches disk when stamping or upload throws.
                ES3.StoreCachedFile(GetSettings(name));
            
                try
                {
                    if (_saveDoneCallbacks.Count > 0)
                    {
                        foreach (var callback in _saveDoneCallbacks)
                        {
                            callback?.Invoke();
                        }
                        // Cleared only after every callback has run; if one throws, the catch logs
                        // it and the list stays.
                        _saveDoneCallbacks.Clear();
                    }
                }
                catch (Exception e)
                {
                    e.ErrorLog();
                }
            }
            
            // Emits the slot name once the store and callbacks are done.
            observer.OnNext(name);
            observer.OnCompleted();
            return Disposable.Empty;
        });
    }

    /// <summary>
    /// Keyed by settings instance; Logout clears it along with the settings those instances came
    /// from.
    /// </summary>
    private static readonly Dictionary<ES3Settings, bool> _cached = new Dictionary<ES3Settings, bool>();
    private static readonly List<Action> _saveDoneCallbacks = new List<Action>();

    private static void CheckCached(string name = null)
    {
        var settings = GetSettings(name);
        if (_cached.TryGetValue(settings, out bool cached))
        {
            if (cached)
            {
                return;
            }
        }
        try
        {
            // If the file can't be read as encrypted gzip, it is read again with neither; a second
            // failure propagates.
            ES3.CacheFile(settings);
        }
        catch(Exception e)
        {
            Debug.LogError(e);
            settings.encryptionType = ES3.EncryptionType.None;
            settings.compressionType = ES3.CompressionType.None;
            ES3.CacheFile(settings);
        }
        // Restored in both cases so later stores still write AES and Gzip.
        settings.encryptionType = ES3.EncryptionType.AES;
        settings.compressionType = ES3.CompressionType.Gzip;
        // Marks the slot loaded so later calls return early.
        _cached[settings] = true;
    }

    /// <summary>
    /// 建议使用key开头,可以读取设置的默认值defaultValue
    /// </summary>
    public static T Load<T>(string key, T defaultValue, string name = null)
    {
        if (G.isEnteredFromTitle && !SdkManager.KVSave.isFetched && string.IsNullOrEmpty(name))
        {
            Log.Debugger.Warning($"读取 {key} 早于 KVSave 加载，需自行监听 KVSaveFetched 事件然后再处理", "W", ValueDebug.kvsaveEarlyLog);
        }
        
        CheckCached(name);
        // Returns defaultValue when the key is absent from the cached file.
        return ES3.Load(key, defaultValue, GetSettings(name));
    }
    
    /// <summary>
    /// 判断key是否在当前路径的文件中存在
    /// </summary>
    public static bool KeyExists(string key, string name = null)
    {
        if (G.isEnteredFromTitle && !SdkManager.KVSave.isFetched && string.IsNullOrEmpty(name))
        {
            Log.Debugger.Warning($"判断 {key} 早于 KVSave 加载，需自行监听 KVSaveFetched 事件然后再处理", "W", ValueDebug.kvsaveEarlyLog);
        }
        
        CheckCached(name);
        return ES3.KeyExists(key, GetSettings(name));
    }
    
    /// <summary>
    /// 路径下如果有数据，返回的是数据字符串
    /// 如果没有数据，则返回空字符串 ""
    /// </summary>
    public static string LoadRawString(string name = null)
    {
        CheckCached(name);
        return ES3.LoadRawString(GetSettings(name));
    }
    
    /// <summary>
    /// 路径下如果有数据，返回的是数据字符串
    /// 如果没有数据，则返回空字符串 new byte[]{}
    /// </summary>
    public static byte[] LoadRawBytes(string name = null)
    {
        CheckCached(name);
        return ES3.LoadRawBytes(GetSettings(name));
    }
    
    /// <summary>
    /// 压缩字节数据
    /// </summary>
    public static byte[] CompressBytes(byte[] bytes)
    {
        return ES3.CompressBytes(bytes);
    }
    
    /// <summary>
    /// 删除当前路径文件中的key
    /// </summary>
    public static void DeleteKey(string key, string name = null)
    {
        CheckCached(name);
        ES3.DeleteKey(key, GetSettings(name));
    }

    private static ES3Settings GetSettings(string name = null)
    {
        if (!string.IsNullOrEmpty(name))
        {
            // A name not among the four slots throws from the dictionary lookup.
            return settings[name];
        }

        return settings["Main"];
    }

    /// <summary>
    /// 删除存档
    /// </summary>
    public static void DeleteAllFiles()
    {
        foreach (KeyValuePair<string, ES3Settings> setting in settings)
        {
            ES3.Location old1 = setting.Value.location;
            // Deletes the file on disk first, then with the original location deletes the cached
            // copy.
            setting.Value.location = ES3.Location.File;
            ES3.DeleteFile(setting.Value);
            setting.Value.location = old1;
            ES3.DeleteFile(setting.Value);
        }
    }

    public static void Logout()
    {
        // Next settings access rebuilds all four slots with the current player's path.
        _settings = null;
        _cached.Clear();
    }
}
