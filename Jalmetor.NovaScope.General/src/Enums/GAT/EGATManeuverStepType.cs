namespace Jalmetor.NovaScope.General.Enums.GAT
{
    /// <summary>
    /// This enum defines possible step types for GAT maneuver steps.
    /// </summary>
    public enum EGATManeuverStepType
    {
        /// <summary>
        /// Step proceeds after confirmation by Operator or Physician
        /// </summary>
        UserControlled = 0,

        /// <summary>
        /// Step proceeds automatically after the specified time has elapsed
        /// </summary>
        TimeControlled,

        /// <summary>
        /// Pressure calibration is done by Arm Cuff
        /// </summary>
        CalibratePressure,

        /// <summary>
        /// Pressure is measured by Arm Cuff
        /// </summary>
        ArmCuffMeasuring,

        /// <summary>
        /// Pressure sensor and target pressure to be shown on display
        /// </summary>
        PressureFeedback,

        /// <summary>
        /// Pressure sensor to be shown on display
        /// </summary>
        PressureFeedbackRest,

        /// <summary>
        /// NovaScope's idle animation is displayed as the encouragement for deep breathing
        /// </summary>
        DeepBreathing,

        /// <summary>
        /// Force loop during Hand Grip Test to detetmine maximum grip force
        /// </summary>
        MaxGripForce,

        /// <summary>
        /// Dynamical displaying of grip force and cube, realizing a PI control
        /// </summary>
        ControlledGripForce,

        /// <summary>
        /// Tilt table is shown on display in current position
        /// </summary>
        TiltTable,

        /// <summary>
        /// Draw a syringe to represent drug administration
        /// </summary>
        DrugAdministration,

        /// <summary>
        /// Display the left or right index finger in order to press the corresponding
        /// button in the user interface or IoBox, which will trigger sinus massage
        /// </summary>
        SinusMassage,

        /// <summary>
        /// To make the subject stop exercising while measurements are continuing, 
        /// give a periodic reminding that stabilization should ensured.
        /// </summary>
        Stabilize
    }
}
