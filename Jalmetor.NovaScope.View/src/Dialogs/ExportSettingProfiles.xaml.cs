/*
 * Code-behind for a dialog whose constructor only loads its XAML-defined components.
 */
using System.Windows.Controls;

namespace Jalmetor.NovaScope.View.Dialogs;

public partial class ExportSettingProfiles
{
    public ExportSettingProfiles()
    {
        InitializeComponent();
    }
}
