namespace Jalmetor.Algorithms.License
{
    /// <summary>
    /// Model class that represents the license of which the Jalmetor NOVA algoritmes will check for
    /// presence of these features. Only features that are marked as Active will enable the algorithmes.
    /// </summary>
    public class License
    {
        /// <summary>
        /// A default license has every feature null and Found false; callers reading a feature must
        /// allow for null.
        /// </summary>
        public License()
        {
            Found = false;
        }

        /// <summary>
        /// Chains to the default constructor so Found starts false before Update recomputes it.
        /// </summary>
        internal License(LicenseAPI.SLicense license)
            : this()
        {
            Update(license);
        }

        public LicenseFeature Basic { get; private set; }

        /// <summary>
        /// Advanced hemodynamic license feature
        /// </summary>
        public LicenseFeature AdvancedHemodynamics { get; private set; }

        /// <summary>
        /// Arterial Stiffnesslicense feature
        /// </summary>
        public LicenseFeature AT { get; private set; }

        /// <summary>
        /// CRT true max license feature
        /// </summary>
        public LicenseFeature CRTTrueMax { get; private set; }

        /// <summary>
        /// Remote connection license feature
        /// </summary>
        public LicenseFeature RemoteConnection { get; private set; }

        /// <summary>
        /// GAT CNAP Algorithm license feature
        /// </summary>
        public LicenseFeature GAT { get; private set; }

        /// <summary>
        /// HIS License
        /// </summary>
        public LicenseFeature HIS { get; private set; }

        /// <summary>
        /// Returns if a license was found
        /// </summary>
        public bool Found { get; private set; }

        /// <summary>
        /// Updates the license from a struct
        /// </summary>
        /// <param name="license"></param>
        internal void Update(LicenseAPI.SLicense license)
        {
            // Each feature is paired with its enum id here, and the LicenseFeature constructor
            // sets Id after copying the struct, so the native Id field is overwritten by this
            // value.
            Basic = new LicenseFeature(license.Basic, ELicenseFeature.Basic);
            AdvancedHemodynamics = new LicenseFeature(license.AdvancedHemodynamics, ELicenseFeature.AdvancedHemodynamics);
            AT = new LicenseFeature(license.AT, ELicenseFeature.AT);
            CRTTrueMax = new LicenseFeature(license.CRTTrueMax, ELicenseFeature.CRTTrueMax);
            RemoteConnection = new LicenseFeature(license.RemoteConnection, ELicenseFeature.RemoteConnection);
            GAT = new LicenseFeature(license.GAT, ELicenseFeature.GAT);
            HIS = new LicenseFeature(license.HIS, ELicenseFeature.HIS);
            // Basic and HIS are left out on purpose by this expression, so a license with only
            // Basic or HIS active still reports Found as false.
            Found = (AdvancedHemodynamics.Active || AT.Active || CRTTrueMax.Active || RemoteConnection.Active || GAT.Active);
        }

        /// <summary>
        /// Returns this class as struct
        /// </summary>
        /// <returns></returns>
        internal LicenseAPI.SLicense ToStruct()
        {
            // HIS is never copied back, so the returned struct always has a zeroed HIS field, and
            // PcApplication is zeroed too.
            var license = new LicenseAPI.SLicense();
            license.Basic = Basic.ToStruct();
            license.AdvancedHemodynamics = AdvancedHemodynamics.ToStruct();
            license.AT = AT.ToStruct();
            license.CRTTrueMax = CRTTrueMax.ToStruct();
            license.RemoteConnection = RemoteConnection.ToStruct();
            license.GAT = GAT.ToStruct();
            return license;
        }
    }
}
