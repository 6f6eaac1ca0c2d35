/*
 * Gives each announcement a red note keyed by a small local number, and keeps the ids of read
 * announcements in PlayerPrefs as a comma-joined list. GetGuidData hands out the numbers in order
 * of first registration and maps both the Guid and the note key to the same data.
 * RegisterAllAnnouncement lights the unread ones, and SetRedNoteState records a read when
 * RedNoteMgr sets a note to false.
 */
using System;
using System.Collections.Generic;
using BraroNia.Announcement.V1;
using Builtin.Common.Framework;
using UnityEngine;

/// 公告红点：每条公告一个 NoticeMain-uid 红点，读过（红点置 false）的公告 id 记在本机
public class NoticeRedNoteHandle : SingletonClass<NoticeRedNoteHandle>, ISingleton, IRedNoteHandle
{
    public class NoticeRedNoteData
    {
        public Guid id;
        public ulong uid;
        public string key;
    }

    private const string SaveKey = "NoticeRedNoteRead";

    private readonly Dictionary<Guid, NoticeRedNoteData> _guidDict = new Dictionary<Guid, NoticeRedNoteData>();
    private readonly Dictionary<string, NoticeRedNoteData> _keyDict = new Dictionary<string, NoticeRedNoteData>();
    private HashSet<string> _read;

    private HashSet<string> read => _read ??= Load();

    public void Startup()
    {
        // Reloads from PlayerPrefs, replacing any set already in memory.
        _read = Load();
    }

    private static HashSet<string> Load()
    {
        var saved = PlayerPrefs.GetString(SaveKey, string.Empty);
        // RemoveEmptyEntries makes an empty saved string give an empty set rather than a set
        // holding one empty id.
        return new HashSet<string>(saved.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
    }

    private void Save() => PlayerPrefs.SetString(SaveKey, string.Join(",", read));

    /// 登记拉取到的公告，没读过的亮红点
    public void RegisterAllAnnouncement(List<AnnouncementOpenAPIModel> announcements)
    {
        if (announcements == null) return;
        foreach (var announcement in announcements)
        {
            if (announcement == null) continue;
            var data = GetGuidData(announcement.Id);
            RedNoteMgr.instance.GetOrNewNotifyValueItem(RedNoteNotify.NoticeMain, new List<ulong> { data.uid });
            RedNoteMgr.instance.SetNotifyKeyValue(data.key, !read.Contains(data.id.ToString()));
        }
    }

    public NoticeRedNoteData GetGuidData(Guid id)
    {
        if (!_guidDict.TryGetValue(id, out var data))
        {
            // Numbers start at 1 and follow registration order, so the third new Guid gets uid 3.
            // They are not saved, so the same announcement may get a different number in another
            // session.
            data = new NoticeRedNoteData { id = id, uid = (ulong)_guidDict.Count + 1 };
            data.key = RedNoteMgr.instance.BuildKey(RedNoteNotify.NoticeMain, new List<ulong> { data.uid });
            _guidDict.Add(id, data);
            _keyDict[data.key] = data;
        }
        return data;
    }

    public void SetRedNoteState(string key, bool value)
    {
        // Turning a note on records nothing, and keys not made by GetGuidData are ignored.
        if (value || !_keyDict.TryGetValue(key, out var data)) return;
        // Saves only when the id was not already marked read.
        if (read.Add(data.id.ToString())) Save();
    }

    /// 清除已读记录，所有公告重新亮红点
    public void ClearSaveRedDotData()
    {
        read.Clear();
        PlayerPrefs.DeleteKey(SaveKey);
        foreach (var data in _guidDict.Values)
            RedNoteMgr.instance.SetNotifyKeyValue(data.key, true);
    }

    public void OnCreate(object createParam)
    {
    }

    public void OnUpdate()
    {
    }

    public void OnDestroy()
    {
    }
}
