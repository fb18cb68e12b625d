/*
 * Saves a measurement as an XML description file in its directory and rebuilds a measurement from
 * that file. Saving builds Measurement.xml.tmp under a process-wide lock through the XmlAdd*
 * writers, then copies it over Measurement.xml. Loading reads Measurement.xml, or the .tmp copy if
 * that fails, checks the version element and the marker files, and lengthens a short stored
 * duration from signal data file sizes. It then builds the application, patient data, signal
 * containers, device statuses, markers and reports. Binary data stays in separate files that
 * DataFile elements name relative to the XML's directory.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.HardwareInterface.AnalogIO;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model.LargeList;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.SettingsFiles;

namespace Jalmetor.NovaScope.Model;

/// <summary>
/// A concrete XML format for FileIOBase: the only state it touches is the inherited
/// TargetDirectory, which StoreFile sets, and every helper is static.
/// </summary>
public class FileIOXml : FileIOBase
{
    /// <summary>
    /// Written as the first child of every saved Measurement element; LoadXmlFromDisk compares it
    /// by exact ordinal equality and treats any other value as an older or unknown format.
    /// </summary>
    private const string   XmlFileVersion     = "Sept-2013 v1.0";

    /// <summary>
    /// FileIOXml: return the xml settings in order to write an indented xml file;
    /// </summary>
    private static XmlWriterSettings XmlSettings => new() { Indent = true, IndentChars = "    " };

    /// <summary>
    /// Load the file into an XML element that can be passed around internally
    /// </summary>
    /// <param name="xmlFile">file name with full path</param>
    /// <returns>XElement with the entire document contents</returns>
    public static XElement? LoadXmlFromDisk(string xmlFile)
    {
        // A missing path or file gives null rather than an exception, so LoadFile can go on to try
        // the .tmp copy.
        if (string.IsNullOrEmpty(xmlFile) || !File.Exists(xmlFile))
        {
            return null;
        }

        // A directory already flagged by MarkAsInvalid is refused before parsing, so a corrupt
        // Measurement.xml is parsed and logged once and then skipped on later loads. The marker
        // path comes from replacing the file name Measurement.xml in the path.
        if (File.Exists(xmlFile.Replace("Measurement.xml", "is_invalidMeasurement")))
        {
            Logger.Warn($"FileIOXml: InvalidMeasurementMarkFile in {xmlFile}");
            return null;
        }

        XDocument document;
        try
        {
            // Trimming NUL characters at both ends lets a file padded with zero bytes still parse;
            // PreserveWhitespace keeps whitespace in the tree as it is stored.
            document = XDocument.Parse(File.ReadAllText(xmlFile).Trim('\0'),
                                       LoadOptions.PreserveWhitespace);
        }
        catch (UriFormatException)
        {
            // Both parse failures flag the directory as invalid before returning null, so later
            // loads stop at the marker check above instead of parsing again.
            MarkAsInvalid(xmlFile);
            Logger.Error(CultureInfo.InvariantCulture,
                "FileIOXml: Invalid xml format (UriFormatException) in " + xmlFile);
            return null;
        }
        catch (XmlException ex)
        {
            // XmlException messages carry the position of the error, so the message is added to
            // the log line.
            MarkAsInvalid(xmlFile);
            Logger.Error(CultureInfo.InvariantCulture,
                "FileIOXml: Invalid xml format (XmlException) in " + xmlFile + " " + ex.Message);
            return null;
        }
        // The root must be Measurement, as XmlGenerateConfigFile writes it; any other root gives
        // null without marking the directory invalid.
        var xmlStreamIn = document.Element("Measurement");
        if (xmlStreamIn == null)
        {
            return null;
        }

        // check if the xml file is up-to-date
        if (xmlStreamIn.Element("XmlFileVersion") == null ||
            xmlStreamIn.Element("XmlFileVersion")?.Value.Equals(XmlFileVersion) != true)
        {
            // A missing element is reported as "not defined" and falls into the error branch
            // below, because that text does not contain v0.6.
            var version = xmlStreamIn.Element("XmlFileVersion")?.Value ?? "not defined";

            // convert to latest xml file version
            if (version.Contains("v0.6"))
            {
                // For a v0.6 file, a backup copy is made once (an existing backup is kept) and
                // loading then goes on with the element as parsed; only a failed backup stops the
                // load.
                try
                {
                    // backup old file version
                    var dir = Path.GetDirectoryName(xmlFile);
                    var fn =  Path.GetFileNameWithoutExtension(xmlFile);
                    // Example: dir/Measurement.xml gives the backup dir/Measurement.xml.bck, next
                    // to the original.
                    var backupFileName = Path.Combine(dir!, fn + ".xml.bck");
                    if (!File.Exists(backupFileName))
                    {
                        File.Copy(xmlFile, backupFileName, true);
                        Logger.Info(CultureInfo.InvariantCulture,
                            @"FileIOXml: xml file version '{0}' (current: '{1}'), created backup '{2}'", version, XmlFileVersion, backupFileName);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(CultureInfo.InvariantCulture,
                        @"FileIOXml: failed to create backup!", ex);
                    return null;
                }
            }
            else
            {
                // Every other version value, including a missing element, ends the load with null,
                // and the file is not marked invalid in this case.
                Logger.Error(CultureInfo.InvariantCulture,
                    @"FileIOXml: Invalid xml file version '{0}' (current: '{1}'), no conversion information available.", version, XmlFileVersion);
                return null;
            }
        }

        // CheckMeasurementLength resolves each signal's DataFile name against the directory of
        // this XML file.
        var dirName = Path.GetDirectoryName(xmlFile);
        if (dirName == null)
        {
            Logger.Error("FileIOXml.LoadXmlFromDisk: dirName was null");
            throw new NullReferenceException("dirName was null");
        }
        // Runs before the element is returned, so the end time that CreateMeasurement computes
        // from MeasurementLength sees any correction. The corrected value lives only in memory
        // until the next StoreFile writes it out. It throws if MeasurementLength is missing.
        CheckMeasurementLength(xmlStreamIn, dirName);
        return xmlStreamIn;
    }

    /// <summary>
    /// Turns the is_measurement marker into is_invalidMeasurement by renaming it, or creates an
    /// empty invalid marker when there is no marker. If that throws, a second attempt creates the
    /// invalid marker and deletes the old one. Errors from that attempt are only logged, so a parse
    /// failure still ends in a plain null from LoadXmlFromDisk.
    /// </summary>
    private static void MarkAsInvalid(string xmlFile)
    {
        string measurementMarkerFileName = xmlFile.Replace("Measurement.xml", "is_measurement");
        string invalidMeasurementMarkerFileName = measurementMarkerFileName.Replace("is_measurement", "is_invalidMeasurement");
        try
        {
            if (File.Exists(measurementMarkerFileName))
            {
                // Move without overwrite throws when an invalid marker already exists, which sends
                // control to the create-and-delete fallback below.
                File.Move(measurementMarkerFileName, invalidMeasurementMarkerFileName);
            }
            else
            {
                // Dispose closes the handle at once, so the empty marker file is not left open.
                File.Create(invalidMeasurementMarkerFileName).Dispose();
            }
        }
        catch (Exception ex)
        {
            Logger.Error(@"FileIOXml.MarkAsInvalid: Unable to mark measurement {0} as invalid because of: {1} --> try creating/deleting now...", xmlFile, ex.Message);
            try
            {
                File.Create(invalidMeasurementMarkerFileName).Dispose();
                File.Delete(measurementMarkerFileName);
            }
            catch (Exception ex2)
            {
                Logger.Error(@"FileIOXml.MarkAsInvalid: Unable to mark measurement {0} as invalid because of: {1}", xmlFile, ex2.Message);
            }
        }
    }

    /// <summary>
    /// Writes to Measurement.xml.tmp first and copies over Measurement.xml only after generation
    /// has succeeded, so a failed save leaves the previous file in place. The same Measurement.xml
    /// path is returned on success and on failure.
    /// </summary>
    public override string StoreFile(Measurement measurement, string targetDirectory)
    {
        TargetDirectory = targetDirectory;
        if (measurement == null)
        {
            throw new ArgumentNullException(nameof(measurement));
        }

        MeasurementDirectory.CreateDirectory(TargetDirectory);

        var configFile = Path.Combine(TargetDirectory, @"Measurement.xml");
        var tmpConfigFile = configFile + @".tmp";
        // A false result comes from a lock timeout or a writer error, both already logged. In that
        // case the existing Measurement.xml and the marker files are left as they were.
        if (!XmlGenerateConfigFile(measurement, tmpConfigFile))
        {
            return configFile;
        }

        try
        {
            // Overwrites the target. One retry after a second covers a failure that clears within
            // that time; a second failure propagates to the caller.
            File.Copy(tmpConfigFile, configFile, true);
        }
        catch (Exception ex)
        {
            Logger.Info($@"FileIOXml.StoreFile: Could not copy {tmpConfigFile} because '{ex.Message}'. Let's retry after a second.");
            Thread.Sleep(1000);
            File.Copy(tmpConfigFile, configFile, true);
        }
        // Measurement.xml is valid again, so a marker left by an earlier corrupt copy is lifted.
        if (MeasurementDirectory.IsInvalidMeasurementDirectory(TargetDirectory))
        {
            // With overwrite set to true, an is_measurement marker that already exists is replaced
            // instead of making the move throw.
            File.Move(Path.Combine(TargetDirectory, "is_invalidMeasurement"), Path.Combine(TargetDirectory, "is_measurement"), true);
        }
        try
        {
            // The .tmp copy is removed only after the real file is in place, so LoadFile's .tmp
            // fallback has a complete file to read while the copy is in progress.
            File.Delete(tmpConfigFile);
        }
        catch (Exception ex)
        {
            Logger.Info($@"FileIOXml.StoreFile: Could not delete {tmpConfigFile} because '{ex.Message}'. Let's retry after a second.");
            Thread.Sleep(1000);
            File.Delete(tmpConfigFile);
        }

        return configFile;
    }

    /// <param name="xmlFile">file name with full path</param>
    /// <returns>the measurement, or null if the LoadXmlFromDisk on file has failed</returns>
    public override Measurement? LoadFile(string xmlFile)
    {
        Measurement? measurement = null;
        try
        {
            // Falls back to the .tmp file left by StoreFile when the main file is missing, flagged
            // invalid, unparsable or of an unsupported version.
            var xmlFromFile = LoadXmlFromDisk(xmlFile) ?? LoadXmlFromDisk(xmlFile + @".tmp");
            if (xmlFromFile == null)
            {
                return null;
            }

            // CreateMeasurement gets the original xmlFile path even when the .tmp copy was read;
            // only its directory is used, and both files share that directory.
            measurement = CreateMeasurement(xmlFile, xmlFromFile);
        }
        catch (Exception ex)
        {
            // Any exception from loading or building is logged and turns into a null result. This
            // includes the NullReferenceExceptions thrown for a missing MeasurementLength or
            // PatientData.
            Logger.Error(@"Could not load " + xmlFile + "; Error: " + ex.Message);
        }

        return measurement;
    }

    public override PatientSettings ReadPatientData(string xmlFile)
    {
        // Unlike LoadFile, this does not catch exceptions: a missing PatientData or
        // MeasurementLength element throws to the caller, while an unreadable file yields blank
        // default patient settings.
        return CreatePatientData(LoadXmlFromDisk(xmlFile) ??
                                 LoadXmlFromDisk(xmlFile + @".tmp"));
    }

    /// <summary>
    /// Accepts null and then returns the blank settings unchanged; a non-null container must have a
    /// PatientData child. The fallbacks passed to the Parse calls are -1 for age, weight and
    /// height, 100 for the flow calibration factor, Unknown for gender and false for DisableVideo.
    /// </summary>
    public static PatientSettings CreatePatientData(XContainer? measurement)
    {
        var patientSetting = new PatientSettings(string.Empty, ESettingsType.Instrument, false,
                                                 new Collection<EApplication>());
        if (measurement != null)
        {
            var xmlPatientData = measurement.Element("PatientData");
            if (xmlPatientData == null)
            {
                Logger.Error("FileIOXml.CreatePatientData: xmlPatientData was null");
                throw new NullReferenceException("xmlPatientData was null");
            }

             patientSetting.FullName          = xmlPatientData.Element("Name").ParseString(string.Empty, true);
             patientSetting.Identification    = xmlPatientData.Element("Identification").ParseString(string.Empty, true);
             patientSetting.Procedure         = xmlPatientData.Element("Procedure").ParseString(string.Empty, true);
             patientSetting.Physician         = xmlPatientData.Element("Physician").ParseString(string.Empty, true);
             patientSetting.Comments          = xmlPatientData.Element("Remarks").ParseString(string.Empty, true);
             patientSetting.Gender            = xmlPatientData.Element("Gender").ParseEnum(EGender.Unknown);
             // The element is named AgeInMonth, matching what XmlAddPatientData writes, and is
             // read into AgeInMonths.
             patientSetting.AgeInMonths       = xmlPatientData.Element("AgeInMonth").ParseNumber(-1);
             patientSetting.WeightInKg        = xmlPatientData.Element("WeightInKg").ParseNumber(-1);
             patientSetting.HeightInCm        = xmlPatientData.Element("HeightInCm").ParseNumber(-1);
             patientSetting.FlowCalibrationFactor =
                 xmlPatientData.Element("FlowCalibrationFactor").ParseNumber(100);
             patientSetting.DisableVideo = xmlPatientData.Element("DisableVideo").ParseBoolean(false);
             patientSetting.HisId        = xmlPatientData.Element("HisId").ParseString(string.Empty, true);
        }

        return patientSetting;
    }

    private static IAppModel CreateApplication(XContainer measurement)
    {
        var application = measurement.Element("Application").ParseEnum(EApplication.NovaScope);
        // Any value other than CRT and GAT, including the NovaScope fallback, builds AppNovaScope.
        IAppModel appModel = application switch
        {
            EApplication.CRT => new CRT.AppCrtProtocol(),
            EApplication.GAT => new GAT.AppGAT(),
            _                => new AppNovaScope()
        };

        // Collects the NovaScope and CRT sections so XmlAddApplicationData can write back the
        // sections of applications that are not active. XElement.Add clones an element that
        // already has a parent and ignores null when a section is missing.
        appModel.ApplicationDataNode = new XElement("ApplicationsData");
        appModel.ApplicationDataNode.Add(measurement.Element("NovaScope"));
        appModel.ApplicationDataNode.Add(measurement.Element("CRT"));
        // Load receives the section named after the chosen enum value, which is null when the file
        // lacks that section.
        appModel.Load(measurement.Element(application.ToString()));
        return appModel;
    }

    /// <summary>
    /// Due to a bug measurement are created with an incorrect duration (too long), which makes the duration 
    /// unreadable in the viewer. Therefore we update this lenght by using the datafiles of the signals in
    /// the measurement. Currently we only check this for measurements that last less than 15 seconds. We
    /// assume this not to be a normal occurrence.
    /// </summary>
    /// <exception cref="NullReferenceException"></exception>
    private static void CheckMeasurementLength(XElement xmlMeasurement, string directory)
    {
        var measurementLengthNode = xmlMeasurement.Element("MeasurementLength") ?? throw new NullReferenceException("MeasurementLength was not found");
        // MeasurementLength holds ticks of 100 ns each; a missing value falls back to 0, which
        // puts the measurement in the checked range.
        var measurementLength = TimeSpan.FromTicks(measurementLengthNode.ParseLong(0L));
        if (measurementLength.TotalSeconds < 15)
        {
            foreach (var signalElement in xmlMeasurement.Descendants("Signal"))
            {
                var dataFile = signalElement.Element("DataFile").ParseString(string.Empty);
                var sigFileInfo = new FileInfo(Path.Combine(directory, dataFile));
                if (sigFileInfo.Exists)
                {
                    var samplerate = signalElement.Element("SampleRate").ParseNumber(0);
                    var resolution = signalElement.Element("Resolution").ParseNumber(12);
                    // Samples of more than 16 bits are counted as 4 bytes and all others as 2; the
                    // 12-bit fallback gives 2.
                    var bytesPerSample = resolution > 16 ? 4 : 2;
                    var fileLength = sigFileInfo.Length;
                    var writtenSampleLength = samplerate * bytesPerSample;
                    // The sample rate guard also prevents a division by zero when SampleRate is
                    // missing; data files of 32000 bytes or less are not used for the check.
                    if (samplerate > 100 && fileLength > 32000)
                    {
                        // check if parsed measurement length is longer than the data in the signal, e.g. due to a stop issue
                        var correctMeasurementLengthMilliseconds = 1000 * fileLength / writtenSampleLength;
                        // Example: SampleRate 1000 and Resolution 12 give 2000 bytes per second,
                        // and a 40000-byte file gives 1000*40000/2000 = 20000 ms by integer
                        // division. Against a stored 10 s, the length becomes 21 s, including one
                        // second of margin, written back in ticks. Later signals are compared
                        // against the raised value, so the longest data file decides the result.
                        if (correctMeasurementLengthMilliseconds > measurementLength.TotalMilliseconds)
                        {
                            measurementLength = TimeSpan.FromMilliseconds(correctMeasurementLengthMilliseconds)
                                                        .Add(TimeSpan.FromSeconds(1));
                            measurementLengthNode.Value = measurementLength.Ticks.ToString(CultureInfo.InvariantCulture);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Create a measurement
    /// </summary>
    /// <param name="xmlFile">fully qualified xml file</param>
    /// <param name="measurement">Measurement root element</param>
    private static Measurement CreateMeasurement(string xmlFile, XContainer measurement)
    {
        var dirName = Path.GetDirectoryName(xmlFile) ??
                      throw new NullReferenceException(@"FileIOXml.CreateMeasurement: directoryName for xmlFile not found");
        
        var id = measurement.Element("Identifier").ParseString(string.Empty);
        // A missing or unreadable begin falls back to the current time in the configured regional
        // time zone.
        var measurementBegin = measurement.Element("MeasurementBegin").ParseDateTime(SettingsManager.Instance.GetSettingOnly<RegionalSettings>("RegionalSettings").CurrentTimeZoneNow);
        // The end is the begin plus the stored ticks, after any correction made by
        // CheckMeasurementLength during loading.
        var measurementEnd = measurementBegin.AddTicks(measurement.Element("MeasurementLength").ParseLong(0L));
        var activeApplication = CreateApplication(measurement);
        var patientData = CreatePatientData(measurement);
        var signalContainers = new List<SignalContainer>();
        foreach (var xmlSignalContainer in measurement.Descendants("SignalContainer"))
        {
            // A container without XAxis or ModelSignals comes back as null and is skipped, and
            // device statuses are handled the same way below.
            var signalContainer = CreateSignalContainer(dirName, xmlSignalContainer);
            if (signalContainer != null)
            {
                signalContainers.Add(signalContainer);
            }
        }

        var statuses = new List<DeviceStatus>();
        foreach (var xmlDeviceStatus in measurement.Descendants("DeviceStatus"))
        {
            var status = CreateDeviceStatus(dirName, xmlDeviceStatus);
            if (status != null)
            {
                statuses.Add(status);
            }
        }

        var markers = new List<Marker>();
        var recordingsMarkers = new List<MarkerRecording>();
        var loadedMarkers = CreateMarkers(measurement);
        double firstKnownOffset = 0;

        double measBeginAbsTime = TimeConverter.DateTimeToAbsoluteTime(measurementBegin);
        double measEndAbsTime = TimeConverter.DateTimeToAbsoluteTime(measurementEnd);

        // Minus one minute in relative-time units; a marker may lie this far before the begin
        // before it is moved.
        double oneMinuteBeforeBegin = -TimeConverter.TimeSpanToRelativeTime(new TimeSpan(0, 1, 0));

        foreach (var tempM in loadedMarkers)
        {
            if (tempM.MarkerTime != 0)
            {
                // For every marker with a nonzero time, whole hours are added to the shared offset
                // until that marker lies no more than one minute before the begin. Example: for a
                // marker two hours early, -2h gives an offset of 1h, -1h gives 2h, and 0 stops.
                // The offset only grows from marker to marker.
                for (double time = tempM.MarkerTime - measBeginAbsTime; time + firstKnownOffset < oneMinuteBeforeBegin; firstKnownOffset += TimeConverter.TimeSpanToRelativeTime(new TimeSpan(1, 0, 0)))
                {
                }
            }
        }

        // A second pass applies the single offset to every marker and splits them by runtime type:
        // MarkerRecording instances go to recordingsMarkers and all others to markers.
        foreach (var tempM in loadedMarkers)
        {
            if (tempM is MarkerRecording tempMarkerRec)
            {
                tempMarkerRec.ShiftTime(firstKnownOffset);
                // An end that is infinite, NaN or past the measurement end is clamped to the end;
                // the check runs after the shift.
                if (double.IsInfinity(tempMarkerRec.EndTime) || double.IsNaN(tempMarkerRec.EndTime) ||
                    (tempMarkerRec.EndTime > measEndAbsTime))
                {
                    tempMarkerRec.EndTime = measEndAbsTime;
                }

                recordingsMarkers.Add(tempMarkerRec);
            }
            else
            {
                tempM.ShiftTime(firstKnownOffset);
                markers.Add(tempM);
            }
        }

        var reports = new List<Report>();
        foreach (var tempR in CreateReports(measurement))
        {
            reports.Add(tempR);
        }
        // Markers and recording markers are passed as separate lists; XmlAddMarkers writes both
        // back under one Markers element.
        return new Measurement(id, dirName, activeApplication,
                               SettingsManager.Instance.GetSetting<RegionalSettings>("RegionalSettings"),
                               measurementBegin, measurementEnd,
                               signalContainers, statuses, markers, reports, recordingsMarkers, patientData);
    }

    /// <summary>
    /// Load the markers from the measurement.xml
    /// </summary>
    public static IList<Marker> CreateMarkers(XContainer xContainer)
    {
        // Descendants finds Marker elements at any depth, not only under Markers. A null result or
        // an exception for one marker is logged and only that marker is skipped.
        var markers = new List<Marker>();
        foreach (var xmlMarker in xContainer.Descendants("Marker"))
        {
            try
            {
                var marker = CreateMarker(xmlMarker);
                if (marker != null)
                {
                    markers.Add(marker);
                }
                else
                {
                    Logger.Error(CultureInfo.CurrentCulture,
                        @"FileIOXml: unable to parse marker from XElement '{0}'", xmlMarker);
                }
            }
            catch
            {
                Logger.Error(CultureInfo.CurrentCulture,
                    @"FileIOXml: unable to parse marker from XElement '{0}'", xmlMarker);
            }
        }
        return markers;
    }

    private static Marker? CreateMarker(XElement xElement)
    {
        // Type falls back to MarkerUser and Assembly to the full name of the assembly that holds
        // MarkerUser; CreateInstanceOf then looks up the class in the assemblies already loaded.
        string markerType = xElement.Attribute("Type").ParseString("MarkerUser");
        Marker? marker = CreateInstanceOf<Marker>(xElement.Attribute("Assembly").ParseString(System.Reflection.Assembly.GetAssembly(typeof(MarkerUser))?.ToString() ?? string.Empty), markerType);
        if (marker != null)
        {
            using (var reader   = xElement.CreateReader())
            {
                // The new instance fills itself from a reader over this Marker element, which
                // holds what WriteXml produced in XmlAddMarkers.
                marker.ReadXml(reader);
            }
        }
        return marker;
    }

    /// <summary>
    /// Load the reports from the measurement.xml
    /// </summary>
    private static IList<Report> CreateReports(XContainer xContainer)
    {
        var reports = new List<Report>();
        // Follows the same pattern as CreateMarkers: each failing Report is logged, with its
        // exception when one was thrown, and skipped.
        foreach (var xmlReport in xContainer.Descendants("Report"))
        {
            try
            {
                var report = CreateReport(xmlReport);
                if (report != null)
                {
                    reports.Add(report);
                }
                else
                {
                    Logger.Error(CultureInfo.CurrentCulture,
                        @"FileIOXml: unable to parse marker from XElement '{0}'", xmlReport);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, @"FileIOXml: unable to parse marker from XElement '{0}'", xmlReport);
            }
        }
        return reports;
    }

    private static Report? CreateReport(XElement xElement)
    {
        // Type falls back to Report, which is resolved in the assembly that defines Report unless
        // the Assembly attribute names another one.
        var reportType = xElement.Attribute("Type").ParseString("Report");
        var report = CreateInstanceOf<Report>(xElement.Attribute("Assembly")
                                                      .ParseString(System.Reflection.Assembly.GetAssembly(typeof(Report))?.ToString() ?? string.Empty),
                                              reportType);
        if (report != null)
        {
            using (var reader = xElement.CreateReader())
            {
                report.ReadXml(reader);
            }
        }
        return report;
    }

    /// <summary>
    /// Create an instance of a type derived from T, looked up in the assemblies already loaded by the application
    /// </summary>
    private static T? CreateInstanceOf<T>(string assemblyName, string typeName) where T : class
    {
        // Only the simple name from the assembly string is compared, ordinally; the version,
        // culture and key in that string play no part. Assemblies that are not loaded yet are
        // never searched.
        var simpleName = new System.Reflection.AssemblyName(assemblyName).Name;
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            if (!string.Equals(assembly.GetName().Name, simpleName, StringComparison.Ordinal))
            {
                continue;
            }
            // With throwOnError false, an unknown name gives null and the caller skips the entry;
            // the name must be namespace-qualified, as Assembly.GetType expects.
            var type = assembly.GetType(typeName, false);
            // Abstract types and types not assignable to T are refused, and the first matching
            // assembly wins. CreateInstance needs a public parameterless constructor and throws
            // without one, which the callers' catch blocks absorb.
            if (type != null && !type.IsAbstract && typeof(T).IsAssignableFrom(type))
            {
                return Activator.CreateInstance(type) as T;
            }
        }
        return null;
    }

    private static SignalContainer? CreateSignalContainer(string measurementDirectory, XContainer signalContainer)
    {
        var xAxis = signalContainer.Element("XAxis");
        var xSignals = signalContainer.Element("ModelSignals");
        if (xAxis == null || xSignals == null)
        {
            return null;
        }

        // All signals of one container share a single LargeListContainer built from the XAxis data
        // file.
        var xLargeListContainer   = CreateLargeListContainer(measurementDirectory, xAxis);
        var modelSignals = new Collection<Signal>();
        foreach (var xmlModelSignal in xSignals.Elements("Signal"))
        {
            modelSignals.Add(CreateModelSignal(measurementDirectory, xLargeListContainer, xmlModelSignal));
        }

        // Called only after every signal has been constructed on this container.
        xLargeListContainer.ConnectDataStorages();
        return new SignalContainer(xLargeListContainer, new ReadOnlyCollection<Signal>(modelSignals));
    }

    /// <summary>
    /// Each container gets its own fresh TimeConverter, and the data file path is resolved against
    /// the measurement directory.
    /// </summary>
    private static LargeListContainer CreateLargeListContainer(string measurementDirectory, XElement xAxis) =>
        new(Path.Combine(measurementDirectory, xAxis.Element("DataFile").ParseString(string.Empty))) { TimeConverter = new TimeConverter() };


    private static Signal CreateModelSignal(string measurementDirectory, LargeListContainer llc, XContainer xmlSignal)
    {
        // The fallbacks for missing elements are a range of 0 to 512, 32-bit resolution, 1000
        // samples per second, Always visibility and the export format ##0. Identifier is stored as
        // a number and cast back to the enum, matching the int that XmlAddSignal writes.
        var dataFileName = Path.Combine(measurementDirectory, 
                                        xmlSignal.Element("DataFile").ParseString(string.Empty));
        var minValue     = xmlSignal.Element("MinValue").ParseDouble(0);
        var maxValue     = xmlSignal.Element("MaxValue").ParseDouble(512);
        var resolution   = xmlSignal.Element("Resolution").ParseNumber(32);
        var model = new Signal(llc,
                               resolution,
                               minValue, 
                               maxValue, 
                               dataFileName)
        {
            Name              = xmlSignal.Element("Name").ParseString(string.Empty),
            ShortName         = xmlSignal.Element("ShortName").ParseString(string.Empty),
            BloodPressureType = xmlSignal.Element("BloodPressureType").ParseEnum(EBloodPressureLevel.Empty),
            SignalType        = xmlSignal.Element("Type").ParseEnum(ESignalType.Unknown),
            Visibility        = xmlSignal.Element("Visibility").ParseEnum(ESignalVisibility.Always),
            SignalIdentifier  = (ESignalIdentifier)xmlSignal.Element("Identifier").ParseNumber(0),
            SourceType        = xmlSignal.Element("SourceType").ParseEnum(ESourceType.Unknown),
            Units             = xmlSignal.Element("Units").ParseString(string.Empty, true),
            ExportValueFormat = xmlSignal.Element("ExportValueFormat").ParseString(@"##0"),
            SampleRate        = xmlSignal.Element("SampleRate").ParseNumber(1000),
        };

        // Backwards compatiable if item does not exist yet
        var xElement = xmlSignal.Element("IncludeInExport");
        if (xElement != null)
        {
            // When IncludeInExport is absent or unreadable, it defaults to true only for
            // Trend signals. Older files without the element get the same default.
            model.IncludeInExport = xElement.ParseBoolean(model.SignalType == ESignalType.Trend);
        }
        else
        {
            model.IncludeInExport = model.SignalType == ESignalType.Trend;
        }
        return model;
    }

    private static DeviceStatus? CreateDeviceStatus(string fileDir, XElement xDeviceStatus)
    {
        var xAxis = xDeviceStatus.Element("XAxis");
        var xSignal = xDeviceStatus.Element("StatusSignal");
        var deviceType = xDeviceStatus.Element("DeviceType").ParseEnum(ESignalSourceIdentifier.None);
        // A status needs XAxis, StatusSignal and a DeviceType other than None; a missing
        // DeviceType falls back to None and is rejected like the missing elements.
        if (xAxis == null || xSignal == null || deviceType == ESignalSourceIdentifier.None)
        {
            Logger.Error(CultureInfo.InvariantCulture,
                @"FileIOXml: missing data for reconstructing DeviceStatus (DeviceType = '" +
                deviceType + "'), returning 'null'");
            return null;
        }

        var dataStorageXAxisFile = Path.Combine(fileDir, xAxis.Element("DataFile").ParseString(string.Empty));
        var dataStorageSignalFile = Path.Combine(fileDir, xSignal.Element("DataFile").ParseString(string.Empty));
        // Each status gets its own LargeListContainer from its own XAxis file, unlike signals,
        // which share one container per SignalContainer.
        var largeListContainer = new LargeListContainer(dataStorageXAxisFile) { TimeConverter = new TimeConverter() };
        var data = new LargeListRandHwStatusData(largeListContainer, dataStorageSignalFile)
        {
            InternalDataSize = xSignal.Element("InternalDataSize").ParseNumber(0)
        };
        return new DeviceStatus(deviceType, data);
    }

    /// <summary>
    /// Used only by XmlGenerateConfigFile, which takes it with a timeout and never waits on it
    /// indefinitely.
    /// </summary>
    private static readonly object xmlGenerateConfigFileLock = new();

    private static bool XmlGenerateConfigFile(Measurement measurement, string measurementConfigPath)
    {
        var directoryPath = Path.GetDirectoryName(measurementConfigPath);
        if (directoryPath == null)
        {
            Logger.Error("FileIOXml.XmlGenerateConfigFile");
            throw new NullReferenceException("FileIOXml.XmlGenerateConfigFile");
        }
        var lockTaken = false;
        try
        {
            // Saves from all instances are serialised by one static lock, with a wait of at most
            // one second. On timeout nothing is written and false is returned.
            lockTaken = Monitor.TryEnter(xmlGenerateConfigFileLock, 1000);
            if (!lockTaken)
            {
                Logger.Error(CultureInfo.InvariantCulture,
                             "FileIOXml: Timeout on saving the config file {0}; file is already being saved by another process.", measurementConfigPath);
                return false;
            }
            using (var writer = XmlWriter.Create(measurementConfigPath, XmlSettings))
            {
                writer.WriteStartElement("Measurement");
                writer.WriteElementString("XmlFileVersion", XmlFileVersion);

                var directoryInfo = new DirectoryInfo(directoryPath);
                // Example: identifier Run_0042 saved in directory 0042 contains the directory
                // name, so 0042 is written; otherwise the identifier is kept as it is. Contains is
                // ordinal and case-sensitive.
                writer.WriteElementString("Identifier",
                                          measurement.MeasurementIdentifier.Contains(directoryInfo.Name)
                                              ? directoryInfo.Name
                                              : measurement.MeasurementIdentifier);
                // Children go in the order version, identifier, application and measurement data;
                // the loader in this class finds them by name.
                XmlAddApplicationData(writer, measurement);
                XmlAddMeasurementData(writer, measurement);

                writer.WriteEndElement();
                writer.Flush();
                writer.Close();
            }

            return true;
        }
        catch (Exception ex)
        {
            // Any write error, including one thrown while a marker or report writes itself, is
            // logged and returned as false. The partly written .tmp file is not deleted here, and
            // StoreFile then leaves Measurement.xml untouched.
            Logger.Error(CultureInfo.InvariantCulture,
                         "FileIOXml: Saving config file {0} failed: {1}", measurementConfigPath, ex.Message);
            return false;
        }
        finally
        {
            // Exit runs only if TryEnter succeeded; exiting a monitor that is not held would throw
            // SynchronizationLockException.
            if (lockTaken)
            {
                Monitor.Exit(xmlGenerateConfigFileLock);
            }
        }
    }

    private static void XmlAddApplicationData(XmlWriter writer, Measurement  measurement)                                              
    {
        // The AppType name is both the Application value and the element name of the active
        // section, which CreateApplication parses back and looks up by the same name.
        var app = measurement.ActiveApplication.AppType.ToString();
        writer.WriteElementString("Application", app);
        var xmlApp = new XElement(app);
        // The active section is always written fresh from Save; its older copy in
        // ApplicationDataNode is skipped below so the name does not appear twice.
        measurement.ActiveApplication.Save(xmlApp);
        xmlApp.WriteTo(writer);
        if (measurement.ActiveApplication.ApplicationDataNode != null)
        {
            // The other stored sections, such as that of an inactive application, are written back
            // unchanged so that saving does not drop them.
            foreach (var element in measurement.ActiveApplication.ApplicationDataNode.Elements())
            {
                if (element.Name != app)
                {
                    element.WriteTo(writer);
                }
            }
        }
    }

    private static void XmlAddMeasurementData(XmlWriter writer, Measurement measurement)
    {
        writer.WriteStartElement("MeasurementBegin");
        // The begin is converted back to a DateTime and written in UTC through WriteValue;
        // CreateMeasurement reads it with ParseDateTime.
        var beginDateTime = TimeConverter.AbsoluteTimeToDateTime(measurement.MeasurementBegin);
        writer.WriteValue(beginDateTime.ToUniversalTime());
        writer.WriteEndElement();
        // The length is a DateTime difference in ticks: a 90 s measurement is stored as 900000000,
        // which the loader turns back with FromTicks and AddTicks.
        var measurementLength = TimeConverter.AbsoluteTimeToDateTime(measurement.MeasurementEnd).Subtract(TimeConverter.AbsoluteTimeToDateTime(measurement.MeasurementBegin));
        writer.WriteStartElement("MeasurementLength");
        writer.WriteValue(measurementLength.Ticks);
        writer.WriteEndElement();
        // The sections that follow are PatientData, SignalContainers, DeviceStatuses, Markers and
        // Reports, each read back by name or through Descendants.
        XmlAddPatientData(writer, measurement);
        XmlAddSignalContainers(writer, measurement);
        XmlAddStatusContainers(writer, measurement);
        XmlAddMarkers(writer, measurement);
        XmlAddReports(writer, measurement);
    }

    private static void XmlAddMarkers(XmlWriter writer, Measurement measurement)
    {
        // User markers and recording markers share one Markers element and the Marker tag; on
        // load, CreateMeasurement separates them again by whether the instance is a
        // MarkerRecording.
        writer.WriteStartElement("Markers");
        foreach (var marker in measurement.UserMarkers)
        {
            writer.WriteStartElement("Marker");
            // What WriteXml writes is read back by ReadXml in CreateMarker. Type and Assembly
            // attributes, if present, choose the class there; otherwise MarkerUser is built.
            marker.WriteXml(writer);
            writer.WriteEndElement();
        }
        foreach (var marker in measurement.RecordingMarkers)
        {
            writer.WriteStartElement("Marker");
            marker.WriteXml(writer);
            writer.WriteEndElement();
        }
        writer.WriteEndElement();
    }

    private static void XmlAddReports(XmlWriter writer, Measurement measurement)
    {
        writer.WriteStartElement("Reports");
        foreach (var report in measurement.UserReports)
        {
            // Each report becomes a Report element that CreateReports finds through Descendants
            // and CreateReport rebuilds with ReadXml.
            writer.WriteStartElement("Report");
            report.WriteXml(writer);
            writer.WriteEndElement();
        }
        writer.WriteEndElement();
    }

    private static void XmlAddStatusContainers(XmlWriter writer, Measurement measurement)
    {
        writer.WriteStartElement("DeviceStatuses");
        foreach (var deviceStatus in measurement.DeviceStatuses)
        {
            // Each status holds DeviceType, XAxis and StatusSignal, which are the three things
            // CreateDeviceStatus requires.
            writer.WriteStartElement("DeviceStatus");
            XmlAddDeviceStatus(writer, deviceStatus);
            writer.WriteEndElement();
        }
        writer.WriteEndElement();
    }

    private static void XmlAddSignalContainers(XmlWriter writer, Measurement measurement)
    {
        writer.WriteStartElement("SignalContainers");

        foreach (var signalContainer in measurement.SignalContainers)
        {
            writer.WriteStartElement("SignalContainer");
            XmlAddSignalContainer(writer, signalContainer);
            writer.WriteEndElement();
        }

        writer.WriteEndElement();
    }

    private static void XmlAddSignalContainer(XmlWriter writer, SignalContainer signalContainer)
    {
        // XAxis comes first in each container, then all its signals under ModelSignals; these are
        // the two children CreateSignalContainer requires.
        XmlAddXAxis(writer, signalContainer.LargeListContainer);
        writer.WriteStartElement("ModelSignals");

        foreach (var signal in signalContainer.ModelSignals)
        {
            XmlAddSignal(writer, signal);
        }

        writer.WriteEndElement();
    }


    private static void XmlAddSignal(XmlWriter writer, Signal modelSignal)
    {
        writer.WriteStartElement("Signal");
        // Only the file name part is stored later, and CreateModelSignal combines it with the
        // directory of Measurement.xml, so data files must sit beside it.
        var dataFile                               = modelSignal.LargeList.DataStoragePath;
        writer.WriteElementString("Identifier", ((int)modelSignal.SignalIdentifier).ToString(CultureInfo.InvariantCulture));
        writer.WriteElementString("Name",              modelSignal.Name);
        writer.WriteElementString("ShortName",         modelSignal.ShortName);
        writer.WriteElementString("BloodPressureType", modelSignal.BloodPressureType.ToString());
        writer.WriteElementString("Type",              modelSignal.SignalType.ToString());
        // XmlConvert writes the schema boolean text true or false.
        writer.WriteElementString("IncludeInExport", XmlConvert.ToString(modelSignal.IncludeInExport));
        writer.WriteElementString("Visibility",        modelSignal.Visibility.ToString());
        writer.WriteElementString("SourceType",        modelSignal.SourceType.ToString());
        writer.WriteElementString("Units",             modelSignal.Units);

        var hwSignal = modelSignal.HwSignal as IAnalogInput;
        double minValue = modelSignal.MinValue;
        double maxValue = modelSignal.MaxValue;
        // For analog hardware inputs, the range is stored after user scaling as (value - Offset) *
        // Gain. Example: MinValue 10 with Offset 2 and Gain 0.5 is written as 4. CreateModelSignal
        // reads MinValue and MaxValue as stored, with no scaling.
        if (hwSignal != null)
        {
            minValue = (minValue - hwSignal.UserScaling.Offset) * hwSignal.UserScaling.Gain;
            maxValue = (maxValue - hwSignal.UserScaling.Offset) * hwSignal.UserScaling.Gain;
        }

        // push settings in XML writer
        writer.WriteElementString("DataFile",   Path.GetFileName(dataFile));
        writer.WriteElementString("Resolution", modelSignal.Resolution.ToString(CultureInfo.InvariantCulture));
        // Invariant culture keeps the written numbers independent of the current culture, for
        // example always with a dot as decimal separator.
        writer.WriteElementString("MinValue",   minValue.ToString(CultureInfo.InvariantCulture));
        writer.WriteElementString("MaxValue",   maxValue.ToString(CultureInfo.InvariantCulture));
        writer.WriteElementString("SampleRate", modelSignal.SampleRate.ToString(CultureInfo.InvariantCulture));
        writer.WriteElementString("ExportValueFormat", modelSignal.ExportValueFormat);

        writer.WriteEndElement();
    }

    private static void XmlAddPatientData(XmlWriter writer, Measurement measurement)
    {
        writer.WriteStartElement("PatientData");

        // Validated values are written; Gender is written as its enum name so that ParseEnum can
        // read it back.
        writer.WriteElementString("Name",            measurement.PatientData.ValidatedFullName.Value);
        writer.WriteElementString("Identification",  measurement.PatientData.Identification);
        writer.WriteElementString("Procedure",       measurement.PatientData.Procedure);
        writer.WriteElementString("Physician",       measurement.PatientData.Physician);
        writer.WriteElementString("Remarks",         measurement.PatientData.Comments);

        writer.WriteElementString("Gender",
                                  measurement.PatientData.ValidatedGender.Value.ToString()); 
        writer.WriteElementString("AgeInMonth",
                                  measurement.PatientData.ValidatedAgeInMonths.Value.ToString(CultureInfo.InvariantCulture));
        writer.WriteElementString("WeightInKg",
                                  measurement.PatientData.ValidatedWeightInKg.Value.ToString(CultureInfo.InvariantCulture));
        writer.WriteElementString("HeightInCm",
                                  measurement.PatientData.ValidatedHeightInCm.Value.ToString(CultureInfo.InvariantCulture));
        writer.WriteElementString("FlowCalibrationFactor",
                                  measurement.PatientData.ValidatedFlowCalibrationFactor.Value.ToString(CultureInfo.InvariantCulture));
        writer.WriteElementString("DisableVideo",
                                  measurement.PatientData.DisableVideo.ToString(CultureInfo.InvariantCulture));
        writer.WriteElementString("HisId",
                                  measurement.PatientData.HisId.ToString(CultureInfo.InvariantCulture));
        writer.WriteEndElement();
    }
   
    private static void XmlAddDeviceStatus(XmlWriter writer, DeviceStatus deviceStatus)
    {
        // DeviceType is written as the enum name, which CreateDeviceStatus parses back; a None
        // value would be rejected there.
        writer.WriteElementString("DeviceType", deviceStatus.DeviceType.ToString());
        // The XAxis file comes from the status data's own container.
        XmlAddXAxis(writer, deviceStatus.Data.Container);

        writer.WriteStartElement("StatusSignal");
        var dataFile = deviceStatus.Data.DataStoragePath;
        writer.WriteElementString("DataFile",          Path.GetFileName(dataFile));
        writer.WriteElementString("InternalDataSize",  deviceStatus.Data.InternalDataSize.ToString(CultureInfo.InvariantCulture));
        writer.WriteEndElement();
    }

    private static void XmlAddXAxis(XmlWriter writer, LargeListContainer llc)
    {
        writer.WriteStartElement("XAxis");
        var dataFile = llc.XData.DataStoragePath;
        writer.WriteElementString("DataFile", Path.GetFileName(dataFile));
        // DataType is a fixed label; the loading code in this class never reads it.
        writer.WriteElementString("DataType", "32bits");
        writer.WriteEndElement();
    }
}
