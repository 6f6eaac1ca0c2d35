/*
 * Adds Result-aware operators to UniRx observables of IResult, so steps can be chained where an Ok
 * value feeds the next step and an Err skips ahead unchanged. A retry wrapper is also included
 * that waits twice as long after each caught failure.
 */
using System;
using BraroNia.Services.Core;
using UniRx;
using UnityEngine;

namespace BraroNia.Services.Accounts.Utils
{
    public static class ObservableResultExtension
    {
        /// <summary>
        /// Chains an asynchronous step that runs only on Ok. A null element is logged along with
        /// the type of T and then throws ArgumentException. An Err becomes a single Err carrying
        /// the same error.
        /// </summary>
        public static IObservable<IResult<TR, TE>> AndThen<T, TE, TR>(this IObservable<IResult<T, TE>> source,
            Func<T, IObservable<IResult<TR, TE>>> selector)
        {
            return source.SelectMany((r) =>
            {
                if (r == null)
                {
                    Debug.Log("AndThen: source is null + " + typeof(T));
                    throw new ArgumentException("AndThen: source is null");
                }

                if (r.IsOk())
                {
                    return selector(r.Unwrap());
                }

                return Observable.Return(Result<TR, TE>.Err(r.Error));
            });
        }

        /// <summary>
        /// Synchronous transform of Ok values. An Err is rewrapped with the new value type. Unlike
        /// AndThen and MapErr, a null element is not checked here.
        /// </summary>
        public static IObservable<IResult<TR, TE>> Map<T, TE, TR>(this IObservable<IResult<T, TE>> source,
            Func<T, TR> selector)
        {
            return source.Select((r) =>
                r.IsOk()
                    ? Result<TR, TE>.Ok(selector(r.Unwrap()))
                    : Result<TR, TE>.Err(r.Error));
        }

        /// <summary>
        /// Mirror of AndThen on the error side. An Err runs the recovery observable, and an Ok is
        /// rewrapped with the new error type.
        /// </summary>
        public static IObservable<IResult<T, TR>> OrElse<T, TE, TR>(this IObservable<IResult<T, TE>> source,
            Func<TE, IObservable<IResult<T, TR>>> selector)
        {
            return source.SelectMany((r) =>
                r.IsOk() ? Observable.Return(Result<T, TR>.Ok(r.Unwrap())) : selector(r.Error));
        }

        /// <summary>
        /// Converts the error with selector and keeps Ok values. Every element produces a log line
        /// reporting whether the converted result is null.
        /// </summary>
        public static IObservable<IResult<T, TR>> MapErr<T, TE, TR>(this IObservable<IResult<T, TE>> source,
            Func<TE, TR> selector)
        {
            return source.Select((r) =>
            {
                if (r == null)
                {
                    Debug.Log($"MapErr: source is null + " + typeof(T));
                    throw new ArgumentException("MapErr: source is null");
                }

                var result = r.IsOk()
                    ? Result<T, TR>.Ok(r.Unwrap())
                    : Result<T, TR>.Err(selector(r.Error));

                Debug.Log($"MapErr: result is null? {result == null}");
                return result;
            });
        }

        /// <summary>
        /// Defer gives each subscriber its own failure count. When retryCount is 3 and initialDelay
        /// is 1s, the first failure waits 1s, the second waits 2s, and the third is rethrown, which
        /// makes three attempts in total. A retryCount of 0 or 1 gives no retry.
        /// </summary>
        public static IObservable<TSource> OnErrorExponentialRetry<TSource, TException>(this IObservable<TSource> source,
            Action<TException> onError, int retryCount, TimeSpan initialDelay, IScheduler delayScheduler)
            where TException : Exception
        {
            return Observable.Defer(() =>
            {
                var count = 0;
                if (initialDelay.Ticks < 0)
                {
                    // A negative initial delay is clamped to zero, so every retry delay is zero or
                    // more.
                    initialDelay = TimeSpan.Zero;
                }

                var self = (IObservable<TSource>)null;
                // self is assigned to the Catch-wrapped chain so that each retry subscribes to
                // this same wrapper again and keeps catching later failures.
                self = source.Catch((TException ex) =>
                {
                    onError(ex);
                    count++;
                    if (count < retryCount)
                    {
                        var t = TimeSpan.FromMilliseconds(initialDelay.TotalMilliseconds * Math.Pow(2, count - 1));
                        return self.DelaySubscription(t, delayScheduler) // DelaySubscription wait passed time and go to subscribe
                            .SubscribeOn(Scheduler.CurrentThread);
                    }

                    return Observable.Throw<TSource>(ex);
                });
                return self;
            });
        }
    }
}
