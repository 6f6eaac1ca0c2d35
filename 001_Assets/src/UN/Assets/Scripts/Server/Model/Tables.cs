/*
 * Loads the enum and server config tables into the static instance. Each table comes from a
 * persisted server file when serverConfigMode is on and that file exists, otherwise from a bundled
 * asset. Refresh rebuilds the instance and then refreshes the dependent statics; SaveConfigVersion
 * keeps a version only when both tables came from server files.
 */
using Framework.Resource;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class Tables {
    private const string kPath = "Assets/Prefabs/Configs/Raw/Client/";
    private const string kEditorPath = "Assets/Prefabs/Configs/Raw/Editor/";

    private static readonly Dictionary<string, bool> _loadSuccess = new();

    public static bool serverConfigMode = false;
    public static string serverConfigVersion = string.Empty;

    public static Tables instance;

    public EnumDataTable EnumDataTable { get; }
    public ServerDataTable ServerDataTable { get; }

    public Tables(Func<string, Luban.ByteBuf> loader) {
        EnumDataTable = new EnumDataTable(loader("enumdatatable"));
        ServerDataTable = new ServerDataTable(loader("serverdatatable"));
        // Runs only after both tables exist, so references between them can resolve.
        ResolveRef();
    }

    private void ResolveRef() {
        EnumDataTable.ResolveRef(this);
        ServerDataTable.ResolveRef(this);
    }

    /// <summary>
    /// The reset covers only keys set by an earlier server-file load; a table read from assets
    /// never gets an entry.
    /// </summary>
    public static void Refresh() {
        // 重新读本地配置
        foreach (var key in _loadSuccess.Keys.ToList())
            _loadSuccess[key] = false;

        string path = Application.isPlaying ? kPath : kEditorPath;

        instance = new Tables(file => {
            Luban.ByteBuf buf = null;
            var fullPath = Path.Combine(Application.persistentDataPath, "serverConfig", $"{file}.bytes");
            if (serverConfigMode && File.Exists(fullPath)) {
                buf = null;
                // The returned buffer is whichever one the success or fallback callback assigned
                // before this call returned. Only the success path marks the file in _loadSuccess.
                Builtin.Runtime.Util.Loader.LoadFromPathSync(fullPath, bytes => {
                    buf = new Luban.ByteBuf(bytes);
                    _loadSuccess[file] = true;
                }, () => {
                    var temp = AssetsLoader.LoadAssetSync<TextAsset>($"{path}{file}.bytes");
                    buf = new Luban.ByteBuf(temp.bytes);
                }); 
                return buf;
            }
            var temp1 = AssetsLoader.LoadAssetSync<TextAsset>($"{path}{file}.bytes");
            return new Luban.ByteBuf(temp1.bytes);
        });

        EnumDataTable.Refresh();
        ServerDataTable.Refresh();

        ApiPlayerData.Refresh();
    }

    public static void SaveConfigVersion(string version) {
        serverConfigVersion = string.Empty;
        // Two matches the two tables the constructor loads.
        if (_loadSuccess.Sum(t => t.Value ? 1 : 0) == 2)
            serverConfigVersion = version;
    }
}
