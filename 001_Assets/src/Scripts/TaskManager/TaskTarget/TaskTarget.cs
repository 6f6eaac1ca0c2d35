/*
 * The base class for task goals: it stores progress toward targetValue and raises progress and
 * achieve events on every change. Subclasses attach to game events in AddDelegate, detach in
 * RemoveDelegate, and push progress through TargetProgress. It also builds localized description
 * and progress strings.
 */
using I2.Loc;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Events;

public class TaskTarget
{
    [SerializeField]
    private float targetProgress;
    public float TargetProgress
    {
        get
        {
            return targetProgress;
        }
        // Every set raises OnTargetProgress, and also OnTargetAchieve whenever the value meets
        // targetValue. With targetValue 5, setting 4 raises only progress, while setting 5 or 6
        // raises both each time.
        set
        {
            targetProgress = value;
            OnTargetProgress?.Invoke();
            if (IsTargetAchieve())
            {
                OnTargetAchieve?.Invoke();
            }
        }
    }

    public float targetValue;


    /// <summary>
    /// Subscriptions are kept out of ES3 saves; owners resubscribe in OnAssign.
    /// </summary>
    [ES3NonSerializable]
    public UnityAction OnTargetAchieve;

    [ES3NonSerializable]
    public UnityAction OnTargetProgress;

    public virtual bool IsTargetAchieve()
    {
        return TargetProgress >= targetValue;
    }

    /// <summary>
    /// Base hooks are empty; subclasses attach and detach their game-event handlers here.
    /// </summary>
    public virtual void AddDelegate()
    {
        return;
    }
    public virtual void RemoveDelegate()
    {
        return;
    }

    #region Localization

    public virtual string GetTargetInfo(Vector2Int taskID, int targetIndex)
    {
        // The key ends in the 1-based target index, so index 0 reads TaskTargetInfo/1, and
        // targetValue fills {0}.
        return string.Format(LocalizationManager.GetTranslation(ETranslateType.Task.ToString() + "/" + $"Task{taskID.x}-{taskID.y}" + "/" + ETranslateType.TaskTargetInfo.ToString() + "/" + (targetIndex+1)), targetValue);

    }

    public virtual string GetDailyTaskInfo(string text)
    {
        // {0} receives targetValue and {1} the current progress.
        text = string.Format(text ,targetValue, targetProgress);
        return text;
    }

    public virtual string GetProgressInfo(Vector2Int taskID, int targetIndex)
    {
        // Returns progress over value, such as 3/10; the task ID and index are not used here.
        return TargetProgress + "/" + targetValue;
    }

    #endregion

}
