/*
 * Builds the summary section of a GAT report for one executed maneuver. The constructor sets a
 * localized heading from the maneuver's display name and the count of executed tests of that type.
 * It then adds the results table matching the maneuver's Name to the Table1 grid and lays itself
 * out against the page. The internal methods add tables for later steps: tilt-table tables are
 * appended to ContentPanel, while drug-administration tables are either appended there or replace
 * Table1's content.
 */
using System.Windows;
using System.Windows.Controls;
using Jalmetor.NovaScope.General.Enums.GAT;
using Jalmetor.NovaScope.Model.GAT;
using Jalmetor.NovaScope.Model.GAT.Results;
using Jalmetor.NovaScope.Settings.LanguageStore;

namespace Jalmetor.NovaScope.View.Print.GAT
{
    /// <summary>
    ///     Interaction logic for GATTemplateSummaryResults.xaml
    /// </summary>
    public sealed partial class GATTemplateSummaryResults : UserControl
    {
        public GATTemplateSummaryResults()
        {
            InitializeComponent();
        }

        /// <summary>
        /// executedManeuver must not be null, because its Name is read directly for the heading.
        /// stepmaneuverIndex reaches only the tilt-table and drug-administration tables. Each
        /// branch casts ManeuverResults to the type matching Name, throwing InvalidCastException on
        /// a mismatch.
        /// </summary>
        public GATTemplateSummaryResults(GATTemplateData templateData, Size pageSize, Rect writableRegion,
            ExecutedManeuver executedManeuver,
            int stepmaneuverIndex, int totalExecutedTestsOfSpecificType)
            : this()
        {
            DataContext = templateData;

            // The display name comes from the EGATManeuver.* keys (e.g. EGATManeuver.Valsalva),
            // not the GATReport.* keys used by the graphs template's titles.
            string mName = LanguageStore.Instance.GetFormattedString($"EGATManeuver.{executedManeuver.Name}");

            // The count is passed as text with no index adjustment, e.g. 3 fills the count slot
            // with "3".
            Title1.Text = LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.ResultsTitle", mName,
                totalExecutedTestsOfSpecificType.ToString());

            // Each branch tests a different enum member, so at most one table is added, and a Name
            // with no branch leaves Table1 empty.
            if (executedManeuver.Name == EGATManeuver.TiltTableTest)
            {
                // Create the table and add it to the Grid
                TiltTableResultsTable tiltTableResultsTable = new(
                    (TiltTableManeuverResults)executedManeuver.ManeuverResults, stepmaneuverIndex);
                Table1.Children.Add(tiltTableResultsTable);
            }

            if (executedManeuver.Name == EGATManeuver.Valsalva)
            {
                // Create the table and add it to the Grid
                ValsalvaResultsTable valsalvaResultsTable =
                    new((ValsalvaManeuverResults)executedManeuver.ManeuverResults);
                Table1.Children.Add(valsalvaResultsTable);
            }

            if (executedManeuver.Name == EGATManeuver.DeepBreathingTest)
            {
                // Create the table and add it to the Grid
                DeepBreathingResultsTable deepBreathingResultsTable =
                    new((DeepBreathingManeuverResults)executedManeuver.ManeuverResults);
                Table1.Children.Add(deepBreathingResultsTable);
            }

            if (executedManeuver.Name == EGATManeuver.StandTest)
            {
                // Create the table and add it to the Grid
                StandResultsTable standResultsTable = new((StandManeuverResults)executedManeuver.ManeuverResults);
                Table1.Children.Add(standResultsTable);
            }

            if (executedManeuver.Name == EGATManeuver.ColdPressorTest)
            {
                // Create the table and add it to the Grid
                ColdPressorResultsTable coldResultsTable =
                    new((ColdPressorManeuverResults)executedManeuver.ManeuverResults);
                Table1.Children.Add(coldResultsTable);
            }

            if (executedManeuver.Name == EGATManeuver.HandGripTest)
            {
                // Create the table and add it to the Grid
                HandgripResultsTable handResultstable =
                    new((HandGripManeuverResults)executedManeuver.ManeuverResults);
                Table1.Children.Add(handResultstable);
            }

            if (executedManeuver.Name == EGATManeuver.DrugsAdministrationTest)
            {
                // Create the table and add it to the Grid
                DrugAdministrationResultsTable drugsResultsTable = new(
                    (DrugAdministrationManeuverResults)executedManeuver.ManeuverResults, stepmaneuverIndex);
                Table1.Children.Add(drugsResultsTable);
            }

            if (executedManeuver.Name == EGATManeuver.CarotidSinusMassageTest)
            {
                // Create the table and add it to the Grid
                SinusCarotidMassageResultsTable carotidResultsTable = new(
                    (CarotidSinusMassageManeuverResults)executedManeuver.ManeuverResults);
                Table1.Children.Add(carotidResultsTable);
            }

            // Runs the same layout pass as the graphs template, measuring against the page size
            // and arranging into the writable region so that sizes are known on return.
            Measure(pageSize);
            Arrange(writableRegion);

            UpdateLayout();
        }

        /// <summary>
        /// Adds another step's tilt-table table to ContentPanel and leaves Table1 and Title1
        /// unchanged.
        /// </summary>
        internal void AddExtraTiltTableResultTable(
            ExecutedManeuver executedManeuver,
            int stepManeuverIndex)
        {
            TiltTableResultsTable tiltTableResultsTable = new(
                (TiltTableManeuverResults)executedManeuver.ManeuverResults, stepManeuverIndex);
            ContentPanel.Children.Add(tiltTableResultsTable);
        }

        /// <summary>
        /// With replaceExistingTable, the new step's table takes the place of whatever Table1
        /// holds; otherwise it is appended to ContentPanel.
        /// </summary>
        internal void AddExtraDrugAdministrationResultTable(ExecutedManeuver executedManeuver, int stepManeuverIndex, bool replaceExistingTable = false)
        {
            DrugAdministrationResultsTable drugsResultsTable = new(
                (DrugAdministrationManeuverResults)executedManeuver.ManeuverResults, stepManeuverIndex);

            if (replaceExistingTable)
            {
                // Clearing first leaves the new table as Table1's only child.
                Table1.Children.Clear();
                Table1.Children.Add(drugsResultsTable);
            }
            else
            {
                ContentPanel.Children.Add(drugsResultsTable);
            }

            // The continued marker depends only on the step index (10 or more), not on
            // replaceExistingTable, and each qualifying call wraps the current Title1 text again.
            if (stepManeuverIndex > 9)
            {
                Title1.Text = LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.TitleContinued",
                    Title1.Text);
            }
        }
    }
}
