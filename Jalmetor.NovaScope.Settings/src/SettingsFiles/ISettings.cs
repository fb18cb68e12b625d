using System.Xml.Linq;

namespace Jalmetor.NovaScope.Settings.SettingsFiles
{
    /// <summary>
    /// Each type occupies its own bit, so types can be combined and tested with bitwise operators.
    /// For example, Machine | Instrument is 6, and (6 &amp; Profile) is 0.
    /// </summary>
    [Flags]
    public enum ESettingsType
    {
        /// <summary>
        /// These settings are stored in the program folder
        /// Maintainer: this ought to be constant!
        /// </summary>
        System = 0b000001,

        /// <summary>
        /// These settings are stored under root/Man 
        /// </summary>
        Machine = 0b000010,

        /// <summary>
        /// These settings are stored under root/Ins
        /// </summary>
        Instrument = 0b000100,

        /// <summary>
        /// These settings are stored under the Profile (root/Users/<profile>)
        /// </summary>
        Profile = 0b001000,

        /// <summary>
        /// These settings start from a common set, and can be adjusted by the user.
        /// These settings typically are per instrument.
        /// </summary>
        State   = 0b010000,

        /// <summary>
        /// These settings are per instrument, but only kept in memory
        /// </summary>
        Transient = 0b100000
    }

    /// <summary>
    /// This interface describes any NovaScope settings class.
    /// Unfortunately, they are really diverse in structure, so it's not possible
    /// to give a predefined structure that is perfect for all. What this interface does
    /// is describe the functionality that they all have in common: being able to read or write
    /// from/to disk, and having a location where a certain set of settings should be stored.
    /// </summary>
    public interface ISettings
    {
        /// <summary>
        /// Builds this settings object's element. Implementations decide how settingsToStore is
        /// used.
        /// </summary>
        XElement CreateSettingsNode(ESettingsType settingsToStore);

        /// <summary>
        /// Receives the parent node that contains this object's element, as CrtSystemSettings
        /// expects.
        /// </summary>
        void ParseSettingsNode(XElement settingsRootNode);
    }
}
