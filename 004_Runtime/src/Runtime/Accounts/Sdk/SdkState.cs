/*
 * Snapshot of the SDK's login state: status, login type, user, session and login view settings,
 * all held in public fields.
 */
using CoreKit.Config;

namespace BraroNia.Services.Accounts.Sdk
{
    public partial class SdkState
    {
        public string UniqueId;

        public LoginStatus Status;


        public UniversalSdkType CurrentLoginType;

        public User User;

        public Session Session;

        public SdkLoginView View;
    }
}
