/// <summary>
/// The six colours take 0–5; None is -1 and All is 6.
/// </summary>
public enum ELandType
{
    None = -1,
    Green = 0,
    Yellow = 1,
    Blue = 2,
    Red = 3,
    Black = 4,
    White = 5,
    All = 6,
}
