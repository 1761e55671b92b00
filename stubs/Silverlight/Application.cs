// Stand-in for the Silverlight plug-in runtime: Application, its start-up and error events, the
// deployment's UI thread and LoadComponent, which builds a component from its embedded XAML.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Xml.Linq;

namespace System.Windows
{
    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public class StartupEventArgs : EventArgs
    {
        public IDictionary<string, string> InitParams { get; internal set; }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        private static readonly XNamespace _xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }
        public SilverlightHost Host { get; } = new SilverlightHost();
        public UIElement RootVisual { get; set; }

        public event StartupEventHandler Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        internal void OnStartup(StartupEventArgs e) => Startup?.Invoke(this, e);

        internal void OnUnhandledException(ApplicationUnhandledExceptionEventArgs e) => UnhandledException?.Invoke(this, e);

        /// <summary>
        /// Reads "/Assembly;component/File.xaml" from the assembly's resources, creates the elements
        /// under the root, makes each x:Name findable and hooks each event attribute to the
        /// component's method of that name.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string[] parts = resourceLocator.OriginalString.TrimStart('/').Split(";component/");
            using Stream xaml = Assembly.Load(parts[0]).GetManifestResourceStream(parts[1]);
            Build(XElement.Load(xaml), component, component);
        }

        private static void Build(XElement xml, object target, object component)
        {
            foreach (XAttribute attribute in xml.Attributes())
            {
                if (attribute.Name == _xaml + "Name")
                {
                    ((FrameworkElement)component).Names[attribute.Value] = target;
                }
                else if (target.GetType().GetEvent(attribute.Name.LocalName) is EventInfo e)
                {
                    e.AddEventHandler(target, Delegate.CreateDelegate(e.EventHandlerType, component, attribute.Value));
                }
            }
            // Property elements such as Application.Resources are not content.
            foreach (XElement child in xml.Elements().Where(c => !c.Name.LocalName.Contains('.')))
            {
                var element = (UIElement)Activator.CreateInstance(typeof(Grid).Assembly.GetType("System.Windows.Controls." + child.Name.LocalName, true));
                if (target is UserControl control)
                {
                    control.Content = element;
                }
                else
                {
                    ((Panel)target).Children.Add(element);
                }
                Build(child, element, component);
            }
        }
    }

    /// <summary>The deployment's one UI thread, the host's own.</summary>
    public class Deployment
    {
        public static Deployment Current { get; internal set; } = new Deployment();
        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public IDictionary<string, string> InitParams { get; internal set; } = new Dictionary<string, string>();
    }
}

namespace System.Windows.Threading
{
    using System.Collections.Concurrent;

    public class Dispatcher
    {
        internal readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();

        /// <summary>Queues the action for the UI thread; callable from any thread.</summary>
        public void BeginInvoke(Action a) => Queue.Add(a);
    }
}

// Namespaces that the application imports and uses nothing from.
namespace System.Windows.Ink
{
    internal static class Namespace { }
}

namespace System.Windows.Media.Animation
{
    internal static class Namespace { }
}
