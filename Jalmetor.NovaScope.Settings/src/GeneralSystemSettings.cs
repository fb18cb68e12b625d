/*
 * Holds a set of general system values (timer intervals, UI update timing, recording limits, debug
 * switches, heart-rate and generated-signal options, and analog calibration tolerances) as one
 * named settings object, and round-trips them through XML. Every setter, and ParseSettingsNode as
 * a whole, first calls the inherited CheckEditable and drops the write without error when it
 * returns false. CreateSettingsNode writes the values under an element named after Name, and
 * ParseSettingsNode reads that same layout back using the shared private name constants. CopyFrom
 * and the copy constructor duplicate the raw backing fields. Several debug flags are combined on
 * read with the DeviceIdentificationResult setting from SettingsManager, so their getters can
 * differ from what was stored.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Threading;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Settings.SettingsFiles;

namespace Jalmetor.NovaScope.Settings
{
    public class GeneralSystemSettings : SettingsBase, ISettings
    {
        /// <summary>
        /// The initializers below are the values a freshly constructed instance reports until
        /// ParseSettingsNode or CopyFrom runs. Most of them reappear as the literal fallbacks
        /// passed to the Parse calls in ParseSettingsNode, so a change to a default usually has to
        /// be made in both places.
        /// </summary>
        private bool addHardwareMarkers;
        private bool alwaysCalibrateHCU;
        private EArmCuffStartPressure armCuffStartPressure = EArmCuffStartPressure.StartPressure180;
        private bool calcHrUseBestSource = true;
        private bool calcHrUseHrModelflow;
        private bool enableWatchdog = true;
        private bool generateConstant;
        private bool generateBlock = true;
        private bool generateSine;
        private int genSignalOutputFrequency = 200;
        private int genSignalPeriod = 2500;
        private int hardwareDetectionTimeout = 15;
        private int hwCommunicationMsec = 100;
        private int intervalHighMsec = 100;
        private int intervalLowMsec = 60000;
        private int intervalMediumMsec = 500;
        private bool noLicenseCheck;
        private bool showExit;
        private bool testMode;
        /// <summary>
        /// Each max-error field starts from a named constant, and ParseSettingsNode passes the same
        /// constant as its fallback, so the two cannot drift apart. Declaring the constant after
        /// the field that uses it is legal because C# constants do not depend on declaration order.
        /// </summary>
        private double maxErrorInputNineVolt = maxErrorInputNineVoltDefaultValue;
        private const double maxErrorInputNineVoltDefaultValue = 0.00925;
        private double maxErrorInputZeroVolt = maxErrorInputZeroVoltDefaultValue;
        private const double maxErrorInputZeroVoltDefaultValue = 0.005;
        private double maxErrorOutputFourVolt = maxErrorOutputFourVoltDefaultValue;
        private const double maxErrorOutputFourVoltDefaultValue = 0.04;
        private double maxErrorOutputZeroVolt = maxErrorOutputZeroVoltDefaultValue;
        private const double maxErrorOutputZeroVoltDefaultValue = 0.02;
        private int maxRecordingTimeFingerMinutes = 240;
        private int maxRecordingTimeHours = 48;
        /// <summary>
        /// Starts at the enum's default value. The ModelFlowInputSignal getter falls back to the id
        /// only when this field equals Undefined, and this field is never written to XML.
        /// </summary>
        private ESignalIdentifier modelFlowInputSignal;
        /// <summary>
        /// This id is the value that is persisted. CreateSettingsNode writes it as a hex string,
        /// and ParseSettingsNode reads it back into this field.
        /// </summary>
        private ESignalIdentifier modelFlowInputSignalId = ESignalIdentifier.FinAP;
        private int powerDownMsec = 2000;
        private bool shutdownDeviceOnClose = true;
        private int stateRecoveryMaxTimeSec = 90;
        private int stateRecoveryWaitTimeMsec = 2500;
        private int uiUpdateIntervalMsec = 500;
        private DispatcherPriority uiUpdatePriority = DispatcherPriority.Background;
        private bool updateEmbeddedSw = true;
        private bool updateNibpmFirmware = true;
        private int watchdogMsec = 2000;
 
        /// <summary>
        /// Leaves every value at its field initializer. Nothing is loaded from storage until
        /// ParseSettingsNode or CopyFrom is called.
        /// </summary>
        public GeneralSystemSettings(string name, ESettingsType settingType, bool profileSpecific, Collection<EApplication> supportedApps) :
            base(name, settingType, profileSpecific, supportedApps)
        {
        }

        /// <summary>
        /// The base receives the other instance's name, type, profile flag and applications, then
        /// CopyFrom copies the values. A null argument throws NullReferenceException while reading
        /// other.Name, before CopyFrom runs.
        /// </summary>
        public GeneralSystemSettings(GeneralSystemSettings other) : base(other.Name, other.SettingType,
            other.IsProfileSpecific, other.SupportedApplications)
        {
            CopyFrom(other);
        }

        /// <summary>
        /// Computed on every read from MaxRecordingTimeHours, so it follows the clamp applied in
        /// ParseSettingsNode. For example, the default of 48 gives a TimeSpan of two days.
        /// </summary>
        public TimeSpan MaxRecordingTime
        {
            [ExcludeFromCodeCoverage]
            get { return TimeSpan.FromHours(MaxRecordingTimeHours); }
        }

        /// <summary>
        /// Computed on every read. For example, the default of 240 minutes gives four hours.
        /// </summary>
        public TimeSpan MaxRecordingTimeFinger
        {
            [ExcludeFromCodeCoverage]
            get { return TimeSpan.FromMinutes(MaxRecordingTimeFingerMinutes); }
        }

        public int IntervalHighMsec
        {
            get { return intervalHighMsec; }
            set
            {
                // CheckEditable decides whether the write happens. When it returns false, the new
                // value is silently ignored and the getter keeps returning the old one. Every
                // setter in this class follows the same pattern.
                if(CheckEditable())
                {
                    intervalHighMsec = value;
                }
            }
        }

        public int IntervalMediumMsec
        {
            get { return intervalMediumMsec; }
            set
            {
                if(CheckEditable())
                {
                    intervalMediumMsec = value;
                }
            }
        }

        public int IntervalLowMsec
        {
            get { return intervalLowMsec; }
            set
            {
                if(CheckEditable())
                {
                    intervalLowMsec = value;
                }
            }
        }

        public int HwCommunicationMsec
        {
            get { return hwCommunicationMsec; }
            set
            {
                if(CheckEditable())
                {
                    hwCommunicationMsec = value;
                }
            }
        }

        public int WatchdogMsec
        {
            get { return watchdogMsec; }
            set
            {
                if(CheckEditable())
                {
                    watchdogMsec = value;
                }
            }
        }

        public int PowerDownMsec
        {
            get { return powerDownMsec; }
            set
            {
                if(CheckEditable())
                {
                    powerDownMsec = value;
                }
            }
        }

        public int FrameRateHz
        {
            // Converts the interval to a rate with rounding. For example, 100 ms gives 10, and 60
            // ms gives 1000/60 = 16.67, which rounds to 17.
            get { return (int)System.Math.Round(1000 / (double)IntervalHighMsec); }
            // Uses integer division, so the stored interval is truncated. For example, 30 Hz
            // stores 33 ms, which reads back as round(30.3) = 30. A value of 0 throws
            // DivideByZeroException. The write goes through IntervalHighMsec, so CheckEditable
            // still applies.
            set { IntervalHighMsec = (1000 / value); }
        }

        public int UiUpdateIntervalMsec
        {
            get { return uiUpdateIntervalMsec; }
            set
            {
                if(CheckEditable())
                {
                    uiUpdateIntervalMsec = value;
                }
            }
        }

        public DispatcherPriority UiUpdatePriority
        {
            get { return uiUpdatePriority; }
            set
            {
                if(CheckEditable())
                {
                    uiUpdatePriority = value;
                }
            }
        }

        public EArmCuffStartPressure ArmCuffStartPressure
        {
            get { return armCuffStartPressure; }
            set
            {
                if(CheckEditable())
                {
                    armCuffStartPressure = value;
                }
            }
        }

        public ESignalIdentifier ModelFlowInputSignal
        {
            get
            {
                // Undefined acts as "not set yet". The first read falls back to the persisted
                // ModelFlowInputSignalId and caches it, so later changes to the id do not reach
                // this property.
                if(modelFlowInputSignal == ESignalIdentifier.Undefined)
                {
                    modelFlowInputSignal = ModelFlowInputSignalId;
                }
                return modelFlowInputSignal;
            }
            set { if(CheckEditable()) modelFlowInputSignal = value; }
        }

        /// <summary>
        /// Private, so only ParseSettingsNode writes it from outside the accessors.
        /// CreateSettingsNode and the ModelFlowInputSignal fallback read it.
        /// </summary>
        private ESignalIdentifier ModelFlowInputSignalId
        {
            get { return modelFlowInputSignalId; }
            set
            {
                if(CheckEditable()) modelFlowInputSignalId = value;
            }
        }

        /// <summary>
        /// The setter does not range-check. The 8 to 59 clamp exists only in ParseSettingsNode, so
        /// a value assigned here is kept as given.
        /// </summary>
        public int MaxRecordingTimeHours
        {
            get { return maxRecordingTimeHours; }
            set
            {
                if (CheckEditable())
                {
                    maxRecordingTimeHours = value;
                }
            }
        }

        public int MaxRecordingTimeFingerMinutes
        {
            get { return maxRecordingTimeFingerMinutes; }
            set
            {
                if (CheckEditable())
                {
                    maxRecordingTimeFingerMinutes = value;
                }
            }
        }

        public bool AddHardwareMarkers
        {
            get { return addHardwareMarkers; }
            set
            {
                if(CheckEditable())
                {
                    addHardwareMarkers = value;
                }
            }
        }

        // On PC this is always true
        public bool ShowExit
        {
            get
            {
                // The lookup runs on every read, with no caching. The returned object is
                // dereferenced directly, so the DeviceIdentificationResult setting must be
                // obtainable whenever this getter is called, including during CreateSettingsNode.
                DeviceIdentificationResults deviceIdentification =
                    SettingsManager.Instance.GetSettingOnly<DeviceIdentificationResults>("DeviceIdentificationResult");
                // OR combination: on a PC the result is true no matter what is stored; elsewhere
                // the stored showExit value decides.
                return deviceIdentification.IsRunningOnPc || showExit;
            }
            set
            {
                if(CheckEditable())
                {
                    showExit = value;
                }
            }
        }

        public bool TestMode
        {
            get { return testMode; }
            set
            {
                if(CheckEditable())
                {
                    testMode = value;
                }
            }
        }

        // On PC this is always false
        public bool EnableWatchdog
        {
            get
            {
                DeviceIdentificationResults deviceIdentification =
                    SettingsManager.Instance.GetSettingOnly<DeviceIdentificationResults>("DeviceIdentificationResult");
                // AND combination: on a PC the result is always false; elsewhere the stored
                // enableWatchdog value decides. The setter still records the raw value, so setting
                // true on a PC reads back as false.
                return !deviceIdentification.IsRunningOnPc && enableWatchdog;
            }
            set
            {
                if(CheckEditable())
                {
                    // Stores the raw flag only. The device check is applied on read, so the stored
                    // value stays intact and CopyFrom carries it across unchanged.
                    enableWatchdog = value;
                }
            }
        }

        // On PC this is always false
        public bool UpdateEmbeddedSw
        {
            get
            {
                DeviceIdentificationResults deviceIdentification =
                    SettingsManager.Instance.GetSettingOnly<DeviceIdentificationResults>("DeviceIdentificationResult");
                // Same AND rule as EnableWatchdog, this time with updateEmbeddedSw. The stored
                // flag takes effect only when not running on a PC.
                return !deviceIdentification.IsRunningOnPc && updateEmbeddedSw;
            }
            set
            {
                if (CheckEditable())
                {
                    updateEmbeddedSw = value;
                }
            }
        }

        // On PC this is always false
        public bool UpdateNibpmFirmware
        {
            get
            {
                DeviceIdentificationResults deviceIdentification =
                    SettingsManager.Instance.GetSettingOnly<DeviceIdentificationResults>("DeviceIdentificationResult");
                // Same AND rule applied to updateNibpmFirmware, with one SettingsManager lookup
                // per read.
                return !deviceIdentification.IsRunningOnPc && updateNibpmFirmware;
            }
            set
            {
                if (CheckEditable())
                {
                    updateNibpmFirmware = value;
                }
            }
        }

        // On PC this is always false
        public bool ShutdownDeviceOnClose
        {
            get
            {
                DeviceIdentificationResults deviceIdentification =
                    SettingsManager.Instance.GetSettingOnly<DeviceIdentificationResults>("DeviceIdentificationResult");
                // Same AND rule applied to shutdownDeviceOnClose. The field initializer of true
                // therefore reads as false on a PC.
                return !deviceIdentification.IsRunningOnPc && shutdownDeviceOnClose;
            }
            set
            {
                if(CheckEditable())
                {
                    shutdownDeviceOnClose = value;
                }
            }
        }

        public bool NoLicenseCheck
        {
            get { return noLicenseCheck; }
            set
            {
                if(CheckEditable())
                {
                    noLicenseCheck = value;
                }
            }
        }

        public bool AlwaysCalibrateHCU
        {
            get { return alwaysCalibrateHCU; }
            set
            {
                if(CheckEditable())
                {
                    alwaysCalibrateHCU = value;
                }
            }
        }

        public bool GenerateConstant
        {
            get { return generateConstant; }
            set
            {
                if(CheckEditable())
                {
                    generateConstant = value;
                }
            }
        }

        public bool GenerateSine
        {
            get { return generateSine; }
            set
            {
                if(CheckEditable())
                {
                    generateSine = value;
                }
            }
        }

        public bool GenerateBlock
        {
            get { return generateBlock; }
            set
            {
                if(CheckEditable())
                {
                    generateBlock = value;
                }
            }
        }

        public int HardwareDetectionTimeout
        {
            get { return hardwareDetectionTimeout; }
            set
            {
                if(CheckEditable())
                {
                    hardwareDetectionTimeout = value;
                }
            }
        }

        /// <summary>
        /// Starts at 90, but ParseSettingsNode passes -1 as the fallback for this attribute. A
        /// Recovery element without MaxTimeSec therefore yields -1, while a file with no Recovery
        /// element keeps 90.
        /// </summary>
        public int StateRecoveryMaxTimeSec
        {
            get { return stateRecoveryMaxTimeSec; }
            set
            {
                if(CheckEditable())
                {
                    stateRecoveryMaxTimeSec = value;
                }
            }
        }
        
        public int StateRecoveryWaitTimeMsec
        {
            get { return stateRecoveryWaitTimeMsec; }
            set
            {
                if(CheckEditable())
                {
                    stateRecoveryWaitTimeMsec = value;
                }
            }
        }

        public bool CalcHrUseBestSource
        {
            get { return calcHrUseBestSource; }
            set
            {
                if(CheckEditable())
                {
                    calcHrUseBestSource = value;
                }
            }
        }

        public bool CalcHrUseHrModelflow
        {
            get { return calcHrUseHrModelflow; }
            set
            {
                if(CheckEditable())
                {
                    calcHrUseHrModelflow = value;
                }
            }
        }

        public int GenSignalOutputFrequency
        {
            get { return genSignalOutputFrequency; }
            set
            {
                if (CheckEditable())
                {
                    genSignalOutputFrequency = value;
                }
            }
        }

        public int GenSignalPeriod
        {
            get { return genSignalPeriod; }
            set
            {
                if(CheckEditable())
                {
                    genSignalPeriod = value;
                }
            }
        }

        public double MaxErrorInputZeroVolt
        {
            get { return maxErrorInputZeroVolt; }
            set
            {
                if(CheckEditable())
                {
                    maxErrorInputZeroVolt = value;
                }
            }
        }

        public double MaxErrorInputNineVolt
        {
            get { return maxErrorInputNineVolt; }
            set
            {
                if (CheckEditable())
                {
                    maxErrorInputNineVolt = value;
                }
            }
        }

        public double MaxErrorOutputZeroVolt
        {
            get { return maxErrorOutputZeroVolt; }
            set
            {
                if(CheckEditable())
                {
                    maxErrorOutputZeroVolt = value;
                }
            }
        }

        public double MaxErrorOutputFourVolt
        {
            get { return maxErrorOutputFourVolt; }
            set
            {
                if(CheckEditable())
                {
                    maxErrorOutputFourVolt = value;
                }
            }
        }

        /// <summary>
        /// Method for returning the location in which to store the settings.
        /// </summary>
        /// <param name="settingsToStore">The type of setting to store. All non-null
        /// node returned has this type.</param>
        /// <returns>The XML node corresponding to the settings of the given type.</returns>
        public XElement CreateSettingsNode(ESettingsType settingsToStore)
        {
            // Stays null when the requested type differs from this instance's SettingType, so
            // callers must expect a null result for mismatched types.
            XElement ret = null;
            if(SettingType == settingsToStore)
            {
                // The element is named after Name. ParseSettingsNode looks up a child with that
                // same name under the node it is given, so the result has to be placed under a
                // parent for a round trip. Constructing an XName from a string that is not a valid
                // XML name throws.
                ret = new XElement(Name);

                XElement timerNode = new XElement(TimerXNodeName);
                ret.Add(timerNode);
                // Integer values passed to XAttribute are formatted with XmlConvert, which is
                // culture-invariant, so files read the same on any locale.
                timerNode.Add(new XAttribute(IntervalHighMsecXAttributeName, IntervalHighMsec));
                timerNode.Add(new XAttribute(IntervalMediumMsecXAttributeName, IntervalMediumMsec));
                timerNode.Add(new XAttribute(IntervalLowMsecXAttributeName, IntervalLowMsec));
                timerNode.Add(new XAttribute(HwCommunicationMsecXAttributeName, HwCommunicationMsec));
                timerNode.Add(new XAttribute(WatchdogMsecXAttributeName, WatchdogMsec));
                timerNode.Add(new XAttribute(PowerDownMsecXAttributeName, PowerDownMsec));
                
                XElement uiUpdateTimerNode = new XElement(UIUpdateTimerXNodeName);
                ret.Add(uiUpdateTimerNode);
                uiUpdateTimerNode.Add(new XAttribute(UIUpdateTimerIntervalXAttributeName, UiUpdateIntervalMsec));
                // An enum value is written as its name text (for example Background), which is the
                // form ParseEnum reads back.
                uiUpdateTimerNode.Add(new XAttribute(UIUpdateTimerPriorityXAttributeName, UiUpdatePriority));
                
                XElement pressureCalibrationNode = new XElement(PressureCalibrationXNodeName);
                ret.Add(pressureCalibrationNode);
                pressureCalibrationNode.Add(new XAttribute(ArmCuffStartPressureXAttributeName,
                    ArmCuffStartPressure));
                
                XElement algorithmInputNode = new XElement(AlgorithmInputXNodeName);
                ret.Add(algorithmInputNode);
                // Writes the private id, not the cached ModelFlowInputSignal, in lower-case hex
                // with at least two digits. For example, 0x40 is written as "0x40" and 5 as
                // "0x05". ParseHexNumber reads this form back.
                algorithmInputNode.Add(new XAttribute(ModelFlowInputSignalIdXAttributeName,
                    string.Format(CultureInfo.InvariantCulture, "0x{0:x2}", (int)ModelFlowInputSignalId)));
                
                // The two recording limits are stored as child elements with text content rather
                // than as attributes, and ParseSettingsNode reads them with Element(...)
                // accordingly.
                ret.Add(new XElement(MaxRecordingTimeHoursXNodeName, MaxRecordingTimeHours));
                ret.Add(new XElement(MaxRecordingTimeFingerMinutesXNodeName, MaxRecordingTimeFingerMinutes));

                XElement debugNode = new XElement(DebugXNodeName);
                ret.Add(debugNode);
                debugNode.Add(new XAttribute(AddHardwareMarkersXAttributeName, AddHardwareMarkers));
                // Reads through the device-dependent getter, so the effective value is saved. A
                // save on a PC writes true here regardless of the stored showExit field.
                debugNode.Add(new XAttribute(ShowExitXAttributeName, ShowExit));
                debugNode.Add(new XAttribute(TestModeXAttributeName, TestMode));
                // The same applies to the four AND-combined flags: on a PC they are written as
                // false, and a later parse stores those false values into the fields.
                debugNode.Add(new XAttribute(EnableWatchdogXAttributeName, EnableWatchdog));
                debugNode.Add(new XAttribute(UpdateEmbeddedSwXAttributeName, UpdateEmbeddedSw));
                debugNode.Add(new XAttribute(UpdateNibpmFirmwareXAttributeName, UpdateNibpmFirmware));
                debugNode.Add(new XAttribute(ShutdownDeviceOnCloseXAttributeName, ShutdownDeviceOnClose));
                debugNode.Add(new XAttribute(NoLicenseCheckXAttributeName, NoLicenseCheck));
                debugNode.Add(new XAttribute(AlwaysCalibrateHCUXAttributeName, AlwaysCalibrateHCU));
                
                ret.Add(new XElement(HardwareDetectionTimeoutXNodeName, HardwareDetectionTimeout));
                
                XElement recoveryNode = new XElement(RecoveryXNodeName);
                ret.Add(recoveryNode);
                recoveryNode.Add(new XAttribute(MaxTimeSecXAttributeName, StateRecoveryMaxTimeSec));
                recoveryNode.Add(new XAttribute(WaitTimeMsecXAttributeName, StateRecoveryWaitTimeMsec));
                
                XElement calcHrNode = new XElement(CalcHeartRateXNodeName);
                ret.Add(calcHrNode);
                calcHrNode.Add(new XAttribute(UseBestSourceXAttributeName, CalcHrUseBestSource));
                calcHrNode.Add(new XAttribute(UseHrModelflowXAttributeName, CalcHrUseHrModelflow));
                
                XElement genSignalNode = new XElement(GeneratedSignalsXNodeName);
                ret.Add(genSignalNode);
                genSignalNode.Add(new XAttribute(OutputFrequencyXAttributeName, GenSignalOutputFrequency));
                genSignalNode.Add(new XAttribute(PeriodXAttributeName, GenSignalPeriod));
                genSignalNode.Add(new XAttribute(ConstantAlgoXAttributeName, GenerateConstant));
                genSignalNode.Add(new XAttribute(SineAlgoXAttributeName, GenerateSine));
                genSignalNode.Add(new XAttribute(BlockAlgoXAttributeName, GenerateBlock));
                
                XElement nibpmNode = new XElement(AnalogIOCalibrationXNodeName);
                ret.Add(nibpmNode);
                // Double values are written with XmlConvert, so they use a culture-invariant
                // decimal point, and ParseDouble reads them back.
                nibpmNode.Add(new XAttribute(MaxErrorInputZeroVoltXAttributeName, MaxErrorInputZeroVolt));
                nibpmNode.Add(new XAttribute(MaxErrorInputNineVoltXAttributeName, MaxErrorInputNineVolt));
                nibpmNode.Add(new XAttribute(MaxErrorOutputZeroVoltXAttributeName, MaxErrorOutputZeroVolt));
                nibpmNode.Add(new XAttribute(MaxErrorOutputFourVoltXAttributeName, MaxErrorOutputFourVolt));
            }
            return ret;
        }

        /// <summary>
        /// These strings define the XML file format shared by CreateSettingsNode and
        /// ParseSettingsNode. Changing any of them makes existing files lose that value on the next
        /// parse, because the fallback is used instead.
        /// </summary>
        private const string TimerXNodeName = "Timer";
        private const string IntervalLowMsecXAttributeName = "IntervalLowMsec";
        private const string IntervalMediumMsecXAttributeName = "IntervalMediumMsec";
        private const string IntervalHighMsecXAttributeName = "IntervalHighMsec";
        private const string HwCommunicationMsecXAttributeName = "HwCommunicationMsec";
        private const string WatchdogMsecXAttributeName = "WatchdogMsec";
        private const string PowerDownMsecXAttributeName = "PowerDownMsec";
        private const string UIUpdateTimerXNodeName = "UIUpdateTimer";
        private const string UIUpdateTimerIntervalXAttributeName = "IntervalMsec";
        private const string UIUpdateTimerPriorityXAttributeName = "Priority";
        private const string PressureCalibrationXNodeName = "PressureCalibration";
        private const string ArmCuffStartPressureXAttributeName = "ArmCuffStartPressure";
        private const string AlgorithmInputXNodeName = "AlgorithmInputSettings";
        private const string ModelFlowInputSignalIdXAttributeName = "ModelFlowInputSignalId";
        private const string MaxRecordingTimeHoursXNodeName = "MaxRecordingTimeHours";
        private const string MaxRecordingTimeFingerMinutesXNodeName = "MaxRecordingTimeFingerMinutes";
        private const string DebugXNodeName = "Debug";
        private const string AddHardwareMarkersXAttributeName = "AddHardwareMarkers";
        private const string ShowExitXAttributeName = "ShowExit";
        private const string TestModeXAttributeName = "TestMode";
        private const string EnableWatchdogXAttributeName = "EnableWatchdog";
        private const string UpdateEmbeddedSwXAttributeName = "UpdateEmbeddedSw";
        private const string UpdateNibpmFirmwareXAttributeName = "UpdateNibpmFirmware";
        private const string ShutdownDeviceOnCloseXAttributeName = "ShutdownDeviceOnClose";
        private const string NoLicenseCheckXAttributeName = "NoLicenseCheck";
        private const string AlwaysCalibrateHCUXAttributeName = "AlwaysCalibrateHCU";
        private const string HardwareDetectionTimeoutXNodeName = "HardwareDetectionTimeout";
        private const string RecoveryXNodeName = "Recovery";
        private const string MaxTimeSecXAttributeName = "MaxTimeSec";
        private const string WaitTimeMsecXAttributeName = "WaitTimeMsec";
        private const string CalcHeartRateXNodeName = "CalcHeartRate";
        private const string UseBestSourceXAttributeName = "UseBestSource";
        private const string UseHrModelflowXAttributeName = "UseHrModelflow";
        private const string GeneratedSignalsXNodeName = "GeneratedSignals";
        private const string OutputFrequencyXAttributeName = "OutputFrequency";
        private const string PeriodXAttributeName = "Period";
        private const string ConstantAlgoXAttributeName = "Constant";
        private const string SineAlgoXAttributeName = "Sine";
        private const string BlockAlgoXAttributeName = "Block";
        private const string AnalogIOCalibrationXNodeName = "AnalogIOCalibration";
        /// <summary>
        /// The attribute names use digits (0, 9, 4), while the matching properties spell the
        /// numbers out. Both methods use these constants, so they still agree.
        /// </summary>
        private const string MaxErrorInputZeroVoltXAttributeName = "MaxErrorInput0Volt";
        private const string MaxErrorInputNineVoltXAttributeName = "MaxErrorInput9Volt";
        private const string MaxErrorOutputZeroVoltXAttributeName = "MaxErrorOutput0Volt";
        private const string MaxErrorOutputFourVoltXAttributeName = "MaxErrorOutput4Volt";

        /// <summary>
        /// Method for parsing setting node of this type of setting.
        /// </summary>
        /// <param name="settingsRootNode">The XML node with settings. Use the 
        /// setting name to find it.</param>
        public void ParseSettingsNode(XElement settingsRootNode)
        {
            // The whole parse is gated once. If the settings are not editable, nothing is read and
            // every value stays as it was.
            if(CheckEditable())
            {
                // The parameter is the parent node, and this instance's own element is found by
                // Name. The null-conditional turns a null parent into a null result, so the method
                // does nothing in that case.
                settingsRootNode = settingsRootNode?.Element(Name);

                if(settingsRootNode != null)
                {
                    XElement timerNode = settingsRootNode.Element(TimerXNodeName);
                    // When a section is missing, its values keep whatever they held before; they
                    // are not reset to defaults. The same holds for every section checked below.
                    if(timerNode != null)
                    {
                        // The timer and UI values are assigned to fields directly, bypassing the
                        // setters, which is fine because CheckEditable has already passed above.
                        intervalHighMsec = timerNode.Attribute(IntervalHighMsecXAttributeName).ParseNumber(100);
                        intervalMediumMsec = timerNode.Attribute(IntervalMediumMsecXAttributeName).ParseNumber(500);
                        intervalLowMsec = timerNode.Attribute(IntervalLowMsecXAttributeName).ParseNumber(60000);
                        hwCommunicationMsec = timerNode.Attribute(HwCommunicationMsecXAttributeName).ParseNumber(100);
                        watchdogMsec = timerNode.Attribute(WatchdogMsecXAttributeName).ParseNumber(2000);
                        powerDownMsec = timerNode.Attribute(PowerDownMsecXAttributeName).ParseNumber(2000);
                    }
                
                    XElement uiUpdateTimerNode = settingsRootNode.Element(UIUpdateTimerXNodeName);
                    if(uiUpdateTimerNode != null)
                    {
                        uiUpdateIntervalMsec = uiUpdateTimerNode.Attribute(UIUpdateTimerIntervalXAttributeName).ParseNumber(500);
                        uiUpdatePriority = uiUpdateTimerNode.Attribute(UIUpdateTimerPriorityXAttributeName).ParseEnum(DispatcherPriority.Background);
                    }
                
                    XElement pressureNode = settingsRootNode.Element(PressureCalibrationXNodeName);
                    if(pressureNode != null)
                    {
                        // From here on, values go through the property setters, so CheckEditable
                        // is called again for each assignment.
                        ArmCuffStartPressure = pressureNode.Attribute(ArmCuffStartPressureXAttributeName).ParseEnum(EArmCuffStartPressure.StartPressure180);
                    }

                    XElement algorithmInputNode = settingsRootNode.Element(AlgorithmInputXNodeName);
                    if(algorithmInputNode != null)
                    {
                        // The hex text is cast straight to the enum, with no check that the number
                        // is a defined member. Only the id changes; a ModelFlowInputSignal already
                        // resolved by an earlier read keeps its cached value.
                        ModelFlowInputSignalId = (ESignalIdentifier)algorithmInputNode.Attribute(ModelFlowInputSignalIdXAttributeName).ParseHexNumber(0x40);
                    }

                    // Element returns null when the child is absent, and the extension method is
                    // then called with a null receiver. This happens here, on the next line, and
                    // for HardwareDetectionTimeout.
                    MaxRecordingTimeHours = settingsRootNode.Element(MaxRecordingTimeHoursXNodeName).ParseNumber(48);
                    MaxRecordingTimeFingerMinutes = settingsRootNode.Element(MaxRecordingTimeFingerMinutesXNodeName).ParseNumber(240);
                    // Clamps the hours to the range 8 to 59. For example, 72 becomes 59, 4 becomes
                    // 8, and 48 is unchanged. The finger minutes are not clamped.
                    MaxRecordingTimeHours = System.Math.Max(MaxRecordingTimeHours, 8);
                    MaxRecordingTimeHours = System.Math.Min(MaxRecordingTimeHours, 59);
                    XElement debugNode = settingsRootNode.Element(DebugXNodeName);
                    if(debugNode != null)
                    {
                        AddHardwareMarkers = debugNode.Attribute(AddHardwareMarkersXAttributeName).ParseBoolean(false);
                        // The setter stores the raw flag, so a value read from the file survives
                        // even where the device check later overrides what the getter returns.
                        ShowExit = debugNode.Attribute(ShowExitXAttributeName).ParseBoolean(false);
                        TestMode = debugNode.Attribute(TestModeXAttributeName).ParseBoolean(false);
                        EnableWatchdog = debugNode.Attribute(EnableWatchdogXAttributeName).ParseBoolean(true);
                        UpdateEmbeddedSw = debugNode.Attribute(UpdateEmbeddedSwXAttributeName).ParseBoolean(true);
                        UpdateNibpmFirmware = debugNode.Attribute(UpdateNibpmFirmwareXAttributeName).ParseBoolean(true);
                        ShutdownDeviceOnClose = debugNode.Attribute(ShutdownDeviceOnCloseXAttributeName).ParseBoolean(true);
                        NoLicenseCheck = debugNode.Attribute(NoLicenseCheckXAttributeName).ParseBoolean(false);
                        AlwaysCalibrateHCU = debugNode.Attribute(AlwaysCalibrateHCUXAttributeName).ParseBoolean(false);
                    }

                    HardwareDetectionTimeout = settingsRootNode.Element(HardwareDetectionTimeoutXNodeName).ParseNumber(15);
                
                    XElement recoveryNode = settingsRootNode.Element(RecoveryXNodeName);
                    if(recoveryNode != null)
                    {
                        // The fallback of -1 differs from the field initializer of 90, as noted at
                        // the field.
                        StateRecoveryMaxTimeSec = recoveryNode.Attribute(MaxTimeSecXAttributeName).ParseNumber(-1);
                        StateRecoveryWaitTimeMsec = recoveryNode.Attribute(WaitTimeMsecXAttributeName).ParseNumber(2500);
                    }
                                                                                               
                    XElement calcHrNode = settingsRootNode.Element(CalcHeartRateXNodeName);
                    if(calcHrNode != null)
                    {
                        CalcHrUseBestSource = calcHrNode.Attribute(UseBestSourceXAttributeName).ParseBoolean(true);
                        CalcHrUseHrModelflow = calcHrNode.Attribute(UseHrModelflowXAttributeName).ParseBoolean(false);
                    }
                    
                    XElement genSignalNode = settingsRootNode.Element(GeneratedSignalsXNodeName);
                    if(genSignalNode != null)
                    {
                        GenSignalOutputFrequency = genSignalNode.Attribute(OutputFrequencyXAttributeName).ParseNumber(200);
                        GenSignalPeriod = genSignalNode.Attribute(PeriodXAttributeName).ParseNumber(2500);
                        GenerateConstant = genSignalNode.Attribute(ConstantAlgoXAttributeName).ParseBoolean(false);
                        GenerateSine = genSignalNode.Attribute(SineAlgoXAttributeName).ParseBoolean(false);
                        GenerateBlock = genSignalNode.Attribute(BlockAlgoXAttributeName).ParseBoolean(true);
                    }

                    XElement nibpmNode = settingsRootNode.Element(AnalogIOCalibrationXNodeName);
                    if(nibpmNode != null)
                    {
                        // The fallbacks are the same constants used by the field initializers, so
                        // a missing attribute restores the built-in tolerance.
                        MaxErrorInputZeroVolt = nibpmNode.Attribute(MaxErrorInputZeroVoltXAttributeName).ParseDouble(maxErrorInputZeroVoltDefaultValue);
                        MaxErrorInputNineVolt = nibpmNode.Attribute(MaxErrorInputNineVoltXAttributeName).ParseDouble(maxErrorInputNineVoltDefaultValue);
                        MaxErrorOutputZeroVolt = nibpmNode.Attribute(MaxErrorOutputZeroVoltXAttributeName).ParseDouble(maxErrorOutputZeroVoltDefaultValue);
                        MaxErrorOutputFourVolt = nibpmNode.Attribute(MaxErrorOutputFourVoltXAttributeName).ParseDouble(maxErrorOutputFourVoltDefaultValue);
                    }
                }
            }
        }

        /// <summary>
        /// Method for copying one setting to another
        /// </summary>
        /// <param name="settingsToCopy">Holds settings of the same type as the current instance,
        /// throws ArgumentException if not</param>
        public override void CopyFrom(SettingsBase settingsToCopy)
        {
            // The as cast yields null both for a null argument and for a different settings type,
            // and both cases are logged and rejected with ArgumentException.
            GeneralSystemSettings other = settingsToCopy as GeneralSystemSettings;
            if(other == null)
            {
                Logger.Error("GeneralSystemSettings.CopyFrom: settingsToCopy was not GeneralSystemSettings");
                throw new ArgumentException("GeneralSystemSettings was not GeneralSystemSettings");            
            }

            // The base copies its own state before the fields below are overwritten.
            base.CopyFrom(settingsToCopy);
            // Backing fields are copied directly, which bypasses CheckEditable and the
            // device-dependent getters. The target therefore changes even when it is not editable,
            // and it receives the raw flags rather than their effective values.
            intervalHighMsec = other.intervalHighMsec;
            intervalMediumMsec = other.intervalMediumMsec;
            intervalLowMsec = other.intervalLowMsec;
            hwCommunicationMsec = other.hwCommunicationMsec;
            watchdogMsec = other.watchdogMsec;
            powerDownMsec = other.powerDownMsec;
            // These two are read through their getters, which return the backing fields unchanged,
            // so the result is the same as a field copy.
            uiUpdateIntervalMsec = other.UiUpdateIntervalMsec;
            uiUpdatePriority = other.UiUpdatePriority;
            armCuffStartPressure = other.armCuffStartPressure;
            modelFlowInputSignalId = other.modelFlowInputSignalId;
            // Copying the cache as well as the id makes the copy resolve ModelFlowInputSignal the
            // same way as the source, even if the source's cached value no longer matches its id.
            modelFlowInputSignal = other.modelFlowInputSignal;
            maxRecordingTimeHours = other.maxRecordingTimeHours;
            maxRecordingTimeFingerMinutes = other.maxRecordingTimeFingerMinutes;
            addHardwareMarkers = other.addHardwareMarkers;
            showExit = other.showExit;
            testMode = other.testMode;
            enableWatchdog = other.enableWatchdog;
            updateEmbeddedSw = other.updateEmbeddedSw;
            updateNibpmFirmware = other.updateNibpmFirmware;
            shutdownDeviceOnClose = other.shutdownDeviceOnClose;
            noLicenseCheck = other.noLicenseCheck;
            alwaysCalibrateHCU = other.alwaysCalibrateHCU;
            hardwareDetectionTimeout = other.hardwareDetectionTimeout;
            stateRecoveryMaxTimeSec = other.stateRecoveryMaxTimeSec;
            stateRecoveryWaitTimeMsec = other.stateRecoveryWaitTimeMsec;
            calcHrUseBestSource = other.calcHrUseBestSource;
            calcHrUseHrModelflow = other.calcHrUseHrModelflow;
            genSignalOutputFrequency = other.genSignalOutputFrequency;
            genSignalPeriod = other.genSignalPeriod;
            generateConstant = other.generateConstant;
            generateSine = other.generateSine;
            generateBlock = other.generateBlock;
            maxErrorInputZeroVolt = other.maxErrorInputZeroVolt;
            maxErrorInputNineVolt = other.maxErrorInputNineVolt;
            maxErrorOutputZeroVolt = other.maxErrorOutputZeroVolt;
            maxErrorOutputFourVolt = other.maxErrorOutputFourVolt;
        }
    }
}
