/*
 * Provides process-wide lookup of localized texts and culture-dependent date and time formatting
 * through the single Instance. The constructor reads the supported cultures from the factory
 * settings, loads the en-US texts as the fallback dictionary and selects en-US. Selecting a
 * culture through CurrentCultureString reloads currentDictionary from that culture's file under
 * the Languages folder, then fills missing keys from the en-US file. After AttachRegionalSettings,
 * each SettingChanged event may switch to the culture named in the regional settings and replaces
 * date or time formats the current culture does not list. GetString falls back from the current
 * texts to the invariant ones and finally to the key.
 */
namespace Jalmetor.NovaScope.Settings.LanguageStore
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Xml.Linq;
    using Jalmetor.NovaScope.General;


    /// <summary>
    /// The constructor is private, so Instance is the only object; the static property initializer
    /// runs the constructor, which reads the language files, when the type is first used.
    /// </summary>
    public sealed class LanguageStore
    {
        #region Fields

        private const string LanguageFileExtension = ".lang.csv";
        private const string RelativeLanguagesPath = "Languages";
        private const string DateTimeFilePartFormat = "yyyy-MM-dd__HH_mm_ss";

        /// <summary>
        /// Fixed to en-US; its texts form invariantDictionary and are merged into every other
        /// culture's dictionary.
        /// </summary>
        private readonly CultureInfo invariantCulture;
        private readonly LanguageDictionary invariantDictionary;
        /// <summary>
        /// Replaced on each culture change; the constructor sets it through CurrentCultureString.
        /// </summary>
        private LanguageDictionary? currentDictionary;
        /// <summary>
        /// Null until AttachRegionalSettings is called; while it is null, the format properties
        /// return empty strings and CheckDateTimeFormat returns at once.
        /// </summary>
        private SettingReference<RegionalSettings>? regionalSettingsRef;

        /// <summary>
        /// Filled only in the constructor, which adds en-US when the factory settings yield no
        /// culture.
        /// </summary>
        private readonly List<CultureInfo> supportedCultures = [];
        #endregion

        #region Constructor
        private LanguageStore()
        {
            // Determine supported cultures from setting file
            try
            {
                // Registering this provider lets Encoding.GetEncoding accept the ANSI code pages
                // that LoadLanguage requests, which .NET Core does not include by default.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

                if (FactorySettings.Instance.SupportedCultures is not null)
                {
                    foreach (XElement element in FactorySettings.Instance.SupportedCultures.Elements())
                    {
                        // Elements whose CultureInfo attribute is missing or empty are skipped. An
                        // invalid culture name makes new CultureInfo throw, and the catch below
                        // swallows it, keeping the cultures added so far.
                        string key = element.Attribute("CultureInfo").ParseString(string.Empty);

                        if (!string.IsNullOrEmpty(key))
                        {
                            this.supportedCultures.Add(new CultureInfo(key));
                        }
                    }
                }
            }
            catch
            {
                // NOTE: use fallback.
                // Occurs in unit tests where .config file is not available.
            }

            // Also reached after an exception, so the list holds at least one culture.
            if (this.supportedCultures.Count < 1)
            {
                // Use fall back
                this.supportedCultures.Add(new CultureInfo("en-US"));
            }

            // Initialize and load invariant language
            this.invariantCulture = new CultureInfo("en-US");
            // LanguageDirectory throws when ApplicationRootPath is null, and this call is outside
            // the try block above, so that exception leaves the constructor.
            this.invariantDictionary = this.LoadLanguage(this.invariantCulture, new LanguageDictionary());

            // Make sure that CurrentCulture is not null
            this.CurrentCulture = null!;

            // Initialize, configured language or fall back to supported en-US
            this.CurrentCultureString = "en-US";
        }
        #endregion

        #region Properties

        /// <summary>
        /// The SingletonInstance of this class.
        /// </summary>
        public static LanguageStore Instance { get; } = new LanguageStore();

        /// <summary>
        /// After construction it is always one of supportedCultures or the en-US invariant culture,
        /// assigned only by the CurrentCultureString setter.
        /// </summary>
        public CultureInfo CurrentCulture { get; private set; }

        /// <summary>
        /// Gets or sets the current culture string.
        /// </summary>
        /// <value>
        /// The current culture.
        /// </value>
        public string CurrentCultureString
        {
            get
            {
                return this.CurrentCulture.ToString();
            }

            private set
            {
                // Reselecting the current culture name returns early, so the dictionaries are not
                // reloaded and the formats are not rechecked.
                if (this.CurrentCulture != null && this.CurrentCulture.ToString().Equals(value))
                {
                    return;
                }

                // Matches the culture name exactly and case-sensitively, so "de-DE" matches but
                // "de-de" does not.
                CultureInfo? result = this.supportedCultures.Find(p => p.ToString().Equals(value));

                if (result != null)
                {
                    this.CurrentCulture = result;
                    this.SetLanguage();

                    // Runs after the texts load, so switching to a supported culture also replaces
                    // regional date and time formats the new culture does not list.
                    this.CheckDateTimeFormat();
                }
                else
                {
                    // An unsupported name falls back to en-US and reloads the texts without
                    // checking formats. currentDictionary then holds the English texts.
                    this.CurrentCulture = this.invariantCulture;
                    this.SetLanguage();
                }
            }
        }

        /// <summary>
        /// Gets the supported cultures.
        /// </summary>
        public ReadOnlyCollection<CultureInfo> SupportedCultures
        {
            get
            {
                // Wraps the list without copying it; the list is changed only during construction.
                return new ReadOnlyCollection<CultureInfo>(this.supportedCultures);
            }
        }

        public string DateFormat
        {
            get
            {
                string result = string.Empty;

                if (this.regionalSettingsRef != null)
                {
                    // Read from the attached regional settings on each access, not cached.
                    result = this.regionalSettingsRef.Setting.DateFormat;
                }

                return result;
            }
        }

        public string TimeFormat
        {
            get
            {
                string result = string.Empty;

                if (this.regionalSettingsRef != null)
                {
                    result = this.regionalSettingsRef.Setting.TimeFormat;
                }

                return result;
            }
        }

        public ReadOnlyCollection<string> SupportedDateFormats
        {
            get
            {
                // These are the culture's short date patterns ('d'); CheckDateTimeFormat uses the
                // first one as the replacement.
                return new ReadOnlyCollection<string>(this.CurrentCulture.DateTimeFormat.GetAllDateTimePatterns('d'));
            }
        }

        public ReadOnlyCollection<string> SupportedTimeFormats
        {
            get
            {
                // These are the culture's short time patterns ('t'), used in the same way for
                // TimeFormat.
                return new ReadOnlyCollection<string>(this.CurrentCulture.DateTimeFormat.GetAllDateTimePatterns('t'));
            }
        }

        public string FormattedDateNow
        {
            get
            {
                // Empty when no regional settings are attached; Trim removes any leading or
                // trailing white space the format produces.
                return this.regionalSettingsRef?.Setting.CurrentTimeZoneNow.ToString(this.DateFormat, this.CurrentCulture).Trim() ?? string.Empty;
            }
        }

        public string FormattedTimeNow
        {
            get
            {
                return this.regionalSettingsRef?.Setting.CurrentTimeZoneNow.ToString(this.TimeFormat, this.CurrentCulture).Trim() ?? string.Empty;
            }
        }

        public string FormattedDateTimeNow
        {
            get
            {
                // Joins the two configured formats with one space; if one of them is empty, Trim
                // drops the leftover leading or trailing space.
                return this.regionalSettingsRef?.Setting.CurrentTimeZoneNow.ToString(this.DateFormat + " " + this.TimeFormat, this.CurrentCulture).Trim() ?? string.Empty;
            }
        }

        public string FormattedDateTimeNowFileNamePart
        {
            get
            {
                // Dashes and underscores are literal characters in a custom format, so no
                // culture-dependent separator such as ':' or '/' can appear in the result.
                return this.regionalSettingsRef?.Setting.CurrentTimeZoneNow.ToString(LanguageStore.DateTimeFilePartFormat, this.CurrentCulture).Trim() ?? string.Empty;
            }
        }

        private string LanguageDirectory
        {
            get
            {
                // Evaluated on each access; throws NullReferenceException when the root path is
                // null, otherwise returns the Languages folder beneath it.
                var path = NovaScopeEnvironment.ApplicationRootPath;
                if (path is null)
                    throw new NullReferenceException($"{nameof(LanguageStore)}.{nameof(LanguageDirectory)}: ApplicationRootPath was null");
                return Path.Combine(path, LanguageStore.RelativeLanguagesPath);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Attachs to regional settings.
        /// </summary>
        public void AttachRegionalSettings(SettingReference<RegionalSettings> regionalSettings)
        {
            // Detaching from the previous reference first keeps only one reference subscribed.
            // Removing with a new delegate works because delegates compare equal by target and
            // method.
            if (this.regionalSettingsRef != null)
            {
                this.regionalSettingsRef.SettingChanged -= new EventHandler(this.OnRegionalSettingChanged);
                this.regionalSettingsRef = null;
            }

            this.regionalSettingsRef = regionalSettings;

            // Aligns the culture and formats with the newly attached settings at once, rather than
            // waiting for the first change event.
            this.OnRegionalSettingChanged(null, null);

            this.regionalSettingsRef.SettingChanged += new EventHandler(this.OnRegionalSettingChanged);
        }

        public bool ContainsKey(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }

            // Checks only the invariant en-US texts, so a key present only in the current
            // culture's texts reports false.
            return this.invariantDictionary?.ContainsKey(key.ToUpperInvariant()) ?? false;
        }

        public string GetInvariantString(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return string.Empty;
            }

            // Returns the key itself, in its original casing, when it is absent.
            return this.invariantDictionary?.GetValueOrDefault(key.ToUpperInvariant(), key) ?? string.Empty;
        }

        /// <summary>
        /// Returns a string for associated with the given key in the current culture.
        /// If the current culture is neutral the invariant culture is used.
        /// If no current language value is found then the invariant language value is returned.
        /// If no invariant language value is found then the key itself is returned.
        /// </summary>
        /// <param name="key">Id of the string.</param>
        /// <param name="prefix">Id prefix of the string.</param>
        /// <returns></returns>
        /// <remarks>
        /// Added null as default value for prefix to prevent breakage of code
        /// that calls this method with optional prefix parameter omitted (null).
        /// </remarks>
        public string GetString(string key, string? prefix = null)
        {
            if (string.IsNullOrEmpty(key))
            {
                return string.Empty;
            }

            // A blank prefix is ignored; otherwise the lookup key is prefix.key, so prefix "Menu"
            // and key "Open" look up "MENU.OPEN".
            string subKey = string.IsNullOrWhiteSpace(prefix) ? key : prefix + "." + key;

            if (this.currentDictionary != null && this.currentDictionary.TryGetValue(subKey.ToUpperInvariant(), out string? value))
            {
                return value;
            }

            // The fallback uses the key without the prefix, so "Open" rather than "Menu.Open" is
            // looked up in the invariant texts, and the bare key is returned when that is missing
            // too.
            return this.GetInvariantString(key);
        }

        public string GetFormattedString(string formatKey, params object[] arguments)
        {
            string formatValue = this.GetString(formatKey);

            try
            {
                // A text with a broken placeholder, such as "{0" or an index beyond the arguments,
                // throws FormatException. The invariant text is then tried, and if that fails too,
                // the key is returned unformatted.
                return string.Format(this.CurrentCulture, formatValue, arguments);
            }
            catch (FormatException)
            {
                try
                {
                    string invariantFormat = this.GetInvariantString(formatKey);

                    return string.Format(this.CurrentCulture, invariantFormat, arguments);
                }
                catch (FormatException)
                {
                    return formatKey;
                }
            }
        }
        #endregion

        /// <summary>
        /// Reads up to three leading bytes and returns the encoding whose byte order mark they
        /// begin with, or null when none matches; bytes not read stay zero, so files shorter than
        /// three bytes cannot match the three-byte marks.
        /// </summary>
        private static Encoding? DetectEncoding(string fileName)
        {
            var file = new byte[3];

            using (var streamReader = new StreamReader(fileName))
            {
                streamReader.BaseStream.Read(file, 0, file.Length);
            }

            // UTF8 = EF BB BF
            if (file[0] == 239 && file[1] == 187 && file[2] == 191)
            {
                return Encoding.UTF8;
            }

            // BigEndianUnicode = FE FF
            if (file[0] == 254 && file[1] == 255)
            {
                return Encoding.BigEndianUnicode;
            }

            // Unicode = FF FE 
            if (file[0] == 255 && file[1] == 254)
            {
                return Encoding.Unicode;
            }

            // ObsoleteUTF7 = 2B 2F 76
            if (file[0] == 43 && file[1] == 47 && file[2] == 118)
            {
                return Encoding.UTF7;
            }

            return null;
        }

        private static void MergeCsv(LanguageDictionary dictionary, Encoding defaultEncoding, string csvFileName)
        {
            // A detected mark takes precedence over the culture's code page; the reader below is
            // also told to detect marks itself.
            Encoding encoding = DetectEncoding(csvFileName) ?? defaultEncoding;

            using (StreamReader reader = new StreamReader(csvFileName, encoding, true))
            {
                dictionary.ReadFromCsv(reader);
            }
        }

        private LanguageDictionary LoadLanguage(CultureInfo culture, LanguageDictionary? dictionary)
        {
            if (culture != null)
            {
                int? codePage = culture.TextInfo.ANSICodePage;

                // A culture whose ANSICodePage is 0 has no ANSI code page, so Unicode is used as
                // the default encoding instead.
                Encoding encoding = codePage.Equals(0) ? Encoding.Unicode : Encoding.GetEncoding(codePage.Value);

                // With null, a new dictionary is started; otherwise the file is merged into the
                // given one, and because ReadFromCsv keeps existing keys, entries already present
                // win.
                if (dictionary == null)
                {
                    dictionary = new LanguageDictionary();
                }

                // A missing folder or file leaves the dictionary as it was passed in; for example,
                // a new dictionary stays empty for a culture without a file.
                if (Directory.Exists(this.LanguageDirectory))
                {
                    // The file name is the culture name plus ".lang.csv", for example
                    // de-DE.lang.csv.
                    string csvFileName = Path.Combine(this.LanguageDirectory, culture.Name + LanguageStore.LanguageFileExtension);

                    if (File.Exists(csvFileName))
                    {
                        LanguageStore.MergeCsv(dictionary, encoding, csvFileName);
                    }
                }

            }

            // When culture is null, nothing is loaded and the given dictionary is returned as it
            // is.
            return dictionary!;
        }

        private void SetLanguage()
        {
            // First add the current...
            this.currentDictionary = this.LoadLanguage(this.CurrentCulture, null);

            // ...then the invariant language
            if (!this.CurrentCulture.Name.Equals(this.invariantCulture.Name))
            {
                // Merging en-US second means keys missing from the culture's file fall back to the
                // English texts inside currentDictionary, while the culture's own texts stay. When
                // the en-US file exists, its header values also replace the dictionary's metadata
                // properties.
                this.currentDictionary = this.LoadLanguage(this.invariantCulture, this.currentDictionary);
            }
        }

        private void CheckDateTimeFormat()
        {
            if (this.regionalSettingsRef == null)
            {
                return;
            }

            RegionalSettings? setting = null;

            // A format is replaced when it is empty or is not among the current culture's
            // patterns.
            if (string.IsNullOrEmpty(this.DateFormat) || !this.SupportedDateFormats.Contains(this.DateFormat))
            {
                // One copy of the setting serves both changes and is assigned back once, below.
                setting = setting ?? new RegionalSettings(this.regionalSettingsRef.Setting);
                setting.DateFormat = this.SupportedDateFormats[0];
            }

            if (string.IsNullOrEmpty(this.TimeFormat) || !this.SupportedTimeFormats.Contains(this.TimeFormat))
            {
                setting = setting ?? new RegionalSettings(this.regionalSettingsRef.Setting);
                setting.TimeFormat = this.SupportedTimeFormats[0];
            }

            if (setting != null)
            {
                // The referenced setting is replaced only when at least one format changed.
                this.regionalSettingsRef.Setting = setting;
            }
        }

        private void OnRegionalSettingChanged(object? sender, EventArgs? args)
        {
            this.regionalSettingsRef?.Update();

            // When the settings name a different culture, that culture is selected, and formats
            // are rechecked only if it is supported. Otherwise the formats are checked for the
            // unchanged culture. With no settings attached, the comparison yields false rather
            // than true, so the else branch runs and returns at once.
            if (this.regionalSettingsRef?.Setting.Culture.Equals(this.CurrentCultureString) == false)
            {
                this.CurrentCultureString = this.regionalSettingsRef.Setting.Culture;
            }
            else
            {
                this.CheckDateTimeFormat();
            }
        }
    }
}
