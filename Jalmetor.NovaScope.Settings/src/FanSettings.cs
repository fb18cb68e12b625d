/*
 * Holds fan control values: a mode, a PWM limit, a temperature set point and minimum, and
 * proportional and integral gains. CreateSettingsNode writes them as attributes of one element
 * named after Name, but only when the requested settings type matches SettingType.
 * ParseSettingsNode reads the same attributes from the child element of that name when
 * CheckEditable allows, and CopyFrom takes all six values from another FanSettings. The properties
 * have private setters, so these methods and the initializers are the only places values change.
 */
using System.Collections.ObjectModel;
using System.Xml.Linq;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.SettingsFiles;

namespace Jalmetor.NovaScope.Settings;

public class FanSettings : SettingsBase, ISettings
{
    private const string ModeXAttributeName = "Mode";

    private const string MaxPwmXAttributeName = "MaxPwm";

    private const string TempSetpointXAttributeName = "TempSetpoint";

    private const string TempMinXAttributeName = "TempMinimum";

    private const string ProportionalGainXAttributeName = "ProportionalGain";

    private const string IntegralGainXAttributeName = "IntegralGain";

    /// <summary>
    /// These initial values are the same ones that ParseSettingsNode passes to its parse helpers,
    /// so a fresh instance and a parsed one share one set of numbers.
    /// </summary>
    public EFanMode Mode { get; private set; } = EFanMode.Auto;

    public int MaxPwm { get; private set; } = 30;

    public int TemperatureSetPoint { get; private set; } = 50;

    public int TemperatureMinimum { get; private set; } = 25;

    public double ProportionalGain { get; private set; } = 2;

    public double IntegralGain { get; private set; } = 0.05;

    public FanSettings(string name, ESettingsType settingType, bool profileSpecific, Collection<EApplication> supportedApps)
        : base(name, settingType, profileSpecific, supportedApps)
    {
    }

    public FanSettings(FanSettings other)
        : base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications) =>
        CopyFrom(other);

    public XElement? CreateSettingsNode(ESettingsType settingsToStore)
    {
        XElement? settingsRoot = null;

        // When a settings file of another type is being stored, no node is built and the caller
        // receives null.
        if (SettingType == settingsToStore)
        {
            settingsRoot = new XElement(Name);

            // XAttribute turns the enum into its member name and the numbers into XML text.
            // ParseSettingsNode reads them back by the same attribute names.
            settingsRoot.Add(new XAttribute(ModeXAttributeName, Mode));

            settingsRoot.Add(new XAttribute(MaxPwmXAttributeName, MaxPwm));

            settingsRoot.Add(new XAttribute(TempSetpointXAttributeName, TemperatureSetPoint));

            settingsRoot.Add(new XAttribute(TempMinXAttributeName, TemperatureMinimum));

            settingsRoot.Add(new XAttribute(ProportionalGainXAttributeName, ProportionalGain));

            settingsRoot.Add(new XAttribute(IntegralGainXAttributeName, IntegralGain));
        }

        return settingsRoot;
    }

    public void ParseSettingsNode(XElement? settingsRootNode)
    {
        if (CheckEditable())
        {
            // Narrows to the child element named Name. A null root or a missing child leaves every
            // property unchanged.
            settingsRootNode = settingsRootNode?.Element(Name);

            if (settingsRootNode != null)
            {
                // Attribute returns null for an absent attribute. Each helper call gets the same
                // value that is used as the property's initializer.
                Mode = settingsRootNode.Attribute(ModeXAttributeName)
                    .ParseEnum(EFanMode.Auto);

                MaxPwm = settingsRootNode.Attribute(MaxPwmXAttributeName)
                    .ParseNumber(30);

                TemperatureSetPoint = settingsRootNode.Attribute(TempSetpointXAttributeName)
                    .ParseNumber(50);

                TemperatureMinimum = settingsRootNode.Attribute(TempMinXAttributeName)
                    .ParseNumber(25);

                ProportionalGain = settingsRootNode.Attribute(ProportionalGainXAttributeName)
                    .ParseDouble(2);

                IntegralGain = settingsRootNode.Attribute(IntegralGainXAttributeName)
                    .ParseDouble(0.05);
            }
        }
    }

    public override void CopyFrom(SettingsBase settingsToCopy)
    {
        // Throws ArgumentException for any other type before anything is changed. Otherwise base
        // state is copied first, then all six values.
        if (settingsToCopy is not FanSettings otherAsFanSettings)
        {
            Logger.Error($"{nameof(FanSettings)}.{nameof(CopyFrom)}: settingsToCopy was not {nameof(FanSettings)}");
            throw new ArgumentException($"{nameof(FanSettings)} was not {nameof(FanSettings)}");
        }

        base.CopyFrom(settingsToCopy);

        Mode = otherAsFanSettings.Mode;

        MaxPwm = otherAsFanSettings.MaxPwm;

        TemperatureSetPoint = otherAsFanSettings.TemperatureSetPoint;

        TemperatureMinimum = otherAsFanSettings.TemperatureMinimum;

        ProportionalGain = otherAsFanSettings.ProportionalGain;

        IntegralGain = otherAsFanSettings.IntegralGain;
    }
}
