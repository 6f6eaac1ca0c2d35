/*
 * Fires a child SandStorm at random intervals in levels that have an entry in
 * LevelSandStomIntDict. On start it also randomly flips the background sprite and randomises the
 * position and scale of its children and grandchildren.
 */
using System;
using System.Collections.Generic;
using Builtin.Log;
using Sirenix.OdinInspector;
using UnityEngine;
using Random = UnityEngine.Random;

public class SpawnStorm : SerializedMonoBehaviour
{
    protected float sandStormInterval;
    protected float lastSandStormTime;
    /// <summary>
    /// Keyed by mission level. The x and y of each value are the minimum and maximum seconds
    /// between storms.
    /// </summary>
    public Dictionary<int, Vector3> LevelSandStomIntDict = new();

    public bool bSandStorm
    {
        get
        {
            var scene = GameManager.Instance.SceneManager_TD;
            if (scene == null) return false;
            // True only when a scene and a current mission exist and that level has its own entry.
            return scene.currentMission != null && LevelSandStomIntDict.ContainsKey(scene.currentMission.Lv);
        }
    }

    protected SandStorm _sandStorm;
    public SandStorm sandStorm
    {
        get
        {
            // Looked up once and cached. The search includes inactive children, so a disabled
            // storm object is still found.
            if (!_sandStorm)
            {
                _sandStorm = GetComponentInChildren<SandStorm>(true);
            }
            return _sandStorm;
        }
    }

    void Start()
    {
        lastSandStormTime = Time.fixedTime;
        if (bSandStorm)
        {
            var sceneInfo = GameManager.Instance.SceneManager_TD;
            // The first interval comes from LastAvailItem. Later intervals in FixedUpdate index
            // the dictionary by the exact level, which bSandStorm guarantees is present.
            Vector3 rangeVec = LevelSandStomIntDict.LastAvailItem(sceneInfo.currentMission.Lv);
            sandStormInterval = Random.Range(rangeVec.x, rangeVec.y);
        }

        LandManager.Instance.BG.GetComponent<SpriteRenderer>().flipX = Random.value < 0.5f;
        LandManager.Instance.BG.GetComponent<SpriteRenderer>().flipY = Random.value < 0.5f;
        for (int i = 0; i < LandManager.Instance.BG.childCount; i++)
        {
            Transform child = LandManager.Instance.BG.GetChild(i);
            child.localPosition = new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(-0.5f, 0.5f), 0);
            child.localScale = Vector3.one * Random.Range(0.01f, 0.013f);
            foreach (Transform wave in child)
            {
                wave.localPosition = Random.insideUnitCircle * 3f;
                wave.localScale = Vector3.one * Random.Range(0.5f, 1.5f);
            }
        }
    }

    protected void FixedUpdate()
    {
        if (bSandStorm)
        {
            if (Time.fixedTime - lastSandStormTime > sandStormInterval)
            {
                float fTakeTime = sandStorm.Fire();
                // Fire returns the storm's duration, so the next interval counts from the storm's
                // end. Example: a duration of 5 and a new interval of 20 mean the next storm fires
                // more than 25 seconds after now.
                lastSandStormTime = Time.fixedTime + fTakeTime;
                var sceneInfo = GameManager.Instance.SceneManager_TD;
                sandStormInterval = Random.Range(LevelSandStomIntDict[sceneInfo.currentMission.Lv].x,
                    LevelSandStomIntDict[sceneInfo.currentMission.Lv].y);
            }
        }
    }
}
