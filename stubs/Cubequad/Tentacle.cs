// Stand-in for Tentacles 2D (Cubequad) as the studio modified it: the tentacle switches between
// following its IK target and playing its animation. Nothing is drawn.
namespace Cubequad.Tentacles2D
{
    public class Tentacle : UnityEngine.MonoBehaviour
    {
        /// <summary>True while the tentacle reaches for its IK target, false while it plays its animation.</summary>
        public bool followsIkTarget { get; private set; }
        public void SetikTarget() { followsIkTarget = true; }
        public void SetanimTarget() { followsIkTarget = false; }
    }
}
