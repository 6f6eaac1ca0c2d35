/*
 * Result types for mail attachment checks: an error holding a raw message and status code, an
 * item-list result built on it, and a claim result over payment orders.
 */
using BraroNia.Services.Core;
using BraroNia.MailService.V1;
using System.Collections.Generic;
using BraroNia.Services.Core.Errors;

namespace BraroNia.Services.Accounts.Features
{
    public class GetNotifyAttachmentsError
    {
        public string RawMessage { get; set; }

        public int StatusCode { get; set; }
    }

    public class GetNotifyAttachments : Result<
        List<ClaimedPlatformGameItems>,
        GetNotifyAttachmentsError
    >
    {
    }

    public class ClaimUnShippedOrdersResult : Result<List<BraroNia.Payment.V1.Order>, Failure<ClaimOrderErrorKind>>
    {
    }
}
