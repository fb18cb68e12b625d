/*
 * Builds the front page of a printed GAT report as a WPF control. The data constructor adds one
 * row per performed maneuver type to the overview table, in a fixed order. It also gathers
 * abbreviation and unit pairs from the matching results tables into one shared list. After all
 * maneuvers are processed, that list is merged so each unit gets a single row in the units table.
 * Only then is the control measured and arranged to the page.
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
using Jalmetor.NovaScope.General.Enums.GAT;
using Jalmetor.NovaScope.Settings.LanguageStore;

namespace Jalmetor.NovaScope.View.Print.GAT
{
    /// <summary>
    /// Interaction logic for GATTemplateFrontPageNoRemarks.xaml
    /// </summary>
    public partial class GATTemplateFrontPageNoRemarks : UserControl
    {
        /// <summary>
        /// Every other constructor chains here, so XAML initialization and the optional logo always
        /// come first.
        /// </summary>
        public GATTemplateFrontPageNoRemarks()
        {
            InitializeComponent();
            // The logo is optional: when the file is missing the image keeps whatever the XAML
            // gives it, and no error is raised.
            string privatePath = Path.Combine(FactorySettings.Instance.SystemDirectory, "CompanyLogo.png");
            if (File.Exists(privatePath))
            {
                imCompanyLogo.Source = new BitmapImage(new Uri(privatePath));
            }
        }

        /// <summary>
        /// With a null templateData, each lifted comparison such as null &gt; 0 is false, so no
        /// rows or units are added, but layout still runs.
        /// </summary>
        public GATTemplateFrontPageNoRemarks(GATTemplateData templateData, Size pageSize, Rect writableRegion, bool hrvResultsTable)
            : this()
        {
            DataContext = templateData;
            // Shared collector, filled in place by the results tables; entries are later read as
            // index 0 = abbreviation and index 1 = unit.
            var addabbreviationsList = new List<List<string>> ();
            if (templateData?.NumberOfPerformedValsalvaManeuvers > 0)
            {
                AddPerformedManeuverLine(LanguageStore.Instance.GetFormattedString("EGATManeuver." + EGATManeuver.Valsalva), templateData.NumberOfPerformedValsalvaManeuvers.ToString());
                ValsalvaResultsTable.ValsalvaUnits(addabbreviationsList);
            }

            if (templateData?.NumberOfPerformedStandManeuvers > 0)
            {
                AddPerformedManeuverLine(LanguageStore.Instance.GetFormattedString("EGATManeuver." + EGATManeuver.StandTest), templateData.NumberOfPerformedStandManeuvers.ToString());
                StandResultsTable.StandResultsUnits(addabbreviationsList);
            }

            if (templateData?.NumberOfPerformedDeepBreathingManeuvers > 0)
            {
                AddPerformedManeuverLine(LanguageStore.Instance.GetFormattedString("EGATManeuver." + EGATManeuver.DeepBreathingTest), templateData.NumberOfPerformedDeepBreathingManeuvers.ToString());
                DeepBreathingResultsTable.DeepBreathingResultsUnits(addabbreviationsList);
            }

            if (templateData?.NumberOfPerformedTiltTableManeuvers > 0)
            {
                AddPerformedManeuverLine(LanguageStore.Instance.GetFormattedString("EGATManeuver." + EGATManeuver.TiltTableTest), templateData.NumberOfPerformedTiltTableManeuvers.ToString());
                TiltTableResultsTable.TiltTableResultsUnits(addabbreviationsList);
            }

            if (templateData?.NumberOfPerformedColdPressorManeuvers > 0)
            {
                AddPerformedManeuverLine(LanguageStore.Instance.GetFormattedString("EGATManeuver." + EGATManeuver.ColdPressorTest), templateData.NumberOfPerformedColdPressorManeuvers.ToString());
                ColdPressorResultsTable.ColdPressorResultsUnits(addabbreviationsList);
            }

            // Handgrip adds an overview row but contributes no units to the collector.
            if (templateData?.NumberOfPerformedHandgripManeuvers > 0)
            {
                AddPerformedManeuverLine(LanguageStore.Instance.GetFormattedString("EGATManeuver." + EGATManeuver.HandGripTest), templateData.NumberOfPerformedHandgripManeuvers.ToString());
            }

            if (templateData?.NumberOfPerformedDrugsAdministrationManeuvers > 0)
            {
                AddPerformedManeuverLine(LanguageStore.Instance.GetFormattedString("EGATManeuver." + EGATManeuver.DrugsAdministrationTest), templateData.NumberOfPerformedDrugsAdministrationManeuvers.ToString());
                DrugAdministrationResultsTable.DrugAdministrationResultsUnits(addabbreviationsList);
            }

            if (templateData?.NumberOfPerformedCarotidSinusMassageManeuvers > 0)
            {
                AddPerformedManeuverLine(LanguageStore.Instance.GetFormattedString("EGATManeuver." + EGATManeuver.CarotidSinusMassageTest), templateData.NumberOfPerformedCarotidSinusMassageManeuvers.ToString());
                SinusCarotidMassageResultsTable.SinusCarotidMassageResultsUnits(addabbreviationsList);
            }

            // HRV units are only added when at least one maneuver contributed units and
            // hrvResultsTable is set, and they come after all maneuver units.
            if (addabbreviationsList.Count > 0)
            {
                if (hrvResultsTable)
                {
                    HRVResultsTable.HRVResultsUnits(addabbreviationsList);
                }
                AddabbreviationsAddList(addabbreviationsList);
            }

            // A control that is never shown is not laid out on its own. Measure to the page size,
            // then arrange into the writable region, so it has its final size before it is used.
            Measure(pageSize);
            Arrange(writableRegion);
            UpdateLayout();
        }

        /// <summary>
        /// Appends one bordered two-cell row to the first row group of PerformedTestOverviewTable:
        /// the maneuver name in bold, then the count centered.
        /// </summary>
        private void AddPerformedManeuverLine(string performedManeuver, string timesPerformed)
        {
            var tableCellBorderThickness = new Thickness(0.5);
            var tableCellBorderBrush = new SolidColorBrush(Colors.Black);
            // FindResource throws if "ItemValue" cannot be found from MainGrid upward, so that
            // style must exist in the XAML.
            var itemValueStyle = MainGrid.FindResource("ItemValue") as Style;

            var row = new TableRow();
            var trialcell = new TableCell
            {
                BorderThickness = tableCellBorderThickness,
                BorderBrush = tableCellBorderBrush
            };

            var trial = new TextBlock { Text = performedManeuver };
            trial.Style = itemValueStyle;
            trial.FontWeight = FontWeights.Bold;

            var trialbuic = new BlockUIContainer(trial);
            trialcell.Blocks.Add(trialbuic);
            row.Cells.Add(trialcell);

            trialcell = new TableCell
            {
                BorderThickness = tableCellBorderThickness,
                BorderBrush = tableCellBorderBrush
            };

            var trial1 = new TextBlock { Text = timesPerformed };
            trial1.Style = itemValueStyle;
            trial1.HorizontalAlignment = HorizontalAlignment.Center;

            trialbuic = new BlockUIContainer(trial1);
            trialcell.Blocks.Add(trialbuic);
            row.Cells.Add(trialcell);
            // Requires the XAML table to define at least one row group.
            PerformedTestOverviewTable.RowGroups[0].Rows.Add(row);
        }

        /// <summary>
        /// Merges abbreviation/unit pairs into one row per unit, keeping the order in which units
        /// first appear. A new entry is only added when no entry has its unit, so each unit has at
        /// most one entry and the count below is 0 or 1. Example: (HR,bpm), (RR,ms), (HRmax,bpm),
        /// (HR,bpm) gives "HR, HRmax" for bpm and "RR" for ms. The second HR is dropped because the
        /// bpm entry already lists it.
        /// </summary>
        private void AddabbreviationsAddList(List<List<string>> addabbreviationsList)
        {
            var abbreviationList = new List<List<string>>();
            foreach (var abbreviation in addabbreviationsList)
            {
                // Units must be equal, and an abbreviation matches only a whole entry of the
                // comma-separated list.
                var removeduplicates = from c in abbreviationList where c[1] == abbreviation[1] && !c[0].Split(new[] { ", " }, StringSplitOptions.None).Contains(abbreviation[0]) select c;
                // Count 1 means the unit already has a row without this abbreviation, so it is
                // appended. Count 0 means either the unit is new, or the abbreviation is already
                // present and is skipped by the check below.
                if (removeduplicates.Count() == 1)
                {
                    List<string> contentList = removeduplicates.First();
                    // The stored entry is the same inner list object that came from the input, so
                    // this edits the caller's list in place.
                    contentList[0] = contentList[0] + ", " + abbreviation[0];
                }
                else if (!abbreviationList.Any(c => c[0].Split(new[] { ", " }, StringSplitOptions.None).Contains(abbreviation[0])))
                {
                    abbreviationList.Add(abbreviation);
                }
            }
            // Rows are written only after merging, so each unit appears once.
            foreach (var c in abbreviationList)
            {
                AddabbreviationsLine(c[0], c[1]);
            }
        }

        /// <summary>
        /// Same layout as the maneuver rows but targets PerformedTestUnits. The abbreviation text
        /// wraps, because merged lists can grow long.
        /// </summary>
        private void AddabbreviationsLine(string abbreviations, string unit)
        {
            var tableCellBorderThickness = new Thickness(0.5);
            var tableCellBorderBrush = new SolidColorBrush(Colors.Black);
            var itemValueStyle = MainGrid.FindResource("ItemValue") as Style;

            var row = new TableRow();
            var trialcell = new TableCell
            {
                BorderThickness = tableCellBorderThickness,
                BorderBrush = tableCellBorderBrush
            };

            var trial = new TextBlock { Text = abbreviations };
            trial.Style = itemValueStyle;
            trial.FontWeight = FontWeights.Bold;
            trial.TextWrapping = TextWrapping.WrapWithOverflow;

            var trialbuic = new BlockUIContainer(trial);
            trialcell.Blocks.Add(trialbuic);
            row.Cells.Add(trialcell);

            trialcell = new TableCell
            {
                BorderThickness = tableCellBorderThickness,
                BorderBrush = tableCellBorderBrush
            };

            var trial1 = new TextBlock { Text = unit };
            trial1.Style = itemValueStyle;
            trial1.HorizontalAlignment = HorizontalAlignment.Center;

            trialbuic = new BlockUIContainer(trial1);
            trialcell.Blocks.Add(trialbuic);
            row.Cells.Add(trialcell);
            PerformedTestUnits.RowGroups[0].Rows.Add(row);
        }
    }
}
