/*
 * Reports through a one-value observable whether an AgentHub is available, calling Init on it when
 * it is not yet Ready. The Select in EnsureInitialized rechecks the field itself rather than the
 * emitted flag, so the result reflects AgentHub at the moment a value arrives.
 */
using System;
using CoreKit.Agent;
using BraroNia.Services.Core;
using BraroNia.Services.Core.Libs;
using UniRx;
using UnityEngine;
using BraroNia.Common;

namespace BraroNia.Services.Core
{
    public class AgentAdaptor
    {
        public AgentHub AgentHub;
        public void Login()
        {
        }

        public IObservable<bool> EnsureInitialized()
        {
            return (this.AgentHub != null ? Observable.Return(true) : this.CheckInitialized())
              .Select((_) =>
              {
                  if (this.AgentHub == null)
                  {
                      return false;
                  }

                  if (!this.AgentHub.Ready)
                  {
                      this.AgentHub.Init();
                  }

                  return true;
              });
        }

        private IObservable<bool> CheckInitialized()
        {
            return Observable.Create<bool>(SubscribeInitialized);
        }

        private IDisposable SubscribeInitialized(IObserver<bool> observer)
        {
            if (this.AgentHub != null)
            {
                observer.OnNext(true);
                observer.OnCompleted();
                return Disposable.Empty;
            }

            // With no hub yet, a single false arrives after five seconds; a hub assigned during
            // that wait still makes EnsureInitialized yield true.
            return Observable.Timer(TimeSpan.FromSeconds(5))
                .Select((_) => false)
                .Subscribe(observer);
        }
    }
}
