/*
 * Base panel that shows an Interactable's PropBtn options. OnActivate stores the interactable and,
 * for non-window panels, moves the panel into world space above it before refreshing. SetActive
 * can hand the panel over to the interactable's next interactable instead of simply showing or
 * hiding it. ShowSelectAnimation fades out the options, runs the callback, and fades them back in.
 * isSelected blocks a second selection while the first is running.
 */
using System;
using Builtin.Log;
using DG.Tweening;
using Extensions;
using Spine.Unity;
using Sunny.UI;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class UIInteractivePanel : UIPanel
{
    [SerializeField] protected float hideDuration = 0.1f;
    public bool bWindowUI;
    protected Interactable interactable;

    private int _selectCallbackIndex;

    private Action _selectCallback;

    protected Action selectCallback
    {
        get
        {
            return _selectCallback;
        }
        set
        {
            _selectCallback = value;
            _selectCallbackIndex++;
        }
    }

    protected bool isSelected;
    protected Sequence selectSeq;
    protected Sequence showSeq;

    public override void ToggleActive(params object[] objs)
    {
        if (bActive)
        {
            TryCompleteSequence();
        }

        base.ToggleActive(objs);
    }

    public override void OnActivate(params object[] objs)
    {
        base.OnActivate(objs);
        if (objs.Length != 0)
        {
            interactable = objs[0] as Interactable;
        }

        // Non-window panels are reparented to the world canvas, centred, and placed 2 units above
        // the interactable.
        if (!bWindowUI)
        {
            transform.SetParent(UIManager.Instance.WorldUICanvas);
            rectTransform.pivot = Vector2.one * 0.5f;
            rectTransform.anchorMin = Vector2.one * 0.5f;
            rectTransform.anchorMax = Vector2.one * 0.5f;
            rectTransform.anchoredPosition = Vector2.zero;
            var t = interactable;
            if (t != null)
            {
                transform.position = t.transform.position + Vector3.up * 2;
            }
        }

        RefreshPanel(objs);
    }

    public override void RefreshPanel(params object[] objs)
    {
        // Unlike OnActivate, an argument is used here only when no interactable is stored yet.
        if (interactable == null && objs.Length != 0)
        {
            interactable = objs[0] as Interactable;
        }

        foreach (var btn in transform.GetComponentsInChildren<PropBtn>())
        {
            btn.gameObject.SetActive(false);
        }
        
        if (interactable == null || !interactable.gameObject.activeInHierarchy)
        {
            if (bActive)
            {
                SetActive(false);
            }

            return;
        }

        var activeBtnCount = 0;
        for (int i = 0; i < interactable.GetBtnNum(); i++)
        {
            if (transform.childCount < i + 1)
            {
                GameManager.Instance.Spawn(transform.GetChild(0).gameObject, transform);
            }

            var btn = transform.GetChild(i).GetComponent<PropBtn>();
            btn?.SetupBtn(interactable);
            // The count uses each child's activeSelf after SetupBtn, so only buttons left enabled
            // are counted.
            if (transform.GetChild(i).gameObject.activeSelf)
            {
                activeBtnCount++;
            }
        }

        if (GetComponent<GridLayoutGroup>())
        {
            // The constraint count is 1 for up to 5 buttons, 2 for 6 to 12, and 3 for 13 or more.
            GetComponent<GridLayoutGroup>().constraintCount =
                activeBtnCount > 12 ? 3 : activeBtnCount > 5 ? 2 : 1;
        }
    }

    public override void SetActive(bool activate, params object[] objs)
    {
        Debug.Log($"UIInteractivePanel {activate}");
        if (objs.Length != 0)
        {
            interactable = objs[0] as Interactable;
        }

        if (!activate)
        {
            UIManager.noTween = false;
        }

        // Without an interactable, with an interactCount of 0, or without a GetNextInteractable
        // delegate, this is a plain show or hide.
        if (interactable == null || interactable.interactCount == 0)
        {
            Debug.Log($"UIInteractivePanel 1");

            base.SetActive(activate, objs);
            return;
        }

        if (interactable.GetNextInteractable is null)
        {
            Debug.Log($"UIInteractivePanel 2");

            base.SetActive(activate, objs);
            return;
        }

        // On any call, the delegate may return a follow-up interactable, with noTween set. If it
        // has the same type, the panel stays as it is and switches to it. It is marked
        // interactable, the player interacts with it, and the panel is refreshed, without calling
        // base.SetActive. If the type differs, the requested state is applied and the player
        // interacts with the new one.
        var t = interactable.GetNextInteractable(interactable);
        if (t)
        {
            Debug.Log($"UIInteractivePanel nextInteractable true");

            UIManager.noTween = true;
            if (interactable.GetType() == t.GetType())
            {
                interactable = t;
                interactable.canInteract = true;
                PlayerController.Instance.Interact(interactable);
                RefreshPanel(interactable);
                Debug.Log($"UIInteractivePanel nextInteractable RefreshPanel");
            }
            else
            {
                base.SetActive(activate, objs);
                PlayerController.Instance.Interact(t);
                Debug.Log($"UIInteractivePanel nextInteractable Interact");
            }
        }
        else
        {
            Debug.Log($"UIInteractivePanel 3");
            base.SetActive(activate, objs);
        }
    }

    protected void ShowSelectAnimation(Transform selected, Action<Sequence, float> selectAnimation, Action callback)
    {
        if (isSelected)
        {
            return;
        }

        // A fade-in that is still running is completed first, so its OnComplete restores full
        // visibility before the new hide starts.
        if (showSeq is {active: true})
        {
            showSeq.Kill(true);
        }

        isSelected = true;
        var all = selected.parent;

        selectSeq = DOTween.Sequence().SetUpdate(true);

        for (int i = 0; i < all.childCount; i++)
        {
            var child = all.GetChild(i);
            if (child != selected)
            {
                // Siblings fade together at the start. Their Spine graphics fade over
                // hideDuration/0.8, so 0.1s becomes 0.125s.
                selectSeq.Join(child.Visible(false, hideDuration, false));
                var g = child.GetComponentInChildren<SkeletonGraphic>();
                if (g != null)
                {
                    selectSeq.Join(g.DOColor(Color.clear, hideDuration / 0.8f));
                }
            }
        }

        if (selectAnimation != null)
        {
            selectAnimation.Invoke(selectSeq, hideDuration);
        }
        else
        {
            selectSeq.AppendInterval(hideDuration);
        }

        // Join attaches to the last step appended, so the selected option fades alongside the
        // selection animation's final step or the plain interval.
        selectSeq.Join(selected.Visible(false, hideDuration, false));
        var g1 = selected.GetComponentInChildren<SkeletonGraphic>();
        if (g1 != null)
        {
            selectSeq.Join(g1.DOColor(Color.clear, hideDuration / 0.8f));
        }

        selectSeq.AppendInterval(hideDuration);

        selectSeq.OnComplete(() =>
        {
            // isSelected is cleared before the callback so its refresh can accept new clicks.
            // Exceptions are logged through Error, so the finally block still rebuilds the
            // fade-in.
            isSelected = false;
            try
            {
                callback?.Invoke();
            }
            catch (Exception e)
            {
                e.Error();
            }
            finally
            {
                // After waiting ActiveTime, every option fades in together: the first child is
                // appended and the rest are joined to it.
                showSeq = DOTween.Sequence().SetUpdate(true);

                showSeq.AppendInterval(ActiveTime);

                bool first = true;
                for (int i = 0; i < all.childCount; i++)
                {
                    Transform child = all.GetChild(i);
                    if (first)
                    {
                        first = false;
                        showSeq.Append(child.Visible(true, hideDuration, true));
                    }
                    else
                    {
                        showSeq.Join(child.Visible(true, hideDuration, true));
                    }

                    var g = child.GetComponentInChildren<SkeletonGraphic>();
                    if (g != null)
                    {
                        showSeq.Join(g.DOColor(Color.white, hideDuration / 0.8f));
                    }
                }

                // Visibility and white colour are forced at the end, so a fade-in that was killed
                // with completion still leaves every option fully shown.
                showSeq.OnComplete(() =>
                {
                    for (int i = 0; i < all.childCount; i++)
                    {
                        var child = all.GetChild(i);
                        child.SetVisible(true);
                        var h = child.GetComponentInChildren<SkeletonGraphic>();
                        if (h != null)
                        {
                            h.color = Color.white;
                        }
                    }
                });
            }
        });
    }

    /// <summary>
    /// Killing with completion fires OnComplete, so toggling the panel during a selection still
    /// runs the chosen action.
    /// </summary>
    protected void TryCompleteSequence()
    {
        if (selectSeq is {active: true})
        {
            selectSeq.Kill(true);
        }
    }

    /// <summary>
    /// Close only ends the interaction and does not call base.Close.
    /// </summary>
    public override void Close()
    {
        interactable?.EndInteract();
    }
}
