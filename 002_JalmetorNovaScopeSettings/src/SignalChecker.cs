using System;
using System.Collections.Generic;
using Jalmetor.Algorithms.License;
using Jalmetor.NovaScope.General.Enums;

namespace Jalmetor.NovaScope.Settings;

/// <summary>
/// Decides per signal whether it may be shown. The licence must grant one of its features and its
/// hardware module must be present. The device-type rule for BPSYSTOLICTRON must also not apply.
/// All state is held in static fields shared by every caller.
/// </summary>
public static class SignalChecker
{
    /// <summary>
    /// Maps each signal to the licence features that can unlock it, and any one of them is enough.
    /// The keys must match HardwareSignalMapping, because both maps are indexed directly with the
    /// same identifier.
    /// </summary>
    private static readonly Dictionary<ESignalIdentifier, ELicenseFeature[]> LicenseSignalMapping = new()
    {
        { ESignalIdentifier.BPSYSTOLIC, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.BPSYSTOLIC_CORRECTED, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.BPSYSTOLIC_WEIGHTED, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.BPSYSTOLIC_KERNEL, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.BPDIASTOLIC, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.BPDIASTOLIC_CORRECTED, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.BPDIASTOLIC_WEIGHTED, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.BPDIASTOLIC_KERNEL, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.BPMEAN, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.BPMEAN_COLLINEAR, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.BPMEAN_WEIGHTED, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.PULSEPRES, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.PRESSURE, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.PULSE, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.PULSERATE, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.HEARTRATE, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.BPSYSTOLICTRON, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.INTERBEATINTERVAL, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.HEARTBEATCOUNTER, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.NIBPSYSTOLIC, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.NIBPDIASTOLIC, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.NIBPMEAN, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.NIBPPULSERATE, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.NIBPSTATUS, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.NIBPERROR, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.NIBPTIMESTAMP, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.NIBPINTERVAL, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.NIBPMODE, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.NIBPINFLATEPRESSURE, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.NIBPMODULEACTIVESTATUS, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.NIBPCUFFPRESSURE, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.NIBPRAWPRESSURE, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.ECG, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.RR, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.RRINTERVAL, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.RRINTERVALCOUNT, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.ECGBEATCOUNTER, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.SPO2, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.SPO2PULSERATE, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.SPO2PLETH, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.SPO2PERFUSIONINDEX, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.SPO2SIGNALQUALITY, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.ANALOGINPUT1, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.ANALOGINPUT2, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.ANALOGOUTPUT1, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.ANALOGOUTPUT2, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.ANALOGOUTPUT3, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.ANALOGOUTPUT4, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.ANALOGOUTPUT5, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.ANALOGOUTPUT6, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.ANALOGOUTPUT7, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.ANALOGOUTPUT8, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.NONE, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.FINGERPRESSURE, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.SIGNALQUALITY, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.RHYTHM, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.PRESSUREQUALITY, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.BEATTOBEAT, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.SEGMENTBEATINDEX, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.SOFTWAREBEATCOUNTER, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.HR_VARIATION, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.LEARNEDVASCULARPOSITION, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.BPMEAN_KERNEL, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.DEVICESTATUS0, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.DEVICESTATUS1, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.DEVICESTATUS2, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.DEVICESTATUS3, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.DEVICESTATUS4, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.DEVICESTATUS5, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.DEVICESTATUS6, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.DEVICESTATUS7, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.DEVICESTATUS8, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.DEVICESTATUS9, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.DEVICESTATUS10, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.DEVICESTATUS11, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.DEVICESTATUS12, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.DEVICESTATUS13, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.DEVICESTATUS14, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.DEVICESTATUS15, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.CUFFPRESSURE, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.CUFFSTATE, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.CUFFSIZE, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.PLETHYSMOGRAM, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.PLETHYSMOGRAMSETPOINT, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.PLETHYSMOGRAMGAIN, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.HEIGHTCORRECTION, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.HEIGHTCORRECTIONOFFSET, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.HEIGHTCORRECTIONSTATE, [ELicenseFeature.CONFIG_always] },
        { ESignalIdentifier.AHCSTROKEVOLUME, [ELicenseFeature.CONFIG_advancedHemodynamics] },
        { ESignalIdentifier.AHCCARDIACOUTPUT, [ELicenseFeature.CONFIG_advancedHemodynamics] },
        { ESignalIdentifier.AHCTOTALRESISTANCE, [ELicenseFeature.CONFIG_advancedHemodynamics] },
        { ESignalIdentifier.AHCSTROKEVOLUMEINDEX, [ELicenseFeature.CONFIG_advancedHemodynamics] },
        { ESignalIdentifier.AHCCARDIACINDEX, [ELicenseFeature.CONFIG_advancedHemodynamics] },
        { ESignalIdentifier.AHCTOTALRESISTANCEINDEX, [ELicenseFeature.CONFIG_advancedHemodynamics] },
        { ESignalIdentifier.AHCEJECTIONTIME, [ELicenseFeature.CONFIG_advancedHemodynamics] },
        { ESignalIdentifier.AHCMAXSLOPE, [ELicenseFeature.CONFIG_advancedHemodynamics] },
        { ESignalIdentifier.AHCPULSEPRESSUREVARIATION, [ELicenseFeature.CONFIG_advancedHemodynamics] },
        { ESignalIdentifier.AHCSTROKEVOLUMEVARIATION, [ELicenseFeature.CONFIG_advancedHemodynamics] },
        { ESignalIdentifier.AHCSYSTOLICPRESSUREVARIATION, [ELicenseFeature.CONFIG_advancedHemodynamics] },
        { ESignalIdentifier.AHCAORTICIMPEDANCE, [ELicenseFeature.CONFIG_advancedHemodynamics] },
        { ESignalIdentifier.AHCARTERIALCOMPLIANCE, [ELicenseFeature.CONFIG_advancedHemodynamics] },
        { ESignalIdentifier.AHCSHOCKINDEXMODIFIED, [ELicenseFeature.CONFIG_advancedHemodynamics] },
        { ESignalIdentifier.AHCBAROREFLEXSENSITIVITY, [ELicenseFeature.CONFIG_advancedHemodynamics] },
        { ESignalIdentifier.AHCDISTENSIBILITY, [ELicenseFeature.CONFIG_advancedHemodynamics] },
        { ESignalIdentifier.AHCSYSTOLICTIME, [ELicenseFeature.CONFIG_advancedHemodynamics] },
        { ESignalIdentifier.AHCCONFIDENCEVALUE, [ELicenseFeature.CONFIG_advancedHemodynamics] },
        { ESignalIdentifier.ATSTATE, [ELicenseFeature.CONFIG_AT, ELicenseFeature.CONFIG_advancedHemodynamics] },
        { ESignalIdentifier.AT_PARAMETER_00, [ELicenseFeature.CONFIG_AT] },
        { ESignalIdentifier.AT_PARAMETER_01, [ELicenseFeature.CONFIG_AT] },
        { ESignalIdentifier.AT_PARAMETER_02, [ELicenseFeature.CONFIG_AT] },
        { ESignalIdentifier.AT_PARAMETER_04, [ELicenseFeature.CONFIG_AT] },
        { ESignalIdentifier.AT_PARAMETER_03, [ELicenseFeature.CONFIG_AT] },
        { ESignalIdentifier.AT_PARAMETER_05, [ELicenseFeature.CONFIG_AT] },
        { ESignalIdentifier.AT_PARAMETER_06, [ELicenseFeature.CONFIG_AT] },
        { ESignalIdentifier.AT_PARAMETER_07, [ELicenseFeature.CONFIG_AT] },
        { ESignalIdentifier.AT_PARAMETER_08, [ELicenseFeature.CONFIG_AT] },
        { ESignalIdentifier.AT_PARAMETER_09, [ELicenseFeature.CONFIG_AT] },
        { ESignalIdentifier.AT_PARAMETER_10, [ELicenseFeature.CONFIG_AT] },
        { ESignalIdentifier.AT_PARAMETER_11, [ELicenseFeature.CONFIG_AT] },
        { ESignalIdentifier.AT_PARAMETER_12, [ELicenseFeature.CONFIG_AT] },
        { ESignalIdentifier.AT_PARAMETER_13, [ELicenseFeature.CONFIG_AT] },
        { ESignalIdentifier.AT_RESULT, [ELicenseFeature.CONFIG_AT] },
        { ESignalIdentifier.GEOMETRICRATIO, [ELicenseFeature.CONFIG_GAT] }
    };

    /// <summary>
    /// Maps each signal to the one hardware module it needs, independently of its licence features.
    /// NIBPCUFFPRESSURE and NIBPRAWPRESSURE need NibpmSensor rather than Nibpm. The AT parameters
    /// need Nibpm, while ATSTATE needs Finger.
    /// </summary>
    private static readonly Dictionary<ESignalIdentifier, EHardwareModule> HardwareSignalMapping = new()
    {
        { ESignalIdentifier.BPSYSTOLIC, EHardwareModule.Finger },
        { ESignalIdentifier.BPSYSTOLIC_CORRECTED, EHardwareModule.Finger },
        { ESignalIdentifier.BPSYSTOLIC_WEIGHTED, EHardwareModule.Finger },
        { ESignalIdentifier.BPSYSTOLIC_KERNEL, EHardwareModule.Finger },
        { ESignalIdentifier.BPDIASTOLIC, EHardwareModule.Finger },
        { ESignalIdentifier.BPDIASTOLIC_CORRECTED, EHardwareModule.Finger },
        { ESignalIdentifier.BPDIASTOLIC_WEIGHTED, EHardwareModule.Finger },
        { ESignalIdentifier.BPDIASTOLIC_KERNEL, EHardwareModule.Finger },
        { ESignalIdentifier.BPMEAN, EHardwareModule.Finger },
        { ESignalIdentifier.BPMEAN_COLLINEAR, EHardwareModule.Finger },
        { ESignalIdentifier.BPMEAN_WEIGHTED, EHardwareModule.Finger },
        { ESignalIdentifier.PULSEPRES, EHardwareModule.Finger },
        { ESignalIdentifier.PRESSURE, EHardwareModule.Finger },
        { ESignalIdentifier.PULSE, EHardwareModule.Finger },
        { ESignalIdentifier.PULSERATE, EHardwareModule.Finger },
        { ESignalIdentifier.BPSYSTOLICTRON, EHardwareModule.Finger },
        { ESignalIdentifier.HEARTRATE, EHardwareModule.Finger },
        { ESignalIdentifier.INTERBEATINTERVAL, EHardwareModule.Finger },
        { ESignalIdentifier.HEARTBEATCOUNTER, EHardwareModule.Finger },
        { ESignalIdentifier.NIBPSYSTOLIC, EHardwareModule.Nibpm },
        { ESignalIdentifier.NIBPDIASTOLIC, EHardwareModule.Nibpm },
        { ESignalIdentifier.NIBPMEAN, EHardwareModule.Nibpm },
        { ESignalIdentifier.NIBPPULSERATE, EHardwareModule.Nibpm },
        { ESignalIdentifier.NIBPSTATUS, EHardwareModule.Nibpm },
        { ESignalIdentifier.NIBPERROR, EHardwareModule.Nibpm },
        { ESignalIdentifier.NIBPTIMESTAMP, EHardwareModule.Nibpm },
        { ESignalIdentifier.NIBPINTERVAL, EHardwareModule.Nibpm },
        { ESignalIdentifier.NIBPMODE, EHardwareModule.Nibpm },
        { ESignalIdentifier.NIBPINFLATEPRESSURE, EHardwareModule.Nibpm },
        { ESignalIdentifier.NIBPMODULEACTIVESTATUS, EHardwareModule.Nibpm },
        { ESignalIdentifier.NIBPCUFFPRESSURE, EHardwareModule.NibpmSensor },
        { ESignalIdentifier.NIBPRAWPRESSURE, EHardwareModule.NibpmSensor },
        { ESignalIdentifier.ECG, EHardwareModule.Ecg },
        { ESignalIdentifier.RR, EHardwareModule.Ecg },
        { ESignalIdentifier.RRINTERVAL, EHardwareModule.Ecg },
        { ESignalIdentifier.RRINTERVALCOUNT, EHardwareModule.Ecg },
        { ESignalIdentifier.ECGBEATCOUNTER, EHardwareModule.Ecg },
        { ESignalIdentifier.SPO2, EHardwareModule.SpO2 },
        { ESignalIdentifier.SPO2PULSERATE, EHardwareModule.SpO2 },
        { ESignalIdentifier.SPO2PLETH, EHardwareModule.SpO2 },
        { ESignalIdentifier.SPO2PERFUSIONINDEX, EHardwareModule.SpO2 },
        { ESignalIdentifier.SPO2SIGNALQUALITY, EHardwareModule.SpO2 },
        { ESignalIdentifier.ANALOGINPUT1, EHardwareModule.AnalogInterface },
        { ESignalIdentifier.ANALOGINPUT2, EHardwareModule.AnalogInterface },
        { ESignalIdentifier.ANALOGOUTPUT1, EHardwareModule.AnalogInterface },
        { ESignalIdentifier.ANALOGOUTPUT2, EHardwareModule.AnalogInterface },
        { ESignalIdentifier.ANALOGOUTPUT3, EHardwareModule.AnalogInterface },
        { ESignalIdentifier.ANALOGOUTPUT4, EHardwareModule.AnalogInterface },
        { ESignalIdentifier.ANALOGOUTPUT5, EHardwareModule.AnalogInterface },
        { ESignalIdentifier.ANALOGOUTPUT6, EHardwareModule.AnalogInterface },
        { ESignalIdentifier.ANALOGOUTPUT7, EHardwareModule.AnalogInterface },
        { ESignalIdentifier.ANALOGOUTPUT8, EHardwareModule.AnalogInterface },
        { ESignalIdentifier.NONE, EHardwareModule.Finger },
        { ESignalIdentifier.FINGERPRESSURE, EHardwareModule.Finger },
        { ESignalIdentifier.SIGNALQUALITY, EHardwareModule.Finger },
        { ESignalIdentifier.RHYTHM, EHardwareModule.Finger },
        { ESignalIdentifier.PRESSUREQUALITY, EHardwareModule.Finger },
        { ESignalIdentifier.BEATTOBEAT, EHardwareModule.Finger },
        { ESignalIdentifier.SEGMENTBEATINDEX, EHardwareModule.Finger },
        { ESignalIdentifier.SOFTWAREBEATCOUNTER, EHardwareModule.Finger },
        { ESignalIdentifier.HR_VARIATION, EHardwareModule.Finger },
        { ESignalIdentifier.LEARNEDVASCULARPOSITION, EHardwareModule.Finger },
        { ESignalIdentifier.BPMEAN_KERNEL, EHardwareModule.Finger },
        { ESignalIdentifier.DEVICESTATUS0, EHardwareModule.Finger },
        { ESignalIdentifier.DEVICESTATUS1, EHardwareModule.Finger },
        { ESignalIdentifier.DEVICESTATUS2, EHardwareModule.Finger },
        { ESignalIdentifier.DEVICESTATUS3, EHardwareModule.Finger },
        { ESignalIdentifier.DEVICESTATUS4, EHardwareModule.Finger },
        { ESignalIdentifier.DEVICESTATUS5, EHardwareModule.Finger },
        { ESignalIdentifier.DEVICESTATUS6, EHardwareModule.Finger },
        { ESignalIdentifier.DEVICESTATUS7, EHardwareModule.Finger },
        { ESignalIdentifier.DEVICESTATUS8, EHardwareModule.Finger },
        { ESignalIdentifier.DEVICESTATUS9, EHardwareModule.Finger },
        { ESignalIdentifier.DEVICESTATUS10, EHardwareModule.Finger },
        { ESignalIdentifier.DEVICESTATUS11, EHardwareModule.Finger },
        { ESignalIdentifier.DEVICESTATUS12, EHardwareModule.Finger },
        { ESignalIdentifier.DEVICESTATUS13, EHardwareModule.Finger },
        { ESignalIdentifier.DEVICESTATUS14, EHardwareModule.Finger },
        { ESignalIdentifier.DEVICESTATUS15, EHardwareModule.Finger },
        { ESignalIdentifier.CUFFPRESSURE, EHardwareModule.Finger },
        { ESignalIdentifier.CUFFSTATE, EHardwareModule.Finger },
        { ESignalIdentifier.CUFFSIZE, EHardwareModule.Finger },
        { ESignalIdentifier.PLETHYSMOGRAM, EHardwareModule.Finger },
        { ESignalIdentifier.PLETHYSMOGRAMSETPOINT, EHardwareModule.Finger },
        { ESignalIdentifier.PLETHYSMOGRAMGAIN, EHardwareModule.Finger },
        { ESignalIdentifier.HEIGHTCORRECTION, EHardwareModule.Finger },
        { ESignalIdentifier.HEIGHTCORRECTIONOFFSET, EHardwareModule.Finger },
        { ESignalIdentifier.HEIGHTCORRECTIONSTATE, EHardwareModule.Finger },
        { ESignalIdentifier.AHCSTROKEVOLUME, EHardwareModule.Finger },
        { ESignalIdentifier.AHCCARDIACOUTPUT, EHardwareModule.Finger },
        { ESignalIdentifier.AHCTOTALRESISTANCE, EHardwareModule.Finger },
        { ESignalIdentifier.AHCSTROKEVOLUMEINDEX, EHardwareModule.Finger },
        { ESignalIdentifier.AHCCARDIACINDEX, EHardwareModule.Finger },
        { ESignalIdentifier.AHCTOTALRESISTANCEINDEX, EHardwareModule.Finger },
        { ESignalIdentifier.AHCEJECTIONTIME, EHardwareModule.Finger },
        { ESignalIdentifier.AHCMAXSLOPE, EHardwareModule.Finger },
        { ESignalIdentifier.AHCPULSEPRESSUREVARIATION, EHardwareModule.Finger },
        { ESignalIdentifier.AHCSTROKEVOLUMEVARIATION, EHardwareModule.Finger },
        { ESignalIdentifier.AHCSYSTOLICPRESSUREVARIATION, EHardwareModule.Finger },
        { ESignalIdentifier.AHCAORTICIMPEDANCE, EHardwareModule.Finger },
        { ESignalIdentifier.AHCARTERIALCOMPLIANCE, EHardwareModule.Finger },
        { ESignalIdentifier.AHCSHOCKINDEXMODIFIED, EHardwareModule.Finger },
        { ESignalIdentifier.AHCBAROREFLEXSENSITIVITY, EHardwareModule.Finger },
        { ESignalIdentifier.AHCDISTENSIBILITY, EHardwareModule.Finger },
        { ESignalIdentifier.AHCSYSTOLICTIME, EHardwareModule.Finger },
        { ESignalIdentifier.AHCCONFIDENCEVALUE, EHardwareModule.Finger },
        { ESignalIdentifier.ATSTATE, EHardwareModule.Finger },
        { ESignalIdentifier.AT_PARAMETER_00, EHardwareModule.Nibpm },
        { ESignalIdentifier.AT_PARAMETER_01, EHardwareModule.Nibpm },
        { ESignalIdentifier.AT_PARAMETER_02, EHardwareModule.Nibpm },
        { ESignalIdentifier.AT_PARAMETER_04, EHardwareModule.Nibpm },
        { ESignalIdentifier.AT_PARAMETER_03, EHardwareModule.Nibpm },
        { ESignalIdentifier.AT_PARAMETER_05, EHardwareModule.Nibpm },
        { ESignalIdentifier.AT_PARAMETER_06, EHardwareModule.Nibpm },
        { ESignalIdentifier.AT_PARAMETER_07, EHardwareModule.Nibpm },
        { ESignalIdentifier.AT_PARAMETER_08, EHardwareModule.Nibpm },
        { ESignalIdentifier.AT_PARAMETER_09, EHardwareModule.Nibpm },
        { ESignalIdentifier.AT_PARAMETER_10, EHardwareModule.Nibpm },
        { ESignalIdentifier.AT_PARAMETER_11, EHardwareModule.Nibpm },
        { ESignalIdentifier.AT_PARAMETER_12, EHardwareModule.Nibpm },
        { ESignalIdentifier.AT_PARAMETER_13, EHardwareModule.Nibpm },
        { ESignalIdentifier.AT_RESULT, EHardwareModule.Nibpm },
        { ESignalIdentifier.GEOMETRICRATIO, EHardwareModule.Finger }
    };

    private static SettingReference<LicenseSettings> licenseSettingsRef;
    private static SettingReference<DeviceIdentificationResults> deviceIdentificationResultsRef;

    /// <summary>
    /// Every read goes through this getter, which refreshes the reference whenever it reports a
    /// change. Callers therefore get the current setting without keeping their own copy.
    /// </summary>
    private static LicenseSettings LicenseSettings
    {
        get
        {
            // The reference is fetched on first use, so SettingsManager.Instance is not touched
            // while the static fields are initialized.
            if(licenseSettingsRef == null)
            {
                licenseSettingsRef = SettingsManager.Instance.GetSetting<LicenseSettings>(nameof(LicenseSettings));
            }

            // Update runs only when the reference reports a change. An unchanged setting is
            // returned as it is.
            if (licenseSettingsRef.IsChanged)
            {
                licenseSettingsRef.Update();
            }

            return licenseSettingsRef.Setting;
        }
        set
        {
            // The setter creates the reference as well, so an assignment made before any read
            // still reaches the managed setting.
            if (licenseSettingsRef == null)
            {
                licenseSettingsRef = SettingsManager.Instance.GetSetting<LicenseSettings>(nameof(LicenseSettings));
            }

            licenseSettingsRef.Setting = value;
        }
    }

    private static DeviceIdentificationResults DeviceIdentificationResults
    {
        get
        {
            if (deviceIdentificationResultsRef == null)
            {
                // The key is a string literal rather than nameof, so renaming the type or this
                // property does not change it.
                deviceIdentificationResultsRef = SettingsManager.Instance.GetSetting<DeviceIdentificationResults>("DeviceIdentificationResult");
            }

            // The same refresh rule as for LicenseSettings applies: the reference is updated only
            // when it reports a change.
            if (deviceIdentificationResultsRef.IsChanged)
            {
                deviceIdentificationResultsRef.Update();
            }

            return deviceIdentificationResultsRef.Setting;
        }
    }

    public static bool CheckLicenseAndHardware(int signalNumber)
    {
        // The && short-circuits, so an integer with no enum member returns false before the cast.
        // The cast by itself would not fail, and the mapping lookup would throw instead.
        return Enum.IsDefined(typeof(ESignalIdentifier), signalNumber) &&
            CheckLicenseAndHardware((ESignalIdentifier)signalNumber);
    }

    public static bool CheckLicenseAndHardware(ESignalIdentifier signalIdentifier)
    {
        // Held in a local for the device-type rule. The hardware check further down reads the
        // property again through the getter.
        var deviceIdentificationResults = DeviceIdentificationResults;

        // This device-type rule runs before any mapping lookup and overrides licence and hardware.
        // With an NibpmType of Out, BPSYSTOLICTRON is hidden even when it is licensed and its
        // module is present. Without an identification result the null-conditional makes the
        // comparison false, but the hardware check below then rejects the signal anyway.
        if (deviceIdentificationResults?.NibpmType == ENibpmHwType.Out &&
            signalIdentifier == ESignalIdentifier.BPSYSTOLICTRON)
        {
            return false;
        }

        // Every identifier that reaches this lookup must have an entry here and in
        // HardwareSignalMapping. A defined enum member missing from either map makes the indexer
        // throw KeyNotFoundException instead of returning false.
        var neededFeatures = LicenseSignalMapping[signalIdentifier];
        var licensed = false;
        // LicenseSettings is read through its getter once per feature, so each read may trigger
        // the refresh.
        foreach (var neededFeature in neededFeatures)
        {
            switch (neededFeature)
            {
                case ELicenseFeature.CONFIG_always:
                    licensed = LicenseSettings.HasBasic;
                    break;
                case ELicenseFeature.CONFIG_advancedHemodynamics:
                    licensed = LicenseSettings.HasAdvancedHemodynamics;
                    break;
                case ELicenseFeature.CONFIG_AT:
                    licensed = LicenseSettings.HasAT;
                    break;
                // No entry in LicenseSignalMapping lists CONFIG_CRTTrueMax or
                // CONFIG_remoteConnection. These two cases are reached only once a mapping entry
                // names them.
                case ELicenseFeature.CONFIG_CRTTrueMax:
                    licensed = LicenseSettings.HasCRTTrueMax;
                    break;
                case ELicenseFeature.CONFIG_GAT:
                    licensed = LicenseSettings.HasGAT;
                    break;
                case ELicenseFeature.CONFIG_remoteConnection:
                    licensed = LicenseSettings.HasRemoteConnection;
                    break;
                // A feature without a case leaves licensed false, so that alternative never grants
                // the signal even if the mapping lists it.
                default:break;
            }

            // The features listed for one signal are alternatives. The first one the licence
            // grants ends the loop, so ATSTATE is shown with either the AT or the advanced
            // hemodynamics licence. An empty feature array leaves the signal unlicensed.
            if (licensed)
            {
                break;
            }
        }

        var neededHardware = HardwareSignalMapping[signalIdentifier];
        // HasFlag is true only when every bit of the needed module is set in
        // HardwareConfiguration. A missing identification result counts as no hardware, so the
        // signal is rejected.
        var hardwarePresent = DeviceIdentificationResults?.HardwareConfiguration.HasFlag(neededHardware) ?? false;

        // NONE has entries in both maps so that the lookups above succeed. This check makes it
        // return false whatever the licence and hardware.
        return signalIdentifier != ESignalIdentifier.NONE &&
               licensed &&
               hardwarePresent;
    }

    /// <summary>
    /// Replaces the stored licence flags with those reported by LicenseAPI. CheckLicenseAndHardware
    /// reflects the service only after this has run. The getter is read first, so the copy starts
    /// from the setting after any pending Update.
    /// </summary>
    public static void UpdateLicenseFromApi()
    {
        // The copy constructor carries over the other fields of the current settings, and the
        // initializer then overwrites only the licence flags. HasBasic is set true regardless of
        // the licensing service, so every CONFIG_always signal counts as licensed after a refresh.
        LicenseSettings = new LicenseSettings(LicenseSettings)
        {
            HasBasic = true,
            HasAdvancedHemodynamics = LicenseAPI.HasFeature(ELicenseFeature.CONFIG_advancedHemodynamics),
            HasAT = LicenseAPI.HasFeature(ELicenseFeature.CONFIG_AT),
            HasGAT = LicenseAPI.HasFeature(ELicenseFeature.CONFIG_GAT),
            HasCRTTrueMax = LicenseAPI.HasFeature(ELicenseFeature.CONFIG_CRTTrueMax),
            HasRemoteConnection = LicenseAPI.HasFeature(ELicenseFeature.CONFIG_remoteConnection)
        };
    }
}
