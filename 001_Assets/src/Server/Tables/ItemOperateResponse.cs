/*
 * Serializable item-operation result. IsSame checks that another response carries the same items
 * and offsets, position by position.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class ItemOperateResponse: IITemResponse
{
    [field: SerializeField] public List<ServerItem> offsets { get; set; } = new();

    [field: SerializeField] public List<ServerItem> items { get; set; } = new();

    /// <summary>
    /// Stamped with the UTC time at creation and has no setter.
    /// </summary>
    [field: SerializeField] public DateTime updatedAt { get; } = DateTime.UtcNow;

    public ApiPlayerData playerData { get; set; }
    public int error { get; set; }

    public bool IsSame(ItemOperateResponse onlineResponse)
    {
        if (onlineResponse == null) 
            return false;

        // The comparison is order-sensitive, so equal lists in a different order count as
        // different. A null argument is never the same.
        if (items.Count != onlineResponse.items.Count || offsets.Count != onlineResponse.offsets.Count)
            return false;
        
        for (var i = 0; i < items.Count; i++)
        {
            var cloudItem = items[i];
            var onlineItem = onlineResponse.items[i];
            if (!cloudItem.EqualOther(onlineItem))
                return false;
        }
        
        for (var i = 0; i < offsets.Count; i++)
        {
            var cloudItem = offsets[i];
            var onlineItem = onlineResponse.offsets[i];
            if (!cloudItem.EqualOther(onlineItem))
                return false;
        }

        return true;
    }
}
