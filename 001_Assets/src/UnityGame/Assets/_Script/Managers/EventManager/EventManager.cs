/*
 * Static front for one shared EventGroup where listeners register by message type;
 * RemoveAllListener disposes the group and nulls the field, and the next AddListener creates a
 * fresh one.
 */
using Builtin.Common.Framework;
using UnityEngine;

public class EventManager  
{
    //------------------------framework---------------------
    #region 框架

    private static EventGroup _eventGroup = new EventGroup();

    public static void AddListener<T>(System.Action<T> callBack)
    {
        if (_eventGroup == null)
        { 
            _eventGroup = new EventGroup();
        }
        _eventGroup.AddListener<T>(callBack);
    }

    public static void RemoveAllListener()
    {
        if (_eventGroup == null)
        {
            _eventGroup = new EventGroup();
        }
        _eventGroup.Dispose();
        _eventGroup = null;
    }
    #endregion

}
