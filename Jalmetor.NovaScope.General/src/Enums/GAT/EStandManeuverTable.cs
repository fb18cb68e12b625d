namespace Jalmetor.NovaScope.General.Enums.GAT
{
    /// <summary>
    /// This enum defines values of stand maneuver table in GAT for using 
    /// the corresponding static tabdatas. 
    /// </summary>
    public enum EStandManeuverTable
    {
        /// <summary>
        /// The table is unknown.
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// Use the static tabdata(AT table) from the AT table.
        /// </summary>
        At = 1,

        /// <summary>
        /// Use the static tabdata(Within table) from the Within table.
        /// </summary>
        Within = 2,

        /// <summary>
        /// Use the static tabdata(Delta table) from the Delta table.
        /// </summary>
        Delta = 3
    }
}
