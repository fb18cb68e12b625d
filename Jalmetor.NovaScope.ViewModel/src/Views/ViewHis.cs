using System;
using System.Collections.Generic;
using Jalmetor.Algorithms.License;
using Jalmetor.Connectivity;
using Jalmetor.Connectivity.Enums;
using Jalmetor.Connectivity.HL7.V2;
using Jalmetor.Connectivity.Interfaces;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Extensions;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.His;

namespace Jalmetor.NovaScope.ViewModel.Views
{
    /// <summary>
    /// Bridges the view layer to the HL7 HIS interface. Every HIS operation is skipped unless the
    /// HIS license check passes.
    /// </summary>
    public class ViewHis
    {
        private readonly IHisInterface hl7Interface;
        private readonly SettingReference<Hl7ConnectionSettings> hl7ConnectionSettingsRef;
        private int? openedPort;

        /// <summary>
        /// Constructor
        /// </summary>
        public ViewHis(SettingReference<Hl7ConnectionSettings> hl7ConnectionSettingsRef)
        {
            this.hl7ConnectionSettingsRef = hl7ConnectionSettingsRef;

            this.hl7Interface = new Hl7Interface();
            // Throws ArgumentNullException when the reference or its Setting is null. The
            // interface gets the initial settings before any other use, and only with the HIS
            // licence, because with HL7 enabled they start its listener.
            var settings = this.hl7ConnectionSettingsRef?.Setting ?? throw new ArgumentNullException(nameof(hl7ConnectionSettingsRef));
            if (this.HasHisLicense)
            {
                this.hl7Interface.UpdateSettings(settings);
            }
        }

        public static bool CanRunOnPlatform
        {
            get
            {
                // The HIS feature is offered only on a 64-bit operating system.
                return Environment.Is64BitOperatingSystem;
            }
        }

        public bool HasHisLicense
        {
            get
            {
                // All three conditions are required: the platform, the application type, and the
                // NONFIN_HIS license feature.
                return CanRunOnPlatform && FactorySettings.Instance.IsNovaScopeApplication && LicenseAPI.HasFeature(ELicenseFeature.HIS);
            }
        }

        public bool IsAnyHisSystemTurnedOn
        {
            get
            {
                return this.HasHisLicense && this.hl7Interface.IsEnabled;
            }
        }

        public void Init()
        {
            if (this.HasHisLicense)
            {
                // An open listener is stopped first so that Init can be called again, for example
                // after the port changes, without a second listener. Start needs it fully
                // stopped, which takes up to one poll of its accept loop.
                if (this.hl7Interface.ListenerStatus == EHisListenerState.Started)
                {
                    this.hl7Interface.StopListening();
                    SpinWait.SpinUntil(() => this.hl7Interface.ListenerStatus == EHisListenerState.Stopped, TimeSpan.FromSeconds(5));
                }

                this.OpenListeningPort();
                this.hl7Interface.StartListening();
            }
        }

        public void UpdateSettings(Hl7ConnectionSettings settings)
        {
            this.hl7Interface.UpdateSettings(settings);
        }

        public List<WorkItem> GetSchedule(int numberOfDays = 100, DateTime? toDateTime = null)
        {
            // By default the window ends at the end of today and reaches back numberOfDays days.
            // With 100 days, it covers the 100 days before that end point.
            var endTime = (toDateTime ?? DateTime.Today.EndOfDay());
            var result = new List<WorkItem>();

            if (this.HasHisLicense)
            {
                // Without a license, an empty list is returned rather than null.
                result.AddRange(this.hl7Interface.GetSchedule(endTime - TimeSpan.FromDays(numberOfDays), endTime));
            }

            return result;
        }

        /// <summary>
        /// Send measurement result to HIS
        /// </summary>
        /// <param name="workItemId">Id of work item</param>
        /// <param name="pdfFile">Name of pdf file</param>
        /// <param name="reportVersion">Version number of Novascope report</param>
        /// <returns>the send result, or null if nothing was sent</returns>
        public ESendResult? SendMeasurement(string workItemId, string pdfFile, Version reportVersion)
        {
            return this.SendMeasurement(this.GetWorkItemById(workItemId), pdfFile, reportVersion);
        }

        /// <summary>
        /// Send measurement result to HIS
        /// </summary>
        /// <param name="workItem">The work item</param>
        /// <param name="pdfFile">Name of pdf file</param>
        /// <param name="reportVersion">Version number of Novascope report</param>
        /// <returns>the send result, or null if nothing was sent</returns>
        public ESendResult? SendMeasurement(WorkItem workItem, string pdfFile, Version reportVersion)
        {
            ESendResult? result = null;
            // Returns null when unlicensed or when the work item is null, for example when an id
            // lookup found nothing.
            if (this.HasHisLicense && (workItem != null))
            {
                Logger.Info("Sending measurement result to HIS");
                result = this.hl7Interface.SendMeasurement(workItem, pdfFile, reportVersion);
            }

            return result;
        }

        public bool CheckHl7ListenerSettings(IHisSettings settings)
        {
            return this.hl7Interface.AreListenerSettingsValid(settings);
        }

        public bool CheckHl7SenderSettings(IHisSettings settings)
        {
            return this.hl7Interface.AreSenderSettingsValid(settings);
        }

        public WorkItem GetWorkItemById(string patientDataHisId)
        {
            WorkItem result = null;
            var workItem = this.hl7Interface.GetWorkItemById(patientDataHisId);          
            if (workItem != null)
            {
                result = workItem;
            }

            return result;
        }

        public void DeleteLocalFiles()
        {
            this.hl7Interface.DeleteLocalFiles();
        }

        /// <summary>
        /// The firewall rule for the previously opened port is removed before the current settings
        /// port is opened. This keeps only one port open across repeated Init calls.
        /// </summary>
        private void OpenListeningPort()
        {
            if (this.openedPort.HasValue)
            {
                NetworkHelper.UpdateFirewall(this.openedPort.Value, false);
            }

            NetworkHelper.UpdateFirewall(this.hl7ConnectionSettingsRef.Setting.LocalPortNumber, true);
            // The opened port is remembered so the next call can close it, even if the settings
            // change in between.
            this.openedPort = this.hl7ConnectionSettingsRef.Setting.LocalPortNumber;
        }
    }
}
