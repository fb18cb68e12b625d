using System;
using System.Globalization;
using System.Xml.Linq;

using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.ViewModel.StateMachine
{
    /// <summary>
    /// The state information of the NovaScope.
    /// </summary>
    public sealed class StateInformation
    {
        /// <summary>
        /// The state file. Null only in copies made by the copy constructor, which therefore cannot
        /// Read or Write.
        /// </summary>
        private readonly RobustXmlFile xmlFile;

        public string MeasurementLocation { get; set; } = string.Empty;

        public string MeasurementIdentifier { get; set; } = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="StateInformation"/> class.
        /// </summary>
        /// <param name="fullName">Full name of the state system file.</param>
        public StateInformation(string fullName)
        {
            this.xmlFile = new RobustXmlFile(fullName);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StateInformation"/> class.
        /// </summary>
        /// <param name="original">The original to make a copy from.</param>
        public StateInformation(StateInformation original)
        {
            this.CurrentState = original.CurrentState;
            this.HasMeasurement = original.HasMeasurement;
            this.IsOpen = original.IsOpen;
            this.IsRunning = original.IsRunning;
            this.MeasurementLocation = original.MeasurementLocation;
            this.MeasurementIdentifier = original.MeasurementIdentifier;
            this.IsMeasurementRestarted = original.IsMeasurementRestarted;
        }

        /// <summary>
        /// Gets or sets the date time.
        /// </summary>
        /// <value>
        /// The date time.
        /// </value>
        public DateTime DateTime { get; set; }

        /// <summary>
        /// Gets or sets the current state.
        /// </summary>
        /// <value>
        /// The current state.
        /// </value>
        public EApplicationState CurrentState { get; set; }

        /// <summary>
        /// Gets or sets the current application identifier.
        /// </summary>
        /// <value>
        /// The current application identifier.
        /// </value>
        public EApplication CurrentApplicationId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has measurement.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has measurement; otherwise, <c>false</c>.
        /// </value>
        public bool HasMeasurement { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is open.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is open; otherwise, <c>false</c>.
        /// </value>
        public bool IsOpen { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is running.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is running; otherwise, <c>false</c>.
        /// </value>
        public bool IsRunning { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is measurement restarted.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is measurement restarted; otherwise, <c>false</c>.
        /// </value>
        public bool IsMeasurementRestarted { get; set; }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        internal void Initialize()
        {
            this.CurrentState = EApplicationState.Idle;
            this.HasMeasurement = false;
            this.IsOpen = false;
            this.IsRunning = false;
            this.MeasurementLocation = string.Empty;
            this.MeasurementIdentifier = string.Empty;
            this.IsMeasurementRestarted = false;
        }

        /// <summary>
        /// Writes the state to the state file.
        /// </summary>
        internal void Write()
        {
            if (this.xmlFile == null)
            {
                Logger.Error("StateInformation.Write: xmlFile was null");

                return;
            }

            try
            {
                // construct state document
                var doc = new XDocument();

                var rootElement = new XElement("StateInformation");
                doc.Add(rootElement);

                // Written as universal time in the invariant "u" form, for example 2000-01-01
                // 12:00:00Z, so it reads back regardless of local culture.
                rootElement.Add(new XElement("DateTime", this.DateTime.ToUniversalTime().ToString("u", CultureInfo.InvariantCulture)));
                rootElement.Add(new XElement("CurrentApplicationId", this.CurrentApplicationId));
                rootElement.Add(new XElement("CurrentState", this.CurrentState.ToString()));
                rootElement.Add(new XElement("HasMeasurement", this.HasMeasurement.ToString()));
                rootElement.Add(new XElement("IsOpen", this.IsOpen.ToString()));
                rootElement.Add(new XElement("IsRunning", this.IsRunning.ToString()));
                rootElement.Add(new XElement("MeasurementLocation", this.MeasurementLocation));
                rootElement.Add(new XElement("MeasurementIdentifier", this.MeasurementIdentifier));
                rootElement.Add(new XElement("IsMeasurementRestarted", this.IsMeasurementRestarted));

                // Any failure is only logged, so a failed save never stops the state machine.
                this.xmlFile.Write(doc);
            }
            catch(Exception ex)
            {
                Logger.Error(CultureInfo.InvariantCulture, "StateInformation: failed to write state to disk!", ex);
            }
        }

        /// <summary>
        /// Reads the state from the state file.
        /// </summary>
        /// <returns>True if the state could be read or parsed.</returns>
        internal bool Read()
        {
            if (this.xmlFile == null)
            {
                Logger.Error("StateInformation.Write: xmlFile was null");

                return false;
            }

            try
            {
                // read state document
                var doc = this.xmlFile.Read();
                // Fields absent from the file get their defaults, so an older or partial file
                // still reads as Idle or with empty values.
                if (doc != null && doc.Root != null)
                {
                    this.Parse(doc);

                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(CultureInfo.InvariantCulture, "StateInformation: failed to read state from disk!", ex);
            }

            return false;
        }

        /// <summary>
        /// Parses the specified document.
        /// </summary>
        /// <param name="doc">The document to parse.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when provided document is null.</exception>
        private void Parse(XDocument doc)
        {
            if (doc == null || doc.Root == null)
            {
                throw new ArgumentNullException(nameof(doc));
            }

            // A missing DateTime gives DateTime's default, which makes a Live state look very old,
            // so the age check fails unless it is turned off.
            this.DateTime = doc.Root.Element("DateTime").ParseDateTime(default(DateTime));
            this.CurrentApplicationId = doc.Root.Element("CurrentApplicationId").ParseEnum(EApplication.NovaScope);
            this.CurrentState = doc.Root.Element("CurrentState").ParseEnum(EApplicationState.Idle);
            this.HasMeasurement = doc.Root.Element("HasMeasurement").ParseBoolean(false);
            this.IsOpen = doc.Root.Element("IsOpen").ParseBoolean(false);
            this.IsRunning = doc.Root.Element("IsRunning").ParseBoolean(false);
            this.MeasurementLocation = doc.Root.Element("MeasurementLocation").ParseString(string.Empty, true);
            this.MeasurementIdentifier = doc.Root.Element("MeasurementIdentifier").ParseString(string.Empty, true);
            this.IsMeasurementRestarted = doc.Root.Element("IsMeasurementRestarted").ParseBoolean(false);
        }
    }
}
