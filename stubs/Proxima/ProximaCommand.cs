// Stand-in for Proxima Inspector's command attribute (Proxima): it only marks debug methods; the remote
// inspector that would list them is not here. Proxima.TD, Proxima.Traverser and
// Proxima.UtilityScript.FormulaStuff.GeneratedCode are imported and never used: empty.
using System;

namespace Proxima
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class ProximaCommandAttribute : Attribute
    {
        public ProximaCommandAttribute(string category, string name = "", string description = "", string arguments = "", string example = "") { }
    }
}

namespace Proxima.TD { internal static class UnusedNamespaceMarker { } }
namespace Proxima.Traverser { internal static class UnusedNamespaceMarker { } }
namespace Proxima.UtilityScript.FormulaStuff.GeneratedCode { internal static class UnusedNamespaceMarker { } }
