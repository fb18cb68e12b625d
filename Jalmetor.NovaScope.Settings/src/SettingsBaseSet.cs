using Jalmetor.NovaScope.Settings.SettingsFiles;

namespace Jalmetor.NovaScope.Settings;

/// <summary>
///     Contains a <see cref="HashSet{T}" /> with <see cref="SettingsBase" /> objects
/// </summary>
/// <typeparam name="T">The type of the items in the collection, must derive from <see cref="SettingsBase" /></typeparam>
public class SettingsBaseSet<T> : SettingsSet<T>
    where T : SettingsBase
{
    /// <summary>
    ///     Initialises a new instance of the <see cref="SettingsBaseSet{T}" /> class.
    /// </summary>
    /// <param name="name">The name that should be used to identify this setting object</param>
    /// <param name="settingType">The setting type that these settings should be stored as</param>
    public SettingsBaseSet(string name, ESettingsType settingType)
        : base(name, settingType)
    {
    }

    /// <inheritdoc />
    public override bool HasChanges
    {
        get
        {
            var result = false;
            foreach (var item in this.Settings)
            {
                result = result || item.HasChanges;
            }

            return result;
        }
    }

    /// <inheritdoc />
    protected override void MakeSetReadOnly()
    {
        // Locks every item so read-only state covers the contents, not just the set.
        foreach (var item in this.Settings)
        {
            item.MakeReadOnly();
        }
    }
}
