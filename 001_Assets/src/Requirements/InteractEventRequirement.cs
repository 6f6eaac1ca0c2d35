/*
 * Conditions for interact events, each deciding from the event's InteractEventInfo or from manager
 * singletons whether a requirement holds. Each subclass overrides IsSatisfied and keeps its
 * threshold as a public field; the base class answers false. Most read live game state through
 * static Instance properties, so they can only be evaluated once those managers exist.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Base condition type; used on its own it never passes.
/// </summary>
public class InteractEventRequirement : RequirementNode<InteractEventInfo>
{
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        return false;
    }
}

public class RequireBeginDetectingInterval : InteractEventRequirement
{
    public float interval;
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        // Uses scaled Time.time, so it stops advancing while the time scale is zero; with interval
        // 5 and detection beginning at 12, it passes from 17 on.
        return Time.time - interactEvent.eventDetectingBeginTimestamp >= interval;
    }
}
public class RequireMaxEventCount : InteractEventRequirement
{
    public int maxEventCount;
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        // Inclusive bound on the number of events currently running; with maxEventCount 0 it
        // passes only while no event is running.
        return InteractEventManager.Instance.eventCount <= maxEventCount;
    }
}
public class RequireMaxEventFireTimes : InteractEventRequirement
{
    public int maxFireTimes;
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        // Inclusive upper bound on how often this event has fired.
        return interactEvent.eventFireTimes <= maxFireTimes;
    }
}
public class RequireMaxEventFireCertainTimes : InteractEventRequirement
{
    public int targetFireTimes;
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        // Passes only on an exact fire count, unlike the inclusive bound above.
        return interactEvent.eventFireTimes == targetFireTimes;
    }
}
public class RequireMinPlacedBdCount : InteractEventRequirement
{
    public int minPlacedBdCount;
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        // Counts only placed buildings whose inCard is set.
        return BuildManager.Instance.PlacedBuildingsList.Count(b => b.inCard != null) >= minPlacedBdCount;
    }
}

public class RequireMaxPlayedCardCount : InteractEventRequirement
{
    public int maxPlayedCardCount;
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        return BuildManager.Instance.DiscardCards.Count <= maxPlayedCardCount;
    }
}

public class RequireAllSkillReady : InteractEventRequirement
{
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        // True when no skill is on cooldown, which includes an empty skill list.
        return SkillManager.Instance.SkillList.All(s => !s.bCooldown);
    }
}

public class RequireMaxSkillUseCount : InteractEventRequirement
{
    public int maxSkillUseCount;
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        // Totals the use counts of all skills before comparing.
        return SkillManager.Instance.skillUseCount.Sum(kv => kv.Value) <= maxSkillUseCount;
    }
}

public class RequireCleardWaveCountIndex : InteractEventRequirement
{
    public int minWaveCount;
    public int maxWaveCount;
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        // Both bounds are inclusive: with 2 and 4, cleared counts 2, 3 and 4 pass.
        if (WaveManager.Instance.ClearedWaveCount >= minWaveCount &&
            WaveManager.Instance.ClearedWaveCount <= maxWaveCount)
            return true;
        return false;
    }
}

public class RequireCertainWaveCount : InteractEventRequirement
{
    public System.Collections.Generic.HashSet<int> targetWaveCounts;
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        // Passes when the current wave count is in the set; an empty set never passes.
        foreach (var i in targetWaveCounts)
        {
            if (WaveManager.Instance.WaveCount == i)
                return true;
        }
        return false;
    }
}

public class RequireMinWaveCount : InteractEventRequirement
{
    public int minWaveCount;
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        return WaveManager.Instance.WaveCount >= minWaveCount;
    }
}

public class RequireMaxHandCardsCount : InteractEventRequirement
{
    public int maxHandCardsCount;
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        return BuildManager.Instance.InHandCards.Count <= maxHandCardsCount;
    }
}

public class RequireMinUsableCardsCount : InteractEventRequirement
{
    public int minUsableCardsCount;
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        return BuildManager.Instance.AllCards.Count >= minUsableCardsCount;
    }
}

public class RequireMinEnemySpawner : InteractEventRequirement
{
    public int minSpawnerCount;
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        // Sums the spawner lists of every wave and requires strictly more than minSpawnerCount.
        return WaveManager.Instance.WaveSpawnerDict.Sum(p=>p.Value.Count) > minSpawnerCount;
    }
}

public class RequireRotatableCardInHand : InteractEventRequirement
{
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        return BuildManager.Instance.InHandCards.Any(c => c.IsRotatable());
    }
}
public class RequireCertainBdMode : InteractEventRequirement
{
    public int tgtMode;
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        return GameManager.Instance.placingMode.Value == tgtMode;
    }
}

public class RequireLastEventEndInterval : InteractEventRequirement
{
    public float interval;
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        // Passes once interval unscaled seconds have passed since the last event ended; with an
        // end at 10 and interval 3 it passes from 13 on.
        return InteractEventManager.Instance.lastEventEndTimestamp <= Time.unscaledTime - interval;
    }
}

public class RequireMinEnemyCount : InteractEventRequirement
{
    public float minEnemyCount;
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        // Compares the number of entries in EnemyWaveDict against a float threshold.
        return WaveManager.Instance.EnemyWaveDict.Count >= minEnemyCount;
    }
}

public class RequireInBattle : InteractEventRequirement
{
    public int minBattleCount;
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        // Needs strictly more entries in SenderReciverDict than minBattleCount; with 0, one entry
        // is enough.
        return GameManager.Instance.SceneManager_TD.SenderReciverDict.Count > minBattleCount;
    }
}
