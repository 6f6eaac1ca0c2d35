/// <summary>
/// none is 0 and the default; encounter through simulateTraining take 1–4.
/// </summary>
public enum EMissionType
{
    none = 0,
    encounter = 1,
    dpct_explore = 2,
    infinity = 3,
    simulateTraining = 4,
}
