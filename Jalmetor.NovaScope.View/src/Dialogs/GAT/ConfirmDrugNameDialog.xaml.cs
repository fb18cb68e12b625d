/*
 * Window whose Yes button sets DialogResult to true, which closes a window opened with ShowDialog
 * and returns true to the caller.
 */
using System.Windows;

namespace Jalmetor.NovaScope.View.Dialogs
{
    /// <summary>
    /// Interaction logic for ConfirmDrugNameDialog.xaml
    /// </summary>
    public partial class ConfirmDrugNameDialog : Window
    {
        public ConfirmDrugNameDialog()
        {
            InitializeComponent();
        }
        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
