/*
 * Enums for the login status and for which login or register panel is shown.
 */
namespace BraroNia.Services.Accounts.Sdk
{
    public enum LoginStatus
    {
        None,
        LoggedIn,
        LoggedOut
    }

    public enum LoginPlaneType
    {
        Login,
        Register
    }

    public enum RegisterPlaneType
    {
        Phone,
        Email
    }
}
