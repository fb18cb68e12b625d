using System.Collections.Generic;
using System.Windows.Forms;
using Jalmetor.NovaScope.General.Enums;

namespace Jalmetor.NovaScope.Settings;

/// <summary>
///     Defines the settings for a predefined marker
/// </summary>
public sealed class PredefinedMarkerSetting : SettingsBase
{
    /// <summary>
    /// The fields bypass CheckEditable; only the property setters respect read-only state and mark
    /// changes.
    /// </summary>
    private string label;
    private Keys functionKey;
    private EMarkerType type;

    /// <summary>
    ///     Initialises a new marker of the operator without a key
    /// </summary>
    public PredefinedMarkerSetting(string label)
        : this(label, Keys.None, EMarkerType.Operator)
    {
    }

    public PredefinedMarkerSetting(string label, Keys functionKey, EMarkerType type)
        : base(nameof(PredefinedMarkerSetting), SettingsFiles.ESettingsType.Profile, true, new())
    {
        this.label = label;
        this.functionKey = functionKey;
        this.type = type;
        KeyOptions = [Keys.None, .. Enumerable.Range(0, 12).Select(i => Keys.F1 + i)];
        MarkerTypeOptions = [.. Enum.GetValues<EMarkerType>()];
    }

    public PredefinedMarkerSetting(PredefinedMarkerSetting other)
        : this(other.label, other.functionKey, other.type)
    {
    }

    /// <summary>
    ///     Defines the label
    /// </summary>
    public string Label
    {
        get => label;
        set
        {
            if (CheckEditable())
            {
                label = value;
            }
        }
    }

    /// <summary>
    ///     Defines the key that will mark
    /// </summary>
    public Keys FunctionKey
    {
        get => functionKey;
        set
        {
            if (CheckEditable())
            {
                functionKey = value;
                // Listeners are notified only when the value was actually stored, not when the
                // object is read-only.
                OnKeyChanged();
            }
        }
    }

    /// <summary>
    ///     Defines the marker type
    /// </summary>
    public EMarkerType Type
    {
        get => type;
        set
        {
            if (CheckEditable())
            {
                type = value;
                // Changing the marker type raises KeyChanged too, so subscribers treat key and
                // type as one binding.
                OnKeyChanged();
            }
        }
    }

    /// <summary>
    ///     Gets the key options
    /// </summary>
    public List<Keys> KeyOptions { get; }

    /// <summary>
    ///     Gets the marker type options
    /// </summary>
    public List<EMarkerType> MarkerTypeOptions { get; }

    /// <summary>
    ///     Event raised when the function key of this setting has changed
    /// </summary>
    public event EventHandler? KeyChanged;

    /// <summary>
    ///     Gets the display name for the predefined marker
    /// </summary>
    /// <returns>The display name for the predefined marker</returns>
    public override string ToString() =>
        Label + (FunctionKey == 0 ? string.Empty : $" (Key = {FunctionKey})");

    /// <summary>
    /// Raised synchronously on the setter's thread; handlers run before the setter returns.
    /// </summary>
    private void OnKeyChanged() => KeyChanged?.Invoke(this, EventArgs.Empty);
}
