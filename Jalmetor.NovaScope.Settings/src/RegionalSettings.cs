using System.Collections.ObjectModel;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Settings.SettingsFiles;

namespace Jalmetor.NovaScope.Settings;

/// <summary>
///     The settings for the regional information
/// </summary>
public sealed class RegionalSettings : SettingsBase, ISettings
{
    /// <summary>
    /// Attribute names form the saved XML format and must stay stable across versions.
    /// </summary>
    private const string TimeZoneXAttributeName = "TimeZone";
    private const string CultureXAttributeName = "Culture";
    private const string DateFormatXAttributeName = "DateFormat";
    private const string TimeFormatXAttributeName = "TimeFormat";
    private const string HeightUnitXAttributeName = "HeightUnit";
    private const string WeightUnitXAttributeName = "WeightUnit";
    private const string AgeUnitXAttributeName = "AgeUnit";

    /// <summary>
    /// Day-month-year without leading zeros, e.g. 5 March 2024 formats as "5-3-2024".
    /// </summary>
    private const string DefaultDateFormat = "d-M-yyyy";
    /// <summary>
    /// 24-hour clock with seconds, e.g. 14:07:09 formats as "14:07:09".
    /// </summary>
    private const string DefaultTimeFormat = "H:mm:ss";
    private EAgeUnit ageUnit;
    private string culture;
    private string dateFormat;
    private EHeightUnit heightUnit;
    private string timeFormat;
    private string timeZone;
    private TimeZoneInfo? timeZoneInfo;
    private EWeightUnit weightUnit;

    /// <summary>
    /// Only these units are offered for selection, whatever other members the enums may have.
    /// </summary>
    private static readonly EHeightUnit[] availableHeightUnits = [ EHeightUnit.Centimeters, EHeightUnit.Inches ];
    private static readonly EWeightUnit[] availableWeightUnits = [ EWeightUnit.Kilograms, EWeightUnit.Pounds ];
    private static readonly EAgeUnit[] availableAgeUnits = [ EAgeUnit.Months, EAgeUnit.Years ];

    /// <summary>
    ///     Initialises a new instance of the <see cref="RegionalSettings" /> class.
    /// </summary>
    /// <param name="name">The name that will identify the settings</param>
    /// <param name="settingType">The setting type the setting will use to load/save</param>
    /// <param name="profileSpecific">True if the settings is profile specific, false if it is user specific</param>
    /// <param name="supportedApps">The app(s) that are supported by this setting</param>
    public RegionalSettings(
        string name,
        ESettingsType settingType,
        bool profileSpecific,
        Collection<EApplication> supportedApps)
        : base(name, settingType, profileSpecific, supportedApps)
    {
        // timeZoneInfo is not set here, so CurrentTimeZoneNow falls back to local time until
        // TimeZone is assigned.
        timeZone = TimeZoneInfo.Local.Id;
        culture = string.Empty;
        dateFormat = DefaultDateFormat;
        timeFormat = DefaultTimeFormat;
    }

    /// <summary>
    ///     Initialises a new instance of the <see cref="RegionalSettings" /> class.
    /// </summary>
    /// <param name="other">The settings to copy from</param>
    public RegionalSettings(RegionalSettings other)
        : base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications)
    {
        CopyFrom(other);
    }

    /// <summary>
    ///     Gets a list with all available height units
    /// </summary>
    public IEnumerable<EHeightUnit> AvailableHeightUnits => availableHeightUnits;

    /// <summary>
    ///     Gets a list with all available weight units
    /// </summary>
    public IEnumerable<EWeightUnit> AvailableWeightUnits => availableWeightUnits;

    /// <summary>
    ///     Gets a list with all available age units
    /// </summary>
    public IEnumerable<EAgeUnit> AvailableAgeUnits => availableAgeUnits;

    /// <summary>
    ///     Gets or sets the time zone
    /// </summary>
    public string TimeZone
    {
        get => timeZone;
        set
        {
            if (CheckEditable())
            {
                timeZone = value;
                // The lookup is skipped when the id already matches the cached zone.
                if (timeZoneInfo == null || timeZoneInfo.Id != value)
                {
                    try
                    {
                        // An unknown id throws; the error is logged and the previous timeZoneInfo
                        // kept, so the string and the cached zone can then disagree.
                        timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(value);
                    }
                    catch (Exception e)
                    {
                        Logging.Logger.Error(e, "RegionalSettings: Error changing time zone");
                    }
                }
            }
        }
    }

    /// <summary>
    ///     Gets or sets the locale (culture) used in the software
    /// </summary>
    public string Culture
    {
        get => culture;
        set
        {
            if (CheckEditable())
            {
                culture = value;
            }
        }
    }

    /// <summary>
    ///     Gets or sets the date format used in the software
    /// </summary>
    public string DateFormat
    {
        get => dateFormat;
        set
        {
            if (CheckEditable())
            {
                dateFormat = value;
            }
        }
    }

    /// <summary>
    ///     Gets use DateFormat with '.' instead of '/' as separator
    /// </summary>
    public string MeasurementIdentifierDateFormat => dateFormat.Replace("/", ".");

    /// <summary>
    ///     Gets or sets the time format used in the software
    /// </summary>
    public string TimeFormat
    {
        get => timeFormat;
        set
        {
            if (CheckEditable())
            {
                // Null or empty falls back to the default, so timeFormat is never empty.
                timeFormat = string.IsNullOrEmpty(value) ? DefaultTimeFormat : value;
            }
        }
    }

    /// <summary>
    ///     Gets use TimeFormat with '.' instead of ':' as separator
    /// </summary>
    public string MeasurementIdentifierTimeFormat
    {
        get
        {
            // For example "H:mm" becomes "H.mm", then "H.mm.ss"; "H:mm:ss" first becomes
            // "H.mm.ss.ss" and the second Replace folds it back to "H.mm.ss".
            string miTimeFormat = timeFormat.Replace(":", ".");
            // Make sure that the seconds are always included
            return miTimeFormat.Replace(".mm", ".mm.ss").Replace(".ss.ss", ".ss");
        }
    }

    /// <summary>
    ///     Gets or sets the height unit to use
    /// </summary>
    public EHeightUnit HeightUnit
    {
        get => heightUnit;
        set
        {
            if (CheckEditable())
            {
                heightUnit = value;
            }
        }
    }

    /// <summary>
    ///     Gets or sets the weight unit to use
    /// </summary>
    public EWeightUnit WeightUnit
    {
        get => weightUnit;
        set
        {
            if (CheckEditable())
            {
                weightUnit = value;
            }
        }
    }

    /// <summary>
    ///     Gets age units
    /// </summary>
    public EAgeUnit AgeUnit
    {
        get => ageUnit;
        // Private setter: the age unit can only come from a parsed file or a copy.
        private set
        {
            if (CheckEditable())
            {
                ageUnit = value;
            }
        }
    }

    /// <summary>
    ///     Gets the current time zone now time
    /// </summary>
    public DateTime CurrentTimeZoneNow
    {
        get
        {
            if (timeZoneInfo == null)
            {
                Logging.Logger.Error("RegionalSettings.timeZoneInfo == null");
                // Without a resolved zone the machine's local time is returned instead of
                // throwing.
                return DateTime.Now;
            }

            // UtcNow is converted so the result does not depend on the machine's own zone.
            return TimeZoneInfo.ConvertTime(DateTime.UtcNow, timeZoneInfo);
        }
    }

    /// <summary>
    ///     Creates a settings node, that is an <see cref="XElement" />
    /// </summary>
    /// <param name="settingsToStore">Defines that setting to store</param>
    /// <returns>The created <see cref="XElement" />, or null on failure</returns>
    public XElement? CreateSettingsNode(ESettingsType settingsToStore)
    {
        XElement? result = null;

        if (SettingType == settingsToStore)
        {
            result = new(Name);
            result.Add(new XAttribute(TimeZoneXAttributeName, TimeZone));
            // Culture is written here and read back by ParseSettingsNode.
            result.Add(new XAttribute(CultureXAttributeName, Culture));
            result.Add(new XAttribute(DateFormatXAttributeName, DateFormat));
            result.Add(new XAttribute(TimeFormatXAttributeName, TimeFormat));
            result.Add(new XAttribute(HeightUnitXAttributeName, HeightUnit.ToString()));
            result.Add(new XAttribute(WeightUnitXAttributeName, WeightUnit.ToString()));
            result.Add(new XAttribute(AgeUnitXAttributeName, AgeUnit.ToString()));
        }

        return result;
    }

    /// <summary>
    ///     Parses the settings from the setting root node
    /// </summary>
    /// <param name="settingsRootNode">The root node that contains the specific settings node</param>
    public void ParseSettingsNode(XElement? settingsRootNode)
    {
        if (CheckEditable())
        {
            settingsRootNode = settingsRootNode?.Element(Name);
            if (settingsRootNode != null)
            {
                // TimeZone is set through its property so the TimeZoneInfo is resolved; a missing
                // attribute uses the machine's zone.
                TimeZone = settingsRootNode.Attribute(TimeZoneXAttributeName).ParseString(System.TimeZoneInfo.Local.Id);
                Culture = settingsRootNode.Attribute(CultureXAttributeName).ParseString(string.Empty);
                DateFormat = settingsRootNode.Attribute(DateFormatXAttributeName).ParseString(DefaultDateFormat);
                TimeFormat = settingsRootNode.Attribute(TimeFormatXAttributeName).ParseString(DefaultTimeFormat);
                HeightUnit = settingsRootNode.Attribute(HeightUnitXAttributeName).ParseEnum(EHeightUnit.Centimeters);
                WeightUnit = settingsRootNode.Attribute(WeightUnitXAttributeName).ParseEnum(EWeightUnit.Kilograms);
                AgeUnit = settingsRootNode.Attribute(AgeUnitXAttributeName).ParseEnum(EAgeUnit.Years);
            }
        }
    }

    /// <inheritdoc />
    public override void CopyFrom(SettingsBase settingsToCopy)
    {
        if (settingsToCopy is not RegionalSettings settingsCast)
        {
            Logging.Logger.Error("RegionalSettings.CopyFrom: settingsToCopy was not RegionalSettings");
            throw new ArgumentException("RegionalSettings was not RegionalSettings");
        }

        base.CopyFrom(settingsToCopy);

        // Assigned through the property, unlike the rest, so timeZoneInfo is resolved; this sets
        // the change flag when the target is editable and is skipped when it is read-only.
        TimeZone = settingsCast.timeZone;
        culture = settingsCast.culture;
        dateFormat = settingsCast.dateFormat;
        timeFormat = settingsCast.timeFormat;
        heightUnit = settingsCast.heightUnit;
        weightUnit = settingsCast.weightUnit;
        ageUnit = settingsCast.ageUnit;
    }
}
