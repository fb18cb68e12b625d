/*
 * Builds a printed page with a localized title and a single HRV results table for one executed
 * maneuver, then lays itself out at the given page size and writable region.
 */
using System.Windows;
using System.Windows.Controls;
using Jalmetor.NovaScope.General.Enums.GAT;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model.GAT;
using Jalmetor.NovaScope.Settings.LanguageStore;

namespace Jalmetor.NovaScope.View.Print.GAT;

public sealed partial class GATTemplateAverageHRVTableOnly
{
    public GATTemplateAverageHRVTableOnly() => InitializeComponent();

    public GATTemplateAverageHRVTableOnly(
        GATTemplateData templateData,
        Size pageSize,
        Rect writableRegion,
        ExecutedManeuver executedManeuver)
        : this()
    {
        DataContext = templateData;

        const string eGATManeuver = "EGATManeuver.";
        // A null maneuver gives the key "EGATManeuver." with no name, and the null HRV check below
        // then throws.
        var maneuverName = LanguageStore.Instance.GetFormattedString(eGATManeuver + executedManeuver?.Name);

        Title1.Text = LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.HRV.AveragedIndices", maneuverName);

        var hrvResults = executedManeuver?.ManeuverResults.HRVResults;
        // Throws after logging rather than printing a page without its table.
        if (hrvResults == null)
        {
            Logger.Error("GATTemplateAverageHRVTableOnly: executedManeuver?.ManeuverResults?.HRVResults is null");
            throw new System.NullReferenceException("executedManeuver?.ManeuverResults?.HRVResults is null");
        }
        var table = new HRVResultsTable(hrvResults);
        Table1.Children.Add(table);

        Measure(pageSize);
        Arrange(writableRegion);
        UpdateLayout();
    }
}
