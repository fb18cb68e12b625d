/*
 * Fills a printable flow-document table with the user markers that fall inside an executed
 * maneuver, one four-cell row per marker: its position in the full marker list, its time offset
 * from the maneuver start, a localized marker-type name and its label. All the work happens in the
 * constructor, after InitializeComponent has created the XAML-declared MarkersTable and TableRows,
 * which the code reads from and appends to. At most 30 marker rows are added, and once that cap is
 * reached a final note row with a localized message is appended.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Model;
using Jalmetor.NovaScope.Model.GAT;
using Jalmetor.NovaScope.Settings.LanguageStore;

namespace Jalmetor.NovaScope.View.Print.GAT
{
    /// <summary>
    /// Interaction logic for MarkersResultsTable.xaml
    /// </summary>
    public partial class MarkersResultsTable
    {


        /// <summary>
        /// Initializes a new instance of the <see cref="MarkersResultsTable"/> class.
        /// </summary>
        /// <param name="executedManeuver">The executed maneuver.</param>
        /// <param name="allMeasurementmarkers">All markers of the measurement.</param>
        public MarkersResultsTable(ExecutedManeuver executedManeuver, List<Marker> allMeasurementmarkers)
        {
            // Must run first, because MarkersTable, its ItemValue resource and TableRows only
            // exist after the XAML is loaded.
            this.InitializeComponent();
            // If executedManeuver is null, both lifted comparisons yield null and the test is
            // false, so the table stays empty. The same happens for an empty or reversed time
            // range, a BeginTime of zero or below, or a null marker list.
            if (executedManeuver?.BeginTime < executedManeuver?.EndTime && executedManeuver.BeginTime > 0 && allMeasurementmarkers !=
                null)
            {
                var thickness = new Thickness(2);
                var style = this.MarkersTable.FindResource("ItemValue") as Style;

                // no counts every marker in the list, shown or not, so the number in the first
                // cell is the marker's position in the full list plus one, not the row index.
                // alreadyadded counts only the rows actually added and enforces the 30-row cap.
                var no = 0;
                var alreadyadded = 0;
                foreach (Marker marker in allMeasurementmarkers)
                {
                    var brush = MarkerColors.MarkerTypeColorBrushBrightness(marker.MarkerType, 0.85f);

                    // check if marker is during maneuver and check if marker type is user and is visible, and display max 30 markers
                    if (marker.MarkerTime >= executedManeuver.BeginTime && marker.MarkerTime <= executedManeuver.EndTime + 40 && marker.GetType() == typeof(MarkerUser) && marker.Visible && alreadyadded < 30)
                    {
                        // The time window runs from BeginTime to EndTime + 40 with both ends
                        // inclusive, and the type test is exact, so classes derived from
                        // MarkerUser are left out.
                        TimeSpan timespanmarker;
                        string str;
                        MarkerUser markeruser = (MarkerUser)marker;
                        System.Windows.Documents.TableRow tableRow = new System.Windows.Documents.TableRow();
                        TableCell cell = new TableCell{ BorderThickness = new Thickness(0) };

                        cell.Background = brush;

                        Block block = new BlockUIContainer(new TextBlock { Text = (no + 1).ToString(), Style = style });
                        cell.Blocks.Add(block);
                        tableRow.Cells.Add(cell);

                        double difference = marker.MarkerTime - executedManeuver.BeginTime;

                        // The difference is divided by 10 and rounded to whole milliseconds; for
                        // example, a difference of 12345 gives 1234 ms (Convert.ToInt32 rounds
                        // halves to even).
                        timespanmarker = new TimeSpan(0, 0, 0, 0, Convert.ToInt32(difference / 10));

                        cell = new TableCell { BorderThickness = new Thickness(0) };
                        cell.Background = brush;
                        // Builds hh:mm:ss plus one fraction digit: Milliseconds is padded to three
                        // digits and only the first is kept, so 1234 ms gives 00:00:01.2 and 45 ms
                        // gives 00:00:00.0. Hours is only the hours component, so whole days would
                        // not show.
                        block = new BlockUIContainer(new TextBlock
                        {
                            Text = $"{timespanmarker.Hours:00}:{timespanmarker.Minutes:00}:{timespanmarker.Seconds:00}.{timespanmarker.Milliseconds.ToString().PadLeft(3, '0').Substring(0, 1)}",
                            Style = style,
                            TextAlignment = TextAlignment.Left,
                            Margin = thickness,
                            TextWrapping = TextWrapping.Wrap,
                            HorizontalAlignment = HorizontalAlignment.Left
                        });
                        cell.Blocks.Add(block);
                        tableRow.Cells.Add(cell);

                        cell = new TableCell { BorderThickness = new Thickness(0) };
                        cell.Background = brush;
                        // The marker type is turned into a language-store key of the form
                        // MarkerList.<type> to look up a localized name.
                        str = LanguageStore.Instance.GetFormattedString("MarkerList." + markeruser.MarkerType);
                        block = new BlockUIContainer(new TextBlock
                        {
                            Text = str,
                            Style = style,
                            TextAlignment = TextAlignment.Left,
                            Margin = thickness,
                            TextWrapping = TextWrapping.Wrap,
                            HorizontalAlignment = HorizontalAlignment.Left
                        });
                        cell.Blocks.Add(block);
                        tableRow.Cells.Add(cell);

                        cell = new TableCell { BorderThickness = new Thickness(0) };
                        cell.Background = brush;
                        block = new BlockUIContainer(new TextBlock
                        {
                            Text = markeruser.Label,
                            Style = style,
                            TextAlignment = TextAlignment.Left,
                            Margin = thickness,
                            TextWrapping = TextWrapping.Wrap,
                            HorizontalAlignment = HorizontalAlignment.Left
                        });
                        cell.Blocks.Add(block);
                        tableRow.Cells.Add(cell);

                        this.TableRows.Rows.Add(tableRow);
                        alreadyadded++;
                    }

                    no++;
                }

                // True only when the 30-row cap was hit. The note row has three cells and no
                // background brush, and its message sits in the third cell, under the marker-type
                // column.
                if (alreadyadded > 29)
                {
                    System.Windows.Documents.TableRow tableRow = new System.Windows.Documents.TableRow();
                    TableCell cell = new TableCell { BorderThickness = new Thickness(0) };
                    Block block = new BlockUIContainer(new TextBlock { Text = string.Empty });
                    cell.Blocks.Add(block);
                    tableRow.Cells.Add(cell);
                    cell = new TableCell { BorderThickness = new Thickness(0) };
                    block = new BlockUIContainer(new TextBlock { Style = style });
                    cell.Blocks.Add(block);
                    tableRow.Cells.Add(cell);
                    cell = new TableCell { BorderThickness = new Thickness(0) };
                    block = new BlockUIContainer(
                        new TextBlock
                        {
                            Text = LanguageStore.Instance.GetFormattedString(
                                "GAT.MaximumAmountOfMarkersForReport"),
                            TextAlignment = TextAlignment.Left,
                            Margin = thickness,
                            TextWrapping = TextWrapping.Wrap,
                            HorizontalAlignment = HorizontalAlignment.Left,
                            Style = style,
                        });
                    cell.Blocks.Add(block);
                    tableRow.Cells.Add(cell);
                    this.TableRows.Rows.Add(tableRow);
                }
            }
        }
    }
}
