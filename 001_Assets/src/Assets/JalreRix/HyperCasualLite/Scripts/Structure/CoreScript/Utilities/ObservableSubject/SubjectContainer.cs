/*
 * Keeps a process-wide table of named subjects that put a request behind a throttle. A caller
 * registers a key once with CreateThrottle or CreateThrottleFirst, passing a factory for the
 * request observable, and then calls Trigger with that key to push a callback into the subject.
 * Throttle fires only after pushes stop for ValueDebug.requestThrottle seconds, using the last
 * callback pushed. ThrottleFirst fires on the first push and drops the others within that window.
 * When the pipeline fires, it calls the factory, subscribes to the result and reports the outcome
 * to the registered onNext and to the triggering callback.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

public class SubjectContainer
{
    /// <summary>
    /// The table is shared by every caller, and nothing here removes a key, so a registration lasts
    /// for the life of the process.
    /// </summary>
    private static readonly Dictionary<string, Subject<Action<bool>>> _triggers = new();

    public static bool ContainsKey(string key)
    {
        return _triggers.ContainsKey(key);
    }
    
    public static void CreateThrottle(string key, Func<IObservable<bool>> observable, Action<bool> onNext = null)
    {
        // A second registration under the same key is ignored, so its factory and onNext are
        // dropped and the first ones stay in force.
        if (_triggers.ContainsKey(key))
        {
            return;
        }

        _triggers[key] = new Subject<Action<bool>>();
        _triggers[key]
            .Throttle(TimeSpan.FromSeconds(ValueDebug.requestThrottle))
            .Subscribe(action =>
            {
                // The factory runs once per throttled emission, so each fired trigger builds a
                // fresh request; a null result skips both callbacks.
                IObservable<bool> value = observable();
                if (value == null)
                {
                    return;
                }
                
                value.Subscribe(success =>
                {
                    onNext?.Invoke(success);
                    action?.Invoke(success);
                }, _ =>
                {
                    action?.Invoke(false);
                });
            });
    }
    
    public static void CreateThrottleFirst(string key, Func<IObservable<bool>> observable, Action<bool> onNext = null)
    {
        if (_triggers.ContainsKey(key))
        {
            return;
        }

        _triggers[key] = new Subject<Action<bool>>();
        _triggers[key]
            .ThrottleFirst(TimeSpan.FromSeconds(ValueDebug.requestThrottle))
            .Subscribe(action =>
            {
                IObservable<bool> value = observable();
                if (value == null)
                {
                    return;
                }
                
                value.Subscribe(success =>
                {
                    onNext?.Invoke(success);
                    action?.Invoke(success);
                }, _ =>
                {
                    action?.Invoke(false);
                });
            });
    }
    
    public static void Trigger(string key, Action<bool> action = null)
    {
        // Triggering a key that was never registered throws rather than doing nothing.
        if(!_triggers.TryGetValue(key, out var subject)) throw new Exception("不存在Key:" + key);
        
        subject.OnNext(action);
    }
}
