/*
 * Base class for a UI panel that is shown and hidden from outside. A controller calls
 * WillSetActive, then WillAnimation, then DidSetActive around each show or hide, and hooks
 * dismissAction and showAction to its own logic. When listenEscapeBtnEvent is set, activation
 * subscribes to the escape input event and registers the GameObject with InputManager;
 * deactivation or destruction undoes both. Escape closes the panel unless the game manager reports
 * guiding, while Close and OnDeactivate only invoke dismissAction and OnActivate invokes
 * showAction.
 */
using System;
using System.Threading.Tasks;
using TEngine;
using UnityEngine;

namespace Framework.UIKit
{
    public class UIView : BaseMonoBehaviour, IPanel
    {
        [HideInInspector] public Action dismissAction;
        [HideInInspector] public Action showAction;
        public RectTransform _rectTransform;

        public RectTransform rectTransform
        {
            get
            {
                // Caches the RectTransform on first access; if GetComponent finds none the cache
                // stays null and the lookup runs again next time.
                if (_rectTransform == null)
                {
                    _rectTransform = GetComponent<RectTransform>();
                }

                return _rectTransform;
            }
        }

        [Header("Process Escape Input")] //响应搜单的Escape按键事件
        public bool listenEscapeBtnEvent;

        //  1. 在子类实现该方法 会 return 空异步。如果不需要做任何事情 可以子类不实现
        //  2. 如果需要做事 可以在子类实现， 可以直接调用GetComponent之类的方法， 也可以从传入的arg拿到自己需要的参数
        // 3.在返回一个异步之前就应该完成所有初始化， 如果射中了需要等待的数据， 只等待该数据加载完成
        public virtual Task WillSetActive(bool active)
        {
            if (listenEscapeBtnEvent)
            {
                if (active)
                {
                    GameEvent.AddEventListener(EventIds.event_inputEscape, OnEscapeBtnClick);
                    InputManager.Register(gameObject);
                }
                else
                {
                    GameEvent.RemoveEventListener(EventIds.event_inputEscape, OnEscapeBtnClick);
                    InputManager.UnRegister(gameObject);
                }
            }

            return Task.CompletedTask;
        }

        protected virtual void OnDestroy()
        {
            if (listenEscapeBtnEvent)
            {
                // Runs whether or not the panel was ever activated, so a destroyed panel leaves no
                // escape handler or InputManager registration behind.
                GameEvent.RemoveEventListener(EventIds.event_inputEscape, OnEscapeBtnClick);
                InputManager.UnRegister(gameObject);
            }
        }

        // 通知 该界面即将 显示 或 关闭
        // 但是是一个时立即执行而不是await 会阻塞到UI.SetActive 的之间
        // 一般会在动画开始前 轻量的设置一个透明度，防止界面一帧的闪烁
        public virtual void WillAnimation(bool active)
        {
        }
        
        // 标记 界面显示过程是否已经结束 用于摄像机操作
        public virtual void DidSetActive(bool active)
        {
        }

        //UI获得焦点通知
        public bool bFocus { get; set; }

        public void OnActivate(params object[] objs)
        {
            showAction?.Invoke();
        }

        protected virtual void OnEscapeBtnClick()
        {
            // The cast uses UnityEngine.Object's truth test, so a missing or destroyed GameManager
            // skips the guiding check and the panel closes.
            if (GameManager.Instance as UnityEngine.Object && GameManager.Instance.IsGuiding())
            {
                return;
            }

            Close();
        }

        //UI失去焦点通知
        public void OnDeactivate(params object[] objs)
        {
            dismissAction?.Invoke();
        }

        /// <summary>
        /// 此方法不能对界面的 成功失败做出推断，无论是刚刚进来，还是活跃时被 卸载都可能会调用 请不要在该方法中添加逻辑判断
        /// </summary>
        public virtual void Close()
        {
            dismissAction?.Invoke();
        }
    }
}
