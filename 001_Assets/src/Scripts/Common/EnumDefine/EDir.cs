public enum EDir
{ 
    UP = 0,
    DN = 1,
    LF = 2,
    RT = 3,

    All = 4,
}
