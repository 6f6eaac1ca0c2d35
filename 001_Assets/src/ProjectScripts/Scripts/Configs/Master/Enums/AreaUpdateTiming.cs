/// <summary>
/// 区域更新时机
/// </summary>
public enum AreaUpdateTiming
{
    /// <summary>
    /// Each member is a distinct bit, so timings can be combined with OR.
    /// </summary>
    OnReciveMessage = 1 << 0,
    Awake = 1 << 1,
    OnEnable = 1 << 2,
    Start = 1 << 3,
    Update = 1 << 4,
    FixedUpdate = 1 << 5,
}
