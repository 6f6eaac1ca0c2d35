// Stand-in for outside namespaces the code imports with `using` and never uses: each gets one internal marker
// type so that the namespace exists.
namespace AYellowpaper.SerializedCollections { internal static class UnusedNamespaceMarker { } }
namespace SimpleJSON { internal static class UnusedNamespaceMarker { } }
namespace Unity.Mathematics { internal static class UnusedNamespaceMarker { } }
namespace Unity.Collections { internal static class UnusedNamespaceMarker { } }
namespace UnityEditor { internal static class UnusedNamespaceMarker { } }
namespace UnityEngine.ScrollExtensions { internal static class UnusedNamespaceMarker { } }
namespace UnityEngine.Internal { internal static class UnusedNamespaceMarker { } }
namespace UnityEngine.Animations { internal static class UnusedNamespaceMarker { } }
namespace Arc.Threading.Tasks { internal static class UnusedNamespaceMarker { } }
namespace Lean.Pool { internal static class UnusedNamespaceMarker { } }
namespace Lean.CodeGen { internal static class UnusedNamespaceMarker { } }
namespace NaughtyAttributes { internal static class UnusedNamespaceMarker { } }
namespace MoreMountains.Tools { internal static class UnusedNamespaceMarker { } }
namespace MonsterLove.StateMachine { internal static class UnusedNamespaceMarker { } }
namespace Thinksquirrel.CShake { internal static class UnusedNamespaceMarker { } }
namespace XftWeather { internal static class UnusedNamespaceMarker { } }
namespace QuickEye.UGUI { internal static class UnusedNamespaceMarker { } }
namespace Sunny.UI { internal static class UnusedNamespaceMarker { } }
namespace MPack { internal static class UnusedNamespaceMarker { } }
namespace Plugins.CatLib { internal static class UnusedNamespaceMarker { } }
namespace JalmeTor.ClavaPathCombine { internal static class UnusedNamespaceMarker { } }
namespace Grpc.Core { internal static class UnusedNamespaceMarker { } }
