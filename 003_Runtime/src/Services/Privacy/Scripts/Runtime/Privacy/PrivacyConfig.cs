/*
 * Defines a ScriptableObject asset holding the privacy distribution id, gateway and game id.
 * GetConfig loads the Resources asset named PrivacyConfig and returns null when none exists.
 */
using UnityEngine;

namespace BraroNia.Privacy
{
    [CreateAssetMenu(fileName = "PrivacyConfig", menuName = "Sdk/PrivacyConfig", order = -100000)]
    public class PrivacyConfig : ScriptableObject
    {
        private const string CONFIG_PATH = "PrivacyConfig";

        public string PrivacyDistroId;
        public string PrivacyGateWay;
        public string GameId;

        public static PrivacyConfig GetConfig()
        {
            return Resources.Load<PrivacyConfig>(CONFIG_PATH);
        }
    }
}
