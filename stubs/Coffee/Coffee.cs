// Stand-in for mob-sakai's UIParticle (Coffee.UIExtensions) and SoftMaskForUGUI (Coffee.UISoftMask):
// UI graphics (rectTransform, as the real UIParticle is a MaskableGraphic) that keep their playing state; nothing is drawn. Coffee.UIEffects is imported and never used.
namespace Coffee.UIExtensions
{
    public class UIParticle : UnityEngine.UI.MaskableGraphic
    {
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }
}

namespace Coffee.UISoftMask
{
    public class SoftMaskable : UnityEngine.MonoBehaviour { }
}

namespace Coffee.UIEffects { internal static class UnusedNamespaceMarker { } }
