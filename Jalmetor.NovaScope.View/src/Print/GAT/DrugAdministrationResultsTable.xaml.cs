/*
 * Builds a printable flow-document table of drug administration maneuver results for one window of
 * steps, filling rows that the XAML defines by name. The constructor first works out the last step
 * to draw. It then sets the span of the group header cells and adds table columns to match that
 * window. For each step it appends to the named rows a title cell, a duration cell, and eight
 * vital sign cells: average ± SD and range for each of HR, SBP, MAP and DBP. Whether a step's
 * title contains "Delta" decides both its shading and which format the two private helpers return.
 * A separate static helper appends unit lists for SBP, MAP, DBP, heart rate, duration and SD.
 */
using Jalmetor.NovaScope.Model.GAT.Results;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using Jalmetor.NovaScope.Settings.LanguageStore;
using Jalmetor.NovaScope.Settings.Helpers;
using System.Windows;


namespace Jalmetor.NovaScope.View.Print.GAT
{
    /// <summary>
    /// Interaction logic for DrugAdministrationResultsTable.xaml
    /// </summary>
    public partial class DrugAdministrationResultsTable : UserControl
    {
        /// <summary>
        /// Draws a window of steps starting at indexToStartWith, usually four columns. When
        /// starting at 0 with more than four steps, it draws five. Every step in the list must be a
        /// DrugAdministrationManeuverStepResults.
        /// </summary>
        public DrugAdministrationResultsTable(DrugAdministrationManeuverResults drugAdministrationManeuverResults, int indexToStartWith)
        {
            // This must run before anything else, because ResultTable, the header cells and every
            // named row used below only exist once the XAML has been loaded.
            InitializeComponent();

            // border settings
            Thickness innerBorderThickness = new Thickness(0.5);
            Thickness cellPaddingThickness = new Thickness(2);
            SolidColorBrush borderColor = new SolidColorBrush(Colors.Black);
            // Used only to turn the hex colour string into the shading brush for Delta columns.
            BrushConverter bc = new BrushConverter();
            // lastIndexToDraw is the index of the last step to draw, inclusive. Example:
            // with 10 steps, start 5 gives 8 (steps 5 to 8), and start 8 gives 9 (steps 8 and 9).
            int lastIndexToDraw = indexToStartWith + 3 < drugAdministrationManeuverResults.ManeuverStepResults.Count ? indexToStartWith + 3 : drugAdministrationManeuverResults.ManeuverStepResults.Count - 1;

            // Example: with 10 steps and start 0, the value becomes 4, so steps 0 to 4 are drawn.
            // With exactly 4 steps and start 0, it stays at 3.
            if (indexToStartWith == 0 && drugAdministrationManeuverResults.ManeuverStepResults.Count > 4)
            {
                // Callers should pass a start index inside the list. If the start is past the end,
                // lastIndexToDraw falls below it and the spans and column count computed below
                // drop under one. With an empty list and start 0, lastIndexToDraw is -1, so only
                // the label column is added and no steps are drawn.
                lastIndexToDraw++;
            }

            // change column span
            HeartRateCell.ColumnSpan = (lastIndexToDraw - indexToStartWith) + 2;
            // These four header cells each span the label column plus every drawn step. For
            // example, start 0 with 10 steps gives 4 - 0 + 2 = 6.
            SBPCell.ColumnSpan = (lastIndexToDraw - indexToStartWith) + 2;
            MAPCell.ColumnSpan = (lastIndexToDraw - indexToStartWith) + 2;
            DBPCell.ColumnSpan = (lastIndexToDraw - indexToStartWith) + 2;

            //Fill Maneuver Steps (Drug Administrations and Command Detail Reports)
            GridLength widthFirstColumn = new GridLength(1.5, GridUnitType.Star);
            // Despite its name, this is the width of every step column. With five steps, the label
            // column gets 1.5 of 6.5 star units of the table width.
            GridLength normalRow = new GridLength(1, GridUnitType.Star);

            // Adds one wider label column at 1.5 star, then one column per drawn step. The column
            // count must match the span set above.
            for (int i = indexToStartWith; i <= lastIndexToDraw + 1; i++)
            {
                // The loop's first index equals the start, so only the first column added gets the
                // wider label width.
                if (i == indexToStartWith)
                {
                    ResultTable.Columns.Add(new TableColumn()
                    {
                        Width = widthFirstColumn
                    });
                }
                else
                {
                    ResultTable.Columns.Add(new TableColumn()
                    {
                        Width = normalRow
                    });
                }
            }

            //Style settings
            Style valueStyle = ResultTable.FindResource("ItemValue") as Style;
            // FindResource throws if the key is not found in the resource lookup chain. The "as"
            // cast leaves the style null if the resource is not a Style.
            Style titleStyle = ResultTable.FindResource("ItemTitle") as Style;

            // go through list
            for (int i = indexToStartWith; i <= lastIndexToDraw; i++)
            {
                // This is a direct cast, so any step of another type throws InvalidCastException.
                DrugAdministrationManeuverStepResults dms = (DrugAdministrationManeuverStepResults)drugAdministrationManeuverResults.ManeuverStepResults[i];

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
                    Text = dms.Description,
                    Style = titleStyle
                };
                // The title cell spans two rows and has a white border, so it has no visible grid
                // lines, unlike the value cells below.
                BlockUIContainer blockUIContainer = new BlockUIContainer(textBlockTitle);
                // Delta columns are shaded and also formatted differently by AverageSdToString and
                // MinMaxToString.
                var isDeltaColumn = textBlockTitle.Text.IndexOf("Delta", StringComparison.OrdinalIgnoreCase) >= 0;
                // One brush instance is shared by all eight vital sign cells of this step's
                // column.
                var brush = isDeltaColumn
                    ? bc.ConvertFromString("#f2f2f2") as SolidColorBrush
                    : new SolidColorBrush(Colors.White);
                // Cells are appended in step order, so the nth cell added to each row belongs to
                // the same step.
                tableCell.Blocks.Add(blockUIContainer);
                Description.Cells.Add(tableCell);

                // The Duration cell is never shaded, even in a Delta column.
                tableCell = new TableCell()
                {
                    BorderThickness = innerBorderThickness,
                    BorderBrush = borderColor,
                };
                // A zero or negative duration prints "-". Otherwise hh, mm, ss and tenths are
                // shown, so 65.2 seconds prints "00:01:05.2". The hh specifier shows only the
                // hours component, so whole days are not included.
                var duration = dms.CommonMultipleValuesOfSignalManeuverStepResults.Duration;
                TextBlock textBlockValue = new TextBlock()
                {
                    Text = duration.TotalMilliseconds > 0 ? string.Format("{0:hh\\:mm\\:ss\\.f}", duration) : "-",
                    Style = valueStyle
                };

                blockUIContainer = new BlockUIContainer(textBlockValue);
                tableCell.Blocks.Add(blockUIContainer);
                Duration.Cells.Add(tableCell);

                // This and each following vital sign cell repeat the same pattern: create a
                // bordered cell with the column's shading, format the value, wrap the TextBlock in
                // a BlockUIContainer, and append the cell to its row.
                tableCell = new TableCell()
                {
                    BorderThickness = innerBorderThickness,
                    BorderBrush = borderColor,
                    Background = brush
                };
                textBlockValue = new TextBlock()
                {
                    Text = AverageSdToString(
                        dms.CommonMultipleValuesOfSignalManeuverStepResults.HR.Average,
                        dms.CommonMultipleValuesOfSignalManeuverStepResults.HR.SD,
                        isDeltaColumn),
                    Style = valueStyle
                };
                blockUIContainer = new BlockUIContainer(textBlockValue);
                tableCell.Blocks.Add(blockUIContainer);
                // Heart rate average and SD come from the HR member and go to the HRAverageSD row;
                // the range cell that follows uses the same HR member's Min and Max.
                HRAverageSD.Cells.Add(tableCell);

                tableCell = new TableCell()
                {
                    BorderThickness = innerBorderThickness,
                    BorderBrush = borderColor,
                    Background = brush
                };
                textBlockValue = new TextBlock()
                {
                    Text = MinMaxToString(
                        dms.CommonMultipleValuesOfSignalManeuverStepResults.HR.Min,
                        dms.CommonMultipleValuesOfSignalManeuverStepResults.HR.Max,
                        isDeltaColumn),
                    Style = valueStyle
                };
                blockUIContainer = new BlockUIContainer(textBlockValue);
                tableCell.Blocks.Add(blockUIContainer);
                HRRange.Cells.Add(tableCell);

                tableCell = new TableCell()
                {
                    BorderThickness = innerBorderThickness,
                    BorderBrush = borderColor,
                    Background = brush
                };
                textBlockValue = new TextBlock()
                {
                    Text = AverageSdToString(
                        dms.CommonMultipleValuesOfSignalManeuverStepResults.SBP.Average,
                        dms.CommonMultipleValuesOfSignalManeuverStepResults.SBP.SD,
                        isDeltaColumn),
                    Style = valueStyle
                };
                blockUIContainer = new BlockUIContainer(textBlockValue);
                tableCell.Blocks.Add(blockUIContainer);
                // SBP follows the same pattern as HR, filling the SBPAverageSD row and then the
                // SBPRange row.
                SBPAverageSD.Cells.Add(tableCell);

                tableCell = new TableCell()
                {
                    BorderThickness = innerBorderThickness,
                    BorderBrush = borderColor,
                    Background = brush
                };
                textBlockValue = new TextBlock()
                {
                    Text = MinMaxToString(
                        dms.CommonMultipleValuesOfSignalManeuverStepResults.SBP.Min,
                        dms.CommonMultipleValuesOfSignalManeuverStepResults.SBP.Max,
                        isDeltaColumn),
                    Style = valueStyle
                };
                blockUIContainer = new BlockUIContainer(textBlockValue);
                tableCell.Blocks.Add(blockUIContainer);
                SBPRange.Cells.Add(tableCell);

                tableCell = new TableCell()
                {
                    BorderThickness = innerBorderThickness,
                    BorderBrush = borderColor,
                    Background = brush
                };
                textBlockValue = new TextBlock()
                {
                    Text = AverageSdToString(
                        dms.CommonMultipleValuesOfSignalManeuverStepResults.MAP.Average,
                        dms.CommonMultipleValuesOfSignalManeuverStepResults.MAP.SD,
                        isDeltaColumn),
                    Style = valueStyle
                };
                blockUIContainer = new BlockUIContainer(textBlockValue);
                tableCell.Blocks.Add(blockUIContainer);
                // MAP follows the same pattern as HR, filling the MAPAverageSD row and then the
                // MAPRange row.
                MAPAverageSD.Cells.Add(tableCell);

                tableCell = new TableCell()
                {
                    BorderThickness = innerBorderThickness,
                    BorderBrush = borderColor,
                    Background = brush
                };
                textBlockValue = new TextBlock()
                {
                    Text = MinMaxToString(
                        dms.CommonMultipleValuesOfSignalManeuverStepResults.MAP.Min,
                        dms.CommonMultipleValuesOfSignalManeuverStepResults.MAP.Max,
                        isDeltaColumn),
                    Style = valueStyle
                };
                blockUIContainer = new BlockUIContainer(textBlockValue);
                tableCell.Blocks.Add(blockUIContainer);
                MAPRange.Cells.Add(tableCell);

                tableCell = new TableCell()
                {
                    BorderThickness = innerBorderThickness,
                    BorderBrush = borderColor,
                    Background = brush
                };
                textBlockValue = new TextBlock()
                {
                    Text = AverageSdToString(
                        dms.CommonMultipleValuesOfSignalManeuverStepResults.DBP.Average,
                        dms.CommonMultipleValuesOfSignalManeuverStepResults.DBP.SD,
                        isDeltaColumn),
                    Style = valueStyle
                };
                blockUIContainer = new BlockUIContainer(textBlockValue);
                tableCell.Blocks.Add(blockUIContainer);
                // DBP follows the same pattern as HR, filling the DBPAverageSD row and then the
                // DBPRange row, which is the last cell added for each step.
                DBPAverageSD.Cells.Add(tableCell);

                tableCell = new TableCell()
                {
                    BorderThickness = innerBorderThickness,
                    BorderBrush = borderColor,
                    Background = brush
                };
                textBlockValue = new TextBlock()
                {
                    Text = MinMaxToString(
                        dms.CommonMultipleValuesOfSignalManeuverStepResults.DBP.Min,
                        dms.CommonMultipleValuesOfSignalManeuverStepResults.DBP.Max,
                        isDeltaColumn),
                    Style = valueStyle
                };
                blockUIContainer = new BlockUIContainer(textBlockValue);
                tableCell.Blocks.Add(blockUIContainer);
                DBPRange.Cells.Add(tableCell);
            }
        }

        /// <summary>
        /// Appends unit lists in this fixed order. Unlike the deep breathing version, list must not
        /// be null, or Add throws. The method always returns true.
        /// </summary>
        public static bool DrugAdministrationResultsUnits(List<List<String>> list)
        {
            // Each call adds exactly one list, so the caller's list grows by six entries. Code
            // that reads the units back by position depends on this order.
            list.Add(ViewSignalData.AbbreviationToUnits("SBP"));
            list.Add(ViewSignalData.AbbreviationToUnits("MAP"));
            list.Add(ViewSignalData.AbbreviationToUnits("DBP"));
            list.Add(ViewSignalData.AbbreviationToUnits("Heart rate (HR)"));
            // Duration and SD are looked up with the same helper as the signal abbreviations, so
            // each returned list depends only on the string passed in.
            list.Add(ViewSignalData.AbbreviationToUnits("Duration"));
            list.Add(ViewSignalData.AbbreviationToUnits("Standard deviation (SD)"));
            return true;
        }

        /// <summary>
        /// The format strings contain a leading space, so 72.4 and 4.26 give " 72 ±  4.3". Delta
        /// columns show only the average rounded with banker's rounding, and the SD is dropped.
        /// </summary>
        private static string AverageSdToString(double average, double sd, bool deltaCol)
        {
            if (!deltaCol)
            {
                // The average and SD use separate format strings, so the average is rounded to a
                // whole number and the SD to one decimal place.
                return $"{average: 0} ± {sd: 0.0}";
            }

            // This path uses ToString() with no format, so there is no leading space and the
            // current culture applies. Midpoints round to even, so 2.5 gives "2" and 3.5 gives
            // "4".
            return Math.Round(average, 0).ToString();
        }

        /// <summary>
        /// Normal columns show a range as " 60 -  85". Delta columns join the two values with
        /// "&amp;" instead, for example " -5 &amp;  12".
        /// </summary>
        private static string MinMaxToString(double min, double max, bool deltaCol)
        {
            if (!deltaCol)
            {
                // Both ends are rounded to whole numbers, so 60.4 and 85.6 give " 60 -  86".
                return $"{min: 0} - {max: 0}";
            }

            // Delta values are still rounded to whole numbers with the leading space, so 5.2 and
            // 12.7 give " 5 &  13".
            return $"{min: 0} & {max: 0}";
        }
    }
}
