/// <summary>
/// Hit-effect kinds numbered 0–5; normal at 0 is the default, custom last.
/// </summary>
public enum EHitFxType
{
    normal = 0,
    fire = 1,
    ice = 2,
    cannon = 3,
    bullet = 4,

    custom = 5,
}
