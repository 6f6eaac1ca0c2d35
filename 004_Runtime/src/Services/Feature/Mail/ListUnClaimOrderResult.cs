/*
 * Named result type: a list of payment orders, or a ListOrderErrorKind failure.
 */
using System.Collections.Generic;
using BraroNia.Payment.V1;
using BraroNia.Services.Core;

namespace BraroNia.Services.Accounts.Features
{
    public class ListUnclaimedOrderResult : Result<List<Order>, Failure<ListOrderErrorKind>>
    {
    }
}
