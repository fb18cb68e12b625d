/*
 * Code-behind for a WPF user control that only loads its markup.
 */
namespace Jalmetor.NovaScope.View.Dialogs;

using System.Windows.Controls;
using ViewModel.Dialogs;

public partial class MarkerList : UserControl
{
    public MarkerList()
    {
        this.InitializeComponent();
    }
}
