/// <summary>
/// Values are implicit: Encounter is 0 and the default, Infinity is 1.
/// </summary>
public enum EMaxAdvanceLv
{
    Encounter,
    Infinity,
}
