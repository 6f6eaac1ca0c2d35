/*
 * Lets code read the changed items, offsets, player data, update time and error of any such reply
 * in the same way.
 */
using System;
using System.Collections.Generic;

/// 所有会改变玩家物品的服务器回复：变化后的物品、增量、完整玩家数据
public interface IITemResponse
{
    List<ServerItem> items { get; set; }
    List<ServerItem> offsets { get; set; }
    ApiPlayerData playerData { get; set; }
    DateTime updatedAt { get; }
    int error { get; set; }
}
