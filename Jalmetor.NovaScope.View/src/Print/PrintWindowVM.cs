/*
 * Runs the print window for the active measurement. It holds the user's print choices (printer,
 * paper, orientation, range, scaling and which graphs to include) and turns them into a page size
 * and a PageSettings XML element. A measurement paginator uses both to render an XPS document,
 * which goes to a preview, a file, a PDF passed to viewHIS, or a printer. Property setters funnel
 * into UpdatePrintRange, UpdatePageValues and UpdateUI, and all three return at once while the
 * constructor is running. Print, preview and publish each set a busy flag and hook a handler onto
 * one shared DispatcherTimer: the handler does the work on its first tick and unhooks itself on
 * the next. Printer choices are loaded from and written back to a PrinterSettings reference, and
 * the number of pages is capped by the process's private memory use.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Printing;
using System.Printing.Interop;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Xps.Packaging;
using System.Xml.Linq;
using Jalmetor.Connectivity.Enums;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.General.Enums.GAT;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model;
using Jalmetor.NovaScope.Model.GAT;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.Gat;
using Jalmetor.NovaScope.Settings.Helpers;
using Jalmetor.NovaScope.Settings.LanguageStore;
using Jalmetor.NovaScope.ViewModel;
using Jalmetor.NovaScope.ViewModel.Dialogs;
using Jalmetor.NovaScope.ViewModel.Graph;
using Jalmetor.NovaScope.ViewModel.Navigation;
using Jalmetor.NovaScope.ViewModel.Views;
using PrinterSettings = Jalmetor.NovaScope.Settings.PrinterSettings;
using Range = Jalmetor.NovaScope.Model.Range;

namespace Jalmetor.NovaScope.View.Print
{
   public class PrintWindowVM : INotifyPropertyChanged
   {
      /// <summary>
      /// Name of the probe file that SelectLocationForPcApp writes into the chosen folder and then
      /// deletes; writing, reading back and comparing TestFileContents shows the folder is both
      /// writable and readable.
      /// </summary>
      private const string TestFileName = "test.tmp";

      private const string TestFileContents = "contents";

      /// <summary>
      /// Pseudo-printer name compared against SelectedPrinter; it selects plain XPS output, is not
      /// a print queue, and is not added by AvailablePrinters.
      /// </summary>
      private const string XPSPrinterName = "XPS";

      /// <summary>
      /// Pseudo-printer that AvailablePrinters always puts first and falls back to; the same text
      /// names the subfolder of the measurement directory where PDFs are stored and listed by
      /// AvailablePdfs.
      /// </summary>
      private const string PDFPrinterName = "PDF";

      /// <summary>
      /// Prefix of the network printer entry. AvailablePrinters appends directMode to it, and any
      /// SelectedPrinter containing this text is treated as the network printer by the status,
      /// location, type and printing code.
      /// </summary>
      private static readonly string NetworkPrinterName = LanguageStore.Instance.GetString("HardwarePrinters.NetworkPrinterName");

      private static readonly string NetworkPrinterDescription = LanguageStore.Instance.GetString("HardwarePrinters.NetworkPrinterDescription");

      /// <summary>
      /// Notice appended once to the print comments for a network printer whose validated flag is
      /// "False"; AdditionalValidationComments strips it again for any other printer.
      /// </summary>
      private static readonly string PrinterNotValidated = LanguageStore.Instance.GetString("HardwarePrinters.PrinterNotValidated");

      /// <summary>
      /// Choices offered by AspectRatios; UpdatePageValues divides the ECG scaling by the selected
      /// value to get millimetres per second.
      /// </summary>
      private readonly List<double> aspectRatioOptions;

      /// <summary>
      /// Printable regions, rebuilt by RefreshData from the range selection and the visible
      /// recording markers and sorted by start; TotalPageCount, SelectionDuration and
      /// CreatePrinterSettings all walk this list.
      /// </summary>
      private readonly List<PrintRange> availablePrintRanges;

      /// <summary>
      /// True only while the constructor runs. UpdatePrintRange, UpdatePageValues and UpdateUI
      /// return immediately while it is set, so the property assignments in the constructor only
      /// store values and build no paginator.
      /// </summary>
      private readonly bool isConstructorBusy;

      private readonly LoginManager loginManager;

      /// <summary>
      /// Margin per side in whole millimetres, worked out in the constructor; UpdatePageValues
      /// subtracts twice this value from the page width.
      /// </summary>
      private readonly int marginLandscapeInMm;

      /// <summary>
      /// marging used if printing portrait
      /// </summary>
      private readonly int marginPortraitInMm;

      /// <summary>
      /// When true, the constructor writes a PDF with an "_AUT" suffix and no user choices.
      /// PrintToFile then returns an existing file of that name instead of writing it again.
      /// </summary>
      private readonly bool printDefault;

      /// <summary>
      /// Reference to the stored PrinterSettings. LoadPrinterSettings reads it, and
      /// SaveLocalPrinterSettings replaces its Setting with a new object on each change.
      /// </summary>
      private readonly SettingReference<PrinterSettings> printerSettingsRef;

      /// <summary>
      /// Key under which the in-memory preview package is registered in PackageStore; it is removed
      /// before each preview, after each preview and when the window closes.
      /// </summary>
      private readonly Uri printPreviewUri;

      /// <summary>
      /// Timer used for times when busy so that the UI will not really busy..
      /// </summary>
      private readonly DispatcherTimer timer;

      /// <summary>
      /// Speeds listed in TraceSpeed; changing the selection only triggers a page-value
      /// recalculation here.
      /// </summary>
      private readonly List<double?> traceSpeedOptions;

      /// <summary>
      /// Directory and file-name chooser state; PrintToFile reads the chosen folder and file name
      /// back from it after either location method has run.
      /// </summary>
      private readonly ViewFiles viewFiles;

      private readonly ViewHis viewHIS;

      private readonly IViewManager viewManager;

      private readonly ViewMeasurement viewMeasurement;

      /// <summary>
      /// Raw comment text. Reads go through AdditionalValidationComments, which may add or remove
      /// the not-validated notice before returning it.
      /// </summary>
      private string additionalPrintComments;

      private bool aspectRatioEnabled;

      private List<PaperSize> availablePaperSizes;

      /// <summary>
      /// Host part of the network printer. An empty value offers no network entry; otherwise it is
      /// the target for PrintHelper and the host checked by PrinterLocation and PrinterStatus.
      /// </summary>
      private string directMode;

      /// <summary>
      /// Folder chosen in the PC application's save dialog.
      /// </summary>
      private string pcAppDirectory;

      private bool isBusyCreatingPreview;

      private bool isBusyPrinting;

      private bool isBusyPublish;

      private bool isLoadingPrinterSettings;

      private bool isPortraitOrientation;

      private bool mmPerSecondEnabled;

      private double mmPerSecondValue;

      private bool printEventMarkers;

      private bool printFrontPage;

      private bool printGAT;

      private bool printHRVGraphs;

      private EPrintRange printRangeType;

      private bool printRecordingMarkers;

      private bool printTrendGraphs;

      /// <summary>
      /// Zero means not set: PrintUnitStart and PrintUnitEnd then return the measurement's begin or
      /// end.
      /// </summary>
      private long printUnitBegin;

      private long printUnitEnd;

      private bool printWaveformGraphs;

      private bool secondsPerPageEnabled;

      private int secondsPerPageValue;

      private string selectedPrinter;

      private PrintRange selectedPrintRange;

      /// <summary>
      /// Validation flag as text; PrinterDescription looks for "True" in it and
      /// AdditionalValidationComments compares it with "False".
      /// </summary>
      private string validated;

      /// <summary>
      /// How much memory is in use by this process
      /// horrible fix to prevent the desktop from becoming instable when doing a lot of printing
      /// </summary>
      private readonly PerformanceCounter memCounterNova;

      /// <summary>
      /// boolean to check if the we've seen "too little memory"-warning
      /// </summary>
      private bool memoryWarningFlag;

      /// <summary>
      /// below this memory use the maximum number of pages can be printed
      /// </summary>
      private const int MemoryLowerLimit = 900;

      /// <summary>
      /// stop printing completely if memory use reaches this limit
      /// </summary>
      private const int MemoryHigherLimit = 1100;
      /// <summary>
      /// Page cap when memory use is below MemoryLowerLimit or the memory counter could not be
      /// created.
      /// </summary>
      private const int MaxPagesPrintable = 50;
      /// <summary>
      /// Megabytes reserved per page between the two limits: pages = floor((MemoryHigherLimit -
      /// used MB) / MbPerPage).
      /// </summary>
      private const int MbPerPage = 4;

      /// <summary>
      /// Wires up paper sizes, saved printer settings, commands and scaling options, then builds
      /// the region list through RefreshData. With printDefault set, it also computes the range and
      /// page values and prints at once.
      /// </summary>
      internal PrintWindowVM(IViewManager viewManager, ViewFiles viewFiles, ViewMeasurement viewMeasurement, ViewHis viewHIS, LoginManager loginManager, bool printDefault)
      {
         // Readonly, but it can still be assigned inside the constructor; it is cleared again once
         // all defaults are in place.
         isConstructorBusy = true;

         this.viewFiles = viewFiles;
         this.viewMeasurement = viewMeasurement;
         this.loginManager = loginManager;
         this.viewHIS = viewHIS;
         this.viewManager = viewManager;
         this.printDefault = printDefault;
         timer = new DispatcherTimer();

         try
         {
            // If the performance category or process instance cannot be found, the constructor
            // throws InvalidOperationException. The counter then stays null and PagePossible falls
            // back to MaxPagesPrintable.
            memCounterNova = new PerformanceCounter("Process", "Working Set - Private", ProcessHelper.GetNovaProcessName());
         }
         catch (InvalidOperationException)
         {
            memCounterNova = null;
         }

         availablePrintRanges = new List<PrintRange>();

         // Must run before LoadPrinterSettings, because this creates PaperKinds and
         // LoadPrinterSettings assigns its selected item.
         LoadPaperSizes();

         UnitsPerPage = 5000;
         MmPerSec = 25;

         traceSpeedOptions = new List<double?> { 6.25, 12.5, 25.0, 50.0 };
         TraceSpeed = new("PrintScaling", traceSpeedOptions, true);

         // The loaded setting is replaced by a new PrinterSettings built from it before any value
         // is read or changed.
         printerSettingsRef = new(SettingsManager.Instance.GetSetting<PrinterSettings>(nameof(PrinterSettings)));
         printerSettingsRef.Setting = new PrinterSettings(printerSettingsRef.Setting);

         // Subscribed before the saved paper kind is assigned. A save caused by that assignment is
         // suppressed by isLoadingPrinterSettings, and page and UI updates are suppressed by
         // isConstructorBusy.
         PaperKinds.SelectedItemChanged += PaperKinds_SelectItemChanged;

         LoadPrinterSettings();

         // Preview and print share CanPrint. Publish also needs CanPublish and the PDF entry.
         // Previewing an old PDF needs a chosen file and the PDF entry.
         PrintPreview = new(_ => CanPrint, _ => DoPrintPreview());
         PrintDocument = new(_ => CanPrint, _ => DoPrintDocument());
         PublishDocument = new(_ => CanPrint && CanPublish && IsPdfPrinterSelected, _ => DoPrintPublishDocument());
         PreviewOldPdfDocument = new(_ => !string.IsNullOrWhiteSpace(SelectedOldPdf) && IsPdfPrinterSelected, _ => ShowPrintPreviewOfPdf(SelectedOldPdf));

         TraceSpeed.SelectedItemChanged += TraceSpeed_SelectedItemChanged;

         //set padding going into paginator
         var padding = 0.05;
         // Trace with a factory margin of 20 mm: the padding on both sides is 2 × 0.05 × 25.4 =
         // 2.54 mm, (20 − 2.54) / 2 = 8.73, rounded to one decimal gives 8.7, and the int cast
         // truncates it to 8.
         marginLandscapeInMm = (int)(Math.Round((FactorySettings.Instance.MarginLandscapeInMm - 2 * padding * 25.4) / 2, 1));
         marginPortraitInMm = (int)(Math.Round((FactorySettings.Instance.MarginPortraitInMm - 2 * padding * 25.4) / 2, 1));

         // Used only as a key for PackageStore and XpsDocument; nothing is fetched from it.
         printPreviewUri = new Uri("memorystream://printpreview.example/printpreview.xaml");

         printFrontPage = true;
         // While isConstructorBusy is set, these setters only store values. RefreshData below may
         // still change the range type to SelectedRegion (a range is selected) or All (no
         // regions).
         PrintRange = EPrintRange.AllAvailableRegions;
         PortraitOrientation = false;
         // Zero means not computed yet; TotalPageCount replaces it with TotalUnits the first time
         // it is read while zero.
         UnitsPerPage = 0;
         MmPerSec = 0;
         SecondsPerPageEnabled = true;
         SecondsPerPageValue = 60;
         MmPerSecondEnabled = false;
         MmPerSecondValue = 25;
         aspectRatioOptions = new List<double> { 0.5, 0.6, 0.75, 0.9, 1.0, 1.5, 2.0 };
         AspectRatios = new("PrintScaling", aspectRatioOptions, true);
         AspectRatios.SelectedItemChanged += AspectRatios_SelectedItemChanged;
         AspectRatioEnabled = false;
         // RefreshData's own update calls return here because the constructor flag is still set;
         // that is why the default-print path repeats them below.
         RefreshData();

         isConstructorBusy = false;

         // Default printing shows no window, so the report is written here at once. No window
         // sets the range and page values either, so they are worked out here first.
         if (printDefault)
         {
            // The flag is set directly so DoPrintDocumentNow takes its printing branch.
            isBusyPrinting = true;
            UpdatePrintRange();
            UpdatePageValues();
            // Called directly rather than through the timer, so only the printing branch runs and
            // the timer is never started for this print.
            DoPrintDocumentNow(this, EventArgs.Empty);
         }
      }

      /// <summary>
      /// Raised by PagePossible when memory use leaves room for no pages.
      /// </summary>
      public event Action RequestClose;

      /// <summary>
      /// Starts with an empty delegate, so the event is never null even when no view has
      /// subscribed.
      /// </summary>
      public event PropertyChangedEventHandler PropertyChanged = delegate { };

      public RelayCommand PrintPreview { get; }

      public RelayCommand PrintDocument { get; }

      public RelayCommand PublishDocument { get; }

      public RelayCommand PreviewOldPdfDocument { get; private set; }

      public OptionEnumList<double?> TraceSpeed { get; }

      public OptionEnumList<double> AspectRatios { get; }

      public bool IsBusyPrinting
      {
         get => isBusyPrinting;
         private set
         {
            isBusyPrinting = value;
            OnPropertyChanged(nameof(IsBusyPrinting));
         }
      }

      public bool IsBusyCreatingPreview
      {
         get => isBusyCreatingPreview;
         private set
         {
            isBusyCreatingPreview = value;
            OnPropertyChanged(nameof(IsBusyCreatingPreview));
         }
      }

      public bool IsBusyPublish
      {
         get => isBusyPublish;
         private set
         {
            isBusyPublish = value;
            OnPropertyChanged(nameof(IsBusyPublish));
         }
      }

      /// <summary>
      /// Reading this can change SelectedPrinter: a blank choice, or one not in the list, switches
      /// to the PDF entry, and that saves settings and raises UI updates. For directMode "lab1" the
      /// list is PDF, the network prefix followed by "lab1", then the full names of the installed
      /// queues.
      /// </summary>
      public IEnumerable<string> AvailablePrinters
      {
         get
         {
            var printers = new List<string> { PDFPrinterName };

            if (directMode.Length > 0)
            {
               printers.Add(NetworkPrinterName + directMode);
            }

            printers.AddRange(Printers.AvailablePrinters.Select(queue => queue.FullName));

            if (string.IsNullOrWhiteSpace(SelectedPrinter) || !printers.Contains(SelectedPrinter))
            {
               SelectedPrinter = printers[0];
            }

            return printers;
         }
      }

      /// <summary>
      /// Files in the PDF subfolder of the active measurement's storage directory; a missing folder
      /// gives an empty list. Directory.GetFiles returns full paths, so SelectedOldPdf holds a full
      /// path.
      /// </summary>
      public IEnumerable<string> AvailablePdfs
      {
         get
         {
            var pdfPath = Path.Combine(FactorySettings.Instance.MeasurementRootDirectory, viewMeasurement.ActiveMeasurement?.MeasurementStorageDirectory ?? "", PDFPrinterName);
            if (!Directory.Exists(pdfPath))
            {
               return Enumerable.Empty<string>();
            }
            return Directory.GetFiles(pdfPath);
         }
      }

      /// <summary>
      /// True for the network entry and for queue printers, false for the PDF and XPS
      /// pseudo-printers.
      /// </summary>
      public bool IsPrinterSelected => !string.IsNullOrWhiteSpace(SelectedPrinter) && !PDFPrinterName.Equals(SelectedPrinter) && !XPSPrinterName.Equals(SelectedPrinter);

      public bool IsPdfPrinterSelected => !string.IsNullOrWhiteSpace(SelectedPrinter) && PDFPrinterName.Equals(SelectedPrinter);

      /// <summary>
      /// At least one of waveform or trend graphs must be chosen; HRV or GAT on its own does not
      /// enable printing. Both busy flags block a second run.
      /// </summary>
      public bool CanPrint => !string.IsNullOrEmpty(SelectedPrinter) && (PrintWaveformGraphs || PrintTrendGraphs) && !isBusyCreatingPreview && !isBusyPrinting;

      /// <summary>
      /// Publishing needs a patient HIS id, a HIS system turned on and a logged-in user; the
      /// command adds the PDF-entry check.
      /// </summary>
      public bool CanPublish => !string.IsNullOrWhiteSpace(viewMeasurement?.ActiveMeasurement?.PatientData?.HisId) && viewHIS.IsAnyHisSystemTurnedOn && loginManager.IsUserLoggedIn;

      public IList<PrintRange> AvailablePrintRanges => availablePrintRanges;

      /// <summary>
      /// Indicates whether ranges can be selected. Can't be selected if at least one range isn't available.
      /// </summary>
      public bool RangeSelectionEnabled => AvailablePrintRanges.Count > 0;

      /// <summary>
      /// −1 when no measurement is active; PrintUnitStart casts this value when its own field is
      /// zero.
      /// </summary>
      public double MeasurementBegin => viewMeasurement.ActiveMeasurement?.MeasurementBegin ?? -1;

      public string ReportVersion => viewMeasurement.ActiveMeasurement?.ReportVersion ?? string.Empty;

      public TimeSpan MeasurementDuration => TimeConverter.RelativeTimeToTimeSpan(MeasurementEnd - MeasurementBegin);

      /// <summary>
      /// Duration covered by the current range type. All regions sums the region widths: regions of
      /// 30 s and 45 s give 75 s. Current screen uses the X range of the first graph. All, or any
      /// other value, gives the whole measurement. Empty lists give zero.
      /// </summary>
      public TimeSpan SelectionDuration
      {
         get
         {
            var selectedDuration = TimeSpan.FromSeconds(0);
            switch (printRangeType)
            {
               case EPrintRange.AllAvailableRegions:
                  if (availablePrintRanges.Count > 0)
                  {
                     foreach (var printRange in this.AvailablePrintRanges)
                     {
                        selectedDuration += TimeConverter.RelativeTimeToTimeSpan(printRange.End - printRange.Start);
                     }
                  }

                  break;
               case EPrintRange.SelectedRegion:
                  if (selectedPrintRange != null)
                  {
                     selectedDuration = TimeConverter.RelativeTimeToTimeSpan(selectedPrintRange.End - selectedPrintRange.Start);
                  }

                  break;
               case EPrintRange.CurrentScreen:
                  if (viewMeasurement.GraphContainerData.ReadOnlyGraphDataObjects.Count > 0)
                  {
                     var range = viewMeasurement.GraphContainerData.ReadOnlyGraphDataObjects[0].ScaleX.UnitRange;

                     selectedDuration = TimeConverter.RelativeTimeToTimeSpan(range.Max - range.Min);
                  }

                  break;
               case EPrintRange.All:
               default:
                  selectedDuration = this.MeasurementDuration;
                  break;
            }

            return selectedDuration;
         }
      }

      public double MeasurementEnd => viewMeasurement.ActiveMeasurement?.MeasurementEnd ?? -1;

      /// <summary>
      /// Scaling flags only notify the UI; ScalingClick recomputes the page values after setting
      /// all three flags.
      /// </summary>
      public bool SecondsPerPageEnabled
      {
         get => secondsPerPageEnabled;
         set
         {
            secondsPerPageEnabled = value;
            this.UpdateUI();
         }
      }

      /// <summary>
      /// The page values are recomputed even when seconds-per-page mode is off; UpdatePageValues
      /// decides which mode applies.
      /// </summary>
      public int SecondsPerPageValue
      {
         get => secondsPerPageValue;
         set
         {
            secondsPerPageValue = value;
            this.UpdatePageValues();
            this.UpdateUI();
         }
      }

      public bool MmPerSecondEnabled
      {
         get => mmPerSecondEnabled;
         set
         {
            mmPerSecondEnabled = value;
            this.UpdateUI();
         }
      }

      /// <summary>
      /// Used only when MmPerSecondEnabled is set; UpdatePageValues divides the usable page width
      /// by it to get the seconds per page.
      /// </summary>
      public double MmPerSecondValue
      {
         get => mmPerSecondValue;
         set
         {
            mmPerSecondValue = value;
            this.UpdatePageValues();
            this.UpdateUI();
         }
      }

      /// <summary>
      /// AspectRatioEnabled is checked together with MmPerSecondEnabled, and millimetres per second
      /// wins when both are set.
      /// </summary>
      public bool AspectRatioEnabled
      {
         get => aspectRatioEnabled;
         set
         {
            aspectRatioEnabled = value;
            this.UpdateUI();
         }
      }

      /// <summary>
      /// Orientation is saved right away and changes the page width, which in turn changes the
      /// units per page.
      /// </summary>
      public bool PortraitOrientation
      {
         get => isPortraitOrientation;
         set
         {
            isPortraitOrientation = value;
            this.SaveLocalPrinterSettings();
            this.UpdatePageValues();
            this.UpdateUI();
         }
      }

      /// <summary>
      /// Derived from PortraitOrientation, so setting it saves and updates through that setter.
      /// </summary>
      public bool LandscapeOrientation
      {
         get => !(PortraitOrientation);
         set => PortraitOrientation = !value;
      }

      /// <summary>
      /// Unknown is ignored and the previous range type is kept.
      /// </summary>
      public EPrintRange PrintRange
      {
         get => printRangeType;
         set
         {
            if (value == EPrintRange.Unknown)
            {
               return;
            }

            printRangeType = value;
            this.UpdatePrintRange();
            this.UpdatePageValues();
            this.UpdateUI();
         }
      }

      /// <summary>
      /// Choosing a region also forces the SelectedRegion range type, without going through the
      /// PrintRange setter.
      /// </summary>
      public PrintRange SelectedPrintRange
      {
         get => selectedPrintRange;
         set
         {
            selectedPrintRange = value;
            printRangeType = EPrintRange.SelectedRegion;
            this.UpdatePrintRange();
            this.UpdatePageValues();
            this.UpdateUI();
         }
      }

      public bool PrintEventMarkers
      {
         get => printEventMarkers;
         set
         {
            printEventMarkers = value;
            this.UpdateUI();
         }
      }

      public bool PrintRecordingMarkers
      {
         get => printRecordingMarkers;
         set
         {
            printRecordingMarkers = value;
            this.UpdateUI();
         }
      }

      public bool PrintFrontPage
      {
         get => printFrontPage;
         set
         {
            printFrontPage = value;
            this.UpdateUI();
         }
      }

      /// <summary>
      /// UpdatePageValues builds a paginator from these choices, so switching a graph type can
      /// change the signal share of the page width.
      /// </summary>
      public bool PrintWaveformGraphs
      {
         get => printWaveformGraphs;
         set
         {
            printWaveformGraphs = value;
            this.UpdatePageValues();
            this.UpdateUI();
         }
      }

      public bool PrintHRVGraphs
      {
         get => printHRVGraphs;
         set
         {
            printHRVGraphs = value;
            this.UpdatePageValues();
            this.UpdateUI();
         }
      }

      /// <summary>
      /// Takes effect only for measurements with visible maneuvers, where it switches to the GAT
      /// paginator and adds maneuver pages to TotalPageCount.
      /// </summary>
      public bool PrintGAT
      {
         get => printGAT;
         set
         {
            printGAT = value;
            this.UpdatePageValues();
            this.UpdateUI();
         }
      }

      public bool PrintTrendGraphs
      {
         get => printTrendGraphs;
         set
         {
            printTrendGraphs = value;
            this.UpdatePageValues();
            this.UpdateUI();
         }
      }

      /// <summary>
      /// A stored zero falls back to MeasurementBegin. UpdatePrintRange writes the start and end
      /// for the selected-region, current-screen and all types.
      /// </summary>
      public long PrintUnitStart
      {
         get => printUnitBegin == 0 ? (long)MeasurementBegin : printUnitBegin;
         set => printUnitBegin = value;
      }

      public long PrintUnitEnd
      {
         get => printUnitEnd == 0 ? (long)MeasurementEnd : printUnitEnd;
         set => printUnitEnd = value;
      }


      public bool Printed { get; set; }

      /// <summary>
      /// Queue printers report their own description. The network entry reports its fixed
      /// description followed by validated or not validated, depending on whether the validated
      /// flag contains "True". Anything else gives an empty string.
      /// </summary>
      public string PrinterDescription
      {
         get
         {
            if (CurrentPrinterQueue != null)
            {
               return CurrentPrinterQueue.Description;
            }
            else
            {
               if (SelectedPrinter.Contains(NetworkPrinterName))
               {
                  return NetworkPrinterDescription + (validated.Contains("True") ? $" {LanguageStore.Instance.GetString("PrintWindow.Description.Validated")}" : $" {LanguageStore.Instance.GetString("PrintWindow.Description.NotValidated")}");
               }

               return string.Empty;
            }
         }
      }

      /// <summary>
      /// For the network entry, directMode is resolved through PrintHelper. If the resolved address
      /// text contains directMode, the host was already given as an address and is shown alone;
      /// otherwise it is shown as "host (address)".
      /// </summary>
      public string PrinterLocation
      {
         get
         {
            if (CurrentPrinterQueue != null)
            {
               return string.IsNullOrEmpty(CurrentPrinterQueue.Location) ? LanguageStore.Instance.GetString("PrintWindow.Status.UnknownLocation") : CurrentPrinterQueue.Location;
            }
            else
            {
               if (SelectedPrinter.Contains(NetworkPrinterName))
               {
                  var ipAddress = PrintHelper.CheckHostIp(directMode, 9100);

                  if (ipAddress != null && ipAddress.ToString().Contains(directMode))
                  {
                     return directMode;
                  }

                  return $"{directMode} ({ipAddress})";
               }

               return string.Empty;
            }
         }
      }

      /// <summary>
      /// Each set queue flag appends its localized text and a space, so Paused together with
      /// TonerLow gives both texts in that order; no flag gives Ready. Without a queue, PDF and XPS
      /// are ready and the network entry is offline unless its host and port answer.
      /// </summary>
      public string PrinterStatus
      {
         get
         {
            if (CurrentPrinterQueue != null)
            {
               string printerStatus = string.Empty;
               var        printQueueStatus                   = CurrentPrinterQueue.QueueStatus;
               if ((printQueueStatus & PrintQueueStatus.PaperProblem) == PrintQueueStatus.PaperProblem)
               {
                  printerStatus += $"{LanguageStore.Instance.GetString("PrintWindow.Status.PaperProblem")} ";
               }

               if ((printQueueStatus & PrintQueueStatus.NoToner) == PrintQueueStatus.NoToner)
               {
                  printerStatus += $"{LanguageStore.Instance.GetString("PrintWindow.Status.NoToner")} ";
               }

               if ((printQueueStatus & PrintQueueStatus.DoorOpen) == PrintQueueStatus.DoorOpen)
               {
                  printerStatus += $"{LanguageStore.Instance.GetString("PrintWindow.Status.DoorOpen")} ";
               }

               if ((printQueueStatus & PrintQueueStatus.Error) == PrintQueueStatus.Error)
               {
                  printerStatus += $"{LanguageStore.Instance.GetString("PrintWindow.Status.Error")} ";
               }

               if ((printQueueStatus & PrintQueueStatus.NotAvailable) == PrintQueueStatus.NotAvailable)
               {
                  printerStatus += $"{LanguageStore.Instance.GetString("PrintWindow.Status.NotAvailable")} ";
               }

               if ((printQueueStatus & PrintQueueStatus.Offline) == PrintQueueStatus.Offline)
               {
                  printerStatus += $"{LanguageStore.Instance.GetString("PrintWindow.Status.Offline")} ";
               }

               if ((printQueueStatus & PrintQueueStatus.OutOfMemory) == PrintQueueStatus.OutOfMemory)
               {
                  printerStatus += $"{LanguageStore.Instance.GetString("PrintWindow.Status.OutOfMemory")} ";
               }

               if ((printQueueStatus & PrintQueueStatus.PaperOut) == PrintQueueStatus.PaperOut)
               {
                  printerStatus += $"{LanguageStore.Instance.GetString("PrintWindow.Status.NoPaper")} ";
               }

               if ((printQueueStatus & PrintQueueStatus.OutputBinFull) == PrintQueueStatus.OutputBinFull)
               {
                  printerStatus += $"{LanguageStore.Instance.GetString("PrintWindow.Status.OutputBinFull")} ";
               }

               if ((printQueueStatus & PrintQueueStatus.PaperJam) == PrintQueueStatus.PaperJam)
               {
                  printerStatus += $"{LanguageStore.Instance.GetString("PrintWindow.Status.PaperJam")} ";
               }

               if ((printQueueStatus & PrintQueueStatus.Paused) == PrintQueueStatus.Paused)
               {
                  printerStatus += $"{LanguageStore.Instance.GetString("PrintWindow.Status.Paused")} ";
               }

               if ((printQueueStatus & PrintQueueStatus.TonerLow) == PrintQueueStatus.TonerLow)
               {
                  printerStatus += $"{LanguageStore.Instance.GetString("PrintWindow.Status.TonerLow")} ";
               }

               if ((printQueueStatus & PrintQueueStatus.UserIntervention) == PrintQueueStatus.UserIntervention)
               {
                  printerStatus += $"{LanguageStore.Instance.GetString("PrintWindow.Status.UserIntervention")} ";
               }

               return string.IsNullOrEmpty(printerStatus) ? LanguageStore.Instance.GetString("PrintWindow.Status.Ready") : printerStatus;
            }
            else
            {
               if (PDFPrinterName.Equals(SelectedPrinter) || XPSPrinterName.Equals(SelectedPrinter))
               {
                  return LanguageStore.Instance.GetString("PrintWindow.Status.Ready");
               }
               else
               {
                  if (SelectedPrinter.Contains(NetworkPrinterName))
                  {
                     if (!PrintHelper.CheckHostIpAndPortNumber(directMode, 9100))
                     {
                        return $"{LanguageStore.Instance.GetString("PrintWindow.Status.Offline")}";
                     }

                     return LanguageStore.Instance.GetString("PrintWindow.Status.Ready");
                  }

                  return LanguageStore.Instance.GetString("PrintWindow.Status.NoPrinterSelected");
               }
            }
         }
      }

      /// <summary>
      /// Driver name for queue printers, or the network prefix for the network entry.
      /// </summary>
      public string PrinterType
      {
         get
         {
            if (CurrentPrinterQueue != null)
            {
               return string.IsNullOrEmpty(CurrentPrinterQueue.QueueDriver.Name) ? LanguageStore.Instance.GetString("PrintWindow.Status.UnknownType") : CurrentPrinterQueue.QueueDriver.Name;
            }
            else
            {
               if (SelectedPrinter.Contains(NetworkPrinterName))
               {
                  return NetworkPrinterName;
               }

               return string.Empty;
            }
         }
      }

      /// <summary>
      /// Name of a previously generated pdf file of which a preview can be shown.
      /// </summary>
      public string SelectedOldPdf { get; set; }

      /// <summary>
      /// Assigning the same value returns at once, so it neither saves nor refreshes. The new name
      /// is saved before the queue lookup. A queue found by full name becomes
      /// Printers.DefaultPrinter; a name with no match leaves CurrentPrinterQueue null.
      /// </summary>
      public string SelectedPrinter
      {
         get => selectedPrinter;
         set
         {
            if (selectedPrinter == value)
            {
               return;
            }

            selectedPrinter = value;
            this.SaveLocalPrinterSettings();
            if (XPSPrinterName.Equals(value) || PDFPrinterName.Equals(value))
            {
               selectedPrinter = value;
               CurrentPrinterQueue = null;
            }
            else if (selectedPrinter.Contains(NetworkPrinterName))
            {
               CurrentPrinterQueue = null;
            }
            else if (CurrentPrinterQueue == null || !CurrentPrinterQueue.FullName.Equals(value))
            {
               CurrentPrinterQueue = Printers.AvailablePrinters.FirstOrDefault(pq => pq.FullName.Equals(value));
               if (CurrentPrinterQueue != null)
               {
                  selectedPrinter               = value;
                  Printers.DefaultPrinter = CurrentPrinterQueue;
               }
            }

            // Applies orientation, quality and paper to the new queue's print ticket; this does
            // nothing when no queue is selected.
            this.ActivatePrinterSettings();

            this.UpdatePageValues();
            this.UpdateUI();
         }
      }

      public OptionEnumList<PaperKind> PaperKinds { get; private set; }

      /// <summary>
      /// Reading this reads PagePossible, which may show the memory window and request closing.
      /// </summary>
      public bool CanNavigate => TotalPageCount <= PagePossible;

      public string PageStatusText
      {
         get
         {
            string numberOfPagesText;
            if (CanNavigate)
            {
               numberOfPagesText = LanguageStore.Instance.GetString("PrintWindow.NumberOfPages");
            }
            else
            {
               numberOfPagesText = string.Format(LanguageStore.Instance.GetString("PrintWindow.TooHighDynamic"), PagePossible);
            }

            return numberOfPagesText;
         }
      }

      /// <summary>
      /// Counts the front page and the CRT page, then the GAT maneuver pages, then the signal pages
      /// per range. Each maneuver kind adds 2 pages for one maneuver and 2n − 1 for n &gt; 1, so
      /// three stand tests add 5.
      /// </summary>
      public int TotalPageCount
      {
         get
         {
            var totalPageCount = 0;
            if (PrintFrontPage)
            {
               totalPageCount++;
            }

            if (viewMeasurement.ActiveMeasurement?.ActiveApplication.AppType == EApplication.CRT)
            {
               totalPageCount++;
            }
            if (viewMeasurement.ActiveMeasurement?.ActiveApplication.AppType == EApplication.GAT && viewMeasurement.ActiveMeasurement.AllExecutedManeuvers != null && printGAT)
            {
               // Each list holds only non-null, unhidden maneuvers of one kind; a maneuver kind
               // not listed here adds no pages.
               var drugAdministrations = viewMeasurement.ActiveMeasurement.AllExecutedManeuvers.ExecutedManeuvers.Where(x => x != null && x.Name == EGATManeuver.DrugsAdministrationTest && !x.HideManeuver).ToList();

               var standTests = viewMeasurement.ActiveMeasurement.AllExecutedManeuvers.ExecutedManeuvers.Where(x => x != null && x.Name == EGATManeuver.StandTest && !x.HideManeuver).ToList();

               var coldPressorTests = viewMeasurement.ActiveMeasurement.AllExecutedManeuvers.ExecutedManeuvers.Where(x => x != null && x.Name == EGATManeuver.ColdPressorTest && !x.HideManeuver).ToList();

               var carotidSinusMassages = viewMeasurement.ActiveMeasurement.AllExecutedManeuvers.ExecutedManeuvers.Where(x => x != null && x.Name == EGATManeuver.CarotidSinusMassageTest && !x.HideManeuver).ToList();

               var deepBreathingTests = viewMeasurement.ActiveMeasurement.AllExecutedManeuvers.ExecutedManeuvers.Where(x => x != null && x.Name == EGATManeuver.DeepBreathingTest && !x.HideManeuver).ToList();

               var valsalvaTests = viewMeasurement.ActiveMeasurement.AllExecutedManeuvers.ExecutedManeuvers.Where(x => x != null && x.Name == EGATManeuver.Valsalva && !x.HideManeuver).ToList();

               var tiltTableTests = viewMeasurement.ActiveMeasurement.AllExecutedManeuvers.ExecutedManeuvers.Where(x => x != null && x.Name == EGATManeuver.TiltTableTest && !x.HideManeuver).ToList();

               var handGripTests = viewMeasurement.ActiveMeasurement.AllExecutedManeuvers.ExecutedManeuvers.Where(x => x != null && x.Name == EGATManeuver.HandGripTest && !x.HideManeuver).ToList();

               totalPageCount += standTests.Count == 1 ? 2 : standTests.Count > 1 ? standTests.Count * 2 - 1 : 0;

               totalPageCount += coldPressorTests.Count == 1 ? 2 : coldPressorTests.Count > 1 ? coldPressorTests.Count * 2 - 1 : 0;

               totalPageCount += carotidSinusMassages.Count == 1 ? 2 : carotidSinusMassages.Count > 1 ? carotidSinusMassages.Count * 2 - 1 : 0;

               // With HRV graphs each maneuver takes three pages. Valsalva subtracts 2 when there
               // are several, deep breathing subtracts 1, so the two counts differ for the same number
               // of maneuvers.
               totalPageCount += printHRVGraphs ? (valsalvaTests.Count == 1 ? 3 : valsalvaTests.Count > 1 ? valsalvaTests.Count * 3 - 2 : 0) : (valsalvaTests.Count == 1 ? 2 : valsalvaTests.Count > 1 ? valsalvaTests.Count * 2 - 1 : 0);

               // With HRV graphs, two valsalva tests add 3·2 − 2 = 4 pages and two deep-breathing
               // tests add 3·2 − 1 = 5.
               totalPageCount += printHRVGraphs ? (deepBreathingTests.Count == 1 ? 3 : deepBreathingTests.Count > 1 ? deepBreathingTests.Count * 3 - 1 : 0) : (deepBreathingTests.Count == 1 ? 2 : deepBreathingTests.Count > 1 ? deepBreathingTests.Count * 2 - 1 : 0);

               totalPageCount += drugAdministrations.Count == 1 ? 2 : drugAdministrations.Count > 1 ? drugAdministrations.Count * 2 - 1 : 0;

               totalPageCount += tiltTableTests.Count == 1 ? 2 : tiltTableTests.Count > 1 ? tiltTableTests.Count * 2 - 1 : 0;

               totalPageCount += handGripTests.Count == 1 ? 2 : handGripTests.Count > 1 ? handGripTests.Count * 2 - 1 : 0;

               // Each tilt-table test with more than 12 step results adds one more page.
               foreach (var maneuver in tiltTableTests)
               {
                  if (maneuver.ManeuverResults.ManeuverStepResults.Count > 12)
                  {
                     totalPageCount++;
                  }
               }

               // The value from the last drug administration with more than 10 steps carries over to
               // the parity check below. A count of exactly 10 falls into neither branch.
               var additionalPage = 1;
               // 6 to 9 steps add one page. Above 10 steps, additionalPage = (steps − 9) / 4 with
               // integer division, and the pages added are half of it rounded up: 17 steps → 2 → 1
               // page, 21 → 3 → 2 pages, 11 → 0 → none.
               foreach (var t in drugAdministrations)
               {
                  var number = t.ManeuverResults.ManeuverStepResults.Count;
                  if (number is > 5 and < 10)
                  {
                     totalPageCount++;
                  }
                  else if (t.ManeuverResults.ManeuverStepResults.Count > 10)
                  {
                     additionalPage = (t.ManeuverResults.ManeuverStepResults.Count - 9) / 4;
                     totalPageCount += additionalPage % 2 == 0 ? additionalPage / 2 : (additionalPage + 1) / 2;
                  }
               }

               // Only the first drug administration decides whether these overflow pages are added for
               // all of them.
               if (drugAdministrations.Any() && drugAdministrations[0].ManeuverResults.ManeuverStepResults.Count > 10)
               {
                  // For example, three drug administrations whose first has more than 10 steps add
                  // 2 pages, and one more if the carried additionalPage is even.
                  totalPageCount += drugAdministrations.Count == 1 ? 1 : drugAdministrations.Count - 1;
                  totalPageCount += additionalPage % 2 == 0 && drugAdministrations.Count > 1 ? 1 : 0;
               }
            }

            // A zero selection duration adds no signal pages and also leaves UnitsPerPage
            // untouched.
            if (TotalUnits == 0)
            {
               return totalPageCount;
            }

            // Side effect of reading: a zero UnitsPerPage becomes the whole selection, so it fits
            // on one page.
            if (UnitsPerPage == 0)
            {
               UnitsPerPage = TotalUnits;
            }

            if (printRangeType == EPrintRange.AllAvailableRegions)
            {
               foreach (var printRange in availablePrintRanges)
               {
                  // Each region is paged on its own. Subtracting MinPageRangeFactor before Ceiling
                  // keeps a small overhang on the last page: a 130 s region at 60 s per page is
                  // 2.17, which gives 3 pages when the factor is below 0.17 and 2 when it is
                  // larger.
                  totalPageCount += (int)Math.Ceiling(printRange.Width / UnitsPerPage - MeasurementPaginator.MinPageRangeFactor);
               }
            }
            else
            {
               totalPageCount += (int)Math.Ceiling(TotalUnits / UnitsPerPage - MeasurementPaginator.MinPageRangeFactor);
            }

            return totalPageCount;
         }
      }

      /// <summary>
      /// Pages allowed for one document, based on memory use. Once memory use reaches
      /// MemoryHigherLimit it returns 0, warns and requests closing.
      /// </summary>
      public int PagePossible
      {
         get
         {
            // The counter reads private working set in bytes; dividing twice gives megabytes, so
            // this is the memory in use in MB. NaN means the counter could
            // not be created and the fixed page cap applies.
            var usedMemoryInMb = memCounterNova?.NextValue() / 1024 / 1024 ?? float.NaN;

            // The limit stays unassigned when the counter is missing, because that branch returns
            // before the limit is used.
            int pagesPerDocLimit;

            if (float.IsNaN(usedMemoryInMb))
            {
               return MaxPagesPrintable;
            }

            var wholeUsedMemoryInMb = (int)usedMemoryInMb;

            // Trace: 850 MB gives 50 pages, 1000 MB gives floor((1100 − 1000) / 4) = 25, and 1150
            // MB gives 0.
            if (wholeUsedMemoryInMb is < MemoryLowerLimit or >= MemoryHigherLimit)
            {
               pagesPerDocLimit = wholeUsedMemoryInMb >= MemoryHigherLimit ? 0 : MaxPagesPrintable;
            }
            else
            {
               pagesPerDocLimit = (int)Math.Floor((MemoryHigherLimit - usedMemoryInMb) / MbPerPage);
            }

            var returnValue = pagesPerDocLimit;

            // The warning and close request happen once per instance; later reads still return 0
            // but show nothing.
            if (pagesPerDocLimit == 0 && !memoryWarningFlag)
            {
               Logger.Info($"performance: Printing options not allowed, memory used = {usedMemoryInMb}" );
               memoryWarningFlag = true;
               viewManager.ShowInformationWindow(LanguageStore.Instance.GetString("PrintWindow.MemoryDialogTitle"), LanguageStore.Instance.GetString("PrintWindow.MemoryDialogMessage"));
               RequestClose?.Invoke();
            }

            return returnValue;
         }
      }

      /// <summary>
      /// Selection duration converted to relative time units, the same units as the range starts,
      /// ends and UnitsPerPage.
      /// </summary>
      public double TotalUnits => TimeConverter.TimeSpanToRelativeTime(SelectionDuration);

      /// <summary>
      /// Reading may change the stored text, because AdditionalValidationComments adds or strips
      /// the not-validated notice depending on whether the network entry is selected.
      /// </summary>
      public string AdditionalPrintComments
      {
         get => AdditionalValidationComments(SelectedPrinter.Contains(NetworkPrinterName));
         set
         {
            additionalPrintComments = value;
            this.SaveLocalPrinterSettings();
         }
      }

      /// <summary>
      /// WPF device-independent units (96 per inch) per millimetre; used to turn the page width
      /// into millimetres.
      /// </summary>
      private static double DotsPerMm => 96.0 / 25.4; // (=~3.78)

      private PrintQueue CurrentPrinterQueue { get; set; }

      /// <summary>
      /// Widest available region, with the first one winning on ties. With no regions it returns a
      /// zero-width range, so millimetres per second then divides by a zero duration.
      /// </summary>
      private PrintRange LargestPrintRange
      {
         get
         {
            if (availablePrintRanges != null && availablePrintRanges.Count > 0)
            {
               var largestPrintRange = availablePrintRanges[0];
               for (int i = 1; i < availablePrintRanges.Count; i++)
               {
                  if (availablePrintRanges[i].Width > largestPrintRange.Width)
                  {
                     largestPrintRange = availablePrintRanges[i];
                  }
               }

               return largestPrintRange;
            }

            return new PrintRange(0, 0, 0, "");
         }
      }

      /// <summary>
      /// This method checks if this measurement was an GAT application
      /// </summary>
      private bool IsGATMeasurement
      {
         // True as soon as any maneuver is not hidden; choosing the GAT paginator also requires
         // printGAT.
         get
         {
            if (viewMeasurement.ActiveMeasurement?.AllExecutedManeuvers != null)
            {
               if (viewMeasurement.ActiveMeasurement.AllExecutedManeuvers.ExecutedManeuvers.Any(x => !x.HideManeuver))
               {
                  return true;
               }
            }
            return false;
         }
      }

      /// <summary>
      /// Getter and setter used by the paginator to determine the amount of pages needed to display measurement
      /// </summary>
      private double UnitsPerPage { get; set; }

      /// <summary>
      /// Written into PageSettings as MmPerSec; it is set by UpdatePageValues next to UnitsPerPage.
      /// </summary>
      private double MmPerSec { get; set; }

      /// <summary>
      /// Cleans up when the window is closed
      /// </summary>
      public void IsClosed()
      {
         // Re-selects the active measurement's storage directory, or an empty string when none is
         // active, before releasing the preview package and the option handlers.
         SettingsManager.Instance.SelectMeasurement(viewMeasurement?.ActiveMeasurement?.MeasurementStorageDirectory ?? string.Empty);
         PackageStore.RemovePackage(printPreviewUri);
         PaperKinds.SelectedItemChanged -= PaperKinds_SelectItemChanged;
         TraceSpeed.SelectedItemChanged -= TraceSpeed_SelectedItemChanged;
         AspectRatios.SelectedItemChanged -= AspectRatios_SelectedItemChanged;
      }

      /// <summary>
      /// Update data from view measurement
      /// </summary>
      public void RefreshData()
      {
         // Rebuilds the region list. The user's range selection comes first and switches the type
         // to SelectedRegion, visible recording markers follow, and the list is sorted by start
         // before the range and page values are recomputed.
         var measurementBeginTime = TimeConverter.DateTimeToAbsoluteTime(viewMeasurement.MeasurementBegin);
         var rangeSelection = viewMeasurement?.ActiveMeasurement?.RangeSelection;

         availablePrintRanges.Clear();
         if (rangeSelection != null && rangeSelection.Width > 0)
         {
            // The selection replaces selectedPrintRange even if another region was chosen before.
            selectedPrintRange = new PrintRange(measurementBeginTime, rangeSelection.Start, rangeSelection.End, true, "");
            availablePrintRanges.Add(selectedPrintRange);
            printRangeType = EPrintRange.SelectedRegion;
         }

         foreach (var markerRecording in viewMeasurement.RecordingMarkers.Where(x => x.Visible))
         {
            var printRange = new PrintRange(measurementBeginTime, markerRecording.MarkerTime, markerRecording.EndTime, markerRecording.Label);

            // A marker equal to an existing entry is skipped. One with the same start and end
            // replaces that entry, so a range selection matching a marker takes the marker's
            // label.
            if (!this.availablePrintRanges.Contains(printRange))
            {
               var index = availablePrintRanges.FindIndex(x => x.Start == printRange.Start && x.End == printRange.End);
               if (index >= 0)
               {
                  availablePrintRanges[index] = printRange;
               }
               else
               {
                  availablePrintRanges.Add(printRange);
               }
            }
         }

         availablePrintRanges.Sort((a, b) => a.Start.CompareTo(b.Start));

         // Keeps the earlier choice when there is one, otherwise takes the earliest region; with
         // no regions it stays null.
         selectedPrintRange ??= availablePrintRanges.Count > 0 ? availablePrintRanges[0] : null;

         // Without any region the default "all regions" has nothing to print, so the complete
         // measurement is printed instead.
         if (printRangeType == EPrintRange.AllAvailableRegions && availablePrintRanges.Count == 0)
         {
            // Without any region the default all-regions type would print nothing, so the whole
            // measurement is used instead.
            printRangeType = EPrintRange.All;
         }

         this.UpdatePrintRange();
         this.UpdatePageValues();
         this.UpdateUI();
      }

      /// <summary>
      /// Method that does the actual printing of the document via the timer
      /// </summary>
      internal void DoPrintPublishDocument()
      {
         // The message is a fixed English text, unlike the print path, which uses localized
         // strings.
         if (string.IsNullOrEmpty(selectedPrinter))
         {
            MessageBox.Show("Sorry, no printer was selected. Unable to print the document.");
            return;
         }

         // Repeated clicks while a publish is pending are ignored. The work runs on a later
         // dispatcher tick via DoPublishDocumentNow, after this command handler has returned.
         if (!IsBusyPublish)
         {
            IsBusyPublish = true;
            this.PublishDocument.OnCanExecuteChanged();
            this.timer.Tick += this.DoPublishDocumentNow;
            this.timer.Start();
         }
      }

      /// <summary>
      /// Method that does the actual printing of the document via the timer
      /// </summary>
      internal void DoPrintDocument()
      {
         if (string.IsNullOrEmpty(selectedPrinter))
         {
            MessageBox.Show(LanguageStore.Instance.GetFormattedString("PrintWindow.Message.NoPrinterSelected", string.Empty), LanguageStore.Instance.GetString("PrintWindow.Message.CantPrint"));
            return;
         }

         if (!IsBusyPrinting)
         {
            IsBusyPrinting = true;
            this.PrintPreview.OnCanExecuteChanged();
            this.PrintDocument.OnCanExecuteChanged();
            this.timer.Tick += this.DoPrintDocumentNow;
            this.timer.Start();
         }
      }

      /// <summary>
      /// First tick: builds the report, writes the PDF, sends it through viewHIS and reports the
      /// result. Next tick: the busy flag is clear, so it unhooks itself and stops the timer.
      /// </summary>
      internal void DoPublishDocumentNow(object sender, EventArgs e)
      {
         if (IsBusyPublish && viewMeasurement?.ActiveMeasurement != null)
         {
            // May prepend an operator id and a reason to the print comments before the paginator
            // reads them.
            RequestInfoFromUserIfNewVersion();

            using (var printThis = IsGATMeasurement && printGAT ? CreateGATPaginator() : (CustomPaginator)CreatePaginator())
            {
               // The publish busy flag makes SelectLocationForNovaApp take the suggested file name
               // without a dialog; writing the PDF also adds it to the measurement's reports.
               var outputFile = PrintToFile(printThis, true, false, false);

               // Latest report by ReportTime, looked up after the file has been written.
               Report activeReport = viewMeasurement.ActiveMeasurement.UserReports
                  .OrderByDescending(r => r.ReportTime)
                  .FirstOrDefault();

               // Without any report the version sent is 999.999.
               var sendResult = viewHIS.SendMeasurement(viewMeasurement.ActiveMeasurement.PatientData.HisId, outputFile, new Version(activeReport?.Major ?? 999, activeReport?.Minor ?? 999));
               if (sendResult.HasValue)
               {
                  switch (sendResult.Value)
                  {
                     case ESendResult.Successful:
                        {
                           // Matched again by ReportTime to find the report to mark as published.
                           var activeReportToUpdate = viewMeasurement.ActiveMeasurement.UserReports.FirstOrDefault(x => x.ReportTime == activeReport?.ReportTime);

                           if (activeReportToUpdate == null)
                           {
                              Logger.Error($"{nameof(PrintWindowVM)}.{nameof(this.DoPublishDocumentNow)}: activeReport was not found");
                           }
                           else
                           {
                              Logger.Info("PDF sent to HIS.");
                              activeReportToUpdate.Published = true;
                              viewManager.ShowInformationWindow(LanguageStore.Instance.GetString("SoftwareHL7.ReportSendTitle"), LanguageStore.Instance.GetString("SoftwareHL7.ReportSendSuccess"));
                           }

                           break;
                        }

                     case ESendResult.IncorrectArguments:
                     case ESendResult.SocketProblem:
                     case ESendResult.SendMessageProblem:
                     case ESendResult.ReceiveResponseProblem:
                     case ESendResult.ResponseContentProblem:
                     case ESendResult.ApplicationErrorReceived:
                     case ESendResult.ApplicationRejectedReceived:
                     case ESendResult.Unknown:
                        {
                           Logger.Info($"PDF not sent to HIS; Reason: {sendResult}");
                           viewManager.ShowInformationWindow(LanguageStore.Instance.GetString("SoftwareHL7.ReportSendTitle"), LanguageStore.Instance.GetFormattedString("SoftwareHL7.ReportSendError", sendResult));

                           break;
                        }

                     default:
                        {
                           Logger.Error($"Unknown result received when trying to send PDF to HIS: {sendResult}");
                           viewManager.ShowInformationWindow(LanguageStore.Instance.GetString("SoftwareHL7.ReportSendTitle"), LanguageStore.Instance.GetFormattedString("SoftwareHL7.ReportSendUnknownResult", sendResult));

                           break;
                        }
                  }
               }
               else
               {
                  Logger.Error($"No result received when trying to send PDF to HIS; this isn't supposed to happen and indicates an implementation fault!");
                  viewManager.ShowInformationWindow(LanguageStore.Instance.GetString("SoftwareHL7.ReportSendTitle"), LanguageStore.Instance.GetString("SoftwareHL7.ReportSendNoResult"));
               }
            }

            IsBusyPublish = false;
         }
         else
         {
            // Cleanup tick, reached once the flag was cleared on the previous tick or the
            // measurement vanished.
            PublishDocument.OnCanExecuteChanged();
            timer.Tick -= DoPublishDocumentNow;
            // Stops only the publish side. Unlike the print and preview cleanup, it does not check
            // the other busy flags.
            if (!IsBusyPublish)
            {
               timer.Stop();
               RefreshData();
            }
         }
      }

      /// <summary>
      /// Let informations about the report when it is a new version of the report.
      /// </summary>
      private void RequestInfoFromUserIfNewVersion()
      {
         // Only parsable versions above 1.0 ask: "1.1" asks, while "1.0" or unparsable text does
         // not. A confirmed dialog puts the operator id and the reason before the existing
         // comments.
         if (Version.TryParse(viewMeasurement.ActiveMeasurement?.ReportVersion, out var version) && version > new Version(1, 0))
         {
            var resultWindow = viewManager.ShowHisAdditionalInformationWindow(out var operatorId, out var reason);
            if (resultWindow)
            {
               StringBuilder stringBuilder = new StringBuilder();
               stringBuilder.AppendLine($"{LanguageStore.Instance.GetString("Hl7AdditionalInformation.OperatorId")}: {operatorId}");
               stringBuilder.AppendLine($"{LanguageStore.Instance.GetString("Hl7AdditionalInformation.Reason")}: {reason}");
               stringBuilder.AppendLine(AdditionalPrintComments);
               // The setter stores the combined text and saves the printer settings.
               AdditionalPrintComments = stringBuilder.ToString();
            }

         }
      }

      /// <summary>
      /// Method that does the actual printing of the document via the timer
      /// </summary>
      internal void DoPrintDocumentNow(object sender, EventArgs e)
      {
         // First tick prints and clears the busy flag; the next tick takes the else branch,
         // unhooks the handler and stops the timer.
         if (IsBusyPrinting)
         {
            using var printThis = IsGATMeasurement && printGAT ? CreateGATPaginator() : (CustomPaginator)CreatePaginator();

            // Default printing ignores the selected queue and always writes the PDF.
            if (CurrentPrinterQueue == null || printDefault)
            {
               if (printDefault)
               {
                  // PDF with the suggested "_AUT" name; PrintToFile returns an existing file of
                  // that name unchanged.
                  PrintToFile(printThis, true, false, true);
               }
               else if (XPSPrinterName.Equals(SelectedPrinter))
               {
                  // Writes an XPS file at the chosen path; the file is kept and not converted.
                  PrintToFile(printThis, false, false, true);
               }
               else if (PDFPrinterName.Equals(SelectedPrinter))
               {
                  PrintToFile(printThis, true, false, true);
               }
               else if (SelectedPrinter.Contains(NetworkPrinterName))
               {
                  // Writes a temporary PDF, then PrintHelper sends that file to the directMode
                  // host. A failure is only logged.
                  var pdfFile = PrintToFile(printThis, true, true, false);
                  var printHelper = new PrintHelper(pdfFile, directMode, 9100);
                  var printSucceed = printHelper.PrintData();

                  if (!printSucceed)
                  {
                     Logger.Error(NetworkPrinterName + " Printer communication error");
                  }
               }
            }
            else
            {
               // Queue printer path: the ticket is brought up to date, the queue is made the
               // default and given its ticket, then a temporary PDF is handed to the executable in
               // the PrinterDrivers folder.
               this.ActivatePrinterSettings();
               if (NovaScopeEnvironment.ApplicationRootPath == null)
               {
                  throw new NullReferenceException($"{nameof(PrintWindowVM)}.{nameof(this.DoPrintDocumentNow)}: {nameof(NovaScopeEnvironment)}.{nameof(NovaScopeEnvironment.ApplicationRootPath)} was null");
               }

               Printers.DefaultPrinter = CurrentPrinterQueue;
               Printers.SetPrinterPreferences(selectedPrinter, CurrentPrinterQueue.UserPrintTicket);

               var cLPrintFileFullPath = Path.Combine(NovaScopeEnvironment.ApplicationRootPath, "PrinterDrivers");
               var fileName = PrintToFile(printThis, true, true, false);
               var from = "\""+cLPrintFileFullPath+"\\clprint.exe" + "\"";
               // Quotes are stripped from the printer name so the quoted argument stays intact: a
               // printer named Ward "A" is passed as /printer:"Ward A".
               var to = "/print /printer:\"" + SelectedPrinter.Replace("\"", string.Empty) + "\" /pdffile:\"" + fileName + "\" /orientation:portrait";
               var shell = new ShellCmdExecuter(from, to, true);
               // PrintToFile set Printed to false for the temporary file; this marks the job as
               // printed after the command has been started.
               Printed = true;
            }

            IsBusyPrinting = false;
         }
         else
         {
            this.PrintPreview.OnCanExecuteChanged();
            this.PrintDocument.OnCanExecuteChanged();
            this.timer.Tick -= this.DoPrintDocumentNow;
            // The timer is shared, so it is stopped only when neither a preview nor a print is
            // still pending.
            if (!IsBusyCreatingPreview && !IsBusyPrinting)
            {
               timer.Stop();
               RefreshData();
            }
         }
      }

      /// <summary>
      /// Bring up print preview
      /// </summary>
      /// <returns>False if something went wrong or no printers can be found</returns>
      internal bool DoPrintPreview()
      {
         // The preview runs on a later timer tick through DoPrintPreviewNow; the returned value
         // does not reflect its outcome.
         this.IsBusyCreatingPreview = true;
         this.PrintPreview.OnCanExecuteChanged();
         this.PrintDocument.OnCanExecuteChanged();
         this.timer.Tick += this.DoPrintPreviewNow;
         this.timer.Start();
         return false;
      }

      /// <summary>
      /// Shows the print preview of an existing pdf file
      /// </summary>
      internal void ShowPrintPreviewOfPdf(string pdfFile)
      {
         // Set on the field, so no change notification is raised until the property is cleared
         // below.
         isBusyCreatingPreview = true;

         using (var paginator = CreatePdfPaginator(pdfFile))
         {
            // Old PDFs are shown with printing and publishing turned off.
            ShowPrintPreview(paginator, false);
         }

         IsBusyCreatingPreview = false;
      }

      /// <summary>
      /// Method that does show the the actual print preview after some timeout via the timer
      /// </summary>
      internal void DoPrintPreviewNow(object sender, EventArgs e)
      {
         // First tick builds and shows the preview; the next tick unhooks the handler and stops
         // the timer if nothing else is pending.
         try
         {
            if (IsBusyCreatingPreview)
            {
               // GAT measurements with printGAT use the maneuver paginator; all others use the
               // plain measurement paginator.
               var paginator = IsGATMeasurement && printGAT ? (CustomPaginator)CreateGATPaginator() : CreatePaginator();

               ShowPrintPreview(paginator, true);
               paginator.Dispose();
               IsBusyCreatingPreview = false;
            }
            else
            {
               PrintPreview.OnCanExecuteChanged();
               PrintDocument.OnCanExecuteChanged();
               timer.Tick -= DoPrintPreviewNow;
               if (!IsBusyCreatingPreview && !IsBusyPrinting)
               {
                  timer.Stop();
                  RefreshData();
               }
            }
         }
         catch (Exception exc)
         {
            Logger.Error($"{nameof(this.ShowPrintPreview)} {exc.ToString()}");
            // Clearing the flag lets the next tick take the cleanup branch and unhook the handler
            // even after a failure.
            IsBusyCreatingPreview = false;
            PackageStore.RemovePackage(printPreviewUri);
            var printFailed = LanguageStore.Instance.GetFormattedString("PrintWindow.PrintMeasurement", string.Empty) + " " + LanguageStore.Instance.GetFormattedString("PrintWindow.Status.OutOfMemory", string.Empty);
            MessageBox.Show(LanguageStore.Instance.GetFormattedString("PrintWindow.TooHighException", string.Empty), printFailed);
         }
      }

      /// <summary>
      /// Shows the print preview
      /// </summary>
      /// <param name="paginator">Paginator used to print with</param>
      private void ShowPrintPreview(DocumentPaginator paginator, bool canPrintOrPublish = true)
      {
         // Writes the paginator into an in-memory XPS package registered under printPreviewUri and
         // shows it in a modal preview window. If writing fails, it logs, shows the too-high
         // message and returns.
         this.ActivatePrinterSettings();

         using (var store = Package.Open(new MemoryStream(), FileMode.Create, FileAccess.ReadWrite))
         {
            store.PackageProperties.Language = LanguageStore.Instance.CurrentCulture.IetfLanguageTag;
            // PackageStore.AddPackage refuses a URI that is already registered, so any earlier
            // preview package is removed first.
            PackageStore.RemovePackage(this.printPreviewUri);
            PackageStore.AddPackage(this.printPreviewUri, store);
            var document = new XpsDocument(store)
            {
               Uri = printPreviewUri
            };

            try
            {
               XpsDocument.CreateXpsDocumentWriter(document).Write(paginator);
            }
            catch (Exception exc)
            {
               Logger.Error($"{nameof(this.ShowPrintPreview)} {exc.ToString()}");

               PackageStore.RemovePackage(printPreviewUri);
               var printFailed = LanguageStore.Instance.GetFormattedString("PrintWindow.PrintMeasurement", string.Empty) + " " + LanguageStore.Instance.GetFormattedString("PrintWindow.Status.OutOfMemory", string.Empty);
               MessageBox.Show(LanguageStore.Instance.GetFormattedString("PrintWindow.TooHighException", string.Empty), printFailed);

               return;
            }

            var printPreviewWindow = new PrintPreview
            {
               PrintWindowData = this,
               Document = document.GetFixedDocumentSequence(),
               CanPrint = canPrintOrPublish,
            };

            // Publishing from the preview also needs a HIS licence.
            printPreviewWindow.CanPublish = canPrintOrPublish && viewHIS.HasHisLicense;

            // Reset before the dialog, so after it closes Printed tells whether printing happened
            // from the preview.
            this.Printed = false;
            printPreviewWindow.ShowDialog();
            // Detaches the window from the view model and document, closes the document and
            // unregisters the package before the using block disposes the store.
            printPreviewWindow.PrintWindowData = null;
            printPreviewWindow.Document = null;
            document.Close();
            PackageStore.RemovePackage(printPreviewUri);
         }
      }

      /// <summary>
      /// Shows the driver's own settings dialog for the current queue and copies the orientation
      /// and paper chosen there back into this window's settings.
      /// </summary>
      internal void PrintProperties(Window owner)
      {
         if (CurrentPrinterQueue == null)
         {
            MessageBox.Show(LanguageStore.Instance.GetFormattedString("PrintWindow.Message.NoPrinterSelected", LanguageStore.Instance.GetString("PrintWindow.Message.CantShowAdvProps")));
            return;
         }

         this.ActivatePrinterSettings();

         PrintTicketConverter converter = new PrintTicketConverter(CurrentPrinterQueue.FullName, CurrentPrinterQueue.ClientPrintSchemaVersion);
         var parentWindow = new WindowInteropHelper(owner).Handle;
         // The user ticket is turned into a DEVMODE buffer, which is pinned so the native call can
         // read and write it in place.
         var devMode = converter.ConvertPrintTicketToDevMode(CurrentPrinterQueue.UserPrintTicket, BaseDevModeType.UserDefault);

         var hGlobal = GCHandle.Alloc(devMode, GCHandleType.Pinned);
         var ptr = hGlobal.AddrOfPinnedObject();

         // The same pinned buffer is passed as input and output, so the driver writes the user's
         // changes back into devMode.
         var ret = NativeMethods.DocumentProperties(parentWindow, IntPtr.Zero, CurrentPrinterQueue.FullName, ptr, ptr, NativeMethods.DmInBuffer | NativeMethods.DmInPrompt | NativeMethods.DmOutBuffer);
         // 1 means the user confirmed the dialog; any other result leaves the ticket unchanged.
         if (ret == 1)
         {
            CurrentPrinterQueue.UserPrintTicket = converter.ConvertDevModeToPrintTicket(devMode);
            // The field is set directly to skip the setter's work; the save and page recomputation
            // follow below.
            isPortraitOrientation = CurrentPrinterQueue.UserPrintTicket.PageOrientation == PageOrientation.Portrait;
            var pageMediaSizeName = CurrentPrinterQueue.UserPrintTicket.PageMediaSize?.PageMediaSizeName;
            // A ticket without a media size name is treated as A4.
            var paperKind = pageMediaSizeName.HasValue
               ? PageNameConverter.ToPaperKind(pageMediaSizeName.Value)
               : PaperKind.A4;

            // Only A4 and Letter exist in PaperKinds, so any other size the driver reports is
            // ignored.
            if (this.PaperKinds.SelectedItem != paperKind && PaperKinds.Items.Contains(paperKind))
            {
               PaperKinds.SelectedItem = paperKind;
            }

            this.SaveLocalPrinterSettings();
         }

         // Released on both paths, once the native call and the conversion are done.
         hGlobal.Free();

         this.UpdatePageValues();
         this.UpdateUI();
      }

      /// <summary>
      /// Fit to page clears all three scaling modes, so UpdatePageValues falls back to the largest
      /// region or the whole selection. Otherwise the flags mirror the radio buttons.
      /// </summary>
      internal void ScalingClick(RadioButton mmPerSecond, RadioButton secondsPerPage, RadioButton aspectRatio, RadioButton fitToPage)
      {
         if (fitToPage.IsChecked ?? false)
         {
            MmPerSecondEnabled = false;
            SecondsPerPageEnabled = false;
            AspectRatioEnabled = false;
            fitToPage.IsChecked = true;
         }
         else
         {
            MmPerSecondEnabled = mmPerSecond.IsChecked ?? false;
            SecondsPerPageEnabled = secondsPerPage.IsChecked ?? false;
            AspectRatioEnabled = aspectRatio.IsChecked ?? false;
         }

         this.UpdatePageValues();
         this.UpdateUI();
      }

      private string AdditionalValidationComments(bool addingComment)
      {
         // For the network entry with validated "False", the notice is appended once. For any
         // other printer it is removed wherever it appears. The result is stored back into the
         // field.
         if (addingComment)
         {
            //printer is not validated
            if (validated == "False" && !additionalPrintComments.Contains(PrinterNotValidated))
            {
               additionalPrintComments += PrinterNotValidated;
            }
         }
         else if (additionalPrintComments.Contains(PrinterNotValidated))
         {
            additionalPrintComments = additionalPrintComments.Replace(PrinterNotValidated, string.Empty);
         }

         return additionalPrintComments;
      }

      #region Methods used by properties

      /// <summary>
      /// Load the available paper sizes of the printer
      /// </summary>
      private void LoadPaperSizes()
      {
         // Reads paper sizes from the default printer's System.Drawing settings. If it reports
         // none, A4 and Letter are added in hundredths of an inch.
         System.Drawing.Printing.PrinterSettings printerSettings = new System.Drawing.Printing.PrinterSettings();

         System.Drawing.Printing.PrinterSettings.PaperSizeCollection papersCollection = printerSettings.PaperSizes;

         if (papersCollection.Count == 0)
         {
            papersCollection.Add(new PaperSize("A4", 827, 1169) { RawKind = (int)PaperKind.A4 });
            papersCollection.Add(new PaperSize("Letter", 850, 1100) { RawKind = (int)PaperKind.Letter });
         }

         availablePaperSizes = new List<PaperSize>();

         List<PaperKind> enumOfPaperKinds = new List<PaperKind>();

         Logger.Info($"{nameof(PrintWindowVM)} - Found {papersCollection.Count} papersizes on printer {printerSettings.PrinterName}");
         foreach (PaperSize paperSize in papersCollection)
         {
            Logger.Info($"{nameof(PrintWindowVM)} - Found: {paperSize}");

            // Only A4 and Letter are kept; every other size is logged and dropped, so PaperKinds
            // never offers more than those two.
            switch (paperSize.Kind)
            {
               case PaperKind.A4:
               case PaperKind.Letter:
                  availablePaperSizes.Add(paperSize);
                  enumOfPaperKinds.Add(paperSize.Kind);
                  break;
            }
         }

         // Replaces PaperKinds with a new option list built from the kinds that were kept.
         this.PaperKinds = new("PaperKinds", enumOfPaperKinds, true);
      }

      /// <summary>
      /// Applies the stored printer, paper, orientation, comments, host and validated flag. The
      /// loading flag keeps the setters from saving while the stored values are applied.
      /// </summary>
      private void LoadPrinterSettings()
      {
         this.printerSettingsRef.Update();

         this.isLoadingPrinterSettings = true;

         // The setter also looks up the queue and applies the ticket, before the stored paper kind
         // and orientation are assigned below.
         this.SelectedPrinter = printerSettingsRef.Setting.SelectedPrinter;
         this.PaperKinds.SelectedItem = printerSettingsRef.Setting.PaperKind;
         this.PortraitOrientation = printerSettingsRef.Setting.PageOrientation == PageOrientation.Portrait;
         // These go straight into fields, so they raise no notifications and trigger no saves.
         this.additionalPrintComments = printerSettingsRef.Setting.AdditionalPrintComments;
         this.directMode = printerSettingsRef.Setting.DirectMode;
         this.validated = printerSettingsRef.Setting.Validated;

         this.isLoadingPrinterSettings = false;
      }

      /// <summary>
      /// Builds a new PrinterSettings from the current one with the printer, paper, orientation and
      /// comments changed; directMode and validated are carried over as they were.
      /// </summary>
      private void SaveLocalPrinterSettings()
      {
         if (this.isLoadingPrinterSettings)
         {
            return;
         }

         this.printerSettingsRef.Setting = new PrinterSettings(printerSettingsRef.Setting)
         {
            SelectedPrinter = this.selectedPrinter,
            PaperKind = this.PaperKinds.SelectedItem,
            PageOrientation = this.PortraitOrientation ? PageOrientation.Portrait : PageOrientation.Landscape,
            AdditionalPrintComments = this.AdditionalValidationComments(SelectedPrinter.Contains(NetworkPrinterName)),
         };
      }

      /// <summary>
      /// Pushes orientation, high quality and the chosen paper into the queue's user ticket and
      /// commits it; with no queue it does nothing.
      /// </summary>
      private void ActivatePrinterSettings()
      {
         if (this.CurrentPrinterQueue != null)
         {
            this.CurrentPrinterQueue.UserPrintTicket.PageOrientation = isPortraitOrientation ? System.Printing.PageOrientation.Portrait : System.Printing.PageOrientation.Landscape;
            this.CurrentPrinterQueue.UserPrintTicket.OutputQuality = OutputQuality.High;
            // If the chosen paper kind has no entry in the list, the ticket's current media size
            // is kept.
            this.CurrentPrinterQueue.UserPrintTicket.PageMediaSize = this.GetPageMediaSize(this.PaperKinds.SelectedItem) ?? this.CurrentPrinterQueue.UserPrintTicket.PageMediaSize;
            this.CurrentPrinterQueue.Commit();
         }
      }

      /// <summary>
      /// Returns null when the kind has no entry in availablePaperSizes; the caller then keeps the
      /// existing size.
      /// </summary>
      private PageMediaSize GetPageMediaSize(PaperKind paperKind)
      {
         PageMediaSize mediaSize = null;
         foreach (var paperSize in availablePaperSizes)
         {
            if (paperSize.Kind == paperKind)
            {
               mediaSize = new PageMediaSize(PageNameConverter.ToPageMediaSizeName(paperSize.Kind), paperSize.Width, paperSize.Height);
               break;
            }
         }

         return mediaSize;
      }

      /// <summary>
      /// Create paginator used for printing and previewing
      /// </summary>
      /// <returns>Created paginator</returns>
      private MeasurementPaginator CreatePaginator()
      {
         // The graph lists are cleared on the new settings objects, which are built from the
         // stored ones, when a graph type is not being printed. Page range and scaling reach the
         // paginator through CreatePrinterSettings.
         var waveformGraphSettings = new WaveformGraphSettings(SettingsManager.Instance.GetSettingOnly<WaveformGraphSettings>("WaveformGraphSettings"));
         if (!this.PrintWaveformGraphs)
         {
            waveformGraphSettings.WaveformGraphs.Clear();
         }

         var trendGraphSettings = new TrendGraphSettings(SettingsManager.Instance.GetSettingOnly<TrendGraphSettings>("TrendGraphSettings"));

         if (!this.printTrendGraphs)
         {
            trendGraphSettings.TrendGraphs.Clear();
         }

         var ecgMelrotorSettings = SettingsManager.Instance.GetSettingOnly<EcgMelrotorSettings>("EcgMelrotorSettings");

         return new MeasurementPaginator(GeneratePageSize(), viewMeasurement, waveformGraphSettings, trendGraphSettings, ecgMelrotorSettings, CreatePrinterSettings());
      }

      /// <summary>
      /// Creates paginator used for measurements with Manuever test for printing and previewing
      /// </summary>
      /// <returns>Created paginator</returns>
      private GATMeasurementPaginator CreateGATPaginator()
      {
         // Builds a GAT paginator with the same graph filtering as CreatePaginator, plus read-only
         // four-graph report settings.
         var waveformGraphSettings = new WaveformGraphSettings(SettingsManager.Instance.GetSettingOnly<WaveformGraphSettings>("WaveformGraphSettings"));
         if (!this.PrintWaveformGraphs)
         {
            waveformGraphSettings.WaveformGraphs.Clear();
         }


         var trendGraphSettings = new TrendGraphSettings(SettingsManager.Instance.GetSettingOnly<TrendGraphSettings>("TrendGraphSettings"));

         if (!this.printTrendGraphs)
         {
            trendGraphSettings.TrendGraphs.Clear();
         }

         var readOnlyFourGraphForReportSettings = new FourGraphsForReportSettings(SettingsManager.Instance.GetSettingOnly<FourGraphsForReportSettings>("FourGraphsForReportSettings"));
         readOnlyFourGraphForReportSettings.MakeReadOnly();
         var ecgMelrotorSettings = SettingsManager.Instance.GetSettingOnly<EcgMelrotorSettings>("EcgMelrotorSettings");

         var allManeuvers = this.viewMeasurement.ActiveMeasurement?.AllExecutedManeuvers;

         // Every visible maneuver starts each run marked as not fully printed, because the flag is
         // kept on the shared model between runs.
         allManeuvers?.ExecutedManeuvers.Where(x => !x.HideManeuver).ToList().ForEach(x => x.IsWholeManeuverPrinted = false);

         return new GATMeasurementPaginator(GeneratePageSize(), viewMeasurement, waveformGraphSettings, trendGraphSettings, readOnlyFourGraphForReportSettings, ecgMelrotorSettings, CreatePrinterSettings());
      }

      /// <summary>
      /// Create paginator used for printing and previewing
      /// </summary>
      /// <returns>Created paginator</returns>
      private PdfPaginator CreatePdfPaginator(string pdfFileName)
      {
         // Renders an existing PDF at the current page size; only the preview of old PDFs uses it.
         return new PdfPaginator(this.GeneratePageSize(), pdfFileName);
      }

      /// <summary>
      /// Print to file and remove it if it exists already
      /// Generated files depend on the measurement identifier, and all file will be added to userReports
      /// </summary>
      private string PrintToFile(DocumentPaginator paginator, bool towardsPdf, bool useTempFile, bool askUserOverwrite)
      {
         // Temporary output is always temp.xps in the system temp folder; otherwise the path comes
         // from the location dialogs.
         string fileToWrite = useTempFile ? Path.GetTempPath() + "temp.xps" : string.Empty;

         var finalOutputFile = fileToWrite;

         var choosingFilePath = true;

         while (choosingFilePath)
         {
            if (!useTempFile)
            {
               // Returns false when the user cancels, which ends the method with an empty path.
               var isFilePathSelected = FactorySettings.Instance.IsNovaScopeApplication ? SelectLocationForNovaApp() : SelectLocationForPcApp();
               if (isFilePathSelected)
               {
                  if (!string.IsNullOrEmpty(viewFiles?.NewAllowedFilename))
                  {
                     var allowedFileName = viewFiles.NewAllowedFilename;
                     // The extension is forced to .xps because the PDF name is later made by
                     // swapping the last four characters.
                     if (!allowedFileName.EndsWith(".xps", StringComparison.OrdinalIgnoreCase))
                     {
                        allowedFileName += ".xps";
                     }

                     // The PC save dialog's folder is kept as chosen: the folder tree of viewFiles
                     // lacks removable drives and hidden folders and would give another folder.
                     var directoryFullName = FactorySettings.Instance.IsNovaScopeApplication ? viewFiles.SelectedAllowedDirectoryFullName : pcAppDirectory;

                     if (!string.IsNullOrWhiteSpace(directoryFullName))
                     {
                        // A folder under PdfRootDirectory is redirected to the measurement's PDF
                        // subfolder, which is created if missing; AvailablePdfs lists the same
                        // folder.
                        if (directoryFullName.StartsWith(FactorySettings.Instance.PdfRootDirectory))
                        {
                           directoryFullName = Path.Combine(FactorySettings.Instance.MeasurementRootDirectory, viewMeasurement.ActiveMeasurement?.MeasurementStorageDirectory ?? string.Empty, PDFPrinterName);
                           if (!Directory.Exists(directoryFullName))
                           {
                              Directory.CreateDirectory(directoryFullName);
                           }
                        }

                        fileToWrite = Path.Combine(directoryFullName, allowedFileName);
                        finalOutputFile = fileToWrite;
                     }
                  }
               }
               else
               {
                  // No path was selected, so no need to generate a file.
                  return string.Empty;
               }
            }

            // An empty path, such as a blank file name or folder, loops back to the location
            // prompt. Example: ...\AB_1.2.xps becomes ...\AB_1.2.pdf when towardsPdf is set.
            if (!string.IsNullOrEmpty(fileToWrite))
            {
               var proceed = true;

               // a pdf file gets the pdf extension
               finalOutputFile = towardsPdf ? fileToWrite.Remove(fileToWrite.Length - 4) + ".pdf" : fileToWrite;

               // skip existing file
               if (File.Exists(finalOutputFile) && printDefault)
               {
                  // Default printing never overwrites; an existing report is returned as it is.
                  return finalOutputFile;
               }

               // Only the NovaScope application asks before overwriting; declining leaves proceed
               // false and the loop asks for a location again.
               if (askUserOverwrite && File.Exists(finalOutputFile) && FactorySettings.Instance.IsNovaScopeApplication)
               {
                  proceed = viewManager.ShowConfirmationWindow(LanguageStore.Instance.GetString("PrintWindow.PDFExists"), LanguageStore.Instance.GetString("PrintWindow.Overwrite"));
                  if (proceed)
                  {
                     File.Delete(finalOutputFile);
                  }
               }

               if (proceed)
               {
                  if (File.Exists(fileToWrite))
                  {
                     File.Delete(fileToWrite);
                  }

                  // On failure, the partially written XPS is closed and deleted, and an empty path
                  // is returned.
                  using (var document = new XpsDocument(fileToWrite, FileAccess.Write))
                  {
                     try
                     {
                        XpsDocument.CreateXpsDocumentWriter(document).Write(paginator);
                     }
                     catch (Exception exc)
                     {
                        Logger.Error($"{nameof(PrintToFile)} {exc.ToString()}");
                        document.Close();
                        File.Delete(fileToWrite);
                        var printFailed = LanguageStore.Instance.GetFormattedString("PrintWindow.PrintMeasurement", string.Empty) + " " + LanguageStore.Instance.GetFormattedString("PrintWindow.Status.OutOfMemory", string.Empty);
                        MessageBox.Show(LanguageStore.Instance.GetFormattedString("PrintWindow.TooHighException", string.Empty), printFailed);
                        return string.Empty;
                     }
                  }

                  // Forces a collection and runs pending finalizers after the XPS writer is done,
                  // before conversion starts.
                  GC.Collect();
                  GC.WaitForPendingFinalizers();

                  if (towardsPdf)
                  {
                     // The converted file is added as a report, and the intermediate XPS is
                     // deleted.
                     var pdfOutput = XpsConverter.Convert(fileToWrite);
                     viewMeasurement.ActiveMeasurement?.AddReport(pdfOutput, true, false, false);
                     File.Delete(fileToWrite);
                     if (printDefault)
                     {
                        Logger.Info($"{nameof(PrintWindowVM)} - Default *_AUT generated");
                     }
                  }

                  // Temporary output does not count as printed; the queue printer path sets
                  // Printed itself afterwards.
                  this.Printed = !useTempFile;
                  choosingFilePath = false;
               }
            }
         }

         return finalOutputFile;
      }

      /// <summary>
      /// Choose the location to store the new reports for pc application
      /// </summary>
      /// <returns>true if the user selects a desired place, false otherwise</returns>
      private bool SelectLocationForPcApp()
      {
         // Shows a save dialog that offers only PDF files. For a chosen path, it checks that the
         // folder is writable and readable, then stores the folder and the name without extension
         // for PrintToFile.
         var isPathSelectedSuccess = false;
         var dialog = new System.Windows.Forms.SaveFileDialog();
         dialog.InitialDirectory = viewFiles?.LocalPath;
         dialog.FilterIndex = 2;
         dialog.RestoreDirectory = true;
         dialog.AddExtension = true;
         dialog.Filter = "PDF Document|*.pdf";

         var result = dialog.ShowDialog();

         if (result == System.Windows.Forms.DialogResult.OK)
         {
            var directoryPath = Path.GetDirectoryName(dialog.FileName);
            if (directoryPath == null)
            {
               Logger.Error($"{nameof(PrintWindowVM)}.{nameof(this.SelectLocationForPcApp)}: dialog.FileName was null when requesting dir name");
               throw new NullReferenceException("dialog.FileName was null when requesting dir name");
            }

            if (viewFiles == null)
            {
               Logger.Error($"{nameof(PrintWindowVM)}.{nameof(this.SelectLocationForPcApp)}: viewFiles was null");
               throw new NullReferenceException("viewFiles was null");
            }

            var caption = LanguageStore.Instance.GetString("SelectDirectory.Caption");
            string message;
            try
            {
               // The probe file is written, read back and compared. A mismatch raises IOException,
               // which leads to the same message as a real read or write failure.
               var rootDirectoryInfo = new DirectoryInfo(directoryPath);
               var testFile = Path.Combine(rootDirectoryInfo.FullName, TestFileName);
               using (var textWriter = new StreamWriter(testFile))
               {
                  textWriter.Write(TestFileContents);
               }

               using (var textReader = new StreamReader(testFile))
               {
                  var testText = textReader.ReadToEnd();
                  if (testText != TestFileContents)
                  {
                     throw new IOException();
                  }
               }

               File.Delete(testFile);

               viewFiles.SelectedAllowedDirectoryFullName = rootDirectoryInfo.FullName;
               pcAppDirectory = rootDirectoryInfo.FullName;
               // The extension is dropped here; PrintToFile appends .xps and later swaps it for
               // .pdf.
               viewFiles.NewAllowedFilename = Path.GetFileNameWithoutExtension(dialog.FileName);
               isPathSelectedSuccess = true;
            }
            catch (UnauthorizedAccessException)
            {
               message = LanguageStore.Instance.GetString("SelectDirectory.NoAccess");
               this.viewManager.ShowInformationWindow(caption, message);
            }
            catch (IOException)
            {
               message = LanguageStore.Instance.GetString("SelectDirectory.NoReadOrWriteRights");
               this.viewManager.ShowInformationWindow(caption, message);
            }
         }

         return isPathSelectedSuccess;
      }

      /// <summary>
      /// Choose the location to store the new reports for nova application
      /// </summary>
      /// <returns>true if the user selects a desired place, false otherwise</returns>
      private bool SelectLocationForNovaApp()
      {
         // Sets up viewFiles for choosing a report location and proposes a file name. Default
         // printing and publishing accept that name without a dialog.
         var isSelectedPath = false;
         if (viewFiles == null)
         {
            Logger.Error($"{nameof(PrintWindowVM)}.{nameof(this.SelectLocationForNovaApp)}: viewFiles was null");
            throw new NullReferenceException("viewFiles was null");
         }

         viewFiles.LocationAccess =
            FactorySettings.Instance.IsNovaScopeApplication
               ? ELocationAccess.AllowRemoteAndLocal 
               : ELocationAccess.AllowLocalPDF;
         viewFiles.CanCreateDirectory = true;
         viewFiles.SavePathAsLastUsedOnAccept = false;
         viewFiles.ClearAllowedDirectories();

         var allowedDirectories = new Collection<MyDirectoryInfo>(viewFiles.AllowedDirectories);
         // Starts from the first allowed directory, or from ExportPath when there is none.
         viewFiles.SelectedAllowedDirectoryFullName = allowedDirectories.Count > 0 ? allowedDirectories[0].FullName : viewFiles.ExportPath;

         var newReportVersion = viewMeasurement.ActiveMeasurement?.NextReportVersion();
         // Identifier "ABC " with next version "1.2" gives "ABC_1.2"; default printing turns it
         // into "ABC_1.2_AUT".
         var suggestedFileName = (viewMeasurement.ActiveMeasurement?.MeasurementIdentifier ?? string.Empty).Trim() + "_" + (newReportVersion  ?? string.Empty);

         if (this.printDefault)
         {
            isSelectedPath = true;
            viewFiles.NewAllowedFilename = suggestedFileName + "_AUT";
         }
         else if (this.IsBusyPublish)
         {
            isSelectedPath = true;
            viewFiles.NewAllowedFilename = suggestedFileName;
         }
         else
         {
            isSelectedPath = viewManager.ShowDialog(DialogNames.DirectoryBrowser, suggestedFileName);
         }

         return isSelectedPath;
      }

      /// <summary>
      /// Produces a PageSettings element with the scaling and content flags as attributes and one
      /// Range child per region, or a single Range for any other range type. The paginators read
      /// page layout from this element.
      /// </summary>
      private XElement CreatePrinterSettings()
      {
         var pageSettings = new XElement("PageSettings");
         pageSettings.Add(new XAttribute("UnitsPerPage", UnitsPerPage));
         pageSettings.Add(new XAttribute("MmPerSec", MmPerSec));
         pageSettings.Add(new XAttribute("PrintFrontPage", PrintFrontPage));
         pageSettings.Add(new XAttribute("PrintCRTPage", viewMeasurement.ActiveMeasurement?.ActiveApplication.AppType == EApplication.CRT));
         pageSettings.Add(new XAttribute("PrintMarkers", PrintEventMarkers));
         pageSettings.Add(new XAttribute("PrintRecordingMarkers", PrintRecordingMarkers));
         pageSettings.Add(new XAttribute("PrintWaveformGraphs", PrintWaveformGraphs));
         pageSettings.Add(new XAttribute("PrintTrendGraphs", PrintTrendGraphs));
         pageSettings.Add(new XAttribute("PrintHRVGraphs", PrintHRVGraphs));
         pageSettings.Add(new XAttribute("PrintGAT", PrintGAT));

         switch (this.printRangeType)
         {
            case EPrintRange.AllAvailableRegions:
               foreach (var printRange in AvailablePrintRanges)
               {
                  this.AddPrintRange(pageSettings, printRange.Start, printRange.End, printRange.Label);
               }

               break;
            case EPrintRange.All:
            case EPrintRange.SelectedRegion:
            default:
               this.AddPrintRange(pageSettings, PrintUnitStart, PrintUnitEnd, "");
               break;
         }

         return pageSettings;
      }

      /// <summary>
      /// Each Range carries the measurement begin as Origin so the paginator can place start and
      /// end relative to it.
      /// </summary>
      private void AddPrintRange(XElement pageSettings, double start, double end, string label = "")
      {
         var range = new XElement("Range");
         range.Add(new XAttribute("Origin", MeasurementBegin));
         range.Add(new XAttribute("Start", start));
         range.Add(new XAttribute("End", end));
         range.Add(new XAttribute("Label", label));
         pageSettings.Add(range);
      }

      /// <summary>
      /// Generate size of paper with margin
      /// </summary>
      private System.Windows.Size GeneratePageSize()
      {
         // PaperSize is in hundredths of an inch and WPF units are 1/96 inch, hence the factor
         // 0.96. A4 at 827 × 1169 gives about 794 × 1122, the same size returned when no paper
         // matches.
         var selectedPaperSize = this.availablePaperSizes.Find(ps => ps.Kind == PaperKinds.SelectedItem);
         if (selectedPaperSize == null)
         {
            return new System.Windows.Size(794, 1122);
         }

         double width, height;
         if (isPortraitOrientation)
         {
            width = selectedPaperSize.Width;
            height = selectedPaperSize.Height;
         }
         else
         {
            // Landscape swaps the paper's width and height before scaling.
            width = selectedPaperSize.Height;
            height = selectedPaperSize.Width;
         }

         width *= 0.96;
         height *= 0.96;
         return new System.Windows.Size(width, height);
      }

      /// <summary>
      /// Listener for the paper kinds, will update the view based on them
      /// </summary>
      private void PaperKinds_SelectItemChanged(object sender, EventArgs e)
      {
         // A paper change is saved and changes the page width, so the units per page are
         // recomputed.
         this.SaveLocalPrinterSettings();
         this.UpdatePageValues();
         this.UpdateUI();
      }

      /// <summary>
      /// Listener for the trace speed, will update the view based on them
      /// </summary>
      private void TraceSpeed_SelectedItemChanged(object sender, EventArgs e)
      {
         UpdatePageValues();
         UpdateUI();
      }

      /// <summary>
      /// Listener for the aspect ratio, will update the view based on them
      /// </summary>
      private void AspectRatios_SelectedItemChanged(object sender, EventArgs e)
      {
         UpdatePageValues();
         UpdateUI();
      }

      /// <summary>
      /// Update printrange
      /// </summary>
      private void UpdatePrintRange()
      {
         // Sets PrintUnitStart and PrintUnitEnd for the current range type. All-regions leaves
         // them alone because CreatePrinterSettings writes each region itself.
         if (isConstructorBusy)
         {
            return;
         }

         switch (this.printRangeType)
         {
            case EPrintRange.AllAvailableRegions:
               break;

            case EPrintRange.SelectedRegion:
               if (SelectedPrintRange == null && AvailablePrintRanges.Count > 0)
               {
                  // Assigning the property re-enters this method through its setter; the second
                  // pass finds the range set and fills the units.
                  SelectedPrintRange = availablePrintRanges[0];
               }

               if (SelectedPrintRange != null)
               {
                  PrintUnitStart = (long)SelectedPrintRange.Start;
                  PrintUnitEnd = (long)SelectedPrintRange.End;
               }

               break;
            case EPrintRange.CurrentScreen:
               if (viewMeasurement.GraphContainerData.ReadOnlyGraphDataObjects.Count > 0)
               {
                  var range = viewMeasurement.GraphContainerData.ReadOnlyGraphDataObjects[0].ScaleX.UnitRange;
                  // Units are truncated to long; the current screen is taken from the first
                  // graph's X scale.
                  PrintUnitStart = (long)range.Min;
                  PrintUnitEnd = (long)range.Max;
               }

               break;
            case EPrintRange.All:
            default:
               PrintUnitStart = (long)MeasurementBegin;
               PrintUnitEnd = (long)MeasurementEnd;
               break;
         }
      }

      /// <summary>
      /// Update pagevalues for correct press to the printer
      /// </summary>
      private void UpdatePageValues()
      {
         // Works out units per page and millimetres per second from the usable page width.
         // Millimetres per second or aspect ratio comes first, then seconds per page, then fit to
         // page.
         if (isConstructorBusy)
         {
            return;
         }

         // Landscape A4: 1122 / 3.78 ≈ 296.9 mm, minus 2 × 8 mm margin ≈ 280.9 mm.
         var pageWidth = this.GeneratePageSize().Width / DotsPerMm - (2 * (isPortraitOrientation ? marginPortraitInMm : marginLandscapeInMm));
         // A throwaway paginator supplies the share of the page width used for signals; at 0.8 the
         // 280.9 mm becomes about 224.7 mm.
         using var printThis = CreatePaginator();
         printThis.DetermineSignalPartOfGraph();
         pageWidth *= printThis.SignalPartOfGraph;

         if (MmPerSecondEnabled || AspectRatioEnabled)
         {
            double durationInSec;
            if (MmPerSecondEnabled)
            {
               // At 25 mm/s, 224.7 mm of signal width holds about 8.99 s per page.
               durationInSec = pageWidth / mmPerSecondValue;
            }
            else
            {
               var ecgScaling = 5d;

               var setting = SettingsManager.Instance.GetSettingOnly<ViewSignalDataSettings>("ViewSignalDataSettings").ViewSignalDatas.FirstOrDefault(vsd => vsd.IsEcgSignal);
               if (setting != null)
               {
                  ecgScaling = setting.Range.IsEcgRange ? setting.Range.EcgScaling : 5;
               }

               // ECG scaling 5 with aspect ratio 0.5 gives 10 mm/s, so 224.7 mm holds about 22.5
               // s. Without an ECG signal setting, or when its range is not an ECG range, the
               // scaling stays 5.
               durationInSec = pageWidth / (ecgScaling / this.AspectRatios.SelectedItem);
            }

            this.UnitsPerPage = TimeConverter.TimeSpanToRelativeTime(TimeSpan.FromSeconds(durationInSec));
            this.MmPerSec = pageWidth / durationInSec;
         }
         else if (SecondsPerPageEnabled)
         {
            // At 60 s per page, 224.7 mm gives about 3.75 mm/s.
            UnitsPerPage = TimeConverter.TimeSpanToRelativeTime(TimeSpan.FromSeconds(SecondsPerPageValue));
            MmPerSec = pageWidth / SecondsPerPageValue;
         }
         else if (this.printRangeType == EPrintRange.AllAvailableRegions)
         {
            // Fit to page over all regions sizes every page to the widest region.
            this.UnitsPerPage = this.LargestPrintRange.Width;
            this.MmPerSec = pageWidth / LargestPrintRange.DurationInSec;
         }
         else
         {
            // Otherwise the whole selection goes on one page, with millimetres per second taken
            // over the full measurement duration.
            UnitsPerPage = this.TotalUnits;
            this.MmPerSec = pageWidth / this.MeasurementDuration.TotalSeconds;
         }
      }

      /// <summary>
      /// Raises change notifications for every bound property. Bindings that re-read TotalPageCount
      /// or PageStatusText also re-run the page count and the memory check.
      /// </summary>
      private void UpdateUI()
      {
         if (isConstructorBusy)
         {
            return;
         }

         OnPropertyChanged(nameof(SelectedPrinter));
         OnPropertyChanged(nameof(IsPrinterSelected));
         OnPropertyChanged(nameof(IsPdfPrinterSelected));
         OnPropertyChanged(nameof(AvailablePdfs));
         OnPropertyChanged(nameof(PrinterStatus));
         OnPropertyChanged(nameof(PrinterLocation));
         OnPropertyChanged(nameof(PrinterDescription));
         OnPropertyChanged(nameof(PrinterType));
         OnPropertyChanged(nameof(PrintFrontPage));
         OnPropertyChanged(nameof(PrintHRVGraphs));
         OnPropertyChanged(nameof(PrintGAT));
         OnPropertyChanged(nameof(PrintRecordingMarkers));
         OnPropertyChanged(nameof(PrintEventMarkers));
         OnPropertyChanged(nameof(MmPerSecondEnabled));
         OnPropertyChanged(nameof(SecondsPerPageEnabled));
         OnPropertyChanged(nameof(AspectRatioEnabled));
         OnPropertyChanged(nameof(TotalPageCount));
         OnPropertyChanged(nameof(PageStatusText));
         OnPropertyChanged(nameof(PrintRange));
         OnPropertyChanged(nameof(CanNavigate));
         OnPropertyChanged(nameof(MeasurementDuration));
         OnPropertyChanged(nameof(SelectionDuration));
         OnPropertyChanged(nameof(ReportVersion));
         OnPropertyChanged(nameof(LandscapeOrientation));
         OnPropertyChanged(nameof(PortraitOrientation));
         OnPropertyChanged(nameof(PaperKinds));
         OnPropertyChanged(nameof(AdditionalPrintComments));
         OnPropertyChanged(nameof(this.CanPrint));
      }

      private void OnPropertyChanged(string propertyName)
      {
         // The handler is invoked with this instance as sender and the property name in the event
         // arguments.
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }
      #endregion Methods used by properties

      /// <summary>
      /// Declarations for the native DocumentProperties call used by PrintProperties.
      /// </summary>
      private static class NativeMethods
      {
         /// <summary>
         /// Win32 DocumentProperties mode flags; PrintProperties combines all three, so the input
         /// buffer is read, the dialog is shown and the result is written back.
         /// </summary>
         internal const int DmOutBuffer = 2;

         internal const int DmInPrompt = 4;

         internal const int DmInBuffer = 8;

         /// <summary>
         /// Wide-character entry point of the winspool driver; the device name is marshalled as a
         /// UTF-16 string and the DEVMODE buffers are passed as raw pointers.
         /// </summary>
         [DllImport("winspool.Drv", EntryPoint = "DocumentPropertiesW", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
         internal static extern int DocumentProperties(IntPtr hwnd, IntPtr printer, [MarshalAs(UnmanagedType.LPWStr)] string deviceNamePtr, IntPtr devModeOutputPtr, IntPtr devModeInputPtr, int mode);
      }
   }
}
