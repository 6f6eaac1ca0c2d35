/*
 * Contract for running an action on the main thread, optionally after a delay, or on a background
 * thread.
 */
using System;
namespace BraroNia.Services.Accounts.Utils
{
    public interface ILoom
    {
        void RunOnMainThread(Action action, float delayTime = 0f);
        
        void RunAsyncThread(Action action);
    }
}
