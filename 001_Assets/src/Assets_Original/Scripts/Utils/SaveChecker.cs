/*
 * Decides whether the local save can stay or should give way to the online copy. It compares save
 * timestamps and play time, or the highest cleared encounter, against the online save. Every
 * online comparison first writes the online raw text into the Temp slot through SaveEx and reads
 * values back from there, so the main slot is untouched while checking. IsAdvanceValid checks the
 * local mission record against the player's EMaxAdvanceLv value and only falls back to the online
 * record when that fails. IsAdvanceValidAsync does the same but fetches the online text itself
 * from SdkManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Builtin;
using BraroNia.Services.Core;
using UniRx;
using UnityEngine;

/// <summary>
/// 存档检查器
/// 归存档校验类型
/// 防止存档被篡改 
/// </summary>
public static class SaveChecker
{
    private const string kTag = "SaveChecker";
    private const string kLST = "LastSaveTime";
    private const string kTPT = "totalPlayTime";
    /// <summary>
    /// Must match a settings entry name in SaveEx, which selects the slot the online text is parsed
    /// through.
    /// </summary>
    public const string kSaveKey = "Temp";
    /// <summary>
    /// 本地存档校验
    /// </summary>
    /// <param name="onlineRaw">线上存档内容</param>
    /// <returns>true:校验通过 false:校验失败</returns>
    public static bool IsTimeValid(string onlineRaw)
    {
        // 本地LastSaveTime
        long localLST = SaveEx.Load<long>(kLST, -1, null);
        // 本地totalPlayTime
        float localTPT = SaveEx.Load<float>(kTPT, 0, null);
        
        // 线上LastSaveTime
        SaveEx.SaveRaw(onlineRaw, kSaveKey);
        // Reads back from the Temp slot just filled; -1 and 0 are the defaults when a key is
        // absent.
        long onlineLST = SaveEx.Load<long>(kLST, -1, kSaveKey);
        // 线上totalPlayTime
        float onlineTPT = SaveEx.Load<float>(kTPT, 0, kSaveKey);

        // 本地的时间比线上大，则认为校验通过
        if (localLST != -1 && onlineLST != -1 && localLST > onlineLST && 
            localTPT != 0 && onlineTPT != 0 && localTPT > onlineTPT)
        {
            // Passes only when both saves hold both values and the local one is newer with more
            // play time: local 2000/50 against online 1000/40 passes, while a missing key on
            // either side fails.
            return true;
        }
        
        return false;
    }
    
    /// <summary>
    /// 遭遇战通关进度校验
    /// </summary>
    /// <returns>true:本地存档有效(或者不存在线上存档) false:本地存档无效</returns>
    public static bool IsAdvanceValid(string onlineRaw)
    {
        // The local check also yields curAdvanceMax, which is reused for the online comparison.
        if (IsLocalAdvanceValid(out int curAdvanceMax))
        {
            return true;
        }
        
        // True here means the online record failed (local kept); false means the online record
        // matched and has already been copied over the local save.
        return IsOnlineAdvanceValid(onlineRaw, curAdvanceMax);
    }

    public static IObservable<IResult<bool, Extensions.Err>> IsAdvanceValidAsync()
    { 
        // 检查本地遭遇进度是否与联网存档一致
        if (IsLocalAdvanceValid(out int curAdvanceMax) || (!SdkManager.hasKeyState))
        {
            // Skips the network when the local record matches or when SdkManager.hasKeyState is
            // false.
            return Observable.Return(Result<bool,Extensions.Err>.Ok(true));
        }
        else
        {
            // A failed fetch becomes an OnError with its Exception rather than an Err result.
            return SdkManager.GetStringOrDefault("Save").SelectMany(result =>
            {
                return result.IsOk() ? Observable.Return(Result<bool,Extensions.Err>.Ok(IsOnlineAdvanceValid(result.Unwrap(), curAdvanceMax))) : 
                        Observable.Throw<IResult<bool,Extensions.Err>>(result.Error.Exception);
            });
        }
    }

    private static bool IsLocalAdvanceValid(out int curAdvanceMax)
    {
        // Integer division: a stored value of 47 gives 4, which is compared with the largest
        // mission dictionary key.
        curAdvanceMax = SdkManager.Player.GetValue<EMaxAdvanceLv>(EMaxAdvanceLv.Encounter) / 10;
        
        try
        {
            // Max on an empty dictionary (the default when nothing is stored) throws, which the
            // catch turns into a warning and a false result.
            int localAdvanceMax = SaveEx.Load<Dictionary<int, List<FMissionClearInfo>>>("BestMissionInfoDict", new (), null)
                .Max(t => t.Key);
            
            // 检查本地遭遇进度是否与联网存档一致
            if (AdvanceCheck(curAdvanceMax, localAdvanceMax))
            {
                return true;
            }
            
            Feedback("与本地对比最大遭遇失败");
        }
        catch (Exception e)
        {
            $"本地比对报错：{e}".WarnLog(kTag, true);
        }

        return false;
    }
    
    private static bool IsOnlineAdvanceValid(string onlineRaw, int curAdvanceMax)
    {
        try
        {
            SaveEx.SaveRaw(onlineRaw, kSaveKey);
            int onlineAdvanceMax = SaveEx.Load<Dictionary<int, List<FMissionClearInfo>>>("BestMissionInfoDict", new (), kSaveKey)
                .Max(t => t.Key);

            if (AdvanceCheck(curAdvanceMax, onlineAdvanceMax))
            {
                // 将线上存档写到本地
                SaveEx.SaveRaw(onlineRaw);

                // False tells the caller the local save was invalid and has now been replaced.
                return false;
            }
            
            Feedback("与线上对比最大遭遇失败,线上存档已经损坏");
            return true;
        }
        catch (Exception e)
        {
            $"线上比对报错：{e}".WarnLog(kTag, true);
            // A parse error keeps the local save by returning true.
            return true;
        }
    }
    
    // curAdvanceMax只能大于服务器，不能小于，不能大很多
    private static bool AdvanceCheck(int playerAdvance, int compareAdvance)
    {
        // Accepts diff 0 to 2: player 5 against 3 gives 2, valid; 6 against 3 gives 3, too high; 2
        // against 3 gives -1, too low.
        var diff = playerAdvance - compareAdvance;
        if (diff < 0)
        {
            $"数据不合法, 弱联网的最大遭遇低:{diff}".WarnLog("W", true);
            return false;
        }
        else if (diff is >= 0 and <= 2)
        {
            $"数据合法, 弱联网的最大遭遇高: {diff}".InfoLog("I");
            return true;
        }
        else
        {
            $"数据不合法, 弱联网的最大遭遇高太多:{diff}".WarnLog("W", true);
            return false;
        }
    }
    
    private static void Feedback(string message)
    {
        message.ErrorLog();
    }
}
