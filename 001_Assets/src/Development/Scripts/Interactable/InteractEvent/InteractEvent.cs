/*
 * Base class for scripted tutorial and story events. Subclasses hook a game signal in
 * AssignEventTrigger and call TryBeginDetecting, often followed later by EndDetecting. If
 * tutorials are enabled and every begin requirement holds for eventInfo, a coroutine polls the
 * trigger requirements about seven times a second. When they all pass, it records the fire time
 * and count, starts EventProgression, raises OnEventBegin with the id and stops itself. OnEventEnd
 * fires when the progression coroutine is destroyed.
 */
using Builtin.Common.Framework;
using MEC;
using Sirenix.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class InteractEvent
{
    public string id;
    public List<string> textList;

    public RequirementNode<InteractEventInfo>[] BeginDetectingRequirements;
    public RequirementNode<InteractEventInfo>[] triggerEventRequirements;
    [HideInInspector]
    public CoroutineHandle detectingCoroutineHandle;
    [HideInInspector]
    public CoroutineHandle eventProgressionCoroutineHandle;
    [HideInInspector]
    public InteractEventInfo eventInfo;

    [HideInInspector]
    public UnityAction<string> OnEventBegin;
    [HideInInspector]
    public UnityAction<string> OnEventEnd;

    private float localTime;

    // when pause game or in other situations, this event cannot trigger
    public static bool stopInteractEvent = false;

    #region Internal or External Method
    /// <summary>
    /// call this method after this.eventInfo has been initialized
    /// </summary>
    public virtual void TryBeginDetecting()
    {
        if (GameManager.Instance.enableTuto.Value &&
            BeginDetectingRequirements.All(x => x.IsSatisfied(eventInfo)))
        {
            eventInfo.eventDetectingBeginTimestamp = Time.time;
            // The begin timestamp is refreshed on every successful call, but a new loop starts
            // only when none is running, so repeated calls do not stack pollers.
            if (!detectingCoroutineHandle.IsRunning)
                detectingCoroutineHandle = Timing.RunCoroutine(DetectingCoroutine());
            PostTryBeginDetecting(true);
        }
        else PostTryBeginDetecting(false);
    }

    protected virtual void PostFirstDetecting() { }

    /// <summary>
    /// call this method after this.eventInfo has been initialized
    /// </summary>
    /// <param name="beginDetecting"> return if end detecting? </param>
    protected virtual void PostTryBeginDetecting(bool beginDetecting) { }

    protected IEnumerator<float> DetectingCoroutine()
    {
        bool detected = false;
        // This wait happens once, before the loop, so setting stopInteractEvent after polling has
        // begun does not pause it.
        yield return Timing.WaitUntilTrue(() => !stopInteractEvent);

        while (true)
        {
            if (triggerEventRequirements.All(x => x.IsSatisfied(eventInfo)))
            {
                eventInfo.eventLastFireDataTime = DateTime.Now;
                eventProgressionCoroutineHandle = Timing.RunCoroutine(EventProgression(),
                    Segment.RealtimeUpdate);
                eventInfo.eventFireTimes++;
                eventProgressionCoroutineHandle.OnDestroy(() => OnEventEnd?.Invoke(id), Segment.Update);
                OnEventBegin?.Invoke(id);
                Timing.KillCoroutines(detectingCoroutineHandle);
                yield break;
            }
            // Runs only on the first failed pass, because detected becomes true after the first
            // wait.
            if (!detected) PostFirstDetecting();
            
            yield return Timing.WaitForSeconds(1f / 7); //1秒7次
            detected = true;
        }
    }

    public void EndDetecting()
    {
        Timing.KillCoroutines(detectingCoroutineHandle);
    }

    public virtual void AssignEventTrigger() { }
    public virtual void UnassignEventTrigger() { }
    public virtual IEnumerator<float> EventProgression() { yield return 0; }
    #endregion

    #region Interactive Method
    protected bool OnMouseClick()
    {
        return PlayerController.OnMouseClick;
    }
    #endregion

    protected void SetLocalTime()
    {
        localTime = Timing.LocalTime;
    }

    /// <summary>
    /// 上次呼叫SetLocalTime距離現在已過多少秒
    /// </summary>
    /// <param name="interval"></param>
    /// <returns></returns>
    protected bool AfterLastSetLocalTime(float interval)
    {
        // Example: after SetLocalTime at LocalTime 2.0, AfterLastSetLocalTime(1.5) becomes true
        // once LocalTime passes 3.5.
        return Timing.LocalTime - localTime > interval;
    }

    public string GetText(int index)
    {
        // The key is category/id/index, so index 2 of an event with id X reads InteractEvent/X/2.
        return I2.Loc.LocalizationManager.GetTranslation(ETranslateType.InteractEvent.ToString() + "/" +
            id + "/" + index.ToString());
    }

    public void TestEventProgression()
    {
        // Starts the progression without checking any requirement and leaves eventInfo's fire
        // count and time unchanged.
        eventProgressionCoroutineHandle = Timing.RunCoroutine(EventProgression(),
            Segment.RealtimeUpdate);
        eventProgressionCoroutineHandle.OnDestroy(() => OnEventEnd?.Invoke(id), Segment.Update);
        OnEventBegin?.Invoke(id);
    }
}
