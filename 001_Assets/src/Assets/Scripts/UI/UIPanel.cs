/*
 * Base component for UI panels: it tracks a logical shown state, keeps UIManager.ActiveUIPanelList
 * in step with it and plays a show or hide tween chosen by tweenType. SetActive goes through
 * ToggleActive to DoActivate or DoDeactivate, and those wrap OnActivate or OnDeactivate. When an
 * indie panel activates, it hides the other active panels and records them in
 * UIManager.LastUIPanelDict under itself; when it deactivates, it reactivates them and drops that
 * record. The GameObject is switched on during activation but switched off only in
 * OnDeactivateComplete, after the hide tween ends. Static actions report indie and focus panels
 * opening and closing, and panels with listenEscapeBtnEvent listen for escape input while shown.
 */
using System.Collections.Generic;
using DG.Tweening;
using Spine.Unity;
using Framework.UIKit;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using System.Linq;

public class UIPanel : SerializedMonoBehaviour, IPanel
{
    /// <summary>
    /// Logical shown state. It is set in OnActivate and OnDeactivate before any tween runs, so it
    /// can be false while the GameObject is still active during a hide tween.
    /// </summary>
    public bool bActive;

    private RectTransform _rectTransform;

    /// <summary>
    /// When true, activating this panel hides the other active panels, and deactivating it brings
    /// them back.
    /// </summary>
    public bool bIndie;
    [Tooltip("use for panel which can disable player's opration")]
    public bool bFocus;           
    /// <summary>
    /// Selects the branch in OnActivateAnimation and OnDeactivateAnimation; only DOAnchorPos,
    /// DOScale and SkeletonGraphic get a show animation.
    /// </summary>
    public DOTweenAnimation.AnimationType tweenType;

    /// <summary>
    /// For DOAnchorPos, only the axis with the larger magnitude moves: it goes to +value when shown
    /// and -value when hidden. For example, (0, 300) slides the anchored y to 300 and then to -300.
    /// When the magnitudes are equal, x is used.
    /// </summary>
    public Vector3 MoveVector;

    private bool _bFocus;

    /// <summary>
    /// Caches the RectTransform lazily; Unity's overloaded bool test fetches it again if the cached
    /// component was destroyed.
    /// </summary>
    public RectTransform rectTransform
    {
        get
        {
            if (!_rectTransform)
            {
                _rectTransform = GetComponent<RectTransform>();
            }
            return _rectTransform;
        }
        set { _rectTransform = value; }
    }

    /// <summary>
    /// Tween duration in seconds; skeleton colour fades use 80% of it, e.g. 0.25 gives 0.2.
    /// </summary>
    public float ActiveTime = .25f;

    /// <summary>
    /// Applies the serialized bActive on the first frame, so a panel left inactive in the inspector
    /// runs the hide path and ends disabled.
    /// </summary>
    protected virtual void Start()
    {
        if (bActive)
        {
            OnActivate();
        }
        else
        {
            OnDeactivate();
        }
    }

    /// <summary>
    /// Switches only when the requested state differs from bActive. Activating a panel that is
    /// already active reruns OnActivate with the new arguments; deactivating an inactive panel does
    /// nothing.
    /// </summary>
    public virtual void SetActive(bool activate, params object[] objs)
    {
        Debug.Log($"UIPanel SetActive {activate} {bActive}");
        if (activate && !bActive)
        {
            ToggleActive(objs);
        }
        else if (!activate && bActive)
        {
            ToggleActive(objs);
        }
        else if (activate && bActive)
        {
            OnActivate(objs);
        }
    }

    public virtual void ToggleActive(params object[] objs)
    {
        if (bActive)
        {
            DoDeactivate(objs);
        }
        else
        {
            DoActivate(objs);
        }
    }

    /// <summary>
    /// Panels that this indie panel leaves open when it activates.
    /// </summary>
    [FoldoutGroup("Indie", true)]
    public List<IPanel> IndieIgnorePanel = new List<IPanel>();

    bool IPanel.bFocus { get => bFocus; set => bFocus = value; }

    /// <summary>
    /// Walks the list backwards because a UIPanel's OnDeactivate removes it from ActiveUIPanelList,
    /// and a forward walk would skip the entry after each removal.
    /// </summary>
    protected virtual void DoActivate(params object[] objs)
    {
        if (bIndie)
        {
            for (int i = UIManager.Instance.ActiveUIPanelList.Count -1; i >= 0; i--)
            {
                var uiPanel = UIManager.Instance.ActiveUIPanelList[i];
                if (uiPanel != null)
                {
                    if(IndieIgnorePanel.Contains(uiPanel)) continue;
                    if(uiPanel is UILookAroundPanel) continue;
                    DeactivateByIndie(uiPanel);
                }
            }
        }

        OnActivate(objs);
    }

    /// <summary>
    /// The hide runs first; restoring other panels needs a live UIManager, which may be gone during
    /// teardown.
    /// </summary>
    protected virtual void DoDeactivate(params object[] objs)
    {
        OnDeactivate(objs);

        if (!UIManager.Instance)
        {
            return;
        }

        if (bIndie)
        {
            // Finds this panel's record by index and reactivates each recorded panel through
            // OnActivate directly, so those panels do not run their own indie hiding again.
            for (int i = UIManager.Instance.LastUIPanelDict.Count - 1; i >= 0; i--)
            {
                var item = UIManager.Instance.LastUIPanelDict.ElementAt(i);
                if (item.Key == this)
                {
                    for (int j = item.Value.Count - 1; j >= 0; j--)
                    {
                        var uiPanel = UIManager.Instance.LastUIPanelDict[this][j];
                        if (uiPanel != null)
                        {
                            uiPanel.OnActivate();
                        }
                    }
                }
            }

            // Dropping the record lets the next activation start from a fresh list.
            UIManager.Instance.LastUIPanelDict.Remove(this);
            
            TEngine.GameEvent.Send(EventIds.event_uiPanel_hide);
        }

        // Removes this panel from every other indie panel's record, so a later close of that indie
        // panel will not reopen it.
        foreach (var kv in UIManager.Instance.LastUIPanelDict)
        {
            if (kv.Value.Contains(this))
            {
                kv.Value.Remove(this);
            }
        }
        
    }

    /// <summary>
    /// Hides the panel and records it once under this indie panel; skipping duplicates means it is
    /// reactivated only once.
    /// </summary>
    public void DeactivateByIndie(IPanel uiPanel)
    {
        uiPanel.OnDeactivate();
        UIManager.Instance.LastUIPanelDict.AddOrDiscard(this, new List<IPanel>());
        if (!UIManager.Instance.LastUIPanelDict[this].Contains(uiPanel))
        {
            UIManager.Instance.LastUIPanelDict[this].Add(uiPanel);
        }
    }

    /// <summary>
    /// Adds itself to the active list without duplicates and sets bActive before the
    /// destroyed-object check, so the state is updated even when the visuals are skipped.
    /// </summary>
    public virtual void OnActivate(params object[] objs)
    {
        if (UIManager.Instance && !UIManager.Instance.ActiveUIPanelList.Contains(this))
        {
            UIManager.Instance.ActiveUIPanelList.Add(this);
        }
        
        bActive = true;
        
        if (!this)
        {
            return;
        }
        
        OnActivateAnimation();
        
        // These events fire only while the object is still inactive, so refreshing a panel that is
        // already visible does not send them again.
        if (bIndie && !gameObject.activeSelf)
        {
            OnActivateIndiePanel?.Invoke();
        }

        if (bFocus && !gameObject.activeSelf)
        {
            OnFocusPanelActivate?.Invoke();
        }

        // If no tween tagged with this GameObject is running, such as for an unhandled tweenType,
        // completion runs at once.
        if (!DOTween.IsTweening(gameObject))
        {
            OnActivateComplete(); 
        }
        gameObject.SetActive(true);

        //EscKeyCheck
        if (listenEscapeBtnEvent)
        {
            TEngine.GameEvent.AddEventListener(EventIds.event_inputEscape, OnEscapeBtnClick);
            InputManager.Register(gameObject);
        }
    }

    /// <summary>
    /// Static and shared by every panel, so any subscriber hears about every indie or focus panel.
    /// </summary>
    public static UnityAction OnActivateIndiePanel;

    public static UnityAction OnDeactivateIndiePanel;

    public static UnityAction OnFocusPanelActivate;

    public static UnityAction OnFocusPanelDeactivate;

    [Header("Process Escape Input")]
    public bool listenEscapeBtnEvent = false;

    /// <summary>
    /// Escape is ignored while a guide runs in a scene where either scene manager exists; otherwise
    /// it calls Close, which is empty here and is overridden by subclasses.
    /// </summary>
    protected virtual void OnEscapeBtnClick()
    {
        bool JudgeIsInGuideForSingle =
            ((bool)GameManager.Instance.SceneManager_TD || (bool)GameManager.Instance.SceneManager_CMP);

        if (GameManager.Instance &&GameManager.Instance.IsGuiding() && JudgeIsInGuideForSingle)
        {
            return;
        }
        
        
        Close();
    }

    // 动效执行的地方
    protected virtual void OnActivateAnimation()
    {
        // Passing true completes any running tween tagged with this GameObject and fires its
        // OnComplete. A pending hide therefore finishes and disables the object, and OnActivate
        // then enables it again.
        DOTween.Kill(this.gameObject, true);
        if (tweenType == DOTweenAnimation.AnimationType.DOAnchorPos && rectTransform)
        {
            if (Mathf.Abs(MoveVector.x) < Mathf.Abs(MoveVector.y))
            {
                if (UIManager.noTween)
                {
                    rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, MoveVector.y);
                    
                    OnActivateComplete();
                    return;
                }
                
                // SetId lets Kill and IsTweening find the tween by GameObject; SetUpdate(true)
                // uses unscaled time, so the tween still runs while timeScale is 0.
                rectTransform
                    .DOAnchorPosY(MoveVector.y, ActiveTime)
                    .SetId(gameObject)
                    .SetUpdate(true)
                    .OnComplete(OnActivateComplete);
            }
            else
            {
                if (UIManager.noTween)
                {
                    rectTransform.anchoredPosition = new Vector2(MoveVector.x, rectTransform.anchoredPosition.y);
                    
                    OnActivateComplete();
                    
                    return;
                }
                
                rectTransform
                    .DOAnchorPosX(MoveVector.x, ActiveTime)
                    .SetId(gameObject)
                    .SetUpdate(true)
                    .OnComplete(OnActivateComplete);
            }
        }
        else if (tweenType == DOTweenAnimation.AnimationType.DOScale && transform)
        {
            AudioManager.Instance ?. PlaySFX(AudioManager.AudioType.sfx_ui_open);
            
            if (UIManager.noTween)
            {
                transform.localScale = Vector3.one;
                OnActivateComplete();
                return;
            }

            // Scales from the current value to 1 with an overshoot; after a hide leaves the scale
            // at 0, the panel grows from nothing.
            transform
                .DOScale(1, ActiveTime)
                .SetEase(Ease.OutBack)
                .SetId(gameObject)
                .SetUpdate(true)
                .OnComplete(OnActivateComplete);
        }
        else if(tweenType == DOTweenAnimation.AnimationType.SkeletonGraphic)
        {
            // The children fade to white while the CanvasGroup fades in, and only the CanvasGroup
            // tween carries the completion callback, so this object needs a CanvasGroup.
            SkeletonGraphic[] skeletonGraphics = GetComponentsInChildren<SkeletonGraphic>();

            AudioManager.Instance ?. PlaySFX(AudioManager.AudioType.sfx_ui_open);
            
            if (UIManager.noTween)
            {
                foreach (SkeletonGraphic skeletonGraphic in skeletonGraphics)
                {
                    skeletonGraphic.color = Color.white;
                }
                
                GetComponent<CanvasGroup>().alpha = 1f;
                
                OnActivateComplete();
                return;
            }
            
            foreach (SkeletonGraphic skeletonGraphic in skeletonGraphics)
            {
                skeletonGraphic
                    .DOColor(Color.white, ActiveTime * 0.8f)
                    .SetId(gameObject)
                    .SetUpdate(true);
            }

            GetComponent<CanvasGroup>()
                .DOFade(1, ActiveTime)
                .SetId(gameObject)
                .SetUpdate(true)
                .OnComplete(OnActivateComplete);
        }
    }

    protected virtual void OnActivateComplete()
    {
        
    }

    /// <summary>
    /// Unsubscribes first, then clears the active state; the hide animation ends in
    /// OnDeactivateComplete, which disables the object.
    /// </summary>
    public virtual void OnDeactivate(params object[] objs)
    {
        if (listenEscapeBtnEvent)
        {
            TEngine.GameEvent.RemoveEventListener(EventIds.event_inputEscape, OnEscapeBtnClick);
            InputManager.UnRegister(gameObject);
        }

        UIManager.Instance?.ActiveUIPanelList.Remove(this);
        bActive = false;
        
        if (!this)
        {
            return;
        }
        
        // stop btn anim
        foreach (PropBtn propBtn in GetComponentsInChildren<PropBtn>())
        {
            if (propBtn.gameObject.activeSelf)
            {
                if(propBtn != null)
                    propBtn.Deactivate();
            }
        }
        
        OnDeactivateAnimation();
    }
    protected virtual void OnDeactivateAnimation()
    {
        // Completing a pending show tween here fires OnActivateComplete before the hide starts.
        DOTween.Kill(this.gameObject, true);
        if (tweenType == DOTweenAnimation.AnimationType.DOAnchorPos && rectTransform)
        {
            if (Mathf.Abs(MoveVector.x) < Mathf.Abs(MoveVector.y))
            {
                
                if (UIManager.noTween)
                {
                    rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x,
                        -MoveVector.y);
                    
                    OnDeactivateComplete();
                   
                    return;
                }
                
                rectTransform
                    .DOAnchorPosY(-MoveVector.y, ActiveTime)
                    .SetId(gameObject)
                    .SetUpdate(true)
                    .OnComplete(OnDeactivateComplete);
            }
            else
            {
                if (UIManager.noTween)
                {
                    rectTransform.anchoredPosition = new Vector2(-MoveVector.x, rectTransform.anchoredPosition.y);
                    
                    OnDeactivateComplete();
                    
                    return;
                }
                // Slides to the negated x, e.g. MoveVector.x = -500 hides at 500.
                rectTransform
                    .DOAnchorPosX(-MoveVector.x, ActiveTime)
                    .SetId(gameObject)
                    .SetUpdate(true)
                    .OnComplete(OnDeactivateComplete);
            }
        }
        else if (tweenType == DOTweenAnimation.AnimationType.DOScale && transform)
        {
            AudioManager.Instance ?. PlaySFX(AudioManager.AudioType.sfx_ui_close);
            
            if (UIManager.noTween)
            {
                transform.localScale = Vector3.zero;
                OnDeactivateComplete();
                return;
            }
            // Shrinks to 0 with an InBack ease, pulling in slightly before it collapses.
            transform
                .DOScale(0, ActiveTime)
                .SetEase(Ease.InBack)
                .SetId(gameObject)
                .SetUpdate(true)
                .OnComplete(OnDeactivateComplete);
        }
        else if(tweenType == DOTweenAnimation.AnimationType.SkeletonGraphic)
        {
            AudioManager.Instance ?. PlaySFX(AudioManager.AudioType.sfx_ui_close);
            SkeletonGraphic[] skeletonGraphics = GetComponentsInChildren<SkeletonGraphic>();
            
            if (UIManager.noTween)
            {
                foreach (SkeletonGraphic skeletonGraphic in skeletonGraphics)
                {
                    skeletonGraphic.color = Color.clear;
                }
                
                GetComponent<CanvasGroup>().alpha = 0f;
                
                OnDeactivateComplete();
                
                return;
            }
            
            foreach (SkeletonGraphic skeletonGraphic in skeletonGraphics)
            {
                skeletonGraphic
                    .DOColor(Color.clear, ActiveTime * 0.8f)
                    .SetId(gameObject)
                    .SetUpdate(true);
            }

            GetComponent<CanvasGroup>()
                .DOFade(0, ActiveTime)
                .SetId(gameObject)
                .SetUpdate(true)
                .OnComplete(OnDeactivateComplete);
        }
        else
        {
            // For other tween types, this tweens the scale to its current value: nothing visibly
            // changes, but OnDeactivateComplete is delayed by ActiveTime.
            transform
                .DOScale(transform.localScale, ActiveTime)
                .SetEase(Ease.InBack)
                .SetId(gameObject)
                .SetUpdate(true)
                .OnComplete(OnDeactivateComplete);
        }
    }

    /// <summary>
    /// The events fire only if the object is still active, so a second completion does not send
    /// them again.
    /// </summary>
    protected virtual void OnDeactivateComplete()
    {
        if (bIndie && gameObject.activeSelf)
        {
            OnDeactivateIndiePanel?.Invoke();
        }

        if (bFocus && gameObject.activeSelf)
        {
            OnFocusPanelDeactivate?.Invoke();
        }
        
        gameObject.SetActive(false);
    }

    public virtual void RefreshPanel(params object[] objs)
    {
    }

    /// <summary>
    /// Removes this panel from the active list and its own LastUIPanelDict record, and drops the
    /// escape subscription, so no stale references are left behind.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (GameManager.Instance != null && UIManager.Instance != null)
        {
            UIManager.Instance.ActiveUIPanelList.Remove(this);   
        }
        

        if (UIManager.Instance != null 
            && UIManager.Instance.LastUIPanelDict != null 
            && UIManager.Instance.LastUIPanelDict.ContainsKey(this))
        {
            UIManager.Instance.LastUIPanelDict.Remove(this);
        }

        if (listenEscapeBtnEvent)
        {
            TEngine.GameEvent.RemoveEventListener(EventIds.event_inputEscape, OnEscapeBtnClick);
            InputManager.UnRegister(gameObject);
        }
    }

    /// <summary>
    /// Odin draws this as a large inspector button; the body is left to subclasses.
    /// </summary>
    [Button("Close", ButtonSizes.Large)]
    public virtual void Close()
    {
    }

    /// <summary>
    /// Empty hook for subclasses.
    /// </summary>
    public virtual void SetPanelStatus(PanelStatus status)
    {
        
    }
}
