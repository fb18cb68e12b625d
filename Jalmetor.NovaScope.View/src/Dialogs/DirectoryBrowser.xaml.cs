/*
 * Code-behind for a directory-browsing dialog that loads its XAML and forwards tree selection
 * changes to a command on its view model.
 */
using System.Windows;
using System.Windows.Controls;
using Jalmetor.NovaScope.ViewModel.Dialogs;

namespace Jalmetor.NovaScope.View.Dialogs;

public partial class DirectoryBrowser
{
    public DirectoryBrowser()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Runs the view model's command with a null parameter; if the DataContext is not a
    /// DirectoryBrowserVM, the change is ignored.
    /// </summary>
    private void TreeViewDirectories_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        (DataContext as DirectoryBrowserVM)?.RouteSelectedDirectoryChangedEvent.Execute(null);
    }
}
