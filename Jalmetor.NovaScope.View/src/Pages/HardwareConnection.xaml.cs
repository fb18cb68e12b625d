/*
 * Code-behind whose constructor only loads the XAML markup through InitializeComponent.
 */
using System.Windows.Controls;

namespace Jalmetor.NovaScope.View.Pages
{
    public partial class HardwareConnection : UserControl
    {
        public HardwareConnection()
        {
            InitializeComponent();
        }
    }
}
