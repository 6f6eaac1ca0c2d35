/// <summary>
/// UP, DN, LF and RT take 0–3; None, All and LB lie outside.
/// </summary>
public enum EDir
{ 
    None = -1,
    UP = 0,
    DN = 1,
    LF = 2,
    RT = 3,

    All = 4,
    LB = 5,
}
