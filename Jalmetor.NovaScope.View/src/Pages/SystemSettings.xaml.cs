/*
 * Code-behind for the system settings view; it only loads its markup.
 */
using System.Windows.Controls;

namespace Jalmetor.NovaScope.View.Pages
{
    public partial class SystemSettings : UserControl
    {
        public SystemSettings()
        {
            InitializeComponent();
        }
    }
}
