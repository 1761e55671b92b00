// What Silverlight's build generates from MainPage.xaml: the named fields and InitializeComponent.
using System.Windows.Controls;
namespace SDBackup
{
    public partial class MainPage
    {
        internal Grid LayoutRoot;
        internal Image SDBackupClick;
        internal Image SDBackupNormal;
        internal Image SDBackupDim;

        public void InitializeComponent()
        {
            System.Windows.Application.LoadComponent(this, new System.Uri("/SDBackup;component/MainPage.xaml", System.UriKind.Relative));
            LayoutRoot = (Grid)FindName("LayoutRoot");
            SDBackupClick = (Image)FindName("SDBackupClick");
            SDBackupNormal = (Image)FindName("SDBackupNormal");
            SDBackupDim = (Image)FindName("SDBackupDim");
        }
    }
}
