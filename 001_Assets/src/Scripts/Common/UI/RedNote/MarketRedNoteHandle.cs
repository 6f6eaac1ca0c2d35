/*
 * Keeps the ad-for-diamonds note in step with the player's ad2diamond count. Startup subscribes
 * once and refreshes. Each later ad2diamond change refreshes again, recomputing the state from
 * player data.
 */
using System;
using System.Collections.Generic;
using Builtin.Common.Framework;

/// 商店红点：看广告换钻石还有次数时，代币页（MarketToken-2000）亮红点；次数由服务器数据决定，不存档
public class MarketRedNoteHandle : SingletonClass<MarketRedNoteHandle>, ISingleton, IRedNoteHandle
{
    /// UIMarketPanel 中广告换钻石按钮的红点参数
    private const ulong Ad2DiamondId = 2000ul;

    private EventGroup _eventGroup;

    public void Startup()
    {
        if (_eventGroup == null)
        {
            _eventGroup = new EventGroup();
            _eventGroup.AddListener<Events.PlayerPropertyChanged<Enum>>(OnPlayerPropertyChanged);
        }
        Refresh();
    }

    private void OnPlayerPropertyChanged(Events.PlayerPropertyChanged<Enum> obj)
    {
        if (obj.id is EMarketId marketId && marketId == EMarketId.ad2diamond) Refresh();
    }

    private void Refresh()
    {
        var mgr = RedNoteMgr.instance;
        var ids = new List<ulong> { Ad2DiamondId };
        var key = mgr.BuildKey(RedNoteNotify.MarketToken, ids);
        mgr.GetOrNewNotifyValueItem(RedNoteNotify.MarketToken, ids);
        var max = EnumDataTable.GetEnumConfig(EMarketId.ad2diamond).max;
        // The note is lit while the used count is below the configured max; e.g. with max 5,
        // counts 0 to 4 light it and 5 clears it.
        mgr.SetNotifyKeyValue(key, SdkManager.Player.GetValue<EMarketId>(EMarketId.ad2diamond) < max);
    }

    /// <summary>
    /// Left empty because Refresh recomputes the state from player data and never reads a seen
    /// record.
    /// </summary>
    public void SetRedNoteState(string key, bool value)
    {
    }

    public void OnCreate(object createParam)
    {
    }

    public void OnUpdate()
    {
    }

    public void OnDestroy()
    {
        _eventGroup?.Dispose();
    }
}
