/*
 * iOS special agent whose resignature check has an empty body, so calling it has no effect.
 */
namespace CoreKit.Agent
{
    public class iOSSpecialAgent : BaseSpecialAgent
    {
        public override void callResignatureCheck(string publicKey = null, string desc = null, string btnStr = null) 
        {
        }
    }
}
