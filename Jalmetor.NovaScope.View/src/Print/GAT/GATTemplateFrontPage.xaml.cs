/*
 * Builds the printed front page of a GAT report: an optional logo, a table of performed maneuvers
 * with how often each was done, and a table of unit abbreviations. The data constructor reads the
 * per-maneuver counts from GATTemplateData and adds an overview row for every count above zero.
 * For those maneuvers, the matching results table appends its abbreviation/unit pairs to a shared
 * list. That list is merged so that every unit gets one row and every abbreviation appears once,
 * and the result is written to the units table. Finally the control is measured and arranged at
 * page size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Settings.LanguageStore;
using Path = System.IO.Path;

namespace Jalmetor.NovaScope.View.Print.GAT
{
    /// <summary>
    /// Interaction logic for GATTemplateFrontPage.xaml
    /// </summary>
    public sealed partial class GATTemplateFrontPage : UserControl
    {
        /// <summary>
        /// The logo is optional: it is loaded from CompanyLogo.png in the system directory only if
        /// that file exists; otherwise Source is left unchanged.
        /// </summary>
        public GATTemplateFrontPage()
        {
            this.InitializeComponent();
            var imageLoc = Path.Combine(FactorySettings.Instance.SystemDirectory, "CompanyLogo.png");
            if (File.Exists(imageLoc))
            {
                this.imCompanyLogo.Source = new BitmapImage(new Uri(imageLoc));
            }
        }

        /// <summary>
        /// templateData may be null. Each templateData?. comparison is then false, so no rows are
        /// added and the units table stays empty.
        /// </summary>
        public GATTemplateFrontPage(GATTemplateData templateData, Size pageSize, Rect writableRegion,
            bool hrvResultsTable)
            : this()
        {
            this.DataContext = templateData;

            // Each inner list is an [abbreviation, unit] pair; the results-table calls below
            // append pairs to this list.
            var abbreviations = new List<List<string>>();

            // Rows are added in this fixed order, which is the order they print in. It differs
            // from the order of the count properties in GATTemplateData.
            if (templateData?.NumberOfPerformedValsalvaManeuvers > 0)
            {
                this.AddPerformedManeuverLine(
                    LanguageStore.Instance.GetFormattedString("EGATManeuver." +
                                                              General.Enums.GAT.EGATManeuver.Valsalva),
                    templateData.NumberOfPerformedValsalvaManeuvers.ToString());
                ValsalvaResultsTable.ValsalvaUnits(abbreviations);
            }

            if (templateData?.NumberOfPerformedStandManeuvers > 0)
            {
                this.AddPerformedManeuverLine(
                    LanguageStore.Instance.GetFormattedString("EGATManeuver." +
                                                              General.Enums.GAT.EGATManeuver.StandTest),
                    templateData.NumberOfPerformedStandManeuvers.ToString());
                StandResultsTable.StandResultsUnits(abbreviations);
            }

            if (templateData?.NumberOfPerformedDeepBreathingManeuvers > 0)
            {
                this.AddPerformedManeuverLine(
                    LanguageStore.Instance.GetFormattedString("EGATManeuver." +
                                                              General.Enums.GAT.EGATManeuver.DeepBreathingTest),
                    templateData.NumberOfPerformedDeepBreathingManeuvers.ToString());
                DeepBreathingResultsTable.DeepBreathingResultsUnits(abbreviations);
            }

            if (templateData?.NumberOfPerformedTiltTableManeuvers > 0)
            {
                this.AddPerformedManeuverLine(
                    LanguageStore.Instance.GetFormattedString("EGATManeuver." +
                                                              General.Enums.GAT.EGATManeuver.TiltTableTest),
                    templateData.NumberOfPerformedTiltTableManeuvers.ToString());
                TiltTableResultsTable.TiltTableResultsUnits(abbreviations);
            }

            if (templateData?.NumberOfPerformedColdPressorManeuvers > 0)
            {
                this.AddPerformedManeuverLine(
                    LanguageStore.Instance.GetFormattedString("EGATManeuver." +
                                                              General.Enums.GAT.EGATManeuver.ColdPressorTest),
                    templateData.NumberOfPerformedColdPressorManeuvers.ToString());
                ColdPressorResultsTable.ColdPressorResultsUnits(abbreviations);
            }

            if (templateData?.NumberOfPerformedHandgripManeuvers > 0)
            {
                // Handgrip adds an overview row but contributes no unit abbreviations.
                this.AddPerformedManeuverLine(
                    LanguageStore.Instance.GetFormattedString("EGATManeuver." +
                                                              General.Enums.GAT.EGATManeuver.HandGripTest),
                    templateData.NumberOfPerformedHandgripManeuvers.ToString());
            }

            if (templateData?.NumberOfPerformedDrugsAdministrationManeuvers > 0)
            {
                this.AddPerformedManeuverLine(
                    LanguageStore.Instance.GetFormattedString("EGATManeuver." +
                                                              General.Enums.GAT.EGATManeuver.DrugsAdministrationTest),
                    templateData.NumberOfPerformedDrugsAdministrationManeuvers.ToString());
                DrugAdministrationResultsTable.DrugAdministrationResultsUnits(abbreviations);
            }

            if (templateData?.NumberOfPerformedCarotidSinusMassageManeuvers > 0)
            {
                this.AddPerformedManeuverLine(
                    LanguageStore.Instance.GetFormattedString("EGATManeuver." +
                                                              General.Enums.GAT.EGATManeuver.CarotidSinusMassageTest),
                    templateData.NumberOfPerformedCarotidSinusMassageManeuvers.ToString());
                SinusCarotidMassageResultsTable.SinusCarotidMassageResultsUnits(abbreviations);
            }

            if (abbreviations.Count > 0)
            {
                // HRV units are added only when some maneuver already contributed abbreviations
                // and hrvResultsTable is set. HRV alone never produces a units table.
                if (hrvResultsTable)
                {
                    HRVResultsTable.HRVResultsUnits(abbreviations);
                }

                this.AddabbreviationsAddList(abbreviations);
            }

            // Runs a layout pass with the page size and writable region, so element sizes are
            // computed without the control being shown in a window.
            this.Measure(pageSize);
            this.Arrange(writableRegion);
            this.UpdateLayout();
        }

        private void AddPerformedManeuverLine(string performedManeuver, string timesPerformed)
        {
            // Each call builds a new two-cell row: a bold, localized maneuver name and a centred
            // count, both with 0.5 black borders.
            var thicknessPerformedManeuver = new Thickness(0.5);
            var normalLineBrush = new SolidColorBrush(Colors.Black);
            // FindResource throws if ItemValue cannot be found; the as-cast gives null if the
            // resource is not a Style.
            var itemValueStyle = this.MainGrid.FindResource("ItemValue") as Style;

            var tableRow = new TableRow();

            var element = new TableCell
            {
                BorderThickness = thicknessPerformedManeuver,
                BorderBrush = normalLineBrush
            };

            var textBlock = new TextBlock
            {
                Text = performedManeuver
            };
            textBlock.Style = itemValueStyle;
            textBlock.FontWeight = FontWeights.Bold;

            var cell = new BlockUIContainer(textBlock);
            element.Blocks.Add(cell);
            tableRow.Cells.Add(element);

            /*Add times performed number*/
            element = new TableCell
            {
                BorderThickness = thicknessPerformedManeuver,
                BorderBrush = normalLineBrush
            };

            textBlock = new TextBlock
            {
                Text = timesPerformed
            };
            textBlock.Style = itemValueStyle;
            textBlock.HorizontalAlignment = HorizontalAlignment.Center;

            cell = new BlockUIContainer(textBlock);
            element.Blocks.Add(cell);
            tableRow.Cells.Add(element);

            // Appends to the first row group, so the table in XAML must declare at least one.
            this.PerformedTestOverviewTable.RowGroups[0].Rows.Add(tableRow);
        }

        /// <summary>
        /// Collapses entries that share a unit into one row. For example, ["SBP","mmHg"] followed
        /// by ["DBP","mmHg"] becomes ["SBP, DBP","mmHg"]. Units must be equal, and an abbreviation
        /// matches only a whole entry of the comma-separated list.
        /// </summary>
        private void AddabbreviationsAddList(List<List<string>> addabbreviationsList)
        {
            // The rows are the inner lists taken from the input, so merging edits the caller's
            // pair lists in place.
            var dictionaryWithoutDoubles = new List<List<string>>();
            foreach (var abbreviation in addabbreviationsList)
            {
                // This finds existing rows whose unit equals the new unit and whose abbreviation
                // list does not yet hold the new abbreviation.
                var match = dictionaryWithoutDoubles.Where(c =>
                    c[1] == abbreviation[1] && !c[0].Split(new[] { ", " }, StringSplitOptions.None).Contains(abbreviation[0]));
                // Walkthrough with [HR,bpm], [SBP,mmHg], [DBP,mmHg], [HR,bpm]: the first two pairs
                // are added and DBP merges into "SBP, DBP". The second HR finds no bpm row that
                // lacks it, so it is skipped as already present.
                if (match.Count() == 1)
                {
                    var al = match.First();
                    al[0] = al[0] + ", " + abbreviation[0];
                }
                else if (!dictionaryWithoutDoubles.Any(c => c[0].Split(new[] { ", " }, StringSplitOptions.None).Contains(abbreviation[0])))
                {
                    dictionaryWithoutDoubles.Add(abbreviation);
                }
            }

            // Rows print in the order in which their unit was first seen.
            foreach (var item in dictionaryWithoutDoubles)
            {
                this.AddabbreviationsLine(item[0], item[1]);
            }
        }

        private void AddabbreviationsLine(string abbreviations, string unit)
        {
            var thicknessAbbreviations = new Thickness(0.5);
            var normalLineBrush = new SolidColorBrush(Colors.Black);
            var itemValueStyle = this.MainGrid.FindResource("ItemValue") as Style;

            var tableRow = new TableRow();

            var element = new TableCell
            {
                BorderThickness = thicknessAbbreviations,
                BorderBrush = normalLineBrush
            };

            var textBlock = new TextBlock
            {
                Text = abbreviations
            };
            textBlock.Style = itemValueStyle;
            textBlock.FontWeight = FontWeights.Bold;
            // Merged abbreviation lists can be long, so this cell wraps its text.
            textBlock.TextWrapping = TextWrapping.WrapWithOverflow;

            var cell = new BlockUIContainer(textBlock);
            element.Blocks.Add(cell);
            tableRow.Cells.Add(element);

            /*Add units number*/
            element = new TableCell
            {
                BorderThickness = thicknessAbbreviations,
                BorderBrush = normalLineBrush
            };

            textBlock = new TextBlock
            {
                Text = unit
            };
            textBlock.Style = itemValueStyle;
            textBlock.HorizontalAlignment = HorizontalAlignment.Center;

            cell = new BlockUIContainer(textBlock);
            element.Blocks.Add(cell);
            tableRow.Cells.Add(element);

            // Goes to the first row group of the units table, not the maneuver overview table.
            this.PerformedTestUnits.RowGroups[0].Rows.Add(tableRow);
        }
    }
}
