/*
 * Holds the state for one red-dot key: an active flag, a count, and the UI behaviours bound to it.
 * A change to either value is pushed to every bound behaviour, and entries that then test false
 * are pruned. Init registers the key's handle in RedNoteMgr, so the manager's maps must already
 * exist.
 */
using System.Collections.Generic;
using UnityEngine;

public class RedNoteValueItem
{
    public string key;
    public RedNoteNotify redNoteNotify;
    private bool _state;
    private int _num;
    
    public int num
    {
        get { return _num; }
        set
        {
            // Pushes only on a change, so setting the same count twice does nothing.
            if (_num != value)
            {
                _num = value;
                foreach (var behaviour in _redNoteList)
                {
                    if (behaviour == null)
                    {
                        continue;
                    }
                    behaviour.num = _num;
                }
                ClearNullRedNote();
            }
        }
        
    }
    
    [SerializeField]
    private List<RedNoteBehaviour> _redNoteList = new List<RedNoteBehaviour>();

    public bool GetRedNoteState()
    {
        return _state;
    }

    public int GetRedNoteNum()
    {
        return _num;
    }
    public void Init(string key, RedNoteNotify noteNotify)
    {
        this.key = key;
        this.redNoteNotify = noteNotify;
        RedNoteMgr.instance.SetHandleDict(key, noteNotify);
    }

    public void AddRedNoteBehaviour(RedNoteBehaviour behaviour)
    {
        // No duplicate check is made: the same behaviour added twice gets two entries, and
        // RemoveNoteBehaviour drops only the first.
        _redNoteList.Add(behaviour);
    }

    public void RemoveNoteBehaviour(RedNoteBehaviour behaviour)
    {
        _redNoteList.Remove(behaviour);
    }

    /// <summary>
    /// Returns true only when the flag flips; RedNoteMgr uses this to decide whether to notify
    /// handles and parents.
    /// </summary>
    public bool SetRedNoteState(bool state)
    {
        var flag = state != _state;
        _state = state;
        if(flag)
        {
            SetBehaviourState(state);
        }
        return flag;
    }

    private void SetBehaviourState(bool state)
    {
        foreach (var behaviour in _redNoteList)
        {
            if (behaviour == null)
            {
                continue;
            }
            behaviour.state = state;
        }
        ClearNullRedNote();
    }

    private void ClearNullRedNote()
    {
        // Iterating in reverse keeps the remaining indices valid while entries are removed.
        for (int i = _redNoteList.Count - 1; i >= 0; --i)
        {
            if (!_redNoteList[i])
            {
                _redNoteList.RemoveAt(i);
            }
        }
    }
}
