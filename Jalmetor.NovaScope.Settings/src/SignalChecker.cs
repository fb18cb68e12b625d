/*
 * Decides whether a signal, given as an enum value or a raw number, may be shown. The signal is
 * looked up in two static maps, one giving the licence features it needs and one giving the
 * hardware module it needs. The features are tested against the current licence settings and the
 * module against the identified hardware configuration, and both tests must pass. Both settings
 * are fetched lazily from SettingsManager through cached setting references, which are brought up
 * to date whenever they report a change, just before they are read. UpdateLicenseFromApi rebuilds
 * the licence flags from the licensing service and writes them through the same reference that the
 * checks read.
 */
using System;
using System.Collections.Generic;
using Jalmetor.Algorithms.License;
using Jalmetor.NovaScope.General.Enums;

namespace Jalmetor.NovaScope.Settings;

/// <summary>
/// Decides per signal whether it may be shown. The licence must grant one of its features and its
/// hardware module must be present.
/// All state is held in static fields shared by every caller.
/// </summary>
public static class SignalChecker
{
    /// <summary>
    /// Every entry holds a one-element array, so the loop in CheckLicenseAndHardware comes down to
    /// testing a single licence flag. A longer array would mean that any one of its features is
    /// enough. The keys must match those of HardwareSignalMapping, because both maps are read with
    /// the throwing indexer. PAirway is the only entry that needs GAT, and its hardware entry is
    /// Basic. With GAT granted and the Basic module present, it passes.
    /// </summary>
    private static readonly Dictionary<ESignalIdentifier, ELicenseFeature[]> LicenseSignalMapping = new()
    {
        { ESignalIdentifier.SysFinAP, [ELicenseFeature.Basic] },
        { ESignalIdentifier.SysReBAP, [ELicenseFeature.Basic] },
        { ESignalIdentifier.SysFinAPModelFlow, [ELicenseFeature.Basic] },
        { ESignalIdentifier.DiaFinAP, [ELicenseFeature.Basic] },
        { ESignalIdentifier.DiaReBAP, [ELicenseFeature.Basic] },
        { ESignalIdentifier.DiaFinAPModelFlow, [ELicenseFeature.Basic] },
        { ESignalIdentifier.MapFinAP, [ELicenseFeature.Basic] },
        { ESignalIdentifier.MapReBAP, [ELicenseFeature.Basic] },
        { ESignalIdentifier.MapFinAPModelFlow, [ELicenseFeature.Basic] },
        { ESignalIdentifier.ReBAP, [ELicenseFeature.Basic] },
        { ESignalIdentifier.HrAP, [ELicenseFeature.Basic] },
        { ESignalIdentifier.Hr, [ELicenseFeature.Basic] },
        { ESignalIdentifier.IbiAP, [ELicenseFeature.Basic] },
        { ESignalIdentifier.SysArmCuff, [ELicenseFeature.Basic] },
        { ESignalIdentifier.DiaArmCuff, [ELicenseFeature.Basic] },
        { ESignalIdentifier.MapArmCuff, [ELicenseFeature.Basic] },
        { ESignalIdentifier.HrArmCuff, [ELicenseFeature.Basic] },
        { ESignalIdentifier.ArmCuffPressure, [ELicenseFeature.Basic] },
        { ESignalIdentifier.EcgI, [ELicenseFeature.Basic] },
        { ESignalIdentifier.EcgRespRate, [ELicenseFeature.Basic] },
        { ESignalIdentifier.EcgRR, [ELicenseFeature.Basic] },
        { ESignalIdentifier.SpO2, [ELicenseFeature.Basic] },
        { ESignalIdentifier.SpO2HR, [ELicenseFeature.Basic] },
        { ESignalIdentifier.SpO2Wave, [ELicenseFeature.Basic] },
        { ESignalIdentifier.SpO2Mod, [ELicenseFeature.Basic] },
        { ESignalIdentifier.AnaIn1, [ELicenseFeature.Basic] },
        { ESignalIdentifier.AnaIn2, [ELicenseFeature.Basic] },
        { ESignalIdentifier.AnaOut1, [ELicenseFeature.Basic] },
        { ESignalIdentifier.AnaOut2, [ELicenseFeature.Basic] },
        { ESignalIdentifier.AnaOut3, [ELicenseFeature.Basic] },
        { ESignalIdentifier.AnaOut4, [ELicenseFeature.Basic] },
        { ESignalIdentifier.AnaOut5, [ELicenseFeature.Basic] },
        { ESignalIdentifier.AnaOut6, [ELicenseFeature.Basic] },
        { ESignalIdentifier.AnaOut7, [ELicenseFeature.Basic] },
        { ESignalIdentifier.AnaOut8, [ELicenseFeature.Basic] },
        { ESignalIdentifier.Undefined, [ELicenseFeature.Basic] },
        { ESignalIdentifier.FinAP, [ELicenseFeature.Basic] },
        { ESignalIdentifier.Pleth, [ELicenseFeature.Basic] },
        { ESignalIdentifier.Height, [ELicenseFeature.Basic] },
        { ESignalIdentifier.SV, [ELicenseFeature.AdvancedHemodynamics] },
        { ESignalIdentifier.CO, [ELicenseFeature.AdvancedHemodynamics] },
        { ESignalIdentifier.TPR, [ELicenseFeature.AdvancedHemodynamics] },
        { ESignalIdentifier.SVI, [ELicenseFeature.AdvancedHemodynamics] },
        { ESignalIdentifier.CI, [ELicenseFeature.AdvancedHemodynamics] },
        { ESignalIdentifier.TPRI, [ELicenseFeature.AdvancedHemodynamics] },
        { ESignalIdentifier.LVET, [ELicenseFeature.AdvancedHemodynamics] },
        { ESignalIdentifier.DpDtReBAP, [ELicenseFeature.AdvancedHemodynamics] },
        { ESignalIdentifier.ZAo, [ELicenseFeature.AdvancedHemodynamics] },
        { ESignalIdentifier.Cwk, [ELicenseFeature.AdvancedHemodynamics] },
        { ESignalIdentifier.BRS, [ELicenseFeature.AdvancedHemodynamics] },
        { ESignalIdentifier.ULF, [ELicenseFeature.AT] },
        { ESignalIdentifier.VLF, [ELicenseFeature.AT] },
        { ESignalIdentifier.LF, [ELicenseFeature.AT] },
        { ESignalIdentifier.HF, [ELicenseFeature.AT] },
        { ESignalIdentifier.LFNorm, [ELicenseFeature.AT] },
        { ESignalIdentifier.HFNorm, [ELicenseFeature.AT] },
        { ESignalIdentifier.LF_HFRatio, [ELicenseFeature.AT] },
        { ESignalIdentifier.PowerLaw, [ELicenseFeature.AT] },
        { ESignalIdentifier.SDNN, [ELicenseFeature.AT] },
        { ESignalIdentifier.SDANN, [ELicenseFeature.AT] },
        { ESignalIdentifier.RMSDD, [ELicenseFeature.AT] },
        { ESignalIdentifier.HRVI, [ELicenseFeature.AT] },
        { ESignalIdentifier.PNN50, [ELicenseFeature.AT] },
        { ESignalIdentifier.TP, [ELicenseFeature.AT] },
        { ESignalIdentifier.BeatClassification, [ELicenseFeature.AT] },
        { ESignalIdentifier.Marker, [ELicenseFeature.Basic] },
        { ESignalIdentifier.PhysiocalStatus, [ELicenseFeature.Basic] },
        { ESignalIdentifier.BeatArtifact, [ELicenseFeature.Basic] },
        { ESignalIdentifier.FinAPLvl, [ELicenseFeature.Basic] },
        { ESignalIdentifier.SpO2Blip, [ELicenseFeature.Basic] },
        { ESignalIdentifier.EcgII, [ELicenseFeature.Basic] },
        { ESignalIdentifier.EcgIII, [ELicenseFeature.Basic] },
        { ESignalIdentifier.EcgAvr, [ELicenseFeature.Basic] },
        { ESignalIdentifier.EcgAvl, [ELicenseFeature.Basic] },
        { ESignalIdentifier.EcgAvf, [ELicenseFeature.Basic] },
        { ESignalIdentifier.EcgC1, [ELicenseFeature.Basic] },
        { ESignalIdentifier.EcgRespWave, [ELicenseFeature.Basic] },
        { ESignalIdentifier.EcgHR, [ELicenseFeature.Basic] },
        { ESignalIdentifier.EcgHRValue, [ELicenseFeature.Basic] },
        { ESignalIdentifier.EcgPacingDetection, [ELicenseFeature.Basic] },
        { ESignalIdentifier.EcgStatus, [ELicenseFeature.Basic] },
        { ESignalIdentifier.EcgC2, [ELicenseFeature.Basic] },
        { ESignalIdentifier.EcgC3, [ELicenseFeature.Basic] },
        { ESignalIdentifier.EcgC4, [ELicenseFeature.Basic] },
        { ESignalIdentifier.EcgC5, [ELicenseFeature.Basic] },
        { ESignalIdentifier.EcgC6, [ELicenseFeature.Basic] },
        { ESignalIdentifier.ReAoP, [ELicenseFeature.AdvancedHemodynamics] },
        { ESignalIdentifier.Flow, [ELicenseFeature.AdvancedHemodynamics] },
        { ESignalIdentifier.Physiocal, [ELicenseFeature.Basic] },
        { ESignalIdentifier.NoBeat, [ELicenseFeature.Basic] },
        { ESignalIdentifier.IbiMF, [ELicenseFeature.Basic] },
        { ESignalIdentifier.HrMF, [ELicenseFeature.Basic] },
        { ESignalIdentifier.SPTI, [ELicenseFeature.AdvancedHemodynamics] },
        { ESignalIdentifier.RPP, [ELicenseFeature.AdvancedHemodynamics] },
        { ESignalIdentifier.DPTI, [ELicenseFeature.AdvancedHemodynamics] },
        { ESignalIdentifier.DPTIPerSPTI, [ELicenseFeature.AdvancedHemodynamics] },
        { ESignalIdentifier.RP, [ELicenseFeature.AdvancedHemodynamics] },
        { ESignalIdentifier.MaxAortaArea, [ELicenseFeature.AdvancedHemodynamics] },
        { ESignalIdentifier.BSA, [ELicenseFeature.AdvancedHemodynamics] },
        { ESignalIdentifier.PAirway, [ELicenseFeature.GAT] },
        { ESignalIdentifier.AverageCO, [ELicenseFeature.AdvancedHemodynamics] },
        { ESignalIdentifier.finApHcu, [ELicenseFeature.Basic] },
        { ESignalIdentifier.Constant, [ELicenseFeature.Basic] },
        { ESignalIdentifier.SineWave, [ELicenseFeature.Basic] },
        { ESignalIdentifier.BlockWave, [ELicenseFeature.Basic] },
        { ESignalIdentifier.InvertedFin, [ELicenseFeature.Basic] },
        { ESignalIdentifier.InvertedHeight, [ELicenseFeature.Basic] },
        { ESignalIdentifier.InvertedIbi, [ELicenseFeature.Basic] },
        { ESignalIdentifier.AverageSys, [ELicenseFeature.Basic] },
        { ESignalIdentifier.AverageMap, [ELicenseFeature.Basic] },
        { ESignalIdentifier.AverageFin, [ELicenseFeature.Basic] },
        { ESignalIdentifier.File000, [ELicenseFeature.Basic] },
        { ESignalIdentifier.File001, [ELicenseFeature.Basic] },
        { ESignalIdentifier.File002, [ELicenseFeature.Basic] },
        { ESignalIdentifier.File003, [ELicenseFeature.Basic] },
        { ESignalIdentifier.File004, [ELicenseFeature.Basic] },
        { ESignalIdentifier.File005, [ELicenseFeature.Basic] },
        { ESignalIdentifier.File006, [ELicenseFeature.Basic] },
        { ESignalIdentifier.File007, [ELicenseFeature.Basic] },
        { ESignalIdentifier.File008, [ELicenseFeature.Basic] },
        { ESignalIdentifier.File009, [ELicenseFeature.Basic] },
        { ESignalIdentifier.File010, [ELicenseFeature.Basic] },
        { ESignalIdentifier.File011, [ELicenseFeature.Basic] },
        { ESignalIdentifier.File012, [ELicenseFeature.Basic] },
        { ESignalIdentifier.File013, [ELicenseFeature.Basic] },
        { ESignalIdentifier.File014, [ELicenseFeature.Basic] },
        { ESignalIdentifier.File015, [ELicenseFeature.Basic] },
        { ESignalIdentifier.HrSource, [ELicenseFeature.Basic] },
        { ESignalIdentifier.HrSourceSignal, [ELicenseFeature.Basic] }
    };

    /// <summary>
    /// Maps each signal to the one hardware module it needs, independently of its licence features.
    /// The AT parameters need the arm cuff.
    /// </summary>
    private static readonly Dictionary<ESignalIdentifier, EHardwareModule> HardwareSignalMapping = new()
    {
        { ESignalIdentifier.SysFinAP, EHardwareModule.Basic },
        { ESignalIdentifier.SysReBAP, EHardwareModule.Basic },
        { ESignalIdentifier.SysFinAPModelFlow, EHardwareModule.Basic },
        { ESignalIdentifier.DiaFinAP, EHardwareModule.Basic },
        { ESignalIdentifier.DiaReBAP, EHardwareModule.Basic },
        { ESignalIdentifier.DiaFinAPModelFlow, EHardwareModule.Basic },
        { ESignalIdentifier.MapFinAP, EHardwareModule.Basic },
        { ESignalIdentifier.MapReBAP, EHardwareModule.Basic },
        { ESignalIdentifier.MapFinAPModelFlow, EHardwareModule.Basic },
        { ESignalIdentifier.ReBAP, EHardwareModule.Basic },
        { ESignalIdentifier.HrAP, EHardwareModule.Basic },
        { ESignalIdentifier.Hr, EHardwareModule.Basic },
        { ESignalIdentifier.IbiAP, EHardwareModule.Basic },
        { ESignalIdentifier.SysArmCuff, EHardwareModule.ArmCuff },
        { ESignalIdentifier.DiaArmCuff, EHardwareModule.ArmCuff },
        { ESignalIdentifier.MapArmCuff, EHardwareModule.ArmCuff },
        { ESignalIdentifier.HrArmCuff, EHardwareModule.ArmCuff },
        { ESignalIdentifier.ArmCuffPressure, EHardwareModule.ArmCuff },
        { ESignalIdentifier.EcgI, EHardwareModule.ECG },
        { ESignalIdentifier.EcgRespRate, EHardwareModule.Respiration },
        { ESignalIdentifier.EcgRR, EHardwareModule.ECG },
        { ESignalIdentifier.SpO2, EHardwareModule.SpO2 },
        { ESignalIdentifier.SpO2HR, EHardwareModule.SpO2 },
        { ESignalIdentifier.SpO2Wave, EHardwareModule.SpO2 },
        { ESignalIdentifier.SpO2Mod, EHardwareModule.SpO2 },
        { ESignalIdentifier.AnaIn1, EHardwareModule.AnalogIO },
        { ESignalIdentifier.AnaIn2, EHardwareModule.AnalogIO },
        { ESignalIdentifier.AnaOut1, EHardwareModule.AnalogIO },
        { ESignalIdentifier.AnaOut2, EHardwareModule.AnalogIO },
        { ESignalIdentifier.AnaOut3, EHardwareModule.AnalogIO },
        { ESignalIdentifier.AnaOut4, EHardwareModule.AnalogIO },
        { ESignalIdentifier.AnaOut5, EHardwareModule.AnalogIO },
        { ESignalIdentifier.AnaOut6, EHardwareModule.AnalogIO },
        { ESignalIdentifier.AnaOut7, EHardwareModule.AnalogIO },
        { ESignalIdentifier.AnaOut8, EHardwareModule.AnalogIO },
        { ESignalIdentifier.Undefined, EHardwareModule.Basic },
        { ESignalIdentifier.FinAP, EHardwareModule.Basic },
        { ESignalIdentifier.Pleth, EHardwareModule.Basic },
        { ESignalIdentifier.Height, EHardwareModule.Basic },
        { ESignalIdentifier.SV, EHardwareModule.Basic },
        { ESignalIdentifier.CO, EHardwareModule.Basic },
        { ESignalIdentifier.TPR, EHardwareModule.Basic },
        { ESignalIdentifier.SVI, EHardwareModule.Basic },
        { ESignalIdentifier.CI, EHardwareModule.Basic },
        { ESignalIdentifier.TPRI, EHardwareModule.Basic },
        { ESignalIdentifier.LVET, EHardwareModule.Basic },
        { ESignalIdentifier.DpDtReBAP, EHardwareModule.Basic },
        { ESignalIdentifier.ZAo, EHardwareModule.Basic },
        { ESignalIdentifier.Cwk, EHardwareModule.Basic },
        { ESignalIdentifier.BRS, EHardwareModule.Basic },
        { ESignalIdentifier.ULF, EHardwareModule.ArmCuff },
        { ESignalIdentifier.VLF, EHardwareModule.ArmCuff },
        { ESignalIdentifier.LF, EHardwareModule.ArmCuff },
        { ESignalIdentifier.HF, EHardwareModule.ArmCuff },
        { ESignalIdentifier.LFNorm, EHardwareModule.ArmCuff },
        { ESignalIdentifier.HFNorm, EHardwareModule.ArmCuff },
        { ESignalIdentifier.LF_HFRatio, EHardwareModule.ArmCuff },
        { ESignalIdentifier.PowerLaw, EHardwareModule.ArmCuff },
        { ESignalIdentifier.SDNN, EHardwareModule.ArmCuff },
        { ESignalIdentifier.SDANN, EHardwareModule.ArmCuff },
        { ESignalIdentifier.RMSDD, EHardwareModule.ArmCuff },
        { ESignalIdentifier.HRVI, EHardwareModule.ArmCuff },
        { ESignalIdentifier.PNN50, EHardwareModule.ArmCuff },
        { ESignalIdentifier.TP, EHardwareModule.ArmCuff },
        { ESignalIdentifier.BeatClassification, EHardwareModule.ArmCuff },
        { ESignalIdentifier.Marker, EHardwareModule.Basic },
        { ESignalIdentifier.PhysiocalStatus, EHardwareModule.Basic },
        { ESignalIdentifier.BeatArtifact, EHardwareModule.Basic },
        { ESignalIdentifier.FinAPLvl, EHardwareModule.Basic },
        { ESignalIdentifier.SpO2Blip, EHardwareModule.SpO2 },
        { ESignalIdentifier.EcgII, EHardwareModule.ECG },
        { ESignalIdentifier.EcgIII, EHardwareModule.ECG },
        { ESignalIdentifier.EcgAvr, EHardwareModule.ECG },
        { ESignalIdentifier.EcgAvl, EHardwareModule.ECG },
        { ESignalIdentifier.EcgAvf, EHardwareModule.ECG },
        { ESignalIdentifier.EcgC1, EHardwareModule.ECG },
        { ESignalIdentifier.EcgRespWave, EHardwareModule.Respiration },
        { ESignalIdentifier.EcgHR, EHardwareModule.ECG },
        { ESignalIdentifier.EcgHRValue, EHardwareModule.ECG },
        { ESignalIdentifier.EcgPacingDetection, EHardwareModule.ECG },
        { ESignalIdentifier.EcgStatus, EHardwareModule.ECG },
        { ESignalIdentifier.EcgC2, EHardwareModule.ECG },
        { ESignalIdentifier.EcgC3, EHardwareModule.ECG },
        { ESignalIdentifier.EcgC4, EHardwareModule.ECG },
        { ESignalIdentifier.EcgC5, EHardwareModule.ECG },
        { ESignalIdentifier.EcgC6, EHardwareModule.ECG },
        { ESignalIdentifier.ReAoP, EHardwareModule.Basic },
        { ESignalIdentifier.Flow, EHardwareModule.Basic },
        { ESignalIdentifier.Physiocal, EHardwareModule.Basic },
        { ESignalIdentifier.NoBeat, EHardwareModule.Basic },
        { ESignalIdentifier.IbiMF, EHardwareModule.Basic },
        { ESignalIdentifier.HrMF, EHardwareModule.Basic },
        { ESignalIdentifier.SPTI, EHardwareModule.Basic },
        { ESignalIdentifier.RPP, EHardwareModule.Basic },
        { ESignalIdentifier.DPTI, EHardwareModule.Basic },
        { ESignalIdentifier.DPTIPerSPTI, EHardwareModule.Basic },
        { ESignalIdentifier.RP, EHardwareModule.Basic },
        { ESignalIdentifier.MaxAortaArea, EHardwareModule.Basic },
        { ESignalIdentifier.BSA, EHardwareModule.Basic },
        { ESignalIdentifier.PAirway, EHardwareModule.Basic },
        { ESignalIdentifier.AverageCO, EHardwareModule.Basic },
        { ESignalIdentifier.finApHcu, EHardwareModule.Basic },
        { ESignalIdentifier.Constant, EHardwareModule.Basic },
        { ESignalIdentifier.SineWave, EHardwareModule.Basic },
        { ESignalIdentifier.BlockWave, EHardwareModule.Basic },
        { ESignalIdentifier.InvertedFin, EHardwareModule.Basic },
        { ESignalIdentifier.InvertedHeight, EHardwareModule.Basic },
        { ESignalIdentifier.InvertedIbi, EHardwareModule.Basic },
        { ESignalIdentifier.AverageSys, EHardwareModule.Basic },
        { ESignalIdentifier.AverageMap, EHardwareModule.Basic },
        { ESignalIdentifier.AverageFin, EHardwareModule.Basic },
        { ESignalIdentifier.File000, EHardwareModule.Basic },
        { ESignalIdentifier.File001, EHardwareModule.Basic },
        { ESignalIdentifier.File002, EHardwareModule.Basic },
        { ESignalIdentifier.File003, EHardwareModule.Basic },
        { ESignalIdentifier.File004, EHardwareModule.Basic },
        { ESignalIdentifier.File005, EHardwareModule.Basic },
        { ESignalIdentifier.File006, EHardwareModule.Basic },
        { ESignalIdentifier.File007, EHardwareModule.Basic },
        { ESignalIdentifier.File008, EHardwareModule.Basic },
        { ESignalIdentifier.File009, EHardwareModule.Basic },
        { ESignalIdentifier.File010, EHardwareModule.Basic },
        { ESignalIdentifier.File011, EHardwareModule.Basic },
        { ESignalIdentifier.File012, EHardwareModule.Basic },
        { ESignalIdentifier.File013, EHardwareModule.Basic },
        { ESignalIdentifier.File014, EHardwareModule.Basic },
        { ESignalIdentifier.File015, EHardwareModule.Basic },
        { ESignalIdentifier.HrSource, EHardwareModule.Basic },
        { ESignalIdentifier.HrSourceSignal, EHardwareModule.Basic }
    };

    /// <summary>
    /// Stays null until the first read or write of the LicenseSettings property. Nothing here sets
    /// it back to null, so the first lookup is reused by every later access from any caller.
    /// </summary>
    private static SettingReference<LicenseSettings> licenseSettingsRef;
    /// <summary>
    /// Stays null until the first read of DeviceIdentificationResults and is then reused. No code
    /// here writes through it.
    /// </summary>
    private static SettingReference<DeviceIdentificationResults> deviceIdentificationResultsRef;

    /// <summary>
    /// Every licence flag test goes through this property. Reading it may refresh the cached
    /// setting, and writing it replaces the setting held by the reference.
    /// </summary>
    private static LicenseSettings LicenseSettings
    {
        get
        {
            // Lazy lookup. The first access, whether a read or a write, asks SettingsManager for
            // the reference.
            if(licenseSettingsRef == null)
            {
                // nameof gives the key "LicenseSettings", so renaming this property would change
                // which setting is looked up.
                licenseSettingsRef = SettingsManager.Instance.GetSetting<LicenseSettings>(nameof(LicenseSettings));
            }

            // Refreshing before returning lets a change made elsewhere show up in the next check.
            // The check runs on each property read, and the switch below reads the property once
            // for each feature it tests.
            if (licenseSettingsRef.IsChanged)
            {
                licenseSettingsRef.Update();
            }

            // Returns whatever the reference holds after the optional refresh.
            return licenseSettingsRef.Setting;
        }
        // Used by UpdateLicenseFromApi to store the rebuilt licence settings.
        set
        {
            // Repeats the getter's null check so that a write made before any read still has a
            // reference to write to. In UpdateLicenseFromApi the getter has already run to build
            // the copy, so the reference exists by then.
            if (licenseSettingsRef == null)
            {
                licenseSettingsRef = SettingsManager.Instance.GetSetting<LicenseSettings>(nameof(LicenseSettings));
            }

            // The value goes straight into the reference with no Update call. What
            // SettingReference does with it from there is up to that class.
            licenseSettingsRef.Setting = value;
        }
    }

    /// <summary>
    /// Read-only. Nothing here writes the hardware configuration; only the reference's own refresh
    /// changes what this returns.
    /// </summary>
    private static DeviceIdentificationResults DeviceIdentificationResults
    {
        get
        {
            // Lazy lookup on the first read, in the same way as the licence property.
            if (deviceIdentificationResultsRef == null)
            {
                // The key is a string literal, not derived from the property name, so renaming
                // this property does not affect the lookup.
                deviceIdentificationResultsRef = SettingsManager.Instance.GetSetting<DeviceIdentificationResults>("DeviceIdentificationResult");
            }

            // Refreshes the cached device results when the reference reports a change, so newly
            // identified hardware is seen on the next check.
            if (deviceIdentificationResultsRef.IsChanged)
            {
                deviceIdentificationResultsRef.Update();
            }

            // May return null. The hardware test in CheckLicenseAndHardware treats a null result
            // as "no hardware present".
            return deviceIdentificationResultsRef.Setting;
        }
    }

    /// <summary>
    /// Entry point for callers that hold a raw signal number. For example, a number that matches no
    /// named ESignalIdentifier member returns false without touching either settings reference.
    /// </summary>
    public static bool CheckLicenseAndHardware(int signalNumber)
    {
        // Enum.IsDefined accepts only values that have a name in the enum. The && stops before the
        // cast and the map lookups, so an unnamed number can never reach the throwing indexer. A
        // named value that is missing from the maps would still throw there.
        return Enum.IsDefined(typeof(ESignalIdentifier), signalNumber) &&
            CheckLicenseAndHardware((ESignalIdentifier)signalNumber);
    }

    /// <summary>
    /// A value cast from a number that has no entry in LicenseSignalMapping makes the indexer below
    /// throw KeyNotFoundException, because this overload has no IsDefined guard.
    /// </summary>
    public static bool CheckLicenseAndHardware(ESignalIdentifier signalIdentifier)
    {
        // The indexer throws for a signal without an entry, so every signal a caller can pass
        // needs a line in this map.
        var neededFeatures = LicenseSignalMapping[signalIdentifier];
        // Starts false so that a feature the switch does not handle leaves the signal unlicensed.
        var licensed = false;
        // Each pass overwrites licensed with the flag for one feature. A true result breaks out at
        // once, so a later false can never undo an earlier grant.
        foreach (var neededFeature in neededFeatures)
        {
            // Maps each feature to its flag on the licence settings. Each case reads the
            // LicenseSettings property afresh, and with it any pending refresh.
            switch (neededFeature)
            {
                // Basic is the feature most entries list. UpdateLicenseFromApi forces this flag
                // true, so after a refresh these signals depend only on their hardware.
                case ELicenseFeature.Basic:
                    licensed = LicenseSettings.HasBasic;
                    break;
                // For example, SV lists only AdvancedHemodynamics. With that flag false, licensed
                // stays false and SV is hidden even though its module, Basic, is present.
                case ELicenseFeature.AdvancedHemodynamics:
                    licensed = LicenseSettings.HasAdvancedHemodynamics;
                    break;
                // The AT signals, ULF through BeatClassification, pass only when this flag is set
                // and the ArmCuff module is present.
                case ELicenseFeature.AT:
                    licensed = LicenseSettings.HasAT;
                    break;
                // No entry in LicenseSignalMapping lists CRTTrueMax or
                // RemoteConnection. These two cases are reached only once a mapping entry
                // names them.
                case ELicenseFeature.CRTTrueMax:
                    licensed = LicenseSettings.HasCRTTrueMax;
                    break;
                // GAT is reached only through the PAirway entry.
                case ELicenseFeature.GAT:
                    licensed = LicenseSettings.HasGAT;
                    break;
                case ELicenseFeature.RemoteConnection:
                    licensed = LicenseSettings.HasRemoteConnection;
                    break;
                // A feature with no case leaves licensed as it was. That is false here, since a
                // true value would already have ended the loop.
                default:break;
            }

            // The features listed for one signal are alternatives. The first one the licence
            // grants ends the loop. An empty feature array leaves the signal unlicensed.
            if (licensed)
            {
                // Stops at the first granted feature, so later features in the array are not read.
                break;
            }
        }

        // This lookup runs even when the licence check failed, so a signal missing from
        // HardwareSignalMapping throws regardless of its licence.
        var neededHardware = HardwareSignalMapping[signalIdentifier];
        // HasFlag is true only when every bit of neededHardware is set in HardwareConfiguration.
        // For example, ULF needs ArmCuff, so a configuration with the ArmCuff bit passes. A null
        // device result makes the ?. chain null, and ?? turns that into false.
        var hardwarePresent = DeviceIdentificationResults?.HardwareConfiguration.HasFlag(neededHardware) ?? false;

        // Undefined has entries in both maps so that the lookups above succeed. This check makes it
        // return false whatever the licence and hardware.
        return signalIdentifier != ESignalIdentifier.Undefined &&
               licensed &&
               hardwarePresent;
    }

    /// <summary>
    /// Refreshes the licence flags from LicenseAPI, calling HasFeature once for each feature except
    /// Basic. It builds the new settings from a copy of the current ones, read through the getter,
    /// and stores them through the setter. The checks read the flags back through that same getter.
    /// </summary>
    public static void UpdateLicenseFromApi()
    {
        // The copy constructor carries over the other fields of the current settings, and the
        // initializer then overwrites only the licence flags. HasBasic is set true regardless of
        // the licensing service, so every Basic signal counts as licensed after a refresh.
        LicenseSettings = new LicenseSettings(LicenseSettings)
        {
            HasBasic = true,
            HasAdvancedHemodynamics = LicenseAPI.HasFeature(ELicenseFeature.AdvancedHemodynamics),
            HasAT = LicenseAPI.HasFeature(ELicenseFeature.AT),
            HasGAT = LicenseAPI.HasFeature(ELicenseFeature.GAT),
            HasCRTTrueMax = LicenseAPI.HasFeature(ELicenseFeature.CRTTrueMax),
            HasRemoteConnection = LicenseAPI.HasFeature(ELicenseFeature.RemoteConnection)
        };
    }
}
