/*
 * Holds one parent red-dot key and its child keys, and recomputes the parent as the OR of its
 * children. RedNoteMgr builds these checkers from its fixed config or from parameter chains,
 * indexes each child back to its parent, and calls CheckRedNote when a child changes.
 */
using System.Collections.Generic;

public class RedNoteCheckMgr
{
    public string ownerStr;
    public List<string> childListStr
    {
        get;
        private set;
    }

    /// <summary>
    /// Converts enum values to key strings through the manager, so the manager's StartUp must
    /// already have filled its enum-to-name map.
    /// </summary>
    public RedNoteCheckMgr(RedNoteNotify redNoteNotify, List<RedNoteNotify> childList)
    {
        ownerStr = RedNoteMgr.instance.GetNotifyStr(redNoteNotify);
        childListStr = new List<string>(childList.Count);
        foreach (var child in childList)
        {
            childListStr.Add(RedNoteMgr.instance.GetNotifyStr(child));
        }
    }

    public RedNoteCheckMgr(string paramKey)
    {
        ownerStr = paramKey;
    }

    /// <summary>
    /// Returns true only when the key is newly added; the manager re-indexes the parent only in
    /// that case, so repeating a key does nothing.
    /// </summary>
    public bool AddChild(string key)
    {
        if (childListStr == null)
        {
            childListStr = new List<string>();
        }
        if (!childListStr.Contains(key))
        {
            childListStr.Add(key);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Children with no value item are skipped, and the loop stops at the first active child. With
    /// no active child the owner is set false, which the manager ignores unless it flips the owner.
    /// </summary>
    public void CheckRedNote()
    {
        bool hasAnyNotify = false;

        var noteList = childListStr;
        for (int i = 0; i < noteList.Count; ++i)
        {
            string noteKey = noteList[i];
            if (RedNoteMgr.instance.GetNotifyValueItem(noteKey) == null)
            {
                continue;
            }
            if (RedNoteMgr.instance.GetNotifyValue(noteKey))
            {
                hasAnyNotify = true;
                break;
            }
        }

        RedNoteMgr.instance.SetNotifyKeyValue(ownerStr, hasAnyNotify);
    }
}
