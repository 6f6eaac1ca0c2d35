/*
 * Runs a two-step request. The result of a first observable is classified, and a second observable
 * is then subscribed right away, or after enough pushed messages arrive through the listener
 * registered in the constructor, or after a timeout, whichever comes first. Messages only increase
 * a counter and raise a reactive flag. SendRequest watches that flag and a timer in parallel and
 * cancels both once either fires. A loading indicator is shown at the start, and each finishing
 * branch hides it and disposes the instance, which also unregisters the listener.
 */
using BraroNia.Infra.Messaging;
using System;
using UniRx;
using UnityEngine;
using Builtin.Log;


public class AdvancedRequest:System.IDisposable
{
    /// <summary>
    /// Timer subscription for the fallback path. Both it and the flag watch are disposed by
    /// whichever of the two fires first.
    /// </summary>
    private IDisposable _waitNotificationTimeout;
    private IDisposable _waitNotification;
    /// <summary>
    /// Raised once the message count reaches _waitNotifyTimes. SendRequest sets it back to false at
    /// the start of each request.
    /// </summary>
    private readonly ReactiveProperty<bool> _waitNotificationFlag = new ReactiveProperty<bool>(false);
    private readonly Action<MessagingReceiver.ReceivedStringMessageDelegate> _removeListener;
    private int _waitNotifyTimes;
    /// <summary>
    /// Counts messages since construction and is never reset, so messages that arrive before the
    /// first observable returns still count toward the threshold.
    /// </summary>
    private int _notifyTimes;
    
    /// <summary>
    /// Registers the message handler immediately, so counting starts at construction.
    /// removeListener is kept so Dispose can unregister the same handler.
    /// </summary>
    public AdvancedRequest(Action<MessagingReceiver.ReceivedStringMessageDelegate> addListener, Action<MessagingReceiver.ReceivedStringMessageDelegate> removeListener, int waitNotifyTimes = 1)
    {
        addListener?.Invoke(OnReceivedStringMessage);
        _removeListener = removeListener;
        _waitNotifyTimes = waitNotifyTimes;
    }
    
    /// <summary>
    /// Cancels both waits and unregisters the message handler. The success, failure and cancel
    /// paths all end here.
    /// </summary>
    public void Dispose()
    {
        _waitNotificationFlag?.Dispose();
        _waitNotificationTimeout?.Dispose();
        _waitNotification?.Dispose();
        _removeListener?.Invoke(OnReceivedStringMessage);
    }
    
    /// <summary>
    /// Message contents are not inspected; any message counts. Example: with waitNotifyTimes 2, the
    /// first message leaves the count at 1 and the flag false, and the second makes it 2 and raises
    /// the flag.
    /// </summary>
    private void OnReceivedStringMessage(string message, string mime)
    {
        _notifyTimes ++;
        if (_notifyTimes >= _waitNotifyTimes)
        {
            _waitNotificationFlag.Value = true;
        }
    }

    public enum CheckType
    {
        WaitClaimNotify,
        FailedThenTryClaim,
        Cancel,
    }
    
    
    /// <summary>
    /// resultCheck chooses the path. WaitClaimNotify waits for the flag or for
    /// waitNotificationTimeout seconds, FailedThenTryClaim subscribes to second at once, and Cancel
    /// ends without it. When failedCallback is null, a reconnect dialog is shown instead.
    /// </summary>
    public AdvancedRequest SendRequest<T1, T2>(IObservable<T1> first,  Func<T1, CheckType> resultCheck, IObservable<T2> second, Action<T2> successCallback, Action failedCallback = null, float waitNotificationTimeout = 10)
    {
        Loading.Show();
        // Cleared here. Because the count is not reset, any message arriving after this point
        // raises the flag again if the running total already meets the threshold.
        _waitNotificationFlag.Value = false;

        first.Subscribe(result =>
        {
            switch (resultCheck(result))
            {
                case CheckType.WaitClaimNotify:
                    // A ReactiveProperty sends its current value on subscribe, so a flag that is
                    // already raised starts the second step right away. The initial false value is
                    // dropped by the guard below.
                    _waitNotification = _waitNotificationFlag.ObserveOnMainThread().Subscribe(value =>
                    {
                        if(!value) return;
                        // Cancels the timer and this watch so the timeout path does not also
                        // subscribe to second.
                        _waitNotificationTimeout?.Dispose();
                        _waitNotification?.Dispose();

                        second.Subscribe(result =>
                        {
                            successCallback?.Invoke(result);
                            Loading.Hide();
                            Dispose();
                        }, _ =>
                        {
                            if (failedCallback != null)
                            {
                                failedCallback.Invoke();
                            }
                            else
                            {
                                DialogController.ShowLostConnectRetryDialog();
                            }
                            Debugger.Error("平台发货失败", "E");
                            Loading.Hide();
                            Dispose();
                        });
                    });
                    // Fallback after waitNotificationTimeout seconds (10 by default). It logs a
                    // warning, then runs the same second step as the notification path.
                    _waitNotificationTimeout = Observable.Timer(TimeSpan.FromSeconds(waitNotificationTimeout)).ObserveOnMainThread().Subscribe(_ =>
                    {
                        Debugger.Warning("等待服务器长连接通知超时", "W");

                        _waitNotificationTimeout?.Dispose();
                        _waitNotification?.Dispose();
                        
                        second.Subscribe(result =>
                        {
                            successCallback?.Invoke(result);
                            Loading.Hide();
                            Dispose();
                        }, _ =>
                        {
                            if (failedCallback != null)
                            {
                                failedCallback.Invoke();
                            }
                            else
                            {
                                DialogController.ShowLostConnectRetryDialog();
                            }
                            Debugger.Error("平台发货失败", "E");
                            Loading.Hide();
                            Dispose();
                        });
                    });
                    break;
                case CheckType.FailedThenTryClaim:
                    second.Subscribe(result =>
                    {
                        successCallback?.Invoke(result);
                        Loading.Hide();
                        Dispose();
                    }, _ =>
                    {
                        if (failedCallback != null)
                        {
                            failedCallback.Invoke();
                        }
                        else
                        {
                            DialogController.ShowLostConnectRetryDialog();
                        }
                        Debugger.Error("平台发货失败", "E");
                        Loading.Hide();
                        Dispose();
                    });
                    break;
                // Hides the loading indicator and disposes without calling either callback.
                case CheckType.Cancel:
                    Loading.Hide();
                    Dispose();
                    break;
            }
        });

        return this;
    }
}
