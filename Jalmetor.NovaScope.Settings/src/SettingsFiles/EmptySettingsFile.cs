namespace Jalmetor.NovaScope.Settings.SettingsFiles
{
    #region Namespaces

    using System.Xml.Linq;

    #endregion Namespaces

    /// <summary>
    /// Container for the settings that are unable to read
    /// </summary>
    public sealed class EmptySettingsFile : RobustSettingsFile
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EmptySettingsFile"/> class.
        /// </summary>
        public EmptySettingsFile()
            : base()
        {
        }

        /// <summary>
        /// Read from the settings file.
        /// </summary>
        /// <param name="fullName">The full name of the settings file.</param>
        /// <param name="content">The content of the file, null if not found.</param>
        /// <returns>
        /// True if the file was found.
        /// </returns>
        protected override bool Read(string fullName, out XDocument content)
        {
            // There is never a backing file, so content is null and reads report that the file was
            // not found.
            content = null;
            return false;
        }

        /// <summary>
        /// Write the settings file.
        /// </summary>
        /// <param name="fullName">The full name of the settings file.</param>
        /// <param name="content">The content of the file</param>
        protected override void Write(string fullName, XDocument content)
        {
        }
    }
}
