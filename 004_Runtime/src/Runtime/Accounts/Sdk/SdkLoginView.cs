/*
 * Plain data describing how the login view opens: its panel types, whether it can be closed, and
 * the last account used.
 */
namespace BraroNia.Services.Accounts.Sdk
{
    public class SdkLoginView
    {
        public LoginPlaneType LoginPlaneType;
        public RegisterPlaneType RegisterPlaneType;
        public bool Closable;
        public string LastLoginAccount;
    }
}
