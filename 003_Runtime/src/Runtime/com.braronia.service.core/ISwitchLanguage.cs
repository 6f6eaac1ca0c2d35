/*
 * Implemented by components that react to a change of Unity SystemLanguage.
 */
namespace BraroNia.Services.Core
{
    public interface ISwitchLanguage
    {
        void SwitchLanguage(UnityEngine.SystemLanguage language);
    }
}
