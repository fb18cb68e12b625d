namespace Jalmetor.NovaScope.General.Enums
{
    /// <summary>
    /// All tasks executable by StarterApp.
    /// </summary>
    public enum EStarterAppTask
    {
        /// <summary>
        /// Nothing should be done.
        /// </summary>
        None,

        /// <summary>
        /// Prepare for update: e.g. renaming of backup / current directory.
        /// </summary>
        PrepareUpdate,

        /// <summary>
        /// Apply update: copy update into current directory.
        /// </summary>
        ApplyUpdate,

        /// <summary>
        /// Finalize update: delete renamed backup directory.
        /// </summary>
        FinalizeUpdate,

        /// <summary>
        /// Start software.
        /// </summary>
        StartSoftware,

        /// <summary>
        /// Update license.
        /// </summary>
        UpdateLicense
    }
}
