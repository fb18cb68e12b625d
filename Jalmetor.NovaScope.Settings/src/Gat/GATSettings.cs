/*
 * Holds the settings for a series of test maneuvers: a global refresh interval in milliseconds and
 * a list of ManeuverSettings. CreateSettingsNode writes a root element named after the settings,
 * with the interval as an attribute and one child per maneuver. ParseSettingsNode reads that
 * layout back, parses every child into a read-only maneuver, and then rebuilds the list in a fixed
 * order of eight maneuvers. Each one comes from a ManeuverSettings factory and, for most kinds,
 * takes over step settings from the parsed maneuver where the step layout matches. CopyFrom and
 * the copy constructor copy the interval and give the target a new list.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.General.Enums.GAT;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.SettingsFiles;
using JetBrains.Annotations;

namespace Jalmetor.NovaScope.Settings.Gat;

public sealed class GATSettings : SettingsBase, ISettings
{
    #region Enums
    
    /// <summary>
    /// Public element and attribute names; in this class only refreshIntervalInMs is read, as the
    /// root node's attribute name.
    /// </summary>
    public enum XmlNames
    {
        refreshIntervalInMs,
        Description,
        Duration,
        HR,
        SBP,
        MAP,
        DBP,
        Average,
        SD,
        Max,
        Min,
        RRInterval,
        RespiratorySinusArrhythmiaRatio,
        AreThereAtLeastFiveBreathCycles,
        PulsePressure,
        NadirAndBaselineSbpn,
        NadirAndBaselineMapn,
        NadirAndBaselineDbpn,
        NadirAndBaselineSbpb,
        NadirAndBaselineMapb,
        NadirAndBaselineDbpb,
        StandManeuver,
        RrAt15ThBeat,
        RrAt30ThBeat,
        HrMaxMin,
        Hrr,
        Ratio,
        DeepBreathingResults,
        ValsalvaResults,
        CarotidSinusMassageResults,
        ColdPressorResults,
        DrugAdministrationResults,
        HandGripResults,
        StandResults,
        TiltTableResults,
        PressureRecoveryTime,
        ValsalvaRatio,
        AllExecutedManeuvers,
        Results,
        ExecutedSteps,
        Step,
        HRV,
        VLFPowerMs2,
        LFPowerMs2,
        HFPowerMs2,
        VLFPowerLog,
        LFPowerLog,
        HFPowerLog,
        VLFPowerPercentage,
        LFPowerPercentage,
        HFPowerPercentage,
        VLFPowerNu,
        LFPowerNu,
        HFPowerNu,
        VLFPeakHz,
        LFPeakHz,
        HFPeakHz,
        Total,
        LFHF,
        MeanRR,
        MeanHR,
        SDNN,
        RMSDD,
        PNN50,
        HRVI,
        BRS,
        BeginTime,
        EndTime,
        ValueUsedForStepDescription,
        TimeInTicks,
        Time,
        StepType
    }
    #endregion
    
    #region Fields
    
    private SettingsBaseList<ManeuverSettings> maneuverSettingsList;

    /// <summary>
    /// Defaults to 100 ms, the same value ParseSettingsNode falls back to when the attribute is
    /// missing.
    /// </summary>
    private int refreshIntervalInMs = 100;
    #endregion
    #region Construction

    /// <summary>
    /// The list carries this instance's name and settings type, like the list ParseSettingsNode
    /// builds.
    /// </summary>
    public GATSettings(string name, ESettingsType settingType, bool profileSpecific,
        Collection<EApplication> supportedApps) : base(
        name,
        settingType,
        profileSpecific, supportedApps)
    {
        // In a constructed GATSettings, there will at least be one (default) maneuver.
        this.maneuverSettingsList =
            new SettingsBaseList<ManeuverSettings>(name, settingType) { new ManeuverSettings() };
    }

    /// <summary>
    /// Builds a list from other's and then calls CopyFrom, which copies base state and the refresh
    /// interval and replaces that list with another new one from the same source.
    /// </summary>
    public GATSettings(GATSettings other)
        : base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications)
    {
        this.maneuverSettingsList = new SettingsBaseList<ManeuverSettings>(other.ManeuverSettingsList);

        this.CopyFrom(other);
    }
    
    #endregion
    
    #region Properties

    [UsedImplicitly]
    public int NumManeuversEnabled
    {
        // Null entries count as not enabled.
        get { return this.maneuverSettingsList.Count(maneuverSetting => maneuverSetting?.IsEnabled ?? false); }
    }

    public int RefreshIntervalInMs
    {
        get => this.refreshIntervalInMs;
        set
        {
            // Cannot change the settings when loaded in read-only mode
            if (!this.CheckEditable())
            {
                return;
            }

            this.refreshIntervalInMs = value;
        }
    }

    /// <summary>
    /// Assignments on a read-only instance are ignored.
    /// </summary>
    [Transient]
    public SettingsBaseList<ManeuverSettings> ManeuverSettingsList
    {
        get
        {
            return this.maneuverSettingsList;
        }
        set
        {
            if (!this.CheckEditable())
            {
                return;
            }

            this.maneuverSettingsList = value;
        }
    }
    #endregion

    #region Methods
    public XElement CreateSettingsNode(ESettingsType settingsToStore)
    {
        // Create the XML design currently in use, starting with the root node
        XElement rootNode = new XElement($"{this.Name}");

        // The 'Global' refreshIntervalInMs variable is stored as an attribute of the root node
        rootNode.Add(new XAttribute($"{XmlNames.refreshIntervalInMs}", this.RefreshIntervalInMs));

        // Next we have a node for each of the maneuvers
        foreach (var maneuverSettings in this.maneuverSettingsList)
        {
            // Each maneuver is written with this instance's own SettingType.
            rootNode.Add(maneuverSettings.CreateSettingsNode(this.SettingType));
        }

        return rootNode;
    }

    public void ParseSettingsNode(XElement settingsRootNode)
    {
        // Check that the given XML has the correct root node name.
        var rootNode = settingsRootNode.Element(this.Name);

        // Element(this.Name) only returns a child with that name, so this branch in practice
        // catches a missing element, which is logged as "<empty>".
        if (rootNode == null || rootNode.Name != this.Name)
        {
            string s = rootNode == null ? "<empty>" : rootNode.Name.ToString();
            Logger.Error(CultureInfo.InvariantCulture, $"{nameof(GATSettings)}.{nameof(this.ParseSettingsNode)}" +
                         $": '{this.Name}' expected, but '{s}' found.");
            return;
        }

        // The root check runs before the editability check, so a malformed file is logged even for
        // a read-only instance; a read-only instance then returns without changing anything.
        if (!this.CheckEditable())
        {
            return;
        }
        
        // The 'Global' refreshIntervalInMs variable is an attribute of the root node
        refreshIntervalInMs = rootNode.Attribute($"{XmlNames.refreshIntervalInMs}").ParseNumber(100);

        SettingsBaseList<ManeuverSettings> tmpManeuverSettingsList = new($"{this.Name}", this.SettingType);

        // Next we have a node for each of the maneuvers
        foreach (var maneuverNode in rootNode.Elements())
        {
            // Every child element becomes a maneuver, whatever its name; each is made read-only
            // before it serves as a source in the merge below.
            ManeuverSettings maneuver = new(this.SettingType, this.IsProfileSpecific, this.SupportedApplications);
            maneuver.ParseSettingsNode(maneuverNode);
            maneuver.MakeReadOnly();
            tmpManeuverSettingsList.Add(maneuver);
        }

        // The result always has these eight entries in this order, whatever order the file uses.
        // FirstOrDefault takes the first parsed maneuver of each kind, so duplicates after it are
        // ignored; a kind missing from the file passes null, and parsed maneuvers of any other
        // kind are dropped.
        this.maneuverSettingsList = new SettingsBaseList<ManeuverSettings>($"{this.Name}", this.SettingType)
        { this.CheckStabilizeAndCalibrateSettings(tmpManeuverSettingsList
                .FirstOrDefault(ms => ms.ManeuverName == EGATManeuver.StabilizeAndCalibrate)),
            this.CheckValsalvaSettings(tmpManeuverSettingsList
                .FirstOrDefault(ms => ms.ManeuverName == EGATManeuver.Valsalva)),
            this.CheckStandTestSettings(tmpManeuverSettingsList
                .FirstOrDefault(ms => ms.ManeuverName == EGATManeuver.StandTest)),
            this.CheckDeepBreathingSettings(tmpManeuverSettingsList
                .FirstOrDefault(ms => ms.ManeuverName == EGATManeuver.DeepBreathingTest)),
            this.CheckTiltTableSettings(tmpManeuverSettingsList
                .FirstOrDefault(ms => ms.ManeuverName == EGATManeuver.TiltTableTest)),
            this.CheckColdPressorSettings(tmpManeuverSettingsList
                .FirstOrDefault(ms => ms.ManeuverName == EGATManeuver.ColdPressorTest)),
            this.CheckDrugsAdministrationSettings(tmpManeuverSettingsList
                .FirstOrDefault(ms => ms.ManeuverName == EGATManeuver.DrugsAdministrationTest)),
            this.CheckCarotidSinusMassageSettings(tmpManeuverSettingsList
                .FirstOrDefault(ms => ms.ManeuverName == EGATManeuver.CarotidSinusMassageTest)) };
    }
    
    public override void CopyFrom(SettingsBase settingsToCopy)
    {
        if (settingsToCopy is not GATSettings gatSettings)
        {
            Logger.Error($"{nameof(GATSettings)}.{nameof(this.CopyFrom)}: settingsToCopy was not GATSettings");
            throw new ArgumentException($"settingsToCopy was not {nameof(GATSettings)}");
        }

        base.CopyFrom(settingsToCopy);

        this.refreshIntervalInMs = gatSettings.refreshIntervalInMs;
        // A new list object, so adding or removing entries on one GATSettings does not change the
        // other's list.
        this.maneuverSettingsList = new SettingsBaseList<ManeuverSettings>(gatSettings.ManeuverSettingsList);
    }

    // Ensures that the first maneuver in the list is enabled.
    public void ForceEnableFirstManeuver()
    {
        // Relies on the list having an entry at index 0; the name-based constructor starts with
        // one maneuver, and ParseSettingsNode leaves eight with StabilizeAndCalibrate first.
        this.maneuverSettingsList[0].IsEnabled = true;
    }
    
    #region Check implementation methods, which ensures specific SettingsBaseLists and ManeuverSettings are there in the right types.
    /// <summary>
    /// Gets the template maneuver from the factory and copies parsed step settings into it step by
    /// step. Example: if the template and the parsed maneuver both have three steps and only the
    /// second differs in name, the first and third steps take the parsed settings and the second
    /// keeps the template's.
    /// </summary>
    private ManeuverSettings CheckStabilizeAndCalibrateSettings(ManeuverSettings currentSettings)
    {
        ManeuverSettings tmpSettings = ManeuverSettings.GetStabilizeAndCalibrateManeuver(this, currentSettings);

        // With a null parsed maneuver or a different step count nothing is copied and the template
        // is returned unchanged.
        if (currentSettings != null && tmpSettings.StepSettingsList.Count == currentSettings.StepSettingsList.Count)
        {
            for (int i = 0; i < currentSettings.StepSettingsList.Count; i++)
            {
                ManeuverStepSettings currentStepSettings = currentSettings.StepSettingsList[i];
                ManeuverStepSettings tmpStepSettings = tmpSettings.StepSettingsList[i];

                // Steps are paired only by index, and both type and name must match before
                // anything is copied.
                if (currentStepSettings.StepType == tmpStepSettings.StepType &&
                    currentStepSettings.StepName == tmpStepSettings.StepName)
                {
                    tmpStepSettings.CopyFrom(currentStepSettings);
                }
            }
        }

        return tmpSettings;
    }

    /// <summary>
    /// Same index-by-index merge as CheckStabilizeAndCalibrateSettings, using the Valsalva
    /// template.
    /// </summary>
    private ManeuverSettings CheckValsalvaSettings(ManeuverSettings currentSettings)
    {
        ManeuverSettings tmpSettings = ManeuverSettings.GetValsalvaManeuver(this, currentSettings);

        if (currentSettings != null && tmpSettings.StepSettingsList.Count == currentSettings.StepSettingsList.Count)
        {
            for (int i = 0; i < currentSettings.StepSettingsList.Count; i++)
            {
                ManeuverStepSettings currentStepSettings = currentSettings.StepSettingsList[i];
                ManeuverStepSettings tmpStepSettings = tmpSettings.StepSettingsList[i];

                if (currentStepSettings.StepType == tmpStepSettings.StepType &&
                    currentStepSettings.StepName == tmpStepSettings.StepName)
                {
                    tmpStepSettings.CopyFrom(currentStepSettings);
                }
            }
        }

        return tmpSettings;
    }

    /// <summary>
    /// Same merge, using the stand-up template.
    /// </summary>
    private ManeuverSettings CheckStandTestSettings(ManeuverSettings currentSettings)
    {
        ManeuverSettings tmpSettings = ManeuverSettings.GetStandUpManeuver(this, currentSettings);

        if (currentSettings != null && tmpSettings.StepSettingsList.Count == currentSettings.StepSettingsList.Count)
        {
            for (int i = 0; i < currentSettings.StepSettingsList.Count; i++)
            {
                ManeuverStepSettings currentStepSettings = currentSettings.StepSettingsList[i];
                ManeuverStepSettings tmpStepSettings = tmpSettings.StepSettingsList[i];

                if (currentStepSettings.StepType == tmpStepSettings.StepType &&
                    currentStepSettings.StepName == tmpStepSettings.StepName)
                {
                    tmpStepSettings.CopyFrom(currentStepSettings);
                }
            }
        }

        return tmpSettings;
    }

    /// <summary>
    /// Same merge, using the deep-breathing template.
    /// </summary>
    private ManeuverSettings CheckDeepBreathingSettings(ManeuverSettings currentSettings)
    {
        ManeuverSettings tmpSettings = ManeuverSettings.GetDeepBreathingManeuver(this, currentSettings);

        if (currentSettings != null && tmpSettings.StepSettingsList.Count == currentSettings.StepSettingsList.Count)
        {
            for (int i = 0; i < currentSettings.StepSettingsList.Count; i++)
            {
                ManeuverStepSettings currentStepSettings = currentSettings.StepSettingsList[i];
                ManeuverStepSettings tmpStepSettings = tmpSettings.StepSettingsList[i];

                if (currentStepSettings.StepType == tmpStepSettings.StepType &&
                    currentStepSettings.StepName == tmpStepSettings.StepName)
                {
                    tmpStepSettings.CopyFrom(currentStepSettings);
                }
            }
        }

        return tmpSettings;
    }

    /// <summary>
    /// Returns the factory's tilt-table maneuver as is, with no step merge done in this class.
    /// </summary>
    private ManeuverSettings CheckTiltTableSettings(ManeuverSettings currentSettings)
    {
        return ManeuverSettings.GetTiltTableManeuver(this, currentSettings);
    }

    /// <summary>
    /// Same merge as the other checks, using the cold-pressor template.
    /// </summary>
    private ManeuverSettings CheckColdPressorSettings(ManeuverSettings currentSettings)
    {
        ManeuverSettings tmpSettings = ManeuverSettings.GetColdPressorManeuver(this, currentSettings);

        if (currentSettings != null && tmpSettings.StepSettingsList.Count == currentSettings.StepSettingsList.Count)
        {
            for (int i = 0; i < currentSettings.StepSettingsList.Count; i++)
            {
                ManeuverStepSettings currentStepSettings = currentSettings.StepSettingsList[i];
                ManeuverStepSettings tmpStepSettings = tmpSettings.StepSettingsList[i];

                if (currentStepSettings.StepType == tmpStepSettings.StepType &&
                    currentStepSettings.StepName == tmpStepSettings.StepName)
                {
                    tmpStepSettings.CopyFrom(currentStepSettings);
                }
            }
        }

        return tmpSettings;
    }

    // ReSharper disable once UnusedMember.Local
    private ManeuverSettings CheckHandGripSettings(ManeuverSettings currentSettings)
    {
        ManeuverSettings tmpSettings = ManeuverSettings.GetHandGripManeuver(this, currentSettings);
        if (currentSettings != null && tmpSettings.StepSettingsList.Count == currentSettings.StepSettingsList.Count)
        {
            for (int i = 0; i < currentSettings.StepSettingsList.Count; i++)
            {
                ManeuverStepSettings currentStepSettings = currentSettings.StepSettingsList[i];
                ManeuverStepSettings tmpStepSettings = tmpSettings.StepSettingsList[i];
                if (currentStepSettings.StepType == tmpStepSettings.StepType &&
                    currentStepSettings.StepName == tmpStepSettings.StepName)
                {
                    tmpStepSettings.CopyFrom(currentStepSettings);
                }
            }
        }

        return tmpSettings;
    }


    /// <summary>
    /// Returns the factory's drug-administration maneuver with no step merge in this class.
    /// </summary>
    private ManeuverSettings CheckDrugsAdministrationSettings(ManeuverSettings currentSettings)
    {
        return ManeuverSettings.GetDrugAdministrationManeuver(this, currentSettings);
    }

    /// <summary>
    /// Returns the factory's carotid sinus massage maneuver with no step merge in this class.
    /// </summary>
    private ManeuverSettings CheckCarotidSinusMassageSettings(ManeuverSettings currentSettings)
    {
        return ManeuverSettings.GetCarotidSinusMassageManeuver(this, currentSettings);
    }
    #endregion
    #endregion
}
