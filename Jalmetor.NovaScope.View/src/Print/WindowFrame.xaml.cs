/*
 * Frame user control whose content is defined entirely in XAML.
 */
using System.Windows.Controls;

namespace Jalmetor.NovaScope.View.Print
{
    public partial class WindowFrame : UserControl
    {
        public WindowFrame()
        {
            InitializeComponent();
        }
    }
}
