/*
 * Builds a printable flow-document table of handgrip maneuver results, with one title column and
 * one value column per maneuver step. The constructor first widens the header cells and adds the
 * columns from the step count. It then walks the steps in order and appends one cell per step to
 * each row declared in the XAML: description, duration, and average, SD, max and min for HR, SBP,
 * MAP and DBP. Because cells are appended step by step, the n-th value cell of every row belongs
 * to the same step. Value and title text use the ItemValue and ItemTitle styles from the table's
 * resources.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Jalmetor.NovaScope.Model.GAT.Results;

namespace Jalmetor.NovaScope.View.Print.GAT
{
    /// <summary>
    /// Interaction logic for HandgripResultsTable.xaml
    /// </summary>
    public partial class HandgripResultsTable : UserControl
    {
        public HandgripResultsTable(HandGripManeuverResults handGripManeuverResults)
        {
            InitializeComponent();

            // Every value cell gets this thin border and the black brush below; the description
            // cells use their own white border.
            var cellBorder = new Thickness(0.5);
            var maneuverBorder = new Thickness(2);
            var maneuverBorderBrush = new SolidColorBrush(Colors.Black);

            //Compose Header
            HeartRateCell.ColumnSpan = handGripManeuverResults.ManeuverStepResults.Count + 1;
            // Each header cell spans the title column plus one column per step, so with 3 steps it
            // spans 4 columns.
            SBPCell.ColumnSpan = handGripManeuverResults.ManeuverStepResults.Count + 1;
            MAPCell.ColumnSpan = handGripManeuverResults.ManeuverStepResults.Count + 1;
            DBPCell.ColumnSpan = handGripManeuverResults.ManeuverStepResults.Count + 1;

            // Star widths share the table width by weight: with 4 steps the total is 1.5 + 4 = 5.5
            // stars, so the title column gets about 27% and each value column about 18%.
            GridLength lengthItemTitleCell = new GridLength(1.5, GridUnitType.Star);
            GridLength lengthItemValueCell = new GridLength(1, GridUnitType.Star);


            //Table and Columns creation
            //First Column is a title column
            //All other columns are a value column
            for (int i = 0; i <= handGripManeuverResults.ManeuverStepResults.Count; i++)
            {
                // The loop runs Count + 1 times, and only the first pass (i == 0) creates the
                // wider title column.
                if (i == 0)
                    Table1.Columns.Add(new TableColumn { Width = lengthItemTitleCell });
                else
                    Table1.Columns.Add(new TableColumn { Width = lengthItemValueCell });
            }


            // FindResource searches this element and then its ancestors and the application
            // resources, and throws if the key is missing; the "as" cast yields null if the
            // resource is not a Style.
            var styleValues = Table1.FindResource("ItemValue") as Style;
            var styleTitle = Table1.FindResource("ItemTitle") as Style;

            //Fill the table step wise
            foreach (var step in handGripManeuverResults.ManeuverStepResults.OfType<HandGripManeuverStepResults>())
            {
                // Description cells span two rows and take white borders. The foreach above uses
                // OfType, so it skips entries that are not HandGripManeuverStepResults.
                var tc = new TableCell() { BorderThickness = new Thickness(1), BorderBrush = new SolidColorBrush(Colors.White), RowSpan = 2 };
                var tb = new TextBlock() { Text = step.Description, Style = styleTitle };
                tb.TextWrapping = TextWrapping.Wrap;
                // A flow-document TableCell holds only Blocks, so each TextBlock is wrapped in a
                // BlockUIContainer. A new TextBlock and container are built for every cell because
                // a UI element can have only one parent.
                BlockUIContainer tbc = new BlockUIContainer(tb);
                tc.Blocks.Add(tbc);
                Description.Cells.Add(tc);

                tc = new TableCell() { BorderThickness = cellBorder, BorderBrush = maneuverBorderBrush };
                var tsDuration = step.CommonMultipleValuesOfSignalManeuverStepResults.Duration;
                // Positive durations print as hours, minutes, seconds and tenths; the separators
                // are escaped because TimeSpan custom formats need literal characters escaped. For
                // example, 65.25 s gives 00:01:05.2, and a zero or negative duration prints "-".
                var text = tsDuration.TotalMilliseconds > 0 ? $"{tsDuration:hh\\:mm\\:ss\\.f}" : "-";
                tb = new TextBlock() { Text = text, Style = styleValues };
                tbc = new BlockUIContainer(tb);
                tc.Blocks.Add(tbc);
                Duration.Cells.Add(tc);

                tc = new TableCell() { BorderThickness = cellBorder, BorderBrush = maneuverBorderBrush };
                // Math.Round with 0 digits uses banker's rounding by default, so 72.5 gives 72 and
                // 73.5 gives 74; ToString then formats with the current culture.
                tb = new TextBlock() { Text = Math.Round(step.CommonMultipleValuesOfSignalManeuverStepResults.HR.Average, 0).ToString(), Style = styleValues };
                tbc = new BlockUIContainer(tb);
                tc.Blocks.Add(tbc);
                HRAverage.Cells.Add(tc);

                tc = new TableCell() { BorderThickness = cellBorder, BorderBrush = maneuverBorderBrush };
                // HR standard deviation is rounded to a whole number, like the other HR values.
                tb = new TextBlock() { Text = Math.Round(step.CommonMultipleValuesOfSignalManeuverStepResults.HR.SD, 0).ToString(), Style = styleValues };
                tbc = new BlockUIContainer(tb);
                tc.Blocks.Add(tbc);
                HRSD.Cells.Add(tc);

                tc = new TableCell() { BorderThickness = cellBorder, BorderBrush = maneuverBorderBrush };
                tb = new TextBlock() { Text = Math.Round(step.CommonMultipleValuesOfSignalManeuverStepResults.HR.Max, 0).ToString(), Style = styleValues };
                tbc = new BlockUIContainer(tb);
                tc.Blocks.Add(tbc);
                HRMax.Cells.Add(tc);

                tc = new TableCell() { BorderThickness = cellBorder, BorderBrush = maneuverBorderBrush };
                tb = new TextBlock() { Text = Math.Round(step.CommonMultipleValuesOfSignalManeuverStepResults.HR.Min, 0).ToString(), Style = styleValues };
                tbc = new BlockUIContainer(tb);
                tc.Blocks.Add(tbc);
                HRMin.Cells.Add(tc);

                tc = new TableCell() { BorderThickness = cellBorder, BorderBrush = maneuverBorderBrush };
                tb = new TextBlock() { Text = Math.Round(step.CommonMultipleValuesOfSignalManeuverStepResults.SBP.Average, 0).ToString(), Style = styleValues };
                tbc = new BlockUIContainer(tb);
                tc.Blocks.Add(tbc);
                SBPAverage.Cells.Add(tc);

                tc = new TableCell() { BorderThickness = cellBorder, BorderBrush = maneuverBorderBrush };
                // Blood-pressure SD keeps one decimal (4.56 gives 4.6), while average, max and min
                // are whole numbers.
                tb = new TextBlock() { Text = Math.Round(step.CommonMultipleValuesOfSignalManeuverStepResults.SBP.SD, 1).ToString(), Style = styleValues };
                tbc = new BlockUIContainer(tb);
                tc.Blocks.Add(tbc);
                SBPSD.Cells.Add(tc);

                tc = new TableCell() { BorderThickness = cellBorder, BorderBrush = maneuverBorderBrush };
                tb = new TextBlock() { Text = Math.Round(step.CommonMultipleValuesOfSignalManeuverStepResults.SBP.Max, 0).ToString(), Style = styleValues };
                tbc = new BlockUIContainer(tb);
                tc.Blocks.Add(tbc);
                SBPMax.Cells.Add(tc);

                tc = new TableCell() { BorderThickness = cellBorder, BorderBrush = maneuverBorderBrush };
                tb = new TextBlock() { Text = Math.Round(step.CommonMultipleValuesOfSignalManeuverStepResults.SBP.Min, 0).ToString(), Style = styleValues };
                tbc = new BlockUIContainer(tb);
                tc.Blocks.Add(tbc);
                SBPMin.Cells.Add(tc);

                tc = new TableCell() { BorderThickness = cellBorder, BorderBrush = maneuverBorderBrush };
                tb = new TextBlock() { Text = Math.Round(step.CommonMultipleValuesOfSignalManeuverStepResults.MAP.Average, 0).ToString(), Style = styleValues };
                tbc = new BlockUIContainer(tb);
                tc.Blocks.Add(tbc);
                MAPAverage.Cells.Add(tc);

                tc = new TableCell() { BorderThickness = cellBorder, BorderBrush = maneuverBorderBrush };
                // MAP SD keeps one decimal, like SBP SD.
                tb = new TextBlock() { Text = Math.Round(step.CommonMultipleValuesOfSignalManeuverStepResults.MAP.SD, 1).ToString(), Style = styleValues };
                tbc = new BlockUIContainer(tb);
                tc.Blocks.Add(tbc);
                MAPSD.Cells.Add(tc);

                tc = new TableCell() { BorderThickness = cellBorder, BorderBrush = maneuverBorderBrush };
                tb = new TextBlock() { Text = Math.Round(step.CommonMultipleValuesOfSignalManeuverStepResults.MAP.Max, 0).ToString(), Style = styleValues };
                tbc = new BlockUIContainer(tb);
                tc.Blocks.Add(tbc);
                MAPMax.Cells.Add(tc);

                tc = new TableCell() { BorderThickness = cellBorder, BorderBrush = maneuverBorderBrush };
                tb = new TextBlock() { Text = Math.Round(step.CommonMultipleValuesOfSignalManeuverStepResults.MAP.Min, 0).ToString(), Style = styleValues };
                tbc = new BlockUIContainer(tb);
                tc.Blocks.Add(tbc);
                MAPMin.Cells.Add(tc);

                tc = new TableCell() { BorderThickness = cellBorder, BorderBrush = maneuverBorderBrush };
                tb = new TextBlock() { Text = Math.Round(step.CommonMultipleValuesOfSignalManeuverStepResults.DBP.Average, 0).ToString(), Style = styleValues };
                tbc = new BlockUIContainer(tb);
                tc.Blocks.Add(tbc);
                DBPAverage.Cells.Add(tc);

                tc = new TableCell() { BorderThickness = cellBorder, BorderBrush = maneuverBorderBrush };
                // DBP SD keeps one decimal, the last of the three pressure SDs rounded this way.
                tb = new TextBlock() { Text = Math.Round(step.CommonMultipleValuesOfSignalManeuverStepResults.DBP.SD, 1).ToString(), Style = styleValues };
                tbc = new BlockUIContainer(tb);
                tc.Blocks.Add(tbc);
                DBPSD.Cells.Add(tc);

                tc = new TableCell() { BorderThickness = cellBorder, BorderBrush = maneuverBorderBrush };
                tb = new TextBlock() { Text = Math.Round(step.CommonMultipleValuesOfSignalManeuverStepResults.DBP.Max, 0).ToString(), Style = styleValues };
                tbc = new BlockUIContainer(tb);
                tc.Blocks.Add(tbc);
                DBPMax.Cells.Add(tc);

                tc = new TableCell() { BorderThickness = cellBorder, BorderBrush = maneuverBorderBrush };
                tb = new TextBlock() { Text = Math.Round(step.CommonMultipleValuesOfSignalManeuverStepResults.DBP.Min, 0).ToString(), Style = styleValues };
                tbc = new BlockUIContainer(tb);
                tc.Blocks.Add(tbc);
                // DBPMin gets the last cell for this step, so after the loop each row holds one
                // value cell per processed step, in step order.
                DBPMin.Cells.Add(tc);
            }
        }
    }
}
