/*
 * Error kinds for listing orders and SKUs, and a named SKU-list result. Payment.ListSku maps its
 * exceptions onto the ListSkuErrorKind values.
 */
using System.Collections.Generic;
using BraroNia.Payment.V1;
using CoreKit.GStorage;
using CoreKit.Utils;
using UnityEngine;
using BraroNia.Services.Core;

namespace BraroNia.Services.Accounts.Features
{
    public enum ListOrderErrorKind
    {
        UnknownError
    }

    public enum ListSkuErrorKind
    {
        UnknownError,

        PaymentModuleNotReady,

        ListSkutThrottled
    }

    public class ListSkuResult : Result<List<SKU>, Failure<ListSkuErrorKind>>
    {
    }
}
