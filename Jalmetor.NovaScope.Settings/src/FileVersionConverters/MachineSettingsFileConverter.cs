namespace Jalmetor.NovaScope.Settings.FileVersionConverters
{
    using System;
    using System.Xml.Linq;

    /// <summary>
    /// Machine settings file converter
    /// </summary>
    public class MachineSettingsFileConverter : SettingsFileConverter
    {
        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="MachineSettingsFileConverter"/> class.
        /// </summary>
        /// 
        /// <param name="path">
        /// Path to system folder containing system settings files.
        /// </param>
        public MachineSettingsFileConverter(string path)
            : base(path)
        {
            FileName = "MachineSettings.xml";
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
            // Machine nodes are handed over during ConvertToV1_0, not here.
            return [];
        }

        /// <summary>
        /// Converts settings file nodes and attributes to latest version specific to this file.
        /// </summary>
        /// <param name="nodesToMove"> Nodes needed to be copied to profile settings. </param>
        public override void ConvertToLatestVersion(System.Collections.Generic.Dictionary<string, XElement> nodesToMove)
        {
            ConvertToV1_0(nodesToMove);
        }

        /// <summary>
        /// Convert system file once off only to version 1.0
        /// </summary>
        /// <param name="nodesToMove"> Nodes needed to be copied to profile settings. </param>
        private void ConvertToV1_0(System.Collections.Generic.Dictionary<string, XElement> nodesToMove)
        {
            Version ver = new(1, 0);

            if (CurrentVersion < ver)
            {
                // Hand these nodes over to be moved to the profile settings.
                InsertNodeToMove("PrinterSettings", nodesToMove);
                InsertNodeToMove("NetworkSettings", nodesToMove);

                // Remove the production service setting.
                RemoveNode("NetworkSettings.ProductionService");
                SetCurrentVersion(ver);
            }
        }
    }
}
