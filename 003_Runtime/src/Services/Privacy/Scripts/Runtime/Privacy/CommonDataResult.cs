/*
 * Holds a request outcome flag and extra text, and HasNetwork returns isOK.
 */
namespace BraroNia.Privacy
{
    public class CommonDataResult
    {
        public bool isOK;
        public string extra;
        public bool HasNetwork() => isOK;
    }
}
