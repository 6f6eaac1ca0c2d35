// How a NotifierProperty propagates a change: raise its event, save it, or both.
[System.Flags]
public enum SyncMode
{
    None = 0,
    Notify = 1,
    Save = 2,
    NotifyAndSave = Notify | Save,
}
