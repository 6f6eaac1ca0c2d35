// Stand-in for Proxima Inspector's commands (Proxima): the attribute marks a static debug method, and the console
// runs one by its command name (or its method name when the attribute gives none) and its arguments, as Proxima's
// remote console does; an unknown command or wrong arguments are refused. Proxima.TD, Proxima.Traverser and
// Proxima.UtilityScript.FormulaStuff.GeneratedCode are imported and never used: empty.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Proxima
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class ProximaCommandAttribute : Attribute
    {
        public readonly string Category, Name, Description;

        public ProximaCommandAttribute(string category, string name = "", string description = "", string arguments = "", string example = "")
        {
            (Category, Name, Description) = (category, name, description);
        }
    }

    /// <summary>The console: one typed line is a command name and its arguments, separated by spaces.</summary>
    public static class ProximaConsole
    {
        static Dictionary<string, MethodInfo> s_Commands;

        // Commands live in the assemblies that use the attribute (the others are not searched).
        static Dictionary<string, MethodInfo> Commands => s_Commands ??= AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == typeof(ProximaCommandAttribute).Assembly.GetName().Name))
            .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
            .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
            .Select(m => (m, a: m.GetCustomAttribute<ProximaCommandAttribute>())).Where(x => x.a != null)
            .GroupBy(x => string.IsNullOrEmpty(x.a.Name) ? x.m.Name : x.a.Name, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First().m, StringComparer.OrdinalIgnoreCase);

        /// <summary>Runs the command a line names; answers what the console shows (its result, or why it was refused).</summary>
        public static string Run(string line)
        {
            var words = (line ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return "";
            if (!Commands.TryGetValue(words[0], out var method)) return $"Unknown command: {words[0]}";
            var parameters = method.GetParameters();
            if (words.Length - 1 > parameters.Length || parameters.Skip(words.Length - 1).Any(p => !p.HasDefaultValue))
                return $"{words[0]} takes {string.Join(" ", parameters.Select(p => p.HasDefaultValue ? $"[{p.Name}]" : p.Name))}";
            var args = new object[parameters.Length];
            for (var i = 0; i < parameters.Length; i++)
            {
                if (i + 1 >= words.Length) { args[i] = parameters[i].DefaultValue; continue; }
                var type = parameters[i].ParameterType;
                try
                {
                    args[i] = type.IsEnum ? Enum.Parse(type, words[i + 1], true)
                        : Convert.ChangeType(words[i + 1], type, CultureInfo.InvariantCulture);
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException)
                {
                    return $"{words[0]}: '{words[i + 1]}' is not a {type.Name}";
                }
            }
            try
            {
                return method.Invoke(null, args)?.ToString() ?? $"{words[0]} done";
            }
            catch (TargetInvocationException e)
            {
                return $"{words[0]} failed: {e.InnerException?.Message}";
            }
        }
    }
}

namespace Proxima.TD { internal static class UnusedNamespaceMarker { } }
namespace Proxima.Traverser { internal static class UnusedNamespaceMarker { } }
namespace Proxima.UtilityScript.FormulaStuff.GeneratedCode { internal static class UnusedNamespaceMarker { } }
