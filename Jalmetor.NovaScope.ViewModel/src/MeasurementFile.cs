namespace Jalmetor.NovaScope.ViewModel;

using Jalmetor.NovaScope.Debug;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model;
using Jalmetor.NovaScope.Settings;
using LanguageStore = Jalmetor.NovaScope.Settings.LanguageStore;
using Ionic.Zip;
using Ionic.Zlib;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

/// <summary>
/// Class representing a measurement file including file, file size and patient information
/// </summary>
public class MeasurementFile
{
    #region Fields

    private readonly FileInfo fileInfo;
    private int patientHeightInCm;
    private int patientWeightInKg;
    private XElement? xml;

    #endregion

    #region Constructors and Finalizers

    /// <summary>
    /// Prevents a default instance of the <see cref="MeasurementFile" /> class from being created. Initializes a new instance of the <see cref="MeasurementFile" /> class.
    /// </summary>
    /// <param name="source">The source.</param>
    private MeasurementFile(string source)
    {
        // The source is either a Measurement.xml inside a measurement directory or an .nsc
        // archive; any other file leaves MeasurementXmlPath empty, so LoadXml marks the
        // measurement invalid.
        this.fileInfo = new FileInfo(source);

        // The name match is ordinal and case-sensitive, so "measurement.xml" takes neither branch.
        if (this.fileInfo.Name.Equals("Measurement.xml"))
        {
            this.MeasurementXmlPath = this.fileInfo.FullName;
        }
        else if (this.fileInfo.Extension.Equals(".nsc"))
        {
            this.IsCompressedArchive = true;
            // Only the XML is pulled out of the archive into the temp directory; the data files
            // stay compressed and are not checked.
            this.ExtractMeasurementXml();
        }

        // LoadXml runs last because it needs MeasurementXmlPath, and for archives it also needs
        // the IsValidMeasurement flag that the extraction set.
        this.LoadXml();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the directory of the measurement, when the measurement is not compressed.
    /// </summary>
    /// <value>
    /// The measurement directory.
    /// </value>
    public string MeasurementDirectory => this.IsCompressedArchive ? string.Empty : this.fileInfo.DirectoryName ?? string.Empty;

    /// <summary>
    /// Gets the path of the file or directory containing this measurement
    /// </summary>
    public string SourcePath => this.fileInfo.FullName;

    /// <summary>
    /// Gets the path to the measurement.xml file
    /// </summary>
    public string MeasurementXmlPath { get; private set; } = string.Empty;

    /// <summary>
    /// Gets or sets the identifier.
    /// </summary>
    /// <value>
    /// The identifier.
    /// </value>
    public string Identifier { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the application used to record the measurement
    /// </summary>
    public EApplication Application { get; set; }

    /// <summary>
    /// Gets or sets the measurement date.
    /// </summary>
    public DateTime MeasurementDate { get; set; }

    /// <summary>
    /// Gets or sets the length of the measurement.
    /// </summary>
    public TimeSpan MeasurementLength { get; set; }

    /// <summary>
    /// Gets or sets the name of the patient.
    /// </summary>
    public string PatientName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the patient's identification.
    /// </summary>
    public string PatientIdentification { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the patient's gender.
    /// </summary>
    public LanguageStore.TranslatableValue<EGender> PatientGender { get; set; }

    /// <summary>
    /// Gets or sets the patient weight in kg or lbs (pound).
    /// </summary>
    public int PatientWeight
    {
        get { return UnitConverter.Instance.ConvertWeightFromSi(this.patientWeightInKg); }

        set { this.patientWeightInKg = UnitConverter.Instance.ConvertWeightToSi(value); }
    }

    /// <summary>
    /// Gets or sets the patient height in cm or in & (1 ft is 12 inch, 1 inch is 2,54 cm)
    /// </summary>
    /// <value>
    /// The patient height.
    /// </value>
    public int PatientHeight
    {
        get { return UnitConverter.Instance.ConvertHeightFromSi(this.patientHeightInCm); }

        set { this.patientHeightInCm = UnitConverter.Instance.ConvertHeightToSi(value); }
    }

    /// <summary>
    /// Gets or sets the patient age.
    /// </summary>
    /// <value>
    /// The patient age.
    /// </value>
    public int PatientAge { get; set; }

    /// <summary>
    /// Gets or sets the name of the physician.
    /// </summary>
    public string Physician { get; set; } = string.Empty;

    /// <summary>
    /// Gets the size of this measurement in MB
    /// </summary>
    public int SizeMB { get; private set; }

    /// <summary>
    /// Gets a value indicating whether the measurement is contained in a compressed archive.
    /// </summary>
    public bool IsCompressedArchive { get; }

    /// <summary>
    /// Gets a value whether the measurement.xml file is valid and all related data files exist.
    /// </summary>
    internal bool IsValidMeasurement { get; private set; }

    #endregion

    #region Other Methods

    /// <summary>
    /// Initializes a new instance of the <see cref="MeasurementFile"/> class.
    /// </summary>
    /// <param name="source">The source.</param>
    /// <returns>a new instance of the <see cref="MeasurementFile"/> class or null if an error occurred during initialization.</returns>
    [SuppressMessage("Usage", "CA2201:Do not raise reserved exception types", Justification = "Analysis of Exception")]
    public static MeasurementFile? CreateFrom(string source)
    {
        try
        {
            // Any failure while reading the archive or the XML is logged and turned into a null
            // result, so callers must handle null instead of catching exceptions.
            return new MeasurementFile(source);
        }
        catch (Exception cre)
        {
            Logger.Error(CultureInfo.InvariantCulture, "MeasurementFile: problems occurred while parsing '{0}' (message: {1})", source, cre.Message);
        }

        return null;
    }

    /// <summary>
    /// Puts the associated measurement into an archive.
    /// </summary>
    /// <param name="targetDirectory">Specifies where the archive file should be created</param>
    /// <param name="overwrite">if set to <c>true</c> an exting archive with the same name will be replaced</param>
    /// <returns>True, if the archive was created successfully</returns>
    public bool Zip(string targetDirectory, bool overwrite = false)
    {
        DirectoryInfo inputDirInfo;

        string measurementDir = Path.Combine(FactorySettings.Instance.TempDirectory, this.Identifier);
        // True when this measurement's XML was extracted into the temp directory under its
        // identifier; that extracted directory is then zipped instead of the source.
        bool isMeasurementdir = measurementDir == Path.GetDirectoryName(this.MeasurementXmlPath);

        if (isMeasurementdir)
        {
            inputDirInfo = new DirectoryInfo(measurementDir);
        }
        else if (this.IsCompressedArchive)
        {
            // An archive whose XML is not in the expected temp directory has no folder to compress
            // from, so nothing is written.
            return false;
        }
        else
        {
            inputDirInfo = new DirectoryInfo(this.MeasurementDirectory);
        }

        var outputDirInfo = new DirectoryInfo(targetDirectory);

        if (!inputDirInfo.Exists || !outputDirInfo.Exists)
        {
            return false;
        }

        string outputFullName = Path.Combine(outputDirInfo.FullName, $"{inputDirInfo.Name}.nsc");
        if (this.IsCompressedArchive)
        {
            // For an archived measurement the existing .nsc file is updated in place rather than
            // writing a new file named after the directory.
            outputFullName = this.SourcePath;
        }

        // The overwrite guard does not apply when re-zipping from the temp directory, because that
        // path always targets the source archive.
        if (!isMeasurementdir && !overwrite && File.Exists(outputFullName))
        {
            return false;
        }

        using (var archiveFile = new ZipFile(outputFullName))
        {
            Logger.Info(CultureInfo.InvariantCulture, string.Format(CultureInfo.CurrentCulture, "MeasurementFile: creating archive for measurement: {0}", Measurement.AnonymizePath(outputFullName)));

            archiveFile.CompressionLevel = CompressionLevel.BestSpeed;

            // Update the directory when it is already exists in the archive file.
            bool updateDirectory = false;

            foreach (ZipEntry zip in archiveFile.EntriesSorted)
            {
                // The match is a substring test on the entry name, so a directory entry whose name
                // merely contains the measurement name also counts as present.
                if (zip.IsDirectory && zip.FileName.Contains(inputDirInfo.Name))
                {
                    updateDirectory = true;
                    break;
                }
            }

            if (updateDirectory)
            {
                // UpdateDirectory replaces matching entries instead of adding them a second time,
                // which AddDirectory would do for a directory already in the archive.
                archiveFile.UpdateDirectory(inputDirInfo.FullName, inputDirInfo.Name);
            }
            else
            {
                archiveFile.AddDirectory(inputDirInfo.FullName, inputDirInfo.Name);
            }

            archiveFile.Save();
        }

        return true;
    }

    /// <summary>
    /// Decompresses this measurement into the target directory if is archived.
    /// </summary>
    /// <param name="targetDirectory">Specifies where the selected archive should be decompressed</param>
    /// <returns>True, if the archive was decompressed successfully</returns>
    public bool Unzip(string targetDirectory)
    {
        if (!this.IsCompressedArchive)
        {
            return false;
        }

        var outputDirInfo = new DirectoryInfo(targetDirectory);

        if (!outputDirInfo.Exists || !File.Exists(this.fileInfo.FullName))
        {
            return false;
        }

        try
        {
            using (var archiveFile = new ZipFile(this.fileInfo.FullName))
            {
                if (archiveFile.Count > 0)
                {
                    foreach (ZipEntry entry in archiveFile.Entries)
                    {
                        // Every entry is checked before anything is written, so one entry that
                        // resolves outside the target directory rejects the whole archive and no
                        // file is extracted.
                        if (!IsInsideDirectory(outputDirInfo.FullName, entry.FileName))
                        {
                            return false;
                        }
                    }

                    // Existing files in the target are replaced without prompting.
                    archiveFile.ExtractAll(outputDirInfo.FullName, ExtractExistingFileAction.OverwriteSilently);

                    Logger.Info(CultureInfo.InvariantCulture, string.Format(CultureInfo.InvariantCulture, "decompressing measurement from archive: {0}", this.fileInfo.FullName));
                }
                else
                {
                    // An empty archive counts as a failure.
                    return false;
                }
            }
        }
        #pragma warning disable ERP022 // Unobserved exception in a generic exception handler
        catch
        #pragma warning restore ERP022 // Unobserved exception in a generic exception handler
        {
            // Any exception from opening or extracting the archive becomes a false result;
            // extraction may already have written some files.
            return false;
        }

        return true;
    }

    /// <summary>
    /// Determines a string that represents this instance.
    /// </summary>
    /// <returns>
    /// String that represents this instance.
    /// </returns>
    public override string ToString()
    {
        // For a directory measurement the instance is represented by its folder, not by the
        // Measurement.xml path.
        return this.IsCompressedArchive ? this.fileInfo.FullName : this.fileInfo.DirectoryName ?? string.Empty;
    }

    /// <summary>
    /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
    /// </summary>
    /// <param name="obj">The object to compare with the current object. </param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
    /// </returns>
    public override bool Equals(object? obj)
    {
        var mf = obj as MeasurementFile;
        if (mf == null)
        {
            return false;
        }

        // Two instances are equal when their paths match without regard to case.
        return this.fileInfo.FullName.Equals(mf.fileInfo.FullName, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>
    /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
    /// </returns>
    public override int GetHashCode()
    {
        // The hash is taken from the full path without regard to case, matching Equals.
        return StringComparer.OrdinalIgnoreCase.GetHashCode(this.fileInfo.FullName);
    }

    /// <summary>
    /// Deletes this measurement
    /// </summary>
    internal void Delete()
    {
        if (this.IsCompressedArchive)
        {
            #pragma warning disable CA2254 // Do not use string interpolation in log messages
            Logger.Info("MeasurementFile: deleting archived measurement {0}", Measurement.AnonymizePath(this.fileInfo.FullName));
            #pragma warning restore CA2254 // Do not use string interpolation in log messages
            File.Delete(this.fileInfo.FullName);
        }
        else
        {
            if (this.fileInfo.DirectoryName == null)
            {
                Logger.Error("MeasurementFile.Delete: fileInfo.DirectoryName was null");
                return;
            }

            #pragma warning disable CA2254 // Do not use string interpolation in log messages
            // The directory is deleted recursively only if it still holds a Measurement.xml, so a
            // folder that does not look like a measurement is left alone.
            if (!File.Exists(Path.Combine(this.fileInfo.DirectoryName, "Measurement.xml")))
            {
                Logger.Error("MeasurementFile: measurement does not contain valid file measurement.xml. Skipping deletion of measurement {0}", this.fileInfo.DirectoryName);
            }
            else
            {
                Logger.Info("MeasurementFile: deleting measurement {0}", Measurement.AnonymizePath(this.fileInfo.DirectoryName));
                // Recursive deletion removes every file and subfolder of the measurement
                // directory.
                Directory.Delete(this.fileInfo.DirectoryName, true);
            }
            #pragma warning restore CA2254 // Do not use string interpolation in log messages
        }

        // The instance stays usable as an object but no longer counts as a valid measurement.
        this.IsValidMeasurement = false;
    }

    /// <summary>
    /// Copies this measurement to another directory
    /// </summary>
    /// <param name="target">The new target directory</param>
    internal void CopyTo(string target)
    {
        if (this.IsCompressedArchive)
        {
            string targetFile = Path.Combine(target, this.fileInfo.Name);
            // An existing archive of the same name in the target is overwritten.
            this.fileInfo.CopyTo(targetFile, true);
        }
        else
        {
            if (this.fileInfo.Directory == null)
            {
                Logger.Error("MeasurementFile.Delete: fileInfo.DirectoryName was null");
                return;
            }

            // The copy keeps the measurement folder's own name below the target.
            string targetDirectory = Path.Combine(target, this.fileInfo.Directory.Name);

            if (!Directory.Exists(targetDirectory))
            {
                Directory.CreateDirectory(targetDirectory);
            }

            var source = new DirectoryInfo(this.MeasurementDirectory);

            // Only files directly in the measurement folder are copied; subfolders are not.
            foreach (FileInfo fi in source.GetFiles())
            {
                fi.CopyTo(Path.Combine(targetDirectory, fi.Name), true);
            }
        }
    }

    /// <summary>
    /// Loads the measurement.xml file
    /// </summary>
    private void LoadXml()
    {
        if (!File.Exists(this.MeasurementXmlPath))
        {
            this.IsValidMeasurement = false;
            return;
        }

        this.xml = FileIOXml.LoadXmlFromDisk(this.MeasurementXmlPath);
        if (this.xml == null)
        {
            this.IsValidMeasurement = false;
            return;
        }

        // Patient data is parsed before the validity check, so an XML that cannot be parsed as
        // patient data throws even for a measurement that would be invalid.
        PatientSettings patient = FileIOXml.CreatePatientData(this.xml);

        if (!this.IsCompressedArchive)
        {
            // Archived measurements skip the data-file check; their validity comes from having
            // found a Measurement.xml entry during extraction.
            this.CheckDataFiles();
        }

        if (this.IsValidMeasurement)
        {
            this.Identifier = this.xml.Element("Identifier").ParseString("No identifier");
            this.Application = this.xml.Element("Application").ParseEnum(EApplication.NovaScope);
            this.PatientName = patient.ValidatedFullName.Value ?? string.Empty;
            this.PatientIdentification = patient.Identification;
            this.PatientAge = patient.Age;
            this.PatientGender = new LanguageStore.TranslatableValue<EGender>(patient.ValidatedGender.Value);
            // Height and weight go through the unit-converting setters, which store SI values.
            this.PatientHeight = patient.Height;
            this.PatientWeight = patient.Weight;
            this.Physician = patient.Physician;

            // A missing or unparsable MeasurementBegin falls back to the current time in the
            // configured time zone.
            DateTime date = this.xml.Element("MeasurementBegin").ParseDateTime(SettingsManager.Instance.GetSettingOnly<RegionalSettings>(nameof(RegionalSettings)).CurrentTimeZoneNow);
            long len = this.xml.Element("MeasurementLength").ParseLong(0);
            // MeasurementLength is stored in ticks and truncated to whole seconds; for example
            // 12,345,678,901 ticks is 1234.5678901 s, which becomes 00:20:34.
            this.MeasurementLength = TimeSpan.FromSeconds((long)TimeSpan.FromTicks(len).TotalSeconds);

            this.MeasurementDate = date;
        }
    }

    /// <summary>
    /// Called from LoadXML, checking that all data files are present.
    /// </summary>
    private void CheckDataFiles()
    {
        if (this.xml == null)
        {
            Logger.Error("MeasurementFile.Delete: xml was null");
            return;
        }

        var fileNames = new Collection<string>();

        // The .nsd and .bsd files present in the folder are collected so that each DataFile
        // element in the XML can be matched against them.
        foreach (FileInfo fi in new DirectoryInfo(this.MeasurementDirectory).GetFiles("*.nsd"))
        {
            fileNames.Add(fi.Name);
        }

        foreach (FileInfo fi in new DirectoryInfo(this.MeasurementDirectory).GetFiles("*.bsd"))
        {
            fileNames.Add(fi.Name);
        }

        foreach (XElement element in this.xml.Descendants("DataFile"))
        {
            // The match is exact and case-sensitive; one DataFile name missing from the folder
            // makes the whole measurement invalid and leaves SizeMB unset.
            if (!fileNames.Contains(element.Value))
            {
                this.IsValidMeasurement = false;
                return;
            }
        }

        long total = 0;

        foreach (FileInfo fi in new DirectoryInfo(this.MeasurementDirectory).GetFiles())
        {
            total += fi.Length;
        }

        // Size uses decimal megabytes, rounded up; for example 1,500,001 bytes becomes 2.
        this.SizeMB = (int)Math.Ceiling(total / (1000 * 1000.0));

        // At least a signal and measurement file are always present in a measurement
        this.IsValidMeasurement = fileNames.Count >= 2;
    }

    /// <summary>
    /// Extracts the Mesaurement.xml from the archive containing this measurement
    /// </summary>
    private void ExtractMeasurementXml()
    {
        using (var archiveFile = new ZipFile(this.fileInfo.FullName))
        {
            long total = 0;
            foreach (ZipEntry entry in archiveFile.Entries)
            {
                // The size adds up the uncompressed sizes of every entry, not only the XML.
                total += entry.UncompressedSize;
                if (entry.FileName.EndsWith("Measurement.xml", StringComparison.OrdinalIgnoreCase))
                {
                    // An entry that would resolve outside the temp directory is skipped, so it can
                    // never set MeasurementXmlPath.
                    if (!IsInsideDirectory(FactorySettings.Instance.TempDirectory, entry.FileName))
                    {
                        continue;
                    }

                    string expectedFileName = Path.Combine(FactorySettings.Instance.TempDirectory, entry.FileName.Replace('/', Path.DirectorySeparatorChar));

                    // Only a stale ".tmp" copy next to the target is removed beforehand; the
                    // extracted file itself is overwritten by Extract.
                    string writeFileName = expectedFileName + ".tmp";

                    if (File.Exists(writeFileName))
                    {
                        File.Delete(writeFileName);
                    }

                    Logger.Info(CultureInfo.InvariantCulture, "MeasurementFile: decompressing measurement information from archive: " + archiveFile.Name);
                    // The entry keeps its path inside the archive, which is why expectedFileName
                    // joins the temp directory and the entry name.
                    entry.Extract(FactorySettings.Instance.TempDirectory, ExtractExistingFileAction.OverwriteSilently);

                    // If several entries end with Measurement.xml, the last one in archive order
                    // wins.
                    this.MeasurementXmlPath = expectedFileName;
                    this.IsValidMeasurement = true;
                }
            }

            this.SizeMB = (int)Math.Ceiling(total / (1000 * 1000.0));
        }
    }

    /// <summary>
    /// Determines whether an archive entry would be extracted inside the given directory.
    /// </summary>
    /// <param name="baseDirectory">The directory the entry is extracted into</param>
    /// <param name="entryName">The name of the archive entry</param>
    /// <returns>True, if the extracted entry stays inside the directory</returns>
    private static bool IsInsideDirectory(string baseDirectory, string entryName)
    {
        // An empty base resolves to the working directory, and the trailing separator stops a
        // sibling such as "Temp2" from matching the base "Temp".
        string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
        if (!Path.EndsInDirectorySeparator(basePath))
        {
            basePath += Path.DirectorySeparatorChar;
        }

        string fullPath = Path.GetFullPath(Path.Combine(basePath, entryName.Replace('/', Path.DirectorySeparatorChar)));
        // The prefix comparison ignores case, as Windows paths do; a "../" entry normalizes to a
        // path outside the base and is rejected.
        return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
    }

    #endregion
}
