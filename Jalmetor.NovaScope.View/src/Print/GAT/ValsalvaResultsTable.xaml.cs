/*
 * Builds the printed Valsalva results table from XAML-defined rows. For each maneuver step, the
 * constructor appends a cell to the description, duration, heart rate, SBP, MAP, DBP and pulse
 * pressure rows. It then fills the ratio and pressure recovery time text fields. Value cells of
 * steps whose description contains "Delta" are shaded, and NaN values and non-positive durations
 * print as "-". The static ValsalvaUnits helper appends unit lists for these quantities in a fixed
 * order.
 */
using Jalmetor.NovaScope.Model.GAT.Results;
using Jalmetor.NovaScope.Settings.Helpers;
using Jalmetor.NovaScope.Settings.LanguageStore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Jalmetor.NovaScope.View.Print.GAT
{
    /// <summary>
    /// Interaction logic for ValsalvaResultsTable.xaml
    /// </summary>
    public partial class ValsalvaResultsTable : UserControl
    {
        public ValsalvaResultsTable(ValsalvaManeuverResults valsalvaManeuverResults)
        {
            InitializeComponent();

            Thickness thinBorder = new Thickness(0.5);
            Thickness margin = new Thickness(2);
            SolidColorBrush blackBorder = new SolidColorBrush(Colors.Black);
            BrushConverter convertColor = new BrushConverter();
            // The styles come from Table1's resources; FindResource throws if either key is
            // missing.
            Style valueStyle = Table1.FindResource("ItemValue") as Style;
            Style titleStyle = Table1.FindResource("ItemTitle") as Style;
            // The 1-based index of the current step once it is incremented below; it picks the
            // duration cell layout.
            int count = 0;

            // With null results, the rows stay empty and the ratio and recovery fields keep their
            // markup values.
            if (valsalvaManeuverResults == null)
            {
                return;
            }

            // Each step adds exactly one cell to the HeartRate, SBP, MAP, DBP and PulsePressure
            // rows, while its description and duration cells are conditional.
            foreach (ValsalvaManeuverStepResults valsalvaStepResults in valsalvaManeuverResults.ManeuverStepResults)
            {
                // White unless the description marks a delta step; this brush is used only for the
                // value cells, not the description or duration.
                SolidColorBrush color = new SolidColorBrush(Colors.White);

                // RowSpan 2 makes the description cell cover two table rows.
                TableCell descriptionCell = new TableCell()
                {
                    BorderThickness = new Thickness(1),
                    BorderBrush = new SolidColorBrush(Colors.White),
                    RowSpan = 2
                };

                TextBlock descriptionText = new TextBlock
                {
                    Text = valsalvaStepResults.Description,
                    Style = titleStyle,
                    TextAlignment = TextAlignment.Left,
                    Margin = margin,
                    TextWrapping = TextWrapping.Wrap,
                    HorizontalAlignment = HorizontalAlignment.Left,
                };

                BlockUIContainer blockUIDescriptionCell = new BlockUIContainer(descriptionText);

                // A case-insensitive substring match, so both "Delta 1" and "delta" shade the
                // step's value cells.
                if (descriptionText.Text.IndexOf("Delta", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    color = convertColor.ConvertFromString("#f2f2f2") as SolidColorBrush;
                }

                // An exact, case-sensitive comparison with the localized Phase2 label, so the
                // match follows the current language's text.
                if (descriptionText.Text == LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.Phase2"))
                {
                    descriptionCell.ColumnSpan = 2;
                }

                descriptionCell.Blocks.Add(blockUIDescriptionCell);

                // A step with an empty description gets no description cell, but count still
                // advances.
                if (!string.IsNullOrEmpty(valsalvaStepResults.Description))
                {
                    Description.Cells.Add(descriptionCell);
                }

                count++;

                TableCell cell = new TableCell()
                {
                    BorderThickness = thinBorder,
                    BorderBrush = blackBorder,
                };

                TimeSpan duration = valsalvaStepResults.CommonSingleValuesOfSignalManeuverStepResults.Duration;

                // Zero or negative durations print "-"; for example, 1 min 23.4 s prints as
                // "00:01:23.4".
                TextBlock durationText = new TextBlock
                {
                    Text = duration.TotalMilliseconds > 0 ? $"{duration:hh\\:mm\\:ss\\.f}" : "-",
                    Style = valueStyle
                };

                BlockUIContainer blockUIDurationCell = new BlockUIContainer(durationText);

                // The third step's duration spans two columns and the fourth step adds no duration
                // cell, so with four or more steps the Duration row has one cell fewer than the
                // value rows.
                if (count == 3)
                {
                    cell.ColumnSpan = 2;
                }

                cell.Blocks.Add(blockUIDurationCell);

                if (count != 4)
                {

                    Duration.Cells.Add(cell);
                }

                // The variable is reused for a fresh cell, and each value cell takes the step's
                // background.
                cell = new TableCell()
                {
                    BorderThickness = thinBorder,
                    BorderBrush = blackBorder,
                    Background = color
                };

                // Math.Round uses banker's rounding by default, so 72.5 gives 72 and 73.5 gives
                // 74; ToString formats with the current culture.
                TextBlock HRText = new TextBlock
                {
                    Text = double.IsNaN(valsalvaStepResults.CommonSingleValuesOfSignalManeuverStepResults.HR) ? "-" : Math.Round(valsalvaStepResults.CommonSingleValuesOfSignalManeuverStepResults.HR, 0).ToString(),
                    Style = valueStyle,
                    VerticalAlignment = VerticalAlignment.Center
                };

                BlockUIContainer blockUIHRCell = new BlockUIContainer(HRText);

                cell.Blocks.Add(blockUIHRCell);

                HeartRate.Cells.Add(cell);

                cell = new TableCell()
                {
                    BorderThickness = thinBorder,
                    BorderBrush = blackBorder,
                    Background = color
                };

                TextBlock SBPText = new TextBlock
                {
                    Text = double.IsNaN(valsalvaStepResults.CommonSingleValuesOfSignalManeuverStepResults.SBP) ? "-" : Math.Round(valsalvaStepResults.CommonSingleValuesOfSignalManeuverStepResults.SBP, 0).ToString(),
                    Style = valueStyle,
                };

                BlockUIContainer blockUISBPCell = new BlockUIContainer(SBPText);

                cell.Blocks.Add(blockUISBPCell);

                SBP.Cells.Add(cell);

                cell = new TableCell()
                {
                    BorderThickness = thinBorder,
                    BorderBrush = blackBorder,
                    Background = color
                };

                TextBlock MAPText = new TextBlock
                {
                    Text = double.IsNaN(valsalvaStepResults.CommonSingleValuesOfSignalManeuverStepResults.MAP) ? "-" : Math.Round(valsalvaStepResults.CommonSingleValuesOfSignalManeuverStepResults.MAP, 0).ToString(),
                    Style = valueStyle
                };

                BlockUIContainer blockUIMAPCell = new BlockUIContainer(MAPText);

                cell.Blocks.Add(blockUIMAPCell);

                MAP.Cells.Add(cell);

                cell = new TableCell
                {
                    BorderThickness = thinBorder,
                    BorderBrush = blackBorder,
                    Background = color
                };

                TextBlock DBPText = new TextBlock
                {
                    Text = double.IsNaN(valsalvaStepResults.CommonSingleValuesOfSignalManeuverStepResults.DBP) ? "-" : Math.Round(valsalvaStepResults.CommonSingleValuesOfSignalManeuverStepResults.DBP, 0).ToString(),
                    Style = valueStyle
                };

                BlockUIContainer blockUIDBPCell = new BlockUIContainer(DBPText);

                cell.Blocks.Add(blockUIDBPCell);

                DBP.Cells.Add(cell);

                cell = new TableCell()
                {
                    BorderThickness = thinBorder,
                    BorderBrush = blackBorder,
                    Background = color
                };

                // Pulse pressure is read from the step result itself, not from its common single
                // values like the other quantities.
                TextBlock PulsePressureText = new TextBlock
                {
                    Text = double.IsNaN(valsalvaStepResults.PulsePressure) ? "-" : Math.Round(valsalvaStepResults.PulsePressure, 0).ToString(),
                    Style = valueStyle
                };

                BlockUIContainer blockUIPPrCell = new BlockUIContainer(PulsePressureText);

                cell.Blocks.Add(blockUIPPrCell);

                PulsePressure.Cells.Add(cell);
            }

            // Rounded to two decimals, so 1.456 gives "1.46"; NaN shows "-".
            ValsalvaRatio.Text = double.IsNaN(valsalvaManeuverResults.ValsalvaRatio) ? "-" : Math.Round(valsalvaManeuverResults.ValsalvaRatio, 2).ToString();

            // Exactly zero counts as no recovery time and shows localized text instead of
            // "00:00:00.0".
            if (valsalvaManeuverResults.PressureRecoveryTime == TimeSpan.Zero)
            {
                PressureRecoveryTime.Text = LanguageStore.Instance.GetString("GATReport.ResultTable.Valsalva.NoPRT");
            }
            else
            {
                PressureRecoveryTime.Text = $"{valsalvaManeuverResults.PressureRecoveryTime:hh\\:mm\\:ss\\.f}";
            }
        }

        /// <summary>
        /// Appends seven unit lists, in the order SBP, MAP, DBP, heart rate, pulse pressure,
        /// duration and recovery time; callers reading by index depend on that order. A null list
        /// gets nothing and returns false.
        /// </summary>
        public static bool ValsalvaUnits(List<List<string>> list)
        {
            if (list != null)
            {
                list.Add(ViewSignalData.AbbreviationToUnits("SBP"));
                list.Add(ViewSignalData.AbbreviationToUnits("MAP"));
                list.Add(ViewSignalData.AbbreviationToUnits("DBP"));
                list.Add(ViewSignalData.AbbreviationToUnits("Heart rate (HR)"));
                list.Add(ViewSignalData.AbbreviationToUnits("Pulse pressure"));
                list.Add(ViewSignalData.AbbreviationToUnits("Duration"));
                list.Add(ViewSignalData.AbbreviationToUnits("Pressure recovery time"));

                return true;
            }

            return false;
        }
    }
}
