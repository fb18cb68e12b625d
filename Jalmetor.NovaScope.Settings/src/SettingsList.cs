using System.Collections;
using System.Collections.ObjectModel;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Settings.SettingsFiles;

// ReSharper disable once CheckNamespace
namespace Jalmetor.NovaScope.Settings;

/// <summary>
///     A settings list
/// </summary>
/// <typeparam name="T">The type of items that the list should contain</typeparam>
public abstract class SettingsList<T> : SettingsBase, IList<T>
{
    /// <summary>
    ///     Initialises a new instance of the <see cref="SettingsList{T}" /> class.
    /// </summary>
    /// <param name="name">The name that should be used to identify this setting object</param>
    /// <param name="settingType">The setting type that these settings should be stored as</param>
    protected SettingsList(string name, ESettingsType settingType)
        : base(name, settingType, false, new Collection<EApplication>()) =>
        this.Settings = new List<T>();

    /// <summary>
    ///     Initialises a new instance of the <see cref="SettingsList{T}" /> class.
    /// </summary>
    /// <param name="name">The name that should be used to identify this setting object</param>
    /// <param name="settingType">The setting type that these settings should be stored as</param>
    /// <param name="array">An array of setting objects</param>
    protected SettingsList(string name, ESettingsType settingType, IEnumerable<T> array)
        : this(name, settingType)
    {
        // Items are added directly, bypassing CheckEditable, so construction does not mark the
        // list changed.
        foreach (var setting in array)
        {
            this.Settings.Add(setting);
        }
    }

    // Sets are not implemented to list as these classes should never be used as a List or HashSet directly, instead we expect
    // more classes to be derived from this class and provide the T[] index overload, and methods to add items to <T> Setting list/set

    /// <summary>
    ///     Gets the list containing the settings
    /// </summary>
    protected List<T> Settings
    {
        get;
        set;
    }

    /// <inheritdoc />
    public int Count => this.Settings.Count;

    /// <inheritdoc />
    public bool IsReadOnly => !IsEditable;

    /// <inheritdoc />
    public T this[int index]
    {
        get => this.Settings[index];

        set
        {
            // Mutations on a read-only list are silently ignored, not thrown, and each accepted
            // one marks the list changed.
            if (CheckEditable())
            {
                this.Settings[index] = value;
            }
        }
    }

    /// <inheritdoc />
    public void CopyTo(T[] array, int arrayIndex) => this.Settings.CopyTo(array, arrayIndex);

    /// <inheritdoc />
    public int IndexOf(T item) => this.Settings.IndexOf(item);

    /// <inheritdoc />
    public void Insert(int index, T item)
    {
        if (CheckEditable())
        {
            this.Settings.Insert(index, item);
        }
    }

    /// <inheritdoc />
    public void RemoveAt(int index)
    {
        if (CheckEditable())
        {
            this.Settings.RemoveAt(index);
        }
    }

    /// <inheritdoc />
    public void Add(T item)
    {
        if (CheckEditable())
        {
            this.Settings.Add(item);
        }
    }

    /// <inheritdoc />
    public void Clear()
    {
        if (CheckEditable())
        {
            this.Settings.Clear();
        }
    }

    /// <inheritdoc />
    public bool Contains(T item) => this.Settings.Contains(item);

    /// <inheritdoc />
    public bool Remove(T item)
    {
        var result = false;
        if (CheckEditable())
        {
            // Returns false both when the item is absent and when the list is read-only.
            result = this.Settings.Remove(item);
        }

        return result;
    }

    /// <inheritdoc />
    public IEnumerator<T> GetEnumerator() => this.Settings.GetEnumerator();

    /// <inheritdoc />
    IEnumerator IEnumerable.GetEnumerator() => this.Settings.GetEnumerator();

    /// <inheritdoc />
    public override void MakeReadOnly()
    {
        // The list is locked before its items, matching SettingsBase.MakeReadOnly.
        SetIsEditableFalse();
        MakeListReadOnly();
    }

    /// <summary>
    ///     Makes the list and its settings read-only
    /// </summary>
    protected abstract void MakeListReadOnly();

    /// <summary>
    /// The whole range is added or, when read-only, none of it.
    /// </summary>
    public void AddRange(IEnumerable<T> items)
    {
        if (CheckEditable())
        {
            this.Settings.AddRange(items);
        }
    }
}
