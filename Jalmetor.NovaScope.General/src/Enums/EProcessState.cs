namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// Process state: None, Started, Busy, Stopped, Finished.
    /// </summary>
    public enum EProcessState
    {
        /// <summary>
        /// This is the default state of a process. 
        /// The other states are defined here, but cannot be
        /// implemented general, because each kind of process can have specific controls
        /// for those states.
        /// </summary>
        Inactive,

        /// <summary>
        /// The order is Inactive, Started, Busy, Stopped, Finished. The values are implicit, so
        /// inserting a member shifts every value after it.
        /// </summary>
        Started,
        Busy,
        Stopped,
        Finished
    }
}
