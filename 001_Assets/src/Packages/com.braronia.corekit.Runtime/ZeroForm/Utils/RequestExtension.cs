/*
 * Runs server requests as UniRx streams that time out, marshal results to the main thread and turn
 * failures into Result<T, Err> values instead of stream errors, some with timed retries. A shared
 * loading window is tracked per tag in two static dictionaries. The auto flag is set by the public
 * entry points, and the custom flag is set when a SetAutoRetry or RequestAutoRetry stream is
 * subscribed. ShowAutoLoading opens the window on subscription if either flag is true for the tag.
 * HideLoading clears flags and closes the window only when no tag has a flag left set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Builtin.Common;
using Builtin.Log;
using BraroNia.BirdCamp.Common.API.V1;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Core;
using Extensions;
using UniRx;
using Debugger = Builtin.Log.Debugger;

//请求的扩展方法
namespace Extensions
{
    /// <summary>
    /// Concrete failure type carrying a RequestErrorKind; it is the error side of every result
    /// these helpers build.
    /// </summary>
    public class Err : Failure<RequestErrorKind>
    {
        
    }

    public static class ExceptionRetryCount<TSource>
    {
        /// <summary>
        /// Per-source failure counters for SetAutoRetry, keyed by the observable instance, so two
        /// retry wrappers over the same source share and reset one counter.
        /// </summary>
        public static readonly Dictionary<IObservable<TSource>, int> retryCount = new Dictionary<IObservable<TSource>, int>();
        public static readonly Dictionary<Task<TSource>, int> taskRetryCount = new Dictionary<Task<TSource>, int>();
    }

    public static class TaskExtensions
    {
        /// <summary>
        /// Per-tag flag set from the showLoading arguments of the public entry points; HideLoading
        /// sets it back to false.
        /// </summary>
        private static readonly Dictionary<string, bool> _autoLoading = new();
        /// <summary>
        /// Per-tag flag set when a retry stream is subscribed; it is cleared only when HideLoading
        /// is called with custom true, so it can keep the window open after auto flags are cleared.
        /// </summary>
        private static readonly Dictionary<string, bool> _customLoading = new();
        
        /// <summary>
        /// 指定异常重试
        /// </summary>
        /// <param name="source">原始数据流</param>
        /// <param name="waitTime">等待重试时间</param>
        /// <param name="maxRetryCount">重试次数</param>
        /// <param name="showLoading">是否显示Loading界面</param>
        /// <typeparam name="TSource">泛型参数1</typeparam>
        /// <typeparam name="TException">泛型参数2</typeparam>
        /// <returns></returns>
        public static IObservable<TSource> SetAutoRetry<TSource, TException>(this IObservable<TSource> source, float waitTime, string tag, int maxRetryCount = 3, bool showLoading = true, bool autoHideCustomLoading = true) where TException : Exception
        {
            // 初始化重试次数
            ExceptionRetryCount<TSource>.retryCount[source] = 0;

            // Defer builds the loading-wrapped source anew for each subscription, so every Retry
            // resubscription sets the custom flag and shows loading again.
            return Observable.Defer(() => source.ShowCustomLoading(tag, showLoading))
                .Catch((TException e) =>
                {
                    // 满足异常条件进行重试
                    ExceptionRetryCount<TSource>.retryCount[source] += 1;
                    var count = ExceptionRetryCount<TSource>.retryCount[source];
                    Debugger.Error($"准备重试第{count}次：{e.Message}", tag);
                    // Each caught TException bumps the counter; once it exceeds maxRetryCount the
                    // error goes straight out with loading hidden, otherwise it is delayed by
                    // waitTime and rethrown so Retry resubscribes after the pause.
                    if (count >= maxRetryCount + 1)
                    {
                        HideLoading(tag, true);
                        // 超过重试次数移除
                        ExceptionRetryCount<TSource>.retryCount.Remove(source);
                        return Observable.Throw<TSource>(e);
                    }

                    //否则进行重试
                    return Observable.Timer(TimeSpan.FromSeconds(waitTime))
                        .SelectMany(_ => Observable.Throw<TSource>(e)); // 重试时继续抛出异常
                })
                .Retry(maxRetryCount) // 根据最大重试次数重试
                .DoOnCompleted(() =>
                {
                    // Both the completion and error paths drop the counter so a later SetAutoRetry
                    // on the same source starts from zero.
                    HideLoading(tag, autoHideCustomLoading);
                    ExceptionRetryCount<TSource>.retryCount.Remove(source);
                })
                .DoOnError(_ =>
                {
                    HideLoading(tag, autoHideCustomLoading);
                    ExceptionRetryCount<TSource>.retryCount.Remove(source);
                });
        }

        /// <summary>
        /// Flags the tag for custom loading and shows the window at subscription time, not when the
        /// method is called.
        /// </summary>
        private static IObservable<T> ShowCustomLoading<T>(this IObservable<T> source, string tag, bool showLoading = true)
        {
            return source.DoOnSubscribe(() =>
            {
                _customLoading[tag] = showLoading;
                ShowAutoLoading(tag);
            });
        }

        /// <summary>
        /// Core of RequestAutoRetry: every attempt calls target again, times out after
        /// Constants.requestTimeout seconds, and may reject a successful value through retryFunc;
        /// after the retries are used up the failure becomes an Err result through OnError.
        /// </summary>
        private static IObservable<IResult<T, Err>> RequestAutoRetryImp<T>(this Func<Task<T>> target, float waitTime, string tag, Func<T, Exception> retryFunc, int maxRetryCount = 3, bool showLoading = true, bool autoHideCustomLoading = true, bool warningToggle = true)
        {
            return Observable.Defer(() =>
            {
                // Invoking target inside Defer means each retry starts a fresh task rather than
                // re-observing a finished one.
                var task = target.Invoke();
                if (task == null)
                {
                    return null;
                }

                // A TimeoutException is swapped for a plain Exception with a fixed message, so
                // OnError later files it under the default branch as Unknown rather than Timeout.
                return task
                    .ToObservable()
                    .ObserveOnMainThread()
                    .Timeout(TimeSpan.FromSeconds(Constants.requestTimeout))
                    .ShowCustomLoading(tag, showLoading)
                    .Select(t =>
                    {
                        // A non-null exception from retryFunc treats an otherwise successful value
                        // as a failure, which feeds it into the retry path below.
                        var exc = retryFunc?.Invoke(t);
                        if (exc != null)
                        {
                            throw exc;
                        }

                        return t;
                    })
                    .Catch((Exception e) => { return e is TimeoutException ? Observable.Throw<T>(new Exception("服务器连接超时")) : Observable.Throw<T>(e); });
            }).Catch((Exception ex) =>
                {
                    // Logs a warning, then waits waitTime seconds before rethrowing so that Retry
                    // resubscribes after the pause.
                    Debugger.Warning($"{waitTime}s 后准备重试：{ex.Message}", tag, warningToggle);

                    // 首先，产生一个定时器，在指定的时间后正常工作
                    return Observable.Timer(TimeSpan.FromSeconds(waitTime))
                        .SelectMany(_ => Observable.Throw<T>(ex)); // 重试时继续抛出异常
                })
                .Retry(maxRetryCount) // 根据最大重试次数重试 
                .DoOnCompleted(() => { HideLoading(tag, autoHideCustomLoading); })
                .DoOnError(_ => { HideLoading(tag, autoHideCustomLoading); })
                .Select(Result<T, Err>.Ok)
                .Catch((Exception ex) => { return OnError<T>(ex, tag, true, warningToggle); });
        }

        /// <summary>
        /// Records the tag's auto-loading flag before building the stream and always asks for
        /// custom loading to be cleared when the stream ends.
        /// </summary>
        public static IObservable<IResult<T, Err>> RequestAutoRetry<T>(this Func<Task<T>> target, float intervalTime, string tag, Func<T, Exception> retryFunc, int maxRetryCount = 3, bool showLoading = true, bool warningToggle = true)
        {
            _autoLoading[tag] = showLoading;
            return target.RequestAutoRetryImp(intervalTime, tag, retryFunc, maxRetryCount, showLoading, true, warningToggle);
        }

        /// <summary>
        /// Same pipeline as Request but over an existing observable; the window is hidden on
        /// completion here and by OnError on failure.
        /// </summary>
        private static IObservable<IResult<T, Err>> RequestImp<T>(this IObservable<T> target, string tag)
        {
            return target.ObserveOnMainThread()
                .Timeout(TimeSpan.FromSeconds(Constants.requestTimeout))
                .DoOnSubscribe(() => { ShowAutoLoading(tag); })
                .DoOnCompleted(() => { HideLoading(tag, false); }).Select(Result<T, Err>.Ok)
                .Catch((Exception ex) => { return OnError<T>(ex, tag); });
        }

        /// <summary>
        /// 请求一个未知值
        /// </summary>
        public static IObservable<IResult<T, Err>> Request<T>(this Func<Task<T>> target, string tag, bool showLoading = true)
        {
            _autoLoading[tag] = showLoading;
            // The task is started here, at call time, not at subscription; only the loading window
            // waits for the subscription.
            var task = target.Invoke();   
            // When the delegate yields no task the caller gets a null stream instead of an
            // observable.
            if(task==null)
                return default;
            
            return task.ToObservable()
                .ObserveOnMainThread()
                .Timeout(TimeSpan.FromSeconds(Constants.requestTimeout))
                
                .DoOnSubscribe(() => { ShowAutoLoading(tag); })
                .DoOnCompleted(() => { HideLoading(tag, false); }).Select(Result<T, Err>.Ok)
                .Catch((Exception ex) => { return OnError<T>(ex, tag); });
        }

        /// <summary>
        /// 请求Task 针对无返回值类型
        /// </summary>
        public static IObservable<IResult<Unit, Err>> Request(this Func<Task> target, string tag, bool showLoading = true, float? timeout = null)
        {
            _autoLoading[tag] = showLoading;
            var task = target.Invoke();
            if(task==null)
                return default;
            
            // Identical to the generic Request except that timeout, in seconds, can override
            // Constants.requestTimeout.
            return task.ToObservable()
                .ObserveOnMainThread()
                .Timeout(TimeSpan.FromSeconds(timeout ?? Constants.requestTimeout))
                
                .DoOnSubscribe(() => { ShowAutoLoading(tag); })
                .DoOnCompleted(() => { HideLoading(tag, false); }).Select(Result<Unit, Err>.Ok)
                .Catch((Exception ex) => { return OnError<Unit>(ex, tag); });
        }

        /// <summary>
        /// Adds timeout and loading handling to a stream that already yields results, and rewraps
        /// its failures as Err. A timeout here raises a stream error rather than an Err value, and
        /// it is only used to hide the window.
        /// </summary>
        public static IObservable<IResult<T, Err>> Switch<T, TE>(this IObservable<IResult<T, Failure<TE>>> target, string tag = "E", bool enableLoading = true, float? timeout = null)
        {
            _autoLoading[tag] = enableLoading;
            return target.Timeout(TimeSpan.FromSeconds(timeout ?? Constants.requestTimeout))
                .DoOnSubscribe(() => { ShowAutoLoading(tag); })
                .DoOnCompleted(() => { HideLoading(tag, false); })
                .DoOnError(_ => { HideLoading(tag, false); })
                .MapErr(ex =>
                {
                    UnityEngine.Debug.Log($"Switch 有报错：{ex.Exception} {ex.Description}");
                    // Every mapped failure is tagged RequestErrorKind.Timeout whatever its source
                    // kind; only the description and exception are carried over.
                    return new Err
                    {
                        Error = RequestErrorKind.Timeout,
                        Description = ex.Description,
                        Details = null,
                        Exception = ex.Exception
                    };
                });
        }

        /// <summary>
        /// Same timeout and loading handling as Switch, but failures keep their original
        /// Failure&lt;TE&gt; type.
        /// </summary>
        public static IObservable<IResult<T, Failure<TE>>> SwitchWithSameError<T, TE>(this IObservable<IResult<T, Failure<TE>>> target, string tag = "E", bool enableLoading = true, float? timeout = null)
        {
            _autoLoading[tag] = enableLoading;
            return target.Timeout(TimeSpan.FromSeconds(timeout ?? Constants.requestTimeout))
                .DoOnSubscribe(() => { ShowAutoLoading(tag); })
                .DoOnCompleted(() => { HideLoading(tag, false); })
                .DoOnError(_ => { HideLoading(tag, false); });
        }

        /// <summary>
        /// Converts an exception into a single Err result so the outer stream completes normally.
        /// warning selects a toggleable warning log over an error log.
        /// </summary>
        private static IObservable<IResult<T, Err>> OnError<T>(Exception ex, string tag, bool warning = false, bool warningToggle = false)
        {
            var errorKind = RequestErrorKind.Unknown;
            string msg;

            switch (ex)
            {
                case TimeoutException:
                    errorKind = RequestErrorKind.Timeout;
                    msg = $"请求服务器超时: {ex.Message}";
                    break;
                // Server-side errors keep the message from the response body in the log line.
                case ApiException<ErrorResponse> resErr:
                    errorKind = RequestErrorKind.Custom;
                    msg = $"请求服务器错误: {resErr.Result.Msg}";
                    break;
                // HttpRequestException is read as the server being unreachable, such as when there
                // is no network.
                case HttpRequestException httpEx:
                    errorKind = RequestErrorKind.NotReachable;
                    msg = $"无法连接到服务器: {httpEx.Message}";
                    break;
                default:
                    msg = $"未知错误: {ex.Message}";
                    break;
            }

            if (warning)
            {
                Debugger.Warning(msg, tag, warningToggle);
            }
            else
            {
                Debugger.Error(msg, tag);
            }

            // Only the auto flag is cleared here, so a custom flag on the same tag still holds the
            // window open.
            HideLoading(tag, false);
            // Description takes the raw exception message, not the formatted log text built above.
            return Observable.Return(Result<T, Err>.Err(new Err
            {
                Error = errorKind,
                Description = ex.Message,
                Exception = ex,
                Details = null
            }));
        }

        private static void ShowAutoLoading(string tag)
        {
            if ((_autoLoading.TryGetValue(tag, out var value) && value)
                || (_customLoading.TryGetValue(tag, out value) && value))
            {
                // The window is given three times the request timeout as its argument.
                SdkManager.ShowLoadingWindow(Constants.requestTimeout * 3);
            }
        }

        /// <summary>
        /// Example: tag A has auto true and tag B has custom true. HideLoading("A", false) clears
        /// A, but B's custom flag keeps the window open until HideLoading("B", true) runs.
        /// </summary>
        private static void HideLoading(string tag, bool custom)
        {
            _autoLoading[tag] = false;
            if (custom)
            {
                _customLoading[tag] = false;
            }

            // Both checks span every tag in the dictionaries, not just the one being hidden.
            if (_autoLoading.All(t => !t.Value))
            {
                // 如果自动的都没有
                if (!_customLoading.Any(t => t.Value))
                {
                    // 并且 手动的都没有
                    SdkManager.HideLoadingWindow();
                }
            }
        }
    }
}
