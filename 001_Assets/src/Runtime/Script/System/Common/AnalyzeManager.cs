/*
 * Static helpers turn game actions into property dictionaries and send each one through
 * TDAnalytics.Track under a fixed event name. Enum ids are sent as their names, and remaining
 * amounts and levels are read from the game's managers at call time. Several list-valued
 * properties start with one empty placeholder dictionary that is removed only once a real entry
 * has been added. As a result, an empty list is still sent as one empty object.
 * MatCirculateAnalytics sends only whitelisted reasons, and AchievementTrack sends one such
 * material event per reward before its own event.
 */
using System.Collections.Generic;
using System.Linq;
using static Events;
using GameLogic;
using ThinkingData.Analytics;
using UnityEngine;

public class AnalyzeManager {
    // 材料流通事件
    private static string[] _reason = new[] {
        "dailyCheckIn", // 每日任务签到
        "towerDefense", // 战斗结算收到的材料
        "taskReward", // 领取每日任务/成就任务奖励
        "dailyProgress", // 领取每日任务进度奖励
        "freeChest", // 免费领取宝箱
        "freeToken", // 免费领取代币
        "luckyRoll", // 使用宝箱滚动免费道具
        "buyChest", // 购买宝箱
        "freeDiamond", // 免费领取钻石
        "tokenExchange", // 兑换代币
        "birdfoodExchange", // 兑换堡垒食物
        "diamondExhcange", // 兑换钻石
        "treasureUnlock", // 兑换宝物
        "purchaseDecoration", // 兑换装饰
        "upgradeInstallation", // 升级设施
        "upgradePlayer", // 升级玩家
        "trainCampUpgrade", // 升级兵种
        "achievementReward", // 领取成就奖励
        "giftCode", // 领取礼包码奖励
    };

    public static void MatCirculateAnalytics(EPropId id, int num, string reason) {
        // This is a linear Contains with default string equality, so any reason outside the list
        // returns without tracking.
        if (!_reason.Contains(reason)) return;
        // For "remain", bird food is read from ItemManager.birdFood and any other material from
        // SdkManager.Player, both at the moment of the call.
        var properties = new Dictionary<string, object>() {
            { "mat_id", id.ToString() },
            { "num", num },
            { "remain", id == EPropId.misc_birdfood ? ItemManager.birdFood.Value : SdkManager.Player.GetValue<EPropId>(id) },
            { "reason", reason },
        };
        TDAnalytics.Track("material_circulate", properties);
    }

    /**
     * 玩家升级事件
     */
    public static void PlayerUgAnalyticsTrack(PlayerUpgradeData data) {
        var properties = new Dictionary<string, object>();
        // The upgrade id goes out as its enum name, and the level is sent as given in data.
        properties.Add("player_upgrade_id", data.id.ToString());
        properties.Add("current_lv", data.lv);
        TDAnalytics.Track("player_upgrade", properties);
    }

    /**
     * 设施升级事件
     */
    public static void InstallationUgAnalyticsTrack(InstallationData data) {
        var properties = new Dictionary<string, object>();
        properties.Add("installation_id", data.id.ToString());
        properties.Add("current_lv", data.lv);
        TDAnalytics.Track("installation_upgrade", properties);
    }

    /// <summary>
    /// The id uses Vector2Int's string form, for example "(2, 5)", and "main" tells it apart from
    /// daily tasks under the same event name.
    /// </summary>
    public static void MainTaskGetRewardListener(Vector2Int taskId) {
        var properties = new Dictionary<string, object>() {
            { "task_id", taskId.ToString() },
            { "task_type", "main" }
        };
        TDAnalytics.Track("task_get_reward", properties);
    }

    public static void DailyTaskGetRewardListener(EDailyTaskId taskId) {
        var properties = new Dictionary<string, object>() {
            { "task_id", taskId.ToString() },
            { "task_type", "daily" }
        };
        TDAnalytics.Track("task_get_reward", properties);
    }

    /// <summary>
    /// The index is sent as a string, not a number.
    /// </summary>
    public static void MainTaskProgressListener(int progressIndex) {
        var properties = new Dictionary<string, object>() {
            { "progress_index", progressIndex.ToString() },
        };
        TDAnalytics.Track("progress_get_reward", properties);
    }

    public static void TranCampAnalyticsTrack(ETeamId teamId, EPropId propId) {
        var properties = new Dictionary<string, object>();
        properties.Add("team_id", teamId.ToString());
        properties.Add("prop_id", propId.ToString());
        // The level is looked up by team and then by prop in TeamManager when the event is sent.
        properties.Add("current_lv", TeamManager.Instance.TeamInfoDict[teamId].cardLvDict[propId].Value);
        TDAnalytics.Track("train_camp_upgrade", properties);
    }

    public static void LuckRollAnalyticsTrack(
        EPropId chestId, int num,
        Dictionary<ETeamId, int> teamDict, Dictionary<EPropId, int> propDict) {
        var properties = new Dictionary<string, object>();

        // The placeholder keeps the list non-empty. It is removed at the count check only when
        // real items were added, so with both dictionaries empty, get_items holds one empty
        // object.
        var getItems = new List<Dictionary<string, object>>() { new Dictionary<string, object>() {} };
        foreach (var KV in propDict) {
            Dictionary<string, object> item = new Dictionary<string, object>();
            item["item_id"] = KV.Key.ToString();
            item["item_num"] = KV.Value;
            getItems.Add(item);
        }
        
        // Team entries follow prop entries: 2 props and 1 team give three items in that order
        // after the placeholder is gone.
        foreach (var KV in teamDict) {
            Dictionary<string, object> item = new Dictionary<string, object>();
            item["item_id"] = KV.Key.ToString();
            item["item_num"] = KV.Value;
            getItems.Add(item);
        }
        
        if (getItems.Count > 1) {
            getItems.RemoveAt(0);
        }

        properties.Add("chest_id", chestId.ToString());
        properties.Add("num", num);
        properties.Add("get_items", getItems);
        TDAnalytics.Track("lucky_roll", properties);
    }

    /**
     * 打开市场
     */
    public static void OpenMarket() {
        TDAnalytics.Track("open_market");
    }

    /**
     * 市场页签切换
     */
    public static void MarketPageChange(string pageName) {
        var properties = new Dictionary<string, object>();
        properties.Add("current_page", pageName);
        TDAnalytics.Track("market_page_change", properties);
    }

    public static void MarketExchange(string pageName, ETeamId teamId, int count, EPropId priceId, int price) {
        // Both public overloads reduce the item id to its enum name and share one builder.
        MarketExchange(pageName, teamId.ToString(), count, priceId, price);
    }

    public static void MarketExchange(string pageName, EPropId itemId, int count, EPropId priceId, int price) {
        MarketExchange(pageName, itemId.ToString(), count, priceId, price);
    }

    private static void MarketExchange(string pageName, string itemId, int count, EPropId priceId, int price) {
        var properties = new Dictionary<string, object>();

        // Exactly one item is always added here, so the placeholder is always removed and
        // get_items holds a single entry.
        var getItems = new List<Dictionary<string, object>>() { new Dictionary<string, object>() };
        Dictionary<string, object> item = new Dictionary<string, object>();
        item["item_id"] = itemId;
        item["item_num"] = count;
        getItems.Add(item);
        if (getItems.Count > 1) {
            getItems.RemoveAt(0);
        }
        
        var price1 = new List<Dictionary<string, object>>() { new Dictionary<string, object>() };
        Dictionary<string, object> price2 = new Dictionary<string, object>();
        // A price id of EPropId.none is reported as "freeOrCurrency" rather than as "none".
        price2["price_type"] = priceId == EPropId.none ? "freeOrCurrency" : priceId.ToString();
        price2["price_num"] = price;
        price1.Add(price2);
        // The price list is handled the same way and also ends with exactly one entry.
        if (price1.Count > 1) {
            price1.RemoveAt(0);
        }

        properties.Add("current_page", pageName);
        properties.Add("get_items", getItems);
        properties.Add("price", price1);
        TDAnalytics.Track("market_exchange", properties);
    }

    public static void PlayAd(string rewardType) {
        var properties = new Dictionary<string, object>();
        properties.Add("reward_type", rewardType);
        TDAnalytics.Track("play_ad", properties);
    }

    public static void DailyCheckInTrack(int checkInDay, string action,
        Dictionary<System.Enum, int> rewards = null) {
        var properties = new Dictionary<string, object>();

        var getItems = new List<Dictionary<string, object>>() { new Dictionary<string, object>() };
        // When rewards is null, "rewards" is sent as a list holding one empty object.
        if (rewards != null)
            foreach (var KV in rewards) {
                Dictionary<string, object> item = new Dictionary<string, object>();
                item["reward_id"] = KV.Key.ToString();
                item["reward_num"] = KV.Value;
                getItems.Add(item);
            }

        if (getItems.Count > 1) {
            getItems.RemoveAt(0);
        }

        properties["day"] = checkInDay;
        properties["rewards"] = getItems;
        properties["action"] = action;
        TDAnalytics.Track("daily_checkin", properties);
    }

    public static void AchievementTrack(string id, float progress, Dictionary<EPropId, int> rewards = null) {
        var properties = new Dictionary<string, object>();
        // Each reward also produces a material_circulate event with reason "achievementReward".
        // That reason is in the whitelist, so these events are sent before achievement_get_reward.
        if (rewards != null)
            foreach (var KV in rewards) {
                Dictionary<string, object> item = new Dictionary<string, object>();
                item["reward_id"] = KV.Key.ToString();
                item["reward_num"] = KV.Value;
                MatCirculateAnalytics(KV.Key, KV.Value, "achievementReward");
            }

        properties["id"] = id;
        properties["progress"] = progress;
        TDAnalytics.Track("achievement_get_reward", properties);
    }

    public static void TreasureExchange(EBuffId id, int price) {
        var properties = new Dictionary<string, object>();
        properties["treasure_id"] = id.ToString();
        // The first set whose contains list holds the id supplies set_id. If no set matches, the
        // property is left out.
        foreach (BuffManager.TreasureSet set in BuffManager.Instance.TreasureSets) {
            if (set.contains.Contains(id)) {
                properties["set_id"] = set.effect.ToString();
                break;
            }
        }

        properties["frag_use_count"] = price;
        // The remaining fragments are read when the event is sent, so they reflect whatever
        // balance the caller has already applied.
        properties["frag_remain"] = SdkManager.Player.GetValue<EPropId>(EPropId.misc_treasureFrag);
        TDAnalytics.Track("treasure_exchange", properties);
    }

    public static void RequestServer(int ms) {
        var properties = new Dictionary<string, object>();
        // The duration in milliseconds is sent as a string.
        properties["request_time"] = ms.ToString();
        TDAnalytics.Track("request_server", properties);
    }
}
