/*
 * Builds a printable table of tilt-table maneuver results, showing up to six consecutive maneuver
 * steps starting at a given index. The constructor first adds one wide title column and one
 * narrower column per shown step. It then fills each result row named in the markup (description,
 * duration, and average, max and min of HR, SBP, MAP and DBP) with one cell per step, in step
 * order. Steps whose description contains "Delta" get a light gray background on their signal
 * value cells. A static helper appends the unit lists for the shown signals to a caller's list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Jalmetor.NovaScope.Model.GAT.Results;
using Jalmetor.NovaScope.Settings.Helpers;

namespace Jalmetor.NovaScope.View.Print.GAT
{
    public partial class TiltTableResultsTable : UserControl
    {
        /// <summary>
        /// The caller chooses indexToStartWith; each instance shows steps indexToStartWith through
        /// indexToStartWith + 5, clamped to the last step. A longer maneuver therefore needs
        /// several instances with start indexes 0, 6, 12 and so on.
        /// </summary>
        public TiltTableResultsTable(TiltTableManeuverResults tiltTableManeuverResults, int indexToStartWith)
        {
            InitializeComponent();
            
            // Value cells get a thin 0.5 border. The 2-unit thickness is used only as the
            // description text margin.
            Thickness reducedThickness = new Thickness(0.5);
            Thickness keepDefaultThickness = new Thickness(2);
            SolidColorBrush blackBrush = new SolidColorBrush(Colors.Black);
            BrushConverter b = new BrushConverter();
            // Star widths are relative, so the title column gets twice the share of each step
            // column. With three steps the four columns split the width 2:1:1:1.
            GridLength iGridLength = new GridLength(2, GridUnitType.Star);
            GridLength reducedColumnWidth = new GridLength(1, GridUnitType.Star);
            
            // The window is clamped to the list end. Example: start 6 with 9 steps gives 11, which
            // is clamped to 8, so steps 6, 7 and 8 are shown.
            int lastStepIndex = indexToStartWith + 5;
            if (lastStepIndex >= tiltTableManeuverResults.ManeuverStepResults.Count)
            {
                lastStepIndex = tiltTableManeuverResults.ManeuverStepResults.Count - 1;
            }
            // Add the title column and one column per maneuver step
            for (int i = indexToStartWith; i <= lastStepIndex + 1; i++)
            {
                if (i == indexToStartWith)
                {
                    ResultTable.Columns.Add(new TableColumn() { Width = iGridLength });
                }
                else
                {
                    ResultTable.Columns.Add(new TableColumn() { Width = reducedColumnWidth });
                }
            }


            // Set style of the ItemValue cells
            Style styleItemValue = ResultTable.FindResource("ItemValue") as Style;
            // FindResource throws if the key is missing. The as cast yields null if the resource
            // is not a Style, and the text blocks then keep their default look.
            Style styleItemTitle = ResultTable.FindResource("ItemTitle") as Style;

            // Add the maneuver step data to the table
            for (int i = indexToStartWith; i <= lastStepIndex; i++)
            {
                // Define ResultsData per maneuver step
                TiltTableManeuverStepResults tiltTableManeuverStepResult =
                    (TiltTableManeuverStepResults) tiltTableManeuverResults.ManeuverStepResults[i];

                // Add new cell for description
                TableCell cell = new TableCell()
                {
                    BorderThickness = new Thickness(1.0),
                    BorderBrush = new SolidColorBrush(Colors.White),
                    RowSpan = 2
                };
                TextBlock textblockDescription = new TextBlock()
                {
                    Text = tiltTableManeuverStepResult.Description,
                    TextAlignment = TextAlignment.Left
                };
                textblockDescription.Style = styleItemTitle;
                textblockDescription.Margin = keepDefaultThickness;
                textblockDescription.TextWrapping = TextWrapping.Wrap;
                textblockDescription.HorizontalAlignment = HorizontalAlignment.Left;

                BlockUIContainer parentDescription = new BlockUIContainer(textblockDescription);

                // The match ignores case, so "delta HR" and "Delta" both select #f2f2f2. Any other
                // description gives white. The brush is used only by the signal value cells, not
                // by the duration cell.
                SolidColorBrush valueCellBackground = textblockDescription.Text.IndexOf("Delta", StringComparison.OrdinalIgnoreCase) >= 0 ?
                    b.ConvertFromString("#f2f2f2") as SolidColorBrush : new SolidColorBrush(Colors.White);
                // Add cell for description to table
                cell.Blocks.Add(parentDescription);
                // Each row receives cells in the same step order, so the nth cell added to any row
                // lines up with the same step and column.
                Description.Cells.Add(cell);

                // Add cell for duration
                cell = new TableCell() { BorderThickness = reducedThickness, BorderBrush = blackBrush };
                TimeSpan duration = tiltTableManeuverStepResult.CommonMultipleValuesOfSignalManeuverStepResults.Duration;
                TextBlock textBlockDuration = new TextBlock()
                    { Text = duration.TotalMilliseconds > 0 ? $"{duration:hh\\:mm\\:ss\\.f}" : "-" };
                textBlockDuration.Style = styleItemValue;
                BlockUIContainer parentDuration = new BlockUIContainer(textBlockDuration);
                cell.Blocks.Add(parentDuration);
                Duration.Cells.Add(cell);
                
                
                // Add cell for HR Avg
                cell = new TableCell() { BorderThickness = reducedThickness, BorderBrush = blackBrush, Background = valueCellBackground};
                TextBlock textBlockHRAvg = new TextBlock()
                    { Text = Math.Round(tiltTableManeuverStepResult.CommonMultipleValuesOfSignalManeuverStepResults.HR.Average, 0).ToString() };
                textBlockHRAvg.Style = styleItemValue;
                BlockUIContainer parentHRAvg = new BlockUIContainer(textBlockHRAvg);
                cell.Blocks.Add(parentHRAvg);
                HRAverage.Cells.Add(cell);

                // Add cell for HR Max
                cell = new TableCell() { BorderThickness = reducedThickness, BorderBrush = blackBrush, Background = valueCellBackground};
                TextBlock textBlockHRMax = new TextBlock()
                    { Text = Math.Round(tiltTableManeuverStepResult.CommonMultipleValuesOfSignalManeuverStepResults.HR.Max, 0).ToString() };
                textBlockHRMax.Style = styleItemValue;
                BlockUIContainer parentHRMax = new BlockUIContainer(textBlockHRMax);
                cell.Blocks.Add(parentHRMax);
                HRMax.Cells.Add(cell);
                
                // Add cell for HR Min
                cell = new TableCell() { BorderThickness = reducedThickness, BorderBrush = blackBrush, Background = valueCellBackground};
                TextBlock textBlockHRMin = new TextBlock()
                    { Text = Math.Round(tiltTableManeuverStepResult.CommonMultipleValuesOfSignalManeuverStepResults.HR.Min, 0).ToString() };
                textBlockHRMin.Style = styleItemValue;
                BlockUIContainer parentHRMin = new BlockUIContainer(textBlockHRMin);
                cell.Blocks.Add(parentHRMin);
                HRMin.Cells.Add(cell);

                
                
                // Add cell for SBP Avg
                cell = new TableCell() { BorderThickness = reducedThickness, BorderBrush = blackBrush, Background = valueCellBackground};
                // SBP values are rounded to whole numbers in the same way as HR. Each value goes
                // to the row named for that signal and statistic.
                TextBlock textBlockSBPAvg = new TextBlock() { Text = Math.Round(tiltTableManeuverStepResult.CommonMultipleValuesOfSignalManeuverStepResults.SBP.Average, 0).ToString() };
                textBlockSBPAvg.Style = styleItemValue;
                BlockUIContainer parentSBPAvg = new BlockUIContainer(textBlockSBPAvg);
                cell.Blocks.Add(parentSBPAvg);
                SBPAverage.Cells.Add(cell);
                
                // Add cell for SBP Max
                cell = new TableCell() { BorderThickness = reducedThickness, BorderBrush = blackBrush, Background = valueCellBackground};
                TextBlock textBlockSBPMax = new TextBlock() { Text = Math.Round(tiltTableManeuverStepResult.CommonMultipleValuesOfSignalManeuverStepResults.SBP.Max, 0).ToString() };
                textBlockSBPMax.Style = styleItemValue;
                BlockUIContainer parentSBPMax = new BlockUIContainer(textBlockSBPMax);
                cell.Blocks.Add(parentSBPMax);
                SBPMax.Cells.Add(cell);
                
                // Add cell for SBP Min
                cell = new TableCell() { BorderThickness = reducedThickness, BorderBrush = blackBrush, Background = valueCellBackground};
                TextBlock textBlockSBPMin = new TextBlock() { Text = Math.Round(tiltTableManeuverStepResult.CommonMultipleValuesOfSignalManeuverStepResults.SBP.Min, 0).ToString() };
                textBlockSBPMin.Style = styleItemValue;
                BlockUIContainer parentSBPMin = new BlockUIContainer(textBlockSBPMin);
                cell.Blocks.Add(parentSBPMin);
                SBPMin.Cells.Add(cell);


                // Add cell for MAP Avg
                cell = new TableCell() { BorderThickness = reducedThickness, BorderBrush = blackBrush, Background = valueCellBackground};
                TextBlock textBlockMAPAvg = new TextBlock()
                    { Text = Math.Round(tiltTableManeuverStepResult.CommonMultipleValuesOfSignalManeuverStepResults.MAP.Average, 0).ToString() };
                textBlockMAPAvg.Style = styleItemValue;
                BlockUIContainer parentMAPAvg = new BlockUIContainer(textBlockMAPAvg);
                cell.Blocks.Add(parentMAPAvg);
                MAPAverage.Cells.Add(cell);
                
                // Add cell for MAP Max
                cell = new TableCell() { BorderThickness = reducedThickness, BorderBrush = blackBrush, Background = valueCellBackground};
                TextBlock textBlockMAPMax = new TextBlock()
                    { Text = Math.Round(tiltTableManeuverStepResult.CommonMultipleValuesOfSignalManeuverStepResults.MAP.Max, 0).ToString() };
                textBlockMAPMax.Style = styleItemValue;
                BlockUIContainer parentMAPMax = new BlockUIContainer(textBlockMAPMax);
                cell.Blocks.Add(parentMAPMax);
                MAPMax.Cells.Add(cell);
                
                // Add cell for MAP Min
                cell = new TableCell() { BorderThickness = reducedThickness, BorderBrush = blackBrush, Background = valueCellBackground};
                TextBlock textBlockMAPMin = new TextBlock()
                    { Text = Math.Round(tiltTableManeuverStepResult.CommonMultipleValuesOfSignalManeuverStepResults.MAP.Min, 0).ToString() };
                textBlockMAPMin.Style = styleItemValue;
                BlockUIContainer parentMAPMin = new BlockUIContainer(textBlockMAPMin);
                cell.Blocks.Add(parentMAPMin);
                MAPMin.Cells.Add(cell);


                // Add cell for DBP Avg
                cell = new TableCell() { BorderThickness = reducedThickness, BorderBrush = blackBrush, Background = valueCellBackground};
                TextBlock textBlockDBPAvg = new TextBlock() { Text = Math.Round(tiltTableManeuverStepResult.CommonMultipleValuesOfSignalManeuverStepResults.DBP.Average, 0).ToString() };
                textBlockDBPAvg.Style = styleItemValue;
                BlockUIContainer parentDBPAvg = new BlockUIContainer(textBlockDBPAvg);
                cell.Blocks.Add(parentDBPAvg);
                DBPAverage.Cells.Add(cell);
                
                // Add cell for DBP Max
                cell = new TableCell() { BorderThickness = reducedThickness, BorderBrush = blackBrush, Background = valueCellBackground};
                TextBlock textBlockDBPMax = new TextBlock() { Text = Math.Round(tiltTableManeuverStepResult.CommonMultipleValuesOfSignalManeuverStepResults.DBP.Max, 0).ToString() };
                textBlockDBPMax.Style = styleItemValue;
                BlockUIContainer parentDBPMax = new BlockUIContainer(textBlockDBPMax);
                cell.Blocks.Add(parentDBPMax);
                DBPMax.Cells.Add(cell);
                
                // Add cell for DBP Min
                cell = new TableCell() { BorderThickness = reducedThickness, BorderBrush = blackBrush, Background = valueCellBackground};
                TextBlock textBlockDBPMin = new TextBlock() { Text = Math.Round(tiltTableManeuverStepResult.CommonMultipleValuesOfSignalManeuverStepResults.DBP.Min, 0).ToString() };
                textBlockDBPMin.Style = styleItemValue;
                BlockUIContainer parentDBPMin = new BlockUIContainer(textBlockDBPMin);
                cell.Blocks.Add(parentDBPMin);
                DBPMin.Cells.Add(cell); 
            }
        }
        
        /// <summary>
        /// Appends the unit lists for SBP, MAP, DBP, heart rate and duration, in that order, so the
        /// caller can match them by position. A null list adds nothing and still returns true.
        /// </summary>
        public static bool TiltTableResultsUnits(List<List<string>> list)
        {
            // The null-conditional call skips both the Add and the AbbreviationToUnits call when
            // list is null.
            list?.Add(ViewSignalData.AbbreviationToUnits("SBP"));
            list?.Add(ViewSignalData.AbbreviationToUnits("MAP"));
            list?.Add(ViewSignalData.AbbreviationToUnits("DBP"));
            list?.Add(ViewSignalData.AbbreviationToUnits("Heart rate (HR)"));
            list?.Add(ViewSignalData.AbbreviationToUnits("Duration"));
            
            // No path returns false, so callers cannot use the result to tell whether anything was
            // added.
            return true;
        } 
    }
}
