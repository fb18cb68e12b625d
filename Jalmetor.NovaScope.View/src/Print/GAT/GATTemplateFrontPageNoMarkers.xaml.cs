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
using Jalmetor.NovaScope.General.Enums.GAT;

namespace Jalmetor.NovaScope.View.Print.GAT
{
    /// <summary>
    /// Interaction logic for GATTemplateFrontPageNoMarkers.xaml
    /// </summary>
    public partial class GATTemplateFrontPageNoMarkers : UserControl
    {

        /// <summary>
        /// Loads the optional logo from the system directory, so the page is still built when the
        /// file is absent and the image then stays empty.
        /// </summary>
        public GATTemplateFrontPageNoMarkers()
        {
            InitializeComponent();
            // There are situations where the printed report might not contain the markers with their corresponding modifiers.
            // In these cases, a Front Page without any marker information has to be used.
            // Here, we need to open the company logo directly as an image, since
            // we do not want to have any translation (like xmlns.../presentation) in here
            // in order to preserver the the 'Front-Pages' agnostic from the specific UserControl inheritance
            // and the specific namespaces and additional xml tags, otherwise, we could not be able to call
            // XamlServices.Save and construct a Table, TableRow and TableCell by hand
            var companyLogoFilepath = Path.Combine(FactorySettings.Instance.SystemDirectory, "CompanyLogo.png");

            if (File.Exists(companyLogoFilepath))
            {
                imCompanyLogo.Source = new BitmapImage(new Uri(companyLogoFilepath));
            }
        }

        /// <summary>
        /// Builds the whole page at construction time. A null templateData adds no rows, because
        /// every "?. &gt; 0" test is then false, and the page is still laid out.
        /// </summary>
        public GATTemplateFrontPageNoMarkers(GATTemplateData templateData, Size pageSize, Rect writableRegion, bool hrvResultsTable) 
            : this()
        {
            this.DataContext = templateData;

            // list to which the other ResultsTables append the units in order to work with unique units only
            var addabbreviationsList = new List<List<string>>();

            // Add performed Maneuvers information and possible ResultsTables 
            if (templateData?.NumberOfPerformedValsalvaManeuvers > 0)
            {
                // Each manoeuvre performed at least once adds one row to the overview table. It
                // also appends its unit pairs to the shared list, in the fixed order of these
                // blocks.
                AddPerformedManeuverLine(
                    LanguageStore.Instance.GetFormattedString($"EGATManeuver.{EGATManeuver.Valsalva}"), 
                    templateData.NumberOfPerformedValsalvaManeuvers.ToString());
                ValsalvaResultsTable.ValsalvaUnits(addabbreviationsList);
            }

            if (templateData?.NumberOfPerformedStandManeuvers > 0)
            {
                AddPerformedManeuverLine(
                    LanguageStore.Instance.GetFormattedString($"EGATManeuver.{EGATManeuver.StandTest}"), 
                    templateData.NumberOfPerformedStandManeuvers.ToString());
                StandResultsTable.StandResultsUnits(addabbreviationsList);
            }

            if (templateData?.NumberOfPerformedDeepBreathingManeuvers > 0)
            {
                AddPerformedManeuverLine(
                    LanguageStore.Instance.GetFormattedString($"EGATManeuver.{EGATManeuver.DeepBreathingTest}"), 
                    templateData.NumberOfPerformedDeepBreathingManeuvers.ToString());
                DeepBreathingResultsTable.DeepBreathingResultsUnits(addabbreviationsList);
            }

            if (templateData?.NumberOfPerformedTiltTableManeuvers > 0)
            {
                AddPerformedManeuverLine(
                    LanguageStore.Instance.GetFormattedString($"EGATManeuver.{EGATManeuver.TiltTableTest}"), 
                    templateData.NumberOfPerformedTiltTableManeuvers.ToString());
                // The tilt table block calls TiltTableResultsUnits on TiltTableResultsTable,
                // so its legend entries come from whatever that method appends.
                TiltTableResultsTable.TiltTableResultsUnits(addabbreviationsList);
            }

            if (templateData?.NumberOfPerformedColdPressorManeuvers > 0)
            {
                AddPerformedManeuverLine(
                    LanguageStore.Instance.GetFormattedString($"EGATManeuver.{EGATManeuver.ColdPressorTest}"),
                    templateData.NumberOfPerformedColdPressorManeuvers.ToString());
                ColdPressorResultsTable.ColdPressorResultsUnits(addabbreviationsList);
            }

            if (templateData?.NumberOfPerformedHandgripManeuvers > 0)
            {
                // Handgrip adds an overview row but contributes no entries to the abbreviation
                // list.
                AddPerformedManeuverLine(
                    LanguageStore.Instance.GetFormattedString($"EGATManeuver.{EGATManeuver.HandGripTest}"),
                    templateData.NumberOfPerformedHandgripManeuvers.ToString());
            }

            if (templateData?.NumberOfPerformedDrugsAdministrationManeuvers > 0)
            {
                AddPerformedManeuverLine(
                    LanguageStore.Instance.GetFormattedString($"EGATManeuver.{EGATManeuver.DrugsAdministrationTest}"),
                    templateData.NumberOfPerformedDrugsAdministrationManeuvers.ToString());
                DrugAdministrationResultsTable.DrugAdministrationResultsUnits(addabbreviationsList);
            }

            if (templateData?.NumberOfPerformedCarotidSinusMassageManeuvers > 0)
            {
                AddPerformedManeuverLine(
                    LanguageStore.Instance.GetFormattedString($"EGATManeuver.{EGATManeuver.CarotidSinusMassageTest}"), 
                    templateData.NumberOfPerformedCarotidSinusMassageManeuvers.ToString());
                SinusCarotidMassageResultsTable.SinusCarotidMassageResultsUnits(addabbreviationsList);
            }

            // The legend is built only when at least one results table added units. HRV units
            // alone never produce a legend.
            if (addabbreviationsList.Count > 0)
            {
                if (hrvResultsTable)
                {
                    // HRV units are appended last, so they merge into rows created by the
                    // manoeuvre units that came before them.
                    HRVResultsTable.HRVResultsUnits(addabbreviationsList);
                }
                AddabbreviationsAddList(addabbreviationsList);
            }

            // Measure, then Arrange, then UpdateLayout must run in this order so the control has
            // its final size inside the printable region before it is printed.
            Measure(pageSize);
            Arrange(writableRegion);
            UpdateLayout();
        }

        /// <summary>
        ///     Adds the performed maneuvers lines to the PerformedTestOverview Table on the frontpage.
        /// </summary>
        /// <param name="performedManeuver">A string indicating that a particular maneuver was performed</param>
        /// <param name="timesPerformed">A string indicating how often a particular maneuver was performed</param>
        private void AddPerformedManeuverLine(string performedManeuver , string timesPerformed)
        {
            var cellThickness = new Thickness(0.5);
            var cellColor = new SolidColorBrush(Colors.Black);
            var itemValueStyle = MainGrid.FindResource("ItemValue") as Style;

            var tableRow = new TableRow();
            var tableCell = new TableCell { BorderThickness = cellThickness, BorderBrush = cellColor };

            var textblock1 = new TextBlock { Text = performedManeuver };
            textblock1.Style = itemValueStyle;
            textblock1.FontWeight = FontWeights.Bold;
            var blockUIContainer = new BlockUIContainer(textblock1);
            tableCell.Blocks.Add(blockUIContainer);
            tableRow.Cells.Add(tableCell);

            tableCell = new TableCell { BorderThickness = cellThickness, BorderBrush = cellColor };
            var textblock2 = new TextBlock { Text = timesPerformed};
            textblock2.Style = itemValueStyle;
            textblock2.HorizontalAlignment = HorizontalAlignment.Center;
            blockUIContainer = new BlockUIContainer(textblock2);
            tableCell.Blocks.Add(blockUIContainer);
            tableRow.Cells.Add(tableCell);

            // Assumes the table has at least one row group. The XAML declares exactly one, so
            // RowGroups[0] is that group.
            PerformedTestOverviewTable.RowGroups[0].Rows.Add(tableRow);
        }

        /// <summary>
        ///     Adds the unique abbreviations and units lines to the PerformedTestUnits Table on the frontpage.
        /// </summary>
        /// <param name="addabbreviationsList">All abbreviations that appear in the ResultsTables</param>
        private void AddabbreviationsAddList(List<List<string>> addabbreviationsList)
        {
            // Each entry is treated as [abbreviation, unit]. Entries sharing a unit are merged
            // into one row, e.g. ["HR","bpm"] then ["PR","bpm"] gives one row "HR, PR" | "bpm".
            var addabbreviationsListCopy = new List<List<string>>();
            foreach (var abbreviation in addabbreviationsList) 
            {
                // Units must be equal, and an abbreviation matches only a whole entry of the
                // comma-separated list.
                var duplicateUnits = addabbreviationsListCopy.Where(c => c[1] == abbreviation[1] && !c[0].Split(new[] { ", " }, StringSplitOptions.None).Contains(abbreviation[0]));
                // The merge happens only when exactly one existing row matches. With two or more
                // matches the entry falls through to the add-if-new check instead.
                if (duplicateUnits.Count() == 1)
                {
                    var duplicateUnit = duplicateUnits.First();
                    // This alters the caller's inner list in place, since the copy holds the same
                    // list objects as the input.
                    duplicateUnit[0] += ", " + abbreviation[0];
                }
                else if(!addabbreviationsListCopy.Any(c => c[0].Split(new[] { ", " }, StringSplitOptions.None).Contains(abbreviation[0])))
                {
                    // An abbreviation already present in some row is skipped, so repeated tables
                    // add nothing twice.
                    addabbreviationsListCopy.Add(abbreviation);
                }
            }
            foreach (var abbreviation in addabbreviationsListCopy)
            {
                AddabbreviationsLine(abbreviation[0], abbreviation[1]);
            }
        }

        private void AddabbreviationsLine(string abbreviations, string unit)
        {
            var cellThickness = new Thickness(0.5);
            var cellColor = new SolidColorBrush(Colors.Black);
            var itemValueStyle = MainGrid.FindResource("ItemValue") as Style;

            var tableRow = new TableRow();
            var tableCell = new TableCell { BorderThickness = cellThickness, BorderBrush = cellColor };
            var textblock1 = new TextBlock { Text = abbreviations };
            textblock1.Style = itemValueStyle;
            textblock1.FontWeight = FontWeights.Bold;
            // Merged abbreviation lists can grow long, so they wrap within the cell instead of
            // widening the column.
            textblock1.TextWrapping = TextWrapping.WrapWithOverflow;
            var blockUIContainer = new BlockUIContainer(textblock1);
            tableCell.Blocks.Add(blockUIContainer);
            tableRow.Cells.Add(tableCell);

            tableCell = new TableCell { BorderThickness = cellThickness, BorderBrush = cellColor };
            var textblock2 = new TextBlock { Text = unit };
            textblock2.Style = itemValueStyle;
            textblock2.HorizontalAlignment = HorizontalAlignment.Center;
            blockUIContainer = new BlockUIContainer(textblock2);
            tableCell.Blocks.Add(blockUIContainer);
            tableRow.Cells.Add(tableCell);

            PerformedTestUnits.RowGroups[0].Rows.Add(tableRow);
        }
    }
}
