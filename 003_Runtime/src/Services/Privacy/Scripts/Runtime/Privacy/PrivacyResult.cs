namespace BraroNia.Privacy
{
    public struct PrivacyResult
    {
        public bool isOK;
        public string extra;
    }
}
