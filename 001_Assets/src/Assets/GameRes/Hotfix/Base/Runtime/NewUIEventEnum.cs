namespace BraroNia.Services.Accounts.Utils
{
    /// <summary>Ids of the account UI events sent through EventSystem (SceneManagerEntrance listens for LogoutSuccess).</summary>
    public enum NewUIEventEnum
    {
        LogoutSuccess,
    }
}
