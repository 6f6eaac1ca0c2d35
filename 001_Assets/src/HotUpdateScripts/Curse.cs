/*
 * Runs curses: each one is a wave-limited set of CurseMod effects. A mod hooks game events in
 * CurseBegin and unhooks them in CurseEnd. Most mods react to each enemy spawn by adding a buff to
 * that enemy; others react to servants taking deadly damage or to night starting. Curse.GetInfo
 * fills a localized text template with the values each mod reports, taken in list order. Clone
 * gives every copy its own mod instances, so subscriptions and counters like returnCount belong to
 * one clone only.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Curse
{
    public int id;
    public int lv;
    public float weight;
    public Sprite icon;
    public int waveDuration;
    /// <summary>
    /// Runtime-only count, not serialized; Clone raises it to at least 1.
    /// </summary>
    [NonSerialized]
    public int waveRemain;
    [NonSerialized]
    public int beginWave;

    public List<CurseMod> curseMods;

    /// <summary>
    /// Cached formatted description; null or empty means it has not been built yet, so an empty
    /// translation is fetched again on every call.
    /// </summary>
    private string info;

    public string GetName()
    {
        return I2.Loc.LocalizationManager.GetTranslation($"Curse/{id}/Name");
    }
    public string GetInfo()
    {
        if(info != null && info != "")
        {
            return info;
        }
        // If the lookup throws, info keeps its old value, which is null on first use;
        // string.Format then throws on the null template and that error is logged too.
        try
        {
            info = I2.Loc.LocalizationManager.GetTranslation($"Curse/{id}/Info");
        }
        catch (Exception)
        {
            Debug.LogError("Error on get curse translation: " + id);
        }
        try
        {
            // The string[] binds as the params array, so each value fills its own placeholder.
            // Example: an EnemySpdMod of 0.8 gives "20" and an EnemyRevive of 2 gives "2", so
            // "{0}%...{1}" becomes "20%...2". Too few values throws FormatException, and info then
            // stays the raw unformatted translation.
            info = string.Format(info, GetValues());
        }
        catch (Exception)
        {
            Debug.LogError("Error on get curse info: " + id + ", values: " + GetValues());
        }
        return info;
    }

    /// <summary>
    /// Joins the values of every mod in list order; a mod returning null or an empty list adds no
    /// placeholder index, which shifts the indices of later mods.
    /// </summary>
    private string[] GetValues() {
        List<string> vals = new List<string>();
        if(curseMods == null)
        {
            return vals.ToArray();
        }
        foreach(var m in curseMods)
        {
            var a = m.GetValues();
            if(a != null && a.Count > 0)
            {
                vals.AddRange(a);
            }
        }
        return vals.ToArray();
    }

    /// <summary>
    /// Requires curseMods to be non-null, since ToList is called on it. The cached info text is
    /// copied as is.
    /// </summary>
    public Curse Clone()
    {
        Curse curse = new Curse
        {
            id = id,
            lv = lv,
            weight = weight,
            icon = icon,
            waveDuration = waveDuration,
            waveRemain = waveRemain,
            curseMods = curseMods.ToList(),
            info = info
        };
        // A template stored with 0 remaining waves yields a clone with 1.
        if(curse.waveRemain <= 0)
        {
            curse.waveRemain = 1;
        }
        // ToList copies only the list, so each entry is swapped for its own Clone to stop the
        // template and the clone sharing mod objects.
        for (int i = 0; i < curse.curseMods.Count; i++)
        {
            var mod = curse.curseMods[i];
            curse.curseMods[i] = mod.Clone();
        }
        return curse;
    }
}

public class CurseSaveInfo
{
    public int id;
    public int waveRemain;
}

/// <summary>
/// Base effect with no behaviour. A GetValues of null means no placeholders. A subclass with fields
/// must override Clone, or Curse.Clone would replace it with a plain CurseMod that does nothing.
/// </summary>
public class CurseMod
{
    public virtual List<string> GetValues()
    {
        return null;
    }
    /// <summary>
    /// 诅咒生效
    /// </summary>
    public virtual void CurseBegin()
    {

    }

    /// <summary>
    /// 诅咒结束
    /// </summary>
    public virtual void CurseEnd()
    {

    }

    public virtual CurseMod Clone()
    {
        var m = new CurseMod();
        return m;
    }
}

public sealed class EnemyImmuneSpdDown : CurseMod
{
    /// <summary>
    /// The hook is skipped if no WaveManager exists at this moment. CurseEnd removes the same
    /// instance method, so only this mod's subscription is taken off.
    /// </summary>
    public override void CurseBegin()
    {
        if (WaveManager.Instance != null)
            WaveManager.Instance.OnSpawnEnemy += OnSpawnEnemy;
    }
    public override void CurseEnd()
    {
        if (WaveManager.Instance != null)
            WaveManager.Instance.OnSpawnEnemy -= OnSpawnEnemy;
    }

    void OnSpawnEnemy(Transform enemy)
    {
        if (enemy.TryGetComponent(out BuffComponent bc))
        {
            bc.AddBuff(new FBuff() { 
                id = EBuffId.imnbf_Slow,
                duration = 999,
            });
        }
    }
    public override CurseMod Clone()
    {
        var m = new EnemyImmuneSpdDown
        {
        };
        return m;
    }
}

public sealed class EnemyImmuneDisplacement : CurseMod
{
    /// <summary>
    /// Chance, checked once per spawned enemy, of adding the displacement buff.
    /// </summary>
    public float possiblity;
    public override List<string> GetValues()
    {
        // Values outside [0,1) give no placeholder. Example: 0.35 shows "35". At 1 or more the
        // roll below passes for every enemy, yet no number is shown.
        if(possiblity >= 1 || possiblity < 0)
        {
            return new List<string>();
        }
        return new List<string> { Mathf.Round(possiblity * 100).ToString()};
    }
    public override void CurseBegin()
    {
        if (WaveManager.Instance != null)
            WaveManager.Instance.OnSpawnEnemy += OnSpawnEnemy;
    }
    public override void CurseEnd()
    {
        if (WaveManager.Instance != null)
            WaveManager.Instance.OnSpawnEnemy -= OnSpawnEnemy;
    }

    void OnSpawnEnemy(Transform enemy)
    {
        // Random.value lies in [0,1], so a chance of 0 never applies.
        if (UnityEngine.Random.value < possiblity)
        {
            if (enemy.TryGetComponent(out BuffComponent bc))
            {
                bc.AddBuff(new FBuff()
                {
                    id = EBuffId.imnbf_Displacement,
                    duration = (999),
                });
            }
        }
    }
    public override CurseMod Clone()
    {
        var m = new EnemyImmuneDisplacement
        {
            possiblity = possiblity
        };
        return m;
    }
}

public sealed class EnemySpdMod : CurseMod
{
    public float spdMod;
    public override List<string> GetValues()
    {
        // Shows only the size of the change: 0.8 and 1.2 both show "20", so the template text must
        // say which way speed moves.
        return new List<string> { Mathf.Round(Mathf.Abs(spdMod - 1) * 100).ToString()};
    }
    public override void CurseBegin()
    {
        if (WaveManager.Instance != null)
            WaveManager.Instance.OnSpawnEnemy += OnSpawnEnemy;
    }
    public override void CurseEnd()
    {
        if (WaveManager.Instance != null)
            WaveManager.Instance.OnSpawnEnemy -= OnSpawnEnemy;
    }

    void OnSpawnEnemy(Transform enemy)
    {
        if (enemy.TryGetComponent(out BuffComponent bc))
        {
            bc.AddBuff(new FBuff()
            {
                id = EBuffId.basebf_moveSpdMod,
                val = spdMod,
                duration = 999,
            });
        }
    }
    public override CurseMod Clone()
    {
        var m = new EnemySpdMod
        {
            spdMod = spdMod
        };
        return m;
    }
}

public sealed class EnemyMaxHpMod : CurseMod
{
    public float maxHpMod;
    public override List<string> GetValues()
    {
        // Same rule as speed: 1.5 shows "50", 0.7 shows "30".
        return new List<string> { Mathf.Round(Mathf.Abs(maxHpMod - 1) * 100).ToString()};
    }
    public override void CurseBegin()
    {
        if (WaveManager.Instance != null)
            WaveManager.Instance.OnSpawnEnemy += OnSpawnEnemy;
    }
    public override void CurseEnd()
    {
        if (WaveManager.Instance != null)
            WaveManager.Instance.OnSpawnEnemy -= OnSpawnEnemy;
    }

    void OnSpawnEnemy(Transform enemy)
    {
        if (enemy.TryGetComponent(out BuffComponent bc))
        {
            bc.AddBuff(new FBuff()
            {
                id = EBuffId.basebf_maxHpScale,
                val = maxHpMod,
                duration = 999,
            });
        }
    }
    public override CurseMod Clone()
    {
        var m = new EnemyMaxHpMod
        {
            maxHpMod = maxHpMod
        };
        return m;
    }
}

public sealed class EnemyRevive : CurseMod
{
    public int reviveTimes;
    public override List<string> GetValues()
    {
        return new List<string> {reviveTimes.ToString()};
    }
    public override void CurseBegin()
    {
        if (WaveManager.Instance != null)
            WaveManager.Instance.OnSpawnEnemy += OnSpawnEnemy;
    }
    public override void CurseEnd()
    {
        if (WaveManager.Instance != null)
            WaveManager.Instance.OnSpawnEnemy -= OnSpawnEnemy;
    }

    void OnSpawnEnemy(Transform enemy)
    {
        // Bosses never get the revive buff; the revive count goes in as the buff's value.
        if (enemy.TryGetComponent(out BuffComponent bc) && !PropManager.IsBoss(enemy.gameObject))
        {
            bc.AddBuff(new FBuff()
            {
                id = EBuffId.basebf_directlyRevive,
                val = reviveTimes,
                duration = 999,
            });
        }
    }
    public override CurseMod Clone()
    {
        var m = new EnemyRevive
        {
            reviveTimes = reviveTimes
        };
        return m;
    }
}

public sealed class EnemyFocusHomebase : CurseMod
{
    public override void CurseBegin()
    {
        if (WaveManager.Instance != null)
            WaveManager.Instance.OnSpawnEnemy += OnSpawnEnemy;
    }
    public override void CurseEnd()
    {
        if (WaveManager.Instance != null)
            WaveManager.Instance.OnSpawnEnemy -= OnSpawnEnemy;
    }

    void OnSpawnEnemy(Transform enemy)
    {
        // Bosses are left out here as well.
        if (enemy.TryGetComponent(out BuffComponent bc) && !PropManager.IsBoss(enemy.gameObject))
        {
            bc.AddBuff(new FBuff()
            {
                id = EBuffId.basebf_focusHomebase,
                duration = 999,
            });
        }
    }
    public override CurseMod Clone()
    {
        return new EnemyFocusHomebase();
    }
}

public sealed class EnemyTeleportByGetDmg : CurseMod
{
    /// <summary>
    /// Fraction of modified max HP; the teleport fires only once HP drops below it.
    /// </summary>
    public float dmgPctg = 0.5f;

    public float teleportDist = 3;
    /// <summary>
    /// Rolled once per enemy at spawn, not per hit.
    /// </summary>
    public float possibility;
    public override List<string> GetValues()
    {
        return new List<string> { Mathf.Round(possibility * 100).ToString() };
    }

    public override void CurseBegin()
    {
        if (WaveManager.Instance != null)
        {
            WaveManager.Instance.OnSpawnEnemy += OnSpawnEnemy;
            WaveManager.Instance.OnEnemyDie += OnEnemyDie;
        }
    }
    public override void CurseEnd()
    {
        if (WaveManager.Instance != null)
        {
            WaveManager.Instance.OnSpawnEnemy -= OnSpawnEnemy;
            WaveManager.Instance.OnEnemyDie -= OnEnemyDie;
        }
    }

    void OnSpawnEnemy(Transform enemy)
    {
        if (UnityEngine.Random.value < possibility)
        {
            // A chosen enemy gets the handler on its HPComponent. It is removed after the first
            // teleport or on death, so each enemy jumps at most once. CurseEnd removes only the
            // wave-level hooks, so enemies already chosen keep theirs.
            if (enemy.TryGetComponent(out HPComponent hp) && !PropManager.IsBoss(enemy.gameObject))
            {
                hp.OnPostGetDamage += OnGetDamage;
            }
        }
    }

    void OnEnemyDie(Transform enemy)
    {
        if (enemy.TryGetComponent(out HPComponent hp))
        {
            hp.OnPostGetDamage -= OnGetDamage;
        }
    }

    void OnGetDamage(FHitInfo hitInfo)
    {
        if(hitInfo == default)
        {
            return;
        }
        var t = hitInfo.reciever;
        if(t == null)
        {
            return;
        }
        var hp = t.GetComponent<HPComponent>();
        if(hp == null)
        {
            return;
        }
        var curHp = hp.hp;
        // Example: ModedMaxHP 200 and dmgPctg 0.5 give a threshold of 100, so a hit that leaves
        // 120 HP does nothing and one that leaves 90 teleports.
        var threshold = hp.ModedMaxHP * dmgPctg;
        var tgt = GameManager.Instance.FakeHomeBase;
        if(curHp >= threshold)
        {
            return;
        }
        // Enemies without an AIController are still moved; only AI ones have their target, action
        // and damage info reset.
        if(t.TryGetComponent<AIController>(out var ai))
        {
            ai.SetTarget(null);
            ai.SetCurrentAction(null);
            ai.aiInfo.damageInfo = default;
        }
        // Direction order: the FakeHomeBase if one is set, else the parent tile of the closest
        // land, else the home base.
        Vector3 dir = Vector3.zero;
        var mult = 1.0f;
        if (tgt)
        {
            dir = tgt.position - hitInfo.reciever.position;
        }
        else
        {
            var tileInfo = LandManager.Instance.GetClosestLand(t.position)?.parentLandInfo;
            if (tileInfo != null)
            {
                dir = tileInfo.transform.position - t.position;
                //巢穴0的瞬移距离缩小（因为巢穴0的位置离boss特别近）
                if (tileInfo.id == 0) mult = 0.2f;
            }
            else
            {
                dir = HomeBaseController.Instance.transform.position - t.position;
            }
        }
        // Example: teleportDist 3 and dir (4,0,3) give a unit vector of (0.8,0,0.6), so the enemy
        // moves by (2.4,0,1.8); on tile 0 it moves a fifth of that. A zero dir normalizes to zero,
        // so the enemy stays put.
        t.position += dir.normalized * teleportDist * mult;
        // Unhooks only after an actual teleport, so hits above the threshold leave the enemy still
        // eligible.
        hp.OnPostGetDamage -= OnGetDamage;
    }

    public override CurseMod Clone()
    {
        var m = new EnemyTeleportByGetDmg
        {
            dmgPctg = dmgPctg,
            teleportDist = teleportDist,
            possibility = possibility,
        };
        return m;
    }
}

public sealed class ServantReviveMod : CurseMod
{
    /// <summary>
    /// A scale of 1 and an offset of 0 are the neutral values; each one adds a buff only when it
    /// differs from them.
    /// </summary>
    public float scale = 1f;
    public float offset;
    public override List<string> GetValues()
    {
        // Example: scale 0.8 with offset 2 gives ["20","2"]; scale 1 with offset 0 gives null,
        // which Curse.GetValues skips.
        if(scale != 1f && offset != 0)
        {
            return new List<string> { Mathf.Round(Mathf.Abs(scale - 1) * 100).ToString(), offset.ToString() };
        }
        else if (scale != 1f)
        {
            return new List<string> { Mathf.Round(Mathf.Abs(scale - 1) * 100).ToString() };
        }
        else if (offset != 0)
        {
            return new List<string> { Mathf.Round(offset).ToString() };
        }
        return null;
    }
    public override void CurseBegin()
    {
        // A static CraftBarrack event, so unlike the other mods this needs no WaveManager.
        CraftBarrack.OnPreGetDeadlyDmgStatic += OnPreServantDie;
    }
    public override void CurseEnd()
    {
        CraftBarrack.OnPreGetDeadlyDmgStatic -= OnPreServantDie;
    }

    void OnPreServantDie(FHitInfo hitInfo)
    {
        if(hitInfo.reciever==null || !hitInfo.reciever.TryGetComponent(out BuffComponent bc))
        {
            return;
        }
        // A scale of 0 is treated like 1 and adds no multiplier buff. Buffs are added on every
        // deadly hit the servant receives.
        if(scale != 1 && scale != 0)
        {
            bc.AddBuff(new FBuff()
            {
                id = EBuffId.bf_reviveMultiplier,
                val = scale,
                duration = 999,
            });
        }
        if(offset != 0)
        {
            bc.AddBuff(new FBuff()
            {
                id = EBuffId.bf_reviveOffset,
                val = offset,
                duration = 999,
            });
        }
    }

    public override CurseMod Clone()
    {
        var m = new ServantReviveMod
        {
            scale = scale,
            offset = offset,
        };
        return m;
    }
}

public sealed class RandomServantReturnHand : CurseMod
{
    /// <summary>
    /// Cap on returns per night; returnCount is reset to 0 whenever night begins.
    /// </summary>
    public int maxReturnPerWave;
    public float returnPsblt;
    private int returnCount;
    public override List<string> GetValues()
    {
        return new List<string> { Mathf.Round(returnPsblt * 100).ToString() };
    }
    public override void CurseBegin()
    {
        // Without a WaveManager the static barrack hook is skipped too, so the mod does nothing at
        // all.
        if (WaveManager.Instance == null)
        {
            return;
        }
        WaveManager.Instance.OnEnterNight += OnWaveBegin;
        CraftBarrack.OnPreGetDeadlyDmgStatic += OnPreServantDie;
    }

    public override void CurseEnd()
    {
        if (WaveManager.Instance == null)
        {
            return;
        }
        WaveManager.Instance.OnEnterNight -= OnWaveBegin;
        CraftBarrack.OnPreGetDeadlyDmgStatic -= OnPreServantDie;
    }

    void OnWaveBegin(int waveId)
    {
        returnCount = 0;
    }

    void OnPreServantDie(FHitInfo hitInfo)
    {
        if (hitInfo.reciever == null || !hitInfo.reciever.TryGetComponent(out Servant servant))
        {
            return;
        }
        // Duplicated servants never trigger a return, and no more returns happen once the cap for
        // this night is used up.
        if (servant.isDuplication || returnCount >= maxReturnPerWave)
        {
            return;
        }
        if(servant.barrack == null || !servant.barrack.gameObject.activeSelf || BuildManager.Instance == null)
        {
            return;
        }
        if (UnityEngine.Random.value < returnPsblt)
        {
            // Plays the removal effect on each placed cell of the building, on unscaled time so it
            // runs at normal speed whatever the time scale.
            var pos = BuildManager.GetBdPlacePos(servant.barrack.thisBuilding);
            foreach (var p in pos)
            {
                GameManager.Instance.Spawn(GameManager.Instance.RemoveBdFx, p).GetComponentInChildren<Spine.Unity.SkeletonAnimation>().UnscaledTime = true;
            }
            BuildManager.Instance.RemoveBuild(servant.barrack.transform, false);
            // Counted even if the building has no card, so such removals still use up the cap.
            returnCount++;
            if (servant.barrack.thisBuilding.inCard == null)
            {
                return;
            }
            // The card is taken from the discard and draw piles and put in the hand once, without
            // a duplicate.
            BuildManager.Instance.DiscardCards.TryRemove(servant.barrack.thisBuilding.inCard);
            BuildManager.Instance.InPileCards.TryRemove(servant.barrack.thisBuilding.inCard);
            if (!BuildManager.Instance.InHandCards.Contains(servant.barrack.thisBuilding.inCard))
            {
                BuildManager.Instance.InHandCards.Add(servant.barrack.thisBuilding.inCard);
            }
        }
    }

    public override CurseMod Clone()
    {
        var m = new RandomServantReturnHand
        {
            maxReturnPerWave = maxReturnPerWave,
            returnPsblt = returnPsblt,
        };
        return m;
    }
}

public sealed class RandomAerolite : CurseMod
{
    /// <summary>
    /// Both ends are inclusive because the int Range upper bound is exclusive: (2,4) gives 2, 3 or
    /// 4 aerolites.
    /// </summary>
    public Vector2Int aeroliteCountRangePerWave;
    public float pctgDmgToTower;
    public float pctgDmgToBarrier;
    public float hitTowerPssblt;
    public AttackProp aeroliteAtkProp;
    /// <summary>
    /// Static, so every RandomAerolite instance shares one sender. It is created under CurseManager
    /// the first time it is needed, or again if Unity reports it destroyed, and it hits only the
    /// Building and Barrier layers.
    /// </summary>
    static AIController damageAi;
    public override void CurseBegin()
    {
        if (WaveManager.Instance == null)
        {
            return;
        }
        if(damageAi == null)
        {
            var go = new GameObject("AeroliteSender", typeof(AIController));
            go.transform.SetParent(CurseManager.Instance.transform);
            damageAi = go.GetComponent<AIController>();
            damageAi.HitLayers = LayerMask.GetMask("Building", "Barrier");
        }
        WaveManager.Instance.OnEnterNight += OnWaveBegin;
    }

    public override void CurseEnd()
    {
        if (WaveManager.Instance == null)
        {
            return;
        }
        WaveManager.Instance.OnEnterNight -= OnWaveBegin;
    }

    void OnWaveBegin(int index)
    {
        // Starts one coroutine per night; CurseEnd does not stop coroutines already running.
        MEC.Timing.RunCoroutine(AeroliteCoroutine(index));
    }

    IEnumerator<float> AeroliteCoroutine(int waveIndex)
    {
        // With a count of 0 the loop never runs, so no aerolite falls that night.
        var aeroliteCount = UnityEngine.Random.Range(aeroliteCountRangePerWave.x, aeroliteCountRangePerWave.y + 1);
        yield return MEC.Timing.WaitForSeconds(3);
        int spawnCount = 0;
        while (spawnCount < aeroliteCount)
        {
            var mission = GameManager.Instance.SceneManager_TD.currentMission;
            // waveIndex is 1-based; the coroutine stops if the mission has no data for this wave.
            if(mission.waveData.Count <= waveIndex - 1)
            {
                yield break;
            }
            //根据当前放置的建筑进行划分生成(瞄准地块/墙)
            HandlePlacedBuilding();
            spawnCount++;
            var totalTimeWave = 0f;
            var waveData = mission.waveData[waveIndex - 1];
            var squadInfo = waveData.spawnInfo.spawnList[0];
            // Only the first squad of the wave is used: interval × (enemies − 1) + nxtInterval.
            totalTimeWave += squadInfo.interval * (squadInfo.enemies.Count - 1);
            totalTimeWave += squadInfo.nxtInterval;
            // Example: interval 2, 6 enemies and nxtInterval 5 give 15; adding 15 makes 30, and
            // with 4 aerolites that is 30/3 = 10, scaled by 0.5–1.5 to a wait of 5–15 s. The first
            // strike comes 3 s after night begins.
            var waitTime = UnityEngine.Random.Range(0.5f, 1.5f) * (totalTimeWave + 15) / (aeroliteCount - 1);
            yield return MEC.Timing.WaitForSeconds(waitTime);
        }
    }

    void HandlePlacedBuilding()
    {
        var buildings = BuildManager.Instance.PlacedBuildingsList;
        var tgtList = new List<Transform>();
        var hasBarrier = buildings.Any(b => b.gameObject.layer == LayerMask.NameToLayer("Barrier"));
        // Towers are aimed at with chance hitTowerPssblt, or always when no barrier exists. Only
        // Building-layer objects with a card count as towers, and if none qualify nothing is
        // spawned.
        if(UnityEngine.Random.value < hitTowerPssblt || !hasBarrier)
        {
            foreach(var b in buildings)
            {
                if(b.gameObject.layer == LayerMask.NameToLayer("Building") && b.inCard != null)
                {
                    tgtList.Add(b.transform);
                }
            }
            if(tgtList.Count > 0)
            {
                var rd = tgtList.RandomItem();
                SpawnAtkProp(pctgDmgToTower, rd);
            }
        }else if (hasBarrier)
        {
            // hasBarrier guarantees this list is not empty before an item is drawn from it.
            foreach (var b in buildings)
            {
                if (b.gameObject.layer == LayerMask.NameToLayer("Barrier"))
                {
                    tgtList.Add(b.transform);
                }
            }
            var rd = tgtList.RandomItem();
            SpawnAtkProp(pctgDmgToBarrier, rd);
        }
        

    }

    void SpawnAtkProp(float pctgDmg, Transform tgt)
    {
        // Flat damage of 0.1 plus a share of the target's HP given by pctgDmg, dealt with the
        // shared sender as its source.
        var atkParam = new FAtkParam(0);
        atkParam.Damage = 0.1f;
        atkParam.DmgHpPctg = pctgDmg;
        var prop = GameManager.Instance.Spawn(aeroliteAtkProp.gameObject).GetComponent<AttackProp>();
        prop.SetupAllProp(damageAi.transform, atkParam, tgt, default, null, null);
    }

    public override CurseMod Clone()
    {
        var m = new RandomAerolite
        {
            aeroliteCountRangePerWave = aeroliteCountRangePerWave,
            pctgDmgToTower = pctgDmgToTower,
            pctgDmgToBarrier = pctgDmgToBarrier,
            hitTowerPssblt = hitTowerPssblt,
            aeroliteAtkProp = aeroliteAtkProp,
        };
        return m;
    }
}
