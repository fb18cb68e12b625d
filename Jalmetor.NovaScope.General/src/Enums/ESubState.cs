namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// Main states of a measurement process of the MasterAppMode
    /// </summary>
    public enum ESubState
    {
        /// <summary>
        /// No measurement is done before. Shouldn't occur anymore...
        /// </summary>
        StateMachineStart,

        /// <summary>
        /// Subject has been uploaded to hardware.
        /// </summary>
        Entry,

        /// <summary>
        /// Sequences of a measurement are initiated. Sequences are often controlled by callback functions.
        /// </summary>
        During,

        /// <summary>
        /// Last activities and storing of values from the previous measurement. 
        /// </summary>
        Exit
    }
}
