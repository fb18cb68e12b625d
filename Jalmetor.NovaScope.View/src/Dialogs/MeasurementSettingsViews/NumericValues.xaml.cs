/*
 * Code-behind whose constructor only loads the XAML markup through InitializeComponent.
 */
using System.Windows.Controls;

namespace Jalmetor.NovaScope.View.Dialogs.MeasurementSettingsViews
{
    public partial class NumericValues : UserControl
    {
        public NumericValues()
        {
            InitializeComponent();
        }
    }
}
