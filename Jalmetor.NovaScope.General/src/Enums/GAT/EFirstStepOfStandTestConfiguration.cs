namespace Jalmetor.NovaScope.General.Enums.GAT
{
    /// <summary>
    /// This enum defines the available first steps for the stand test configurations.
    /// </summary>
    public enum EFirstStepOfStandTestConfiguration
    {
        /// <summary>
        /// Sitting is the first step for the stand test maneuver configuration.
        /// </summary>
        Sitting = 1,

        /// <summary>
        /// Supine is the first step for the stand test maneuver configuration.
        /// </summary>
        Supine
    }
}
