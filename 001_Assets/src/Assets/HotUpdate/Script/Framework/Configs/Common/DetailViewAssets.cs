/*
 * Asset listing DetailViewMap entries that pair a name with an ExtInfo. It is loaded on first
 * access from a fixed path in DefaultPackage and cached in a static field. ExtInfo keeps four id
 * slots, each with its own flag, and display renders the first flagged one.
 */
using System.Collections.Generic;
using Framework.Resource;
using Sirenix.OdinInspector;
using UnityEngine;

[CreateAssetMenu(fileName = "DetailViewAssets", menuName = "ScriptableObjects/DetailViewAssets")]
public class DetailViewAssets : SerializedScriptableObject {
    public List<DetailViewMap> maps;

    private static DetailViewAssets _instance;

    /// <summary>
    /// This is a Unity null check, so a failed load or a destroyed asset is loaded again on the
    /// next access.
    /// </summary>
    public static DetailViewAssets instance {
        get {
            if (_instance != null)
                return _instance;

            _instance = AssetsLoader.LoadAssetSync<DetailViewAssets>("Assets/Prefabs/Res/ScriptableObject/DetailView/DetailViewAssets.asset", "DefaultPackage");
            return _instance;
        }
    }
}

[System.Serializable]
public class DetailViewMap {
    public string name;
    public ExtInfo extInfo;
}

[System.Serializable]
public class ExtInfo {
    [HideInInspector]
    public bool bTeamId;
    [HideInInspector]
    public ETeamId teamId;

    [HideInInspector]
    public bool bPropId;
    [HideInInspector]
    public EPropId propId;

    [HideInInspector]
    public bool bSkillId;
    [HideInInspector]
    public ESkillId skillId;

    [HideInInspector]
    public bool bBuffId;
    [HideInInspector]
    public EBuffId buffId;

    /// <summary>
    /// Flags are checked in the order team, prop, skill, buff. With bPropId and bBuffId both true
    /// it returns "EPropId." plus propId, and with none set it returns "None".
    /// </summary>
    public string display {
        get {
            if (bTeamId) {
                return string.Format("{0}.{1}", "ETeamId", teamId);
            } else if (bPropId) {
                return string.Format("{0}.{1}", "EPropId", propId);
            } else if (bSkillId) {
                return string.Format("{0}.{1}", "ESkillId", skillId);
            } else if (bBuffId) {
                return string.Format("{0}.{1}", "EBuffId", buffId);
            } else {
                return "None";
            }
        }
    }
}
