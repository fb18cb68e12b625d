/*
 * Holds localized texts as upper-cased ID keys mapped to strings, loaded from and saved to a
 * tab-separated text file. ReadFromCsv first calls ReadHeaderFromCsv. That call checks the header
 * line, copies its four metadata fields into the properties and finds the text column. ReadFromCsv
 * then adds one entry per data line and keeps the first value of a repeated key. WriteToCsv writes
 * the same header and column line followed by key and escaped value pairs, so its output can be
 * read back. Escape and UnEscape convert backslashes, newlines, carriage returns and tabs so each
 * value stays on one tab-free line.
 */
namespace Jalmetor.NovaScope.Settings.LanguageStore
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Runtime.Serialization;
    using Jalmetor.NovaScope.Logging;


    /// <summary>
    /// Simple implementation of a language dictionary with the possibility to be serialized and deserialised from/to csv dictionary file.
    /// </summary>
    [Serializable]
    public class LanguageDictionary : Dictionary<string, string>
    {
        #region Properties
        /// <summary>
        /// This and the three properties below are filled from the header fields by
        /// ReadHeaderFromCsv, so each later ReadFromCsv on the same instance overwrites all four.
        /// </summary>
        public string IsoLanguage { get; private set; } = string.Empty;

        public string Target { get; private set; } = string.Empty;

        public string TargetVersion { get; private set; } = string.Empty;

        public string Version { get; private set; } = string.Empty;

        #endregion

        #region Constructor
        public LanguageDictionary(string target, string targetVersion, string isoLanguage, string version)
        {
            this.Target = target;
            this.TargetVersion = targetVersion;
            this.IsoLanguage = isoLanguage;
            this.Version = version;
        }

        public LanguageDictionary()
        { }
        #endregion

        #region Methods

        #region Serialization
        /// <summary>
        /// Adds the four metadata properties, under the keys shown, to the data the base dictionary
        /// stores for its entries.
        /// </summary>
        [Obsolete(DiagnosticId = "SYSLIB0051")]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("target", this.Target);
            info.AddValue("targetVersion", this.TargetVersion);
            info.AddValue("isoLanguage", this.IsoLanguage);
            info.AddValue("version", this.Version);
        }

        /// <summary>
        /// This method deserializes data from a Stream.
        /// </summary>
        public void ReadFromCsv(TextReader readStream)
        {
            // The returned line is the first data line, or null when the file ends after the
            // header, in which case the loop adds nothing.
            string? line = ReadHeaderFromCsv(readStream, out int idColumn, out int textColumn);

            while (line != null)
            {
                string[] values = line.Split(csvSeparatorChar);

                // Lines whose first field is empty or starts with '%' are skipped, so blank lines
                // and '%' lines carry no entry.
                if (values[0].Length != 0 && values[0][0] != '%')
                {
                    // A line needs more fields than the text column index; with the default column
                    // 1, a line without any tab is logged and ignored.
                    if (values.Length > textColumn)
                    {
                        // Keys are stored upper-cased invariantly, so "ok" and "OK" collide. The
                        // first occurrence wins, which lets LanguageStore merge a fallback file
                        // into an already filled dictionary without replacing the texts it already
                        // holds.
                        if (!this.ContainsKey(values[idColumn].ToUpperInvariant()))
                        {
                            this.Add(values[idColumn].ToUpperInvariant(), UnEscape(values[textColumn]));
                        }
                        else
                        {
                            Logger.Info(CultureInfo.InvariantCulture, "LanguageDictionary: Ignoring duplicate key '{0}'.", values[idColumn]);
                        }
                    }
                    else
                    {
                        Logger.Info(CultureInfo.InvariantCulture, "LanguageDictionary: Ignoring invalid line '{0}'.", values[idColumn]);
                    }
                }
                line = readStream.ReadLine();
            }
        }

        /// <summary>
        /// This method serializes data to a stream.
        /// </summary>
        public void WriteToCsv(TextWriter writeStream)
        {
            this.WriteHeaderToCsv(writeStream);

            // Entries are written in the dictionary's enumeration order; keys are written as
            // stored, and only values are escaped.
            foreach (string key in this.Keys)
            {
                writeStream.WriteLine(key + csvSeparatorChar + Escape(this[key]));
            }
        }

        private static string Escape(string value)
        {
            // Backslashes become a placeholder first, so the backslashes added for the control
            // characters are not doubled; the placeholder then becomes a double backslash.
            // Example: a, backslash, b, newline is written as a\\b\n.
            return value
                .Replace("\\", "0x01")
                .Replace("\n", @"\n")
                .Replace("\r", @"\r")
                .Replace("\t", @"\t")
                .Replace("0x01", @"\\");
        }

        private static string UnEscape(string value)
        {
            // Double backslashes are replaced before the escape sequences, so the file text \\n
            // reads back as a backslash followed by n rather than a backslash and a newline.
            return value
                .Replace("\\\\", "0x01")
                .Replace(@"\n", "\n")
                .Replace(@"\r", "\r")
                .Replace(@"\t", "\t")
                .Replace("0x01", "\\");
        }

        private string? ReadHeaderFromCsv(TextReader readStream, out int idColumn, out int textColumn)
        {
            // These defaults apply when the second line is not a column header: the ID is in field
            // 0 and the text in field 1. idColumn is never changed.
            idColumn = 0;
            textColumn = 1;

            string? line = readStream.ReadLine();

            // The first line must begin with the label, compared case-insensitively; an empty file
            // throws here as well.
            if (line == null || !line.StartsWith(LanguageDictionary.labelLanguageDictionary, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("LanguageDictionary: Invalid header " + LanguageDictionary.labelLanguageDictionary + " expected.");
            }

            // The fields after the label are Target, TargetVersion, IsoLanguage and Version, in
            // the order WriteHeaderToCsv writes them; extra fields are ignored.
            string[] values = line.Split(csvSeparators);

            if (values.Length < 5)
            {
                throw new InvalidDataException("LanguageDictionary: Invalid header parameters: ''" + LanguageDictionary.labelLanguageDictionary + "' isoLanguage version target targetVersion' expected.");
            }

            this.Target = values[1];
            this.TargetVersion = values[2];
            this.IsoLanguage = values[3];
            this.Version = values[4];

            line = readStream.ReadLine();

            if (line == null)
            {
                return null; // NOTE: early return
            }

            // The column header line is optional; when it is absent, this line is returned as the
            // first data line.
            if (line.StartsWith(LanguageDictionary.labelId + csvSeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                values = line.Split(csvSeparators);

                int counter = values.Length;

                // Searches from field 1 for the text label. Example: "_ID_", "NOTE", "_TEXT_"
                // stops at textColumn 2, so a data line OK, x, Okay maps OK to Okay.
                while (textColumn < counter)
                {
                    if (values[textColumn].Equals(labelText, StringComparison.OrdinalIgnoreCase))
                    {
                        break;
                    }

                    ++textColumn;
                }

                // A column header without the text label is rejected rather than read with a
                // guessed column.
                if (textColumn >= counter)
                {
                    throw new InvalidDataException("LanguageDictionary: Invalid column header: ''" + LanguageDictionary.labelText + "' column expected.");
                }

                line = readStream.ReadLine();
            }

            return line;
        }

        private void WriteHeaderToCsv(TextWriter writeStream)
        {
            // Writes the two lines ReadHeaderFromCsv expects, so on reading the text column is
            // found at index 1.
            writeStream.WriteLine(LanguageDictionary.labelLanguageDictionary + csvSeparatorChar + this.Target + csvSeparatorChar + this.TargetVersion + csvSeparatorChar + this.IsoLanguage + csvSeparatorChar + this.Version);
            writeStream.WriteLine(LanguageDictionary.labelId + csvSeparatorChar + LanguageDictionary.labelText);
        }
        #endregion

        #endregion

        #region Fields

        private static char csvSeparatorChar = '\t';
        /// <summary>
        /// Static initializers run in declaration order, so csvSeparatorChar is already set when
        /// this array is built.
        /// </summary>
        private static char[] csvSeparators = new char[] { csvSeparatorChar };

        private static string labelId = "_ID_";
        private static string labelLanguageDictionary = "LanguageDictionary";
        private static string labelText = "_TEXT_";

        #endregion
    }
}
