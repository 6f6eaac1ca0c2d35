// Stand-in for Unity namespaces that the code only names in a `using` directive (UnityEngine.AI, UIElements, U2D,
// Experimental.U2D.Animation, StateMachine): each needs one (internal) type so that the namespace exists.
namespace UnityEngine.AI { internal static class NamespaceMarker { } }
namespace UnityEngine.UIElements { internal static class NamespaceMarker { } }
namespace UnityEngine.U2D { internal static class NamespaceMarker { } }
namespace UnityEngine.Experimental.U2D.Animation { internal static class NamespaceMarker { } }
namespace UnityEngine.StateMachine { internal static class NamespaceMarker { } }
