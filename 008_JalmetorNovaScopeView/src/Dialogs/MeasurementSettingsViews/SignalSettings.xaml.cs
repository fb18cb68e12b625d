namespace Jalmetor.NovaScope.View.Dialogs.MeasurementSettingsViews;

using System.Windows.Controls;

/// <summary>
/// Tab of the measurement settings dialog; its DataContext is set by MeasurementSettings.
/// </summary>
public partial class SignalSettings : UserControl
{
    public SignalSettings()
    {
        this.InitializeComponent();
    }
}
