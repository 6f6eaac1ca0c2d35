/*
 * Looks up static per-id prop data and loads, caches and spawns prop prefabs by EPropId. Static
 * data comes from a PropInfo asset through propInfos, and most flag, rotation and level queries
 * index into it. Prefabs are found through idPropPathDict and cached in idPropDict by GetProp,
 * which the spawn, rotate, list and rarity helpers all go through. In play mode the scene
 * component set in Awake serves as Instance; outside play mode Instance loads the manager prefab
 * on demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Framework.Notify;
using Framework.Resource;
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using UnityEngine;

public class PropManager : SerializedMonoBehaviour {
    /// <summary>
    ///     单例方便调用
    /// </summary>
    public static PropManager _instance;

    /// <summary>
    /// When true, propInfos reloads the asset on every access instead of returning the cached
    /// dictionary.
    /// </summary>
    public static bool autoReimport;

    private static Dictionary<EPropId, PropInfo> _propInfos;

    public static Dictionary<EPropId, PropInfo> propInfos {
        get {
            // The cached dictionary is filled on the first read and kept for later reads.
            if (!autoReimport)
                return _propInfos ??= AssetsLoader.LoadAssetSync<LubanPropAsset>("Assets/Public/Data/PropInfo.asset").GetPropInfoAll();
            return AssetsLoader.LoadAsset<LubanPropAsset>("Assets/Public/Data/PropInfo.asset").GetPropInfoAll();
        }
    }

    public static PropManager Instance {
        get {
            // Outside play mode no Awake has run, so the component is taken from the manager
            // prefab. In play mode this returns whatever Awake last stored, which may be null.
            if (!Application.isPlaying && !_instance) _instance = AssetsLoader.LoadAssetSync<PropManager>("Assets/Prefabs/Res/Managers/GameManager.prefab");

            return _instance;
        }

        set => _instance = value;
    }

    /// <summary>
    /// Maps an id to the asset path of its prefab; GetProp loads lazily from these paths.
    /// </summary>
    public Dictionary<EPropId, string> idPropPathDict;
    /// <summary>
    /// Cache of loaded prefabs, keyed by id and filled by GetProp.
    /// </summary>
    public Dictionary<EPropId, Prop> idPropDict;

    private void Awake() {
        // When there is a duplicate, the newer component wins: the earlier one's GameObject is
        // destroyed and this one becomes the instance.
        if (_instance) {
            Debug.LogError("Has more than one Instance in the scene.");
            Destroy(_instance.gameObject);
        }


        _instance = this;
    }

    /// <summary>
    ///     通过id获取prop
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public static Prop GetProp(EPropId id) {
        if (id != EPropId.none) {
            // The Unity bool conversion of prop makes a destroyed or missing cached entry fall
            // through to a reload.
            if (Instance.idPropDict.TryGetValue(id, out var prop) && prop) return prop;

            if (Instance.idPropPathDict.ContainsKey(id)) {
                var p = AssetsLoader.LoadAssetSync<Prop>(Instance.idPropPathDict[id]);

                // The indexer adds or replaces the entry, so later calls hit the cache.
                Instance.idPropDict[id] = p;

                return p;
            }
        }

        // Returned for none and for ids with no entry in idPropPathDict.
        return null;
    }

    public static GameObject GetPropGO(EPropId id) {
        var prop = GetProp(id);
        return prop ? prop.gameObject : null;
    }

    /// <summary>
    ///     通过id生成prop的GameObject
    /// </summary>
    /// <param name="id"></param>
    /// <param name="pos"></param>
    /// <returns></returns>
    public static GameObject CreatePropGO(EPropId id, Vector3 pos, Transform parent = null) {
        // Spawns a copy of the cached prefab at pos under parent and returns the spawned object's
        // GameObject. It returns null for none.
        return id != EPropId.none ? GameManager.Instance.Spawn(GetPropGO(id), pos, parent).gameObject : null;
    }

    /// <summary>
    ///     初始化，获取所有prop的资源到字典中
    /// </summary>
    static void LoadAllPropToDict() {
        // Called for its caching side effect: every id with a path ends up loaded in idPropDict.
        foreach (var kv in Instance.idPropPathDict) GetProp(kv.Key);
    }


    /// <summary>
    ///     获取所有prop
    /// </summary>
    /// <returns></returns>
    public static List<Prop> GetPropList() {
        // With no instance during play, this takes the first PropManager asset found and returns
        // only the props already cached in it, without loading any.
        if (!Instance && Application.isPlaying) {
            var mgr = AssetsLoader.LoadAllAssetsSync<PropManager>("")[0];
            return mgr.idPropDict.Values.ToList();
        }

        LoadAllPropToDict();

        return Instance.idPropDict.Values.ToList();
    }

    #region Flags

    public static bool IsDecoration(EPropId id) {
        // The propInfos indexer throws for an id missing from the data; the same holds for every
        // flag check below that indexes it.
        return propInfos[id].flags.HasFlag(EPropFlags.Decoration);
    }

    public static bool IsMisc(EPropId id) {
        return propInfos[id].flags.HasFlag(EPropFlags.Misc);
    }

    public static bool IsItem(EPropId id) {
        // Range bounds are exclusive. For example, none and mt_soil both return false.
        return id > EPropId.none && id < EPropId.mt_soil;
    }

    public static bool IsInstallationItem(EPropId id) {
        return propInfos[id].flags.HasFlag(EPropFlags.InstallationItem);
    }

    public static bool IsPlaceInItem(EPropId id) {
        return propInfos[id].flags.HasFlag(EPropFlags.PlaceInItem);
    }

    public static bool IsPlaceOutItem(EPropId id) {
        return propInfos[id].flags.HasFlag(EPropFlags.PlaceOutItem);
    }

    public static bool IsTorch(EPropId id) {
        return id is EPropId.pi_torch_relay or EPropId.pi_torch_begin or EPropId.pi_torch_end;
    }

    public static bool IsPlant(EPropId id) {
        // The *_start and *_end members only mark range bounds; they are not inside their own
        // range.
        return id is > EPropId.pt_start and < EPropId.pt_end;
    }

    public static bool IsMajorBd(EPropId id) {
        return propInfos[id].flags.HasFlag(EPropFlags.MajorBd);
    }

    public static bool IsMinorBd(EPropId id) {
        return propInfos[id].flags.HasFlag(EPropFlags.MinorBd);
    }

    public static ETeamId? GetTeamByCard(EPropId id) {
        // A linear scan over every preset's cards. It returns the first team whose cards contain
        // the id, in dictionary enumeration order, or null when none do.
        foreach (var kv in TeamManager.Instance.TeamPresetDict)
        foreach (var s in kv.Value.cards)
            if (s.Equals(id))
                return kv.Key;

        return null;
    }

    public static bool IsBuilding(EPropId id) {
        return id is > EPropId.bd_start and < EPropId.bd_end;
    }

    public static bool IsBuildingTrap(EPropId id) {
        return propInfos[id].flags.HasFlag(EPropFlags.BuildingTrap);
    }

    public static bool IsNeutralBuilding(EPropId id) {
        return propInfos[id].flags.HasFlag(EPropFlags.NeutralBuilding);
    }

    public static bool IsServant(EPropId id) {
        return id is > EPropId.sv_start and < EPropId.sv_end;
    }

    public static bool IsNeutralServant(EPropId id) {
        return propInfos[id].flags.HasFlag(EPropFlags.NeutralServant);
    }

    public static bool IsEnemy(EPropId id) {
        return id is > EPropId.en_start and < EPropId.en_end;
    }

    public static bool IsOrdinaryEnemy(EPropId id) {
        return propInfos[id].flags.HasFlag(EPropFlags.OrdinaryEnemy);
    }

    public static bool IsBoss(GameObject go) {
        return go.TryGetComponent<Enemy>(out var en) && IsBoss(en.id);
    }

    public static bool IsBoss(EPropId id) {
        return propInfos[id].flags.HasFlag(EPropFlags.Boss);
    }

    public static bool IsBossSv(EPropId id) {
        return propInfos[id].flags.HasFlag(EPropFlags.BossSv);
    }

    public static bool IsEnemySv(EPropId id) {
        return propInfos[id].flags.HasFlag(EPropFlags.EnemySv);
    }

    public static bool IsNeutralEnemy(EPropId id) {
        return propInfos[id].flags.HasFlag(EPropFlags.NeutralEnemy);
    }

    public static bool IsMonster(EPropId id) {
        return id is > EPropId.mt_start and < EPropId.mt_end;
    }

    public static bool IsAssemblyItem(EPropId id) {
        return propInfos[id].flags.HasFlag(EPropFlags.AssemblyItem);
    }

    public static bool IsChestItem(EPropId id) {
        return propInfos[id].flags.HasFlag(EPropFlags.ChestItem);
    }

    public static bool IsBuildingBuff(EPropId id) {
        return propInfos[id].flags.HasFlag(EPropFlags.BuildingBuff);
    }

    public static bool IsNpc(EPropId id) {
        return id is > EPropId.np_start and < EPropId.np_end;
    }

    public static bool IsNpcSv(EPropId id) {
        return propInfos[id].flags.HasFlag(EPropFlags.NpcSv);
    }

    public static bool IsConstruction(EPropId id) {
        return id is > EPropId.cn_start and < EPropId.cn_end;
    }

    public static bool IsRallyFlag(EPropId id) {
        return id is EPropId.pi_rallyFlag or EPropId.pi_rallyFlagNPC;
    }

    public static bool IsEnemyInStage(EPropId id, EStage stage) {
        // Uses TryGetValue, so an unknown id gives false instead of throwing.
        return propInfos.TryGetValue(id, out var v) && v.stage == stage;
    }

    public static bool IsPatchLand(EPropId id)
    {
        return propInfos[id].flags.HasFlag(EPropFlags.PatchLand);
    }

    public static EStage GetEnemyInStage(EPropId id) {
        // An unknown id gives EStage.none.
        return !propInfos.TryGetValue(id, out var v) ? EStage.none : v.stage;
    }

    public static bool IsInteractableProp(EPropId id) {
        return id is > EPropId.ip_start and < EPropId.ip_end;
    }

    #endregion

    #region Rotate

    /// <summary>
    ///     获取顺时针旋转后的prop
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public static Prop GetRotateProp(EPropId id, bool inverse = false) {
        var info = propInfos[id];
        // Rotation ids come from data, and GetProp returns null if the target id has no prefab
        // path.
        return GetProp(inverse ? info.rotateInverseId : info.rotateId);
    }

    public static EDir GetRecommendDir(EPropId id) {
        return propInfos[id].recDir;
    }

    public static EDir GetRotatableDir(EPropId id) {
        return propInfos[id].dir;
    }

    /// <summary>
    /// 获取下个旋转方向
    /// </summary>
    /// <param name="dir"></param>
    /// <returns></returns>
    public static EDir GetRotateDir(EDir dir)
    {
        // Cycles clockwise: RT, DN, LF, UP, then back to RT. Any other value, including All, maps
        // to All.
        return dir switch
        {
            EDir.RT=> EDir.DN,
            EDir.DN => EDir.LF,
            EDir.LF => EDir.UP,
            EDir.UP => EDir.RT,
            _ => EDir.All
        };
    }

    /// <summary>
    ///     是否有旋转属性
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public static bool IsRotatable(EPropId id) {
        // Only Building props can rotate; anything else, including a null prop, returns false
        // here.
        if (!(GetProp(id) is Building)) return false;
        var space = (GetProp(id) as Building).space;
        // A footprint that rotation leaves unchanged, with data that allows every direction, makes
        // rotating pointless.
        if (space == BuildManager.GetRotateSpace(space) && GetRotatableDir(id) == EDir.All) return false;


        // Otherwise the prefab's own rotatable field decides.
        return (GetProp(id) as Building).rotatable;
    }

    #endregion

    #region 翻转相关

    /// <summary>
    ///     获取翻转的prop
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    protected static Prop GetFlipProp(EPropId id) {
        return GetProp(propInfos[id].flipId);
    }

    #endregion

    #region 进阶相关

    public static int GetPropLv(EPropId id) {
        return propInfos[id].lv;
    }

    public static EPropId GetBasePropId(EPropId id) {
        return propInfos[id].baseId;
    }

    /// <summary>
    ///     根据主id获取指定阶级的同名Id（法师-Ⅴ）
    /// </summary>
    /// <param name="id"></param>
    /// <param name="lv"></param>
    /// <returns></returns>
    public static EPropId GetCertainLvId(EPropId id, int lv) {
        // Level ids use the pattern base_i, base_ii and so on, with the number of i's equal to the
        // level. For example, abc_iii with lv 1: the loop trims from the end through the
        // underscore to get abc, parses abc, and returns that id if it exists.
        if (propInfos[id].lv == lv) return id;
        var key = id.ToString();

        if (propInfos[id].lv == 1) {
            // A level-1 id may or may not carry the _i suffix, so it is stripped only when
            // present.
            if (key.EndsWith("_i")) key = key.Remove(key.Length - 2, 2);
        } else {
            // Deletes characters from the end up to and including the last underscore.
            for (var i = key.Length - 1; i >= 0; i--) {
                if (key[i] == '_') {
                    key = key.Remove(i);
                    break;
                }

                key = key.Remove(i);
            }
        }

        // Level 1 first tries the bare base name. If that is not an enum member, it falls through
        // and tries base_i.
        if (lv == 1)
            if (Enum.TryParse(typeof(EPropId), key, out var res))
                return (EPropId) res;

        key += '_';
        for (var i = 0; i < lv; i++) key += 'i';

        if (Enum.TryParse(typeof(EPropId), key, out var res2)) return (EPropId) res2;

        // If no matching enum member exists, the id passed in is returned unchanged.
        return id;
    }

    public static EPropId GetTranslatePropId(EPropId id) {
        return propInfos[id].translateId;
    }

    public static bool IsDeprecatedId(EPropId id) {
        // Deprecation is read from the enum member name, not from data.
        return id.ToString().StartsWith("dpct_");
    }

    #endregion

    public static EPropId GetAssembly(EPropId svId) {
        // The first entry of the servant's relatedProp is treated as its assembly id. A prop
        // without a Servant component, or with an empty list, gives none.
        if (!GetProp(svId).TryGetComponent<Servant>(out var s) || s.relatedProp.Count == 0)
            return EPropId.none;
        return s.relatedProp[0];
    }


    #region 拓展函数

    public static int GetRarity(EPropId id) {
        // Converts the prefab's rarity value to its underlying int.
        return (int) GetProp(id).rarity;
    }

    public static bool OnOppositeSide(EPropId idA, EPropId idB) {
        // True only for a servant paired with an enemy, in either order. Two servants or two
        // enemies give false.
        if ((IsServant(idA) && IsEnemy(idB)) || (IsEnemy(idA) && IsServant(idB)))
            return true;
        return false;
    }
    #endregion
    public static bool IsSameKind(EPropId propA,EPropId propB)
    {
        PropInfo a = PropManager.propInfos[propA];
        PropInfo b = PropManager.propInfos[propB];
        // Both entries must be marked kindable and share the same key. For example, two kindable
        // props with equal keys are the same kind even when their ids differ.
        return a.kindable && b.kindable && a.key == b.key;
    }
}
