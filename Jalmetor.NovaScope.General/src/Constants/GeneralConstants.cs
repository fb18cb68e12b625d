namespace Jalmetor.NovaScope.General.Constants
{
    /// <summary>
    /// This class stores general constants.
    /// </summary>
    public static class GeneralConstants
    {
        /// <summary>
        /// Offset for enum members for ELiveChannelColor.
        /// </summary>
        public const int NanoCoreEnumOffset = 1000;
    }
}
