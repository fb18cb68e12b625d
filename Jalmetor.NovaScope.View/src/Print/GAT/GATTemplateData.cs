/*
 * Supplies the values a GAT print template binds to: company and department names from settings,
 * patient fields and dates from the measurement's active measurement, and per-maneuver counts from
 * its executed maneuvers. Most getters read through to ViewMeasurement on each access and fall
 * back to empty text, zero or a default gender when there is no active measurement. Only
 * CurrentPage and TotalPages raise PropertyChanged, so page numbers can be set after the pages
 * exist and bound text refreshes. ReportDate is fetched once and then cached, so later reads on
 * the same instance return the same time.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Model;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.Helpers;
using Jalmetor.NovaScope.ViewModel.Views;
using Screen = Jalmetor.NovaScope.Settings.Helpers.Screen;

namespace Jalmetor.NovaScope.View.Print.GAT
{
    public class GATTemplateData : System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Kept for the object's lifetime; CompanyName and DepartmentName call Update on it before
        /// each read of Setting.
        /// </summary>
        private readonly SettingReference<CompanySettings> companySettingsRef;
        private int currentPage;
        private bool disposedValue;
        /// <summary>
        /// Default value (Ticks 0) means not fetched yet; ReportDate fills it on its first read.
        /// </summary>
        private DateTime reportDate;
        private int totalPages;

        /// <summary>
        /// ViewMeasurement is stored as given, and the getters below dereference it without a null
        /// check, so it must not be null.
        /// </summary>
        public GATTemplateData(Size pageSize, ViewMeasurement viewMeasurement)
        {
            this.ViewMeasurement = viewMeasurement;
            this.companySettingsRef = SettingsManager.Instance.GetSetting<CompanySettings>("CompanySettings");
            // Converts the page size from WPF device-independent units (96 per inch) to
            // millimetres (25.4 per inch). For example, a width of 793.7 units gives 793.7 / 96 *
            // 25.4 ≈ 210 mm. The instance is discarded, so only the effects of its constructor
            // matter.
            _ = new Screen(pageSize.Width / 96.0 /* Device independent unit */ * 25.4, pageSize.Height / 96.0 /* Device independent unit */ * 25.4);
        }

        /// <summary>
        /// Starts with an empty handler, so raising the event works when nothing has subscribed.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = delegate
        {
        };

        public string CompanyName
        {
            get
            {
                // Update is called on every read before Setting is accessed, not once in the
                // constructor; DepartmentName follows the same pattern.
                this.companySettingsRef.Update();
                return this.companySettingsRef.Setting.CompanyName;
            }
        }

        public string DepartmentName
        {
            get
            {
                this.companySettingsRef.Update();
                return this.companySettingsRef.Setting.DepartmentName;
            }
        }

        /// <summary>
        /// Looked up through GetSettingOnly on each access; unlike the company settings, no
        /// reference is kept.
        /// </summary>
        public string AdditionalPrintComments => SettingsManager.Instance
            .GetSettingOnly<PrinterSettings>("PrinterSettings").AdditionalPrintComments;

        public string NovaScopeVersion => "NovaScope " + VersionInformation.Version;

        public int Averaging => this.ViewMeasurement.Average;

        public string BloodPressureLevel
        {
            get
            {
                // Only the first signal's blood pressure type is reported; with no signals the
                // text is empty.
                if (this.ViewMeasurement.ViewSignals.Count > 0)
                {
                    return this.ViewMeasurement.ViewSignals[0].Signal.BloodPressureType.ToString();
                }

                return string.Empty;
            }
        }

        public int CurrentPage
        {
            get => this.currentPage;
            // Raises PropertyChanged on every set, even when the value is unchanged, so bound
            // page-number text refreshes whenever a page number is assigned.
            set
            {
                this.currentPage = value;
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("CurrentPage"));
            }
        }
        
        public string Identifier => this.ViewMeasurement.MeasurementIdentifier;

        /// <summary>
        /// hh is only the hours part of the TimeSpan (0–23), and minutes and seconds are two
        /// digits. For example, 1 h 5 min 3 s gives "01:05:03".
        /// </summary>
        public string Duration => this.ViewMeasurement.MeasurementLength
            .ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);

        public string Identification
        {
            get
            {
                // The patient getters that follow repeat this guard and return empty text or 0
                // when there is no active measurement; Gender instead returns the name of Male.
                if (this.ViewMeasurement.ActiveMeasurement != null)
                {
                    return this.ViewMeasurement.ActiveMeasurement.PatientData.Identification;
                }

                return string.Empty;
            }
        }

        public string FullName
        {
            get
            {
                if (this.ViewMeasurement.ActiveMeasurement != null)
                {
                    return this.ViewMeasurement.ActiveMeasurement.PatientData.FullName;
                }

                return string.Empty;
            }
        }

        public string Procedure
        {
            get
            {
                if (this.ViewMeasurement.ActiveMeasurement != null)
                {
                    return this.ViewMeasurement.ActiveMeasurement.PatientData.Procedure;
                }

                return string.Empty;
            }
        }

        public int Age
        {
            get
            {
                if (this.ViewMeasurement.ActiveMeasurement != null)
                {
                    return this.ViewMeasurement.ActiveMeasurement.PatientData.Age;
                }

                return 0;
            }
        }

        public int Weight
        {
            get
            {
                if (this.ViewMeasurement.ActiveMeasurement != null)
                {
                    return this.ViewMeasurement.ActiveMeasurement.PatientData.WeightInKg;
                }

                return 0;
            }
        }

        public string Physician
        {
            get
            {
                if (this.ViewMeasurement.ActiveMeasurement != null)
                {
                    return this.ViewMeasurement.ActiveMeasurement.PatientData.Physician;
                }

                return string.Empty;
            }
        }

        public string Remarks
        {
            get
            {
                if (this.ViewMeasurement.ActiveMeasurement != null)
                {
                    // Remarks and MarkersRemarks read from the active measurement itself, not from
                    // its PatientData.
                    return this.ViewMeasurement.ActiveMeasurement.PatientComments;
                }

                return string.Empty;
            }
        }

        public string MarkersRemarks
        {
            get
            {
                if (this.ViewMeasurement.ActiveMeasurement != null)
                {
                    return this.ViewMeasurement.ActiveMeasurement.PatientMarkers;
                }

                return string.Empty;
            }
        }

        public int Height
        {
            get
            {
                if (this.ViewMeasurement.ActiveMeasurement != null)
                {
                    return this.ViewMeasurement.ActiveMeasurement.PatientData.HeightInCm;
                }

                return 0;
            }
        }

        public string Gender
        {
            get
            {
                if (this.ViewMeasurement.ActiveMeasurement != null)
                {
                    return this.ViewMeasurement.ActiveMeasurement.PatientData.Gender.ToString();
                }

                return General.Enums.EGender.Male.ToString();
            }
        }

        public ViewMeasurement ViewMeasurement { get; }

        /// <summary>
        /// -1 is passed when there is no active measurement; the resulting date then depends on how
        /// TimeConverter maps that value.
        /// </summary>
        public DateTime RecordingDate
            => TimeConverter.AbsoluteTimeToDateTime(this.ViewMeasurement.ActiveMeasurement?.MeasurementBegin ?? -1);

        public DateTime ReportDate
        {
            get
            {
                // Ticks == 0 is the default DateTime, meaning not fetched yet. The current time in
                // the regional settings' zone is read once and cached, so all later reads on this
                // instance return that same time.
                if (this.reportDate.Ticks == 0)
                {
                    this.reportDate = SettingsManager.Instance.GetSettingOnly<RegionalSettings>("RegionalSettings")
                        .CurrentTimeZoneNow;
                }

                return this.reportDate;
            }
        }

        public int TotalPages
        {
            get => this.totalPages;
            set
            {
                this.totalPages = value;
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("TotalPages"));
            }
        }

        /// <summary>
        /// Plain auto-property; setting it raises no PropertyChanged, so bindings see only the
        /// value present when they evaluate.
        /// </summary>
        public double MmPerSec { get; set; }

        public int NumberOfPerformedValsalvaManeuvers
        {
            get
            {
                // Counts visible Valsalva entries, skipping null entries and those with
                // HideManeuver set.
                if (this.ViewMeasurement.ActiveMeasurement?.AllExecutedManeuvers != null)
                {
                    int count =
                        this.ViewMeasurement.ActiveMeasurement.AllExecutedManeuvers.ExecutedManeuvers.Count(x =>
                            x != null && x.Name == General.Enums.GAT.EGATManeuver.Valsalva && !x.HideManeuver);
                    // A count above one is reduced by one, while 0 and 1 pass unchanged. For
                    // example, 3 visible entries report 2 and 1 entry reports 1. The other
                    // maneuver counts below apply the same filter and the same reduction, each for
                    // its own maneuver name.
                    return count > 1 ? count - 1 : count;
                }

                return 0;
            }
        }

        public int NumberOfPerformedDeepBreathingManeuvers
        {
            get
            {
                if (this.ViewMeasurement.ActiveMeasurement?.AllExecutedManeuvers != null)
                {
                    int count =
                        this.ViewMeasurement.ActiveMeasurement.AllExecutedManeuvers.ExecutedManeuvers.Count(x =>
                            x != null && x.Name == General.Enums.GAT.EGATManeuver.DeepBreathingTest && !x.HideManeuver);
                    return count > 1 ? count - 1 : count;
                }

                return 1;
            }
        }
        
        public int NumberOfPerformedStandManeuvers
        {
            get
            {
                if (this.ViewMeasurement.ActiveMeasurement?.AllExecutedManeuvers != null)
                {
                    int count =
                        this.ViewMeasurement.ActiveMeasurement.AllExecutedManeuvers.ExecutedManeuvers.Count(x =>
                            x != null && x.Name == General.Enums.GAT.EGATManeuver.StandTest && !x.HideManeuver);
                    return count > 1 ? count - 1 : count;
                }

                return 0;
            }
        }
        
        public int NumberOfPerformedTiltTableManeuvers
        {
            get
            {
                if (this.ViewMeasurement.ActiveMeasurement?.AllExecutedManeuvers != null)
                {
                    int count =
                        this.ViewMeasurement.ActiveMeasurement.AllExecutedManeuvers.ExecutedManeuvers.Count(x =>
                            x != null && x.Name == General.Enums.GAT.EGATManeuver.TiltTableTest && !x.HideManeuver);
                    return count > 1 ? count - 1 : count;
                }

                return 0;
            }
        }
        
        public int NumberOfPerformedHandgripManeuvers
        {
            get
            {
                if (this.ViewMeasurement.ActiveMeasurement?.AllExecutedManeuvers != null)
                {
                    int count =
                        this.ViewMeasurement.ActiveMeasurement.AllExecutedManeuvers.ExecutedManeuvers.Count(x =>
                            x != null && x.Name == General.Enums.GAT.EGATManeuver.HandGripTest && !x.HideManeuver);
                    return count > 1 ? count - 1 : count;
                }

                return 0;
            }
        }
        
        public int NumberOfPerformedColdPressorManeuvers
        {
            get
            {
                if (this.ViewMeasurement.ActiveMeasurement?.AllExecutedManeuvers != null)
                {
                    int count =
                        this.ViewMeasurement.ActiveMeasurement.AllExecutedManeuvers.ExecutedManeuvers.Count(x =>
                            x != null && x.Name == General.Enums.GAT.EGATManeuver.ColdPressorTest && !x.HideManeuver);
                    return count > 1 ? count - 1 : count;
                }

                return 0;
            }
        }
        
        public int NumberOfPerformedDrugsAdministrationManeuvers
        {
            get
            {
                if (this.ViewMeasurement.ActiveMeasurement?.AllExecutedManeuvers != null)
                {
                    int count =
                        this.ViewMeasurement.ActiveMeasurement.AllExecutedManeuvers.ExecutedManeuvers.Count(x =>
                            x != null && x.Name == General.Enums.GAT.EGATManeuver.DrugsAdministrationTest && !x.HideManeuver);
                    return count > 1 ? count - 1 : count;
                }

                return 0;
            }
        }
        
        public int NumberOfPerformedCarotidSinusMassageManeuvers
        {
            get
            {
                if (this.ViewMeasurement.ActiveMeasurement?.AllExecutedManeuvers != null)
                {
                    int count =
                        this.ViewMeasurement.ActiveMeasurement.AllExecutedManeuvers.ExecutedManeuvers.Count(x =>
                            x != null && x.Name == General.Enums.GAT.EGATManeuver.CarotidSinusMassageTest && !x.HideManeuver);
                    return count > 1 ? count - 1 : count;
                }

                return 0;
            }
        }

        public void Dispose()
        {
            // The flag in Dispose(bool) is the only state changed; the setting reference and
            // ViewMeasurement are left as they are.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated calls do nothing more. Neither value of disposing releases
            // anything here.
            if (!this.disposedValue)
            {
                this.disposedValue = true;
            }
        }
    }
}
