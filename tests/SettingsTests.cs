/*
 * Exercises the settings layer without WPF. Settings objects write nodes into an XDocument,
 * SettingsFileProvider stores and reloads one file per settings type, and fresh objects parse
 * those nodes back. Other tests run a first start from the shipped templates, compare the shipped
 * profile with the factory signal catalogue, read the shipped language file and copy an absent
 * licence into the stored one. The FactorySettings collection keeps these tests from running in
 * parallel with others that touch the same singletons.
 */
using System.Collections.ObjectModel;
using System.Xml.Linq;
using Jalmetor.Algorithms.License;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.FileVersionConverters;
using Jalmetor.NovaScope.Settings.LanguageStore;
using Jalmetor.NovaScope.Settings.SettingsFiles;
using Xunit;

namespace Jalmetor.Tests;

/// <summary>
/// Jalmetor.NovaScope.Settings on the paths that stay clear of WPF types: the settings files, the shipped templates and
/// language file, profiles, units and the stored licence.
/// </summary>
[Collection(nameof(FactorySettings))]
public class SettingsTests
{
    /// <summary>
    /// This empty application list is passed to every settings constructor.
    /// </summary>
    private static readonly Collection<EApplication> NoApps = [];

    /// <summary>
    /// Creates a new folder under the temp path on each call, so no test reads another test's
    /// files.
    /// </summary>
    private static string NewFolder()
    {
        var folder = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid());
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>
    /// Wraps the given setting nodes in the NovaScopeSettings root that the files use; XElement
    /// ignores null entries.
    /// </summary>
    private static XDocument Document(params XElement?[] settings) =>
        new(new XElement("NovaScopeSettings", settings));

    [Fact]
    public void SettingsWrittenToTheirFilesReadBackTheSame()
    {
        var folder = NewFolder();
        var profile = new UserProfileSettings("UserProfileSettings", ESettingsType.Instrument, false, NoApps)
        {
            ActiveProfileName = "Cardiology",
            PreviousProfileName = "DefaultUser",
        };
        var regional = new RegionalSettings("RegionalSettings", ESettingsType.Instrument, false, NoApps)
        {
            WeightUnit = EWeightUnit.Pounds,
            HeightUnit = EHeightUnit.Inches,
            DateFormat = "yyyy-MM-dd",
        };
        var encryption = new EncryptionSettings(nameof(EncryptionSettings), ESettingsType.Profile, true, NoApps);
        Assert.True(encryption.SetPassword("drive pass 1"));
        // The password is kept hashed, not in the text it was set with.
        Assert.NotEqual("drive pass 1", encryption.HashedPassword);

        var provider = new SettingsFileProvider();
        // Each settings type gets its own file in the folder; the instrument file holds two
        // settings nodes side by side.
        provider.GetSettingsFile(ESettingsType.Instrument, string.Empty, folder)
            .Write(Document(profile.CreateSettingsNode(ESettingsType.Instrument), regional.CreateSettingsNode(ESettingsType.Instrument)));
        provider.GetSettingsFile(ESettingsType.Profile, string.Empty, folder)
            .Write(Document(encryption.CreateSettingsNode(ESettingsType.Profile)));

        // A second provider reads the files, so the values come from disk and not from anything
        // the writer holds.
        var reader = new SettingsFileProvider();
        var instrumentRoot = reader.GetSettingsFileContent(ESettingsType.Instrument, string.Empty, folder).Root!;
        var profileRoot = reader.GetSettingsFileContent(ESettingsType.Profile, string.Empty, folder).Root!;
        var profileRead = new UserProfileSettings("UserProfileSettings", ESettingsType.Instrument, false, NoApps);
        var regionalRead = new RegionalSettings("RegionalSettings", ESettingsType.Instrument, false, NoApps);
        var encryptionRead = new EncryptionSettings(nameof(EncryptionSettings), ESettingsType.Profile, true, NoApps);
        // Both instrument settings parse the same root, each picking out its own node.
        profileRead.ParseSettingsNode(instrumentRoot);
        regionalRead.ParseSettingsNode(instrumentRoot);
        encryptionRead.ParseSettingsNode(profileRoot);

        Assert.Equal("Cardiology", profileRead.ActiveProfileName);
        Assert.Equal("DefaultUser", profileRead.PreviousProfileName);
        Assert.Equal(EWeightUnit.Pounds, regionalRead.WeightUnit);
        Assert.Equal(EHeightUnit.Inches, regionalRead.HeightUnit);
        Assert.Equal("yyyy-MM-dd", regionalRead.DateFormat);
        // Password returns the clear text from the stored HashedPassword, so the stored form can
        // be turned back.
        Assert.Equal("drive pass 1", encryptionRead.Password);

        // A stored value that does not decrypt reads as no password rather than throwing.
        var damaged = new EncryptionSettings(encryptionRead) { HashedPassword = "bm67UYTuQ8jjoBXf" };
        Assert.Equal(string.Empty, damaged.Password);
    }

    [Fact]
    public void PatientValuesAreEnteredInTheRegionalUnitsAndKeptInSiUnits()
    {
        var regional = new RegionalSettings("RegionalSettings", ESettingsType.Instrument, false, NoApps)
        {
            WeightUnit = EWeightUnit.Pounds,
            HeightUnit = EHeightUnit.Inches,
        };
        // The unit converter reads its units from the attached regional settings, here pounds and
        // inches.
        UnitConverter.Instance.AttachRegionalSettings(new SettingReference<RegionalSettings>(regional));

        // A new patient's values are kept although they are not valid yet.
        var patient = new PatientSettings("PatientSettings", ESettingsType.Instrument, false, NoApps);
        Assert.False(patient.ValidatedAgeInMonths.IsValid);

        // Values set in regional units are kept in SI units. For example, 25 years becomes 300
        // months, 154 lb is 69.85 kg and stored as 70, and 71 in is 180.34 cm and stored as 180.
        // Reading back gives 70 / 0.4536 = 154.3 → 154 and 180 / 2.54 = 70.9 → 71.
        patient.Age = 25;
        patient.Weight = 154;
        patient.Height = 71;
        Assert.Equal((300, 70, 180), (patient.AgeInMonths, patient.WeightInKg, patient.HeightInCm));
        Assert.Equal((25, 154, 71), (patient.Age, patient.Weight, patient.Height));
        Assert.True(patient.ValidatedAgeInMonths.IsValid && patient.ValidatedWeightInKg.IsValid && patient.ValidatedHeightInCm.IsValid);

        // A stored patient without a flow calibration factor gets the default.
        patient.ParseSettingsNode(new XElement("NovaScopeSettings", new XElement("PatientSettings", new XAttribute("FullName", "Doe"))));
        // The default flow calibration factor is 100.
        Assert.Equal(("Doe", 100), (patient.FullName, patient.FlowCalibrationFactor));
    }

    [Fact]
    public void PredeterminedAnalogChannelsWithoutStoredScalingHaveTheNeutralGain()
    {
        var io = new AnalogIoSettings("AnalogIOSettings", ESettingsType.Instrument, false, NoApps);
        // The nodes name AnaIn1 and AnaOut1 but carry no gain attribute; every available channel
        // must still read with a gain of 1.0.
        io.ParseSettingsNode(new XElement("NovaScopeSettings", new XElement("AnalogIOSettings",
            new XElement("AnalogInput", new XAttribute("Id", "AnaIn1"), new XAttribute("SampleFreq", 100)),
            new XElement("AnalogOutput", new XAttribute("Id", "AnaOut1")))));

        Assert.All(io.AvailableInputs, input => Assert.Equal(1.0, input.Gain));
        Assert.All(io.AvailableOutputs, output => Assert.Equal(1.0, output.Gain));
    }

    [Fact]
    public void FirstStartMakesTheSettingsFilesFromTheShippedTemplates()
    {
        var system = NewFolder();
        var profiles = NewFolder();
        var defaultUser = Directory.CreateDirectory(Path.Combine(profiles, "DefaultUser")).FullName;
        // The shipped profile template is copied from the build output next to the test assembly.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "ProfileSettings.xml"), Path.Combine(defaultUser, "ProfileSettings.xml"));

        // The system folder is empty, so the three system files are made at the versions listed
        // below. The copied DefaultUser profile ends at version 1.12, with TrendGraphSettings
        // under its NovaScope element.
        FileVersionConverter.ConvertSystemFilesAndProfiles(system, profiles);

        foreach (var (file, version) in new[] { ("SystemSettings.xml", "1.5"), ("MachineSettings.xml", "1.0"), ("InstrumentSettings.xml", "1.2") })
        {
            var root = XDocument.Load(Path.Combine(system, file)).Root!;
            Assert.Equal("NovaScopeSettings", root.Name.LocalName);
            Assert.Equal(version, root.Attribute("Version")!.Value);
        }

        var profile = XDocument.Load(Path.Combine(defaultUser, "ProfileSettings.xml")).Root!;
        Assert.Equal("1.12", profile.Attribute("Version")!.Value);
        Assert.NotNull(profile.Element("NovaScope")!.Element("TrendGraphSettings"));
    }

    [Fact]
    public void TheShippedProfileIsAValidProfileThatListsEveryCatalogueSignal()
    {
        var factory = FactorySettings.Instance;
        // Gives the shared factory settings a fresh data folder before the catalogue and profile
        // paths are used.
        factory.DataDirectory = NewFolder();
        var shipped = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "ProfileSettings.xml"));

        // Catalogue ids are read with ParseHexNumber and profile ids with ParseNumber. Both
        // sequences are sorted, so the order of the entries does not matter, but every id must
        // appear as many times in one as in the other.
        var catalogue = factory.SignalFactorySettings!.Elements().SelectMany(container => container.Elements())
            .Select(signal => signal.Attribute("Id").ParseHexNumber(0)).Order();
        var listed = shipped.Root!.Element("ViewSignalDataSettings")!.Elements("ViewSignalData")
            .Select(signal => signal.Attribute("id").ParseNumber(0)).Order();
        Assert.Equal(catalogue, listed);

        var manager = UserProfileManager.Instance;
        Directory.CreateDirectory(manager.ProfilePath("DefaultUser"));
        shipped.Save(Path.Combine(manager.ProfilePath("DefaultUser"), "ProfileSettings.xml"));
        Directory.CreateDirectory(manager.ProfilePath("Damaged"));
        // Damaged holds cut-off XML, so CheckProfile has to return false for it rather than throw.
        // A missing profile folder and an empty name also give false.
        File.WriteAllText(Path.Combine(manager.ProfilePath("Damaged"), "ProfileSettings.xml"), "<NovaScopeSett");

        Assert.True(manager.CheckProfile("DefaultUser"));
        Assert.False(manager.CheckProfile("Damaged"));
        Assert.False(manager.CheckProfile("Missing"));
        Assert.False(manager.CheckProfile(string.Empty));
    }

    [Fact]
    public void TheShippedLanguageFileParsesAndTranslates()
    {
        var dictionary = new LanguageDictionary();
        using (var reader = new StreamReader(Path.Combine(AppContext.BaseDirectory, "Languages", "en-US.lang.csv")))
        {
            dictionary.ReadFromCsv(reader);
        }

        Assert.Equal("en-US", dictionary.IsoLanguage);
        // Dictionary keys are upper case, yet LanguageStore.GetString takes the mixed-case key and
        // finds the same text. An unknown key comes back as the key itself.
        Assert.Equal("User profile damaged", dictionary["MANAGEUSERPROFILES.PROFILECORRUPT"]);

        var store = LanguageStore.Instance;
        Assert.Equal("User profile damaged", store.GetString("ManageUserProfiles.ProfileCorrupt"));
        Assert.Equal("Marker 3", store.GetFormattedString("MarkerText.UserMarker", 3));
        Assert.Equal("Arm cuff", store.GetString("ArmCuff", "ExportData.HWConfig"));
        Assert.Equal("No.Such.Key", store.GetString("No.Such.Key"));
    }

    [Fact]
    public void TheFormattedTextsShowTheirValues()
    {
        var store = LanguageStore.Instance;

        // Numbers are rounded to whole values in the text: 120.4 shows as 120, and 100.4 and 130.6
        // show as 100 and 131.
        Assert.Equal("Optimum AV delay: 120 ms", store.GetFormattedString("App.CRT.Optimization.AVOptimum", 120.4));
        Assert.Equal("95% confidence interval: 100 - 131 ms", store.GetFormattedString("App.CRT.Optimization.CI", 100.4, 130.6));
        Assert.Equal("The report is too large: at most 250 pages.", store.GetFormattedString("PrintWindow.TooHighDynamic", 250));
        // A formatted string can take another looked-up text as its argument.
        Assert.Equal("No printer is selected. The printer properties cannot be shown.", store.GetFormattedString(
            "PrintWindow.Message.NoPrinterSelected", store.GetString("PrintWindow.Message.CantShowAdvProps")));
    }

    [Fact]
    public void ALanguageFileWithAWrongHeaderIsReported()
    {
        // Three headers are rejected: a first line that is not the dictionary header, a header cut
        // short after two fields, and a full header followed by an _ID_ row whose value is NOTEXT.
        Assert.Throws<InvalidDataException>(() => new LanguageDictionary().ReadFromCsv(new StringReader("KEY\ttext\n")));
        Assert.Throws<InvalidDataException>(() => new LanguageDictionary().ReadFromCsv(new StringReader("LanguageDictionary\tNOVAScope\n")));
        Assert.Throws<InvalidDataException>(() => new LanguageDictionary().ReadFromCsv(
            new StringReader("LanguageDictionary\tNOVAScope\t1.0\ten-US\t1.0\n_ID_\tNOTEXT\n")));
    }

    [Fact]
    public void WithoutALicenceTheStoredLicenceGrantsNothing()
    {
        var stored = new LicenseSettings("LicenseSettings", ESettingsType.Instrument, false, NoApps);
        // A new LicenseSettings starts with HasBasic true. Copying the licence that LicenseAPI
        // reports after Refresh, when none is found, turns that feature and the others checked
        // here off.
        Assert.True(stored.HasBasic);

        LicenseAPI.Refresh();
        stored.CopyFrom(LicenseAPI.License);

        Assert.False(stored.HasBasic || stored.HasAdvancedHemodynamics || stored.HasAT || stored.HasGAT || stored.HasCRTTrueMax || stored.HasRemoteConnection);
    }
}
