using System.Windows.Controls;

namespace Jalmetor.NovaScope.View.Dialogs;

public partial class DirectoryBrowser
{
    public DirectoryBrowser()
    {
        InitializeComponent();
    }
}
