/*
 * Picks a localized tip string at random, weighting each configured tip by how often it has been
 * shown and by how its targetValue compares with the player's highest level reached. Next calls
 * GetRandom, which calls RandomTips, counts the result as shown and remembers it as the previous
 * tip. RandomTips clears every exclusion and excludes the previous tip, so it cannot be eligible
 * twice in a row. It then filters the eligible tips and does a cumulative-weight draw through
 * GetWeight and randomRange. showTimes is the state that carries the weighting from one call to
 * the next.
 */
using Builtin.Common.Framework;
using I2.Loc;
using Managers.Base;
using System;
using System.Linq;
using UnityEngine;

[Serializable]
public class GameTips
{
    public I2Term tipsTerm;   //标签(用I2.Loc)
    public int targetValue;    //生效关卡数 
    public int showTimes;    //显示次数
    public float weightOffset;    //权重偏移量
    [NonSerialized]
    public float randomRange;    //随机数范围
    [NonSerialized]
    public float weight;    //权重
    private bool _excluding;
    /// <summary>
    /// Setting this also zeroes randomRange, so no reset or excluded tip keeps a bound left over
    /// from an earlier draw.
    /// </summary>
    public bool excluding
    {
        get => _excluding;
        set
        {
            _excluding = value;
            randomRange = 0;
        }
    }

    /// <summary>
    /// The weight is a product of three factors; for example, weightOffset 0, showTimes at the
    /// minimum and curValue equal to targetValue give 1 * 1 * 2 = 2.
    /// </summary>
    public float GetWeight(int minShowTimes,float declineRate,int curValue)
    {
        weight = (weightOffset + 1) * GetShowTimeWeight(minShowTimes, declineRate) * GetAdvanceWeight(curValue);
        return weight;
    }

    //根据显示次数获取权重
    public float GetShowTimeWeight(int minShowTimes,float declineRate)
    {
        // With declineRate 0.9 and a minimum of 2, showTimes 2 gives 1, showTimes 3 gives 0.1, and
        // showTimes 4 gives 1 - 1.8, which is clamped to 0.
        return Math.Clamp(1 - (showTimes - minShowTimes) * declineRate, 0f, 1f);
    }

    public bool IsEligible(int curValue)
    {
        if (excluding)
            return false;
        return GetAdvanceWeight(curValue) > 0;
    }

    // 根据关卡数获取权重
    private float GetAdvanceWeight(int curValue)
    {
        // Below the target level the tip is ineligible; exactly at the target its weight doubles,
        // and above it the factor stays 1.
        if (curValue < targetValue)
            return 0f;
        return curValue == targetValue ? 2 : 1;
    }
}

[Serializable]
[Managers.Base.Version(1)]
public class GameTipsManager : ES3SingletonClass<GameTipsManager>
{
    public GameTips[] tipsArray;

    /// <summary>
    /// Returned when no tips are configured.
    /// </summary>
    private static readonly GameTips _defaultTips = new()
    {
        tipsTerm = new I2Term() { term = "DefaultTips" }
    };

    private GameTips _preTips;

    public string Next() => GetRandom().tipsTerm.GetTranslation();
    private GameTips GetRandom()
    {
        var res = RandomTips();
        _preTips = res;
        // The chosen tip, including the shared default, gains one showing, which lowers its weight
        // in later draws.
        if(_preTips != null)
            _preTips.showTimes++;
        return res;
    }

    private GameTips RandomTips()
    {
        if (tipsArray == null || tipsArray.Length == 0)
        {
            return _defaultTips;
        }

        // 首先清除所有提示的排除状态
        foreach (var tip in tipsArray)
        {
            tip.excluding = false;
        }
        // 设置排除刚刚使用过的提示
        if (_preTips != null)
        {
            _preTips.excluding = true;
        }
        var curValue = 0;
        // When entered from the title screen, the level is read only once both the SDK player data
        // and the key-value saves are fetched. Until then curValue stays 0, so only tips with
        // targetValue 0 or lower qualify.
        if (G.isEnteredFromTitle)
        {
            if (SdkManager.Player.isFetched && SdkManager.KVSave.isFetched)
                curValue = AdvanceManager.maxEncounterAdvanceLv.Value.x;
        }
        else
            curValue = AdvanceManager.maxEncounterAdvanceLv.Value.x;
        // 先进行筛选，找出满足条件的候选提示
        var filteredTips = tipsArray.Where(t => t.IsEligible(curValue)).ToArray();

        // 处理候选提示数量的不同情况
        var filteredTipsLength = filteredTips.Length;

        switch (filteredTipsLength)
        {
            // Falls back to the first configured tip, which may be the one just shown.
            case 0:
                // 没有符合条件的，返回默认数组的第一个
                return tipsArray.FirstOrDefault();
            case 1:
                // 只有一个符合条件的，直接返回
                return filteredTips.FirstOrDefault();
            default:
                // 找出候选数组中showTimes的最小值
                int minShowTimes = filteredTips.Min(t => t.showTimes);

                // 计算每个候选提示的权重及范围
                float totalWeight = 0f;
                foreach (var tip in filteredTips)
                {
                    float weight = tip.GetWeight(minShowTimes, 0.9f, curValue);
                    totalWeight += weight;
                    // Each tip stores the running total as its upper bound; for example, weights
                    // 2, 1, 1 give bounds 2, 3, 4.
                    tip.randomRange = totalWeight;
                }

                // 生成随机数并选择提示
                var randomValue = UnityEngine.Random.Range(0f, totalWeight);
                filteredTips = filteredTips.OrderBy(t => t.randomRange).ToArray();
                // 根据随机数落在哪个范围内选择对应的提示
                return filteredTips.FirstOrDefault(t => t.randomRange >= randomValue);
        }
    }

    protected internal override GameTipsManager AnalysisOldVersion(GameTipsManager old = null)
    {
        return this;
    }
}
