/*
 * Keeps the list of graph settings meant for a report and turns it into XML and back.
 * CreateSettingsNode writes one wrapper element, named after the runtime type, holding one child
 * per GraphSettings; ParseSettingsNode finds that same wrapper under the given node and rebuilds
 * the list from its children. CopyFrom and the copy constructor give the target a new list built
 * from the source's list.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.Helpers;
using Jalmetor.NovaScope.Settings.SettingsFiles;


namespace Jalmetor.NovaScope.Settings.Gat;

public class FourGraphsForReportSettings : SettingsBase, ISettings
{
    #region Construction

    /// <summary>
    /// Passes the other instance's name, type, profile flag and applications to the base and builds
    /// a new list from other's list.
    /// </summary>
    public FourGraphsForReportSettings(FourGraphsForReportSettings other)
        : base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications)
    {
        this.FourGraphsForReport = new SettingsBaseList<GraphSettings>(other.FourGraphsForReport);
    }

    public FourGraphsForReportSettings(string name, ESettingsType settingType, bool profileSpecific,
        Collection<EApplication> supportedApps) : base(name, settingType, profileSpecific, supportedApps)
    {
    }

    #endregion

    #region Properties

    /// <summary>
    /// Starts as an empty list named "FourGraphsForReport" with the Transient settings type, so
    /// every instance has a list even without parsing.
    /// </summary>
    [Transient]
    public SettingsBaseList<GraphSettings> FourGraphsForReport { get; private set; } = 
        new SettingsBaseList<GraphSettings>("FourGraphsForReport", ESettingsType.Transient);

    #endregion
    #region Methods

    public XElement CreateSettingsNode(ESettingsType settingsToStore)
    {
        // The wrapper is named after the runtime type, which is the same name ParseSettingsNode
        // looks up, so the two stay matched.
        XElement node = new XElement(this.GetType().Name);
            
        foreach (GraphSettings setting in this.FourGraphsForReport)
        {
            node.Add(setting.CreateSettingsNode(settingsToStore));
        }

        return node;
    }

    public void ParseSettingsNode(XElement settingsRootNode)
    {
        // A read-only instance ignores the XML and keeps its current graphs.
        if (this.CheckEditable())
        {
            var listNode = settingsRootNode.Element(this.GetType().Name);

            if (listNode != null)
            {
                // The list is cleared only once the wrapper element is found; without it the
                // existing graphs are kept.
                this.FourGraphsForReport.Clear();

                foreach (var node in listNode.Elements())
                {
                    // Every child element, whatever its name, becomes a GraphSettings created with
                    // ESignalType.Unknown and then parsed from that child.
                    GraphSettings settings = new(ESignalType.Unknown);
                    settings.ParseSettingsNode(node);
                    this.FourGraphsForReport.Add(settings);
                }
            }
        }
    }

    public override void CopyFrom(SettingsBase settingsToCopy)
    {
        if (settingsToCopy is not FourGraphsForReportSettings graphSettings)
        {
            Logger.Error($"{nameof(FourGraphsForReportSettings)}.{nameof(this.CopyFrom)}: settingsToCopy was not FourGraphsForReportSettings");
            throw new ArgumentException($"settingsToCopy was not {nameof(FourGraphsForReportSettings)}");
        }

        base.CopyFrom(settingsToCopy);

        this.FourGraphsForReport = new SettingsBaseList<GraphSettings>(graphSettings.FourGraphsForReport);
    }

    #endregion
}
