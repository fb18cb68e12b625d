using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.General.Enums.GAT;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.Gat;
using System.Xml.Linq;

namespace Jalmetor.NovaScope.Model.GAT;

public class AppGAT : IAppModel, IDisposable
{
    public const string AppName = "GAT";

    private Measurement? ActiveMeasurement { get; set; }
    public List<Maneuver> Maneuvers { get; private set; } = [];
    public event EventHandler ManeuversChanged = (_, _) => { };
    public event EventHandler ActiveManeuverChanged = (_, _) => { };

    public Maneuver? ActiveManeuver
    {
        get
        {
            // Lazily falls back to the first enabled maneuver. This stays null while the list is
            // empty.
            activeManeuver ??= Maneuvers.FirstOrDefault(m => m.Settings?.IsEnabled ?? false);
            return activeManeuver;
        }
        set
        {
            // A null assignment is ignored, so the setter cannot clear the active maneuver.
            if (!ReferenceEquals(activeManeuver, value) && value is not null)
            {
                activeManeuver = value;
                TriggerActiveManeuverChanged();
            }
        }
    }

    public EGATManeuver? ActiveManeuverName
    {
        set
        {
            // An unknown name gives FindIndex -1, which is clamped to 0. An empty list gives null,
            // which the ActiveManeuver setter ignores.
            var selectIndex = Math.Max(0, Maneuvers.FindIndex(m => m.Name == value));
            ActiveManeuver = Maneuvers.ElementAtOrDefault(selectIndex);
        }
        get => ActiveManeuver?.Name;
    }

    public bool CanBeStopped { get; }

    public EApplication AppType { get; }

    public XElement? ApplicationDataNode { get; set; }


    private readonly SettingReference<GATSettings> gatSettingsRef;
    private readonly SettingReference<GeneralSystemSettings> systemSettingsRef;

    public AppGAT()
    {
        AppType = EApplication.GAT;

        gatSettingsRef = SettingsManager.Instance.GetSetting<GATSettings>("GATSettings");
        gatSettingsRef.SettingChanged += GatSettingsRef_SettingChanged;

        systemSettingsRef = SettingsManager.Instance.GetSetting<GeneralSystemSettings>("GeneralSystemSettings");

        ConstructManeuverListFromSettings();
    }

    private void GatSettingsRef_SettingChanged(object? sender, EventArgs e)
    {
        // Update the model with the new values.
        gatSettingsRef.Update();

        // Update/create the maneuver list.
        ConstructManeuverListFromSettings();
    }

    private Maneuver? activeManeuver;

    private void TriggerManeuversChanged() => ManeuversChanged(this, EventArgs.Empty);
    private void TriggerActiveManeuverChanged() => ActiveManeuverChanged(this, EventArgs.Empty);

    public void ConnectLiveMeasurement(Measurement measurement)
    {
        ActiveMeasurement = measurement;
        ConstructManeuverListFromSettings();
    }

    /// <summary>
    /// Constructs the maneuver list based on the settings of the GAT application.
    /// The maneuver list is cleared and, when a measurement is connected, populated with instances of the Maneuver class,
    /// which correspond to the maneuver settings defined in the GATSettings.
    /// An enabled maneuver in the list is marked as active.
    /// Finally, the ManeuversChanged event is triggered to notify any subscribers.
    /// </summary>
    private void ConstructManeuverListFromSettings()
    {
        // A new list instance replaces the old one, so holders of the previous reference keep the
        // stale list.
        Maneuvers = [];

        gatSettingsRef.Update();

        // Maneuvers are built only while a measurement is connected. Otherwise the list stays
        // empty but the events still fire.
        if (ActiveMeasurement is not null)
        {
            foreach (var maneuverSettings in gatSettingsRef.Setting.ManeuverSettingsList)
                Maneuvers.Add(new(gatSettingsRef, maneuverSettings.ManeuverName, systemSettingsRef, ActiveMeasurement));
            
            // During a running measurement, the active maneuver is moved to the new instance with
            // the same name, if that maneuver is still enabled.
            if (ActiveMeasurement.IsRunning && ActiveManeuver is not null)
                activeManeuver = Maneuvers.FirstOrDefault(m => m.Name == ActiveManeuver.Name && m.Settings.IsEnabled);
            
            // Otherwise, or when no such maneuver is left, the first enabled maneuver of the new
            // list becomes active; the events below announce the change.
            if (activeManeuver == null || !ActiveMeasurement.IsRunning)
                activeManeuver = Maneuvers.FirstOrDefault(m => m.Settings!.IsEnabled);
        }
        TriggerManeuversChanged();
        TriggerActiveManeuverChanged();
    }

    public void Init()
    {
    }


    public void Start()
    {
        // Rebuilding is skipped when the settings are unchanged, so Start keeps the current
        // maneuver instances.
        if (gatSettingsRef.IsChanged)
        {
            gatSettingsRef.Update();
            ConstructManeuverListFromSettings();
        }
    }

    public void Stop()
    {
        // Abort the "currently" running maneuver.
        ActiveManeuver?.Abort(false);
    }

    public void Load(XElement node)
    {
    }

    public void Save(XElement node)
    {
    }


    public void Update() { }

    #region IDisposable Support

    private bool disposedValue = false; // To detect redundant calls

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                gatSettingsRef.SettingChanged -= GatSettingsRef_SettingChanged;
                // The handler is detached before the setting objects are released, so no change
                // event reaches a disposed instance.
                gatSettingsRef.RemoveSettingObject();
                systemSettingsRef.RemoveSettingObject();
            }

            disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
    }
    #endregion
}
