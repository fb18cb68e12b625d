/*
 * Builds the data-bound content for printed report pages. TemplateCRTPage is a user control that
 * sizes itself to a given page, sets its data context and forces a layout pass. TemplateData feeds
 * general report pages: it builds and owns a print-mode graph container and exposes patient,
 * measurement, company and ECG display text. TemplateDataCRT feeds CRT pages with the same kind of
 * header values plus protocol results taken from the active CRT application.
 * NotifyCRTResultsChanged must be called to refresh its derived values.
 */
using Jalmetor.NovaScope.Model.CRT;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.ViewModel.Pages.CRT;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Jalmetor.NovaScope.View.Print
{
    /// <summary>
    /// Interaction logic for TemplateCRTPage.xaml
    /// </summary>
    public sealed partial class TemplateCRTPage : UserControl
    {
        /// <summary>
        /// Parameterless constructor, also run first by the data-bound constructor through this(),
        /// so the named XAML elements exist before any layout happens.
        /// </summary>
        public TemplateCRTPage()
        {
            InitializeComponent();
            optimizationControl.SetTextColorToBlack();
        }

        /// <summary>
        /// Measures against the full page size and arranges into the writable region before the
        /// data context is set. The final UpdateLayout then lays the control out again with the
        /// bound data, so the visual is complete when the constructor returns.
        /// </summary>
        public TemplateCRTPage(TemplateDataCRT templateData, Size pageSize, Rect writableRegion) : this()
        {
            Measure(pageSize);
            Arrange(writableRegion);
            DataContext = templateData;
            UpdateLayout();
        }
    }

    /// <summary>
    /// Binding source for general report pages. It owns the GraphContainerData it creates, so
    /// callers dispose it after printing. Page numbers are set from outside and raise change
    /// notifications.
    /// </summary>
    public class TemplateData : System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Starts with a no-op handler, so raising the event never needs a subscriber.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = (_ , _) => {};


        /// <summary>
        /// Waveform and trend variant of the constructor. ViewMeasurement is assigned before the
        /// null checks run, and trendGraphSettings is passed on without a check.
        /// </summary>
        public TemplateData(Size pageSize,
                            double graphScaleFactor,
                            ViewModel.Views.ViewMeasurement viewMeasurement,
                            Settings.WaveformGraphSettings waveformGraphSettings,
                            Settings.TrendGraphSettings trendGraphSettings,
                            Settings.EcgMelrotorSettings ecgMelrotorSettings)
        {
            ViewMeasurement = viewMeasurement;

            if (ecgMelrotorSettings == null) throw new NullReferenceException(nameof(ecgMelrotorSettings));
            if (waveformGraphSettings == null) throw new NullReferenceException(nameof(waveformGraphSettings));
            if (viewMeasurement == null) throw new NullReferenceException(nameof(viewMeasurement));

            // Only this constructor reads the line filter and the ECG flag. With the other
            // constructor, HasEcgSignal stays false and EcgSettings prints only the trace speed.
            lineFrequencyFilter = ecgMelrotorSettings.EcgLineFrequencyFilter;
            HasEcgSignal = waveformGraphSettings.HasEcgSignals;

            companySettingsRef = Settings.SettingsManager.Instance.GetSetting<Settings.CompanySettings>("CompanySettings");

            var viewSignalDataSettings =SettingsManager.Instance.GetSettingOnly<ViewSignalDataSettings>("ViewSignalDataSettings");
            // Only the first view signal flagged as ECG is used. With none, ecgScaling keeps its
            // field default of -1.
            var ecgViewSignalData = viewSignalDataSettings.ViewSignalDatas.FirstOrDefault(vsd => vsd.IsEcgSignal);
            if (ecgViewSignalData != null)
            {
                // An ECG signal whose range is not an ECG range falls back to a scale of 5.0
                // mm/mV.
                ecgScaling = ecgViewSignalData.Range.IsEcgRange ? ecgViewSignalData.Range.EcgScaling : 5.0;
            }

            // Converts page size from WPF units (1/96 inch) to millimetres. For example, 816 wide
            // gives 816 / 96 = 8.5 in, and 8.5 × 25.4 = 215.9 mm.
            Settings.Helpers.Screen screen = new Settings.Helpers.Screen(pageSize.Width / 96.0 * 25.4,
                                                                                        pageSize.Height / 96.0 * 25.4);
            // The graph container goes through a fixed sequence: prepare with the measurement's
            // signals, apply the graph settings, switch to print mode with the scale factor, then
            // update.
            GraphContainerDataContext = new ViewModel.Graph.GraphContainerData(screen, -1);
            GraphContainerDataContext.Prepare(viewMeasurement.ViewSignals, viewMeasurement);
            GraphContainerDataContext.ApplySettings(waveformGraphSettings, trendGraphSettings, false);
            GraphContainerDataContext.SetPrintMode(graphScaleFactor);
            GraphContainerDataContext.Update();
        }

        /// <summary>
        /// Four-graph variant of the constructor. It follows the same graph container sequence but
        /// applies one settings object. It still computes ecgScaling, but it leaves the ECG flag
        /// and line filter at their defaults.
        /// </summary>
        public TemplateData(Size pageSize,
                            double graphScaleFactor,
                            ViewModel.Views.ViewMeasurement viewMeasurement,
                            Settings.Gat.FourGraphsForReportSettings fourGraphSettings)
        {
            ViewMeasurement = viewMeasurement;

            if (viewMeasurement == null) throw new NullReferenceException(nameof(viewMeasurement));

            companySettingsRef = Settings.SettingsManager.Instance.GetSetting<Settings.CompanySettings>("CompanySettings");

            var viewSignalDataSettings = SettingsManager.Instance.GetSettingOnly<ViewSignalDataSettings>("ViewSignalDataSettings");
            var ecgViewSignalData = viewSignalDataSettings.ViewSignalDatas.FirstOrDefault(vsd => vsd.IsEcgSignal);
            if (ecgViewSignalData != null)
            {
                ecgScaling = ecgViewSignalData.Range.IsEcgRange ? ecgViewSignalData.Range.EcgScaling : 5.0;
            }

            Settings.Helpers.Screen screen = new Settings.Helpers.Screen(pageSize.Width / 96.0 * 25.4,
                                                                                        pageSize.Height / 96.0 * 25.4);
            GraphContainerDataContext = new ViewModel.Graph.GraphContainerData(screen, -1);
            GraphContainerDataContext.Prepare(viewMeasurement.ViewSignals, viewMeasurement);
            GraphContainerDataContext.ApplySettings(fourGraphSettings, false);
            GraphContainerDataContext.SetPrintMode(graphScaleFactor);
            GraphContainerDataContext.Update();
        }

        public ViewModel.Graph.GraphContainerData GraphContainerDataContext { get; }

        /// <summary>
        /// Updates the settings reference on every read instead of once, so each binding gets the
        /// value as it stands at that moment.
        /// </summary>
        public string CompanyName
        {
            get
            {
                companySettingsRef.Update();
                return companySettingsRef.Setting.CompanyName;
            }
        }

        public string DepartmentName
        {
            get
            {
                companySettingsRef.Update();
                return companySettingsRef.Setting.DepartmentName;
            }
        }

        public int Averaging => ViewMeasurement.Average;

        /// <summary>
        /// Taken from the first view signal only. It is empty when the measurement has no signals.
        /// </summary>
        public string BloodPressureLevel
        {
            get
            {
                if (ViewMeasurement.ViewSignals.Count > 0)
                    return ViewMeasurement.ViewSignals[0].Signal.BloodPressureType.ToString();
                return string.Empty;
            }
        }


        private int currentPage = 0;
        /// <summary>
        /// Set after construction, once pagination is known. The notification lets a bound
        /// page-number field refresh.
        /// </summary>
        public int CurrentPage
        {
            get => currentPage;
            set
            {
                currentPage = value;

                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("CurrentPage"));
            }
        }

        public string Identifier => ViewMeasurement.MeasurementIdentifier;

        /// <summary>
        /// Formats the hours, minutes and seconds parts of the TimeSpan. For example, a length of
        /// 5400 s prints as "01:30:00".
        /// </summary>
        public string Duration => ViewMeasurement.MeasurementLength.ToString(@"hh\:mm\:ss", System.Globalization.CultureInfo.InvariantCulture);

        public string Identification
        {
            get
            {
                if (ViewMeasurement.ActiveMeasurement != null)
                    return ViewMeasurement.ActiveMeasurement.PatientData.Identification;
                return string.Empty;
            }
        }

        public string FullName
        {
            get
            {
                if (ViewMeasurement.ActiveMeasurement != null)
                    return ViewMeasurement.ActiveMeasurement.PatientData.FullName;
                return string.Empty;
            }
        }

        public string Procedure
        {
            get
            {
                if (ViewMeasurement.ActiveMeasurement != null)
                    return ViewMeasurement.ActiveMeasurement.PatientData.Procedure;
                return string.Empty;
            }
        }

        public int Age
        {
            get
            {
                if (ViewMeasurement.ActiveMeasurement != null)
                    return ViewMeasurement.ActiveMeasurement.PatientData.Age;
                return 0;
            }
        }

        public int Weight
        {
            get
            {
                if (ViewMeasurement.ActiveMeasurement != null)
                    return ViewMeasurement.ActiveMeasurement.PatientData.WeightInKg;
                return 0;
            }
        }

        public string Physician
        {
            get
            {
                if (ViewMeasurement.ActiveMeasurement != null)
                    return ViewMeasurement.ActiveMeasurement.PatientData.Physician;
                return string.Empty;
            }
        }

        public string Remarks
        {
            get
            {
                if (ViewMeasurement.ActiveMeasurement != null)
                    return ViewMeasurement.ActiveMeasurement.PatientComments;
                return string.Empty;
            }
        }

        public string MarkersRemarks
        {
            get
            {
                if (ViewMeasurement.ActiveMeasurement != null)
                    return ViewMeasurement.ActiveMeasurement.PatientMarkers;
                return string.Empty;
            }
        }

        public int Height
        {
            get
            {
                if (ViewMeasurement.ActiveMeasurement != null)
                    return ViewMeasurement.ActiveMeasurement.PatientData.HeightInCm;
                return 0;
            }
        }

        public string Gender
        {
            get
            {
                if (ViewMeasurement.ActiveMeasurement != null)
                    return ViewMeasurement.ActiveMeasurement.PatientData.Gender.ToString();
                // Without an active measurement, this reports the Male enum name rather than an
                // empty string.
                return General.Enums.EGender.Male.ToString();
            }
        }

        public ViewModel.Views.ViewMeasurement ViewMeasurement { get; }

        /// <summary>
        /// Passes -1 as the begin time when there is no active measurement. How that value is
        /// converted is up to TimeConverter.
        /// </summary>
        public DateTime RecordingDate => Model.TimeConverter.AbsoluteTimeToDateTime(ViewMeasurement.ActiveMeasurement?.MeasurementBegin ?? -1);

        public string ReportVersion
        {
            get
            {
                if (ViewMeasurement.ActiveMeasurement != null)
                    return ViewMeasurement.ActiveMeasurement.ReportVersion;
                return string.Empty;
            }
        }

        private DateTime reportDate;
        /// <summary>
        /// A zero tick count means the field is still default(DateTime). The first read stores the
        /// regional "now", and later reads return that same value, so every page of one report
        /// shows one date.
        /// </summary>
        public DateTime ReportDate
        {
            get
            {
                if (reportDate.Ticks == 0)
                    reportDate = SettingsManager.Instance.GetSettingOnly<RegionalSettings>("RegionalSettings").CurrentTimeZoneNow;
                return reportDate;
            }
        }

        private int totalPages = 0;
        public int TotalPages
        {
            get => totalPages;
            set
            {
                totalPages = value;

                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("TotalPages"));
            }
        }

        /// <summary>
        /// Plain auto-property with no notification. It must be set before EcgSettings is read,
        /// because that text is computed on each get.
        /// </summary>
        public double MmPerSec { get; set; }
        public bool HasEcgSignal { get; }
        /// <summary>
        /// Builds the ECG caption from the line filter, the ECG scale and the trace speed. Without
        /// an ECG signal, it shows only the trace speed.
        /// </summary>
        public string EcgSettings
        {
            get
            {
                if (HasEcgSignal)
                {
                    string filter = lineFrequencyFilter.ToString();
                    // Strips "Filter" from the enum name so only the remaining part appears in the
                    // caption.
                    filter = filter.Replace("Filter", String.Empty);
                    double scaleInMmPerMv = ecgScaling;
                    // The ratio is mm/mV divided by mm/s, which gives s/mV. For example, 10 mm/mV
                    // at 25 mm/s gives 0.4, printed as "aspect ratio = 0.4s/mV". This is double
                    // division, so a zero speed does not throw.
                    double ratio = scaleInMmPerMv / MmPerSec;
                    return string.Format(System.Globalization.CultureInfo.InvariantCulture, "filter = {0}, scale = {1}mm/mV, trace speed = {2:0.00}mm/s, aspect ratio = {3:0.0}s/mV", filter, scaleInMmPerMv, MmPerSec, ratio);
                }
                else
                {
                   return string.Format(System.Globalization.CultureInfo.InvariantCulture, "trace speed = {0:0.00}mm/s", MmPerSec);
                }

            }
        }

        public string AdditionalPrintComments => SettingsManager.Instance.GetSettingOnly<PrinterSettings>("PrinterSettings").AdditionalPrintComments;

        public string NovaScopeVersion => "NovaScope " + General.VersionInformation.Version;

        /// <summary>
        /// Disposes the owned graph container and suppresses finalization, following the standard
        /// dispose pattern.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                GraphContainerDataContext.Dispose();
            }
        }

        /// <summary>
        /// Shared reference to the company settings. CompanyName and DepartmentName update it
        /// before each read.
        /// </summary>
        private readonly Settings.SettingReference<Settings.CompanySettings> companySettingsRef;
        /// <summary>
        /// Stays -1 when no ECG view signal is configured. Otherwise, the constructor sets it to
        /// the configured scale or to 5.0.
        /// </summary>
        private readonly double ecgScaling = -1;
        private readonly General.Enums.EEcgLineFrequencyFilter lineFrequencyFilter;
    }

    /// <summary>
    /// Binding source for CRT report pages and the optimization control. The protocol-derived
    /// properties are recomputed on each read and have no setters. NotifyCRTResultsChanged is
    /// therefore the only place where their change notifications are raised.
    /// </summary>
    public class TemplateDataCRT : System.ComponentModel.INotifyPropertyChanged, IOptimizationControlVM
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = (_ , _) => {};
        /// <summary>
        /// Invoked without a null check. The no-op initializer keeps that call working when nothing
        /// has subscribed.
        /// </summary>
        public event EventHandler CRTResultsChangedEvent = (_,_) => { };


        /// <summary>
        /// Keeps the measurement and the company settings reference. No graph container is created
        /// here, so this type has nothing to dispose.
        /// </summary>
        public TemplateDataCRT(Size pageSize, ViewModel.Views.ViewMeasurement viewMeasurement)
        {
            ViewMeasurement = viewMeasurement;
            companySettingsRef = Settings.SettingsManager.Instance.GetSetting<Settings.CompanySettings>("CompanySettings");

            var viewSignalDataSettings = SettingsManager.Instance.GetSettingOnly<ViewSignalDataSettings>("ViewSignalDataSettings");
             viewSignalDataSettings.ViewSignalDatas.FirstOrDefault(vsd => vsd.IsEcgSignal);

            Settings.Helpers.Screen screen = new Settings.Helpers.Screen(pageSize.Width / 96.0 * 25.4,
                                                                        pageSize.Height / 96.0 * 25.4);
        }
 
        /// <summary>
        /// Flattens the steps done by every step result, in order, and keeps only those marked for
        /// the conclusion. The result is a new list on each read.
        /// </summary>
        public List<ProtocolStep> ProtocolSteps
        {
            get => ProtocolResults.StepResults.SelectMany(psr => psr.StepsDone).ToList().Where(ps => ps.IncludeInConclusion).ToList();
        }

        public string CompanyName
        {
            get
            {
                companySettingsRef.Update();
                return companySettingsRef.Setting.CompanyName;
            }
        }

        public string DepartmentName
        {
            get
            {
                companySettingsRef.Update();
                return companySettingsRef.Setting.DepartmentName;
            }
        }

        public string AdditionalPrintComments => SettingsManager.Instance.GetSettingOnly<PrinterSettings>("PrinterSettings").AdditionalPrintComments;

        public string NovaScopeVersion => "NovaScope " + General.VersionInformation.Version;

        public int Averaging => ViewMeasurement.Average;

        public string BloodPressureLevel
        {
            get
            {
                if (ViewMeasurement.ViewSignals.Count > 0)
                    return ViewMeasurement.ViewSignals[0].Signal.BloodPressureType.ToString();
                return string.Empty;
            }
        }


        private int currentPage = 0;
        public int CurrentPage
        {
            get => currentPage;
            set
            {
                currentPage = value;
                OnPropertyChanged(nameof(CurrentPage));
            }

        }

        public string Identifier => ViewMeasurement.MeasurementIdentifier;

        public string Duration => ViewMeasurement.MeasurementLength.ToString(@"hh\:mm\:ss", System.Globalization.CultureInfo.InvariantCulture);

        public string Identification
        {
            get
            {
                if (ViewMeasurement.ActiveMeasurement != null)
                    return ViewMeasurement.ActiveMeasurement.PatientData.Identification;
                return string.Empty;
            }
        }

        public string FullName
        {
            get
            {
                if (ViewMeasurement.ActiveMeasurement != null)
                    return ViewMeasurement.ActiveMeasurement.PatientData.FullName;
                return string.Empty;
            }
        }

        public int Age
        {
            get
            {
                if (ViewMeasurement.ActiveMeasurement != null)
                    return ViewMeasurement.ActiveMeasurement.PatientData.Age;
                return 0;
            }
        }

        public int Weight
        {
            get
            {
                if (ViewMeasurement.ActiveMeasurement != null)
                    return ViewMeasurement.ActiveMeasurement.PatientData.WeightInKg;
                return 0;
            }
        }

        public string Physician
        {
            get
            {
                if (ViewMeasurement.ActiveMeasurement != null)
                    return ViewMeasurement.ActiveMeasurement.PatientData.Physician;
                return string.Empty;
            }
        }

        public string Remarks
        {
            get
            {
                // Reads comments from the patient data, whereas TemplateData.Remarks reads the
                // measurement's patient comments.
                if (ViewMeasurement.ActiveMeasurement != null)
                    return ViewMeasurement.ActiveMeasurement.PatientData.Comments;
                return string.Empty;
            }
        }

        public int Height
        {
            get
            {
                if (ViewMeasurement.ActiveMeasurement != null)
                    return ViewMeasurement.ActiveMeasurement.PatientData.HeightInCm;
                return 0;
            }
        }

        public string Gender
        {
            get
            {
                if (ViewMeasurement.ActiveMeasurement != null)
                    return ViewMeasurement.ActiveMeasurement.PatientData.Gender.ToString();
                return General.Enums.EGender.Male.ToString();
            }
        }

        public ViewModel.Views.ViewMeasurement ViewMeasurement { get; }

        public DateTime RecordingDate => Model.TimeConverter.AbsoluteTimeToDateTime(ViewMeasurement.ActiveMeasurement?.MeasurementBegin ?? -1);

        private DateTime reportDate;
        public DateTime ReportDate
        {
            get
            {
                if (reportDate.Ticks == 0)
                    reportDate = SettingsManager.Instance.GetSettingOnly<RegionalSettings>("RegionalSettings").CurrentTimeZoneNow;
                return reportDate;
            }
        }

        private int totalPages = 0;
        public int TotalPages
        {
            get => totalPages;
            set
            {
                totalPages = value;
                OnPropertyChanged(nameof(TotalPages));
            }
        }

        /// <summary>
        /// Returns the CRT application's results only when the active application's type is CRT. It
        /// returns a fresh empty ProtocolResults when the measurement, its application or its
        /// results are null, or when the type differs. Callers therefore never get null, but they
        /// may get a new object on each read.
        /// </summary>
        public ProtocolResults ProtocolResults => ViewMeasurement?.ActiveMeasurement?.ActiveApplication is { AppType: General.Enums.EApplication.CRT } ? ((Model.CRT.AppCrtProtocol)ViewMeasurement.ActiveMeasurement.ActiveApplication).ProtocolResults ?? new ProtocolResults() : new ProtocolResults();

        /// <summary>
        /// One delay per step result, in step order, taken from each actual AV delay cast to int.
        /// </summary>
        public List<int> Delays => ProtocolResults.StepResults.Select(psr => (int)psr.ActualAvDelay).ToList();



        /// <summary>
        /// Call this after the CRT results change. It raises notifications for the three derived
        /// properties, then fires CRTResultsChangedEvent for listeners that are not bindings.
        /// </summary>
        public void NotifyCRTResultsChanged()
        {
            OnPropertyChanged(nameof(ProtocolResults));
            OnPropertyChanged(nameof(ProtocolSteps));
            OnPropertyChanged(nameof(Delays));
            CRTResultsChangedEvent.Invoke(this, EventArgs.Empty);
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Updated before each read in CompanyName and DepartmentName.
        /// </summary>
        private readonly Settings.SettingReference<Settings.CompanySettings> companySettingsRef;
    }
}
