/*
 * Carries a success flag, extra text and an error kind, and IsSucceeded reads and writes isOK.
 */
namespace BraroNia.Privacy
{
    public struct PrivacyResult
    {
        public bool isOK;
        public string extra;
        public bool IsSucceeded { get => isOK; set => isOK = value; }
        public PrivacyErrorKind ErrorKind { get; set; }
    }
}
