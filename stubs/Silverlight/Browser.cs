// Stand-in for the Silverlight plug-in runtime: the HTML bridge between the page's script and the
// application. No script engine runs here: the host registers the page's functions by name.
using System.Collections.Generic;
using System.Reflection;

namespace System.Windows.Browser
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ScriptableTypeAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
    public sealed class ScriptableMemberAttribute : Attribute { }

    public class HtmlDocument
    {
        public Uri DocumentUri { get; internal set; }
    }

    public class HtmlWindow
    {
        /// <summary>The page's script functions, by name.</summary>
        public Dictionary<string, Action<object[]>> Functions { get; } = new Dictionary<string, Action<object[]>>();

        public void Alert(string alertText) => Console.WriteLine(alertText);

        /// <summary>Writes the script to standard error, since no script engine runs here.</summary>
        public object Eval(string code)
        {
            Console.Error.WriteLine(code);
            return null;
        }

        public object Invoke(string name, params object[] args)
        {
            if (!Functions.TryGetValue(name, out Action<object[]> function))
            {
                throw new InvalidOperationException("Failed to Invoke: " + name + ".");
            }
            function(args);
            return null;
        }
    }

    public static class HtmlPage
    {
        private static readonly Dictionary<string, object> _scriptable = new Dictionary<string, object>();

        public static HtmlDocument Document { get; } = new HtmlDocument();
        public static HtmlWindow Window { get; internal set; } = new HtmlWindow();

        public static void RegisterScriptableObject(string scriptKey, object instance) => _scriptable[scriptKey] = instance;

        /// <summary>Page script's side of the bridge: calls a [ScriptableMember] of a registered object.</summary>
        public static object Call(string scriptKey, string member, params object[] args)
        {
            object target = _scriptable[scriptKey];
            MethodInfo method = target.GetType().GetMethod(member);
            if (method?.GetCustomAttribute<ScriptableMemberAttribute>() == null)
            {
                throw new InvalidOperationException(scriptKey + " has no scriptable member " + member + ".");
            }
            return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        internal static void Load(Uri page)
        {
            _scriptable.Clear();
            Document.DocumentUri = page;
            Window = new HtmlWindow();
        }
    }
}
