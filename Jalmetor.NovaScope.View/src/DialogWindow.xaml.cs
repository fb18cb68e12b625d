using System.Windows;

namespace Jalmetor.NovaScope.View
{
    /// <summary>
    /// Modal host of a dialog: the view manager sets its content, data context and owner.
    /// </summary>
    public partial class DialogWindow : Window
    {
        public DialogWindow()
        {
            InitializeComponent();
        }
    }
}
