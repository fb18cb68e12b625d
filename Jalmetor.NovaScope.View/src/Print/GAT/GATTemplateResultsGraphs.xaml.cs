/*
 * Builds one report section for a single executed GAT maneuver. The constructor picks the results
 * table type that matches the maneuver's Name and casts ManeuverResults to that type. It places
 * the table in the ResultsTable grid, sets the localized results and graphs titles, then measures
 * and arranges itself against the page. Afterwards, the two internal methods can append tables for
 * further tilt-table or drug-administration steps to ContentPanel.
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
    ///     Interaction logic for GATTemplateResultsGraphs.xaml
    /// </summary>
    public sealed partial class GATTemplateResultsGraphs : UserControl
    {
        /// <summary>
        /// Loads the XAML elements (ResultsTitle, ResultsTable, GraphsTitle, ContentPanel) that the
        /// other constructor and methods write into.
        /// </summary>
        public GATTemplateResultsGraphs()
        {
            InitializeComponent();
        }

        /// <summary>
        /// templateData becomes the DataContext for the XAML bindings, and pageSize and
        /// writableRegion drive the closing layout pass. maneuverIndex only feeds the titles, while
        /// stepmaneuverIndex goes only to the tilt-table and drug-administration tables. Each
        /// branch casts ManeuverResults to the type matching Name, so a mismatched results object
        /// throws InvalidCastException.
        /// </summary>
        public GATTemplateResultsGraphs(GATTemplateData templateData, Size pageSize, Rect writableRegion,
            ExecutedManeuver executedManeuver,
            int maneuverIndex, int stepmaneuverIndex)
            : this()
        {
            DataContext = templateData;

            // The property pattern is false when executedManeuver is null, so a null maneuver adds
            // no table and leaves ResultsTitle untouched. Each branch tests a different enum
            // member, so at most one branch runs.
            if (executedManeuver is { Name: EGATManeuver.TiltTableTest })
            {
                // Create the table and add it to the Grid
                TiltTableResultsTable tiltTableResultsTable = new(
                    (TiltTableManeuverResults)executedManeuver.ManeuverResults, stepmaneuverIndex);

                // An index of 0 is displayed as "1", so indexes 0 and 1 both read "1"; any other
                // value, e.g. 3, is displayed as "3".
                ResultsTitle.Text = string.Format(
                    LanguageStore.Instance.GetFormattedString("GATReport.TiltTableTest",
                        ((maneuverIndex == 0) ? "1" : maneuverIndex.ToString())));
                ResultsTable.Children.Add(tiltTableResultsTable);
            }

            if (executedManeuver is { Name: EGATManeuver.Valsalva })
            {
                // Create the table and add it to the Grid
                ValsalvaResultsTable valsalvaResultsTable =
                    new((ValsalvaManeuverResults)executedManeuver.ManeuverResults);

                ResultsTitle.Text = string.Format(
                    LanguageStore.Instance.GetFormattedString("GATReport.Valsalva",
                        ((maneuverIndex == 0) ? "1" : maneuverIndex.ToString())));
                ResultsTable.Children.Add(valsalvaResultsTable);
            }

            if (executedManeuver is { Name: EGATManeuver.DeepBreathingTest })
            {
                DeepBreathingManeuverResults results = (DeepBreathingManeuverResults)executedManeuver.ManeuverResults;

                // Create the table and add it to the Grid
                DeepBreathingResultsTable deepBreathingResultsTable = new(results);

                // The second argument is empty when at least five breath cycles were recorded;
                // otherwise the localized fewer-than-five-cycles warning is inserted into the
                // title.
                ResultsTitle.Text = string.Format(
                    LanguageStore.Instance.GetFormattedString("GATReport.DeepBreathingTestTitle",
                        (maneuverIndex == 0 ? "1" : maneuverIndex.ToString()),
                        results.AreThereAtLeastFiveBreathCycles
                            ? string.Empty
                            : LanguageStore.Instance.GetFormattedString(
                                "GATReport.ResultTable.DeepBreathing.LessThanFiveBreathCyclesWarning")));
                ResultsTable.Children.Add(deepBreathingResultsTable);
            }

            if (executedManeuver is { Name: EGATManeuver.StandTest })
            {
                // Create the table and add it to the Grid
                StandResultsTable standResultsTable = new(
                    (StandManeuverResults)executedManeuver.ManeuverResults);

                ResultsTitle.Text = string.Format(
                    LanguageStore.Instance.GetFormattedString("GATReport.StandTest",
                        ((maneuverIndex == 0) ? "1" : maneuverIndex.ToString())));
                ResultsTable.Children.Add(standResultsTable);
            }

            if (executedManeuver is { Name: EGATManeuver.ColdPressorTest })
            {
                // Create the table and add it to the Grid
                ColdPressorResultsTable coldResultsTable = new(
                    (ColdPressorManeuverResults)executedManeuver.ManeuverResults);

                ResultsTitle.Text = string.Format(
                    LanguageStore.Instance.GetFormattedString("GATReport.ColdPressorTest",
                        ((maneuverIndex == 0) ? "1" : maneuverIndex.ToString())));
                ResultsTable.Children.Add(coldResultsTable);
            }

            if (executedManeuver is { Name: EGATManeuver.HandGripTest })
            {
                // Create the table and add it to the Grid
                HandgripResultsTable handResultstable = new(
                    (HandGripManeuverResults)executedManeuver.ManeuverResults);

                ResultsTitle.Text = string.Format(
                    LanguageStore.Instance.GetFormattedString("GATReport.HandGripTest",
                        ((maneuverIndex == 0) ? "1" : maneuverIndex.ToString())));
                ResultsTable.Children.Add(handResultstable);
            }

            if (executedManeuver is { Name: EGATManeuver.DrugsAdministrationTest })
            {
                // Create the table and add it to the Grid
                DrugAdministrationResultsTable drugsResultsTable = new(
                    (DrugAdministrationManeuverResults)executedManeuver.ManeuverResults, stepmaneuverIndex);

                // This title can later be wrapped in the continued-title format by
                // AddExtraDrugAdministrationResultTable.
                ResultsTitle.Text = LanguageStore.Instance.GetFormattedString(
                    "GATReport.DrugsAdministrationTest",
                    ((maneuverIndex == 0) ? "1" : maneuverIndex.ToString()));
                ResultsTable.Children.Add(drugsResultsTable);
            }

            if (executedManeuver is { Name: EGATManeuver.CarotidSinusMassageTest })
            {
                // Create the table and add it to the Grid
                SinusCarotidMassageResultsTable carotidResultsTable = new(
                    (CarotidSinusMassageManeuverResults)executedManeuver.ManeuverResults);

                ResultsTitle.Text = string.Format(
                    LanguageStore.Instance.GetFormattedString("GATReport.CarotidSinusMassageTest",
                        ((maneuverIndex == 0) ? "1" : maneuverIndex.ToString())));
                ResultsTable.Children.Add(carotidResultsTable);
            }

            // The graphs title is set for every maneuver, including ones no branch matched, using
            // a key built from the enum name (e.g. GATReport.StandTest) and the same index rule as
            // the results title.
            string maneuverName =
                LanguageStore.Instance.GetFormattedString($"GATReport.{executedManeuver?.Name}",
                    ((maneuverIndex == 0) ? "1" : maneuverIndex.ToString()));
            GraphsTitle.Text =
                LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.GraphsTitle", maneuverName);

            // Measure followed by Arrange runs a full layout pass without the control being shown,
            // and UpdateLayout completes it, so the control's actual sizes are set once the
            // constructor returns.
            Measure(pageSize);
            Arrange(writableRegion);

            UpdateLayout();
        }

        /// <summary>
        /// Adds another step's tilt-table table to ContentPanel rather than the ResultsTable grid,
        /// without repeating the layout pass.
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
        /// Adds a drug-administration table for another step to ContentPanel; the title stays as
        /// the constructor set it unless the step index is above 9.
        /// </summary>
        internal void AddExtraDrugAdministrationResultTable(ExecutedManeuver executedManeuver,
            int stepManeuverIndex)
        {
            DrugAdministrationResultsTable drugsResultsTable = new(
                (DrugAdministrationManeuverResults)executedManeuver.ManeuverResults, stepManeuverIndex);

            // From step index 10 upward the current title text is wrapped in the continued-title
            // format; index 9 leaves it unchanged, and each qualifying call wraps the current text
            // again.
            if (stepManeuverIndex > 9)
            {
                ResultsTitle.Text = LanguageStore.Instance.GetFormattedString(
                    "GATReport.ResultTable.TitleContinued", ResultsTitle.Text);
            }

            ContentPanel.Children.Add(drugsResultsTable);
        }
    }
}
