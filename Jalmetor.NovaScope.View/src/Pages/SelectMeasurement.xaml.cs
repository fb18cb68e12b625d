/*
 * Code-behind for the measurement selection view; it only loads its markup.
 */
using System.Windows.Controls;

namespace Jalmetor.NovaScope.View.Pages
{
    public partial class SelectMeasurement : UserControl
    {
        public SelectMeasurement()
        {
            InitializeComponent();
        }
    }
}
