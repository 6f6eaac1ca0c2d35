namespace BraroNia.Services.Utils.I2.Loc
{
    /// <summary>
    /// The SDK's language switch: the SDK texts live in the game's I2 tables, so the SDK follows the I2
    /// language and remembers it as its language setting.
    /// </summary>
    public static class LocalizationManager
    {
        public static bool HasLanguage(string language) => global::I2.Loc.LocalizationManager.HasLanguage(language);

        public static string CurrentLanguage
        {
            get => global::I2.Loc.LocalizationManager.CurrentLanguage;
            set
            {
                global::I2.Loc.LocalizationManager.CurrentLanguage = value;
                BraroNia.Service.Core.Runtime.Configuration.ServiceConfiguration.Instance.LanguageSetting = value;
            }
        }
    }
}
