using System;
using System.Xml.Linq;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;


namespace Jalmetor.NovaScope.Settings.Helpers
{
    /// <summary>
    /// This class contains information about a signal
    /// This class can parse its metadata from a xml file.
    /// </summary>
    public class MetaSignal
    {
        /// <summary>
        /// Placeholder values for a signal that has no metadata yet. Subclasses overwrite them
        /// through CopyMetadata or ParseMetadata.
        /// </summary>
        protected MetaSignal()
        {
            Name = "dummy";
            ShortName = "dummy";
            SignalType = ESignalType.Unknown;
            BloodPressureType = EBloodPressureLevel.Empty;
            Units = "-";
            IncludeInExport = false;
            ExportValueFormat = "##0";
            ExportRawValueFormat = "0.0000";
        }

        #region Properties

        /// <summary>
        /// Gets or sets the metadata as an XML structure.
        /// </summary>
        /// <value>The metadata.</value>
        public XElement Metadata { get; private set; }

        /// <summary>
        /// Gets or sets the name of the signal.
        /// </summary>
        /// <value>The name.</value>
        public String Name { get; set; }

        /// <summary>
        /// Gets the full name of the factory of the signal.
        /// </summary>
        /// <value>The factory full name.</value>
        public String FullDisplayName
        {
            get
            {
                return FactoryStringToLocalizedFactoryString.GetLocalizedFactoryValue(ELocalizableFactorySetting.FullName, Name);
            }
        }

        /// <summary>
        /// Gets or sets the short name of the signal.
        /// </summary>
        /// <value>The short name.</value>
        public String ShortName { get; set; }

        /// <summary>
        /// Gets the full name of the factory short name of the signal.
        /// </summary>
        /// <value>The factory full name.</value>
        public String ShortDisplayName
        {
            get
            {
                return FactoryStringToLocalizedFactoryString.GetLocalizedFactoryValue(ELocalizableFactorySetting.ShortName, ShortName);
            }
        }

        /// <summary>
        /// Gets or sets the sample rate.
        /// </summary>
        /// <value>The sample rate.</value>
        public int SampleRate { get; set; }

        /// <summary>
        /// Gets or sets the resolution.
        /// </summary>
        /// <value>The resolution.</value>
        public int Resolution { get; protected set; }

        //raw lowest value
        public double MinValue { get; protected set; }

        //raw highest value
        public double MaxValue { get; protected set; }

        //engineering unit
        public string Units { get; set; }

        //Include when exporting a file
        public bool IncludeInExport { get; set; }

        //Format used when exporting the values
        public string ExportValueFormat { get; set; }

        //Format used especially for exporting the raw valeus
        public string ExportRawValueFormat { get; private set; }

        //Systolic, diastolic, average level of a blood pressure curve
        public EBloodPressureLevel BloodPressureType { get; set; }

        //Ecg, etc signal
        public ESignalType SignalType { get; set; }

        //All kind of sources (protocol, file, in-line, ...)
        public ESourceType SourceType { get; set; }


        #endregion

        /// <summary>
        /// Copies every metadata field except ExportRawValueFormat and SourceType. The Metadata
        /// element is shared by reference rather than cloned.
        /// </summary>
        protected void CopyMetadata(MetaSignal original)
        {
            if (original == null)
            {
                throw new ArgumentNullException("original");
            }

            Metadata = original.Metadata;
            Name = original.Name;
            ShortName = original.ShortName;
            Units = original.Units;
            MinValue = original.MinValue;
            MaxValue = original.MaxValue;
            Resolution = original.Resolution;
            IncludeInExport = original.IncludeInExport;
            ExportValueFormat = original.ExportValueFormat;
            SampleRate = original.SampleRate;
            BloodPressureType = original.BloodPressureType;
            SignalType = original.SignalType;
        }

        protected void ParseMetadata(XElement xml)
        {
            //Trap XML errors and log the cause.
            Metadata = xml ?? throw new ArgumentNullException("xml");
            // StoredRange is the one required element. Without it the error is logged and an
            // ArgumentException is thrown before any field changes, although Metadata has already
            // been replaced.
            XElement storedRange = xml.Element("StoredRange");
            if (storedRange == null)
            {
                Logger.Error($"MetaSignal.ParseMetaData: xml.StoredRange was null");
                throw new ArgumentException("MetaSignal.ParseMetaData: xml.StoredRange was null");
            }
            // Every other element is optional and falls back to a default. A file without FullName
            // gets an empty name, not the "dummy" placeholder.
            Name = xml.Element("FullName").ParseString(string.Empty);
            ShortName = xml.Element("ShortName").ParseString(string.Empty);
            Units = xml.Element("Units").ParseString(string.Empty, true);

            // Min, max and resolution default to 0 when an attribute is absent. Any code that
            // scales by the range must cope with a zero span.
            MinValue = storedRange.Attribute("min").ParseDouble(0d);
            MaxValue = storedRange.Attribute("max").ParseDouble(0d);
            Resolution = storedRange.Attribute("Resolution").ParseNumber(0);

            // Signals are included in export by default when parsed from a file. This is the
            // opposite of the constructor default.
            IncludeInExport = xml.Element("IncludeInExport").ParseBoolean(true);
            ExportValueFormat = xml.Element("ExportValueFormat").ParseString("##0");
            ExportRawValueFormat = xml.Element("ExportRawValueFormat").ParseString("0.0000");

            // A missing sample rate falls back to 1000.
            SampleRate = xml.Element("SampleRate").ParseNumber(1000);
            BloodPressureType = xml.Element("Level").ParseEnum(EBloodPressureLevel.Empty);
            SignalType = xml.Element("Type").ParseEnum(ESignalType.Unknown);
        }

        public void ParseMetadata(string fileName)
        {
            // XDocument.Load throws on a missing file or malformed XML, and nothing here catches
            // it.
            ParseMetadata(XDocument.Load(fileName).Root);
        }

        public override string ToString()
        {
            return ShortName + ": " + Name;
        }

    }
}
