/*
 * Builds a printed GAT page that shows graphs for a single executed maneuver. It binds the
 * template data, sets a localized title, then lays the control out to the page.
 */
using System.Windows;
using System.Windows.Controls;
using Jalmetor.NovaScope.Model.GAT;
using Jalmetor.NovaScope.Settings.LanguageStore;

namespace Jalmetor.NovaScope.View.Print.GAT
{
    /// <summary>
    /// Interaction logic for GATTemplateGraphsOnly.xaml
    /// </summary>
    public sealed partial class GATTemplateGraphsOnly : UserControl
    {
        public GATTemplateGraphsOnly()
        {
            InitializeComponent();
        }

        public GATTemplateGraphsOnly(GATTemplateData templateData, Size pageSize, Rect writableRegion, ExecutedManeuver executedManeuver, int maneuverIndex)
            : this()
        {
            DataContext = templateData;
            // Index 0 is shown as "1", so indices 0 and 1 both print "1". A null maneuver yields
            // the key "GATReport." with no name.
            var maneuvername = LanguageStore.Instance.GetFormattedString("GATReport." + executedManeuver?.Name, maneuverIndex == 0 ? "1" : maneuverIndex.ToString());
            GraphsTitle.Text = LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.GraphsTitle", maneuvername);

            Measure(pageSize);
            Arrange(writableRegion);
            UpdateLayout();
        }
    }
}
