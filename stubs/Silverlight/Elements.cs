// Stand-in for the Silverlight plug-in runtime: the visual elements that MainPage.xaml names, their
// mouse events, and the save dialog, which asks on the console.
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using System.Windows.Threading;

namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public class DependencyObject
    {
        public Dispatcher Dispatcher => Deployment.Current.Dispatcher;
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1;

        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event MouseButtonEventHandler MouseRightButtonDown;

        /// <summary>The host's side: delivers a left press and its release on the UI thread.</summary>
        public void Click()
        {
            Dispatcher.BeginInvoke(() => MouseLeftButtonDown?.Invoke(this, new MouseButtonEventArgs()));
            Dispatcher.BeginInvoke(() => MouseLeftButtonUp?.Invoke(this, new MouseButtonEventArgs()));
        }
    }

    public class FrameworkElement : UIElement
    {
        internal readonly Dictionary<string, object> Names = new Dictionary<string, object>();

        public object FindName(string name) => Names.GetValueOrDefault(name);
    }
}

namespace System.Windows.Controls
{
    public class UserControl : FrameworkElement
    {
        public UIElement Content { get; set; }
    }

    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class Grid : Panel { }

    public class Image : FrameworkElement { }

    public class SaveFileDialog
    {
        private string _fileName;

        public string Filter { get; set; }
        public string DefaultExt { get; set; }

        /// <summary>Asks for the file name on the console; an empty answer cancels.</summary>
        public bool? ShowDialog()
        {
            Console.WriteLine("Save as (" + Filter + "):");
            _fileName = Console.ReadLine();
            if (string.IsNullOrEmpty(_fileName))
            {
                return false;
            }
            if (!Path.HasExtension(_fileName))
            {
                _fileName += "." + DefaultExt;
            }
            return true;
        }

        public Stream OpenFile() => File.Create(_fileName);
    }
}

namespace System.Windows.Input
{
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class MouseButtonEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }
}
