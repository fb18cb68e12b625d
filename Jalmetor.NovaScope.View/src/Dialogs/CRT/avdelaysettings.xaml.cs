/*
 * Code-behind for a WPF user control that only loads its markup.
 */
namespace Jalmetor.NovaScope.View.Dialogs.CRT;

using Connectivity;
using System.Windows.Controls;

public partial class AVDelaySettings : UserControl
{
    public AVDelaySettings()
    {
        this.InitializeComponent();
    }
}
