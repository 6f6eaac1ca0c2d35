/*
 * Contract for a value-or-error result with unwrapping, a fallback value, success-value mapping
 * and two-way matching.
 */
using System;

namespace BraroNia.Services.Core
{
    public interface IResult<T, TE>
    {
        bool IsOk();

        T Data { get; set; }
        TE Error { get; set; }

        bool HasValue { get; }
        T Value { get; }

        T UnwrapOr(T defaultValue);

        T Unwrap();

        IResult<TR, TE> Map<TR>(Func<T, TR> func);

        TR Match<TR>(Func<T, TR> ok, Func<TE, TR> err);
    }
}
