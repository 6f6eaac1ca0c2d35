// Stand-in for the unidentified "RuntimePresets" plug-in: a Preset is a component holding a stored setup.
namespace RuntimePresets
{
    public class Preset : UnityEngine.MonoBehaviour { }
}
