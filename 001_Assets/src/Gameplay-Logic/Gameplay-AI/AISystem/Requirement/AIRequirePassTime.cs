/*
 * Acts as a cooldown that passes once ModedInterval seconds of fixed time have passed since
 * beginTime, and can show a progress bar over the owner. Reset rerolls the interval and sets
 * beginTime to zero, and the next evaluation then starts a new wait. Pause records the moment so
 * that the next check measures time only up to it, and HardReset re-arms ActiveOnStart.
 */
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Serialization;
/// <summary>
/// 判断是否需要等待进行（冷却类型的需求）
/// </summary>
public class AIRequirePassTime : AIRequirement
{
    /// <summary>
    /// Interval is drawn from this range on each Reset, and a y below x is raised to x; with
    /// IntervalRange (1, 2), intervalOffset 0.25 and a roll of 1.5, ModedInterval is 1.75.
    /// </summary>
    public Vector2 IntervalRange = new Vector2(0.5f, 0.5f);
    [HideInInspector] public float Interval = 0.5f;
    [HideInInspector] public float intervalOffset;
    [PreviouslySerializedAs("interactableBuff")]
    public EBuffId triggerBuff = EBuffId.none;
    private float beginTime;
    public bool ActiveOnStart;
    private bool bActivated;
    private float pauseBeginTime = 0f;
    public bool bShowProgressBar = false;
    public Vector3 progressBarOffset = Vector3.up * 0.5f;
    public int progressBarDetailLayer = 4;
    private UICraftProgress progressBar;

    /// <summary> 相较于AI Action来说正常的Interval数值 </summary>
    private float ModedInterval => Interval + intervalOffset;

    public override void Reset()
    {
        base.Reset();
        intervalOffset = 0f;
        beginTime = 0f;
        if (IntervalRange.y < IntervalRange.x)
            IntervalRange.y = IntervalRange.x;
        Interval = Random.Range(IntervalRange.x, IntervalRange.y);
        if (progressBar) progressBar.gameObject.SetActive(false);
    }

    protected override bool IsSatisfied()
    {
        // A beginTime of zero marks a fresh wait, so the first evaluation after Reset starts the
        // clock.
        if (Mathf.Approximately(beginTime, 0))
            beginTime = Time.fixedTime;

        if (ActiveOnStart && !bActivated)
        {
            // Moving beginTime back by one full interval makes the first check after activation
            // pass at once.
            beginTime = Time.fixedTime - ModedInterval;
            bActivated = true;
        }

        // UI
        if (aiInfo != null && aiInfo.owner != null)
        {
            if (bShowProgressBar && !progressBar)
            {
                progressBar = UIManager.Instance.CreateCraftProgress(aiInfo.owner.transform, progressBarOffset);
                progressBar.SetImgSprite(null);
                progressBar.barDetailLayer = progressBarDetailLayer;
            }

            if (progressBar)
            {
                // The bar is given the remaining time and the total, so with beginTime 10,
                // ModedInterval 2 and fixed time 10.5 it receives 1.5 of 2.
                progressBar.UpdateBar(ModedInterval - Time.fixedTime + beginTime, ModedInterval);
                if (!progressBar.gameObject.activeSelf)
                {
                    progressBar.gameObject.SetActive(true);
                }
            }
        }

        var deltaTime = Time.fixedTime - beginTime;
        if (pauseBeginTime > 0)
        {
            // After a pause, elapsed time is measured only up to the pause moment for this one
            // check, and then pauseBeginTime is cleared.
            deltaTime = pauseBeginTime - beginTime;
            pauseBeginTime = 0;
        }

        // beginTime is not advanced here, so the check keeps passing until Reset sets it back to
        // zero.
        if (deltaTime >= ModedInterval)
        {
            if (progressBar && progressBar.gameObject.activeSelf)
            {
                progressBar.gameObject.SetActive(false);
            }

            val = true;
        }
        else
        {
            val = false;
        }

        return base.IsSatisfied();
    }

    public override void Pause()
    {
        base.Pause();
        // Records when the pause began; the hidden bar is shown again on the next evaluation.
        pauseBeginTime = Time.fixedTime;
        if (progressBar && progressBar.gameObject.activeSelf)
        {
            progressBar.gameObject.SetActive(false);
        }
    }

    public override void HardReset()
    {
        base.HardReset();
        if (ActiveOnStart)
        {
            // Clearing bActivated lets the next evaluation move beginTime back again.
            bActivated = false;
        }
    }
}
