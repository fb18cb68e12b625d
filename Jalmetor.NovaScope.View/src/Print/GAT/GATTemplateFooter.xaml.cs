/*
 * Code-behind for the GAT print footer control; its constructor only loads the XAML-defined layout
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Jalmetor.NovaScope.Settings.LanguageStore;
using Path = System.IO.Path;

namespace Jalmetor.NovaScope.View.Print.GAT
{
    /// <summary>
    /// Interaction logic for GATTemplateFooter.xaml
    /// </summary>
    public partial class GATTemplateFooter : UserControl
    {
        public GATTemplateFooter() => this.InitializeComponent();
    }
}
