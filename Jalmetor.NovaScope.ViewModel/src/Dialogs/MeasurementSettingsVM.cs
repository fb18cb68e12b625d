/*
 * Runs the measurement settings dialog. It edits seven setting groups through separate working
 * objects, so the stored settings change only when the user accepts. Each group has a default
 * reference from SettingsManager and a current reference, which the dialog arguments can swap for
 * other references. Each current reference feeds a working object, and that object is shared with
 * the tab sub view models. Activating the dialog reloads everything and picks a tab, Accept
 * validates and writes the working objects back to their references, and Cancel reloads them in
 * place. Selecting a tab makes exactly one sub view model active, and None makes all of them
 * inactive.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.HardwareInterface.Ecg;
using Jalmetor.NovaScope.HardwareInterface.ExpansionBoard;
using Jalmetor.NovaScope.Model;
using Jalmetor.NovaScope.Model.GAT;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.Crt;
using Jalmetor.NovaScope.Settings.Gat;
using Jalmetor.NovaScope.Settings.LanguageStore;
using Jalmetor.NovaScope.ViewModel.Dialogs.MeasurementSettingsVModels;

namespace Jalmetor.NovaScope.ViewModel.Dialogs;

public class MeasurementSettingsVM : ViewModelBase
{
    #region fields

    // default settings references
    private readonly SettingReference<ApplicationConfigSettings> applicationConfigSettings;
    /// <summary>
    /// The *RefDefault fields hold the references fetched from SettingsManager in the constructor.
    /// The DialogArguments setter falls back to them whenever it is given something other than an
    /// object array.
    /// </summary>
    private readonly SettingReference<CrtProtocolSettings>       crtProtocolSettingsRefDefault;
    private readonly SettingReference<GATSettings>               gatSettingsRefDefault;
    /// <summary>
    /// Fetched once in the constructor and passed only to the waveform and trend sub view models.
    /// Unlike the other groups, it has no reference kept here and is never reloaded or written
    /// back.
    /// </summary>
    private readonly LiveViewSettings                            liveViewSettings;
    private readonly SettingReference<MarkerSettings>            markerSettingsRefDefault;
    private readonly SettingReference<NumericalValueSettings>    numericValueSettingsRefDefault;
    private readonly SettingReference<TrendGraphSettings>        trendGraphSettingsRefDefault;
    private readonly SettingReference<ViewSignalDataSettings>    viewSignalDataSettingsRefDefault;
    private readonly SettingReference<WaveformGraphSettings>     waveformGraphSettingsRefDefault;

    /// <summary>
    /// Read by ManeuverSettingsEnabled, the window caption and the GAT write-back guard in
    /// DoAccept.
    /// </summary>
    private Measurement activeMeasurement;

    // menu settings
    private CrtProtocolSettings crtProtocolSettings;

    // backup settings references
    private SettingReference<CrtProtocolSettings> crtProtocolSettingsRef;
    /// <summary>
    /// Each *Settings field is the working object the tabs edit. Each *SettingsRef field is the
    /// reference it is loaded from and saved to.
    /// </summary>
    private GATSettings                           gatSettings;
    private SettingReference<GATSettings>         gatSettingsRef;
    private EMeasurementSettingsTabPage           selectedTabPage;
    /// <summary>
    /// Set only by the DialogArguments setter. It is null unless the last argument was a boxed tab
    /// page.
    /// </summary>
    private EMeasurementSettingsTabPage?          requestedTabPage;
    private MarkerSettings                        markerSettings;
    private SettingReference<MarkerSettings>      markerSettingsRef;
    private NumericalValueSettings                numericValueSettings;
    private SettingReference<NumericalValueSettings> numericValueSettingsRef;
    private TrendGraphSettings                       trendGraphSettings;
    private SettingReference<TrendGraphSettings>     trendGraphSettingsRef;
    private ViewSignalDataSettings                   viewSignalDataSettings;
    private SettingReference<ViewSignalDataSettings> viewSignalDataSettingsRef;
    private WaveformGraphSettings                    waveformGraphSettings;
    private SettingReference<WaveformGraphSettings>  waveformGraphSettingsRef;

    #endregion fields

    /// <summary>
    /// The Ref property setters must run before the sub view models are built, because each setter
    /// creates the working object that is then passed to the sub view model constructors. Reversing
    /// the order would hand them null.
    /// </summary>
    public MeasurementSettingsVM(IViewManager viewManager, IEcg ecgDriver, IExpansionBoard expansionBoard) :
        base(DialogNames.MeasurementSettings, viewManager)
    {
        waveformGraphSettingsRefDefault =
            SettingsManager.Instance.GetSetting<WaveformGraphSettings>(nameof(WaveformGraphSettings));
        WaveformGraphSettingsRef = waveformGraphSettingsRefDefault;

        trendGraphSettingsRefDefault =
            SettingsManager.Instance.GetSetting<TrendGraphSettings>(nameof(TrendGraphSettings));
        TrendGraphSettingsRef = trendGraphSettingsRefDefault;

        numericValueSettingsRefDefault =
            SettingsManager.Instance.GetSetting<NumericalValueSettings>(nameof(NumericalValueSettings));
        NumericalValueSettingsRef = numericValueSettingsRefDefault;

        viewSignalDataSettingsRefDefault =
            SettingsManager.Instance.GetSetting<ViewSignalDataSettings>(nameof(ViewSignalDataSettings));
        ViewSignalDataSettingsRef = viewSignalDataSettingsRefDefault;

        markerSettingsRefDefault = SettingsManager.Instance.GetSetting<MarkerSettings>(nameof(MarkerSettings));
        MarkerSettingsRef        = markerSettingsRefDefault;

        crtProtocolSettingsRefDefault =
            SettingsManager.Instance.GetSetting<CrtProtocolSettings>(nameof(CrtProtocolSettings));
        CrtProtocolSettingsRef = crtProtocolSettingsRefDefault;

        gatSettingsRefDefault = SettingsManager.Instance.GetSetting<GATSettings>(nameof(GATSettings));
        GATSettingsRef        = gatSettingsRefDefault;

        applicationConfigSettings =
            SettingsManager.Instance.GetSetting<ApplicationConfigSettings>(nameof(ApplicationConfigSettings));

        liveViewSettings = SettingsManager.Instance.GetSetting<LiveViewSettings>(nameof(LiveViewSettings)).Setting;

        // The waveform, trend and signal-settings working objects are shared by several sub view
        // models, so an edit in one tab is visible through the same instance in the others.
        MeasurementSettingsWaveformSubVM = new GraphWaveformSubVM(ViewManager, viewSignalDataSettings,
            waveformGraphSettings, trendGraphSettings, liveViewSettings);
        MeasurementSettingsTrendSubVM = new GraphTrendSubVM(ViewManager, viewSignalDataSettings, waveformGraphSettings,
            trendGraphSettings, liveViewSettings);
        MeasurementSettingsNumericSubVM =
            new NumericValuesSubVM(ViewManager, viewSignalDataSettings, numericValueSettings);
        MeasurementSettingsSignalSettingsSubVM = new SignalSettingsSubVM(ViewManager, viewSignalDataSettings);
        MarkerDefinitionsSubVM                 = new MarkerDefinitionsSubVM(ViewManager, markerSettings);
        AvDelaySettingsVM                      = new CRT.AVDelaySettingsVM(ViewManager, crtProtocolSettings);

        // CrtSettingsVM also keeps the ECG driver, and ShowCrtSettings tests whether it is null to
        // decide whether the CRT tab is shown.
        CrtSettingsVM = new CRT.CrtSettingsVM(ViewManager, waveformGraphSettings, crtProtocolSettings, ecgDriver,
            expansionBoard);

        ManeuverSettingsVM = new GAT.ManeuverSettingsVM(ViewManager, gatSettings);

        // Each command only sets SelectedTabPage, and that setter activates the matching sub view
        // model.
        SelectTabWaveformGraphs      = new RelayCommandAlways(_ => SelectedTabPage = EMeasurementSettingsTabPage.WaveformGraphs);
        SelectTabTrendGraphs         = new RelayCommandAlways(_ => SelectedTabPage = EMeasurementSettingsTabPage.TrendGraphs);
        SelectTabNumericalValues     = new RelayCommandAlways(_ => SelectedTabPage = EMeasurementSettingsTabPage.NumericalValues);
        SelectTabSignalSettings      = new RelayCommandAlways(_ => SelectedTabPage = EMeasurementSettingsTabPage.SignalSettings);
        SelectTabMarkerDefinitions   = new RelayCommandAlways(_ => SelectedTabPage = EMeasurementSettingsTabPage.MarkerDefinitions);
        SelectTabAvDelaySettings     = new RelayCommandAlways(_ => SelectedTabPage = EMeasurementSettingsTabPage.AvDelaySettings);
        SelectTabCrtSettings         = new RelayCommandAlways(_ => SelectedTabPage = EMeasurementSettingsTabPage.CrtSettings);
        SelectTabManeuverSettings    = new RelayCommandAlways(_ => SelectedTabPage = EMeasurementSettingsTabPage.ManeuverSettings);

        // Both commands close the dialog through ViewManager. Accept can instead leave the dialog
        // open when validation or the AV delay step fails.
        Accept = new RelayCommandAlways(_ => DoAccept());
        Cancel = new RelayCommandAlways(_ => DoCancel());
    }

    #region IViewModelBase implementation

    public override bool IsActive
    {
        get => base.IsActive;
        set
        {
            base.IsActive = value;

            // Settings are reloaded before the tab is chosen, so the sub view model activated by
            // the SelectedTabPage setter already works on freshly loaded objects.
            if (IsActive)
            {
                // load settings
                UpdateSettings();

                // A tab handed over as the dialog argument comes before the configured first tab.
                SelectedTabPage = requestedTabPage ?? applicationConfigSettings.Setting.InitialTabPage;

                // Update GUI
                OnPropertyChanged(string.Empty);
            }
            else
            {
                // Setting None deactivates every sub view model. The following reload discards any
                // unsaved edits left in the working objects.
                SelectedTabPage = EMeasurementSettingsTabPage.None;
                UpdateSettings();
            }
        }
    }

    public override object DialogArguments
    {
        // The seven references are returned in a fixed order, and the setter reads them back by
        // the same indexes 0 to 6.
        get => new object[]
        {
            waveformGraphSettingsRef, trendGraphSettingsRef, numericValueSettingsRef, viewSignalDataSettingsRef,
            markerSettingsRef, crtProtocolSettingsRef, gatSettingsRef
        };
        set
        {
            // A tab page alone, rather than the settings array, names the tab to open on.
            requestedTabPage = value as EMeasurementSettingsTabPage?;
            // A boxed tab page makes args null, so the else branch restores the default
            // references. An object array leaves requestedTabPage null, so the configured initial
            // tab is used.
            object[] args = value as object[];

            if (args != null)
            {
                // The array needs at least seven elements. An element of the wrong type becomes
                // null through as, and the Ref setter then keeps the reference it already had.
                WaveformGraphSettingsRef   = args[0] as SettingReference<WaveformGraphSettings>;
                TrendGraphSettingsRef      = args[1] as SettingReference<TrendGraphSettings>;
                NumericalValueSettingsRef  = args[2] as SettingReference<NumericalValueSettings>;
                ViewSignalDataSettingsRef  = args[3] as SettingReference<ViewSignalDataSettings>;
                MarkerSettingsRef          = args[4] as SettingReference<MarkerSettings>;
                CrtProtocolSettingsRef     = args[5] as SettingReference<CrtProtocolSettings>;
                GATSettingsRef             = args[6] as SettingReference<GATSettings>;
            }
            else
            {
                WaveformGraphSettingsRef  = waveformGraphSettingsRefDefault;
                TrendGraphSettingsRef     = trendGraphSettingsRefDefault;
                NumericalValueSettingsRef = numericValueSettingsRefDefault;
                ViewSignalDataSettingsRef = viewSignalDataSettingsRefDefault;
                MarkerSettingsRef         = markerSettingsRefDefault;
                CrtProtocolSettingsRef    = crtProtocolSettingsRefDefault;
                GATSettingsRef            = gatSettingsRefDefault;
            }
        }
    }

    #endregion IViewModelBase implementation

    #region public properties

    public EMeasurementSettingsTabPage SelectedTabPage
    {
        get => selectedTabPage;
        set
        {
            // Assigning the current value again does nothing, so no sub view model is activated or
            // deactivated twice.
            if (SelectedTabPage != value)
            {
                selectedTabPage = value;
                OnPropertyChanged(nameof(SelectedTabPage));
                // At most one sub view model ends up active. For example, selecting TrendGraphs
                // sets only the trend sub view model to true and every other one to false.
                MeasurementSettingsWaveformSubVM.IsActive = SelectedTabPage == EMeasurementSettingsTabPage.WaveformGraphs;
                MeasurementSettingsTrendSubVM.IsActive = SelectedTabPage == EMeasurementSettingsTabPage.TrendGraphs;
                MeasurementSettingsNumericSubVM.IsActive = SelectedTabPage == EMeasurementSettingsTabPage.NumericalValues;
                MeasurementSettingsSignalSettingsSubVM.IsActive =
                    SelectedTabPage == EMeasurementSettingsTabPage.SignalSettings;
                MarkerDefinitionsSubVM.IsActive = SelectedTabPage == EMeasurementSettingsTabPage.MarkerDefinitions;
                AvDelaySettingsVM.IsActive      = SelectedTabPage == EMeasurementSettingsTabPage.AvDelaySettings;
                CrtSettingsVM.IsActive          = SelectedTabPage == EMeasurementSettingsTabPage.CrtSettings;
                ManeuverSettingsVM.IsActive     = SelectedTabPage == EMeasurementSettingsTabPage.ManeuverSettings;
            }
        }
    }

    public ICommand SelectTabNumericalValues { get; private set; }

    public ICommand SelectTabSignalSettings { get; private set; }

    public ICommand SelectTabWaveformGraphs { get; private set; }

    public ICommand SelectTabTrendGraphs { get; private set; }

    public ICommand SelectTabMarkerDefinitions { get; private set; }

    public ICommand SelectTabAvDelaySettings { get; private set; }

    public ICommand SelectTabCrtSettings { get; private set; }

    public ICommand SelectTabManeuverSettings { get; private set; }

    public ICommand Accept { get; private set; }

    public ICommand Cancel { get; private set; }

    /// <summary>
    /// Each Show* flag starts from the tab being listed in EnabledTabPages of the application
    /// configuration. Some flags add further conditions.
    /// </summary>
    public bool ShowNumericalValueSetting =>
        applicationConfigSettings.Setting.EnabledTabPages.Contains(EMeasurementSettingsTabPage.NumericalValues);

    public bool ShowSignalSettings =>
        applicationConfigSettings.Setting.EnabledTabPages.Contains(EMeasurementSettingsTabPage.SignalSettings);

    public bool ShowWaveformGraphsSetting
    {
        get
        {
            // If WindowContent is null, the name comparisons give ShowAvDelaySettings false and
            // the != test true, so only the EnabledTabPages check decides the result. Whenever the
            // AV delay tab is shown, the waveform tab is hidden.
            return applicationConfigSettings.Setting.EnabledTabPages.Contains(EMeasurementSettingsTabPage.WaveformGraphs) &&
                   !ShowAvDelaySettings &&
                   ((FrameworkElement)ViewManager.WindowContent)?.Name != "AvDelayOptimizationControl";
        }
    }

    public bool ShowTrendGraphsSetting
    {
        get
        {
            // Uses the same rule as the waveform tab: it is hidden while the AV delay tab is shown
            // or while the AV delay optimization control is the window content.
            return applicationConfigSettings.Setting.EnabledTabPages.Contains(EMeasurementSettingsTabPage.TrendGraphs) &&
                   !ShowAvDelaySettings &&
                   ((FrameworkElement)ViewManager.WindowContent)?.Name != "AvDelayOptimizationControl";
        }
    }

    public bool ShowMarkerDefinitions =>
        applicationConfigSettings.Setting.EnabledTabPages.Contains(EMeasurementSettingsTabPage.MarkerDefinitions);

    public bool ShowAvDelaySettings
    {
        get
        {
            // must not be displayed in review mode, AV optimization window uses same settings dialog
            return applicationConfigSettings.Setting.EnabledTabPages.Contains(EMeasurementSettingsTabPage.AvDelaySettings) &&
                   (((FrameworkElement)ViewManager.WindowContent)?.Name == "PrepareMeasurementControl" ||
                    ((FrameworkElement)ViewManager.WindowContent)?.Name == "MainMenuControl");
        }
    }

    public bool ShowCrtSettings =>
        applicationConfigSettings.Setting.EnabledTabPages.Contains(EMeasurementSettingsTabPage.CrtSettings) &&
        CrtSettingsVM.EcgDriver != null;

    public bool ShowManeuverSettings =>
        applicationConfigSettings.Setting.EnabledTabPages.Contains(EMeasurementSettingsTabPage.ManeuverSettings);

    public bool ManeuverSettingsEnabled
    {
        get
        {
            if (applicationConfigSettings.Setting.EnabledTabPages.Contains(EMeasurementSettingsTabPage.ManeuverSettings))
            {
                // With a measurement present, the result is true only when IsGatManeuverRunning is
                // exactly false. If the active application is not AppGAT or has no active
                // maneuver, the value is null, and null == false makes the tab disabled.
                return ActiveMeasurement != null ? IsGatManeuverRunning == false : true;
            }

            return false;
        }
    }

    /// <summary>
    /// Yields null when there is no measurement, when the active application is not an AppGAT, or
    /// when it has no active maneuver. Otherwise it yields that maneuver's IsRunning.
    /// </summary>
    private bool? IsGatManeuverRunning => (ActiveMeasurement?.ActiveApplication as AppGAT)?.ActiveManeuver?.IsRunning;

    public NumericValuesSubVM MeasurementSettingsNumericSubVM { get; }
    public SignalSettingsSubVM MeasurementSettingsSignalSettingsSubVM { get; }
    public GraphWaveformSubVM MeasurementSettingsWaveformSubVM { get; }
    public GraphTrendSubVM MeasurementSettingsTrendSubVM { get; }
    public MarkerDefinitionsSubVM MarkerDefinitionsSubVM { get; }
    public CRT.AVDelaySettingsVM AvDelaySettingsVM { get; }
    public CRT.CrtSettingsVM CrtSettingsVM { get; }

    public GAT.ManeuverSettingsVM ManeuverSettingsVM { get; }

    public Measurement ActiveMeasurement
    {
        get => activeMeasurement;

        // The new measurement is forwarded to ManeuverSettingsVM. No property change is raised
        // here; the full refresh happens on activation.
        set
        {
            activeMeasurement = value;
            ManeuverSettingsVM.SetActiveMeasurement(activeMeasurement);
        }
    }

    public string MeasurementSettingsWindowCaption
    {
        get
        {
            string windowCaption = string.Empty;

            // Review measurements get the plain title. Live use, including having no measurement
            // at all, gets the formatted title with the active profile name supplied as the format
            // argument under the invariant culture.
            if (ActiveMeasurement?.IsReview == true)
            {
                windowCaption = LanguageStore.Instance.GetString("MeasurementSettings.Title");
            }
            else
            {
                windowCaption = string.Format(CultureInfo.InvariantCulture,
                    LanguageStore.Instance.GetString("MeasurementSettings.FormattedTitle"), SettingsManager
                        .Instance.ActiveProfileName);
            }

            return windowCaption;
        }
    }

    #endregion

    #region private properties - backup settings handling

    private SettingReference<WaveformGraphSettings> WaveformGraphSettingsRef
    {
        get => waveformGraphSettingsRef;
        set
        {
            // A null value keeps the current reference. The working object is rebuilt either way,
            // so assigning null still discards unsaved edits to it. The other six Ref setters
            // follow the same rule.
            waveformGraphSettingsRef = value ?? waveformGraphSettingsRef;
            // A new working object is built from the reference's Setting, so the tabs edit their
            // own instance and never the object held by the reference.
            waveformGraphSettings    = new WaveformGraphSettings(waveformGraphSettingsRef.Setting);
        }
    }

    private SettingReference<TrendGraphSettings> TrendGraphSettingsRef
    {
        get => trendGraphSettingsRef;
        set
        {
            trendGraphSettingsRef = value ?? trendGraphSettingsRef;
            trendGraphSettings    = new TrendGraphSettings(trendGraphSettingsRef.Setting);
        }
    }

    private SettingReference<NumericalValueSettings> NumericalValueSettingsRef
    {
        get => numericValueSettingsRef;
        set
        {
            numericValueSettingsRef = value ?? numericValueSettingsRef;
            numericValueSettings    = new NumericalValueSettings(numericValueSettingsRef.Setting);
        }
    }

    private SettingReference<ViewSignalDataSettings> ViewSignalDataSettingsRef
    {
        get => viewSignalDataSettingsRef;
        set
        {
            viewSignalDataSettingsRef = value ?? viewSignalDataSettingsRef;
            viewSignalDataSettings    = new ViewSignalDataSettings(viewSignalDataSettingsRef.Setting);
        }
    }

    private SettingReference<MarkerSettings> MarkerSettingsRef
    {
        get => markerSettingsRef;
        set
        {
            markerSettingsRef = value ?? markerSettingsRef;
            markerSettings    = new MarkerSettings(markerSettingsRef.Setting);
        }
    }

    private SettingReference<CrtProtocolSettings> CrtProtocolSettingsRef
    {
        get => crtProtocolSettingsRef;
        set
        {
            crtProtocolSettingsRef = value ?? crtProtocolSettingsRef;
            crtProtocolSettings    = new CrtProtocolSettings(crtProtocolSettingsRef.Setting);
        }
    }

    private SettingReference<GATSettings> GATSettingsRef
    {
        get => gatSettingsRef;
        set
        {
            gatSettingsRef = value ?? gatSettingsRef;
            gatSettings    = new GATSettings(gatSettingsRef.Setting);
        }
    }

    #endregion private properties - backup settings handling

    #region private methods

    private void UpdateSettings()
    {
        // Load Current Settings
        applicationConfigSettings.Update();

        // Each reference is updated before its working object is rebuilt, so the working object
        // starts from the latest stored values.
        waveformGraphSettingsRef.Update();
        waveformGraphSettings = new WaveformGraphSettings(waveformGraphSettingsRef.Setting);

        trendGraphSettingsRef.Update();
        trendGraphSettings = new TrendGraphSettings(trendGraphSettingsRef.Setting);

        numericValueSettingsRef.Update();
        numericValueSettings = new NumericalValueSettings(numericValueSettingsRef.Setting);

        viewSignalDataSettingsRef.Update();
        viewSignalDataSettings = new ViewSignalDataSettings(viewSignalDataSettingsRef.Setting);

        markerSettingsRef.Update();
        markerSettings = new MarkerSettings(markerSettingsRef.Setting);

        crtProtocolSettingsRef.Update();
        crtProtocolSettings = new CrtProtocolSettings(crtProtocolSettingsRef.Setting);

        gatSettingsRef.Update();
        gatSettings = new GATSettings(gatSettingsRef.Setting);

        // The rebuilt objects replace the ones given to the sub view models at construction. The
        // waveform and CRT view models receive the same waveform instance, and four sub view
        // models receive the same signal-data instance.
        MeasurementSettingsWaveformSubVM.UpdateSettings(waveformGraphSettings, viewSignalDataSettings);
        MeasurementSettingsTrendSubVM.UpdateSettings(trendGraphSettings, viewSignalDataSettings);
        MeasurementSettingsNumericSubVM.UpdateSettings(numericValueSettings, viewSignalDataSettings);
        MeasurementSettingsSignalSettingsSubVM.UpdateSettings(viewSignalDataSettings);
        MarkerDefinitionsSubVM.UpdateSettings(markerSettings);
        AvDelaySettingsVM.UpdateSettings(crtProtocolSettings);
        CrtSettingsVM.UpdateSettings(waveformGraphSettings, crtProtocolSettings);
        ManeuverSettingsVM.UpdateSettings(gatSettings);
    }

    private void DoAccept()
    {
        bool success = true;

        // Marker validation runs before anything else. If it fails, the method returns with no sub
        // view model accepted, nothing written and the dialog still open.
        if (!MarkerDefinitionsSubVM.IsValid(true))
        {
            return;
        }

        MeasurementSettingsWaveformSubVM.Accept();
        MeasurementSettingsTrendSubVM.Accept();
        MeasurementSettingsNumericSubVM.Accept();
        MeasurementSettingsSignalSettingsSubVM.Accept();
        MarkerDefinitionsSubVM.Accept();
        // Only the AV delay result can block saving, and only while its tab is shown. For example,
        // if Accept returns false and ShowAvDelaySettings is true, success becomes false, so
        // nothing is written and the dialog stays open, although the other Accept calls have
        // already run.
        success &= AvDelaySettingsVM.Accept() || !ShowAvDelaySettings;
        CrtSettingsVM.Accept();
        ManeuverSettingsVM.Accept();

        if (success)
        {
            // Each group is written back by assigning the working object to the reference's
            // Setting. A fresh working object is then built from it, so later edits do not reach
            // the instance just stored.
            waveformGraphSettingsRef.Setting = waveformGraphSettings;
            waveformGraphSettings            = new WaveformGraphSettings(waveformGraphSettingsRef.Setting);

            trendGraphSettingsRef.Setting = trendGraphSettings;
            trendGraphSettings            = new TrendGraphSettings(trendGraphSettingsRef.Setting);

            numericValueSettingsRef.Setting = numericValueSettings;
            numericValueSettings            = new NumericalValueSettings(numericValueSettingsRef.Setting);

            viewSignalDataSettingsRef.Setting = viewSignalDataSettings;
            viewSignalDataSettings            = new ViewSignalDataSettings(viewSignalDataSettingsRef.Setting);

            markerSettingsRef.Setting = markerSettings;
            markerSettings            = new MarkerSettings(markerSettingsRef.Setting);

            crtProtocolSettingsRef.Setting = crtProtocolSettings;
            crtProtocolSettings            = new CrtProtocolSettings(crtProtocolSettingsRef.Setting);

            // GAT settings are stored only when no maneuver is confirmed to be running. When the
            // value is true, GAT edits are not written, but the dialog still closes as accepted.
            if (IsGatManeuverRunning != true)
            {
                // At least one maneuver must be enabled before saving. For example, with all
                // maneuvers switched off, NumManeuversEnabled is 0, so the first one is enabled
                // and then stored.
                if (gatSettings.NumManeuversEnabled == 0)
                {
                    gatSettings.ForceEnableFirstManeuver();
                }

                gatSettingsRef.Setting = gatSettings;
                gatSettings            = new GATSettings(gatSettingsRef.Setting);
            }

            // Closing with true happens only on the success path. Every early exit leaves the
            // dialog open.
            ViewManager.CloseDialog(true);
        }
    }

    private void DoCancel()
    {
        // Every sub view model cancels before the working objects are restored, whichever tab was
        // visible.
        MeasurementSettingsWaveformSubVM.Cancel();
        MeasurementSettingsTrendSubVM.Cancel();
        MeasurementSettingsNumericSubVM.Cancel();
        MeasurementSettingsSignalSettingsSubVM.Cancel();
        MarkerDefinitionsSubVM.Cancel();
        AvDelaySettingsVM.Cancel();
        CrtSettingsVM.Cancel();
        ManeuverSettingsVM.Cancel();

        // CopyFrom overwrites each working object in place instead of replacing it, so the
        // instances already held by the sub view models receive the reloaded values.
        waveformGraphSettingsRef.Update();
        waveformGraphSettings.CopyFrom(waveformGraphSettingsRef.Setting);

        trendGraphSettingsRef.Update();
        trendGraphSettings.CopyFrom(trendGraphSettingsRef.Setting);

        numericValueSettingsRef.Update();
        numericValueSettings.CopyFrom(numericValueSettingsRef.Setting);

        viewSignalDataSettingsRef.Update();
        viewSignalDataSettings.CopyFrom(viewSignalDataSettingsRef.Setting);

        markerSettingsRef.Update();
        markerSettings.CopyFrom(markerSettingsRef.Setting);

        crtProtocolSettingsRef.Update();
        crtProtocolSettings.CopyFrom(crtProtocolSettingsRef.Setting);

        gatSettingsRef.Update();
        // GAT settings are restored even while a maneuver is running. Accept, by contrast, skips
        // writing them in that case.
        gatSettings.CopyFrom(gatSettingsRef.Setting);

        // Closing with false reports the dialog as cancelled. The references were only reloaded
        // here, never assigned.
        ViewManager.CloseDialog(false);
    }

    #endregion private methods
}
