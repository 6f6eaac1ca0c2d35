/// <summary>
/// none is -1, so default(EMode) is td at 0; all is 3.
/// </summary>
public enum EMode
{
    none = -1,
    td = 0,
    reward = 1,
    tutorial = 2,
    all = 3,
}
