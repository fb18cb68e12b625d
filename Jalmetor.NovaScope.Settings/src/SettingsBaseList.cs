using System.Collections.Generic;
using System.Reflection;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.SettingsFiles;

// ReSharper disable once CheckNamespace
namespace Jalmetor.NovaScope.Settings;

/// <summary>
///     A list of <see cref="SettingsBase" /> objects
/// </summary>
/// <typeparam name="T">The type of the items in the list, must derive from <see cref="SettingsBase" /></typeparam>
public class SettingsBaseList<T> : SettingsList<T>
    where T : SettingsBase
{
    /// <summary>
    ///     Initialises a new instance of the <see cref="SettingsBaseList{T}" /> class.
    /// </summary>
    /// <param name="name">The name that should be used to identify this setting object</param>
    /// <param name="settingType">The setting type that these settings should be stored as</param>
    public SettingsBaseList(string name, ESettingsType settingType)
        : base(name, settingType)
    {
    }

    /// <summary>
    ///     Initialises a new instance of the <see cref="SettingsBaseList{T}" /> class.
    /// </summary>
    /// <param name="other">The settings to copy from</param>
    public SettingsBaseList(SettingsBaseList<T> other)
        : base(other.Name, other.SettingType)
    {
        // If the list contains more than one item, all items should be of the same type
        // If the list contains at least one item, we expect that it will contain more than one item
        if (other.Count > 0)
        {
            // The first item stands for the whole list; mixed item types are not checked.
            var itemType = other[0].GetType();

            // If the type is SettingsBase we create new objects of the type of all items and
            if (itemType.BaseType == typeof(SettingsBase))
            {
                Type[] ctorInfoParam = [itemType];
                // Needs a public constructor on T that takes the item's type, e.g.
                // PrinterSettings(PrinterSettings).
                var ctorInfo = typeof(T).GetConstructor(ctorInfoParam);
                if (ctorInfo == null)
                {
                    Logger.Error($"SettingsManager.CreateSetting<T>: Trying to create new ctor for {typeof(T)}, but constructorInfo was not found");
                    throw new NullReferenceException($"SettingsManager.CreateSetting<T>: Trying to create new ctor for {typeof(T)}, but constructorInfo was not found");
                }

                // For all settings in other settings we create a new item of same type using the copy constructor
                // For this to work, all settings must have an (un-registered) public ctor where the parameter type is the setting type
                foreach (var item in other.Settings)
                {
                    object?[] arguments = [item];
                    if (ctorInfo.Invoke(arguments) is not T newSetting)
                    {
                        throw new NullReferenceException($"Setting could not be created by reflection, type was {typeof(T)}");
                    }

                    this.Settings.Add(newSetting);
                }
            }
            else
            {
                foreach (var item in other.Settings)
                {
                    // Shared references: edits through this list change the source list's items.
                    this.Settings.Add(item);
                }
            }
        }
    }

    /// <summary>
    ///     Initialises a new instance of the <see cref="SettingsBaseList{T}" /> class.
    /// </summary>
    /// <param name="name">The name that should be used to identify this setting object</param>
    /// <param name="settingsType">The setting type that these settings should be stored as</param>
    /// <param name="list">The list to copy</param>
    public SettingsBaseList(string name, ESettingsType settingsType, IList<T> list)
        : base(name, settingsType)
    {
        if (list.Count > 0)
        {
            // The first non-null item decides the item type; an all-null list leaves it null and
            // takes the plain-add branch.
            Type? itemType = null;
            foreach (var item in list)
            {
                if (item is not null)
                {
                    itemType = item.GetType();
                    break;
                }
            }

            // If the type is SettingsBase we create new objects of the type of all items and
            if (itemType != null && itemType.BaseType == typeof(SettingsBase))
            {
                Type[] ctorInfoParam = [itemType];
                var ctorInfo = typeof(T).GetConstructor(ctorInfoParam);
                if (ctorInfo == null!)
                {
                    Logger.Error($"Setting could not be created by reflection, type was {typeof(T)}");
                    throw new NullReferenceException($"Setting could not be created by reflection, type was {typeof(T)}");
                }

                // For all settings in other settings we create a new item of same type using the copy constructor
                // For this to work, all settings must have an (un-registered) public ctor where the parameter type is the setting type
                foreach (var item in list)
                {
                    object?[] arguments = [item];
                    // Here a null item is passed to the copy constructor, unlike the other branch,
                    // which skips nulls.
                    if (ctorInfo.Invoke(arguments) is not T newSetting)
                    {
                        throw new NullReferenceException($"Setting could not be created by reflection, resulted in null type was {typeof(T)}");
                    }

                    this.Settings.Add(newSetting);
                }
            }
            else
            {
                foreach (var item in list)
                {
                    // ReSharper disable once ConditionIsAlwaysTrueOrFalseAccordingToNullableAPIContract
                    if (item is not null)
                    {
                        // Null items are dropped, so the new list can be shorter than the input.
                        this.Settings.Add(item);
                    }
                }
            }
        }
    }

    /// <inheritdoc />
    public override bool HasChanges
    {
        get
        {
            var result = false;
            // Only item changes count; adding or removing items is not reported by this override.
            foreach (var item in this.Settings)
            {
                result = result || item.HasChanges;
            }

            return result;
        }
    }

    /// <inheritdoc />
    protected override void MakeListReadOnly()
    {
        // Each item is locked so edits through the items are refused as well as edits through the
        // list.
        foreach (var setting in this.Settings)
        {
            setting.MakeReadOnly();
        }
    }
}
