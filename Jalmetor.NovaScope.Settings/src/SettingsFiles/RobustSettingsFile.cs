namespace Jalmetor.NovaScope.Settings.SettingsFiles
{
    #region Using Directives
    using Jalmetor.NovaScope.General;

    #endregion
    /// <summary>
    /// Defines a robust settings file.
    /// </summary>
    public class RobustSettingsFile : RobustXmlFile
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RobustSettingsFile"/> class.
        /// </summary>
        /// <param name="fullPath">The full path.</param>
        public RobustSettingsFile(string fullPath)
            : base(fullPath)
        {
            // Empty.
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RobustSettingsFile"/> class.
        /// </summary>
        protected RobustSettingsFile()
        {
            // Empty.
        }
    }
}
