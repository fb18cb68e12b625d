/*
 * Fills a printable stand-test results table from a StandManeuverResults object, creating every
 * FlowDocument cell in code once the XAML layout has loaded. The rows named in XAML
 * (DescriptionAt, HRWithin, SBPNadir, RR15 and so on) are table rows. Each maneuver step or
 * segment appends one cell to every row of its section, so each step becomes a column. Steps
 * tagged At fill the first section, and Within and Delta steps share a second section where
 * repeated values are suppressed. The baseline step alone feeds the nadir timing section and the
 * heart-rate parameter section, and a static helper supplies the unit lists for the report legend.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Jalmetor.NovaScope.Settings.Helpers;
using Jalmetor.NovaScope.General.Enums.GAT;
using Jalmetor.NovaScope.Model.GAT.Results;
using Jalmetor.NovaScope.Settings.LanguageStore;

namespace Jalmetor.NovaScope.View.Print.GAT
{
    /// <summary>
    /// Interaction logic for StandResultsTable.xaml
    /// </summary>
    public partial class StandResultsTable
    {
        /// <summary>
        /// All filling happens here, in one pass over the steps. Cells are appended in the order
        /// the steps appear in ManeuverStepResults, so that order sets the column order on the
        /// page. Each row of a section gets one cell per step, which keeps the columns aligned.
        /// Adding a cell to one row but not to the others would shift every later column of that
        /// row against its header.
        /// </summary>
        public StandResultsTable(StandManeuverResults standManeuverResults)
        {
            // Must run before anything else, because the named rows and ResultsTableAt with its
            // style resources exist only after the XAML is loaded.
            InitializeComponent();

            // Becomes true whenever any HR, SBP, MAP or DBP value in the Within and Delta section
            // is replaced by a placeholder, not only HR. It is never reset, so a single
            // replacement anywhere decides, at the end, that GraphSubLine is shown.
            bool hrIsEqual = false;
            // Thin black border for value cells. The 2-unit thickness below is used as the margin
            // around description text, not as a border.
            var thickness = new Thickness(0.5);
            var thickness2 = new Thickness(2);
            var bColor = new SolidColorBrush(Colors.Black);
            var converter = new BrushConverter();
            // FindResource throws if a key cannot be resolved. The as cast gives null if the
            // resource found is not a Style.
            var styleValue = this.ResultsTableAt.FindResource("ItemValue") as Style;
            var styleDescription = this.ResultsTableAt.FindResource("ItemTitle") as Style;
            // The baseline step is the first step whose description contains the localized
            // Baseline text, so the match depends on the current language and on descriptions
            // being produced in that same language. When ManeuverStepResults is null, result is
            // null as well.
            var result = standManeuverResults.ManeuverStepResults?.FirstOrDefault(x => x.Description.Contains(LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.Baseline")));
            var standResult = ((StandManeuverStepResults)result);
            // lastWithinStep and lastDeltaStep keep a separate history for each kind. previous is
            // set at the start of each Within or Delta iteration to the matching one.
            StandManeuverStepResults? lastWithinStep = null, lastDeltaStep = null, previous = null;

            // Without a baseline step the constructor returns before any cell is added, so the
            // whole table stays empty even when At, Within or Delta steps exist.
            if (standResult == null)
            {
                return;
            }

            //---- Stand ----
            foreach (StandManeuverStepResults t in standManeuverResults.ManeuverStepResults ?? new List<ManeuverStepResults>())
            {
                // foreach casts each element to StandManeuverStepResults. A step whose
                // StandManeuver is neither At, Within nor Delta matches no case and adds no cell.
                switch (t.StandManeuver)
                {
                    // At steps are printed as they are, with no comparison against earlier steps
                    // and no bold rule.
                    case EStandManeuverTable.At:
                        {
                            TableCell cell0 = new TableCell()
                            {
                                BorderThickness = new Thickness(1),
                                BorderBrush = new SolidColorBrush(Colors.White),
                                RowSpan = 1,
                            };

                            var descriptionSpan = new TextBlock()
                            {
                                Text = t.Description,
                                TextAlignment = TextAlignment.Left,
                            };
                            descriptionSpan.Style = styleDescription;
                            descriptionSpan.Margin = thickness2;
                            descriptionSpan.TextWrapping = TextWrapping.Wrap;
                            descriptionSpan.HorizontalAlignment = HorizontalAlignment.Left;
                            var block0 = new BlockUIContainer(descriptionSpan);
                            // A description containing "Delta" in any letter case, such as "HR
                            // delta", gives the four value cells a light grey #f2f2f2 background,
                            // and every other step gets white. The description and duration cells
                            // are not shaded either way.
                            var deltaColorStand = descriptionSpan.Text.IndexOf("Delta", StringComparison.OrdinalIgnoreCase) >= 0 ? converter.ConvertFromString("#f2f2f2") as SolidColorBrush : new SolidColorBrush(Colors.White);

                            cell0.Blocks.Add(block0);
                            DescriptionAt.Cells.Add(cell0);

                            TableCell cell1 = new TableCell()
                            {
                                BorderThickness = thickness,
                                BorderBrush = bColor
                            };

                            // Durations print as minutes, seconds and tenths. For example, 65.25 s
                            // gives "01:05.2", because the f specifier cuts off the remaining
                            // digits instead of rounding. A zero or negative duration prints "-".
                            var duration = t.CommonSingleValuesOfSignalManeuverStepResults.Duration;
                            var durationItem = new TextBlock()
                            {
                                Text = duration.TotalMilliseconds > 0 ? $"{duration:mm\\:ss\\.f}" : "-"
                            };
                            durationItem.Style = styleValue;
                            block0 = new BlockUIContainer(durationItem);

                            cell1.Blocks.Add(block0);
                            DurationAt.Cells.Add(cell1);

                            TableCell cell2 = new TableCell()
                            {
                                BorderThickness = thickness,
                                BorderBrush = bColor,
                                Background = deltaColorStand
                            };
                            // The HR, SBP, MAP and DBP rows of the first table are always printed
                            // in full. Repeated values are only replaced in the Within and
                            // Delta table.
                            var hr = new TextBlock()
                            {
                                Text = Math.Round(t.CommonSingleValuesOfSignalManeuverStepResults.HR, 0).ToString()
                            };
                            hr.Style = styleValue;
                            block0 = new BlockUIContainer(hr);

                            cell2.Blocks.Add(block0);
                            HRAt.Cells.Add(cell2);

                            TableCell cell3 = new TableCell()
                            {
                                BorderThickness = thickness,
                                BorderBrush = bColor,
                                Background = deltaColorStand
                            };

                            var sbp = new TextBlock()
                            {
                                Text = Math.Round(t.CommonSingleValuesOfSignalManeuverStepResults.SBP, 0).ToString(),
                            };
                            sbp.Style = styleValue;
                            block0 = new BlockUIContainer(sbp);

                            cell3.Blocks.Add(block0);
                            SBPAt.Cells.Add(cell3);

                            TableCell cell4 = new TableCell()
                            {
                                BorderThickness = thickness,
                                BorderBrush = bColor,
                                Background = deltaColorStand
                            };

                            var map = new TextBlock()
                            {
                                Text = Math.Round(t.CommonSingleValuesOfSignalManeuverStepResults.MAP, 0).ToString(),
                            };
                            map.Style = styleValue;
                            block0 = new BlockUIContainer(map);

                            cell4.Blocks.Add(block0);
                            MAPAt.Cells.Add(cell4);

                            TableCell cell5 = new TableCell()
                            {
                                BorderThickness = thickness,
                                BorderBrush = bColor,
                                Background = deltaColorStand
                            };

                            var dbp = new TextBlock()
                            {
                                Text = Math.Round(t.CommonSingleValuesOfSignalManeuverStepResults.DBP, 0).ToString(),
                            };
                            dbp.Style = styleValue;
                            block0 = new BlockUIContainer(dbp);

                            cell5.Blocks.Add(block0);
                            DBPAt.Cells.Add(cell5);

                            break;
                        }
                    // Within and Delta steps go into the same rows, so the two kinds interleave as
                    // columns in sequence order within the second section.
                    case EStandManeuverTable.Within:
                    case EStandManeuverTable.Delta:
                        {
                            // previous is the last step of the same kind seen so far: Within
                            // is compared with Within, and Delta with
                            // Delta. For the first step of a kind it is null, so every
                            // value is printed.
                            if (t.StandManeuver == EStandManeuverTable.Within) previous = lastWithinStep;
                            if (t.StandManeuver == EStandManeuverTable.Delta) previous = lastDeltaStep;

                            //Description1
                            TableCell cell0 = new TableCell()
                            {
                                BorderThickness = new Thickness(1),
                                BorderBrush = new SolidColorBrush(Colors.White),
                                RowSpan = 1,
                            };


                            // Same description styling as in the At section, so labels line up
                            // across both tables.
                            var descriptionSpan = new TextBlock()
                            {
                                Text = t.Description,
                                TextAlignment = TextAlignment.Left,
                            };
                            descriptionSpan.Style = styleDescription;
                            descriptionSpan.Margin = thickness2;
                            descriptionSpan.TextWrapping = TextWrapping.Wrap;
                            descriptionSpan.HorizontalAlignment = HorizontalAlignment.Left;
                            var block0 = new BlockUIContainer(descriptionSpan);
                            // Same shading rule as the At section. Within steps whose description
                            // mentions Delta would be shaded too, because the rule looks at the
                            // text and not at the kind.
                            var deltaColorWithin = descriptionSpan.Text.IndexOf("Delta", StringComparison.OrdinalIgnoreCase) >= 0 ? converter.ConvertFromString("#f2f2f2") as SolidColorBrush : new SolidColorBrush(Colors.White);

                            cell0.Blocks.Add(block0);
                            DescriptionWithin.Cells.Add(cell0);


                            //DurationWithin
                            TableCell cell1 = new TableCell()
                            {
                                BorderThickness = thickness,
                                BorderBrush = bColor
                            };

                            // Duration is always printed in full; only the four vital values are
                            // checked for repeats.
                            var duration = t.CommonSingleValuesOfSignalManeuverStepResults.Duration;
                            var durationItem = new TextBlock()
                            {
                                Text = duration.TotalMilliseconds > 0 ? $"{duration:mm\\:ss\\.f}" : "-"
                            };
                            durationItem.Style = styleValue;
                            block0 = new BlockUIContainer(durationItem);

                            cell1.Blocks.Add(block0);
                            DurationWithin.Cells.Add(cell1);

                            TableCell cell2 = new TableCell()
                            {
                                BorderThickness = thickness,
                                BorderBrush = bColor,
                                Background = deltaColorWithin
                            };

                            // A value equal to the one in the previous step of the same kind is
                            // not repeated. Within shows "*" instead, and Delta
                            // shows an empty cell. The comparison uses the exact unrounded
                            // doubles, so 72.4 and 72.0 both print "72" but still count as
                            // different.
                            var hr = TextBlockEmpty(t.StandManeuver, styleValue);
                            // With no earlier step of this kind, the left side is null, and null
                            // never equals a double, so the value prints. NaN never equals itself
                            // either, so a NaN value is always printed, as "NaN", and never
                            // replaced.
                            if (!(previous?.CommonSingleValuesOfSignalManeuverStepResults?.HR == t.CommonSingleValuesOfSignalManeuverStepResults.HR))
                            {
                                hr = new TextBlock()
                                {
                                    Text = Math.Round(t.CommonSingleValuesOfSignalManeuverStepResults.HR, 0).ToString(),
                                };
                                hr.Style = styleValue;

                                // A heart rate above 120 is printed bold, but only in Within
                                // columns and only when the value is printed rather than replaced.
                                if (t.CommonSingleValuesOfSignalManeuverStepResults.HR > 120 && t.StandManeuver == EStandManeuverTable.Within)
                                    hr.FontWeight = FontWeights.Bold;
                            }
                            else
                            {
                                // The placeholder from TextBlockEmpty stays in the cell in this
                                // branch, and the flag records that at least one value on the page
                                // was suppressed.
                                hrIsEqual = true;
                            }
                            block0 = new BlockUIContainer(hr);

                            cell2.Blocks.Add(block0);
                            HRWithin.Cells.Add(cell2);


                            TableCell cell3 = new TableCell()
                            {
                                BorderThickness = thickness,
                                BorderBrush = bColor,
                                Background = deltaColorWithin
                            };

                            // SBP follows the same replacement rule as HR, without any bold rule.
                            // It compares only with the previous step of the same kind, not with
                            // the previous column on the page.
                            var sbp = TextBlockEmpty(t.StandManeuver, styleValue);
                            if (!(previous?.CommonSingleValuesOfSignalManeuverStepResults?.SBP == t.CommonSingleValuesOfSignalManeuverStepResults.SBP))
                            {
                                sbp = new TextBlock()
                                {
                                    Text = Math.Round(t.CommonSingleValuesOfSignalManeuverStepResults.SBP, 0).ToString(),
                                };
                                sbp.Style = styleValue;
                            }
                            else
                            {
                                // The same flag is set for SBP, MAP and DBP, despite its HR name.
                                hrIsEqual = true;
                            }
                            block0 = new BlockUIContainer(sbp);

                            cell3.Blocks.Add(block0);
                            SBPWithin.Cells.Add(cell3);


                            TableCell cell4 = new TableCell()
                            {
                                BorderThickness = thickness,
                                BorderBrush = bColor,
                                Background = deltaColorWithin
                            };

                            // A Delta MAP repeated from the last Delta step shows as an empty cell
                            // here, while the same repeat in a Within step shows "*".
                            var map = TextBlockEmpty(t.StandManeuver, styleValue);
                            if (!(previous?.CommonSingleValuesOfSignalManeuverStepResults?.MAP == t.CommonSingleValuesOfSignalManeuverStepResults.MAP))
                            {
                                map = new TextBlock()
                                {
                                    Text = Math.Round(t.CommonSingleValuesOfSignalManeuverStepResults.MAP, 0).ToString(),
                                };
                                map.Style = styleValue;
                            }
                            else
                            {
                                hrIsEqual = true;
                            }
                            block0 = new BlockUIContainer(map);

                            cell4.Blocks.Add(block0);
                            MAPWithin.Cells.Add(cell4);

                            TableCell cell5 = new TableCell()
                            {
                                BorderThickness = thickness,
                                BorderBrush = bColor,
                                Background = deltaColorWithin
                            };

                            // DBP is compared like the other three. Each value is judged on its
                            // own, so one column can mix printed numbers and placeholders.
                            var dbp = TextBlockEmpty(t.StandManeuver, styleValue);
                            if (!(previous?.CommonSingleValuesOfSignalManeuverStepResults?.DBP == t.CommonSingleValuesOfSignalManeuverStepResults.DBP))
                            {
                                dbp = new TextBlock()
                                {
                                    Text = Math.Round(t.CommonSingleValuesOfSignalManeuverStepResults.DBP, 0).ToString(),
                                };
                                dbp.Style = styleValue;
                            }
                            else
                            {
                                hrIsEqual = true;
                            }

                            block0 = new BlockUIContainer(dbp);

                            cell5.Blocks.Add(block0);
                            DBPWithin.Cells.Add(cell5);

                            // The history is updated only after all cells for this step are built.
                            // Updating it earlier would make the step compare with itself and
                            // replace every value.
                            if (t.StandManeuver == EStandManeuverTable.Within) lastWithinStep = t;
                            if (t.StandManeuver == EStandManeuverTable.Delta) lastDeltaStep = t;
                            break;
                        }
                }
            }

            //---- NADIR ----
            //Nadir and Baseline SBP,MAP,DBP
            if (standResult.NadirAndBaselineSbp != null)
            {
                TableCell cellNadir0 = new TableCell()
                {
                    BorderThickness = new Thickness(1),
                    BorderBrush = new SolidColorBrush(Colors.White),
                    RowSpan = 1,
                };


                var segmentDescription = new TextBlock()
                {
                    Text = LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.StandTest.ToNadir"),
                    TextAlignment = TextAlignment.Left,
                };
                segmentDescription.Style = styleDescription;
                segmentDescription.Margin = thickness2;
                segmentDescription.TextWrapping = TextWrapping.Wrap;
                segmentDescription.HorizontalAlignment = HorizontalAlignment.Left;
                BlockUIContainer block0 = new BlockUIContainer(segmentDescription);
                // Shading comes from the localized ToNadir label. Both nadir columns use this
                // brush, except the ToBase SBP cell, which is built without a background.
                var deltaColorNadir = segmentDescription.Text.IndexOf("Delta", StringComparison.OrdinalIgnoreCase) >= 0 ? converter.ConvertFromString("#f2f2f2") as SolidColorBrush : new SolidColorBrush(Colors.White);

                cellNadir0.Blocks.Add(block0);
                DescriptionNadir.Cells.Add(cellNadir0);

                TableCell cellNadir1 = new TableCell()
                {
                    BorderThickness = thickness,
                    BorderBrush = bColor,
                    Background = deltaColorNadir
                };

                // The cast to long applies to Item1 alone, before the multiplication, and the
                // product counts TimeSpan ticks. For example, Item1 = 150000 gives 150,000,000
                // ticks, which is 15 s and prints "00:15.0".
                var durationSBP = new TimeSpan((long)standResult.NadirAndBaselineSbp.Item1 * 1000);
                var durationItemSBP = new TextBlock()
                {
                    Text = durationSBP.TotalMilliseconds > 0 ? $"{durationSBP:mm\\:ss\\.f}" : "-"
                };
                durationItemSBP.Style = styleValue;
                block0 = new BlockUIContainer(durationItemSBP);

                cellNadir1.Blocks.Add(block0);
                // Note that the SBP duration goes into the SBPNadir row, and so on for MAP and
                // DBP. DescriptionNadir holds only the two column labels.
                SBPNadir.Cells.Add(cellNadir1);

                TableCell cellNadir2 = new TableCell()
                {
                    BorderThickness = thickness,
                    BorderBrush = bColor,
                    Background = deltaColorNadir
                };

                // A missing MAP pair becomes 0 ticks and therefore prints "-", and not 00:00.0.
                var durationMAP = new TimeSpan((long)(standResult.NadirAndBaselineMap?.Item1 ?? 0) * 1000);
                var durationItemMAP = new TextBlock()
                {
                    Text = durationMAP.TotalMilliseconds > 0 ? $"{durationMAP:mm\\:ss\\.f}" : "-"
                };
                durationItemMAP.Style = styleValue;
                block0 = new BlockUIContainer(durationItemMAP);

                cellNadir2.Blocks.Add(block0);
                MAPNadir.Cells.Add(cellNadir2);

                TableCell cellNadir3 = new TableCell()
                {
                    BorderThickness = thickness,
                    BorderBrush = bColor,
                    Background = deltaColorNadir
                };

                // The same conversion is used for DBP. A missing DBP pair prints "-" in both
                // columns.
                var durationDBP = new TimeSpan((long)(standResult.NadirAndBaselineDbp?.Item1 ?? 0) * 1000);
                var durationItemDBP = new TextBlock()
                {
                    Text = durationDBP.TotalMilliseconds > 0 ? $"{durationDBP:mm\\:ss\\.f}" : "-"
                };
                durationItemDBP.Style = styleValue;
                block0 = new BlockUIContainer(durationItemDBP);

                cellNadir3.Blocks.Add(block0);
                DBPNadir.Cells.Add(cellNadir3);

                // The second column's cells must be added after all first-column cells, row by
                // row, so that index 1 in every row belongs to the ToBase segment.
                TableCell cellNadir4 = new TableCell()
                {
                    BorderThickness = new Thickness(1),
                    BorderBrush = new SolidColorBrush(Colors.White),
                    RowSpan = 1,
                };


                var segmentDescription1 = new TextBlock()
                {
                    Text = LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.StandTest.ToBase"),
                    TextAlignment = TextAlignment.Left,
                };
                segmentDescription1.Style = styleDescription;
                segmentDescription1.Margin = thickness2;
                segmentDescription1.TextWrapping = TextWrapping.Wrap;
                segmentDescription1.HorizontalAlignment = HorizontalAlignment.Left;
                // block0 is reused. cellNadir4 receives the label block before block0 is
                // reassigned to the SBP duration, so adding cellNadir4 to DescriptionNadir
                // afterwards still shows the label, and the new block ends up in cellNadir5.
                block0 = new BlockUIContainer(segmentDescription1);

                cellNadir4.Blocks.Add(block0);
                // The same tick conversion as the first column, using the Item2 values for the
                // ToBase segment.
                var durationSBP1 = new TimeSpan((long)(standResult.NadirAndBaselineSbp.Item2) * 1000);
                var durationItemSBP1 = new TextBlock()
                {
                    Text = durationSBP1.TotalMilliseconds > 0 ? $"{durationSBP1:mm\\:ss\\.f}" : "-"
                };
                durationItemSBP1.Style = styleValue;
                block0 = new BlockUIContainer(durationItemSBP1);
                DescriptionNadir.Cells.Add(cellNadir4);

                TableCell cellNadir5 = new TableCell()
                {
                    BorderThickness = thickness,
                    BorderBrush = bColor
                };
                cellNadir5.Blocks.Add(block0);
                SBPNadir.Cells.Add(cellNadir5);


                TableCell cellNadir6 = new TableCell()
                {
                    BorderThickness = thickness,
                    BorderBrush = bColor,
                    Background = deltaColorNadir
                };
                // The second MAP value, falling back to 0 ticks and "-" when the pair is missing.
                var durationMAP1 = new TimeSpan((long)(standResult.NadirAndBaselineMap?.Item2 ?? 0) * 1000);
                var durationItemMAP1 = new TextBlock()
                {
                    Text = durationMAP1.TotalMilliseconds > 0 ? $"{durationMAP1:mm\\:ss\\.f}" : "-"
                };
                durationItemMAP1.Style = styleValue;
                block0 = new BlockUIContainer(durationItemMAP1);

                cellNadir6.Blocks.Add(block0);
                MAPNadir.Cells.Add(cellNadir6);

                TableCell cellNadir7 = new TableCell()
                {
                    BorderThickness = thickness,
                    BorderBrush = bColor,
                    Background = deltaColorNadir
                };
                // The second DBP value. With this cell, each nadir row has exactly two cells.
                var durationDBP1 = new TimeSpan((long)(standResult.NadirAndBaselineDbp?.Item2 ?? 0) * 1000);
                var durationItemDBP1 = new TextBlock()
                {
                    Text = durationDBP1.TotalMilliseconds > 0 ? $"{durationDBP1:mm\\:ss\\.f}" : "-"
                };
                durationItemDBP1.Style = styleValue;
                block0 = new BlockUIContainer(durationItemDBP1);

                cellNadir7.Blocks.Add(block0);
                DBPNadir.Cells.Add(cellNadir7);
            }

            //---- Heart rate ----
            //RR
            if (!standResult.RrAt15ThBeat.Equals(double.NaN))
            {
                TableCell cell6 = new TableCell()
                {
                    BorderThickness = new Thickness(1),
                    BorderBrush = new SolidColorBrush(Colors.White),
                    RowSpan = 1,

                };

                var descriptionItemHR = new TextBlock()
                {
                    Text = LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.StandTest.HRParameters"),
                    TextAlignment = TextAlignment.Left,
                };
                descriptionItemHR.Style = styleDescription;
                descriptionItemHR.Margin = thickness2;
                descriptionItemHR.TextWrapping = TextWrapping.Wrap;
                descriptionItemHR.HorizontalAlignment = HorizontalAlignment.Left;
                BlockUIContainer block0 = new BlockUIContainer(descriptionItemHR);
                // The label comes from the language store. The grey shading applies only if the
                // translated text happens to contain "Delta".
                var deltaColorHrParameters = descriptionItemHR.Text.IndexOf("Delta", StringComparison.OrdinalIgnoreCase) >= 0 ? converter.ConvertFromString("#f2f2f2") as SolidColorBrush : new SolidColorBrush(Colors.White);

                cell6.Blocks.Add(block0);
                DescriptionHR.Cells.Add(cell6);
                TableCell cell7 = new TableCell()
                {
                    BorderThickness = thickness,
                    BorderBrush = bColor,
                    Background = deltaColorHrParameters
                };

                // RR values are rounded half to even, like the vital values. For example, 812.5
                // prints "812".
                var itemHr15 = new TextBlock()
                {
                    Text = Math.Round(standResult.RrAt15ThBeat, 0).ToString(),
                };
                itemHr15.Style = styleValue;
                block0 = new BlockUIContainer(itemHr15);

                cell7.Blocks.Add(block0);
                RR15.Cells.Add(cell7);

                TableCell cell8 = new TableCell()
                {
                    BorderThickness = thickness,
                    BorderBrush = bColor,
                    Background = deltaColorHrParameters
                };

                var itemHr30 = new TextBlock()
                {
                    Text = Math.Round(standResult.RrAt30ThBeat, 0).ToString(),
                };
                itemHr30.Style = styleValue;
                block0 = new BlockUIContainer(itemHr30);

                cell8.Blocks.Add(block0);
                RR30.Cells.Add(cell8);

                TableCell cell9 = new TableCell()
                {
                    BorderThickness = thickness,
                    BorderBrush = bColor,
                    Background = deltaColorHrParameters
                };
                var ratio = new TextBlock()
                {
                    Text = string.Format("{0:N2}", standResult.Ratio),
                };
                ratio.Style = styleValue;
                block0 = new BlockUIContainer(ratio);

                cell9.Blocks.Add(block0);
                Ratio.Cells.Add(cell9);

                TableCell cell10 = new TableCell()
                {
                    BorderThickness = thickness,
                    BorderBrush = bColor,
                    Background = deltaColorHrParameters
                };
                // HrMaxMin and Hrr are rounded to whole numbers in the same way as the RR values.
                var hrminmaxItem = new TextBlock()
                {
                    Text = Math.Round(standResult.HrMaxMin, 0).ToString()
                };
                hrminmaxItem.Style = styleValue;
                block0 = new BlockUIContainer(hrminmaxItem);

                cell10.Blocks.Add(block0);
                HRMINMAX.Cells.Add(cell10);

                TableCell cell11 = new TableCell()
                {
                    BorderThickness = thickness,
                    BorderBrush = bColor,
                    Background = deltaColorHrParameters
                };
                var hrrItem = new TextBlock()
                {
                    Text = Math.Round(standResult.Hrr, 0).ToString()
                };
                hrrItem.Style = styleValue;
                block0 = new BlockUIContainer(hrrItem);

                cell11.Blocks.Add(block0);
                HRR.Cells.Add(cell11);
            }
            // Hidden, rather than Collapsed, keeps the line's layout space when no value was
            // replaced, so the page layout does not move. The flag covers only the Within and
            // Delta section.
            this.GraphSubLine.Visibility = hrIsEqual ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Lists needed to print at the 'Legend' of results report
        /// </summary>
        /// <param name="list"> list to be filled </param>
        /// <returns></returns>
        public static bool StandResultsUnits(List<List<string>> list)
        {
            // Appends seven unit lists in a fixed order: SBP, MAP, DBP, heart rate, pulse
            // pressure, duration and RR interval. With a null list nothing is added, and the
            // method still returns true, so the return value never signals failure.
            list?.Add(ViewSignalData.AbbreviationToUnits("SBP"));
            list?.Add(ViewSignalData.AbbreviationToUnits("MAP"));
            list?.Add(ViewSignalData.AbbreviationToUnits("DBP"));
            list?.Add(ViewSignalData.AbbreviationToUnits("Heart rate (HR)"));
            list?.Add(ViewSignalData.AbbreviationToUnits("Pulse pressure"));
            list?.Add(ViewSignalData.AbbreviationToUnits("Duration"));
            list?.Add(ViewSignalData.AbbreviationToUnits("RR-interval"));
            return true;
        }

        /// <summary>
        /// return text block with '*' if StandManeuver is Within
        /// </summary>
        /// <param name="stepResultStandManeuver"></param>
        /// <param name="style"></param>
        /// <returns></returns>
        private static TextBlock TextBlockEmpty(EStandManeuverTable stepResultStandManeuver, Style style)
        {
            // Any value other than Within, Delta included, gets empty text, so a repeated Delta
            // value looks like a blank cell. Applying the value style keeps the placeholder
            // aligned and sized like printed numbers.
            TextBlock textBlock = new TextBlock()
            {
                Text = stepResultStandManeuver == EStandManeuverTable.Within ? "*" : string.Empty
            };
            textBlock.Style = style;
            return textBlock;
        }
    }
}
