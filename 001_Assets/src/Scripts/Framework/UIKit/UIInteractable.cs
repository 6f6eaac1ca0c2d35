/*
 * Lazily creates a UIView from viewRef under a parent and shows or hides it with an animation.
 * Load builds the view once, hidden, and routes its showAction and dismissAction back into
 * SetActive, so the view can open or close itself through this component. SetActive records the
 * target state, waits for loading and keeps UIManager's active panel list in step. It then runs
 * WillSetActive, WillAnimation, the animation and DidSetActive in that order, turning the
 * GameObject on before the animation when showing and off after it when hiding.
 */
using System.Threading.Tasks;
using Builtin.Log;
using Cysharp.Threading.Tasks;
using Extensions;
using Framework.Resource;
using UnityEngine;

namespace Framework.UIKit
{
    public class UIInteractable : BaseMonoBehaviour
    {
        public ComponentRef<UIView> viewRef; // 资源引用
        public Transform viewParent; // 父容器
        private UIView _view;

        public AnimationMode animationMode;
        public bool preload;
        public float animationDuration = 0.25f;

        private bool _loading;
        public bool active = false;

        private async void Awake()
        {
            if (preload)
            {
                await Load();
            }
        }

        private async Task Load()
        {
            if (_view != null)
            {
                return;
            }

            if (_loading)
            {
                // A second caller waits for the first load to finish instead of creating a second
                // view.
                await UniTask.WaitUntil(() => _view != null);
                return;
            }

            _loading = true;

            _view = await viewRef.InstantiateAsync(GetParent());

            _view.gameObject.SetActive(false);
            _view.dismissAction = () => { SetActive(false); };
            _view.showAction = () => { SetActive(true); };
            _loading = false;
        }

        private Transform GetParent()
        {
            if (viewParent != null)
            {
                return viewParent;
            }

            Debugger.Error("viewParent is null.");
            // Falls back to the nearest parent Canvas and keeps it for later calls.
            viewParent = gameObject.GetComponentInParent<Canvas>().transform;
            return viewParent;
        }

        public void ToggleActive()
        {
            SetActive(!active);
        }

        public async void SetActive(bool value)
        {
            if (viewRef == null)
            {
                Debugger.Error("viewRef is null");
                return;
            };
            // A request for the current state does nothing, so the view's dismiss or show callback
            // cannot restart a transition that is already running.
            if (active == value)
            {
                return;
            }

            active = value;
            await Load();
            // If the state was toggled again while loading, the newer call owns the transition and
            // this one stops.
            if (active != value)
            {
                return;
            }

            if (active)
            {
                // The Contains check keeps the view from appearing twice in the list.
                if (!UIManager.Instance.ActiveUIPanelList.Contains(_view))
                    UIManager.Instance.ActiveUIPanelList.Add(_view);
            }
            else
            {
                UIManager.Instance.ActiveUIPanelList.Remove(_view);
            }
            
            await _view.WillSetActive(active);
            if (active)
            {
                SetViewActive(true);
            }
            
            _view.WillAnimation(active);
            await _view.rectTransform.AnimationAsync(animationMode, active, animationDuration);
            if (!active)
            {
                SetViewActive(false);
            }
            
            _view.DidSetActive(active);
        }

        private void SetViewActive(bool value)
        {
            _view.gameObject.SetActive(value);
        }

        private void OnDestroy()
        {
            if (_view == null)
            {
                return;
            }

            if(GameManager.Instance != null && UIManager.Instance != null)
            {
                UIManager.Instance.ActiveUIPanelList.Remove(_view);
            }
        }
    }
}
