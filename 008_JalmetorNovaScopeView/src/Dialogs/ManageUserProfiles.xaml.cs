using System.Windows.Controls;

namespace Jalmetor.NovaScope.View.Dialogs
{
    public partial class ManageUserProfiles : UserControl
    {
        /// <summary>
        /// Layout only; behaviour comes from the XAML and its bindings.
        /// </summary>
        public ManageUserProfiles()
        {
            InitializeComponent();
        }
    }
}
