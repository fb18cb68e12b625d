namespace Jalmetor.NovaScope.General.Constants
{
    /// <summary>
    /// Extensions are stored without a leading dot.
    /// </summary>
    public static class FileExtensions
    {
        #region Shared

        /// <summary>
        /// File extension for data files used by Nova 7.2.x
        /// </summary>
        public const string DataFile = "nsd";

        /// <summary>
        /// File extension for data files used by legacy 7.0.x
        /// </summary>
        public const string LegacyDataFile = "bsd";

        /// <summary>
        /// File extension for temporary files that should not be seen by the end user.
        /// </summary>
        public const string TemporaryFile = "tmp";

        /// <summary>
        /// File extension for measurement file package.
        /// </summary>
        public const string CompressedMeasurement = "nsc";

        /// <summary>
        /// File extension for exported config file bundles.
        /// </summary>
        public const string CompressedLogs = "nsclog";

        /// <summary>
        /// File extension for exported profile files.
        /// </summary>
        public const string CompressedSettingProfiles = "nscsp";

        /// <summary>
        /// Export format XML containing protocol information.
        /// </summary>
        public const string ProtocolDescription = "xml";

        /// <summary>
        /// File extension for exporter creating semicolon-separated values.
        /// </summary>
        public const string DataExport = "csv";

        /// <summary>
        /// File extension for metadata export in xml
        /// </summary>
        public const string MetadataExport = "xml";

        /// <summary>
        /// File extension for screenshots
        /// </summary>
        public const string Screenshots = "jpg";

        /// <summary>
        /// File extension for PDF
        /// </summary>
        public const string Pdf = "pdf";

        #endregion Shared
    }
}
