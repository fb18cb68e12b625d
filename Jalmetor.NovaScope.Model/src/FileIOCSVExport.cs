/*
 * Exports one measurement as a folder of semicolon-separated text files: a user-marker list, a
 * recording-marker list, signal tables and, for the CRT application, a protocol report. StoreFile
 * builds the folder name from the measurement's storage directory and runs the four writers in a
 * fixed order, and each writer prefixes its file names with the measurement identifier.
 * WriteCsvContent builds the signal tables by merging several ExportSignal cursors row by row, and
 * it places user and recording markers into trailing columns. The raw flag chosen at construction
 * sets the folder suffix and the time precision, and it decides between writing every signal or
 * fixed groups of derived signals. The progress counters are shared instance state:
 * UpdateProgressInit resets them for each export, and they advance while rows are written.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Model.CRT;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.LanguageStore;

namespace Jalmetor.NovaScope.Model
{
    /// <summary>
    /// Holds one measurement and one raw/normal mode for its whole lifetime, so exporting another
    /// measurement or switching mode needs a new instance.
    /// </summary>
    public class FileIoCsvExport : FileIOBase
    {
        #region constants

        private const string FileExtension = "csv";
        /// <summary>
        /// Column separator for every table row and header; rows and the header line also end with
        /// a trailing separator.
        /// </summary>
        private const string Separator = ";";

        /// <summary>
        /// Prefixes passed to LanguageStore lookups, so the same key (for example "Time") resolves
        /// under the header, filename, category or CRT section.
        /// </summary>
        private const string ResourcePrefixHeader = "ExportData.Header";
        private const string ResourcePrefixFilename = "ExportData.Filename";
        private const string ResourcePrefixSignalCategory = "ExportData.Category";
        private const string ResourcePrefixCrt = "ExportData.CRT";

        #endregion constants

        #region fields

        private readonly bool exportRaw;
        /// <summary>
        /// Numeric format for exported times in seconds: four decimals in raw mode, three
        /// otherwise.
        /// </summary>
        private readonly string format;
        private readonly Measurement measurement;
        /// <summary>
        /// Progress state: countProgress sums the samples and rows seen so far, and actualProgress
        /// is the last whole percentage computed from it.
        /// </summary>
        private int actualProgress;
        private int countProgress;
        /// <summary>
        /// Signal identifiers that raw mode never exports, neither as their own file nor in the
        /// combined trend and waveform tables.
        /// </summary>
        private readonly IEnumerable<ESignalIdentifier> skipRaw = new List<ESignalIdentifier>
        {
            ESignalIdentifier.HrSource,
            ESignalIdentifier.HrSourceSignal
        };
        /// <summary>
        /// Number of counted steps per one percent of progress; UpdateProgressInit resets it, and a
        /// value of 0 disables percentage updates.
        /// </summary>
        private int maxCount100 = 100;
        /// <summary>
        /// Run of '|' characters written in the Region column, one bar per currently open recording
        /// region; rows with no start or end reuse it.
        /// </summary>
        private string regionActiveString = String.Empty;

        #endregion fields

        #region construction

        public FileIoCsvExport(Measurement measurement, bool raw)
        {
            this.measurement = measurement;
            exportRaw = raw;

            format = exportRaw ? "F4" : "F3";
            ExportProgress = String.Empty;
        }

        #endregion construction

        #region ExportProgress

        public string ExportProgress { get; set; }

        public bool RawExportIsRunning { get; set; }

        /// <summary>
        /// Last whole percentage published by UpdateProgress; it only changes during raw exports,
        /// because normal export sets the per-percent step count to 0.
        /// </summary>
        public int Percentage { get; set; }

        #endregion ExportProgress

        #region FileIOBase overriden methods

        /// <summary>
        /// The folder name and the file prefix come from the measurement given to the constructor;
        /// this parameter is not read.
        /// </summary>
        public override string StoreFile(Measurement measurement, string targetDirectory)
        {
            // A null, blank or non-existent target fails before any folder or file is created.
            if (targetDirectory == null || targetDirectory.Trim().Length == 0 || !Directory.Exists(targetDirectory))
            {
                throw new DirectoryNotFoundException("invalid target directory for export!");
            }

            // Example: a storage directory ending in "Session7" gives "Session7 (csv)", or
            // "Session7 (csv) Raw" in raw mode; an existing folder is reused and files of the same
            // name inside it are overwritten.
            string storageDirPath = Path.Combine(targetDirectory,
                new DirectoryInfo(this.measurement.MeasurementStorageDirectory).Name + " (csv)");
            storageDirPath = exportRaw ? storageDirPath + " Raw" : storageDirPath;

            Directory.CreateDirectory(storageDirPath);
            // Every file name starts with the measurement identifier followed by a space.
            string prefix = this.measurement.MeasurementIdentifier + " ";

            // Marker lists are written first, then signal tables, then application data; an
            // exception in one writer stops the later ones, and already written files remain.
            WriteUserMarkers(storageDirPath, prefix);
            WriteRecordingMarkers(storageDirPath, prefix);
            WriteSignalContainers(storageDirPath, prefix);
            WriteAppData(storageDirPath, prefix);

            return storageDirPath;
        }

        public override Measurement LoadFile(string xmlFile)
        {
            throw new NotImplementedException();
        }

        public override PatientSettings ReadPatientData(string xmlFile)
        {
            throw new NotImplementedException();
        }

        #endregion FileIOBase overriden methods

        #region Csv Export data private methods

        /// <summary>
        /// Writes one row per user marker that is a MarkerUser, holding the relative time in
        /// seconds and the label.
        /// </summary>
        private void WriteUserMarkers(string storageDirPath, string prefix)
        {
            var markerFileName = LanguageStore.Instance.GetString("Markers", ResourcePrefixFilename);

            using (var writer = File.CreateText(Path.Combine(storageDirPath, prefix + markerFileName + ".csv")))
            {
                writer.WriteLine("{0}{1}{2}",
                    LanguageStore.Instance.GetString("Time", ResourcePrefixHeader), Separator,
                    LanguageStore.Instance.GetString("Label", ResourcePrefixHeader));
                // OfType filters and casts in one step, so entries of other Marker types are
                // skipped instead of failing the cast.
                foreach (MarkerUser marker in measurement.UserMarkers.OfType<MarkerUser>())
                {
                    writer.WriteLine("{0}{1}{2}",
                        ConvertAbsoluteTimeToString(marker.MarkerTime), Separator, marker.Label);
                }
            }
        }

        /// <summary>
        /// Writes a Start row for each recording marker and an End row only when it has an end
        /// time, so an open region yields a single row; rows follow list order, not time order.
        /// </summary>
        private void WriteRecordingMarkers(string storageDirPath, string prefix)
        {
            var regionFileName = LanguageStore.Instance.GetString("RegionMarkers", ResourcePrefixFilename);

            using (var writer = File.CreateText(Path.Combine(storageDirPath, prefix + regionFileName + ".csv")))
            {
                writer.WriteLine("{0}{1}{2}",
                    LanguageStore.Instance.GetString("Time", ResourcePrefixHeader), Separator,
                    LanguageStore.Instance.GetString("RecordingMarker", ResourcePrefixHeader));

                foreach (MarkerRecording regionMarker in measurement.RecordingMarkers)
                {
                    writer.WriteLine("{0}{1}Start {2}",
                        ConvertAbsoluteTimeToString(regionMarker.MarkerTime), Separator, regionMarker.Label);
                    if (regionMarker.HasEndTime)
                    {
                        writer.WriteLine("{0}{1}End {2}",
                            ConvertAbsoluteTimeToString(regionMarker.EndTime), Separator, regionMarker.Label);
                    }
                }
            }
        }

        /// <summary>
        /// In raw mode, writes one file per signal plus one combined trend table and one combined
        /// waveform table; otherwise writes fixed groups of derived signals, each group to its own
        /// file.
        /// </summary>
        private void WriteSignalContainers(string storageDirPath, string prefix)
        {
            string storageFilePath;
            int allSample = 0;
            // write trend and waveform export
            if (exportRaw)
            {
                // Collects trend signals that have data (LastValidSourceIndex above 0) and are not
                // in skipRaw; their sample counts are summed for progress.
                ExportSignalList trendList = new ExportSignalList();
                foreach (SignalContainer container in measurement.SignalContainers)
                {
                    foreach (Signal signal in container.ModelSignals)
                    {
                        // All over skipRaw is true only when the identifier matches none of the
                        // excluded ones.
                        if (skipRaw.All(s => s != signal.SignalIdentifier) &&
                            signal.LargeList.LastValidSourceIndex > 0 &&
                            signal.SignalType == ESignalType.Trend)
                        {
                            trendList.SignalList.Add(FindSignal(signal.SignalIdentifier));
                            allSample += signal.LargeList.LastValidSourceIndex;
                        }
                    }
                }
                // Same selection for waveform signals, added to the same sample total.
                ExportSignalList waveformList = new ExportSignalList();
                foreach (SignalContainer container in measurement.SignalContainers)
                {
                    foreach (Signal signal in container.ModelSignals)
                    {
                        if (skipRaw.All(s => s != signal.SignalIdentifier) &&
                            signal.LargeList.LastValidSourceIndex > 0 &&
                            signal.SignalType == ESignalType.Waveform)
                        {
                            waveformList.SignalList.Add(FindSignal(signal.SignalIdentifier));
                            allSample += signal.LargeList.LastValidSourceIndex;
                        }
                    }
                }
                // Each counted sample is written twice, once in its own file and once in a
                // combined table, so the total is doubled (100 / 50 is the integer 2). Example:
                // 3000 samples give 6000, which is 60 steps per percent.
                UpdateProgressInit(allSample * (100 / 50));

                // Category text shown while the per-signal files are written; each signal's
                // display name replaces it in turn.
                ExportProgress = LanguageStore.Instance.GetString("RawDataExport_Signal", ResourcePrefixSignalCategory);

                foreach (SignalContainer container in measurement.SignalContainers)
                {
                    foreach (Signal currentSignal in container.ModelSignals)
                    {
                        // Builds a one-signal list, so the file has only the Time column, that
                        // signal's column, and the Marker and Region columns.
                        ExportSignalList exportsignallist = new ExportSignalList();

                        var filename = currentSignal.ShortDisplayName;
                        ExportProgress = filename;
                        // Removes characters not allowed in file names from the display name; if
                        // two signals end up with the same cleaned name, they write to the same
                        // path and the later file replaces the earlier one.
                        Array.ForEach(Path.GetInvalidFileNameChars(), c =>
                            filename = filename.Replace(c.ToString(), string.Empty));
                        storageFilePath = Path.Combine(storageDirPath, prefix + filename + ".csv");

                        // FindSignal returns the first signal with this identifier, so the file
                        // content comes from that match even when currentSignal is a later signal
                        // sharing the identifier.
                        exportsignallist.SignalList.Add(FindSignal(currentSignal.SignalIdentifier));
                        // Signals in skipRaw are still looked up but never get their own file.
                        if (!exportsignallist.Done &&
                            skipRaw.All(s => s != currentSignal.SignalIdentifier))
                        {
                            WriteCsvContent(storageFilePath, exportsignallist);
                        }
                    }
                }
                //write trends
                string exportType = LanguageStore.Instance.GetString("RawDataExport_Trend", ResourcePrefixSignalCategory);
                storageFilePath = Path.Combine(storageDirPath, prefix + exportType + ".csv");
                ExportProgress = exportType;
                // The combined trend table uses the default snap of 100.
                WriteCsvContent(storageFilePath, trendList);

                //write waveforms
                exportType = LanguageStore.Instance.GetString("RawDataExport_Waveform", ResourcePrefixSignalCategory);
                ExportProgress = exportType;
                storageFilePath = Path.Combine(storageDirPath, prefix + exportType + ".csv");
                // Waveforms use a snap of 50, so samples share a row only when their timestamps
                // differ by less than 50; the header reports 50 / 10 = 5.
                WriteCsvContent(storageFilePath, waveformList, 50);
                // Cleared once both combined tables are written.
                ExportProgress = string.Empty;
            }
            else
            {
                // Normal export resets the counters with 0, which sets the per-percent step count
                // to 0 and keeps Percentage unchanged.
                UpdateProgressInit(0);
                string filename = LanguageStore.Instance.GetString("BasicNova", ResourcePrefixSignalCategory);
                storageFilePath = Path.Combine(storageDirPath, prefix + filename + ".csv");

                // FindSignal yields null for identifiers the measurement lacks; nulls stay in the
                // list but get no column, and a list holding only nulls writes no file.
                ExportSignalList exportsignallist = new ExportSignalList();

                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.Hr));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.SysReBAP));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.DiaReBAP));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.SVI));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.SV));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.CO));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.CI));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.Flow));

                WriteCsvContent(storageFilePath, exportsignallist);
                // Each further group follows the same pattern: a localized category name becomes
                // the file name, and a fixed signal set fills the columns.
                filename = LanguageStore.Instance.GetString("AdvancedHemodynamics", ResourcePrefixSignalCategory);
                storageFilePath = Path.Combine(storageDirPath, prefix + filename + ".csv");
                exportsignallist = new ExportSignalList();
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.TPR));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.TPRI));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.DpDtReBAP));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.SPTI));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.DPTI));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.DPTIPerSPTI));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.RPP));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.MapReBAP));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.LVET));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.ZAo));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.Cwk));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.RP));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.MaxAortaArea));

                WriteCsvContent(storageFilePath, exportsignallist);

                filename = LanguageStore.Instance.GetString("AT", ResourcePrefixSignalCategory);
                storageFilePath = Path.Combine(storageDirPath, prefix + filename + ".csv");
                exportsignallist = new ExportSignalList();
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.ULF));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.VLF));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.LF));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.LFNorm));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.HF));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.HFNorm));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.LF_HFRatio));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.PowerLaw));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.SDNN));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.SDANN));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.RMSDD));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.HRVI));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.PNN50));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.TP));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.BeatClassification));

                WriteCsvContent(storageFilePath, exportsignallist);

                filename = LanguageStore.Instance.GetString("ECG", ResourcePrefixSignalCategory);
                storageFilePath = Path.Combine(storageDirPath, prefix + filename + ".csv");
                exportsignallist = new ExportSignalList();
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.EcgII));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.EcgHRValue));

                WriteCsvContent(storageFilePath, exportsignallist);

                filename = LanguageStore.Instance.GetString("Respiration", ResourcePrefixSignalCategory);
                storageFilePath = Path.Combine(storageDirPath, prefix + filename + ".csv");
                exportsignallist = new ExportSignalList();
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.EcgRespRate));

                WriteCsvContent(storageFilePath, exportsignallist);

                filename = LanguageStore.Instance.GetString("SpO2", ResourcePrefixSignalCategory);
                storageFilePath = Path.Combine(storageDirPath, prefix + filename + ".csv");
                exportsignallist = new ExportSignalList();
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.SpO2));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.SpO2HR));

                WriteCsvContent(storageFilePath, exportsignallist);



                filename = LanguageStore.Instance.GetString("ArmCuff", ResourcePrefixSignalCategory);
                storageFilePath = Path.Combine(storageDirPath, prefix + filename + ".csv");
                exportsignallist = new ExportSignalList();
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.ArmCuffPressure));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.SysArmCuff));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.DiaArmCuff));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.MapArmCuff));

                WriteCsvContent(storageFilePath, exportsignallist);

                filename = LanguageStore.Instance.GetString("AnalogIn", ResourcePrefixSignalCategory);
                storageFilePath = Path.Combine(storageDirPath, prefix + filename + ".csv");
                exportsignallist = new ExportSignalList();
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.AnaIn1));
                exportsignallist.SignalList.Add(FindSignal(ESignalIdentifier.AnaIn2));

                WriteCsvContent(storageFilePath, exportsignallist);

            }
        }

        /// <summary>
        /// Only the CRT application adds an extra file; other application types write nothing here.
        /// </summary>
        private void WriteAppData(string storageDirPath, string prefix)
        {
            if (measurement.ActiveApplication.AppType == EApplication.CRT)
            {
                // The as-cast gives null when the active application is not an AppCrtProtocol, and
                // WriteAppCrtData then writes nothing.
                WriteAppCrtData(storageDirPath, prefix, measurement.ActiveApplication as AppCrtProtocol);
            }
        }

        /// <summary>
        /// Writes a sectioned text report: key = value lines for the patient, the fitted curve and
        /// its optimum, then semicolon tables of protocol steps and of per-beat systolic values.
        /// </summary>
        private void WriteAppCrtData(string storageDirPath, string prefix, AppCrtProtocol appCrt)
        {
            if (appCrt != null)
            {
                var crtFilename = LanguageStore.Instance.GetString("CRT", ResourcePrefixFilename);
                using (var writer = File.CreateText(Path.Combine(storageDirPath, prefix + crtFilename + ".csv")))
                {
                    //write patient data
                    writer.WriteLine("----- {0} -----", LanguageStore.Instance.GetString("PatientData", ResourcePrefixCrt));
                    // Patient lines use " = " instead of the separator, so this part is not column
                    // data.
                    writer.WriteLine("{0} = {1}", LanguageStore.Instance.GetString("Name", ResourcePrefixCrt), measurement.PatientData.FullName);
                    writer.WriteLine("{0} = {1}", LanguageStore.Instance.GetString("Identification", ResourcePrefixCrt), measurement.PatientData.Identification);
                    writer.WriteLine("{0} = {1}", LanguageStore.Instance.GetString("Physician", ResourcePrefixCrt), measurement.PatientData.Physician);
                    writer.WriteLine("{0} = {1}", LanguageStore.Instance.GetString("Remarks", ResourcePrefixCrt), measurement.PatientComments);
                    writer.WriteLine("{0} = {1}", LanguageStore.Instance.GetString("Gender", ResourcePrefixCrt), measurement.PatientData.Gender);
                    writer.WriteLine("{0} = {1}", LanguageStore.Instance.GetString("Age", ResourcePrefixCrt), measurement.PatientData.AgeInMonths);
                    writer.WriteLine("{0} = {1}", LanguageStore.Instance.GetString("Weight", ResourcePrefixCrt), measurement.PatientData.WeightInKg);
                    writer.WriteLine("{0} = {1}", LanguageStore.Instance.GetString("Height", ResourcePrefixCrt), measurement.PatientData.HeightInCm);
                    writer.WriteLine("{0} = {1}", LanguageStore.Instance.GetString("FlowCalibration", ResourcePrefixCrt), measurement.PatientData.FlowCalibrationFactor);
                    writer.WriteLine(String.Empty);

                    //write results
                    writer.WriteLine("----- {0} -----", LanguageStore.Instance.GetString("ProtocolResults", ResourcePrefixCrt));
                    writer.WriteLine("{0} (y={1}, x={2}): y = a*x^2 + b*x + c",
                        LanguageStore.Instance.GetString("Curve", ResourcePrefixCrt),
                        LanguageStore.Instance.GetString("Pressure", ResourcePrefixCrt),
                        LanguageStore.Instance.GetString("AVDelay", ResourcePrefixCrt));
                    // Coefficients are indexed by the power of x: index 2 is the x^2 term a, index
                    // 1 is b and index 0 is the constant c.
                    writer.WriteLine("a = {0}", appCrt.ProtocolResults.CurveFit.Coefficients[2]);
                    writer.WriteLine("b = {0}", appCrt.ProtocolResults.CurveFit.Coefficients[1]);
                    writer.WriteLine("c = {0}", appCrt.ProtocolResults.CurveFit.Coefficients[0]);
                    writer.WriteLine("{0}", LanguageStore.Instance.GetString("CurveOptimum", ResourcePrefixCrt));
                    writer.WriteLine("{0} = {1}", LanguageStore.Instance.GetString("AVDelay", ResourcePrefixCrt), appCrt.ProtocolResults.OptimalAVDelay);
                    writer.WriteLine("{0} = {1}", LanguageStore.Instance.GetString("Scatter", ResourcePrefixCrt), appCrt.ProtocolResults.Scatter);
                    writer.WriteLine("{0} = {1}", LanguageStore.Instance.GetString("Curvature", ResourcePrefixCrt), appCrt.ProtocolResults.Curvature);
                    writer.WriteLine("{0} = {1} - {2}", LanguageStore.Instance.GetString("ConfidenceInterval95", ResourcePrefixCrt), appCrt.ProtocolResults.ConfidenceInterval95Min, appCrt.ProtocolResults.ConfidenceInterval95Max);
                    writer.WriteLine(String.Empty);

                    //write steps
                    writer.WriteLine("----- " + "Step-results" + " -----");
                    // Placeholder {0} is the separator, so positional arguments start at {1}; the
                    // header and each step row use the same template, so both have seven columns.
                    writer.WriteLine("{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}", Separator,
                        LanguageStore.Instance.GetString("Time", ResourcePrefixCrt),
                        LanguageStore.Instance.GetString("StepNr", ResourcePrefixCrt),
                        LanguageStore.Instance.GetString("ReferenceAVDelay", ResourcePrefixCrt),
                        LanguageStore.Instance.GetString("TestAVDelay", ResourcePrefixCrt),
                        LanguageStore.Instance.GetString("SYSBefore", ResourcePrefixCrt),
                        LanguageStore.Instance.GetString("SYSAfter", ResourcePrefixCrt),
                        LanguageStore.Instance.GetString("SYSDiff", ResourcePrefixCrt));

                    // Step numbers run on across all step results instead of restarting for each
                    // result; the beat table below recounts them the same way, so both tables
                    // share the numbering.
                    int stepnr = 0;
                    foreach (ProtocolStepResult stepResult in appCrt.ProtocolResults.StepResults)
                    {
                        foreach (ProtocolStep stepDone in stepResult.StepsDone)
                        {
                            stepnr++;
                            writer.WriteLine("{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}", Separator,
                                ConvertAbsoluteTimeToString(stepDone.ChangeoverTimestamp),
                                stepnr, stepResult.ReferenceAvDelay, stepResult.ActualAvDelay,
                                stepDone.AveragePressureBeforeChangeover,
                                stepDone.AveragePressureAfterChangeover,
                                stepDone.PressureDifference);
                        }
                    }
                    writer.WriteLine(String.Empty);

                    //write samples result
                    writer.WriteLine("----- {0} -----",
                        LanguageStore.Instance.GetString("Beats", ResourcePrefixCrt));
                    writer.WriteLine("{1}{0}{2}{0}{3}", Separator,
                        LanguageStore.Instance.GetString("StepNr", ResourcePrefixCrt),
                        LanguageStore.Instance.GetString("BeatNr", ResourcePrefixCrt),
                        LanguageStore.Instance.GetString("SYS", ResourcePrefixCrt));

                    stepnr = 0;
                    foreach (ProtocolStepResult stepResult in appCrt.ProtocolResults.StepResults)
                    {
                        foreach (ProtocolStep stepDone in stepResult.StepsDone)
                        {
                            stepnr++;
                            var pre = stepDone.PressureSamplesBeforeChangeover;
                            // Beats before the changeover are numbered negatively up to -1: with 3
                            // samples, beatnr starts at -4 and is incremented to -3, -2 and -1
                            // before each write.
                            int beatnr = -pre.Count - 1;
                            foreach (ResultSample item in pre)
                            {
                                beatnr++;
                                writer.WriteLine("{1}{0}{2}{0}{3}", Separator, stepnr,
                                    beatnr, item.SYS);
                            }

                            var post = stepDone.PressureSamplesAfterChangeover;
                            // Beats after the changeover are numbered from 1, so no beat gets
                            // number 0.
                            beatnr = 0;
                            foreach (ResultSample item in post)
                            {
                                beatnr++;
                                writer.WriteLine("{1}{0}{2}{0}{3}", Separator, stepnr,
                                    beatnr, item.SYS);
                            }
                        }
                    }
                }
            }
        }

        #endregion Csv Export data private methods

        #region Csv Export signal data private methods

        /// <summary>
        /// Searches all containers in order and returns a new ExportSignal wrapping the first
        /// signal with the identifier, or null when none matches. Because each call makes a new
        /// wrapper, separate lists never share the object that Next() advances.
        /// </summary>
        private ExportSignal FindSignal(ESignalIdentifier signalIdentifier)
        {
            foreach (SignalContainer signalContainer in measurement.SignalContainers)
            {
                foreach (Signal signal in signalContainer.ModelSignals)
                {

                    if (signal.SignalIdentifier == signalIdentifier)
                    {
                        return new ExportSignal(signal);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the metadata block and the column header row; the signal columns skip null
        /// entries in the same order WriteCsvContent skips them, which keeps headers and values
        /// aligned.
        /// </summary>
        private string CreateCsvHeader(ExportSignalList signals, int snap)
        {
            StringBuilder headerBuffer = new StringBuilder();

            const string appHeadername = "NOVAScope";

            // Only the version entry keyed "NOVAScope" is written; without it, no version line
            // appears.
            foreach (KeyValuePair<string, string> pair in FactorySettings.Instance.VersionInformation)
            {
                if (pair.Key == appHeadername)
                {
                    headerBuffer.AppendFormat("{0} : {1}\r\n", pair.Key, pair.Value);
                }
            }

            DeviceIdentificationResults didResult = SettingsManager.Instance.GetSettingOnly<DeviceIdentificationResults>("DeviceIdentificationResult");

            headerBuffer.AppendFormat("{0} : {1}\r\n",
                LanguageStore.Instance.GetString("SerialNumber", ResourcePrefixHeader),
                didResult.SerialNumber);
            headerBuffer.AppendFormat("{0} : {1}\r\n",
                LanguageStore.Instance.GetString("HardwareConfig", ResourcePrefixHeader),
                didResult.LocalizedHardwareConfiguration);
            // The key passed here already includes the prefix. It prints snap / 10 with integer
            // division, so 100 gives 10 and 50 gives 5.
            headerBuffer.AppendLine(LanguageStore.Instance.GetFormattedString(ResourcePrefixHeader + ".Synchronized", snap / 10));

            // These twelve labels match, in order, the twelve values written on the next row.
            headerBuffer.AppendFormat("{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}{0}{8}{0}{9}{0}{10}{0}{11}{0}{12}",
                Separator,
                LanguageStore.Instance.GetString("Measurement", ResourcePrefixHeader),
                LanguageStore.Instance.GetString("Reference", ResourcePrefixHeader),
                LanguageStore.Instance.GetString("Age", ResourcePrefixHeader),
                LanguageStore.Instance.GetString("Height", ResourcePrefixHeader),
                LanguageStore.Instance.GetString("Weight", ResourcePrefixHeader),
                LanguageStore.Instance.GetString("Gender", ResourcePrefixHeader),
                LanguageStore.Instance.GetString("FlowCorrection", ResourcePrefixHeader),
                LanguageStore.Instance.GetString("Procedure", ResourcePrefixHeader),
                LanguageStore.Instance.GetString("Application", ResourcePrefixHeader),
                LanguageStore.Instance.GetString("MeasurementStart", ResourcePrefixHeader),
                LanguageStore.Instance.GetString("Patient", ResourcePrefixHeader),
                LanguageStore.Instance.GetString("Physician", ResourcePrefixHeader)
                );

            headerBuffer.AppendLine(String.Empty);
            // Only the measurement identifier is quoted; the start time uses the pattern
            // yyyy-MM-dd_HH:mm:ss.fff, with an underscore between date and time.
            headerBuffer.AppendFormat("\"{1}\"{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}{0}{8}{0}{9}{0}{10}{0}{11}{0}{12}",
                Separator,
                measurement.MeasurementIdentifier,
                measurement.PatientData.Identification,
                measurement.PatientData.Age,
                measurement.PatientData.HeightInCm,
                measurement.PatientData.WeightInKg,
                measurement.PatientData.Gender.ToString(),
                measurement.PatientData.FlowCalibrationFactor,
                measurement.PatientData.Procedure,
                measurement.ActiveApplication.AppType.ToString(),
                TimeConverter.AbsoluteTimeToDateTime(measurement.MeasurementBegin).ToString("yyyy-MM-dd_HH:mm:ss.fff"),
                measurement.PatientData.FullName,
                measurement.PatientData.Physician
                );

            headerBuffer.AppendLine(String.Empty);

            // A blank line separates the metadata from the column header; the returned string has
            // no final newline, and the caller's WriteLine adds it.
            headerBuffer.AppendLine(String.Empty);
            headerBuffer.AppendFormat("{0}{1}", LanguageStore.Instance.GetString("Time", ResourcePrefixHeader), Separator);

            foreach (ExportSignal currentSignal in signals.SignalList)
            {
                if (currentSignal != null)
                {
                    // Each column is named by ShortDisplayName followed by the units in
                    // parentheses: a name X with units Y gives "X(Y);".
                    headerBuffer.AppendFormat("{0}({1}){2}", currentSignal.Content.ShortDisplayName, currentSignal.Content.Units, Separator);
                }
            }
            // The Marker and Region columns always follow the signal columns, each ending with the
            // separator.
            headerBuffer.AppendFormat("{0}{1}", LanguageStore.Instance.GetString("Marker", ResourcePrefixHeader), Separator);

            headerBuffer.AppendFormat("{0}{1}", LanguageStore.Instance.GetString("Region", ResourcePrefixHeader), Separator);

            return headerBuffer.ToString();
        }

        /// <summary>
        /// Merges the list's signals into rows. Each pass takes the timestamp of the signal chosen
        /// by SetNextSignal as the row time, writes every signal whose current sample lies within
        /// snap of it and advances those, then appends the user marker labels and the region text.
        /// </summary>
        private void WriteCsvContent(string storageFilePath, ExportSignalList exportsignallist, int snap = 100)
        {
            // An empty list, or one holding only nulls, returns before any file is created.
            if (exportsignallist.SignalList.Count == 0)
                return;

            bool datalist_is_empty = true;
            foreach (ExportSignal signal in exportsignallist.SignalList)        // normal export may create an empty signal list, return directly without file in case of empty list
            {
                if (signal != null)
                {
                    datalist_is_empty = false;
                    break;
                }
            }

            if (datalist_is_empty)
                return;

            // get event markers
            IList<MarkerRecording> recordingMarkers = measurement.RecordingMarkers;
            IList<Marker> userMarkers = measurement.UserMarkers;

            // Cursor into UserMarkers. The list is walked once in index order as rows progress, so
            // labels reach the matching rows only when the list is in time order.
            int nxtUserMarkerIdx = 0;           // index of the next user event
            // Placeholder used when the list is empty or its first entry is not a MarkerUser.
            MarkerUser nxtUserMarker = new MarkerUser();    // convenient object
            if (nxtUserMarkerIdx < userMarkers.Count)
                nxtUserMarker = userMarkers[nxtUserMarkerIdx] as MarkerUser ?? nxtUserMarker;

            // Number of recording regions open at the current row; it starts at 0 for every file.
            int recordingMarkerStatus = 0;
            double? nextStartTimeRecordingMarker = null;
            double? nextEndTimeRecordingMarker = null;

            // The first list entry gives the first start, and the first pending end is the
            // earliest EndTime after it. If no end lies after that start, the end stays null and
            // the Region column stays empty for the whole file.
            if (recordingMarkers.Count > 0)
            {
                var firstMarker = recordingMarkers[0];
                nextStartTimeRecordingMarker = firstMarker.MarkerTime;
                if (recordingMarkers.Any(x => x.EndTime > nextStartTimeRecordingMarker))
                    nextEndTimeRecordingMarker = recordingMarkers.Where(x => x.EndTime > nextStartTimeRecordingMarker).Min(m => m.EndTime);
            }

            // Overwrites any existing file, writing UTF-8 through a large buffer of 65536 * 10.
            using (var fileStream = new StreamWriter(storageFilePath, false, System.Text.Encoding.UTF8, 65536 * 10))
            {
                StringBuilder writeBuffer = new StringBuilder();
                writeBuffer.Clear();
                var culture = CultureInfo.InvariantCulture;
                //Write signal names

                string theHeader = CreateCsvHeader(exportsignallist, snap);

                fileStream.WriteLine(theHeader);

                exportsignallist.Reset();

                while (!exportsignallist.Done)
                {
                    exportsignallist.SetNextSignal();
                    // A null selection or a timestamp of 0 gives minValue 0, and such a pass
                    // writes no row.
                    double minValue = exportsignallist.Signal?.TimeStamp ?? 0;

                    if (exportsignallist.Signal?.Done == false && minValue != 0)
                    {
                        var sampleTimeAsString = ConvertAbsoluteTimeToString(minValue);
                        writeBuffer.AppendFormat(sampleTimeAsString, Separator);
                        writeBuffer.Append(Separator);

                        foreach (ExportSignal signal in exportsignallist.SignalList)
                        {
                            if (signal != null)
                            {
                                // Snap rule: with row time 1000 and snap 100, a signal at 1080 is
                                // written and advanced, while one at 1120 leaves an empty cell and
                                // waits for a later row.
                                if (Math.Abs(signal.TimeStamp - minValue) < snap)
                                {
                                    double currentSample = signal.SampleValue;
                                    // A NaN sample leaves the cell empty but is still counted and
                                    // advanced.
                                    if (!double.IsNaN(currentSample))
                                    {
                                        // Both modes use the signal's own format string, each with
                                        // invariant culture, so decimals use a dot whatever the
                                        // system settings.
                                        if (exportRaw)
                                        {
                                            writeBuffer.AppendFormat(culture, "{0:" + signal.Content.ExportRawValueFormat + "}", currentSample);
                                        }
                                        else
                                        {
                                            writeBuffer.AppendFormat(culture, "{0:" + signal.Content.ExportValueFormat + "}", currentSample);
                                        }
                                    }
                                    UpdateProgress(1);
                                    signal.Next();
                                }
                                // The separator is written for every non-null signal, so an empty
                                // cell still keeps the columns aligned.
                                writeBuffer.Append(Separator);
                            }
                        }

                        //append markers
                        if (nxtUserMarkerIdx < userMarkers.Count)
                        {
                            bool separator = false;
                            // Writes every pending user marker whose time is at or before the row
                            // time, quoted and joined by ", ", so markers earlier than the first
                            // row all land on that row. An entry that is not a MarkerUser sets
                            // nxtUserMarker to null and stops any further labels.
                            while (nxtUserMarker != null && nxtUserMarker.MarkerTime <= minValue && nxtUserMarkerIdx < userMarkers.Count)
                            {
                                if (separator)
                                {
                                    writeBuffer.Append(", ");
                                }

                                writeBuffer.Append("\"" + nxtUserMarker.Label + "\"");
                                //next marker
                                nxtUserMarkerIdx++;
                                if (nxtUserMarkerIdx < userMarkers.Count)
                                {
                                    separator = true;
                                    nxtUserMarker = userMarkers[nxtUserMarkerIdx] as MarkerUser;
                                }
                            }
                        }

                        writeBuffer.Append(Separator);
                        //
                        // check if a new recording marker is reached
                        //
                        if (nextEndTimeRecordingMarker != null)
                        {
                            // At most one region event is written per row, and a start is checked
                            // before an end, so an end that falls on the same row as a start
                            // appears on a later row.
                            if (nextStartTimeRecordingMarker <= minValue)
                            {
                                // Nesting example: A from 10 to 50 and B from 20 to 30 give "|A
                                // Start" at 10, "||B Start" at 20, "|^ B End" at 30 and "^ A End"
                                // at 50, with "|" on the rows between them.
                                recordingMarkerStatus++;
                                regionActiveString = new string('|', recordingMarkerStatus);
                                var startMarker = recordingMarkers.FirstOrDefault(x => x.MarkerTime == nextStartTimeRecordingMarker)?.Label ?? String.Empty;
                                writeBuffer.Append(regionActiveString + startMarker + " Start");

                                // The next start is the smallest MarkerTime above the current one,
                                // so markers sharing a start time produce a single Start entry
                                // labelled with the first match; double.MaxValue means no start
                                // remains.
                                if (recordingMarkers.Any(x => x.MarkerTime > nextStartTimeRecordingMarker))
                                {
                                    nextStartTimeRecordingMarker = recordingMarkers.Where(x => x.MarkerTime > nextStartTimeRecordingMarker).Min(x => x.MarkerTime);
                                }
                                else
                                {
                                    nextStartTimeRecordingMarker = double.MaxValue;
                                }
                            }
                            else if (nextEndTimeRecordingMarker <= minValue)
                            {
                                recordingMarkerStatus--;
                                regionActiveString = new string('|', recordingMarkerStatus);
                                var endMarker = recordingMarkers.FirstOrDefault(x => x.EndTime == nextEndTimeRecordingMarker)?.Label ?? String.Empty;
                                writeBuffer.Append(regionActiveString + "^ " + endMarker + " End");
                                // When no later end exists, the end becomes null, which turns off
                                // the whole region block for the remaining rows.
                                if (recordingMarkers.Any(x => x.EndTime > nextEndTimeRecordingMarker))
                                {
                                    nextEndTimeRecordingMarker = recordingMarkers.Where(x => x.EndTime > nextEndTimeRecordingMarker).Min(m => m.EndTime);
                                }
                                else
                                {
                                    nextEndTimeRecordingMarker = null;
                                }
                            }
                            else
                            {
                                if (recordingMarkerStatus > 0)     // no start/end, but active?
                                    writeBuffer.Append(regionActiveString);     // print them as well
                            }
                        }

                        // Each row ends with a separator after the Region column, matching the
                        // header's trailing separator.
                        writeBuffer.AppendLine(";");

                        // write buffer to file on condition
                        UpdateProgress(0);
                        // Writes the buffer to the stream once it passes 100000 characters, which
                        // keeps memory bounded on long exports.
                        if (writeBuffer.Length > 100000)
                        {
                            fileStream.Write(writeBuffer.ToString());
                            writeBuffer.Clear();
                        }
                    }
                }

                //write export content
                if (writeBuffer.Length > 0)
                {
                    // Writes whatever remains after the last periodic write.
                    fileStream.Write(writeBuffer.ToString());

                    writeBuffer.Clear();
                }
                fileStream.Flush();
            }
        }

        #endregion Csv Export signal data private methods

        #region ProgressHelper

        /// <summary>
        /// Sets the steps per percent as maxCount / 100 with integer division: 6000 gives 60, while
        /// any total below 100 gives 0, and then no percentage updates happen.
        /// </summary>
        private void UpdateProgressInit(int maxCount)
        {
            maxCount100 = maxCount / 100; // calculate when to increment % completion value sent to rest of software
            actualProgress = 0; // used to check if % has increased yet
            countProgress = 0; // total number of lines calculated so far.
        }

        /// <summary>
        /// Adds the increment to the running count; only zero-increment calls, one per row,
        /// recompute the whole percentage. Example with 60 steps per percent: at count 125, 125 /
        /// 60 = 2 differs from the stored 1, so Percentage is set to 1 and the stored value becomes
        /// 2.
        /// </summary>
        private void UpdateProgress(int countProgressIncrement = 1)
        {
            countProgress += countProgressIncrement;
            if (countProgressIncrement == 0 && maxCount100 > 0 && (countProgress / maxCount100) != actualProgress)
            {
                Percentage = actualProgress;
                actualProgress = countProgress / maxCount100;
            }
        }

        #endregion ProgressHelper

        /// <summary>
        /// Converts an absolute timestamp to relative time through the measurement's converter,
        /// then to total seconds in the instance format with invariant culture: 12.5 seconds gives
        /// "12.5000" in raw mode and "12.500" otherwise.
        /// </summary>
        private string ConvertAbsoluteTimeToString(double time)
        {
            var rel = measurement.TimeConverter.AbsoluteTimeToRelativeTime(time);
            var timespan = TimeConverter.RelativeTimeToTimeSpan(rel);

            return timespan.TotalSeconds.ToString(format, CultureInfo.InvariantCulture);
        }
    }
}
