/*
 * Code-behind for a WPF user control that only loads its markup.
 */
namespace Jalmetor.NovaScope.View.Dialogs;

using System.Windows.Controls;

public partial class MeasurementData : UserControl
{
    public MeasurementData()
    {
        this.InitializeComponent();
    }
}
