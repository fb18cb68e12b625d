/*
 * Turns an XML print setup into WPF document pages for one measurement: an optional portrait front
 * page, an optional CRT page, then graph pages that cut each configured range into slices of
 * UnitsPerPage units. The constructor reads the settings once, and PageCount and IsPageCountValid
 * derive the page total from them. Graph pages come from a range cursor that CreatePage moves
 * forward on each call, so they must be requested once each and in order. Only the newest template
 * data and page controls are kept; they are replaced page by page and released by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.Helpers;

namespace Jalmetor.NovaScope.View.Print
{
    public sealed class MeasurementPaginator : CustomPaginator
    {
        private readonly EcgMelrotorSettings ecgMelrotorSettings;
        private readonly List<PrintRange> ranges = new List<PrintRange>();
        private readonly TrendGraphSettings trendGraphSettings;
        private readonly ViewModel.Views.ViewMeasurement viewMeasurement;
        private readonly WaveformGraphSettings waveformGraphSettings;
        private TemplateCRTPage crtPage;
        /// <summary>
        /// Index of the range the next graph page is cut from; only CreatePage moves it, and
        /// nothing resets it.
        /// </summary>
        private int currentRange;
        /// <summary>
        /// Zero-based slice within the current range; it goes back to 0 whenever currentRange moves
        /// on.
        /// </summary>
        private int currentRangePage;
        private UserControl frontPage;
        private TemplateGraphPage graphPage;
        private bool printCRTPage;
        private bool printFrontPage;
        private bool printGAT;
        private bool printHRVGraphs;
        private bool printMarkers;
        private bool printRecordingMarkers;
        private double mmPerSec = 25;
        private TemplateDataCRT templateDataCRTPage;
        private TemplateData templateDataFrontPage;
        private TemplateData templateDataGraphPage;
        /// <summary>
        /// Slice width in range units; it stays 0 without a settings element, and ParseSettings
        /// passes -1 as its fallback, so both cases make IsPageCountValid false.
        /// </summary>
        private double unitsPerPage;

        public MeasurementPaginator(Size pageSize, ViewModel.Views.ViewMeasurement viewMeasurement,
            WaveformGraphSettings waveformGraphSettings, TrendGraphSettings trendGraphSettings,
            EcgMelrotorSettings ecgMelrotorSettings, XElement pageSettings)
        {
            PageSize = pageSize;
            this.viewMeasurement = viewMeasurement;
            this.waveformGraphSettings = waveformGraphSettings;
            this.trendGraphSettings = trendGraphSettings;
            this.ecgMelrotorSettings = ecgMelrotorSettings;
            if (pageSettings != null)
            {
                ParseSettings(pageSettings);
            }
        }

        /// <summary>
        /// Width of the signal draw area on the graph page built last.
        /// </summary>
        public double SignalPartOfGraph { get; private set; }

        public override bool IsPageCountValid
        {
            get
            {
                if (this.ranges.Count == 0)
                {
                    return false;
                }
                if (this.unitsPerPage <= 0)
                {
                    return false;
                }
                foreach (PrintRange rng in this.ranges)
                {
                    if (rng.Width < 0)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public override int PageCount
        {
            get
            {
                if (!IsPageCountValid)
                {
                    return 0;
                }
                int nrOfPages = 0;
                nrOfPages += this.printFrontPage ? 1 : 0;
                if (this.printCRTPage)
                {
                    nrOfPages++;
                }
                foreach (PrintRange rng in this.ranges)
                {
                    // Pages per range round up, but MinPageRangeFactor is subtracted first so an
                    // overhang smaller than 1% of a page gets no page of its own: width 1000 with
                    // 300 units per page gives ceil(3.333 - 0.01) = 4, width 301 gives ceil(0.993)
                    // = 1, and width 0 gives 0.
                    nrOfPages += (int)Math.Ceiling((rng.Width / this.unitsPerPage) - MinPageRangeFactor);
                }
                return nrOfPages;
            }
        }

        public override Size PageSize { get; set; }

        public override IDocumentPaginatorSource Source => null;

        /// <summary>
        /// Also used by CreatePage to decide when a range is finished; both uses must agree or the
        /// pages produced and PageCount drift apart.
        /// </summary>
        public static double MinPageRangeFactor = 0.01;

        public override void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Builds a graph page only to read its draw-area width; like any CreatePage call, this
        /// moves the range cursor one slice forward.
        /// </summary>
        public void DetermineSignalPartOfGraph()
        {
            _ = CreatePage(0); // set SignalPartOfGraph
        }

        public override DocumentPage GetPage(int pageNumber)
        {
            // Only negative numbers and int.MaxValue stop here; numbers beyond PageCount reach
            // CreatePage.
            if (pageNumber < 0 || pageNumber >= int.MaxValue)
            {
                Logger.Error(CultureInfo.InvariantCulture, "MeasurementPaginator: invalid pageNumber provided");
                return DocumentPage.Missing;
            }

            DocumentPage page = DocumentPage.Missing;
            // When enabled, the CRT page takes the index right after the front page.
            int firstGraphPageNr = this.printFrontPage ? 1 : 0;
            if (this.printFrontPage && pageNumber == 0)
            {
                page = CreateFrontPage();
            }
            else if (this.printCRTPage && pageNumber == firstGraphPageNr)
            {
                page = CreateCRTPage(pageNumber);
            }
            else
            {
                // pageNumber only labels the page; the slice that is drawn comes from the cursor.
                page = CreatePage(pageNumber);
            }

            return page;
        }

        private DocumentPage CreateFrontPage()
        {
            Size pageSize = this.PageSize;
            // The front page is always portrait: a landscape size such as 1122x793 is swapped to
            // 793x1122.
            if (this.PageSize.Width > this.PageSize.Height)
            {
                pageSize = new Size(this.PageSize.Height, this.PageSize.Width);
            }
            this.templateDataFrontPage = new TemplateData(pageSize, 1, this.viewMeasurement, this.waveformGraphSettings,
                                                          this.trendGraphSettings, this.ecgMelrotorSettings)
            {
                TotalPages = this.PageCount,
                CurrentPage = 1
            };
            Rect bleedBox = new Rect(pageSize);
            // The first blank text decides the template, checked in this order: marker remarks,
            // remarks, additional print comments; the full template is used only when all three
            // are filled.
            if (string.IsNullOrWhiteSpace(this.templateDataFrontPage.MarkersRemarks))
            {
                this.frontPage = new TemplateFrontPageNoMarkers(this.templateDataFrontPage, pageSize, bleedBox);
            }
            else if (string.IsNullOrWhiteSpace(this.templateDataFrontPage.Remarks))
            {
                this.frontPage = new TemplateFrontPageNoRemarks(this.templateDataFrontPage, pageSize, bleedBox);
            }
            else if (string.IsNullOrWhiteSpace(this.templateDataFrontPage.AdditionalPrintComments))
            {
                this.frontPage = new TemplateFrontPageNoAdditional(this.templateDataFrontPage, pageSize, bleedBox);
            }
            else
            {
                this.frontPage = new TemplateFrontPage(this.templateDataFrontPage, pageSize, bleedBox);
            }
            this.frontPage.UpdateLayout();
            return new DocumentPage(this.frontPage, pageSize, bleedBox, bleedBox);
        }

        private DocumentPage CreatePage(int pageNumber)
        {
            // The cursor is past the last range, for example when more graph pages are requested
            // than PageCount counts.
            if (this.ranges.Count <= this.currentRange)
            {
                Logger.Error(CultureInfo.InvariantCulture, "MeasurementPaginator: pageNumber too high");
                return DocumentPage.Missing;
            }

            PrintRange range = this.ranges[this.currentRange];
            // With range 100..750 and 300 units per page, slice 2 runs from 700 to 1000 and the
            // graph range is clipped to 700..750.
            double start = range.Start + (this.unitsPerPage * this.currentRangePage);
            double end = range.Start + (this.unitsPerPage * (this.currentRangePage + 1));
            GraphRange graphRange = new GraphRange(start, Math.Min(end, range.End));
            // Share of the page width that the clipped slice fills, 50 / 300 ≈ 0.17 in that
            // example; a full slice gives 1.
            double horScale = (Math.Min(end, range.End) - start) / (end - start);
            // Arises when end equals start (0/0); the slice is then drawn at full scale.
            if (double.IsNaN(horScale) || double.IsInfinity(horScale))
            {
                horScale = 1;
            }

            // Same 1% rule as PageCount: for 100..750, slice 1 ends at 700 leaving 50, so slice 2
            // follows; slice 2 ends at 1000 leaving -250, so the cursor jumps to the next range,
            // giving the 3 pages PageCount predicts.
            if (range.End - end < (this.unitsPerPage * MinPageRangeFactor))
            {
                this.currentRange++;
                this.currentRangePage = 0;
            }
            else
            {
                this.currentRangePage++;
            }

            // The previous graph page's data is disposed and its control detached before the new
            // one is built, so only one graph page holds live data.
            this.templateDataGraphPage?.Dispose();
            if (this.graphPage != null)
            {
                this.graphPage.DataContext = null;
            }
            this.templateDataGraphPage = new TemplateData(PageSize, horScale, this.viewMeasurement, waveformGraphSettings, this.trendGraphSettings, this.ecgMelrotorSettings);
            this.templateDataGraphPage.TotalPages = this.PageCount;
            this.templateDataGraphPage.CurrentPage = pageNumber + 1;
            this.templateDataGraphPage.MmPerSec = this.mmPerSec;
            this.graphPage = new TemplateGraphPage(this.templateDataGraphPage, this.PageSize, new Rect(this.PageSize));
            this.graphPage.UpdateGraphs(graphRange, this.printMarkers, this.printRecordingMarkers, range.Label);
            SignalPartOfGraph = this.graphPage.SignalDrawAreaWidth;

            return new DocumentPage(this.graphPage, this.PageSize, new Rect(this.PageSize), new Rect(this.PageSize));
        }

        private DocumentPage CreateCRTPage(int pageNumber)
        {
            if (this.crtPage != null)
            {
                this.crtPage.DataContext = null;
            }
            this.templateDataCRTPage = new TemplateDataCRT(PageSize, this.viewMeasurement);
            this.templateDataCRTPage.TotalPages = this.PageCount;
            this.templateDataCRTPage.CurrentPage = pageNumber + 1;
            this.crtPage = new TemplateCRTPage(this.templateDataCRTPage, this.PageSize, new Rect(this.PageSize));
            return new DocumentPage(this.crtPage, this.PageSize, new Rect(this.PageSize), new Rect(this.PageSize));
        }

        /// <summary>
        /// Values passed as fallbacks: front page, CRT page and both marker flags true, HRV graphs
        /// and GAT false, mmPerSec 25, unitsPerPage -1.
        /// </summary>
        private void ParseSettings(XElement pageSettings)
        {
            this.printFrontPage = pageSettings.Attribute("PrintFrontPage").ParseBoolean(true);
            this.printCRTPage = pageSettings.Attribute("PrintCRTPage").ParseBoolean(true);
            this.mmPerSec = pageSettings.Attribute("MmPerSec").ParseDouble(25);
            this.unitsPerPage = pageSettings.Attribute("UnitsPerPage").ParseDouble(-1);
            this.printMarkers = pageSettings.Attribute("PrintMarkers").ParseBoolean(true);
            this.printRecordingMarkers = pageSettings.Attribute("PrintRecordingMarkers").ParseBoolean(true);
            this.printHRVGraphs = pageSettings.Attribute("PrintHRVGraphs").ParseBoolean(false);
            this.printGAT = pageSettings.Attribute("PrintGAT").ParseBoolean(false);

            // Each Range child becomes one PrintRange in document order, which is the order its
            // pages print; Origin, Start and End fall back to 0 and Label to empty.
            foreach (XElement rngElement in pageSettings.Elements("Range"))
            {
                PrintRange rng = new PrintRange(rngElement.Attribute("Origin").ParseDouble(0),
                                                rngElement.Attribute("Start").ParseDouble(0),
                                                rngElement.Attribute("End").ParseDouble(0),
                                                rngElement.Attribute("Label").ParseString(string.Empty));
                this.ranges.Add(rng);
            }
        }

        /// <summary>
        /// Each field is set to null after it is released, so a second call finds nothing left to
        /// release.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.templateDataFrontPage != null)
                {
                    this.templateDataFrontPage.Dispose();
                    this.templateDataFrontPage = null;
                }
                if (this.templateDataGraphPage != null)
                {
                    this.templateDataGraphPage.Dispose();
                    this.templateDataGraphPage = null;
                }
                if (this.frontPage != null)
                {
                    this.frontPage.DataContext = null;
                    this.frontPage = null;
                }
                if (this.graphPage != null)
                {
                    this.graphPage.DataContext = null;
                    this.graphPage = null;
                }
            }
        }
    }
}
