/*
 * Builds the printable results table for a carotid sinus massage maneuver, with one value column
 * per step result and XAML-declared rows for description, duration, heart rate, SBP, MAP, DBP and
 * RR interval. The constructor first sizes the columns, then appends one cell per step to each of
 * those rows, shading the value cells of steps whose description mentions Delta. When there is
 * more than one step, it also inserts an extra column of Min:/Max: captions at position 2 of every
 * row. A separate static method appends the unit lists for six signal names to a caller's list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Model.GAT.Results;
using Jalmetor.NovaScope.Settings.Helpers;
using GridLength = System.Windows.GridLength;

namespace Jalmetor.NovaScope.View.Print.GAT
{
    /// <summary>
    /// Interaction logic for SinusCarotidMassageResultsTable.xaml
    /// </summary>
    public partial class SinusCarotidMassageResultsTable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SinusCarotidMassageResultsTable"/> class.
        /// </summary>
        /// <param name="carotidSinusMassageManeuverResults">The results of the carotid sinus massage maneuver.</param>
        public SinusCarotidMassageResultsTable(CarotidSinusMassageManeuverResults carotidSinusMassageManeuverResults)
        {
            // Loads the XAML that declares ResultTable, its ItemValue and ItemTitle styles, and
            // the row objects filled below.
            this.InitializeComponent();

            Thickness borderthickness = new Thickness(0.5);
            Thickness thickness = new Thickness(2);
            SolidColorBrush borderBrush = new SolidColorBrush(Colors.Black);
            BrushConverter bc = new BrushConverter();
            GridLength sizetitle = new GridLength(2, GridUnitType.Star);
            GridLength sizevalue = new GridLength(1, GridUnitType.Star);
            SolidColorBrush valueCellBackground;
            Style col2textstyle = this.ResultTable.FindResource("ItemValue") as Style;
            Style col1textstyle = this.ResultTable.FindResource("ItemTitle") as Style;

            // The loop runs Count + 1 times: one 2* title column followed by one 1* column per
            // step. With 3 steps the widths are 2*,1*,1*,1*, so the title column gets 2/5 of the
            // width.
            for (int i = 0; i <= carotidSinusMassageManeuverResults.ManeuverStepResults.Count; i++)
            {
                if (i == 0)
                {
                    this.ResultTable.Columns.Add(new TableColumn { Width = sizetitle });
                }
                else
                {
                    this.ResultTable.Columns.Add(new TableColumn { Width = sizevalue });
                }
            }

            // Only step results of the CarotidSinusMassageManeuverStepResults type get cells here,
            // while the column loop above counts every entry of ManeuverStepResults.
            foreach (var result in carotidSinusMassageManeuverResults.ManeuverStepResults.OfType<CarotidSinusMassageManeuverStepResults>())
            {
                // The description cell spans two rows and has a white border, unlike the thin
                // black border of the value cells.
                TableCell cell = new TableCell { BorderThickness = new Thickness(1), BorderBrush = new SolidColorBrush(Colors.White), RowSpan = 2 };
                TextBlock textblock = new TextBlock { Text = result.Description, TextAlignment = TextAlignment.Left, Style = col1textstyle, Margin = thickness, TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Left};
                Block block = new BlockUIContainer(textblock);
                // A case-insensitive match of Delta anywhere in the description selects a light
                // gray (#f2f2f2) background, otherwise white. It is applied to the heart rate,
                // pressure and RR cells but not to the duration cell.
                valueCellBackground = textblock.Text.IndexOf("Delta", StringComparison.OrdinalIgnoreCase) >= 0
                             ? bc.ConvertFromString("#f2f2f2") as SolidColorBrush
                             : new SolidColorBrush(Colors.White);

                cell.Blocks.Add(block);
                this.Description.Cells.Add(cell);

                cell = new TableCell { BorderThickness = borderthickness, BorderBrush = borderBrush};
                TimeSpan duration = result.CommonSingleValuesOfSignalManeuverStepResults.Duration;
                // A positive duration is printed with the custom format hh:mm:ss.f; for example,
                // 83.46 s becomes 00:01:23.4, since the tenth is truncated. A zero or negative
                // duration shows a dash.
                textblock = new TextBlock { Text = duration.TotalMilliseconds > 0.0 ? $"{duration:hh\\:mm\\:ss\\.f}" : "-",  Style = col2textstyle};
                block = new BlockUIContainer(textblock);
                cell.Blocks.Add(block);
                this.Duration.Cells.Add(cell);

                cell = new TableCell { BorderThickness = borderthickness, BorderBrush = borderBrush, Background = valueCellBackground };
                // Math.Round with no mode rounds halves to even, so 72.5 prints as 72 and 73.5 as
                // 74.
                textblock = new TextBlock { Text = $"{Math.Round(result.CommonSingleValuesOfSignalManeuverStepResults.HR, 0)}", Style = col2textstyle };
                block = new BlockUIContainer(textblock);
                cell.Blocks.Add(block);
                this.HeartRate.Cells.Add(cell);

                cell = new TableCell { BorderThickness = borderthickness, BorderBrush = borderBrush, Background = valueCellBackground };
                textblock = new TextBlock { Text = $"{Math.Round(result.CommonSingleValuesOfSignalManeuverStepResults.SBP, 0)}", Style = col2textstyle };
                block = new BlockUIContainer(textblock);
                cell.Blocks.Add(block);
                this.SBP.Cells.Add(cell);

                cell = new TableCell { BorderThickness = borderthickness, BorderBrush = borderBrush, Background = valueCellBackground };
                textblock = new TextBlock { Text = $"{Math.Round(result.CommonSingleValuesOfSignalManeuverStepResults.MAP,0)}", Style = col2textstyle };
                block = new BlockUIContainer(textblock);
                cell.Blocks.Add(block);
                this.MAP.Cells.Add(cell);

                cell = new TableCell { BorderThickness = borderthickness, BorderBrush = borderBrush, Background = valueCellBackground };
                textblock = new TextBlock { Text = $"{Math.Round(result.CommonSingleValuesOfSignalManeuverStepResults.DBP,0)}", Style = col2textstyle };
                block = new BlockUIContainer(textblock);
                cell.Blocks.Add(block);
                this.DBP.Cells.Add(cell);

                cell = new TableCell { BorderThickness = borderthickness, BorderBrush = borderBrush, Background = valueCellBackground };
                double rrinterval = result.RRIntervals;
                // RRIntervals may be NaN, and in that case a dash is printed instead of the text
                // NaN.
                textblock = new TextBlock { Text = double.IsNaN(rrinterval) ? "-" : $"{Math.Round(rrinterval, 0)}",Style = col2textstyle };
                block = new BlockUIContainer(textblock);
                cell.Blocks.Add(block);
                this.RRInterval.Cells.Add(cell);
            }

            // With more than one step, an extra 1* column is added and a caption cell is inserted
            // at index 2 of each row. The caption is blank for description and duration, Min: for
            // heart rate and the three pressures, and Max: for RR interval. Insert needs each row
            // to already hold at least two cells.
            if (carotidSinusMassageManeuverResults.ManeuverStepResults.Count > 1)
            {
                this.ResultTable.Columns.Add(new TableColumn { Width = sizevalue });
                // This blank cell also spans two rows, matching the description cells.
                TableCell cell = new TableCell { BorderThickness = new Thickness(0), RowSpan = 2 };
                TextBlock textblock = new TextBlock { Text = string.Empty, Style = col2textstyle };
                Block block = new BlockUIContainer(textblock);
                cell.Blocks.Add(block);
                this.Description.Cells.Insert(2, cell);

                cell = new TableCell { BorderThickness = borderthickness, BorderBrush = borderBrush };
                textblock = new TextBlock { Text = string.Empty, Style = col2textstyle };
                block = new BlockUIContainer(textblock);
                cell.Blocks.Add(block);
                this.Duration.Cells.Insert(2, cell);

                cell = new TableCell { BorderThickness = borderthickness, BorderBrush = borderBrush };
                textblock = new TextBlock { Text = $"Min:", Style = col2textstyle };
                block = new BlockUIContainer(textblock);
                cell.Blocks.Add(block);
                this.HeartRate.Cells.Insert(2, cell);

                cell = new TableCell { BorderThickness = borderthickness, BorderBrush = borderBrush };
                textblock = new TextBlock { Text = $"Min:", Style = col2textstyle };
                block = new BlockUIContainer(textblock);
                cell.Blocks.Add(block);
                this.SBP.Cells.Insert(2, cell);

                cell = new TableCell { BorderThickness = borderthickness, BorderBrush = borderBrush };
                textblock = new TextBlock { Text = $"Min:", Style = col2textstyle };
                block = new BlockUIContainer(textblock);
                cell.Blocks.Add(block);
                this.MAP.Cells.Insert(2, cell);

                cell = new TableCell { BorderThickness = borderthickness, BorderBrush = borderBrush };
                textblock = new TextBlock { Text = $"Min:", Style = col2textstyle };
                block = new BlockUIContainer(textblock);
                cell.Blocks.Add(block);
                this.DBP.Cells.Insert(2, cell);

                cell = new TableCell { BorderThickness = borderthickness, BorderBrush = borderBrush };
                textblock = new TextBlock { Text = $"Max:", Style = col2textstyle };
                block = new BlockUIContainer(textblock);
                cell.Blocks.Add(block);
                this.RRInterval.Cells.Insert(2, cell);
            }
        }

        /// <summary>
        /// Appends six unit lists, in the order SBP, MAP, DBP, heart rate, duration and standard
        /// deviation, each looked up from its signal name through
        /// ViewSignalData.AbbreviationToUnits. The list must not be null, and the method always
        /// returns true.
        /// </summary>
        public static bool SinusCarotidMassageResultsUnits(List<List<string>> list)
        {
            list.Add(ViewSignalData.AbbreviationToUnits("SBP"));
            list.Add(ViewSignalData.AbbreviationToUnits("MAP"));
            list.Add(ViewSignalData.AbbreviationToUnits("DBP"));
            list.Add(ViewSignalData.AbbreviationToUnits("Heart rate (HR)"));
            list.Add(ViewSignalData.AbbreviationToUnits("Duration"));
            list.Add(ViewSignalData.AbbreviationToUnits("Standard deviation (SD)"));
            
            return true;
        }
    }
}
