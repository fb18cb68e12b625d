namespace Jalmetor.NovaScope.General.Enums.GAT
{
    /// <summary>
    /// Maneuvers that can be listed in a GAT protocol. Not alarm-relevant.
    /// </summary>
    /// <next>EGATManeuverStep</next>
    public enum EGATManeuver
    {
        /// <summary>
        /// Undefinied maneuver
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Double check for idleness of the instrument
        /// </summary>
        Idle,

        /// <summary>
        /// Stabilize and Calibrate of physiological signals
        /// </summary>
        StabilizeAndCalibrate,

        /// <summary>
        /// Valsalva maneuver is generally a forceful attempt to exhale
        /// with a closed glottis that is usually performed against a closed airway
        /// </summary>
        Valsalva,

        /// <summary>
        /// Stand test maneuver is measuring different physiological signals 
        /// while the subject is changing the position
        /// </summary>
        StandTest,

        /// <summary>
        /// Deep breathing test observe that respiratory sinus arrhythmia or RSA 
        /// is a physiological phenomenon whereby the heart beats fasterwhen 
        /// we breathe in and slower when we breathe out. This maneuver uses 
        /// RSA based heart rates to assess the autonomic balance of the body
        /// </summary>
        DeepBreathingTest,

        /// <summary>
        /// Tilt table test is to assess the autonomic nervous system by evaluating 
        /// the baroreflex hypothesis when the subject changes body position
        /// </summary>
        TiltTableTest,

        /// <summary>
        /// If one participant put their hand into ice-cold water, the rise in peripheral 
        /// systemic resistance resulted in rise in systemic blood pressure in both 
        /// participants. Cold Pressor Test is based on this physiological phenomena.
        /// </summary>
        ColdPressorTest,

        /// <summary>
        /// Hand Grip Test is based on the capacity of the heart to increase its 
        /// pumping in response to the increasing muscular activity and the need 
        /// for oxygen uptake. As a result there is a rise in systolic blood pressure
        /// </summary>
        HandGripTest,

        /// <summary>
        /// This maneuver is for drugs administration by syringe during assessment
        /// </summary>
        DrugsAdministrationTest,

        /// <summary>
        /// Carotid sinus massage (CSM) is used to slow the heartrate in some 
        /// tachyarrhythmias. It may be done manually by a clinician, or by 
        /// an ECG gated device with a motor and a plunger.
        /// </summary>
        CarotidSinusMassageTest
    }
}
