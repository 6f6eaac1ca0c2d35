/// <summary>
/// Speed modes where Normal is 0 and so the default value.
/// </summary>
public enum EGameSpeedMode
{
    Normal = 0,
    Fast = 1,
    Slow = 2,
}
