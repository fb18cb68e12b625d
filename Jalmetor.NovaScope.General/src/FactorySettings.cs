using System.IO;
using System.Xml;
using System.Xml.Linq;
using Jalmetor.NovaScope.General.Constants;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.General;

/// <summary>
/// The factory configuration: the catalogues of FactorySettings.xml beside the program (signals,
/// signal groups, cultures, colours, line styles, print margins), and the folders the program works
/// in, derived from the data and system folders that the application sets.
/// </summary>
public class FactorySettings
{
    /// <summary>
    /// How long, in milliseconds, a thread waits for a lock before it gives up and logs.
    /// </summary>
    public const int LockTimeout = 10000;

    private static readonly Lazy<FactorySettings> LazyInstance = new(() => new FactorySettings(
        Path.Combine(NovaScopeEnvironment.ApplicationRootPath ?? string.Empty, FileNames.FactorySettings)));

    private readonly XElement root;
    private readonly XElement? allSignalFactorySettings;
    private readonly object versionInformationLock = new();
    private readonly List<KeyValuePair<string, string>> versionInformation =
        [new("NOVAScope", General.VersionInformation.Version)];

    private string? measurementRootDirectory;

    /// <summary>
    /// Reads the factory file. A file that is missing or not XML throws a
    /// <see cref="FactorySettingsException"/>; one without the signal sections leaves IsOk false.
    /// </summary>
    private FactorySettings(string fileName)
    {
        try
        {
            root = XDocument.Load(fileName).Root!;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or XmlException)
        {
            throw new FactorySettingsException($"NOVAScope factory settings '{fileName}' cannot be read: {e.Message}", e);
        }

        allSignalFactorySettings = root.Element(nameof(SignalFactorySettings));
        SignalFactorySettings = allSignalFactorySettings;
        IsOk = root.Name.LocalName == nameof(FactorySettings) && SignalFactorySettings != null && SignalGroups != null;
        if (!IsOk)
        {
            Logger.Error(System.Globalization.CultureInfo.InvariantCulture, "FactorySettings: '{0}' lacks the signal sections", fileName);
        }
    }

    public static FactorySettings Instance => LazyInstance.Value;

    /// <summary>
    /// The folder of the program log.
    /// </summary>
    public static string? LogDirectory => Logger.LogDirectory;

    /// <summary>
    /// True when the factory file was read and holds the signal catalogue and the signal groups.
    /// </summary>
    public bool IsOk { get; }

    /// <summary>
    /// True for the instrument's own program; the PC program sets it to false.
    /// </summary>
    public bool IsNovaScopeApplication { get; set; } = true;

    /// <summary>
    /// Only the instrument has the OEM folder.
    /// </summary>
    public bool IsRunningOnPc => !Directory.Exists(DirectoryNames.OemRoot);

    public string SystemDirectory { get; set; } = string.Empty;

    public string DataDirectory { get; set; } = string.Empty;

    public string UserProfilesDirectory => Path.Combine(DataDirectory, DirectoryNames.UserProfiles);

    public string MeasurementRootDirectory
    {
        get => measurementRootDirectory ?? Path.Combine(DataDirectory, DirectoryNames.MeasurementRoot);
        set => measurementRootDirectory = value;
    }

    public string SaveToRemoteDirectory => Path.Combine(MeasurementRootDirectory, DirectoryNames.SaveToRemoteSubDirectory);

    public string PdfRootDirectory => Path.Combine(DataDirectory, DirectoryNames.PdfRoot);

    public string HisRootDirectory => Path.Combine(DataDirectory, DirectoryNames.HisRoot);

    public string TempDirectory => Path.Combine(DataDirectory, DirectoryNames.TemporaryFiles);

    public string SystemCountersFilePath => Path.Combine(SystemDirectory, FileNames.SystemCounters);

    public string SystemStateFilePath => Path.Combine(SystemDirectory, FileNames.SystemState);

    /// <summary>
    /// The drive letters of the log and data folders, e.g. "D", for the disk sync tool.
    /// </summary>
    public string LogDrive => DriveLetter(LogDirectory);

    public string DataDrive => DriveLetter(DataDirectory);

    /// <summary>
    /// The signal catalogue: containers of Signal and Algorithm entries, as filtered for the
    /// NIBPM hardware type of the selected measurement.
    /// </summary>
    public XElement? SignalFactorySettings { get; private set; }

    public XElement? SignalGroups => root.Element(nameof(SignalGroups));

    public XElement? SupportedCultures => root.Element(nameof(SupportedCultures));

    public XElement? AvailableLineColors => root.Element(nameof(AvailableLineColors));

    public XElement? AvailablePrintColors => root.Element(nameof(AvailablePrintColors));

    public XElement? AvailableLineStyles => root.Element(nameof(AvailableLineStyles));

    public XElement? AvailablePrintStyles => root.Element(nameof(AvailablePrintStyles));

    public double MarginPortraitInMm => root.Element(nameof(MarginPortraitInMm)).ParseDouble(0);

    public double MarginLandscapeInMm => root.Element(nameof(MarginLandscapeInMm)).ParseDouble(0);

    /// <summary>
    /// The versions of the program and of the connected hardware, as name and version.
    /// </summary>
    public IEnumerable<KeyValuePair<string, string>> VersionInformation
    {
        get
        {
            lock (versionInformationLock)
            {
                return versionInformation.ToList();
            }
        }
    }

    public string SystemSerialNumber { get; set; } = string.Empty;

    /// <summary>
    /// Adds a version, or replaces the one of the same name, since the drivers report on every
    /// reconnect.
    /// </summary>
    public void AddVersionInformation(string key, string value)
    {
        lock (versionInformationLock)
        {
            versionInformation.RemoveAll(pair => pair.Key == key);
            versionInformation.Add(new(key, value));
        }
    }

    /// <summary>
    /// Keeps the catalogue entries meant for every NIBPM hardware type, and those whose NibpmType
    /// attribute names the given type (an ENibpmHwType name).
    /// </summary>
    public void FilterSignalFactorySettings(string nibpmType)
    {
        var filtered = allSignalFactorySettings == null ? null : new XElement(allSignalFactorySettings);
        filtered?.Descendants().Where(entry => entry.Attribute("NibpmType") is { } type && type.Value != nibpmType).Remove();
        SignalFactorySettings = filtered;
    }

    /// <summary>
    /// Creates every folder the program works in.
    /// </summary>
    public void CheckAndInitAllLocations()
    {
        try
        {
            foreach (var directory in new[] { SystemDirectory, DataDirectory, UserProfilesDirectory, MeasurementRootDirectory,
                                              SaveToRemoteDirectory, PdfRootDirectory, HisRootDirectory, TempDirectory })
            {
                Directory.CreateDirectory(directory);
            }
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            throw new FactorySettingsException($"NOVAScope folders cannot be created: {e.Message}", e);
        }
    }

    private static string DriveLetter(string? path) =>
        path is { Length: > 1 } && path[1] == ':' ? path[..1] : string.Empty;
}
