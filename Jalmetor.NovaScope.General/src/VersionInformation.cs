using System;

namespace Jalmetor.NovaScope.General
{
    /// <summary>
    /// This class is referenced by many projects, so it should never reference any other project!
    /// </summary>
    public static class VersionInformation
    {
        /// <summary>
        /// <remarks>
        /// Version number format: yyyyMMdd_S.Vm.Mm.Rb
        /// yyyyMMdd : year, month and day (UTC) of the revision
        /// m : major release version
        /// M : minor release version
        /// b : revision / build number
        /// S : specialization from product portfolio
        ///         (F: NovaScope Jalmetor Only
        ///          G: GAT
        ///          D: NovaScope for Dutch Doctors
        ///          U: NovaScope for UK Doctors
        ///          P: NovaScope for Portapres)
        /// </remarks>
        /// </summary>
        public static readonly string Version = "20250703_D.V1.15.R2326";

        /// <summary>
        /// This flag indicates if the version is a release.
        /// </summary>
        public static readonly bool IsRelease = true;
    }
}
