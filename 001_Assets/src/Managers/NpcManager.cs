/*
 * Keeps NPC presets, bonds, battle and tent data, and a table of pairwise relationship scores
 * between the NPCs with ids 70001 to 70020. SetupRelationship fills that table with random scores
 * keyed by the two ids' enum names, lower id first. IsFriend and IsRival read it with the same
 * ordering and return false until it is filled. Instance is the most recently woken NpcManager.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using Random = UnityEngine.Random;

public class NpcManager : SerializedMonoBehaviour
{
    public Dictionary<EPropId, NPCPreset> NPCPresetDict = new Dictionary<EPropId, NPCPreset>();
    public Dictionary<EPropId, NPCPreset> SpecialNPCPresetDict = new Dictionary<EPropId, NPCPreset>();
    public Dictionary<string, int> NPCRelationshipDict = new Dictionary<string, int>();
    [HideInInspector]
    public List<EPropId> UnlockedNPC = new List<EPropId>();
    public List<FNPCBond> NPCBondList = new List<FNPCBond>();
    [HideInInspector]
    public Dictionary<ENPCBond, int> UnlockedBondDict = new Dictionary<ENPCBond, int>();
    public List<BattleNpcInfo> BattleNpcList = new List<BattleNpcInfo>();
    [HideInInspector]
    public Dictionary<Vector2, List<EPropId>> TentNpcDict = new Dictionary<Vector2, List<EPropId>>();
    public List<NPC> TownNPCList = new List<NPC>();

    public class BattleNpcInfo
    {
        public EPropId id = EPropId.none;
        public float exp;
        public bool bDead;
    }

    public class NPCPreset
    {
        public FUnlockRequire require = new FUnlockRequire();
    }

    public class FNPCBond
    {
        public ENPCBond id = ENPCBond.none;
        public Sprite img;

        public List<EPropId> bondNpcs = new List<EPropId>();

        public string bondEffect;
        public string story;

        public List<FPropNum> rewards = new List<FPropNum>();
    }

    public static NpcManager Instance;

    public void SetupRelationship()
    {
        NPCRelationshipDict.Clear();
        // Each unordered pair of the 20 ids 70001-70020 gets one entry, 190 in all. The Clear
        // above keeps Add from throwing on a repeat call.
        for (int i = 70001; i < 70020; i++)
        {
            for (int j = i + 1; j < 70021; j++)
            {
                var k = ((EPropId)i).ToString() + ((EPropId)j).ToString();
                // Integer Random.Range excludes its upper bound, so scores lie between -100 and
                // 100.
                NPCRelationshipDict.Add(k, Random.Range(-100, 101));
            }
        }
    }

    public void RandomizeNpcPersonality()
    {
        // Each id from 70001 to 70019 whose prop has an NPC component gets a personality vector
        // with both parts between -1 and 1.
        for (int i = 70001; i < 70020; i++)
        {
            var prop = PropManager.GetProp((EPropId)i);
            if (prop && prop.GetComponent<NPC>())
            {
                prop.GetComponent<NPC>().personality =
                    new Vector2(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f));
            }
        }
    }

    void Awake()
    {
        // A newer manager replaces the older one: the existing instance's GameObject is destroyed,
        // and this one becomes Instance.
        if (Instance)
        {
            Debug.LogError("Has more than one Instance in the scene.");
            Destroy(Instance.gameObject);
        }

        Instance = this;
    }

    public bool IsFriend(EPropId a, EPropId b)
    {
        string key = "";
        // Putting the lower id first rebuilds the key SetupRelationship wrote, so IsFriend(a, b)
        // gives the same answer as IsFriend(b, a).
        if (a < b)
        {
            key = a.ToString() + b.ToString();
        }
        else
        {
            key = b.ToString() + a.ToString();
        }

        if (!NPCRelationshipDict.ContainsKey(key))
        {
            return false;
        }

        // A score of 50 or more counts as friends, and -50 or less counts as rivals in IsRival. A
        // pair with no entry is neither.
        return NPCRelationshipDict[key] >= 50;
    }

    public bool IsRival(EPropId a, EPropId b)
    {
        string key = "";
        if (a < b)
        {
            key = a.ToString() + b.ToString();
        }
        else
        {
            key = b.ToString() + a.ToString();
        }

        if (!NPCRelationshipDict.ContainsKey(key))
        {
            return false;
        }

        return NPCRelationshipDict[key] <= -50;
    }

    public Vector3 GetRandomViewPoint(NPC npc = null)
    {
        var list = new List<Vector3>();
        // Picks a random available land position offset by the land centre, then returns the
        // closest available land position to it.
        list.Add(GameManager.Instance.SceneManager_CMP.AllAvailLandPos.RandomItem() + LandManager.Instance.CenterLandPos);
        return LandManager.Instance.GetClosestAvailLandPos(list.RandomItem(), true);
    }
}
