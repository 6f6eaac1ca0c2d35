/// <summary>
/// Two detail kinds, Data and Dps, with implicit values 0 and 1.
/// </summary>
public enum DetailType
{
    Data, Dps
}
