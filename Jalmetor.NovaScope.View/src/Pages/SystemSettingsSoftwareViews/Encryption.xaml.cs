/*
 * Code-behind for the encryption settings view; it only loads its markup.
 */
using System.Windows.Controls;

namespace Jalmetor.NovaScope.View.Pages.SystemSettingsSoftwareViews
{
    public partial class Encryption : UserControl
    {
        public Encryption()
        {
            InitializeComponent();
        }
    }
}
