/*
 * A redeemed gift: an identifying Guid and a payload string.
 */
using System;

namespace BraroNia.Services.Core
{
    public class GiftInfo
    {
        public Guid Guid;
        public string PayLoad;
    }
}
