using System.Windows;

namespace Jalmetor.NovaScope.View.Dialogs
{
    /// <summary>
    /// Interaction logic for StepSettingsDialog.xaml
    /// </summary>
    public partial class StepSettingsDialog
    {
        /// <summary>
        /// Code-behind holds only component initialization; the dialog is driven by its XAML.
        /// </summary>
        public StepSettingsDialog()
        {
            InitializeComponent();
        }
    }
}
