namespace Jalmetor.NovaScope.Settings;

/// <inheritdoc />
public class SettingReference<T> : ISettingReference
    where T : SettingsBase
{
    /// <summary>
    /// The cached setting may lag behind the source until Update is called; IsChanged reports that.
    /// </summary>
    private T setting;
    private SettingSource<T> settingSource;

    /// <inheritdoc />
    public event EventHandler SettingChanged = delegate { };

    /// <summary>
    ///     Initialises a new instance of the <see cref="SettingReference{T}" /> class.
    /// </summary>
    /// <param name="settingSource">
    ///     The setting source that this reference will use. <see cref="SettingReference{T}" /> will subscribe to the
    ///     <see cref="SettingSource{T}" /> <see cref="SettingsBase.SettingChanged" /> event
    /// </param>
    public SettingReference(SettingSource<T> settingSource)
    {
        this.settingSource = settingSource;
        // Placeholder only; Update right below replaces it with the source's setting.
        setting = default!;

        // Initialise by calling update
        Update();

        // Subscribing after Update means a construction-time read never sets IsChanged.
        this.settingSource.SettingChanged += OnSettingChanged;
    }

    /// <summary>
    ///     Initialises a new instance of the <see cref="SettingReference{T}" /> class.
    /// </summary>
    /// <param name="settingRef">
    ///     The setting reference that will be copied. <see cref="SettingReference{T}" /> will subscribe to the
    ///     <see cref="SettingSource{T}" /> <see cref="SettingsBase.SettingChanged" /> event
    /// </param>
    public SettingReference(SettingReference<T> settingRef)
        : this(settingRef.settingSource)
    {
    }

    /// <summary>
    ///     Initialises a new instance of the <see cref="SettingReference{T}" /> class.
    ///     Will create a new <see cref="SettingSource{T}" /> object, which is the first reference to the settings object
    /// </summary>
    /// <param name="setting">The settings object this reference will handle</param>
    /// <exception cref="ArgumentException">Thrown if the object to reference was null</exception>
    public SettingReference(T setting)
        : this(new SettingSource<T>(setting))
    {
    }

    /// <summary>
    ///     Gets or sets the settings object this reference refers to
    /// </summary>
    /// <remarks>The setter will alert the source that the setting has changed, throws ArgumentNull exception if value is null</remarks>
    public T Setting
    {
        get => setting;
        set
        {
            // Writes go to the shared source, so every reference on the same source is notified;
            // this one refreshes at once.
            settingSource.Setting = value;
            Update();
        }
    }

    /// <summary>
    ///     Gets a value indicating whether the source has changed which in turn makes this reference changed
    /// </summary>
    public bool IsChanged { get; private set; }

    /// <summary>
    ///     Gets the settings object this reference refers to, as a <see cref="SettingsBase" />
    /// </summary>
    public SettingsBase SettingAsBase => setting;

    /// <summary>
    ///     Updates the reference if the source has changed.<br />
    ///     Sets <see cref="IsChanged" /> to false indicating that the settings object is up to date
    /// </summary>
    public void Update()
    {
        setting = settingSource.Setting;
        IsChanged = false;
    }

    /// <summary>
    ///     Callback for the event <see cref="SettingsBase.SettingChanged" />
    /// </summary>
    /// <param name="sender">The settings object that raised the event</param>
    /// <param name="args">Args associated with the event, should always be <see cref="EventArgs.Empty" /></param>
    public void OnSettingChanged(object? sender, EventArgs args)
    {
        // The cached setting is not refreshed here; consumers decide when to call Update.
        IsChanged = true;
        SettingChanged(this, EventArgs.Empty);
    }

    /// <summary>
    ///     Causes a release of the <see cref="SettingsBase.SettingChanged" /> event and allows for GC collection of the object.
    /// </summary>
    public void RemoveSettingObject()
    {
        // After this the reference no longer follows the source, and Setting or Update fail
        // because the source is null.
        settingSource.SettingChanged -= OnSettingChanged;
        settingSource = null!;
    }
}
