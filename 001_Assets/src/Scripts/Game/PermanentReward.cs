/*
 * Defines reward objects whose GetReward applies one effect each. The base class reports a task
 * completion to the server SDK, choosing the call by the runtime type of serverId. Subclasses
 * instead unlock tasks, start a cutscene, or overwrite upgrade values on GameManager or on
 * installation data, some of them by looking up a field by name through reflection. GetRewardInfos
 * and GetRewardImgs return lists of text and sprites for display. GetRewardIds supplies the
 * inspector dropdown of values that serverId can take. Subclasses that override GetReward here do
 * not call base and never invoke the success or error callbacks.
 */
using System;
using System.Collections.Generic;
using BraroNia.Services.Core;
using DG.Tweening;
using Extensions;
using I2.Loc;
using MoreMountains.Tools;
using Sirenix.OdinInspector;
using UI;
using UI.Tips;
using UI.UiLobby;
using UI.UiUtils;
using UI.UiWishingWell;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class PermanentReward
{
    [HideInInspector] public bool occupied;
    /// <summary>
    /// Only read when serverId holds an EDailyTask value; the other task kinds have a single
    /// completion call.
    /// </summary>
    public bool doubleReward;

    /// <summary>
    /// Typed as Enum so one field can hold a value from any of the four task enums listed in
    /// GetRewardIds. If it is null or holds any other enum, GetReward does nothing and neither
    /// callback runs.
    /// </summary>
    public Enum serverId;

    public virtual void GetReward(Action success = null, Action error = null)
    {
        // Each branch sends the same "taskReward" operate request and differs only in which SDK
        // completion method receives the typed task value.
        if (serverId is EDailyTask dailyTask)
        {
            if (doubleReward)
                SdkManager.DailyTaskCompleteDouble(new ItemOperateRequest("taskReward"), dailyTask).Subscribe(result =>
                {
                    // Completion is asynchronous: the callbacks run only when the subscribed
                    // result arrives, with IsOk choosing success over error. Both callbacks are
                    // optional, hence the null-conditional calls.
                    if (result.IsOk())
                        success?.Invoke();
                    else
                        error?.Invoke();
                });
            else
                SdkManager.DailyTaskComplete(new ItemOperateRequest("taskReward"), dailyTask).Subscribe(result =>
                {
                    if (result.IsOk())
                        success?.Invoke();
                    else
                        error?.Invoke();
                });
        }
        else if (serverId is EMainTask mainTask)
        {
            SdkManager.MainTaskComplete(new ItemOperateRequest("taskReward"), mainTask).Subscribe(result =>
            {
                if (result.IsOk())
                    success?.Invoke();
                else
                    error?.Invoke();
            });
        }
        else if (serverId is EMainTaskProgress progressTask)
        {
            SdkManager.MainTaskProgressComplete(new ItemOperateRequest("taskReward"), progressTask).Subscribe(result =>
            {
                if (result.IsOk())
                    success?.Invoke();
                else
                    error?.Invoke();
            });
        }
        else if (serverId is ECommonTask commonTask)
        {
            SdkManager.CommonTaskComplete(new ItemOperateRequest("taskReward"), commonTask).Subscribe(result =>
            {
                if (result.IsOk())
                    success?.Invoke();
                else
                    error?.Invoke();
            });
        }
    }

    /// <summary>
    /// The defaults return an empty text list and one image, the first entry of TaskManager's
    /// rewardImgs, so rewardImgs must not be empty when this default is used.
    /// </summary>
    public virtual List<string> GetRewardInfos() => new List<string>();
    public virtual List<Sprite> GetRewardImgs() => new List<Sprite> { TaskManager.Instance.rewardImgs[0] };

    /// <summary>
    /// Builds the Odin value dropdown for serverId. Each label is "EnumName/value", which the
    /// dropdown shows as a submenu per enum; for example, an EDailyTask member appears under an
    /// EDailyTask group. The groups are added in the order main, progress, daily, common.
    /// </summary>
    public List<ValueDropdownItem> GetRewardIds()
    {
        var result = new List<ValueDropdownItem>();

        foreach (var item in Enum.GetValues(typeof(EMainTask)))
        {
            result.Add(new ValueDropdownItem($"{nameof(EMainTask)}/{item}", item));
        }

        foreach (var item in Enum.GetValues(typeof(EMainTaskProgress)))
        {
            result.Add(new ValueDropdownItem($"{nameof(EMainTaskProgress)}/{item}", item));
        }

        foreach (var item in Enum.GetValues(typeof(EDailyTask)))
        {
            result.Add(new ValueDropdownItem($"{nameof(EDailyTask)}/{item}", item));
        }

        foreach (var item in Enum.GetValues(typeof(ECommonTask)))
        {
            result.Add(new ValueDropdownItem($"{nameof(ECommonTask)}/{item}", item));
        }

        return result;
    }
}

public class ItemReward : PermanentReward
{
    /// <summary>
    /// Maps each prop id to the quantity granted; both display lists walk this dictionary in its
    /// enumeration order.
    /// </summary>
    public Dictionary<EPropId, int> rewards = new Dictionary<EPropId, int>();

    public override List<string> GetRewardInfos()
    {
        var result = new List<string>();
        // Only quantities become text; the prop itself is shown through the matching entry of
        // GetRewardImgs.
        foreach (var reward in rewards)
        {
            result.Add(reward.Value.ToString());
        }

        return result;
    }

    public override List<Sprite> GetRewardImgs()
    {
        var result = new List<Sprite>();
        foreach (var reward in rewards)
        {
            // Props that PropManager cannot find are skipped, so this list can hold fewer entries
            // than GetRewardInfos returns for the same rewards.
            var p = PropManager.GetProp(reward.Key);
            if (p != null) result.Add(p.Image);
        }

        return result;
    }
}

public class MoneyReward : PermanentReward
{
    public int amount;

    public override List<string> GetRewardInfos()
        => new List<string> { amount.ToString() };

    /// <summary>
    /// The image is always the diamond prop, whatever the amount.
    /// </summary>
    public override List<Sprite> GetRewardImgs()
        => new List<Sprite> { PropManager.GetProp(EPropId.misc_diamond).Image };
}

public class UnlockTask : PermanentReward
{
    /// <summary>
    /// Each entry is the id passed to TaskManager.GetTask.
    /// </summary>
    public Vector2Int[] taskIDList;

    public override void GetReward(Action success = null, Action error = null)
    {
        // Ids with no matching task are skipped. Each found task is marked unlocked and then saved
        // at once by id, so one save call is made per unlocked task.
        foreach (var taskID in taskIDList)
        {
            var task = TaskManager.Instance.GetTask(taskID);
            if (task != null)
            {
                task.BUnlocked = true;
                GameManager.Instance.SaveTask(taskID);
            }
        }
    }
}

public class UnlockNewChara : PermanentReward
{
    public ETeamId chara;
    public override List<Sprite> GetRewardImgs()
        => new List<Sprite> { TeamManager.Instance.TeamPresetDict[chara].img };

    public override List<string> GetRewardInfos()
        => new List<string>
        {
            LocalizationManager.GetTranslation(ETranslateType.ETeamId.ToString() + "/" + chara.ToString(), true)
        };
}

public class UnlockNewSkin : PermanentReward
{
    public ETeamSkin skinName;

    /// <summary>
    /// The skin is first converted with ToTeamId, so both the image and the name come from that
    /// team's preset rather than from the skin.
    /// </summary>
    public override List<Sprite> GetRewardImgs()
        => new List<Sprite> { TeamManager.Instance.TeamPresetDict[skinName.ToTeamId()].img };

    public override List<string> GetRewardInfos()
    {
        List<string> result = new List<string>();
        result.Add(LocalizationManager.GetTranslation(ETranslateType.ETeamId.ToString() + "/" + skinName.ToTeamId().ToString(), true));
        return result;
    }
}

public class PlayCutscene : PermanentReward
{
    public CutsceneId id;

    public override void GetReward(Action success = null, Action error = null)
    {
        PlayerController.Instance.Interact(null);
        CutsceneManager.Instance.BeginCutscene(id);
    }
}

/// <summary>
/// Sets one public field on the installation data chosen by installationId. The dictionary indexer
/// throws if the id is missing. GetField returns null when fieldName does not name a public
/// instance field, and the next call then throws. SetValue also throws if T does not fit the
/// field's type.
/// </summary>
public class UpgradeInstallationField<T> : PermanentReward
{
    public EPropId installationId;
    public string fieldName;
    public T fieldValue;

    public override void GetReward(Action success = null, Action error = null)
    {
        var data = CraftManager.Instance.InstallationDatasDict[installationId];
        data.GetType().GetField(fieldName).SetValue(data, fieldValue);
    }
}

/// <summary>
/// Closed subclasses give each supported value type its own non-generic reward class.
/// </summary>
public class UpgradeInstallationIntField : UpgradeInstallationField<int>
{
}

public class UpgradeInstallationFloatField : UpgradeInstallationField<float>
{
}

public class UpgradeInstallationEPropIdField : UpgradeInstallationField<EPropId>
{
}

public class UpgradeInstallationFPropNumField : UpgradeInstallationField<FPropNum>
{
}

public class UpgradeInstallationBuffInfoField : UpgradeInstallationField<FBuffOvrdInfo>
{
}

/// <summary>
/// Finds the named GameManager field and writes through it as an InstantlySaveLoadValue of T. If
/// the field is missing, GetField returns null and GetValue throws. If the field holds another
/// type, the as cast yields null and the assignment throws; the ! operator only silences the
/// compiler warning.
/// </summary>
public class UpgradePlayerUgField<T> : PermanentReward
{
    public string fieldName;
    public T fieldValue;

    public override void GetReward(Action success = null, Action error = null)
    {
        (GameManager.Instance.GetType().GetField(fieldName).GetValue(GameManager.Instance) as InstantlySaveLoadValue<T>)!.Value = fieldValue;
    }
}

public class UpgradePlayerUgIntField : UpgradePlayerUgField<int>
{
}

public class UpgradePlayerUgFloatField : UpgradePlayerUgField<float>
{
}

/// <summary>
/// Overwrites the existing saved collection element by element instead of replacing it. The loop
/// runs to collection.Count, so fieldValue needs at least that many entries: with 3 stored and 5
/// given, the first 3 are copied and the rest ignored; with fewer given, indexing throws.
/// </summary>
public class UpgradePlayerUgListField<T> : PermanentReward
{
    public string fieldName;
    public List<T> fieldValue;

    public override void GetReward(Action success = null, Action error = null)
    {
        var collection = (GameManager.Instance.GetType().GetField(fieldName).GetValue(GameManager.Instance) as
            InstantlySaveLoadCollection<T>)!.Collection;
        for (var i = 0; i < collection.Count; i++)
        {
            collection[i] = fieldValue[i];
        }
    }
}

public class UpgradePlayerUgFloatListField : UpgradePlayerUgListField<float>
{
}

/// <summary>
/// Uses the same name lookup and failure cases as UpgradePlayerUgField, applied to a saved value on
/// GameManager.
/// </summary>
public class UpdateSLValueFieldInGameManager<T> : PermanentReward
{
    public string fieldName;
    public T fieldValue;

    public override void GetReward(Action success = null, Action error = null)
    {
        (GameManager.Instance.GetType().GetField(fieldName).GetValue(GameManager.Instance) as
                InstantlySaveLoadValue<T>)!
            .Value = fieldValue;
    }
}

public class UpdateSLValueBoolFieldInGameManager : UpdateSLValueFieldInGameManager<bool>
{
}

/// <summary>
/// This and the fixed-field upgrades below assign an absolute value rather than adding to the
/// current one: a homebaseHeart of 5 leaves the value at 5 whatever it was before. Granting the
/// same reward twice therefore has the same effect as once.
/// </summary>
public class UpgradeHomebaseHeart : PermanentReward
{
    public int homebaseHeart;

    public override void GetReward(Action success = null, Action error = null)
    {
        GameManager.Instance.homeBaseInitHeart.Value = homebaseHeart;
    }
}

public class UpgradeInitRefreshCount : PermanentReward
{
    public int extraRefreshCount;

    public override void GetReward(Action success = null, Action error = null)
    {
        GameManager.Instance.extraInitRefreshCount.Value = extraRefreshCount;
    }
}

public class UpgradeInitCoinOffset : PermanentReward
{
    public int initCoinOffset;

    public override void GetReward(Action success = null, Action error = null)
    {
        GameManager.Instance.initCoinOffset.Value = initCoinOffset;
    }
}

public class UpgradeTreasureSlot : PermanentReward
{
    public int treasureSlot;

    public override void GetReward(Action success = null, Action error = null)
    {
        GameManager.Instance.treasureSlotCount.Value = treasureSlot;
    }
}

public class UpgradeDrawCount : PermanentReward
{
    public int extraDrawCount;

    public override void GetReward(Action success = null, Action error = null)
    {
        GameManager.Instance.extraDrawCount.Value = extraDrawCount;
    }
}

public class UpgradeReviveCount : PermanentReward
{
    public int reviveCount;

    public override void GetReward(Action success = null, Action error = null)
    {
        GameManager.Instance.homebaseReviveCount.Value = reviveCount;
    }
}

public class UpgradeReviveHeart : PermanentReward
{
    public int reviveHeart;

    public override void GetReward(Action success = null, Action error = null)
    {
        GameManager.Instance.homebaseReviveHeart.Value = reviveHeart;
    }
}

public class UpgradeReviveRewindTime : PermanentReward
{
    public int rewindTime;

    public override void GetReward(Action success = null, Action error = null)
    {
        GameManager.Instance.homebaseReviveRewindTime.Value = rewindTime;
    }
}

public class UpgradeRcvHeartPsblty : PermanentReward
{
    /// <summary>
    /// Written unchanged into homebaseRcvHeartPsblty; no range is enforced here.
    /// </summary>
    public float possibility;

    public override void GetReward(Action success = null, Action error = null)
    {
        GameManager.Instance.homebaseRcvHeartPsblty.Value = possibility;
    }
}

public class UpgradeEnemyRewardSelectStat : PermanentReward
{
    public int status;

    public override void GetReward(Action success = null, Action error = null)
    {
        GameManager.Instance.enemyRewardSelectStat.Value = status;
    }
}

public class UpgradeExtraInitCard : PermanentReward
{
    public int extraMajorCard;
    public int extraPublicCard;

    /// <summary>
    /// Both starting card counts are overwritten together, so setting one of them to 0 clears any
    /// earlier bonus for that kind.
    /// </summary>
    public override void GetReward(Action success = null, Action error = null)
    {
        GameManager.Instance.extraInitMajorCard.Value = extraMajorCard;
        GameManager.Instance.extraInitPublicCard.Value = extraPublicCard;
    }
}

public class UpgradeShopRefresh : PermanentReward
{
    public int count;
    public int price;

    /// <summary>
    /// Count and price are set as a pair in one grant.
    /// </summary>
    public override void GetReward(Action success = null, Action error = null)
    {
        GameManager.Instance.shopRefreshCount.Value = count;
        GameManager.Instance.shopRefreshPrice.Value = price;
    }
}

public class UpgradeCurseWaveOffset : PermanentReward
{
    public int offset;

    public override void GetReward(Action success = null, Action error = null)
    {
        GameManager.Instance.curseWaveOffset.Value = offset;
    }
}

public class UpgradeInstallationPssbltyOffset : PermanentReward
{
    public float offset;

    /// <summary>
    /// Stored as given; this reward does not clamp or combine the offset with the previous value.
    /// </summary>
    public override void GetReward(Action success = null, Action error = null)
    {
        GameManager.Instance.installationPssbltyOffset.Value = offset;
    }
}
