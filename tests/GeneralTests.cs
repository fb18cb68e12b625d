/*
 * Checks the general-purpose pieces through what they return: the shipped factory settings and the
 * folders derived from them, a counters file written and read back, the backup a robust XML file
 * falls back to, and the XML attribute parsers with the text forms callers write. Tests that touch
 * disk build a path under the temp folder with a new GUID, so runs never share files; nothing here
 * deletes them afterwards.
 */
using System.Globalization;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Xunit;

namespace Jalmetor.Tests;

/// <summary>
/// FactorySettings.Instance is one shared object whose directories a test below repoints, so the
/// class joins the FactorySettings collection and xUnit does not run it in parallel with other
/// classes of that collection.
/// </summary>
[Collection(nameof(FactorySettings))]
public class GeneralTests
{
    /// <summary>
    /// Only builds the path; the caller creates the folder, directly or through
    /// CheckAndInitAllLocations.
    /// </summary>
    private static string NewFolder() => Path.Combine(Path.GetTempPath(), "general-" + Guid.NewGuid());

    [Fact]
    public void FactorySettingsReadTheShippedFileAndDeriveTheFolders()
    {
        var settings = FactorySettings.Instance;
        Assert.True(settings.IsOk);

        // Every catalogue entry carries what the signal and view code require of it: a hex id, a
        // stored range, and a default view in a listed group.
        var groups = settings.SignalGroups!.Elements("Group").Select(g => g.Attribute("Name")!.Value).ToList();
        // Entries are grandchildren of the settings node: each child is a container whose own
        // children are the Signal and Algorithm entries.
        var entries = settings.SignalFactorySettings!.Elements().SelectMany(container => container.Elements()).ToList();
        Assert.Contains(entries, e => e.Name == "Signal");
        Assert.Contains(entries, e => e.Name == "Algorithm");
        Assert.All(entries, entry =>
        {
            // ParseHexNumber returns the given default 0 for a missing or unreadable id, so this
            // one check rejects both as well as a real zero.
            Assert.NotEqual(0, entry.Attribute("Id").ParseHexNumber(0));
            Assert.NotNull(entry.Element("StoredRange"));
            Assert.Contains(entry.Element("DefaultView")!.Element("GroupName")!.Value, groups);
        });
        // Comparing the raw attribute text, equal counts mean no two entries repeat an id string.
        Assert.Equal(entries.Count, entries.Select(e => e.Attribute("Id")!.Value).Distinct().Count());

        var data = NewFolder();
        // Repointing the singleton at the fresh folder before CheckAndInitAllLocations makes it
        // create the subfolders there rather than in the real data location.
        settings.DataDirectory = data;
        settings.SystemDirectory = Path.Combine(data, "System");
        settings.CheckAndInitAllLocations();
        Assert.True(Directory.Exists(Path.Combine(data, "UserProfiles")));
        Assert.True(Directory.Exists(Path.Combine(data, "Measurements", "SaveToRemote")));
        Assert.True(Directory.Exists(settings.TempDirectory));
        Assert.Equal(Path.Combine(data, "System", "Counters.xml"), settings.SystemCountersFilePath);

        // After the measurement root changes, SaveToRemoteDirectory follows the new root, not the
        // one in place at initialisation.
        settings.MeasurementRootDirectory = Path.Combine(data, "elsewhere");
        Assert.Equal(Path.Combine(data, "elsewhere", "SaveToRemote"), settings.SaveToRemoteDirectory);
    }

    [Fact]
    public void SystemCountersSurviveAWriteAndARead()
    {
        // The folder exists but the file does not, so the first Read starts from counters the test
        // expects at zero: one increment then reads back as 1.
        var path = Path.Combine(NewFolder(), "Counters.xml");
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        var counters = SystemCounters.Instance;
        counters.Read(path);
        counters.Get("NovaScopeStarts").Increment();
        counters.Get("Measurement.RecordingTimeMinutes").Add(42);
        counters.Write();

        // Changed only in memory; the Read below must replace 101 with the written 1, so Read
        // overwrites values rather than adding to them.
        counters.Get("NovaScopeStarts").Add(100);
        counters.Read(path);
        Assert.Equal(1, counters.Get("NovaScopeStarts").Value);
        Assert.Equal(42, counters.Get("Measurement.RecordingTimeMinutes").Value);
    }

    [Fact]
    public void RobustXmlFileFallsBackToItsBackupAndNeverReturnsNull()
    {
        var path = Path.Combine(NewFolder(), "State.xml");
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        var file = new RobustXmlFile(path);
        // With no file yet, Read gives a document with a null root, not null itself.
        Assert.Null(file.Read().Root);

        file.Write(new XDocument(new XElement("State", "first")));
        // The second write is expected to keep the first content as the backup the last step falls
        // back to.
        file.Write(new XDocument(new XElement("State", "second")));
        Assert.Equal("second", file.Read().Root!.Value);

        // A truncated main file that no longer parses; a new instance, holding nothing in memory,
        // must return the backup's first content.
        File.WriteAllText(path, "<State>cut off by a power failu");
        Assert.Equal("first", new RobustXmlFile(path).Read().Root!.Value);
    }

    [Fact]
    public void XmlExtensionsParseTheFormsTheCallersUse()
    {
        // One element carries every form under test: hex with 0x, plain decimal, exponent, blank
        // text, a space-separated pair, unreadable text and a negative number.
        var element = XElement.Parse("<S Id=\"0x4A\" Count=\"12\" HexCount=\"0x1F\" Gain=\"1.5e1\" Units=\" \" Style=\"0.5 2\" Bad=\"x\" Negative=\"-5\" />");
        Assert.Equal(0x4A, element.Attribute("Id").ParseHexNumber(0));
        Assert.Equal(12, element.Attribute("Count").ParseNumber());
        // ParseNumber also takes the 0x form: 0x1F gives 31.
        Assert.Equal(31, element.Attribute("HexCount").ParseNumber());
        // Called on the null a missing attribute gives, it returns 0 rather than throwing.
        Assert.Equal(0, element.Attribute("Missing").ParseNumber());
        Assert.Equal(15, element.Attribute("Gain").ParseDouble());
        Assert.Equal(0, element.Attribute("Bad").ParseDouble());
        Assert.Equal(" ", element.Attribute("Units").ParseString("-", allowWhiteSpace: true));
        // A date attribute may hold a count of 0.1 ms units; other text gives the default.
        Assert.Equal(new DateTime(12_000), element.Attribute("Count").ParseDateTime(DateTime.MaxValue));
        Assert.Equal(DateTime.MaxValue, element.Attribute("Bad").ParseDateTime(DateTime.MaxValue));
        Assert.Equal(DateTime.MaxValue, element.Attribute("Negative").ParseDateTime(DateTime.MaxValue));

        // CurrentCulture is per thread, so it is restored in finally to keep the German culture
        // from reaching later tests on this thread.
        var culture = CultureInfo.CurrentCulture;
        try
        {
            // A decimal comma must not turn the dash pattern "0.5 2" into 5 and 2.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            Assert.Equal(new[] { 0.5, 2 }, element.Attribute("Style").ParseDoubleArray(new[] { 1.0, 0.0 }));
            // Unreadable text yields the whole default array, not a partial parse.
            Assert.Equal(new[] { 1.0, 0.0 }, element.Attribute("Bad").ParseDoubleArray(new[] { 1.0, 0.0 }));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }
}
