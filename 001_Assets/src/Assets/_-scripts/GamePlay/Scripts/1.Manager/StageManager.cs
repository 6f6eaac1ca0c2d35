/*
 * Scene singleton that holds display info for each stage and the list of unlocked stages, and asks
 * GameManager to load its saved state each time it is enabled.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;


public class EStageInfo
{
    public Sprite bgImg;
    public Sprite img;
    public string info;
}

public class StageManager : SerializedMonoBehaviour
{
    public static StageManager Instance;

    public Dictionary<EStage, EStageInfo> StageInfoDict = new Dictionary<EStage, EStageInfo>();
    public List<EStage> UnlockedStage = new List<EStage>();

    private void Awake()
    {
        // A newer instance destroys the previous instance's GameObject rather than its own.
        if (Instance) Destroy(Instance.gameObject);
        Instance = this;
    }

    private void OnEnable()
    {
        GameManager.Instance.LoadStageManagerStatus();
    }
}
