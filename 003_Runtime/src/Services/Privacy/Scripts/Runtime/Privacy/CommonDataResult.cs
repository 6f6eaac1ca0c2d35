namespace BraroNia.Privacy
{
    public struct CommonDataResult
    {
        public bool isOK;
        public string extra;
    }
}
