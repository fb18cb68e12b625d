namespace Jalmetor.NovaScope.Settings.FileVersionConverters
{
    using System;
    using System.Xml.Linq;

    public class InstrumentSettingsFileConverter : SettingsFileConverter
    {
        public InstrumentSettingsFileConverter(string path)
            : base(path)
        {
            FileName = "InstrumentSettings.xml";
        }

        /// <summary>
        /// Gets a list of obsolete settings file nodes. 
        /// Obsolete nodes will be removed from the settings file.
        /// Some obsolete nodes will be moved to profile and or added to root 
        /// settings file, so these will be added to the returned collection.
        /// </summary>
        /// 
        /// <returns> 
        /// Nodes to be moved to profile settings file.
        /// Dictionary keys are strings of nodes that need to be moved to profile file.
        /// Dictionary items are the nodes themselves because XElement.Remove() only permits removal
        /// of nodes in the node's current context.
        /// So can't just pass the node name, need the node itself.
        /// </returns>
        public override System.Collections.Generic.Dictionary<string, XElement> GetObsoleteNodes()
        {
            // Some changes are just name changes, so do these now
            ReplaceString("AnalogueIOSettings", "AnalogIOSettings");

            // Make a list of nodes to move to profile settings file.
            System.Collections.Generic.Dictionary<string, XElement> nodesToMove = [];

            // Remove obsolete measurement setting nodes and create dictionary for nodes to move to profile
            RemoveAndCopyNode("PrinterSettings", nodesToMove);
            // The instrument file gives these nodes up to be placed in the profile settings.
            RemoveAndCopyNode("NetworkSettings", nodesToMove);
            return nodesToMove;
        }

        /// <summary>
        /// Converts settings file nodes and attributes to latest version specific to this file.
        /// </summary>
        /// <param name="nodesToMove"> Nodes needed to be copied to profile settings. </param>
        public override void ConvertToLatestVersion(System.Collections.Generic.Dictionary<string, XElement> nodesToMove)
        {
            // The steps run in order, and each one is skipped when the file already has its
            // version, so a file at 1.0 gets only 1.1 and 1.2.
            ConvertToV1_0(nodesToMove);
            ConvertToV1_1(nodesToMove);
            ConvertToV1_2(nodesToMove);
        }

        /// <summary>
        /// Convert version to 1.0
        /// </summary>
        /// <param name="nodesToMove"> Nodes needed to be copied to profile settings. </param>
        private void ConvertToV1_0(System.Collections.Generic.Dictionary<string, XElement> nodesToMove)
        {
            Version ver = new(1, 0);
            if (CurrentVersion < ver)
            {
                UpdateNode("DeviceIdentificationResult", null);
                ReplaceString("AnalogueIOSettings", "AnalogIOSettings");
                // The attribute set here is removed again in the 1.2 step.
                UpdateAttribute("GeneralInstrumentSettings", "NibpmHwType", "Portapres");
                UpdateNode("LicenseSettings", null);

                SetCurrentVersion(ver);
            }
        }

        /// <summary>
        /// Convert version to 1.1
        /// </summary>
        /// <param name="nodesToMove"> Nodes needed to be copied to profile settings. </param>
        private void ConvertToV1_1(System.Collections.Generic.Dictionary<string, XElement> nodesToMove)
        {
            Version ver = new(1, 1);
            if (CurrentVersion < ver)
            {
                // LicenseSettings was updated in 1.0 and is taken out in 1.1.
                RemoveNode("LicenseSettings");

                SetCurrentVersion(ver);
            }
        }

        /// <summary>
        /// Convert version to 1.2
        /// </summary>
        /// <param name="nodesToMove"> Nodes needed to be copied to profile settings. </param>
        private void ConvertToV1_2(System.Collections.Generic.Dictionary<string, XElement> nodesToMove)
        {
            Version ver = new(1, 2);

            if (CurrentVersion < ver)
            {
                RemoveAttribute("GeneralInstrumentSettings", "NibpmHwType");

                // Both ECG options are switched on during the upgrade.
                UpdateAttribute("EcgMelrotorSettings.ECG", "EMGFilter", "true");
                UpdateAttribute("EcgMelrotorSettings.ECG", "PacemakerDetect", "true");

                SetCurrentVersion(ver);
            }
        }
    }
}
