/*
 * Builds the printed report for an autonomic function measurement as a sequence of WPF pages.
 * First comes an optional front page. Next, for each maneuver type with more than one visible
 * occurrence, a summary table page. Then, for each remaining visible maneuver, a results page, an
 * optional graphs-only page and a markers/HRV page. Last come waveform pages that step through the
 * configured print ranges. GetPage picks the next page from mutable state rather than from the
 * page number: the maneuvers' IsWholeManeuverPrinted flags, a few "next page" booleans, the drug
 * step index and the range cursor. Pages must therefore be requested once each, in ascending
 * order, and Dispose resets the maneuver flags before a reprint. PageCount predicts the same
 * sequence with counting rules that must stay in step with the page builders.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model;
using Jalmetor.NovaScope.Model.GAT;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.Gat;
using Jalmetor.NovaScope.Settings.Helpers;
using Jalmetor.NovaScope.View.Print.GAT;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums.GAT;
using Jalmetor.NovaScope.ViewModel.Views;

namespace Jalmetor.NovaScope.View.Print;

/// <summary>
/// Stateful paginator, so one instance serves one pass through the document; calling GetPage again
/// for an earlier number does not reproduce that page.
/// </summary>
public sealed class GATMeasurementPaginator : CustomPaginator
{
    #region Constants

    /// <summary>
    /// Fraction of a page treated as "nothing left". A range that overruns a page boundary by less
    /// than 1% of unitsPerPage does not start another page, both in PageCount and when advancing
    /// the range cursor.
    /// </summary>
    private const double MinPageRangeFactor = 0.01;

    #endregion

    #region Fields

    private readonly EcgMelrotorSettings ecgMelrotorSettings;
    private readonly FourGraphsForReportSettings fourGraphsForReportSettings;
    /// <summary>
    /// Waveform print ranges read from the Range elements of the page settings, printed in list
    /// order after all maneuver pages.
    /// </summary>
    private readonly List<PrintRange> ranges = new();
    private readonly TrendGraphSettings trendGraphSettings;
    private readonly ViewMeasurement viewMeasurement;
    private readonly WaveformGraphSettings waveformGraphSettings;

    /// <summary>
    /// Index into ranges of the range the next waveform page comes from; moves on once a range is
    /// exhausted.
    /// </summary>
    private int currentRange;
    /// <summary>
    /// Zero-based page within the current range; multiplied by unitsPerPage to find the start of
    /// the next page's window.
    /// </summary>
    private int currentRangePage;
    /// <summary>
    /// Index of the next drug administration step whose extra table goes on a page. It is 0 when no
    /// maneuver is part-way through, then 5, then grows by 4 (or 8 when a page holds two tables).
    /// It is shared by summary and results pages and is reset to 0 when a maneuver's tables are
    /// done.
    /// </summary>
    private int drugAdministrationStepIndex;
    private UserControl? frontPage;
    private TemplateData? templateDataFrequencyGraph;
    private GATTemplateData? templateDataFrontPage;
    /// <summary>
    /// Last waveform page built; its DataContext is cleared before the next one replaces it.
    /// </summary>
    private TemplateGraphPage? graphPage;

    /// <summary>
    /// Paper speed handed to the waveform page template; overwritten by the MmPerSec attribute,
    /// default 25.
    /// </summary>
    private double mmPerSec = 25;
    /// <summary>
    /// Only ever cleared here, after an average HRV table page is produced; while it is true,
    /// summary requests are served by that page instead.
    /// </summary>
    private bool printAverageHrvTableOnSeperatePage;
    private bool printFrontPage;
    /// <summary>
    /// Set by a results page whose graphs did not fit, so the next GetPage call produces a
    /// graphs-only page for the same maneuver.
    /// </summary>
    private bool printGraphsOnSeperatePage;
    private bool printHrvGraphs;
    private bool printMarkers;
    /// <summary>
    /// Set once a maneuver's results and graphs are out, so the next GetPage call produces its
    /// markers/HRV page, which finishes the maneuver.
    /// </summary>
    private bool printMarkersHrv;
    private bool printRecordingMarkers;
    private TemplateData? templateDataGraphPage;
    private TemplateData? templateDataHRandPressureGraph;
    /// <summary>
    /// Width of one waveform page in range units. A value of 0 or less makes IsPageCountValid false
    /// and PageCount 0.
    /// </summary>
    private double unitsPerPage;

    #endregion

    #region Constructors

    /// <summary>
    /// Stores the settings objects and page size, then reads the print options and ranges from the
    /// XML element.
    /// </summary>
    public GATMeasurementPaginator(
        Size pageSize, 
        ViewMeasurement viewMeasurement, 
        WaveformGraphSettings waveformGraphSettings, 
        TrendGraphSettings trendGraphSettings, 
        FourGraphsForReportSettings fourGraphsForReportSettings,
        EcgMelrotorSettings ecgMelrotorSettings, 
        XElement pageSettings)  
    {
        this.waveformGraphSettings = waveformGraphSettings;
        this.trendGraphSettings = trendGraphSettings;
        this.fourGraphsForReportSettings = fourGraphsForReportSettings;
        this.ecgMelrotorSettings = ecgMelrotorSettings;
        PageSize = pageSize;
        this.viewMeasurement = viewMeasurement;
        // Throws before ParseSettings, so the fields read from the XML are only ever set from a
        // non-null element.
        if (pageSettings == null)
        {
            throw new NullReferenceException("pageSettings");
        }

        ParseSettings(pageSettings);
    }

    #endregion

    #region Properties

    /// <summary>
    /// Signal drawing width of the graph control built most recently, either a waveform page or a
    /// maneuver graph; it is 0 until a graph has been drawn.
    /// </summary>
    public double SignalPartOfGraph { get; private set; } = 0.0;
    /// <summary>
    /// False when there is no range, when unitsPerPage is not positive or when any range has a
    /// negative width. Any one of these makes PageCount 0, even if there are maneuvers to print.
    /// </summary>
    public override bool IsPageCountValid
    {
        get
        {
            if (ranges.Count == 0)
            {
                return false;
            }

            if (unitsPerPage <= 0)
            {
                return false;
            }

            foreach (PrintRange range in ranges)
            {
                if (range.Width < 0)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Recomputed on every read from the current visible maneuvers and ranges, and read again by
    /// each page builder for its TotalPages. It mirrors the sequence GetPage produces: front page,
    /// then per-type maneuver pages, then waveform pages.
    /// </summary>
    public override int PageCount
    {
        get
        {
            if (!IsPageCountValid || viewMeasurement.ActiveMeasurement?.AllExecutedManeuvers == null)
            {
                return 0;
            }

            // The front page counts only when enabled by the PrintFrontPage setting.
            var result = printFrontPage ? 1 : 0;
            // Only visible, non-null maneuvers count, grouped by type in the same way GetPage
            // groups them.
            var executedResponseToCarotidSinusMassage = viewMeasurement.ActiveMeasurement.AllExecutedManeuvers.ExecutedManeuvers.Where(x => x != null && x.Name == EGATManeuver.CarotidSinusMassageTest && x.HideManeuver == false).ToList();
            var executedResponseToTiltTable = viewMeasurement.ActiveMeasurement.AllExecutedManeuvers.ExecutedManeuvers.Where(x => x != null && x.Name == EGATManeuver.TiltTableTest && x.HideManeuver == false).ToList();
            var executedResponseToDrugAdministration = viewMeasurement.ActiveMeasurement.AllExecutedManeuvers.ExecutedManeuvers.Where(x => x != null && x.Name == EGATManeuver.DrugsAdministrationTest && x.HideManeuver == false).ToList();
            var executedResponseToValsalva = viewMeasurement.ActiveMeasurement.AllExecutedManeuvers.ExecutedManeuvers.Where(x => x != null && x.Name == EGATManeuver.Valsalva && x.HideManeuver == false).ToList();
            var executedResponseToDeepBreathing = viewMeasurement.ActiveMeasurement.AllExecutedManeuvers.ExecutedManeuvers.Where(x => x != null && x.Name == EGATManeuver.DeepBreathingTest && x.HideManeuver == false).ToList();
            var executedResponseToStand = viewMeasurement.ActiveMeasurement.AllExecutedManeuvers.ExecutedManeuvers.Where(x => x != null && x.Name == EGATManeuver.StandTest && x.HideManeuver == false).ToList();
            var executedResponseToColdPressor = viewMeasurement.ActiveMeasurement.AllExecutedManeuvers.ExecutedManeuvers.Where(x => x != null && x.Name == EGATManeuver.ColdPressorTest && x.HideManeuver == false).ToList();
            var executedResponseToHandGrip = viewMeasurement.ActiveMeasurement.AllExecutedManeuvers.ExecutedManeuvers.Where(x => x != null && x.Name == EGATManeuver.HandGripTest && x.HideManeuver == false).ToList();

            // One occurrence gives a results page and a markers page, so 2. With n > 1, the first
            // occurrence is covered by one summary page and each other occurrence takes 2, so 2n -
            // 1. For example, 3 occurrences give 5.
            result += executedResponseToCarotidSinusMassage.Count == 1 ? 2 : (executedResponseToCarotidSinusMassage.Count > 1 ? ((executedResponseToCarotidSinusMassage.Count * 2) - 1) : 0);
            result += executedResponseToTiltTable.Count == 1 ? 2 : (executedResponseToTiltTable.Count > 1 ? ((executedResponseToTiltTable.Count * 2) - 1) : 0);
            result += executedResponseToDrugAdministration.Count == 1 ? 2 : (executedResponseToDrugAdministration.Count > 1 ? ((executedResponseToDrugAdministration.Count * 2) - 1) : 0);
            if (this.printHrvGraphs)
            {
                // With HRV graphs the graphs move to a page of their own, so Valsalva and the deep
                // breathing test take 3 pages for one occurrence and 3n - 2 for n > 1. For example, 2
                // runs give 4 pages.
                result += executedResponseToValsalva.Count == 1 ? 3 : (executedResponseToValsalva.Count > 1 ? ((executedResponseToValsalva.Count * 3) - 2) : 0);
                result += executedResponseToDeepBreathing.Count == 1 ? 3 : (executedResponseToDeepBreathing.Count > 1 ? ((executedResponseToDeepBreathing.Count * 3) - 2) : 0);
            }
            else
            {
                result += executedResponseToValsalva.Count == 1 ? 2 : (executedResponseToValsalva.Count > 1 ? ((executedResponseToValsalva.Count * 2) - 1) : 0);
                result += executedResponseToDeepBreathing.Count == 1 ? 2 : (executedResponseToDeepBreathing.Count > 1 ? ((executedResponseToDeepBreathing.Count * 2) - 1) : 0);
            }

            result += executedResponseToStand.Count == 1 ? 2 : (executedResponseToStand.Count > 1 ? ((executedResponseToStand.Count * 2) - 1) : 0);
            result += executedResponseToColdPressor.Count == 1 ? 2 : (executedResponseToColdPressor.Count > 1 ? ((executedResponseToColdPressor.Count * 2) - 1) : 0);
            result += executedResponseToHandGrip.Count == 1 ? 2 : (executedResponseToHandGrip.Count > 1 ? ((executedResponseToHandGrip.Count * 2) - 1) : 0);
            
            // Each range needs ceil(width / unitsPerPage - 0.01) pages. For width 25 and
            // unitsPerPage 10, that is ceil(2.49) = 3. For width 20, it is ceil(1.99) = 2, because
            // the zero remainder does not open a page.
            foreach (PrintRange range in ranges)
            {
                result += (int)Math.Ceiling((range.Width / unitsPerPage) - MinPageRangeFactor);
            }
            
            // When the first tilt table run has more than 6 steps, its graphs move to a page of
            // their own. That adds 1 page for a single run, or 1 for each of the n - 1 runs not
            // printed as a summary. The decision looks only at the first run's step count.
            if (executedResponseToTiltTable.Any() && executedResponseToTiltTable[0].ManeuverResults.ManeuverStepResults.Count > 6)
            {
                result += (executedResponseToTiltTable.Count == 1 ? 1 : executedResponseToTiltTable.Count - 1);
            }

            // Position of the occurrence, starting at 1; the first occurrence is the one a summary
            // page covers when there are several.
            var index = 1;
            foreach (var responseToDrugAdministration in executedResponseToDrugAdministration)
            {
                var count = responseToDrugAdministration.ManeuverResults.ManeuverStepResults.Count;
                // A drug administration with 6 to 9 steps adds a page for every occurrence except
                // the first. A count of 10 or more is counted with the longer runs.
                if (count > 5 && count < 10)
                {
                    if (index != 1)
                    {
                        result++;
                    }
                }
                else if (responseToDrugAdministration.ManeuverResults.ManeuverStepResults.Count >= 10)
                {
                    // Extra steps past 9 form table blocks of 4, and two blocks share a page, so
                    // this rounds the block count up to pages. For 10 steps, 1 block, which is 1
                    // page. For 19 steps, 3 blocks, which is 2 pages.
                    var extraStepsToAdd = (responseToDrugAdministration.ManeuverResults.ManeuverStepResults.Count - 9 + 3) / 4;
                    result += extraStepsToAdd % 2 == 0 ? extraStepsToAdd / 2 : (extraStepsToAdd + 1) / 2;
                }

                index++;
            }

            // With 10 or more steps in the first drug administration, its graphs also move to a
            // separate page. That adds 1 for a single occurrence or n - 1 otherwise, in the same
            // way as the tilt table rule above.
            if (executedResponseToDrugAdministration.Any() && executedResponseToDrugAdministration[0].ManeuverResults.ManeuverStepResults.Count >= 10)
            {
                result += (executedResponseToDrugAdministration.Count == 1 ? 1 : executedResponseToDrugAdministration.Count - 1);
            }

            return result;
        }
    }

    /// <summary>
    /// Set by the constructor. A landscape size is swapped to portrait for maneuver and front
    /// pages, but used unchanged for waveform pages.
    /// </summary>
    public override Size PageSize { get; set; }

    /// <summary>
    /// No source document exists behind these pages; they are built on demand.
    /// </summary>
    public override IDocumentPaginatorSource? Source => null;

    #endregion

    #region  Methods

    /// <summary>
    /// Releases the template data and resets the maneuver print state so the measurement can be
    /// paginated again.
    /// </summary>
    public override void Dispose()
    {
        Dispose(true);
    }

    /// <summary>
    /// Decides each page from state left by earlier calls, in a fixed order. First the front page,
    /// then any pending summary page, then the next unprinted maneuver, then waveform pages. After
    /// the front page, pageNumber is used only for the page label and TotalPages.
    /// </summary>
    public override DocumentPage GetPage(int pageNumber)
    {
        // int.MaxValue is rejected as well as negatives, so pageNumber + 1 in the page labels
        // cannot overflow.
        if (pageNumber is < 0 or >= int.MaxValue)
        {
            Logger.Error(CultureInfo.InvariantCulture, "MeasurementPaginator: invalid pageNumber provided", Array.Empty<object>());
            return DocumentPage.Missing;
        }

        var page = DocumentPage.Missing;
        // When there is no maneuver collection, every page number produces a front page, whatever
        // PrintFrontPage says.
        if ((printFrontPage && pageNumber == 0) || viewMeasurement.ActiveMeasurement?.AllExecutedManeuvers == null)
        {
            return CreateFrontPage();
        }

        // Same grouping as PageCount, so the two agree on which maneuvers exist.
        var executedResponseToCarotidSinusMassage = viewMeasurement.ActiveMeasurement?.AllExecutedManeuvers.ExecutedManeuvers.Where(x => x != null && x.Name == EGATManeuver.CarotidSinusMassageTest && x.HideManeuver == false).ToList();
        var executedResponseToTiltTable = viewMeasurement.ActiveMeasurement?.AllExecutedManeuvers.ExecutedManeuvers.Where(x => x != null && x.Name == EGATManeuver.TiltTableTest && x.HideManeuver == false).ToList();
        var executedResponseToDrugAdministration = viewMeasurement.ActiveMeasurement?.AllExecutedManeuvers.ExecutedManeuvers.Where(x => x != null && x.Name == EGATManeuver.DrugsAdministrationTest && x.HideManeuver == false).ToList();

        var executedResponseToValsalva = viewMeasurement.ActiveMeasurement?.AllExecutedManeuvers.ExecutedManeuvers.Where(x => x != null && x.Name == EGATManeuver.Valsalva && x.HideManeuver == false).ToList();
        var executedResponseToDeepBreathing = viewMeasurement.ActiveMeasurement?.AllExecutedManeuvers.ExecutedManeuvers.Where(x => x != null && x.Name == EGATManeuver.DeepBreathingTest && x.HideManeuver == false).ToList();
        var executedResponseToStand = viewMeasurement.ActiveMeasurement?.AllExecutedManeuvers.ExecutedManeuvers.Where(x => x != null && x.Name == EGATManeuver.StandTest && x.HideManeuver == false).ToList();
        var executedResponseToColdPressor = viewMeasurement.ActiveMeasurement?.AllExecutedManeuvers.ExecutedManeuvers.Where(x => x != null && x.Name == EGATManeuver.ColdPressorTest && x.HideManeuver == false).ToList();
        var executedResponseToHandGrip = viewMeasurement.ActiveMeasurement?.AllExecutedManeuvers.ExecutedManeuvers.Where(x => x != null && x.Name == EGATManeuver.HandGripTest && x.HideManeuver == false).ToList();

        // The type whose summary prints next is the first match in this fixed order: hand grip,
        // Valsalva, stand, tilt table, deep breathing, cold pressor, drug administration, carotid
        // sinus massage. The summary page marks the type's first occurrence printed, and that is
        // what moves the chain on to the next type.
        ExecutedManeuver? maneuverToPrint = null;
        var executedManeuversofMaxSize = 0;
        if (executedResponseToHandGrip is { Count: > 1 } && executedResponseToHandGrip.FirstOrDefault()?.IsWholeManeuverPrinted == false)
        {
            maneuverToPrint = executedResponseToHandGrip.FirstOrDefault();
            executedManeuversofMaxSize = executedResponseToHandGrip.Count - 1;
        }
        else if (executedResponseToValsalva is { Count: > 1 } && executedResponseToValsalva.FirstOrDefault()?.IsWholeManeuverPrinted == false)
        {
            maneuverToPrint = executedResponseToValsalva.FirstOrDefault();
            executedManeuversofMaxSize = executedResponseToValsalva.Count - 1;
        }
        else if (executedResponseToStand is { Count: > 1 } && executedResponseToStand.FirstOrDefault()?.IsWholeManeuverPrinted == false)
        {
            maneuverToPrint = executedResponseToStand.FirstOrDefault();
            executedManeuversofMaxSize = executedResponseToStand.Count - 1;
        }
        else if (executedResponseToTiltTable is { Count: > 1 } && executedResponseToTiltTable.FirstOrDefault()?.IsWholeManeuverPrinted == false)
        {
            maneuverToPrint = executedResponseToTiltTable.FirstOrDefault();
            executedManeuversofMaxSize = executedResponseToTiltTable.Count - 1;
        }
        else if (executedResponseToDeepBreathing is { Count: > 1 } && executedResponseToDeepBreathing.FirstOrDefault()?.IsWholeManeuverPrinted == false)
        {
            maneuverToPrint = executedResponseToDeepBreathing.FirstOrDefault();
            executedManeuversofMaxSize = executedResponseToDeepBreathing.Count - 1;
        }
        else if (executedResponseToColdPressor is { Count: > 1 } && executedResponseToColdPressor.FirstOrDefault()?.IsWholeManeuverPrinted == false)
        {
            maneuverToPrint = executedResponseToColdPressor.FirstOrDefault();
            executedManeuversofMaxSize = executedResponseToColdPressor.Count - 1;
        }
        else if (executedResponseToDrugAdministration is { Count: > 1 } && executedResponseToDrugAdministration.FirstOrDefault()?.IsWholeManeuverPrinted == false)
        {
            maneuverToPrint = executedResponseToDrugAdministration.FirstOrDefault();
            executedManeuversofMaxSize = executedResponseToDrugAdministration.Count - 1;
        }
        else if (executedResponseToCarotidSinusMassage is { Count: > 1 } && executedResponseToCarotidSinusMassage.FirstOrDefault()?.IsWholeManeuverPrinted == false)
        {
            maneuverToPrint = executedResponseToCarotidSinusMassage.FirstOrDefault();
            executedManeuversofMaxSize = executedResponseToCarotidSinusMassage.Count - 1;
        }

        // The second argument is the number of occurrences other than the first, passed on as the
        // summary's count.
        if (maneuverToPrint != null)
        {
            if (printAverageHrvTableOnSeperatePage)
            {
                return this.CreateAverageHRVTableOnlyPage(pageNumber, maneuverToPrint);
            }

            return this.CreateSummaryResultTablesPage(pageNumber, maneuverToPrint, executedManeuversofMaxSize);
        }

        // Next maneuver is the first unprinted visible one after a stable sort by the maneuver
        // type. All occurrences of one type therefore print together, in collection order, with
        // types in the sort order of EGATManeuver.
        var nextManeuver = viewMeasurement.ActiveMeasurement?.AllExecutedManeuvers.ExecutedManeuvers.OrderBy(y => y.Name).Where(x => x != null && x.IsWholeManeuverPrinted == false && x.HideManeuver == false).FirstOrDefault();
        // When every visible maneuver is printed, the remaining pages come from the waveform
        // ranges; an exception while building one is logged and gives a missing page.
        if (nextManeuver == null)
        {
            try
            {
                return this.CreateLastOverallGraphPage(pageNumber);
            }
            catch (Exception ex)
            {
                Logger.Error(CultureInfo.InvariantCulture, $"GetPage: exception {ex}", Array.Empty<object>());
                return DocumentPage.Missing;
            }
        }
           
        // Zero-based position of this occurrence among the visible ones of its type, passed to the
        // page templates. If there is no active measurement, it falls back to 0.
        var indexOfmaneuverToPrint = viewMeasurement.ActiveMeasurement?.AllExecutedManeuvers.ExecutedManeuvers.Where(y => y.Name == nextManeuver.Name && y.HideManeuver == false).ToList().IndexOf(nextManeuver) ?? 0;

        // Flags set by the previous page decide which stage of this maneuver comes next. A
        // graphs-only page is followed by a markers page, and the markers page finishes the
        // maneuver. Otherwise a results page starts the maneuver.
        if (printGraphsOnSeperatePage)
        {
            page = this.CreateGraphsOnlyPage(pageNumber, nextManeuver, indexOfmaneuverToPrint);
        }
        else if (printMarkersHrv)
        {
            page = this.CreateMarkersHrvPage(pageNumber, nextManeuver, indexOfmaneuverToPrint);
        }
        else
        {
            page = this.CreateResultsGraphPage(pageNumber, nextManeuver, indexOfmaneuverToPrint);
        }

        return page;
    }

    /// <summary>
    /// Builds an average HRV table page in place of a summary page and marks the maneuver as fully
    /// printed. It then clears the flag that requested it, so the next summary request gets the
    /// regular summary page.
    /// </summary>
    private DocumentPage CreateAverageHRVTableOnlyPage(int pageNumber, ExecutedManeuver maneuverToPrint)
        {
            var paperSize = this.PageSize;
            // Maneuver pages are always portrait: for example, a 1123 x 794 page size becomes 794
            // x 1123.
            if (this.PageSize.Width > this.PageSize.Height)
            {
                paperSize = new Size(this.PageSize.Height, this.PageSize.Width);
            }

            var fillData = new GATTemplateData(paperSize, this.viewMeasurement)
            {
                TotalPages = this.PageCount,
                CurrentPage = pageNumber + 1
            };
            var area = new Rect(paperSize);

            var page = new GATTemplateAverageHRVTableOnly(fillData, paperSize, area, maneuverToPrint);

            // Marking the maneuver here keeps the summary chain in GetPage from choosing it again.
            maneuverToPrint.IsWholeManeuverPrinted = true;
            this.printAverageHrvTableOnSeperatePage = false;
            page.UpdateLayout();
            return new DocumentPage(page, paperSize, area, area);
        }

        /// <summary>
        /// Second stage for a maneuver whose results page left no room for graphs. It draws the
        /// wide four-graph control and then hands over to the markers/HRV page.
        /// </summary>
        private DocumentPage CreateGraphsOnlyPage(int pageNumber, ExecutedManeuver maneuverToPrint, int indexOfmaneuverToPrint)
        {
            var paperSize = this.PageSize;
            if (this.PageSize.Width > this.PageSize.Height)
            {
                paperSize = new Size(this.PageSize.Height, this.PageSize.Width);
            }

            var fillData = new GATTemplateData(paperSize, this.viewMeasurement)
            {
                TotalPages = this.PageCount,
                CurrentPage = pageNumber + 1
            };
            var area = new Rect(paperSize);

            var page = new GATTemplateGraphsOnly(fillData, paperSize, area, maneuverToPrint, indexOfmaneuverToPrint);
            // The graph window is the maneuver's own span widened by 20000 units on each side, the
            // same padding every maneuver graph uses.
            var graph = this.CreateFourManeuverGraphs(maneuverToPrint.BeginTime - 20000, maneuverToPrint.EndTime + 20000, maneuverToPrint.Periodogram, true);
            page.Graphs.Children.Add(graph);
            // The order matters: printMarkersHrv routes the next call to the markers page, and
            // clearing the graphs flag keeps this page from being produced twice.
            this.printMarkersHrv = true;
            this.printGraphsOnSeperatePage = false;
            page.UpdateLayout();
            return new DocumentPage(page, paperSize, area, area);
        }

        /// <summary>
        /// First stage for a maneuver. It fills the results template and either draws the graphs
        /// inline or defers them to a graphs-only page. Drug administrations with 10 or more steps
        /// may return here for several pages of extra step tables before the graphs.
        /// </summary>
        private DocumentPage CreateResultsGraphPage(int pageNumber, ExecutedManeuver maneuverToPrint, int maneuverIndex)
        {
            var paperSize = this.PageSize;
            if (this.PageSize.Width > this.PageSize.Height)
            {
                paperSize = new Size(this.PageSize.Height, this.PageSize.Width);
            }

            var fillData = new GATTemplateData(paperSize, this.viewMeasurement)
            {
                TotalPages = this.PageCount,
                CurrentPage = pageNumber + 1
            };
            var area = new Rect(paperSize);

            var page = new GATTemplateResultsGraphs(fillData, paperSize, area, maneuverToPrint, maneuverIndex, 0);

            if (maneuverToPrint.Name == EGATManeuver.TiltTableTest)
            {
                // Extra tilt table results go in tables of 6 steps, starting at step 6. For
                // example, 14 steps give tables at 6 and 12.
                for (var i = 6; i < maneuverToPrint.ManeuverResults.ManeuverStepResults.Count; i += 6)
                {
                    page.AddExtraTiltTableResultTable(maneuverToPrint, i);
                }

                // With more than 6 steps the extra tables take the graph area, so graphs are
                // hidden here and requested on the next page.
                if (maneuverToPrint.ManeuverResults.ManeuverStepResults.Count > 6)
                {
                    page.GraphsTitle.Visibility = Visibility.Collapsed;
                    page.Graphs.Visibility = Visibility.Collapsed;
                    this.printGraphsOnSeperatePage = true;
                }
                else
                {
                    var graph = this.CreateFourManeuverGraphs(
                        maneuverToPrint.BeginTime - 20000,
                        maneuverToPrint.EndTime + 20000, 
                        maneuverToPrint.Periodogram,
                        true);
                    page.Graphs.Children.Add(graph);
                    this.printMarkersHrv = true;
                }
            }
            else if (maneuverToPrint.Name == EGATManeuver.DrugsAdministrationTest)
            {
                // Advances the step cursor: the first extra table starts at step 5 and each later
                // one is 4 steps further on. For example, 0 becomes 5, then 9, 13 and so on.
                this.drugAdministrationStepIndex = this.drugAdministrationStepIndex + (this.drugAdministrationStepIndex == 0 ? 5 : 4);
                if (this.drugAdministrationStepIndex < maneuverToPrint.ManeuverResults.ManeuverStepResults.Count)
                {
                    // First visit: one extra table beside the regular results.
                    if (this.drugAdministrationStepIndex == 5)
                    {
                        page.AddExtraDrugAdministrationResultTable(maneuverToPrint, this.drugAdministrationStepIndex);
                        page.GraphsTitle.Visibility = Visibility.Collapsed;
                        page.Graphs.Visibility = Visibility.Collapsed;

                        // If the steps from 5 onward fit this table (9 or fewer steps), the graphs
                        // follow on the next page and the cursor is reset. Otherwise nothing is
                        // flagged and the maneuver stays unprinted, so the next call returns here
                        // with the cursor at 9.
                        if (this.drugAdministrationStepIndex + 4 >= maneuverToPrint.ManeuverResults.ManeuverStepResults.Count)
                        {
                            this.printGraphsOnSeperatePage = true;
                            this.drugAdministrationStepIndex = 0;
                        }
                    }
                    else
                    {
                        // Later visits show only extra tables, up to two per page. For example,
                        // with 19 steps this page shows tables at 9 and 13, leaving the cursor at
                        // 13. Since 17 >= 19 is false, another page follows with the table at 17.
                        page.ResultsTable.Children.Clear();
                        page.ResultsTable.Visibility = Visibility.Collapsed;
                        page.GraphsTitle.Visibility = Visibility.Collapsed;
                        page.Graphs.Visibility = Visibility.Collapsed;

                        page.AddExtraDrugAdministrationResultTable(maneuverToPrint, this.drugAdministrationStepIndex);
                        if (this.drugAdministrationStepIndex + 4 < maneuverToPrint.ManeuverResults.ManeuverStepResults.Count)
                        {
                            this.drugAdministrationStepIndex += 4;
                            page.AddExtraDrugAdministrationResultTable(maneuverToPrint, this.drugAdministrationStepIndex);
                        }

                        // Once the last table is out, the graphs are deferred to a separate page
                        // and the cursor is reset for the next drug administration.
                        if (this.drugAdministrationStepIndex + 4 >= maneuverToPrint.ManeuverResults.ManeuverStepResults.Count)
                        {
                            this.printGraphsOnSeperatePage = true;
                            this.drugAdministrationStepIndex = 0;
                        }
                    }
                }
                else
                {
                    // Five steps or fewer fit the regular results table, so graphs go on this
                    // page.
                    var graph = this.CreateFourManeuverGraphs(maneuverToPrint.BeginTime - 20000, maneuverToPrint.EndTime + 20000, maneuverToPrint.Periodogram, true);
                    page.Graphs.Children.Add(graph);
                    this.printMarkersHrv = true;
                    this.drugAdministrationStepIndex = 0;
                }
            }
            else if (maneuverToPrint.Name == EGATManeuver.Valsalva)
            {
                // With HRV graphs enabled, Valsalva graphs always move to their own page, which is
                // the third page counted for it in PageCount.
                if (this.printHrvGraphs)
                {
                    page.GraphsTitle.Visibility = Visibility.Collapsed;
                    this.printGraphsOnSeperatePage = true;
                }
                else
                {
                    var graph = this.CreateFourManeuverGraphs(maneuverToPrint.BeginTime - 20000, maneuverToPrint.EndTime + 20000, maneuverToPrint.Periodogram, true);
                    page.Graphs.Children.Add(graph);
                }

                // Set in both cases, so once the graphs-only page has cleared its own flag, the
                // markers page still follows.
                this.printMarkersHrv = true;
            }
            else if (maneuverToPrint.Name == EGATManeuver.DeepBreathingTest)
            {
                if (this.printHrvGraphs)
                {
                    page.GraphsTitle.Visibility = Visibility.Collapsed;
                    this.printGraphsOnSeperatePage = true;
                }
                else
                {
                    var graph = this.CreateFourManeuverGraphs(maneuverToPrint.BeginTime - 20000, maneuverToPrint.EndTime + 20000, maneuverToPrint.Periodogram, true);
                    page.Graphs.Children.Add(graph);
                }

                this.printMarkersHrv = true;
            }
            else if (maneuverToPrint.Name == EGATManeuver.HandGripTest)
            {
                // Hand grip and all other types put their graphs on the results page and finish
                // with a markers page.
                var graph = this.CreateFourManeuverGraphs(
                    maneuverToPrint.BeginTime - 20000,
                    maneuverToPrint.EndTime + 20000,
                    maneuverToPrint.Periodogram,
                    true);
                page.Graphs.Children.Add(graph);
                this.printMarkersHrv = true;
            }
            else
            {
                var graph = this.CreateFourManeuverGraphs(
                    maneuverToPrint.BeginTime - 20000,
                    maneuverToPrint.EndTime + 20000,
                    maneuverToPrint.Periodogram,
                    true);
                page.Graphs.Children.Add(graph);
                this.printMarkersHrv = true;
            }

            page.UpdateLayout();
            return new DocumentPage(page, paperSize, area, area);
        }

        /// <summary>
        /// Final stage for a maneuver. It shows its markers and HRV content, clears the markers
        /// request and marks the maneuver printed, so GetPage moves on to the next one.
        /// </summary>
        private DocumentPage CreateMarkersHrvPage(int pageNumber, ExecutedManeuver maneuverToPrint, int index)
        {
            var paperSize = this.PageSize;
            if (this.PageSize.Width > this.PageSize.Height)
            {
                paperSize = new Size(this.PageSize.Height, this.PageSize.Width);
            }

            var fillData = new GATTemplateData(paperSize, this.viewMeasurement)
            {
                TotalPages = this.PageCount,
                CurrentPage = pageNumber + 1
            };
            var area = new Rect(paperSize);
            var page = new GATTemplateMarkersHRV(fillData, paperSize, area, maneuverToPrint, index, this.printHrvGraphs);

            this.printMarkersHrv = false;
            maneuverToPrint.IsWholeManeuverPrinted = true;
            page.UpdateLayout();
            return new DocumentPage(page, paperSize, area, area);
        }

        /// <summary>
        /// Produces the next waveform page from the range cursor and then advances it; pageNumber
        /// is used only for the labels.
        /// </summary>
        private DocumentPage CreateLastOverallGraphPage(int pageNumber)
        {
            // Reached when GetPage is asked for more waveform pages than the ranges provide.
            if (this.ranges.Count <= this.currentRange)
            {
                Logger.Error(CultureInfo.InvariantCulture, "MeasurementPaginator: pageNumber too high", Array.Empty<object>());
                return DocumentPage.Missing;
            }

            var range = this.ranges[this.currentRange];
            // The window for this page is [Start + k*u, Start + (k+1)*u], clipped to the range
            // end. For example, with Start 0, End 25 and u 10, page k = 2 covers 20 to 25.
            var graphRangeStart = range.Start + (this.unitsPerPage * this.currentRangePage);
            var graphRangeEnd = range.Start + (this.unitsPerPage * (this.currentRangePage + 1));
            var graphRange = new GraphRange(graphRangeStart, Math.Min(graphRangeEnd, range.End));
            // Fraction of the page width the clipped window fills, which is 0.5 in the example
            // above. The template uses it so a short last page is not stretched.
            var ratio = (Math.Min(graphRangeEnd, range.End) - graphRangeStart) / (graphRangeEnd - graphRangeStart);
            // A zero unitsPerPage makes the denominator 0, giving NaN or Infinity; a full-width
            // ratio is used instead.
            if (double.IsNaN(ratio) || double.IsInfinity(ratio))
            {
                ratio = 1;
            }

            // Moves to the next range when less than 1% of a page remains beyond this window. With
            // End 25 and u 10, the page ending at 30 leaves -5, so the range is finished. This
            // matches the ceiling rule in PageCount.
            if (range.End - graphRangeEnd < (this.unitsPerPage * MinPageRangeFactor))
            {
                this.currentRange++;
                this.currentRangePage = 0;
            }
            else
            {
                this.currentRangePage++;
            }
            // dispose of measurementdata with graph every print loop 
            // as it would otherwise bloat the memory, because Remove doesn't trigger the CloseCurrentFile
            this.templateDataGraphPage?.Dispose();
            // Detaches the old page from its data before the data is replaced; the old data object
            // was disposed just above.
            if (this.graphPage != null)
            {
                this.graphPage.DataContext = null;
            }
            this.templateDataGraphPage = new TemplateData(
                this.PageSize,
                ratio,
                this.viewMeasurement,
                this.waveformGraphSettings,
                this.trendGraphSettings,
                this.ecgMelrotorSettings)
            {
                TotalPages = this.PageCount,
                CurrentPage = pageNumber + 1,
                MmPerSec = this.mmPerSec
            };
            // Kept in graphPage so the next call can detach it before building another.
            this.graphPage = new TemplateGraphPage(this.templateDataGraphPage, this.PageSize, new Rect(this.PageSize));
            this.graphPage.UpdateGraphs(graphRange, this.printMarkers, this.printRecordingMarkers, range.Label);

            // Exposes the drawn signal width of this page to callers.
            SignalPartOfGraph = this.graphPage.SignalDrawAreaWidth;

            return new DocumentPage(this.graphPage, this.PageSize, new Rect(this.PageSize), new Rect(this.PageSize));
        }

        /// <summary>
        /// Builds the summary page for a maneuver type with several visible occurrences. It marks
        /// the first occurrence printed, which removes it from the per-maneuver pages. A long drug
        /// administration keeps it unprinted across several summary pages until all its step tables
        /// are out.
        /// </summary>
        private DocumentPage CreateSummaryResultTablesPage (int pageNumber, ExecutedManeuver maneuverToPrint, int totalExecutedTestOfSpecificType)
        {
            var paperSize = this.PageSize;
            var area = new Rect(this.PageSize);
            // Here the area is also rebuilt from the swapped size, so the page and its bounds
            // agree in orientation.
            if (this.PageSize.Width > this.PageSize.Height)
            {
                paperSize = new Size(this.PageSize.Height, this.PageSize.Width);
                area = new Rect(paperSize);
            }
            
            var fillData = new GATTemplateData(paperSize, this.viewMeasurement)
            {
                TotalPages = this.PageCount,
                CurrentPage = pageNumber + 1
            };

            // Marked printed up front; only the drug administration branch below may undo this to
            // ask for another summary page.
            var page = new GATTemplateSummaryResults(fillData, paperSize, area, maneuverToPrint, 0, totalExecutedTestOfSpecificType);

            maneuverToPrint.IsWholeManeuverPrinted = true;
            if (maneuverToPrint.Name == EGATManeuver.TiltTableTest)
            {
                for (var i = 6; i < maneuverToPrint.ManeuverResults.ManeuverStepResults.Count; i += 6)
                {
                    page.AddExtraTiltTableResultTable(maneuverToPrint, i);
                }
            }
            else if (maneuverToPrint.Name == EGATManeuver.DrugsAdministrationTest)
            {
                // Same step cursor rule as on the results page: 5 first, then 4 steps per table.
                this.drugAdministrationStepIndex = this.drugAdministrationStepIndex + (this.drugAdministrationStepIndex == 0 ? 5 : 4);
                if (this.drugAdministrationStepIndex < maneuverToPrint.ManeuverResults.ManeuverStepResults.Count)
                {
                    if (this.drugAdministrationStepIndex == 5)
                    {
                        page.AddExtraDrugAdministrationResultTable(maneuverToPrint, this.drugAdministrationStepIndex, false);
                        // When the steps fit in this table, the summary is finished and the cursor
                        // is reset. Otherwise the occurrence stays unprinted, and the summary
                        // chain in GetPage picks it again on the next call with the cursor at 9.
                        if (this.drugAdministrationStepIndex + 4 >= maneuverToPrint.ManeuverResults.ManeuverStepResults.Count)
                        {
                            this.drugAdministrationStepIndex = 0;
                        }
                        else
                        {
                            maneuverToPrint.IsWholeManeuverPrinted = false;
                        }
                    }
                    else
                    {
                        // Continuation pages hold up to two tables; the true and false arguments
                        // are passed as given to the template for the first and second table.
                        page.AddExtraDrugAdministrationResultTable(maneuverToPrint, this.drugAdministrationStepIndex, true);
                        if (this.drugAdministrationStepIndex + 4 < maneuverToPrint.ManeuverResults.ManeuverStepResults.Count)
                        {
                            this.drugAdministrationStepIndex += 4;
                            page.AddExtraDrugAdministrationResultTable(maneuverToPrint, this.drugAdministrationStepIndex, false);
                        }

                        // Finishes the summary once the last table is shown, or else leaves it
                        // pending for one more continuation page.
                        if (this.drugAdministrationStepIndex + 4 >= maneuverToPrint.ManeuverResults.ManeuverStepResults.Count)
                        {
                            maneuverToPrint.IsWholeManeuverPrinted = true;
                            this.drugAdministrationStepIndex = 0;
                        }
                        else
                        {
                            maneuverToPrint.IsWholeManeuverPrinted = false;
                        }
                    }
                }
                else
                {
                    // Five steps or fewer need no extra table; the cursor goes back to 0 for the
                    // next drug administration.
                    this.drugAdministrationStepIndex = 0;
                }
            }

            page.UpdateLayout();

            return new DocumentPage(page, paperSize, area, area);
        }

        /// <summary>
        /// Always labelled page 1. The template data and control are kept in fields so Dispose can
        /// release them.
        /// </summary>
        private DocumentPage CreateFrontPage()
        {
            var paperSize = this.PageSize;
            if (this.PageSize.Width > this.PageSize.Height)
            {
                paperSize = new Size(this.PageSize.Height, this.PageSize.Width);
            }

            // Template data from an earlier front page is replaced here without being disposed
            // first; Dispose releases only the latest one.
            this.templateDataFrontPage = new GATTemplateData(paperSize, this.viewMeasurement)
            {
                TotalPages = this.PageCount,
                CurrentPage = 1
            };
            var area = new Rect(paperSize);

            var markersRemarksNotEmpty = !string.IsNullOrWhiteSpace(this.templateDataFrontPage.MarkersRemarks);
            var remarksNotEmpty = !string.IsNullOrWhiteSpace(this.templateDataFrontPage.Remarks);
            var remarksAdditionalNotEmpty = !string.IsNullOrWhiteSpace(this.templateDataFrontPage.AdditionalPrintComments);
            // Chooses the template from which texts are present, checking them in order. Blank
            // marker remarks pick the no-markers layout. Blank remarks then pick the no-remarks
            // layout, and blank additional comments the no-additional layout. The full layout is
            // used only when all three have text.
            this.frontPage = !markersRemarksNotEmpty ? new GATTemplateFrontPageNoMarkers(this.templateDataFrontPage, paperSize, area, this.printHrvGraphs) : ((!remarksNotEmpty) ? new GATTemplateFrontPageNoRemarks(this.templateDataFrontPage, paperSize, area, this.printHrvGraphs) : (!remarksAdditionalNotEmpty ? new GATTemplateFrontPageNoAdditional(this.templateDataFrontPage, paperSize, area, this.printHrvGraphs) : new GATTemplateFrontPage(this.templateDataFrontPage, paperSize, area, this.printHrvGraphs)));

            this.frontPage.UpdateLayout();
            return new DocumentPage(this.frontPage, paperSize, area, area);
        }

        /// <summary>
        /// Builds the graph control shown on maneuver pages for a time window. It numbers user
        /// markers 1, 2, 3 for the print, draws the graphs with a frequency part and a heart
        /// rate/pressure part, then restores the markers' labels and read-only flags.
        /// </summary>
        private FourManeuverGraphs CreateFourManeuverGraphs(double start, double end, Dictionary<double, double[]> periodogram, bool bigVariant = false)
        {
            // Every caller in this class passes true, so maneuver graphs are drawn at 1600 x 400.
            var paperSize = !bigVariant ? new Size(800, 400) : new Size(1600, 400);
            if (!this.printHrvGraphs)
            {
                periodogram = new Dictionary<double, double[]>(); //remove the Power Spectral Density graphs.
            }

            var graphRange = new GraphRange(start, end);
            var ratio = 1.0;

            // dispose of measurementdata with graph every print loop 
            // as it would otherwise bloat the memory, because Remove doesn't trigger the CloseCurrentFile
            this.templateDataGraphPage?.Dispose();

            //The following code changes the marker labels based on how often they should be printed. This code is more or less coupled to this specific printing manneuver.
            var count = 1;
            // Original labels and read-only flags are saved in marker order, so they can be
            // restored by position after drawing.
            var originalMarkerLabels = new List<string>();
            var originalReadOnlyValues = new List<bool>();
            foreach (var marker in this.viewMeasurement.Markers)
            {
                // Only markers of exactly type MarkerUser are renumbered; subclasses and other
                // marker types keep their labels.
                if (marker.GetType() == typeof(MarkerUser))
                {
                    var markerUser = (MarkerUser)marker;
                    originalMarkerLabels.Add(markerUser.Label);
                    originalReadOnlyValues.Add(markerUser.ReadOnly);
                    // The read-only flag is cleared before the label is set, and is restored
                    // afterwards from the saved list.
                    markerUser.ReadOnly = false;
                    markerUser.Label = count.ToString();
                    count++;
                }
            }

            // Keeps only the report graph at index 1 (plus any beyond index 2) for the frequency
            // part. Index 2 is removed before index 0 so the first removal does not shift the
            // second. At least three entries are needed.
            var fourGraphsForReport = new FourGraphsForReportSettings(this.fourGraphsForReportSettings);
            fourGraphsForReport.FourGraphsForReport.RemoveAt(2);
            fourGraphsForReport.FourGraphsForReport.RemoveAt(0);

            var fourGraphsForReportHrAndPressure = new FourGraphsForReportSettings(this.fourGraphsForReportSettings);
            // The heart rate and pressure part keeps indexes 0 and 2 of the same report settings.
            fourGraphsForReportHrAndPressure.FourGraphsForReport.RemoveAt(1);

            this.templateDataFrequencyGraph = new TemplateData(
                paperSize,
                ratio,
                this.viewMeasurement,
                fourGraphsForReport);

            this.templateDataHRandPressureGraph = new TemplateData(
                paperSize,
                ratio,
                this.viewMeasurement,
                fourGraphsForReportHrAndPressure);


            // Reset to serve as the position in the saved lists during restoration.
            count = 0;
            var graphs = new FourManeuverGraphs(
                this.templateDataFrequencyGraph,
                this.templateDataHRandPressureGraph,
                paperSize,
                new Rect(paperSize),
                periodogram,
                graphRange,
                bigVariant);

            // Drawing must happen before the labels are restored, because the graphs read the
            // temporary numbers.
            graphs.UpdateGraphs(graphRange, this.printMarkers, this.printRecordingMarkers);

            SignalPartOfGraph = graphs.SignalDrawAreaWidth;
            //Changes the marker labels back to the values they had before doing our changes.

            foreach (var marker in this.viewMeasurement.Markers)
            {
                // Restores in the same enumeration order and with the same type test as the
                // renumbering. This relies on the marker collection being unchanged in between.
                if (marker.GetType() == typeof(MarkerUser))
                {
                    var markerUser = (MarkerUser)marker;
                    markerUser.ReadOnly = false;
                    markerUser.Label = originalMarkerLabels[count];
                    markerUser.ReadOnly = originalReadOnlyValues[count];
                    count++;
                }
            }

            return graphs;
        }

        /// <summary>
        /// Reads the print options from attributes, each with a default when it is missing. Each
        /// Range child element adds one print range with an empty label, in document order.
        /// </summary>
        private void ParseSettings(XElement pageSettings)
        {
            this.printFrontPage = pageSettings.Attribute("PrintFrontPage").ParseBoolean(true);
            this.mmPerSec = pageSettings.Attribute("MmPerSec").ParseDouble(25);
            // The default of -1 makes IsPageCountValid false unless the settings provide a
            // positive width.
            this.unitsPerPage = pageSettings.Attribute("UnitsPerPage").ParseDouble(-1);
            this.printMarkers = pageSettings.Attribute("PrintMarkers").ParseBoolean(true);
            this.printRecordingMarkers = pageSettings.Attribute("PrintRecordingMarkers").ParseBoolean(true);
            this.printHrvGraphs = pageSettings.Attribute("PrintHRVGraphs").ParseBoolean(false);
            // Only Range children directly under the settings element are read; their order
            // becomes the printing order of the waveform pages.
            foreach (var range in pageSettings.Elements("Range"))
            {
                var printRange = new PrintRange(
                    range.Attribute("Origin").ParseDouble(),
                    range.Attribute("Start").ParseDouble(),
                    range.Attribute("End").ParseDouble(),
                    string.Empty);
                this.ranges.Add(printRange);
            }
        }

        /// <summary>
        /// Clears IsWholeManeuverPrinted on every visible maneuver and resets the drug step cursor,
        /// so a new pagination starts from the first maneuver. Then it disposes the template data
        /// still held.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                //top print these Maneuvers again
                this.viewMeasurement.ActiveMeasurement?.AllExecutedManeuvers?.ExecutedManeuvers.Where(x => !x.HideManeuver).ToList().ForEach(c => c.IsWholeManeuverPrinted = false);
                this.drugAdministrationStepIndex = 0;

                // The front page's data object is disposed and its control is detached from it, so
                // neither is reused.
                if (this.templateDataFrontPage != null)
                {
                    this.templateDataFrontPage.Dispose();
                    this.templateDataFrontPage = null;
                }

                if (this.frontPage != null)
                {
                    this.frontPage.DataContext = null;
                    this.frontPage = null;
                }

                // Only the most recent waveform and maneuver graph data objects are still
                // referenced, so these are the ones disposed here.
                this.templateDataGraphPage?.Dispose();
                this.templateDataFrequencyGraph?.Dispose();
                this.templateDataHRandPressureGraph?.Dispose();
            }
        }

        #endregion
}
