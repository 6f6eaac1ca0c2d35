/*
 * Base class for AI actions with a ready/done life cycle. BeginActionBox and TickActionBox mark
 * aiInfo dirty before calling the overridable BeginAction and TickAction, and ExitAction clears
 * both flags.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public class AIAction
{
    public bool isReady;
    public bool isDone;

    [Tooltip("keep thinking when running this action")]
    public bool canBreak;

    [Tooltip("thinking can pass through this action")]
    public bool canContinue;
    [HideInInspector]
    public bool exctEachFrame;

    [HideInInspector]
    public FAIInfo aiInfo;
    public int actionId;
    string _beginName;
    string beginName {
        get {
            if (string.IsNullOrEmpty(_beginName)) {
                _beginName = GetType().Name + "AIAction.BeginAction";
            }
            return _beginName;
        }
    }
    public void BeginActionBox() {
        aiInfo.SetDirty();
        BeginAction();
    }

    public virtual void BeginAction()
    {
        isReady = true;
    }

    string _tickName;
    string tickName {
        get {
            if (string.IsNullOrEmpty(_tickName)) {
                _tickName = GetType().Name + "AIAction.TickAction";
            }
            return _tickName;
        }
    }
    public void TickActionBox(float tick)
    {
        aiInfo.SetDirty();
        TickAction(tick);
    }
    /// <summary>
    /// The default tick sets isDone on its first call, so an action that does not override this
    /// finishes after one tick.
    /// </summary>
    public virtual void TickAction(float tick)
    {
        isDone = true;
    }

    /// <summary>
    /// Clearing both flags returns the action to its state before BeginAction.
    /// </summary>
    public virtual void ExitAction()
    {
        isReady = false;
        isDone = false;
    }

    public virtual void Reset()
    {

    }
}
