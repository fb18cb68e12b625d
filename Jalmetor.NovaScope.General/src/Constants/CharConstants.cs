namespace Jalmetor.NovaScope.General.Constants
{
    /// <summary>
    /// Characters used when reading device text.
    /// </summary>
    public static class CharConstants
    {
        /// <summary>
        /// The null character that pads fixed-length device text.
        /// </summary>
        public const char CharNull = '\0';
    }
}
