// What Silverlight's build generates from App.xaml.
namespace SDBackup
{
    public partial class App
    {
        public void InitializeComponent()
        {
            System.Windows.Application.LoadComponent(this, new System.Uri("/SDBackup;component/App.xaml", System.UriKind.Relative));
        }
    }
}
