/*
 * Server UTC time result: a DateTimeOffset, or a Failure whose kinds are numbered from 1.
 */
using System;

namespace BraroNia.Services.Core
{
    public enum GetUtcDateTimeErrorKind
    {
        InternalError = 1,
        NetworkNotReachable,
        JsonSerializationError,
        UnknownError
    }

    public class GetUtcDateTimeResult : Result<DateTimeOffset, Failure<GetUtcDateTimeErrorKind>>
    {
    }
}
