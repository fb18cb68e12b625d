using System.Windows.Controls;

namespace Jalmetor.NovaScope.View.Print.GAT
{
    /// <summary>
    /// Interaction logic for GATTemplateHeader.xaml
    /// </summary>
    public partial class GATTemplateHeader : UserControl
    {
        /// <summary>
        /// Header has no content of its own; layout comes from the XAML.
        /// </summary>
        public GATTemplateHeader()
        {
            InitializeComponent();
        }
    }
}
