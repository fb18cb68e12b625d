/*
 * Wraps one signal: its samples are kept in a large list, its alarm levels, visibility and
 * metadata come from factory settings, and data moves between the list and hardware. A hardware
 * signal is built from an IHwSignal and runs Init. Init finds the settings node by identifier,
 * copies metadata, then applies alarm levels, visibility and the last-sample averaging count. At
 * runtime UpdateDataFromHardware drains the input buffer into the list. UpdateDataToHardware
 * forwards list samples not yet sent to every registered output, tracking progress in
 * previousIndex.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Model.Exceptions;
using Jalmetor.NovaScope.Model.LargeList;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.Helpers;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.Model
{
    public class Signal : MetaSignal
    {
        /// <summary>
        /// Number of trailing samples the list averages for waveform signals; other signal types
        /// use 1.
        /// </summary>
        private const int WaveformNrOfSamplesToAverage = 8;
        private readonly List<AlarmLevel> alarmLevels = new List<AlarmLevel>();
        private readonly Collection<IHwSignal> outputHwSignals = new Collection<IHwSignal>();
        private ILargeListRandom largeList;
        /// <summary>
        /// Last source index pushed to the outputs; starting at -1 makes the first push begin at
        /// index 0.
        /// </summary>
        private int previousIndex = -1;

        public Signal()
        {
            // Init is not called here; with an Unknown source type it would throw.
            SourceType = ESourceType.Unknown;
            largeList = null;
        }

        public Signal(IHwSignal hwSignal, ILargeListRandom largeList, XElement settings = null, int identifierBase = 0)
        {
            
            // HwSignal must be set before Init, which throws without it and copies its metadata.
            // Buffered hardware data is cleared only after Init succeeds.
            HwSignal = hwSignal;
            this.largeList = largeList;
            SignalIdentifier = hwSignal.SignalIdentifier;
            SourceType = ESourceType.Hardware;
            Init(settings, identifierBase);
            HwSignal.ClearSignalData();
            
        }


        public Signal(LargeListContainer llc, int resolution, double minValue, double maxValue, string dataPath)
        {
            Resolution = resolution;
            MinValue = minValue;
            MaxValue = maxValue;

            // Resolutions up to 16 bits get the 16-bit list and larger ones the 32-bit list. This
            // constructor does not run Init, so no settings are read.
            if (resolution <= 16)
            {
                largeList = new LargeListRandDouble16(llc, minValue, maxValue, dataPath);
            }
            else
            {
                largeList = new LargeListRandDouble32(llc, minValue, maxValue, dataPath);
            }
        }

        public ESignalIdentifier SignalIdentifier { get; set; }

        public int Averaging { get; set; }

        public IHwSignal HwSignal { get; }

        public ILargeListRandom LargeList
        {
            get => largeList;
            set
            {
                // Null is ignored, so a list can be replaced through this setter but not removed.
                if (value != null)
                {
                    largeList = value;
                }
            }
        }


        /// <summary>
        /// Null when the list does not implement ILargeListDouble.
        /// </summary>
        public ILargeListDouble AsILargeListDouble => largeList as ILargeListDouble;


        public ESignalVisibility Visibility { get; set; }


        /// <summary>
        /// Each read wraps the live list in a new read-only view, so later SetAlarm calls show
        /// through it.
        /// </summary>
        public ReadOnlyCollection<AlarmLevel> AlarmLevels => new ReadOnlyCollection<AlarmLevel>(alarmLevels);


        internal virtual void Activate()
        {
        }


        protected void Init()
        {
            Init(null, 0);
        }

        /// <summary>
        ///     Initializes the signal from the factory settings.
        /// </summary>
        /// <param name="settingsRoot">The settings for the signal</param>
        /// <param name="identifierBase">The identifier base (e.g. SignalIdentifier.ECGVxyCompoundsStart)</param>
        private void Init(XElement settingsRoot, int identifierBase)
        {
            // Without given settings, the factory signal settings are used.
            settingsRoot = settingsRoot ?? FactorySettings.Instance.SignalFactorySettings;
            XElement settings;
            switch (SourceType)
            {
                case ESourceType.Hardware:
                case ESourceType.HardwarePlugin:
                    // A node matches when its parsed Id equals the identifier minus the base; for
                    // example, an identifier value of 0x105 with base 0x100 matches a node whose
                    // Id parses to 5. A missing root or node leaves settings null, which is
                    // reported after the switch.
                    settings = settingsRoot
                        ?.Descendants("Signal")
                        .Where(signal => signal.Attribute("Id").ParseHexNumber(0) == (int)SignalIdentifier - identifierBase)
                        .FirstOrDefault();
                    if (HwSignal == null)
                    {
                        throw new ModelException("Cannot initialize signal, missing HwSignal!");
                    }

                    // Hardware metadata comes from the hardware signal, not from the settings
                    // node.
                    CopyMetadata(HwSignal as MetaSignal);
                    break;

                case ESourceType.Algorithm:
                    settings = settingsRoot
                        ?.Descendants("Algorithm")
                        .Where(signal => signal.Attribute("Id").ParseHexNumber(0) == (int)SignalIdentifier - identifierBase)
                        .FirstOrDefault();
                    if (settings == null)
                    {
                        throw new ModelException("Cannot initialize signal, missing FactorySettings!");

                    }

                    ParseMetadata(settings);
                    break;

                case ESourceType.Unknown:
                default:
                    throw new ModelException(
                        $"Dont know how to initialize signal for SourceType '{SourceType}'");
            }

            {
                // Hardware signals without a settings node fail here, after their metadata has
                // already been copied.
                if (settings == null)
                {
                    throw new ModelException("Cannot initialize signal, missing FactorySettings!");
                }

                ParseAlarmLevels(settings);
                ParseVisibility(settings);

                // This must follow the metadata step, because SignalType is set there.
                if (AsILargeListDouble != null)
                {
                    if (SignalType == ESignalType.Waveform)
                    {
                        AsILargeListDouble.LastSampleAverageCount = WaveformNrOfSamplesToAverage;
                    }
                    else
                    {
                        AsILargeListDouble.LastSampleAverageCount = 1;
                    }
                }
            }
        }


        private void ParseAlarmLevels(XElement settings)
        {
            var alarmLevelsSettings = settings.Element("AlarmLevels");
            if (alarmLevelsSettings != null)
            {
                // Existing levels are cleared only when an AlarmLevels element exists; otherwise
                // they stay. Each entry goes through SetAlarm, so invalid levels are dropped and a
                // later level replaces an earlier one of the same priority.
                alarmLevels.Clear();

                foreach (var alarmLevelSettings in alarmLevelsSettings.Elements("AlarmLevel"))
                {
                    var level = AlarmLevel.ParseSettingsNode(alarmLevelSettings);
                    SetAlarm(level);
                }
            }
        }


        /// <summary>
        ///     Overwrite default values with values from the settings node.
        /// </summary>
        /// <param name="settings">Node of the settings which are to be merged with the default values</param>
        private void ParseVisibility(XElement settings)
        {
            var settingsVisibility = settings.Element("Visibility");
            if (settingsVisibility != null)
            {
                // Visibility changes only when the element exists, with None passed as the
                // fallback.
                Visibility = settingsVisibility.ParseEnum(ESignalVisibility.None);
            }
        }


        public void AddOutput(IHwSignal output)
        {
            // Removing first keeps one output per SignalIdentifier. An output with the same
            // identifier, even this same object, has its data cleared before the add.
            RemoveOutput(output);

            outputHwSignals.Add(output);
        }

        public void RemoveOutput(IHwSignal output)
        {
            var existingOutput = outputHwSignals.FirstOrDefault(o => o.SignalIdentifier == output.SignalIdentifier);
            if (existingOutput != null)
            {
                outputHwSignals.Remove(existingOutput);
                existingOutput.ClearSignalData();
            }
        }


        public long BytesPerTimeSpan(TimeSpan timeSpan)
        {
            // Without a list each sample is estimated at 6 bytes; for example, 500 samples per
            // second over 10 s gives 500 × 10 × 6 = 30000 bytes.
            var bytesPerSample = 6;
            if (LargeList != null)
            {
                // profile data size is the element data plus the index data
                bytesPerSample = LargeList.InternalDataSize + LargeList.XAxis.InternalDataSize;
            }

            return (long)(SampleRate * timeSpan.TotalSeconds * bytesPerSample);
        }

        #region Data read and writes

        /// <summary>
        ///     Pop the new hardware signal data from the IO hardware and add the samples to the large list.
        /// </summary>
        public void UpdateDataFromHardware()
        {
            if (HwSignal == null || largeList == null)
            {
                return;
            }

            // Samples are appended in the order they are returned.
            var data = HwSignal.PopAllSignalData();
            foreach (var sample in data)
            {
                largeList.AddSourceSample(sample.X, sample.Y);
            }
        }


        public void UpdateDataToHardware()
        {
            // previousIndex does not advance while there are no outputs, so samples gathered
            // meanwhile are sent once an output is added.
            if (outputHwSignals.Count == 0)
                return;

            // The X axis must provide unit values, which become the timestamps of the pushed
            // samples.
            if (largeList == null || largeList.XAxis.SourceDataCount == 0 || largeList.XAxis is not ILargeListUnits xAxisUnits)
                return;

            var latestIndex = largeList.LastValidSourceIndex;
            
            // For example, with previousIndex 9 and latest index 12, samples 10, 11 and 12 go to
            // every output, and previousIndex then becomes 12.
            for (var index = previousIndex + 1; index <= latestIndex; index++)
            {
                var timestamp = xAxisUnits.GetSourceValue(index);
                foreach (var hwSignal in outputHwSignals)
                {
                    hwSignal.PushScaledSignalData(new Point(timestamp, (double)largeList.GetSourceValue(index)));
                }

            }

            previousIndex = latestIndex;
        }

        #endregion

        #region Alarm limits

        public void SetAlarm(AlarmLevel alarmLevel)
        {
            // Levels with None priority or an empty bound range are logged and dropped.
            if (alarmLevel.Priority == EAlarmPriority.None || alarmLevel.LowerBound.Equals(alarmLevel.UpperBound))
            {
                Logger.Error(CultureInfo.InvariantCulture,
                    "Signal: '{0}' ignoring invalid alarm level => '{1}'", ShortName, alarmLevel);
                return;
            }

            // Any level with the new level's priority is removed first, so each priority keeps one
            // entry.
            AlarmLevel? matchedAlarm = alarmLevels.Find(lvl => lvl.Priority == alarmLevel.Priority);

            if (matchedAlarm.HasValue)
            {
                alarmLevels.Remove(matchedAlarm.Value);
            }

            alarmLevels.Add(alarmLevel);
            alarmLevels.Sort(); // from low to high priority
        }

        #endregion
    }
}
