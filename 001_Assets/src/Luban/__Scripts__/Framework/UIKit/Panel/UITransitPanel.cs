/*
 * Each frame, moves smoothLoadProgress toward the handle's progress using unscaled time. While a
 * transit runs, it fades a CanvasGroup over transitDuration: alpha rises from 0 to 1 when covering
 * and falls when revealing. The matching callback fires once at the end, and the panel does not
 * deactivate itself.
 */
using Framework.Resource;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 转场页面：SetTransitOut(true) 盖住画面后读场景，SetTransitOut(false) 揭开新场景；显示平滑后的读取进度
/// </summary>
public class UITransitPanel : MonoBehaviour
{
    public IProgressHandle progressHandle;
    [HideInInspector] public float smoothLoadProgress;
    public UnityAction OnTransitInComplete;
    public UnityAction OnTransitOutComplete;

    public float transitDuration = 0.5f;
    public float progressSmoothSpeed = 2f;

    private bool _transiting;
    private bool _transitOut;
    private float _elapsed;

    public void SetTransitOut(bool transitOut)
    {
        _transitOut = transitOut;
        _transiting = true;
        _elapsed = 0;
        gameObject.SetActive(true);
    }

    protected virtual void Update()
    {
        if (progressHandle != null)
            smoothLoadProgress = Mathf.MoveTowards(smoothLoadProgress, progressHandle.progress, progressSmoothSpeed * Time.unscaledDeltaTime);

        if (!_transiting)
            return;
        _elapsed += Time.unscaledDeltaTime;
        // With a 0.5 s duration, t is 0.5 after 0.25 s. A duration of zero or less finishes on the
        // first frame.
        var t = transitDuration > 0 ? Mathf.Clamp01(_elapsed / transitDuration) : 1f;
        // Without a CanvasGroup there is no fade, but the callback still fires after the duration.
        if (TryGetComponent<CanvasGroup>(out var group))
            group.alpha = _transitOut ? t : 1 - t;
        if (t < 1)
            return;

        // The flag is cleared before the callbacks run, so a callback can start a new transit with
        // SetTransitOut.
        _transiting = false;
        if (_transitOut)
            OnTransitOutComplete?.Invoke();
        else
            OnTransitInComplete?.Invoke();
    }
}
