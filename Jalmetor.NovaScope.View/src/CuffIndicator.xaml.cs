/*
 * Code-behind for a user control that only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace Jalmetor.NovaScope.View
{
    public partial class CuffIndicator : UserControl
    {
        public CuffIndicator()
        {
            InitializeComponent();
        }

    }
}
