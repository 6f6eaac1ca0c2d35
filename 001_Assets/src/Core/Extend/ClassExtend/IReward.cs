/*
 * Extension methods that read a reward or achievement config against the player's progress item
 * for the config's trigger, and build its localized name and description. The claim checks first
 * require the item count to reach trigger.cnt; only then do the conditions decide between claimed
 * and claimable. The text methods translate once per config object into the two static caches,
 * then format {0} and {1} with trigger.cnt on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client;
using Framework;
using Framework.Language;
using UnityEngine;

// ReSharper disable once CheckNamespace
public static class IClientChildExtensions
{
    private static readonly Dictionary<IServerConfig, string> _idNames = new();

    private static readonly Dictionary<IServerConfig, string> _idInfos = new();

    /// <summary>
    /// Returns false while the count is below trigger.cnt; once reached, returns true when at least
    /// one condition does not match the item by EqualOther. For a count of 3 against cnt 5 it
    /// returns false, and so does IsClaimable.
    /// </summary>
    public static bool IsClaimed(this IServerConfig reward)
    {
        var curServerItem = SdkManager.Player.GetItem(reward.trigger.e);
        //判断达到条件次数
        if (curServerItem.Cnt < reward.trigger.cnt)
        {
            return false;
        }

        //判断是否领取
        return !reward.conditions.All(t => curServerItem.EqualOther(t));
    }

    /// <summary>
    /// Once the count reaches trigger.cnt, returns true only when every condition matches the item
    /// by EqualOther, the exact opposite of IsClaimed. Below the count, both return false.
    /// </summary>
    public static bool IsClaimable(this IServerConfig reward)
    {
        var curServerItem = SdkManager.Player.GetItem(reward.trigger.e);
        //判断达到条件次数
        if (curServerItem.Cnt < reward.trigger.cnt)
        {
            return false;
        }

        //判断是否领取
        return reward.conditions.All(t => curServerItem.EqualOther(t));
    }

    /// <summary>
    /// Runs the same check as IsClaimed.
    /// </summary>
    public static bool IsClaimedWithCron(this IServerConfig reward)
    {
        var curServerItem = SdkManager.Player.GetItem(reward.trigger.e);
        //判断达到条件次数
        if (curServerItem.Cnt < reward.trigger.cnt)
        {
            return false;
        }

        //判断是否领取
        return !reward.conditions.All(t => curServerItem.EqualOther(t));
    }

    /// <summary>
    /// Runs the same check as IsClaimable.
    /// </summary>
    public static bool IsClaimableWithCron(this IServerConfig reward)
    {
        var curServerItem = SdkManager.Player.GetItem(reward.trigger.e);
        //判断达到条件次数
        if (curServerItem.Cnt < reward.trigger.cnt)
        {
            return false;
        }

        //判断是否领取
        return reward.conditions.All(t => curServerItem.EqualOther(t));
    }

    public static string GetAchievementIdName(this IServerConfig parent)
    {
        if (!_idNames.TryGetValue(parent, out var term))
        {
            // Lowercasing only the first letter lets a segment such as "Abc" be parsed as "abc",
            // because this Enum.TryParse overload matches names case-sensitively.
            var strs = parent.desc.Split("_");
            var dic = new Dictionary<string, string>();
            if (strs.Length > 0)
            {
                var first = strs[0];
                if (Enum.TryParse(char.ToLower(first[0]) + first.Substring(1, first.Length - 1),
                        out ETeamId teamId))
                {
                    dic["team"] = Lang.T($"ETeamId/{teamId}", null);
                }

                if (strs.Length > 1)
                {
                    var second = strs[1];
                    if (Enum.TryParse(char.ToLower(second[0]) + second.Substring(1, second.Length - 1),
                            out EStage stage))
                    {
                        dic["stage"] = Lang.T($"EStage/{stage}", null);
                    }
                }
            }

            // The cache holds the translated text before formatting, so a later change to
            // trigger.cnt still shows up. Add throws if the key were already present, but that
            // cannot happen after the failed TryGetValue above.
            _idNames.Add(parent, Lang.TD($"Achievement/{parent.desc}/name", null, dic));
            term = _idNames[parent];
        }

        // Both placeholders take the same count: with term "Reach {0}/{1}" and cnt 10 the result
        // is "Reach 10/10".
        if (term.Contains("{0}"))
        {
            var cnt = parent.trigger.cnt;
            return term.Contains("{1}") ? string.Format(term, cnt, cnt) : string.Format(term, cnt);
        }

        return term;
    }

    public static string GetInfo(this IServerConfig parent)
    {
        if (!_idInfos.TryGetValue(parent, out var term))
        {
            var strs = parent.desc.Split("_");
            var dic = new Dictionary<string, string>();
            if (strs.Length > 0)
            {
                var first = strs[0];
                if (Enum.TryParse(char.ToLower(first[0]) + first.Substring(1, first.Length - 1),
                        out ETeamId teamId))
                {
                    dic["team"] = Lang.T($"ETeamId/{teamId}", null);
                }

                if (strs.Length > 1)
                {
                    var second = strs[1];
                    if (Enum.TryParse(char.ToLower(second[0]) + second.Substring(1, second.Length - 1),
                            out EStage stage))
                    {
                        dic["stage"] = Lang.T($"EStage/{stage}", null);
                    }
                }
            }

            // Entries from parent.term are copied after team and stage, so a term key named "team"
            // or "stage" overrides the parsed value.
            foreach (var pair in parent.term)
            {
                dic[pair.Key] = pair.Value;
            }

            _idInfos.Add(parent, Lang.TD($"Achievement/{parent.desc}/info", null, dic));
            term = _idInfos[parent];
        }

        if (term.Contains("{0}"))
        {
            var cnt = parent.trigger.cnt;
            return term.Contains("{1}") ? string.Format(term, cnt, cnt) : string.Format(term, cnt);
        }

        return term;
    }
}
