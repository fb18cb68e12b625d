/*
 * Builds a printable WPF table from cold pressor maneuver results and supplies the unit labels
 * that go with it. The constructor first sets the four signal header cells to span every step
 * column, then walks the steps in order and appends exactly one new cell to each named row per
 * step, so the cells added in a single pass of the loop line up into one column. Each step
 * produces one description cell, one duration cell and four statistic cells (average, SD, max,
 * min) for each of HR, SBP, MAP and DBP. The static helper is independent of any instance: it
 * appends six unit lists to a caller-supplied list.
 */
#pragma warning disable CS1591

namespace Jalmetor.NovaScope.View.Print.GAT
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Documents;
    using System.ComponentModel;

    /// <summary>
    /// Interaction logic for ColdPressorResultsTable.xaml
    /// </summary>
    public partial class ColdPressorResultsTable: UserControl
    {
        /// <summary>
        /// Takes the maneuver results and fills the table once, at construction; there is no method
        /// to refill it, so a new control is needed for new results.
        /// </summary>
        public ColdPressorResultsTable(Model.GAT.Results.ColdPressorManeuverResults coldPressorManeuverResults)
        {
            // Must run before anything below, because the named rows and header cells used later
            // are only assigned by InitializeComponent.
            InitializeComponent();

            // These objects are created once and shared by every cell built in the loop, so
            // changing one of them after construction would affect all cells that hold it.
            Thickness headerBorderThickness = new(0.5);
            Thickness thickness = new(2);
            SolidColorBrush brush = new(Colors.Black);
            BrushConverter converter = new();

            // Order table
            HeartRateCell.ColumnSpan = coldPressorManeuverResults.ManeuverStepResults.Count + 1;
            // The span is the number of entries in ManeuverStepResults plus one, so each header
            // also covers the label column; for example, 3 steps give a span of 4.
            SBPCell.ColumnSpan = coldPressorManeuverResults.ManeuverStepResults.Count + 1;
            MAPCell.ColumnSpan = coldPressorManeuverResults.ManeuverStepResults.Count + 1;
            DBPCell.ColumnSpan = coldPressorManeuverResults.ManeuverStepResults.Count + 1;

            // FindResource throws if the key cannot be found, and the "as" cast yields null if the
            // resource is not a Style, which leaves those text blocks unstyled.
            Style itemValueStyle = Table1.FindResource("ItemValue") as Style;
            Style itemTitleStyle = Table1.FindResource("ItemTitle") as Style;

            // Keeps only entries of type ColdPressorManeuverStepResults and preserves their order,
            // so the column order in every row follows the order of ManeuverStepResults.
            foreach (Model.GAT.Results.ColdPressorManeuverStepResults step in from x in coldPressorManeuverResults.ManeuverStepResults where x is Model.GAT.Results.ColdPressorManeuverStepResults select x)
            {
                // Step description
                TableCell tableCell = new()
                {
                    BorderThickness = new Thickness(1),
                    BorderBrush = new SolidColorBrush(Colors.White),
                    RowSpan = 2
                };
                // The description cell spans two rows, has a white border and no background, and
                // its text is left-aligned and wraps to fit.
                TextBlock textBlock = new() { Text = step.Description, TextAlignment = System.Windows.TextAlignment.Left };
                textBlock.Style = itemTitleStyle;
                textBlock.Margin = thickness;
                textBlock.TextWrapping = System.Windows.TextWrapping.Wrap;
                textBlock.HorizontalAlignment = HorizontalAlignment.Left;
                BlockUIContainer blockUIContainer = new(textBlock);
                // A step whose description contains "Delta" in any letter case, such as "delta
                // HR", gets a light grey background, and other steps get white; only the HR, SBP,
                // MAP and DBP value cells use this brush, not the description or duration cells.
                SolidColorBrush cellbackgroundcolor = textBlock.Text.IndexOf("Delta", StringComparison.OrdinalIgnoreCase) >= 0 ? converter.ConvertFromString("#f2f2f2") as SolidColorBrush : new SolidColorBrush(Colors.White);
                tableCell.Blocks.Add(blockUIContainer);
                Description.Cells.Add(tableCell);

                // Duration description
                tableCell = new()
                {
                    BorderThickness = headerBorderThickness,
                    BorderBrush = brush
                };
                // The duration is read from the step's shared multi-signal results and not from
                // any single signal.
                TimeSpan duration = step.CommonMultipleValuesOfSignalManeuverStepResults.Duration;
                // Only a positive duration is formatted; zero or negative shows "-". The format
                // prints the hours component, minutes, seconds and tenths, so 65.25 seconds prints
                // as "00:01:05.2".
                textBlock = new() { Text = duration.TotalMilliseconds > 0 ? string.Format("{0:hh\\:mm\\:ss\\.f}", duration) : "-" };
                textBlock.Style = itemValueStyle;
                blockUIContainer = new(textBlock);
                tableCell.Blocks.Add(blockUIContainer);
                Duration.Cells.Add(tableCell);

                // HR
                tableCell = new()
                {
                    BorderThickness = headerBorderThickness,
                    BorderBrush = brush,
                    Background = cellbackgroundcolor
                };
                // Average, max and min are rounded to whole numbers and SD to one decimal.
                // Math.Round with no mode rounds midpoints to even, so 72.5 shows as 72 and 73.5
                // as 74.
                textBlock = new() { Text = Math.Round(step.CommonMultipleValuesOfSignalManeuverStepResults.HR.Average, 0).ToString() };
                textBlock.Style = itemValueStyle;
                blockUIContainer = new(textBlock);
                tableCell.Blocks.Add(blockUIContainer);
                HRAverage.Cells.Add(tableCell);

                tableCell = new()
                {
                    BorderThickness = headerBorderThickness,
                    BorderBrush = brush,
                    Background = cellbackgroundcolor
                };
                // Rounded to one decimal with round-half-to-even, so 4.25 prints as 4.2. ToString
                // uses the current culture, so the decimal separator depends on the machine's
                // settings.
                textBlock = new() { Text = Math.Round(step.CommonMultipleValuesOfSignalManeuverStepResults.HR.SD, 1).ToString() };
                textBlock.Style = itemValueStyle;
                blockUIContainer = new(textBlock);
                tableCell.Blocks.Add(blockUIContainer);
                HRSD.Cells.Add(tableCell);

                tableCell = new()
                {
                    BorderThickness = headerBorderThickness,
                    BorderBrush = brush,
                    Background = cellbackgroundcolor
                };
                // Same rounding as the average; the cell goes to the HRMax row so that it stays in
                // this step's column.
                textBlock = new() { Text = Math.Round(step.CommonMultipleValuesOfSignalManeuverStepResults.HR.Max, 0).ToString() };
                textBlock.Style = itemValueStyle;
                blockUIContainer = new(textBlock);
                tableCell.Blocks.Add(blockUIContainer);
                HRMax.Cells.Add(tableCell);

                tableCell = new()
                {
                    BorderThickness = headerBorderThickness,
                    BorderBrush = brush,
                    Background = cellbackgroundcolor
                };
                // The HR minimum completes this step's four HR rows; every row must receive one
                // cell per step, or later columns shift left.
                textBlock = new() { Text = Math.Round(step.CommonMultipleValuesOfSignalManeuverStepResults.HR.Min, 0).ToString() };
                textBlock.Style = itemValueStyle;
                blockUIContainer = new(textBlock);
                tableCell.Blocks.Add(blockUIContainer);
                HRMin.Cells.Add(tableCell);

                // SBP
                tableCell = new()
                {
                    BorderThickness = headerBorderThickness,
                    BorderBrush = brush,
                    Background = cellbackgroundcolor
                };
                // The SBP block repeats the HR pattern (average, SD, max, min) with the same
                // rounding and the same Delta-based background.
                textBlock = new() { Text = Math.Round(step.CommonMultipleValuesOfSignalManeuverStepResults.SBP.Average, 0).ToString() };
                textBlock.Style = itemValueStyle;
                blockUIContainer = new(textBlock);
                tableCell.Blocks.Add(blockUIContainer);
                SBPAverage.Cells.Add(tableCell);

                tableCell = new()
                {
                    BorderThickness = headerBorderThickness,
                    BorderBrush = brush,
                    Background = cellbackgroundcolor
                };
                textBlock = new() { Text = Math.Round(step.CommonMultipleValuesOfSignalManeuverStepResults.SBP.SD, 1).ToString() };
                textBlock.Style = itemValueStyle;
                blockUIContainer = new(textBlock);
                tableCell.Blocks.Add(blockUIContainer);
                SBPSD.Cells.Add(tableCell);

                tableCell = new()
                {
                    BorderThickness = headerBorderThickness,
                    BorderBrush = brush,
                    Background = cellbackgroundcolor
                };
                // The SBP maximum is rounded to a whole number like the average.
                textBlock = new() { Text = Math.Round(step.CommonMultipleValuesOfSignalManeuverStepResults.SBP.Max, 0).ToString() };
                textBlock.Style = itemValueStyle;
                blockUIContainer = new(textBlock);
                tableCell.Blocks.Add(blockUIContainer);
                SBPMax.Cells.Add(tableCell);

                tableCell = new()
                {
                    BorderThickness = headerBorderThickness,
                    BorderBrush = brush,
                    Background = cellbackgroundcolor
                };
                textBlock = new() { Text = Math.Round(step.CommonMultipleValuesOfSignalManeuverStepResults.SBP.Min, 0).ToString() };
                textBlock.Style = itemValueStyle;
                blockUIContainer = new(textBlock);
                tableCell.Blocks.Add(blockUIContainer);
                SBPMin.Cells.Add(tableCell);

                // MAP
                tableCell = new()
                {
                    BorderThickness = headerBorderThickness,
                    BorderBrush = brush,
                    Background = cellbackgroundcolor
                };
                // The MAP block follows the same four-cell pattern and appends to the MAP rows.
                textBlock = new() { Text = Math.Round(step.CommonMultipleValuesOfSignalManeuverStepResults.MAP.Average, 0).ToString() };
                textBlock.Style = itemValueStyle;
                blockUIContainer = new(textBlock);
                tableCell.Blocks.Add(blockUIContainer);
                MAPAverage.Cells.Add(tableCell);

                tableCell = new()
                {
                    BorderThickness = headerBorderThickness,
                    BorderBrush = brush,
                    Background = cellbackgroundcolor
                };
                // SD is the only MAP value kept to one decimal.
                textBlock = new() { Text = Math.Round(step.CommonMultipleValuesOfSignalManeuverStepResults.MAP.SD, 1).ToString() };
                textBlock.Style = itemValueStyle;
                blockUIContainer = new(textBlock);
                tableCell.Blocks.Add(blockUIContainer);
                MAPSD.Cells.Add(tableCell);

                tableCell = new()
                {
                    BorderThickness = headerBorderThickness,
                    BorderBrush = brush,
                    Background = cellbackgroundcolor
                };
                textBlock = new() { Text = Math.Round(step.CommonMultipleValuesOfSignalManeuverStepResults.MAP.Max, 0).ToString() };
                textBlock.Style = itemValueStyle;
                blockUIContainer = new(textBlock);
                tableCell.Blocks.Add(blockUIContainer);
                MAPMax.Cells.Add(tableCell);

                tableCell = new()
                {
                    BorderThickness = headerBorderThickness,
                    BorderBrush = brush,
                    Background = cellbackgroundcolor
                };
                textBlock = new() { Text = Math.Round(step.CommonMultipleValuesOfSignalManeuverStepResults.MAP.Min, 0).ToString() };
                textBlock.Style = itemValueStyle;
                blockUIContainer = new(textBlock);
                tableCell.Blocks.Add(blockUIContainer);
                MAPMin.Cells.Add(tableCell);

                // DBP
                tableCell = new()
                {
                    BorderThickness = headerBorderThickness,
                    BorderBrush = brush,
                    Background = cellbackgroundcolor
                };
                // The DBP block is the last of the four signal blocks built for each step.
                textBlock = new() { Text = Math.Round(step.CommonMultipleValuesOfSignalManeuverStepResults.DBP.Average, 0).ToString() };
                textBlock.Style = itemValueStyle;
                blockUIContainer = new(textBlock);
                tableCell.Blocks.Add(blockUIContainer);
                DBPAverage.Cells.Add(tableCell);

                tableCell = new()
                {
                    BorderThickness = headerBorderThickness,
                    BorderBrush = brush,
                    Background = cellbackgroundcolor
                };
                // The DBP SD uses the same one-decimal, half-to-even rounding as the other SD
                // cells.
                textBlock = new() { Text = Math.Round(step.CommonMultipleValuesOfSignalManeuverStepResults.DBP.SD, 1).ToString() };
                textBlock.Style = itemValueStyle;
                blockUIContainer = new(textBlock);
                tableCell.Blocks.Add(blockUIContainer);
                DBPSD.Cells.Add(tableCell);

                tableCell = new()
                {
                    BorderThickness = headerBorderThickness,
                    BorderBrush = brush,
                    Background = cellbackgroundcolor
                };
                textBlock = new() { Text = Math.Round(step.CommonMultipleValuesOfSignalManeuverStepResults.DBP.Max, 0).ToString() };
                textBlock.Style = itemValueStyle;
                blockUIContainer = new(textBlock);
                tableCell.Blocks.Add(blockUIContainer);
                DBPMax.Cells.Add(tableCell);

                tableCell = new()
                {
                    BorderThickness = headerBorderThickness,
                    BorderBrush = brush,
                    Background = cellbackgroundcolor
                };
                // The DBP minimum is the last cell added for a step; the loop then moves to the
                // next step's column.
                textBlock = new() { Text = Math.Round(step.CommonMultipleValuesOfSignalManeuverStepResults.DBP.Min, 0).ToString() };
                textBlock.Style = itemValueStyle;
                blockUIContainer = new(textBlock);
                tableCell.Blocks.Add(blockUIContainer);
                DBPMin.Cells.Add(tableCell);
            }
        }

        /// <summary>
        /// Appends one unit list per label, in the fixed order SBP, MAP, DBP, heart rate, duration,
        /// standard deviation, which differs from the table's row order. The labels are passed
        /// exactly as written, and the list passed in is changed in place.
        /// </summary>
        public static bool ColdPressorResultsUnits(List<List<string>> list)
        {

            list.Add(Settings.Helpers.ViewSignalData.AbbreviationToUnits("SBP"));
            list.Add(Settings.Helpers.ViewSignalData.AbbreviationToUnits("MAP"));
            list.Add(Settings.Helpers.ViewSignalData.AbbreviationToUnits("DBP"));
            list.Add(Settings.Helpers.ViewSignalData.AbbreviationToUnits("Heart rate (HR)"));
            list.Add(Settings.Helpers.ViewSignalData.AbbreviationToUnits("Duration"));
            list.Add(Settings.Helpers.ViewSignalData.AbbreviationToUnits("Standard deviation (SD)"));

            // Returns true whenever no exception occurs; there is no path that returns false.
            return true;
        }
    }

}
