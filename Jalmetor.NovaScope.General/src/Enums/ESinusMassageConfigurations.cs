namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// This enum defines the available sinus massage configurations
    /// </summary>
    public enum ESinusMassageConfigurations
    {
        /// <summary>
        /// The massage is carried out on the left hand side of the neck first, 
        /// and then on the right hand side.
        /// </summary>
        Left_Right = 1,

        /// <summary>
        /// The massage is carried out on the right hand side of the neck first, 
        /// and then on the left hand side.
        /// </summary>
        Right_Left = 2,

        /// <summary>
        /// The massage is carried out on the right hand side of the neck only.
        /// </summary>
        Right = 3,

        /// <summary>
        /// The massage is carried out on the left hand side of the neck only.
        /// </summary>
        Left = 4,

        /// <summary>
        /// No configuration selected (default of the configuration control).
        /// </summary>
        None = 0
    }
}
