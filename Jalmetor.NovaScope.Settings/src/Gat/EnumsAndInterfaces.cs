/*
 * Defines the step types of the stand and cold pressor tests, the GAT procedure steps and the
 * Wi-Fi display pages. It also declares two interfaces that expose step durations as
 * SettingsValueMinMax<TimeSpan> values.
 */
namespace Jalmetor.NovaScope.Settings.Gat
{
    public enum EColdPressorTestStepType
    {
        BaseLine,
        ColdPressor,
        PostRemoval,
    }

    public enum EGATStepName
    {
        /// <summary>
        /// None is the first member with no explicit value, so it is 0 and the default of an
        /// uninitialized EGATStepName.
        /// </summary>
        None,
        Start,
        Calibrate,
        StepStabilize,
        DeepBreathing,
        StepCalibratePressure,
        StepConditionalCalibratePressure,
        StepSitDownBaseline,
        StepSupineBaseline,
        StepSitDown,
        StepSupine,
        StepValsalva,
        StepStandUpFromSitting,
        StepStandUpFromSupine,
        StepBreatheNormally,
        StepBaseline,
        StepResponse,
        PostRemoval,
        StepDeepBreathing,
        StepTiltTable,
        StepDrugAdministration,
        StepCarotidSinusMassageLeft,
        StepCarotidSinusMassageRight,
        StepPreMassage,
        StepPostMassage,
        StepColdPressor,
        StepMaxGrip,
        StepControlledGrip,
        StepCarotidSinusMassageWarning,
        StepRelax
    }

    public enum EStandTestStepType
    {
        BaselineSitting,
        BaselineLying,
        SitDownTestSitting,
        SitDownTestStanding,
        LieDownTestLying,
        LieDownTestStanding,
    }

    public enum EWifiPage
    {
        Home,
        ExhaleFeedback,
        GripFeedback,
        DeepBreathingFeedback,
        TableAngle,
        Instruction
    }

    public interface IDurationDetails
    {
        /// <summary>
        /// The property has a setter, so a caller can replace the whole SettingsValueMinMax
        /// instance, not just change its contents.
        /// </summary>
        SettingsValueMinMax<TimeSpan> Duration { get; set; }
    }

    /// <summary>
    /// Implementers must provide both Duration, inherited from IDurationDetails, and
    /// MaximumDuration, each with a public getter and setter.
    /// </summary>
    public interface IDurationWithConditionDetails : IDurationDetails
    {
        SettingsValueMinMax<TimeSpan> MaximumDuration { get; set; }
    }
}
