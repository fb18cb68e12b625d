/*
 * Code-behind for a WPF user control that only loads its markup.
 */
namespace Jalmetor.NovaScope.View.Dialogs.CRT;

using System.Windows.Controls;

public partial class CrtSettings : UserControl
{
    public CrtSettings()
    {
        this.InitializeComponent();
    }
}
