/*
 * Holds a session token and the login type it came from. From copies both out of a SessionInfoLite
 * and casts LoginBy by number, so its values must match UniversalSdkType's.
 */
using BraroNia.Services.UserAuthService;
using CoreKit.Config;
using UnityEngine.Scripting;

namespace BraroNia.Services.Accounts.Sdk
{
    [Preserve]
    public partial class Session
    {
        [Preserve]
        public string Token;

        [Preserve]
        public UniversalSdkType LoginBy;


        [Preserve]
        public static Session From(SessionInfoLite sessionInfo)
        {
            return new Session
            {
                Token = sessionInfo.Token,
                LoginBy = (UniversalSdkType) sessionInfo.LoginBy
            };
        }
    }
}
