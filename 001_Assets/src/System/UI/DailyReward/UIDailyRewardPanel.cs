/*
 * Runs the daily check-in screen with seven reward tiles. When the panel opens, it asks the server
 * to refresh timing for the first unclaimed day and logs an open event for the first claimable
 * day. It then lays out days 1–3 in one row and days 4–7 in another, and shows a countdown until
 * the next day unlocks. Tapping any tile sends a claim request for every currently claimable day.
 * Each successful reply rebuilds the tiles and countdown.
 */
using Cfg;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Extensions;
using Framework.Factory;
using Framework.Language;
using Framework.UIKit;
using UnityEngine;
using UnityEngine.UI;
using Lang = Framework.Language.Lang;

using IResult = BraroNia.Services.Core.IResult<System.Collections.Generic.List<ServerItem>,
 Extensions.Err>;

/// <summary>
/// 每日奖励界面
/// </summary>
public class UIDailyRewardPanel : UIView
{
    public RectTransform panel;
    public Button bgBtn;

    public AvoidPunctuationText titleTitleTxt;
    public CountDownText textEnCountDownTimeCountDownText;
    public RectTransform rewardLeft;
    public RectTransform leftList;
    public DailyReward listRewardDailyReward;
    public RectTransform leftBottomList;
    public Button topBackBtn;
    List<DailyReward> _children = new();
    public Vector3 newSize;

    void Awake()
    {
        topBackBtn.onClick.AddListener(CloseDailyReward);
    }

    public override Task WillSetActive(bool active)
    {
        if (active)
        {
            OpenDailyReward();
        }
        
        return base.WillSetActive(active);
    }

    public override void DidSetActive(bool active)
    {
    }

    /// <summary>
    /// 打开界面
    /// </summary>
    void OpenDailyReward()
    {
        RefreshUnClaimed();
        var list = ServerDataTable.GetConfigs(nameof(DailyCheckIn));
        for (int i = 0; i < list.Count; i++)
        {
            var config = list[i];
            if (config.IsClaimable())
            {
                // The event logs the 1-based day number of the first claimable config, and only
                // that one.
                AnalyzeManager.DailyCheckInTrack(i + 1, "open");
                break;
            }
        }
        //1、获取奖励数据
        RefreshRewards();
    }
    
    /// <summary>
    /// Only the first unclaimed config is handled; if its trigger is not a check-in day, no refresh
    /// request is made at all.
    /// </summary>
    void RefreshUnClaimed()
    {
        foreach (var config in ServerDataTable.GetConfigs(nameof(DailyCheckIn)))
        {
            if (!config.IsClaimed())
            {
                if (config.trigger.e is not EDailyCheckIn day) break;
                SdkManager.TimeRefresh(new("dailyCheckIn"), day).Subscribe();
                break;
            }
        }
    }
    /// <summary>
    /// 关闭界面
    /// </summary>
    void CloseDailyReward()
    {
        dismissAction?.Invoke();
    }

    /// <summary>
    /// 刷新奖励
    /// </summary>
    public void RefreshRewards()
    {
        // The layout needs exactly seven rewards; with any other count it logs an error and leaves
        // the tiles untouched.
        if (DailyManager.instance.dailyRewards.Count != 7)
        {
            Builtin.Log.Debugger.Error("DailyManager.instance.dailyRewards.Count != 7");
            return;
        }
        _children.Clear();
        // End indices are exclusive: configs 0–2 go to the top list and 3–6 to the bottom list.
        TryCreate(0, 3, leftList);
        TryCreate(3, 7, leftBottomList);
        RefreshCountDown();
    }


    /// <summary>
    /// 刷新倒计时
    /// </summary>
    public void RefreshCountDown()
    {
        foreach (var config in ServerDataTable.GetConfigs(nameof(DailyCheckIn)))
        {
            // Walks the configs in order. If one is claimable, the countdown is hidden. Otherwise
            // the first unclaimed config with a set NextTime drives the countdown, and configs
            // whose time is still DateTime.MinValue are skipped.
            if (config.IsClaimable())
            {
                textEnCountDownTimeCountDownText.SetVisible(false);
                break;
            }
            else if (!config.IsClaimed())
            {
                var time = SdkManager.Player.GetItem<Enum>(config.trigger.e).NextTime;
                if (time == DateTime.MinValue) continue;
                textEnCountDownTimeCountDownText.SetVisible();
                textEnCountDownTimeCountDownText.SetEndTime(time);
                break;
            }
        }
    }
    
    /// <summary>
    /// 尝试创建
    /// </summary>
    /// <param name="startIndex"></param>
    /// <param name="endIndex"></param>
    /// <param name="parent"></param>
    public void TryCreate(int startIndex, int endIndex, Transform parent)
    {
        var list = ServerDataTable.GetConfigs(nameof(DailyCheckIn));
        for (int i = startIndex; i < endIndex; i++)
        {
            var config = list[i];
            // Spawn indices restart at 0 under each parent, so the second row's first tile is
            // index 0 rather than 3.
            var child = SpawnFactory.Get<DailyReward>(i - startIndex,
                listRewardDailyReward.gameObject, parent);
            // The label shows the 1-based day, for example index 0 shows the translated "1"
            // followed by "Day".
            child.textInfoTxt.text = $"{Lang.T($"Common/Number/{i + 1}")} {Lang.T("Common/Day")}";
            _children.Add(child);
            if (config is ServerConfig sc)
            {
                // Only the first item reward of each config is shown on its tile.
                var spawn = sc.itemRewards.First();
                child.objectItem.SetData(spawn.e, spawn.cnt, true);
                child.objectItem.SetAction(ClaimReward);
                if (config.IsClaimable())
                {
                    child.SetClaimColor();
                }
                else
                {
                    child.SetNormalColor();
                }
            }
            child.claimed.parent.gameObject.SetActive(config.IsClaimed());
            // Both the tile and its item route to ClaimReward, so a tap on any tile claims all
            // claimable days, not just the tapped one.
            child.clickCallback = ClaimReward;
        }
    }
    /// <summary>
    /// 点击领取每日奖励
    /// </summary>
    private void ClaimReward()
    {
        var configs = ServerDataTable.GetConfigs(nameof(DailyCheckIn));
        // Steps the enum up from Day1 while its integer value is at most 7, and sends a separate
        // request for each matching config that is claimable.
        for (EDailyCheckIn i = EDailyCheckIn.Day1; (int)i <= 7; i++)
        {
            var cfg = configs.FirstOrDefault(t => Equals(t.trigger.e, i));
            if (cfg != null && cfg.IsClaimable())
            {
                SendRequest(i);
            }
        }
    }

    /// <summary>
    /// 尝试请求
    /// </summary>
    /// <param name="day"></param>
    private void SendRequest(EDailyCheckIn day)
    {
        SdkManager.DailyCheckInComplete(new("dailyCheckIn"), day)
            .Subscribe(result =>
            {
                if (!result.IsOk())
                {
                    // A failed request offers a retry that resends the same day.
                    DialogController.ShowLostConnectRetryDialog(() => SendRequest(day));
                    return;
                }

                var configs = ServerDataTable.GetConfigs(nameof(DailyCheckIn));
                // The tiles are rebuilt from fresh config state after each successful claim, so
                // they can reflect the new claimed state.
                RefreshRewards();
                if (configs.All(t => t.IsClaimed()))
                {
                    var title = "UI/DailyReward/AllClaimed".TF("已领取全部奖励");
                    UIManager.Instance.ShowInfo(title);
                }
            });
    }
}
