using System.Globalization;
using System.IO;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Constants;
using Jalmetor.NovaScope.General.Enums;

namespace Jalmetor.NovaScope.Settings;

/// <summary>
///     The identity of an instrument: serial number, hardware configuration and COM ports. The
///     instrument keeps it in ConfigurationSettings.xml in its OEM folder, with the attribute names
///     of the DeviceIdentificationResult node and the NIBPM hardware type; a PC has no such file.
///     The hardware configuration number is the value of the <see cref="EHardwareModule" /> flags of
///     the modules the instrument has.
/// </summary>
public class ConfigurationSettings
{
    private const string FileName = "ConfigurationSettings.xml";

    public ConfigurationSettings()
    {
    }

    public ConfigurationSettings(ConfigurationSettings other)
    {
        SerialNumber = other.SerialNumber;
        HardwareConfigurationNumber = other.HardwareConfigurationNumber;
        TouchScreenComPort = other.TouchScreenComPort;
        ExternalComPort = other.ExternalComPort;
        NibpmType = other.NibpmType;
    }

    public string SerialNumber { get; set; } = string.Empty;

    public string HardwareConfigurationNumber { get; set; } = string.Empty;

    public string TouchScreenComPort { get; set; } = string.Empty;

    public string ExternalComPort { get; set; } = string.Empty;

    public ENibpmHwType NibpmType { get; private set; }

    public EHardwareModule HardwareConfiguration =>
        int.TryParse(HardwareConfigurationNumber, NumberStyles.Integer, CultureInfo.InvariantCulture, out var modules)
            ? (EHardwareModule)modules
            : 0;

    public bool IsRunningOnPc => FactorySettings.Instance.IsRunningOnPc;

    /// <summary>
    ///     True when there is a serial number and the hardware configuration number is a number.
    /// </summary>
    public bool IsValid =>
        !string.IsNullOrWhiteSpace(SerialNumber) &&
        int.TryParse(HardwareConfigurationNumber, NumberStyles.Integer, CultureInfo.InvariantCulture, out _);

    /// <summary>
    ///     Reads the instrument's configuration file; throws when there is none or it cannot be read.
    /// </summary>
    public static ConfigurationSettings Load()
    {
        var root = XDocument.Load(Path.Combine(DirectoryNames.OemRoot, FileName)).Root
                   ?? throw new InvalidDataException($"{FileName} is empty");
        var result = new ConfigurationSettings();
        result.SerialNumber = root.Attribute("SerialNumber").ParseString(result.SerialNumber);
        result.HardwareConfigurationNumber = root.Attribute("HardwareConfigurationNumber").ParseString(result.HardwareConfigurationNumber);
        result.TouchScreenComPort = root.Attribute("TouchScreenCOMPort").ParseString(result.TouchScreenComPort);
        result.ExternalComPort = root.Attribute("ExternalCOMPort").ParseString(result.ExternalComPort);
        result.NibpmType = root.Attribute("NibpmType").ParseEnum(ENibpmHwType.Unknown);
        return result;
    }
}
