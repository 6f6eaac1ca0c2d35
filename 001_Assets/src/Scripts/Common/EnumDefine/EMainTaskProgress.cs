/// <summary>
/// Each ID_N equals N, covering main-task progress steps zero through nine.
/// </summary>
public enum EMainTaskProgress
{
    ID_0 = 0,
    ID_1 = 1,
    ID_2 = 2,
    ID_3 = 3,
    ID_4 = 4,
    ID_5 = 5,
    ID_6 = 6,
    ID_7 = 7,
    ID_8 = 8,
    ID_9 = 9,
}
