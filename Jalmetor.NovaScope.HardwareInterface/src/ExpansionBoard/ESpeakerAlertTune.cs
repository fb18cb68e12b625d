namespace Jalmetor.NovaScope.HardwareInterface.ExpansionBoard
{
    /// <summary>
    /// Enum listing the possible speaker alert tunes.
    /// </summary>
    public enum ESpeakerAlertTune
    {
        /// <summary>
        /// No defined alert state.
        /// </summary>
        None,

        /// <summary>
        /// General - this is a general category, use when none of the following categories are appropriate.
        /// </summary>
        General,

        /// <summary>
        /// Oxygen - Use when the alert is related to the delivery of oxygen, or the measured concentration of oxygen.
        /// </summary>
        Oxygen,

        /// <summary>
        /// Ventilation - Use when the alert is related to ventilation of the patient, or the measurement of respiratory function.
        /// </summary>
        Ventilation,

        /// <summary>
        /// Cardiovascular - Use when the alert is related to cardiovascular tests, cardiac care, or cardiovascular measurements.
        /// </summary>
        Cardiovascular,

        /// <summary>
        /// Temperature - Use when the alert is related to temperature measurements.
        /// </summary>
        Temperature,

        /// <summary>
        /// Drug Delivery - Use when the alert is related to delivery of medications.
        /// </summary>
        DrugDelivery,

        /// <summary>
        /// Perfusion - Use when the alert is related to perfusion.
        /// </summary>
        Perfusion,

        /// <summary>
        /// PowerFail - Use when the alert is related to the power failure of the device.
        /// </summary>
        PowerFail,

        /// <summary>
        /// LowAlarm defines the alert tone which is the lowest priority, use when none of the previous categories are appropriate.
        /// </summary>
        LowAlarm,

        /// <summary>
        /// Reminder - Use when there is a need to remind the clinical personnel of something, for example an unacknowledged low alert.
        /// </summary>
        Reminder
    }
}
