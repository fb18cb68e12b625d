/*
 * Code-behind of a user control whose constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace Jalmetor.NovaScope.View.Pages
{
    public partial class SystemSettingsSoftwarePcApp : UserControl
    {
        public SystemSettingsSoftwarePcApp()
        {
            InitializeComponent();
        }
    }
}
