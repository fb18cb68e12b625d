/*
 * Brings SystemSettings.xml up to the template's version using the shared converter helpers.
 * GetObsoleteNodes detaches two elements into a dictionary. ConvertToLatestVersion runs the steps
 * from 1.0 to 1.5 in order, each only when CurrentVersion is below its target and each writing the
 * new version when done. It then reorders the top-level elements.
 */
namespace Jalmetor.NovaScope.Settings.FileVersionConverters
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;

    public class SystemSettingsFileConverter : SettingsFileConverter
    {
        public SystemSettingsFileConverter(string path)
            : base(path)
        {
            this.FileName = "SystemSettings.xml";
        }

        public override Dictionary<string, XElement> GetObsoleteNodes()
        {
            Dictionary<string, XElement> obsoleteNodes = new Dictionary<string, XElement>();

            // The two elements are stored under their last path segments, "CrtSystemSettings" and
            // "Screen".
            this.RemoveAndCopyNode("CrtSystemSettings", obsoleteNodes);
            this.RemoveAndCopyNode("LiveViewSettings.Screen", obsoleteNodes);

            return obsoleteNodes;
        }

        /// <summary>
        /// Steps run in ascending order, so a file at 0.0 goes through all six while a file at 1.3
        /// gets only the 1.4 and 1.5 changes. Each step's SetCurrentVersion is what lets the next
        /// check see the raised version.
        /// </summary>
        public override void ConvertToLatestVersion(Dictionary<string, XElement> nodesToMove)
        {
            this.ConvertToV1_0(nodesToMove);
            this.ConvertToV1_1(nodesToMove);
            this.ConvertToV1_2(nodesToMove);
            this.ConvertToV1_3(nodesToMove);
            this.ConvertToV1_4(nodesToMove);
            this.ConvertToV1_5(nodesToMove);

            this.Sort();
        }

        /// <summary>
        /// Each call moves one top-level element to the end of the root, so after all seven calls
        /// these elements sit last in call order, NovaScope first and FanSettings last, with any
        /// other elements ahead of them.
        /// </summary>
        private void Sort()
        {
            // Workaround for sorting
            this.MoveNodeToEnd(string.Empty, "NovaScope");
            this.MoveNodeToEnd(string.Empty, "GAT");
            this.MoveNodeToEnd(string.Empty, "CRT");
            this.MoveNodeToEnd(string.Empty, "LiveViewSettings");

            this.MoveNodeToEnd(string.Empty, "GeneralSystemSettings");
            this.MoveNodeToEnd(string.Empty, "PortConfigurationSettings");
            this.MoveNodeToEnd(string.Empty, "FanSettings");
        }

        private void ConvertToV1_0(Dictionary<string, XElement> nodesToMove)
        {
            var updateToVersion = new Version(1, 0);

            // With the path-only UpdateNode overload, each named element is swapped for the
            // template's copy, so local values inside it are lost.
            if (this.CurrentVersion < updateToVersion)
            {
                this.UpdateAttribute("GeneralSystemSettings.Debug", "AddHardwareMarkers", "false");
                this.RemoveAttribute("GeneralSystemSettings.AlgorithmInputSettings", "HrvInputSignalId");
                this.RemoveAttribute("GeneralSystemSettings.AlgorithmInputSettings", "HrvIbiInputSignalId");

                this.UpdateAttribute("GeneralSystemSettings.Timer", "WatchdogMsec", "5000");
                this.UpdateAttribute("GeneralSystemSettings.Recovery", "MaxTimeSec", "-1");
                this.UpdateAttribute("GeneralSystemSettings.Timer", "PowerDownMsec", "3000");

                this.UpdateNode("CRT");
                this.UpdateAttribute("LiveViewSettings", "MaxNumberOfGraphs", "4");
                this.UpdateNode("GeneralSystemSettings.GeneratedSignals");
                this.UpdateNode("GAT");

                this.SetCurrentVersion(updateToVersion);
            }
        }

        private void ConvertToV1_1(Dictionary<string, XElement> nodesToMove)
        {
            var updateToVersion = new Version(1, 1);

            if (this.CurrentVersion < updateToVersion)
            {
                this.UpdateAttribute("GeneralSystemSettings.AlgorithmInputSettings", "ModelFlowInputSignalId", "0x10005000");
                this.UpdateAttribute("GeneralSystemSettings.Debug", "UpdateNibpmFirmware", "true");

                this.UpdateNode("GeneralSystemSettings.AnalogIOCalibration");

                this.SetCurrentVersion(updateToVersion);
            }
        }

        private void ConvertToV1_2(Dictionary<string, XElement> nodesToMove)
        {
            var updateToVersion = new Version(1, 2);

            if (this.CurrentVersion < updateToVersion)
            {
                this.UpdateNode("GeneralSystemSettings.MaxRecordingTimeFingerMinutes");

                this.SetCurrentVersion(updateToVersion);
            }
        }

        private void ConvertToV1_3(Dictionary<string, XElement> nodesToMove)
        {
            var updateToVersion = new Version(1, 3);

            if (this.CurrentVersion < updateToVersion)
            {
                this.UpdateNode("CRT.ApplicationConfigSettings");
                this.UpdateNode("CRT.CrtSystemSettings");

                this.SetCurrentVersion(updateToVersion);
            }
        }

        private void ConvertToV1_4(Dictionary<string, XElement> nodesToMove)
        {
            var updateToVersion = new Version(1, 4);

            if (this.CurrentVersion < updateToVersion)
            {
                // ANSAdvanced is removed outright and is not kept in nodesToMove.
                this.RemoveNode("ANSAdvanced");
                this.UpdateNode("GAT");

                this.SetCurrentVersion(updateToVersion);
            }
        }

        private void ConvertToV1_5(Dictionary<string, XElement> nodesToMove)
        {
            var updateToVersion = new Version(1, 5);

            if (this.CurrentVersion < updateToVersion)
            {
                this.UpdateNode("GeneralSystemSettings.AlgorithmInputSettings");
                // The comment text must match the saved file exactly, including the leading spaces
                // and the CRLF ending, or the replacement changes nothing without any error.
                var oldString = "    <!-- AlgorithmInputSettings ModelFlowInputSignalId=\"0x10005000\" for HCU-corrected fiAP (default) -->\r\n";
                this.ReplaceString(oldString, string.Empty);
                this.SetCurrentVersion(updateToVersion);
            }
        }
    }
}
