/*
 * Builds a printable deep-breathing results table. The constructor walks each maneuver step in
 * order and appends one cell per step to every row of the table: description, duration, heart
 * rate, SBP, MAP, DBP and RR interval. Because every row grows in the same order, column k of each
 * row belongs to the same step. After the loop it fills the note line from the breath-cycle counts
 * and shows the rounded sinus arrhythmia ratio. A static helper appends unit lists for the same
 * measurements to a list the caller supplies.
 */
using Jalmetor.NovaScope.Model.GAT.Results;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using Jalmetor.NovaScope.Settings.LanguageStore;
using Jalmetor.NovaScope.Settings.Helpers;

namespace Jalmetor.NovaScope.View.Print.GAT
{
    /// <summary>
    /// Interaction logic for DeepBreathingResultsTable.xaml
    /// </summary>
    public partial class DeepBreathingResultsTable : UserControl
    {
        public DeepBreathingResultsTable(DeepBreathingManeuverResults deepBreathingManeuverResults)
        {
            // This must run first, because the row objects and the ResultTable resources used
            // below only exist once the XAML is loaded.
            InitializeComponent();

            // Only the step list is checked, but the exception reports the parameter name, so
            // callers see the whole results object named.
            if (deepBreathingManeuverResults.ManeuverStepResults == null)
            {
                throw new ArgumentNullException(nameof(deepBreathingManeuverResults));
            }

            // border settings
            Thickness innerBorderThickness = new Thickness(0.5);
            Thickness cellPaddingThickness = new Thickness(2);
            SolidColorBrush borderColor = new SolidColorBrush(Colors.Black);
            BrushConverter bc = new BrushConverter();

            //Style settings
            Style valueStyle = ResultTable.FindResource("ItemValue") as Style;
            // FindResource throws if the key is missing, and the as cast leaves the style null if
            // the resource is not a Style.
            Style titleStyle = ResultTable.FindResource("ItemTitle") as Style;

            // go through list
            foreach (DeepBreathingManeuverStepResults dbmsr in deepBreathingManeuverResults.ManeuverStepResults)
            {
                // create new cells
                TableCell tableCell = new TableCell()
                {
                    BorderThickness = new Thickness(1),
                    BorderBrush = new SolidColorBrush(Colors.White),
                    RowSpan = 2
                };

                // add title
                TextBlock textBlockTitle = new TextBlock()
                {
                    Text = dbmsr.Description,
                    TextAlignment = TextAlignment.Left,
                    Style = titleStyle,
                    Margin = cellPaddingThickness,
                    TextWrapping = System.Windows.TextWrapping.Wrap,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left
                };
                BlockUIContainer blockUIContainer = new BlockUIContainer(textBlockTitle);
                // Steps whose description contains "Delta" in any letter case, such as "HR delta",
                // get a light grey background. All other steps get white. This brush is shared by
                // the HR, SBP, MAP, DBP and RR cells of the step, but not by its description or
                // duration cells.
                var brush = textBlockTitle.Text.IndexOf("Delta", StringComparison.OrdinalIgnoreCase) >= 0
                    ? bc.ConvertFromString("#f2f2f2") as SolidColorBrush
                    : new SolidColorBrush(Colors.White);
                // The description cell spans two rows and has a white border, which sets it apart
                // from the thin black-bordered value cells.
                tableCell.Blocks.Add(blockUIContainer);
                Description.Cells.Add(tableCell);

                tableCell = new TableCell()
                {
                    BorderThickness = innerBorderThickness,
                    BorderBrush = borderColor,
                };
                // A positive duration is shown as hours, minutes, seconds and tenths. For example,
                // 83.46 seconds gives "00:01:23.4". A zero or negative duration shows "-".
                var duration = dbmsr.CommonSingleValuesOfSignalManeuverStepResults.Duration;
                TextBlock textBlockValue = new TextBlock()
                {
                    Text = duration.TotalMilliseconds > 0 ? string.Format("{0:hh\\:mm\\:ss\\.f}", duration) : "-",
                    Style = valueStyle
                };
                blockUIContainer = new BlockUIContainer(textBlockValue);
                tableCell.Blocks.Add(blockUIContainer);
                Duration.Cells.Add(tableCell);

                tableCell = new TableCell()
                {
                    BorderThickness = innerBorderThickness,
                    BorderBrush = borderColor,
                    Background = brush
                };
                // Math.Round uses banker's rounding by default, so 72.5 becomes "72" and 73.5
                // becomes "74". ToString then formats the number with the current culture.
                textBlockValue = new TextBlock()
                {
                    Text = Math.Round(dbmsr.CommonSingleValuesOfSignalManeuverStepResults.HR, 0).ToString(),
                    Style = valueStyle
                };
                blockUIContainer = new BlockUIContainer(textBlockValue);
                tableCell.Blocks.Add(blockUIContainer);
                HeartRate.Cells.Add(tableCell);

                tableCell = new TableCell()
                {
                    BorderThickness = innerBorderThickness,
                    BorderBrush = borderColor,
                    Background = brush
                };
                textBlockValue = new TextBlock()
                {
                    Text = Math.Round(dbmsr.CommonSingleValuesOfSignalManeuverStepResults.SBP, 0).ToString(),
                    Style = valueStyle
                };
                blockUIContainer = new BlockUIContainer(textBlockValue);
                tableCell.Blocks.Add(blockUIContainer);
                SBP.Cells.Add(tableCell);

                tableCell = new TableCell()
                {
                    BorderThickness = innerBorderThickness,
                    BorderBrush = borderColor,
                    Background = brush
                };
                textBlockValue = new TextBlock()
                {
                    Text = Math.Round(dbmsr.CommonSingleValuesOfSignalManeuverStepResults.MAP, 0).ToString(),
                    Style = valueStyle
                };
                blockUIContainer = new BlockUIContainer(textBlockValue);
                tableCell.Blocks.Add(blockUIContainer);
                MAP.Cells.Add(tableCell);

                tableCell = new TableCell()
                {
                    BorderThickness = innerBorderThickness,
                    BorderBrush = borderColor,
                    Background = brush
                };
                textBlockValue = new TextBlock()
                {
                    Text = Math.Round(dbmsr.CommonSingleValuesOfSignalManeuverStepResults.DBP, 0).ToString(),
                    Style = valueStyle
                };
                blockUIContainer = new BlockUIContainer(textBlockValue);
                tableCell.Blocks.Add(blockUIContainer);
                DBP.Cells.Add(tableCell);

                tableCell = new TableCell()
                {
                    BorderThickness = innerBorderThickness,
                    BorderBrush = borderColor,
                    Background = brush
                };
                // Unlike the other value columns, a NaN RR interval is shown as "-" rather than
                // being rounded.
                textBlockValue = new TextBlock()
                {
                    Text = double.IsNaN(dbmsr.RRIntervals) ? "-" : Math.Round(dbmsr.RRIntervals, 0).ToString(),
                    Style = valueStyle
                };
                blockUIContainer = new BlockUIContainer(textBlockValue);
                tableCell.Blocks.Add(blockUIContainer);
                RRInterval.Cells.Add(tableCell);
            }

            // With five or more detected cycles, the pass note is used. For example, 3 detected
            // cycles with a non-empty expected value selects the fail note. If neither branch
            // applies, the text set in the XAML stays. Both notes receive the expected and
            // detected counts as arguments.
            if (deepBreathingManeuverResults.DetectedBreathCycles >= 5)
            {
                // The already formatted text goes through string.Format again with no arguments,
                // so it must not contain unescaped braces or a FormatException is thrown.
                this.GraphSubLineDeepBreathing.Text = string.Format(LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.DeepBreathing.Note",
                    deepBreathingManeuverResults.ExpectedBreathCycles, deepBreathingManeuverResults.DetectedBreathCycles.ToString()));
            }
            else if (deepBreathingManeuverResults.ExpectedBreathCycles.Length > 0)
            {
                this.GraphSubLineDeepBreathing.Text = string.Format(LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.DeepBreathing.NoteFail",
                    deepBreathingManeuverResults.ExpectedBreathCycles, deepBreathingManeuverResults.DetectedBreathCycles.ToString()));
            }

            // The ratio is rounded to two decimals, so 1.2345 shows as "1.23". NaN shows as "-".
            this.RespiratorySinusArrhythmiaRatio.Text = double.IsNaN(deepBreathingManeuverResults.RespiratorySinusArrhythmiaRatio) ? "-" :
                            Math.Round(deepBreathingManeuverResults.RespiratorySinusArrhythmiaRatio, 2).ToString();
        }

        /// <summary>
        /// Appends six unit lists in a fixed order: SBP, MAP, DBP, heart rate, duration and RR
        /// interval. A null list is skipped by the null-conditional calls, and the method returns
        /// true in every case.
        /// </summary>
        public static bool DeepBreathingResultsUnits(List<List<String>> list)
        {
            list?.Add(ViewSignalData.AbbreviationToUnits("SBP"));
            list?.Add(ViewSignalData.AbbreviationToUnits("MAP"));
            list?.Add(ViewSignalData.AbbreviationToUnits("DBP"));
            list?.Add(ViewSignalData.AbbreviationToUnits("Heart rate (HR)"));
            list?.Add(ViewSignalData.AbbreviationToUnits("Duration"));
            list?.Add(ViewSignalData.AbbreviationToUnits("RR-interval"));
            return true;
        }
    }
}
