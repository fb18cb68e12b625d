/*
 * Code-behind for a dialog that holds two editable strings, OperatorId and Reason, both starting
 * empty, and closes through the injected view manager: OK closes with true, Cancel logs and closes
 * with false.
 */
using System.Windows;
using System.Windows.Controls;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.ViewModel;

namespace Jalmetor.NovaScope.View.Dialogs;

public partial class HisAdditionalInformationDialog
{
    private readonly IViewManager viewManager;

    public string OperatorId { get; set; } = string.Empty;

    public string Reason { get; set; } = string.Empty;

    public HisAdditionalInformationDialog(IViewManager viewManager)
    {
        this.viewManager = viewManager;

        InitializeComponent();
    }

    private void CancelButton_OnClick(object sender, RoutedEventArgs e)
    {
        Logger.Info("User canceled HisAdditionalInformationDialog");

        this.viewManager.CloseDialog(false);
    }

    private void OkButton_OnClick(object sender, RoutedEventArgs e)
    {
        this.viewManager.CloseDialog(true);
    }
}
