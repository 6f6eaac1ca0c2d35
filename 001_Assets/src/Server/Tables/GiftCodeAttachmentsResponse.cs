/*
 * Response data holder implementing IITemResponse. items and offsets start as empty lists, while
 * attachments and playerData stay null until assigned.
 */
using System;
using System.Collections.Generic;
using BraroNia.BirdCamp.Common.API.V1;

public class GiftCodeAttachmentsResponse: IITemResponse
{
    public List<ServerItem> items { get; set; } = new();
    public List<ServerItem> offsets { get; set; } = new();
    public List<GiftCodeItem> attachments { get; set; }
    public ApiPlayerData playerData { get; set; }
    public DateTime updatedAt { get; }
    public int error { get; set; }
}
