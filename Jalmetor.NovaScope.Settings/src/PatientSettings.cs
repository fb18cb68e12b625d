using System.Collections.Generic;

namespace Jalmetor.NovaScope.Settings
{
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Xml.Linq;

    using Jalmetor.NovaScope.General;
    using Jalmetor.NovaScope.General.Enums;
    using Jalmetor.NovaScope.Logging;
    using Jalmetor.NovaScope.Settings.SettingsFiles;

    /// <summary>
    /// Container to store settings related to the current patient
    /// </summary>
    public sealed class PatientSettings : SettingsBase, ISettings
    {
        #region Constants

        /// <summary>
        /// Define the XAttribute name for full name
        /// </summary>
        private const string FullNameXAttributeName = "FullName";

        /// <summary>
        /// Define the XAttribute name for identification
        /// </summary>
        private const string IdentificationXAttributeName = "Identification";

        /// <summary>
        /// Define the XAttribute name for physician
        /// </summary>
        private const string PhysicianXAttributeName = "Physician";

        /// <summary>
        /// Define the XAttribute name for procedure
        /// </summary>
        private const string ProcedureXAttributeName = "Procedure";

        /// <summary>
        /// Define the XAttribute name for comments
        /// </summary>
        private const string RemarksXAttributeName = "Remarks";

        /// <summary>
        /// Define the XAttribute name for gender
        /// </summary>
        private const string GenderXAttributeName = "Gender";

        /// <summary>
        /// Define the XAttribute name for age in months
        /// </summary>
        private const string AgeInMonthsXAttributeName = "AgeInMonths";

        /// <summary>
        /// Define the XAttribute name for weight  in kilogram
        /// </summary>
        private const string WeightInKgXAttributeName = "WeightInKg";

        /// <summary>
        /// Define the XAttribute name for height in centimeter
        /// </summary>
        private const string HeightInCmXAttributeName = "HeightInCm";

        /// <summary>
        /// Define the XAttribute name for flow calibration factor
        /// </summary>
        private const string FlowCalibrationFactorXAttributeName = "FlowCalibrationFactor";

        /// <summary>
        /// Define the XAttribute name for disable video
        /// </summary>
        private const string DisableVideoXAttributeName = "DisableVideo";

        /// <summary>
        /// Define the XAttribute name for his Id
        /// </summary>
        private const string HisIdXAttributeName = "HisId";

        #endregion

        #region Public Fields

        /// <summary>
        /// Minimal age possible in month
        /// </summary>
        public const int MinAgeInMonths = 12;

        /// <summary>
        /// Maximal age possible in month
        /// </summary>
        public const int MaxAgeInMonths = 1560;

        /// <summary>
        /// Minimal weight possible in kilogram
        /// </summary>
        public const int MinWeightInKg = 1;

        /// <summary>
        /// Maximal weight in kilogram (referred to specification)
        /// </summary>
        public const int MaxWeightInKg = 650;

        /// <summary>
        /// Minimal height in centimeter
        /// </summary>
        public const int MinHeightInCm = 1;

        /// <summary>
        /// Maximal height in centimeter
        /// </summary>
        public const int MaxHeightInCm = 300;

        /// <summary>
        /// Minimal flow calibration factor in %
        /// </summary>
        public const int MinimalFlowCalibrationFactor = 25;

        /// <summary>
        /// Maximal flow calibration factor in %
        /// </summary>
        public const int MaximalFlowCalibrationFactor = 400;

        #endregion

        #region Fields

        /// <summary>
        /// Is the video disabled
        /// </summary>
        private ValidatedValue<bool> disableVideo;

        /// <summary>
        /// List of genders
        /// </summary>
        private readonly EGender[] availableGenders = { EGender.Female, EGender.Male };

        /// <summary>
        /// Value of patient comments
        /// </summary>
        private string comments = string.Empty;

        /// <summary>
        /// Value of hisId
        /// </summary>
        private string hisId = string.Empty;

        /// <summary>
        /// Value of patient identification
        /// </summary>
        private string identification = string.Empty;

        /// <summary>
        /// Value of referring physician
        /// </summary>
        private string physician = string.Empty;

        /// <summary>
        /// Value of planned procedure for the patient
        /// </summary>
        private string procedure = string.Empty;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PatientSettings"/> class.
        /// </summary>
        /// <param name="name">Name of the settings</param>
        /// <param name="settingType">Setting type defines which XML settings file will be used to store it</param>
        /// <param name="profileSpecific">True if the settings are profile specific</param>
        /// <param name="supportedApps">List of applications supporting by this setting</param>
        public PatientSettings(string name, ESettingsType settingType, bool profileSpecific, Collection<EApplication> supportedApps)
            : base(name, settingType, profileSpecific, supportedApps)
        {
            this.ValidatedFullName = new ValidatedValue<string>(s => !string.IsNullOrEmpty(s), string.Empty, false);
            this.ValidatedGender = new ValidatedValue<EGender>(g => g == EGender.Female || g == EGender.Male, EGender.Unknown, false);
            this.ValidatedAgeInMonths = new ValidatedValueRange<int>(MinAgeInMonths, MaxAgeInMonths, 0, false);
            this.ValidatedWeightInKg = new ValidatedValueRange<int>(MinWeightInKg, MaxWeightInKg, 0, false);
            this.ValidatedHeightInCm = new ValidatedValueRange<int>(MinHeightInCm, MaxHeightInCm, 0, false);
            this.ValidatedFlowCalibrationFactor = new ValidatedValueRange<int>(MinimalFlowCalibrationFactor, MaximalFlowCalibrationFactor, 100, false);
            this.disableVideo = new ValidatedValue<bool>(g => g, false, false);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PatientSettings"/> class.
        /// </summary>
        /// <param name="other">Other settings instance</param>
        public PatientSettings(PatientSettings other)
            : base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications)
        {
            this.ValidatedFullName = new ValidatedValue<string>(s => !string.IsNullOrEmpty(s), string.Empty, false);
            this.ValidatedGender = new ValidatedValue<EGender>(g => g == EGender.Female || g == EGender.Male, EGender.Unknown, false);
            this.ValidatedAgeInMonths = new ValidatedValueRange<int>(MinAgeInMonths, MaxAgeInMonths, 0, false);
            this.ValidatedWeightInKg = new ValidatedValueRange<int>(MinWeightInKg, MaxWeightInKg, 0, false);
            this.ValidatedHeightInCm = new ValidatedValueRange<int>(MinHeightInCm, MaxHeightInCm, 0, false);
            this.ValidatedFlowCalibrationFactor = new ValidatedValueRange<int>(MinimalFlowCalibrationFactor, MaximalFlowCalibrationFactor, 100, false);
            this.disableVideo = new ValidatedValue<bool>(g => g, false, false);

            this.CopyFrom(other);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the minimal age possible in the configured unit
        /// </summary>
        public static int MinAge => UnitConverter.Instance.ConvertAgeFromSi(MinAgeInMonths);

        /// <summary>
        /// Gets the maximal age possible in the configured unit
        /// </summary>
        public static int MaxAge => UnitConverter.Instance.ConvertAgeFromSi(MaxAgeInMonths);

        /// <summary>
        /// Gets the minimal weight possible in the configured unit
        /// </summary>
        public static int MinWeight => UnitConverter.Instance.ConvertWeightFromSi(MinWeightInKg);

        /// <summary>
        /// Gets the maximal weight possible in the configured unit
        /// </summary>
        public static int MaxWeight => UnitConverter.Instance.ConvertWeightFromSi(MaxWeightInKg);

        /// <summary>
        /// Gets the minimal height possible in the configured unit
        /// </summary>
        public static int MinHeight => UnitConverter.Instance.ConvertHeightFromSi(MinHeightInCm);

        /// <summary>
        /// Gets the maximal height possible in the configured unit
        /// </summary>
        public static int MaxHeight => UnitConverter.Instance.ConvertHeightFromSi(MaxHeightInCm);

        /// <summary>
        /// Gets the full name with validation
        /// </summary>
        public ValidatedValue<string> ValidatedFullName { get; }

        /// <summary>
        /// Gets or sets the full name
        /// </summary>
        public string FullName
        {
            get => this.ValidatedFullName.Value ?? string.Empty;

            set
            {
                if (this.CheckEditable())
                {
                    this.ValidatedFullName.Value = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets identification number or string (e.g. from ID card)
        /// </summary>
        public string Identification
        {
            get
            {
                return this.identification;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.identification = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the referring physician
        /// </summary>
        public string Physician
        {
            get
            {
                return this.physician;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.physician = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the description of the planned procedure
        /// </summary>
        public string Procedure
        {
            get
            {
                return this.procedure;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.procedure = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the HIS ID
        /// </summary>
        public string HisId
        {
            get
            {
                return this.hisId;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.hisId = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the comments about the patient
        /// </summary>
        public string Comments
        {
            get
            {
                return this.comments;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.comments = value;
                }
            }
        }

        /// <summary>
        /// Gets all available genders as enumerable
        /// </summary>
        public IEnumerable<EGender> AvailableGenders => this.availableGenders;

        /// <summary>
        /// Gets the patient gender with validation
        /// </summary>
        public ValidatedValue<EGender> ValidatedGender { get; }

        /// <summary>
        /// Gets or sets setting the patient gender
        /// </summary>
        public EGender Gender
        {
            get
            {
                return this.ValidatedGender.Value;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.ValidatedGender.Value = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets setting if the monitor video should be disabled
        /// </summary>
        public bool DisableVideo
        {
            get
            {
                return this.disableVideo.Value;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.disableVideo.Value = value;
                }
            }
        }

        /// <summary>
        /// Gets the patient age (in months) with validation
        /// </summary>
        public ValidatedValueRange<int> ValidatedAgeInMonths { get; }

        /// <summary>
        /// Gets or sets  the patient age in months
        /// </summary>
        public int AgeInMonths
        {
            get
            {
                return this.ValidatedAgeInMonths.Value;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.ValidatedAgeInMonths.Value = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the patient age according to the configured unit
        /// </summary>
        public int Age
        {
            get
            {
                return UnitConverter.Instance.ConvertAgeFromSi(this.ValidatedAgeInMonths.Value);
            }

            set
            {
                this.ValidatedAgeInMonths.Value = UnitConverter.Instance.ConvertAgeToSi(value);
            }
        }

        /// <summary>
        /// Gets the patient weight (in kilogram) with validation
        /// </summary>
        public ValidatedValueRange<int> ValidatedWeightInKg { get; }

        /// <summary>
        /// Gets or sets the patient weight in kilogram
        /// </summary>
        public int WeightInKg
        {
            get
            {
                return this.ValidatedWeightInKg.Value;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.ValidatedWeightInKg.Value = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the patient weight according to the configured unit
        /// </summary>
        public int Weight
        {
            get
            {
                return UnitConverter.Instance.ConvertWeightFromSi(this.ValidatedWeightInKg.Value);
            }

            set
            {
                this.ValidatedWeightInKg.Value = UnitConverter.Instance.ConvertWeightToSi(value);
            }
        }

        /// <summary>
        /// Gets the patient height (in cm) with validation
        /// </summary>
        public ValidatedValueRange<int> ValidatedHeightInCm { get; }

        /// <summary>
        /// Gets or sets the patient height in centimeter
        /// </summary>
        public int HeightInCm
        {
            get
            {
                return this.ValidatedHeightInCm.Value;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.ValidatedHeightInCm.Value = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the patient height according to the configured unit
        /// </summary>
        public int Height
        {
            get
            {
                return UnitConverter.Instance.ConvertHeightFromSi(this.ValidatedHeightInCm.Value);
            }

            set
            {
                this.ValidatedHeightInCm.Value = UnitConverter.Instance.ConvertHeightToSi(value);
            }
        }

        /// <summary>
        /// Gets the patient's flow calibration factor
        /// </summary>
        public ValidatedValueRange<int> ValidatedFlowCalibrationFactor { get; }

        /// <summary>
        /// Gets or sets the patient's flow calibration factor
        /// </summary>
        public int FlowCalibrationFactor
        {
            get
            {
                return this.ValidatedFlowCalibrationFactor.Value;
            }

            set
            {
                if (this.CheckEditable())
                {
                    this.ValidatedFlowCalibrationFactor.Value = value;
                }
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Create the settings node for the XML file
        /// </summary>
        /// <param name="settingsToStore">Settings to store (verified if the setting shall be stored in the current settings file)</param>
        /// <returns>XElement containing all settings if expected setting matches this setting, null otherwise</returns>
        public XElement CreateSettingsNode(ESettingsType settingsToStore)
        {
            XElement settingsNode = null;
            if (this.SettingType == settingsToStore)
            {
                settingsNode = new XElement(this.Name);
                settingsNode.Add(new XAttribute(FullNameXAttributeName, this.FullName));
                settingsNode.Add(new XAttribute(IdentificationXAttributeName, this.Identification));
                settingsNode.Add(new XAttribute(PhysicianXAttributeName, this.Physician));
                settingsNode.Add(new XAttribute(ProcedureXAttributeName, this.Procedure));
                settingsNode.Add(new XAttribute(RemarksXAttributeName, this.Comments));
                settingsNode.Add(new XAttribute(GenderXAttributeName, this.Gender.ToString()));
                settingsNode.Add(new XAttribute(HeightInCmXAttributeName, this.HeightInCm.ToString(CultureInfo.InvariantCulture)));
                settingsNode.Add(new XAttribute(WeightInKgXAttributeName, this.WeightInKg.ToString(CultureInfo.InvariantCulture)));
                settingsNode.Add(new XAttribute(AgeInMonthsXAttributeName, this.AgeInMonths.ToString(CultureInfo.InvariantCulture)));
                settingsNode.Add(new XAttribute(FlowCalibrationFactorXAttributeName, this.FlowCalibrationFactor.ToString(CultureInfo.InvariantCulture)));
                settingsNode.Add(new XAttribute(DisableVideoXAttributeName, this.DisableVideo.ToString(CultureInfo.InvariantCulture)));
                settingsNode.Add(new XAttribute(HisIdXAttributeName, this.HisId));
            }

            return settingsNode;
        }

        /// <summary>
        /// Parses the XElement
        /// </summary>
        /// <param name="settingsRootNode">XML node containing all settings - specific settings shall be extracted from that node</param>
        public void ParseSettingsNode(XElement settingsRootNode)
        {
            if (this.CheckEditable())
            {
                XElement settingsNode = settingsRootNode?.Element(this.Name);
                if (settingsNode != null)
                {
                    this.FullName = settingsNode.Attribute(FullNameXAttributeName).ParseString(string.Empty);
                    this.Identification = settingsNode.Attribute(IdentificationXAttributeName).ParseString(string.Empty);
                    this.Physician = settingsNode.Attribute(PhysicianXAttributeName).ParseString(string.Empty, true);
                    this.Procedure = settingsNode.Attribute(ProcedureXAttributeName).ParseString(string.Empty, true);
                    this.Comments = settingsNode.Attribute(RemarksXAttributeName).ParseString(string.Empty, true);
                    this.Gender = settingsNode.Attribute(GenderXAttributeName).ParseEnum<EGender>(EGender.Unknown);
                    this.HeightInCm = settingsNode.Attribute(HeightInCmXAttributeName).ParseNumber(0);
                    this.WeightInKg = settingsNode.Attribute(WeightInKgXAttributeName).ParseNumber(0);
                    this.AgeInMonths = settingsNode.Attribute(AgeInMonthsXAttributeName).ParseNumber(0);
                    this.FlowCalibrationFactor = settingsNode.Attribute(FlowCalibrationFactorXAttributeName).ParseNumber(100);
                    this.DisableVideo = settingsNode.Attribute(DisableVideoXAttributeName).ParseBoolean(false);
                    this.HisId = settingsNode.Attribute(HisIdXAttributeName).ParseString(string.Empty, true);
                }
            }
        }

        /// <summary>
        /// Make a copy of current instance
        /// </summary>
        /// <param name="settingsToCopy">Instance to copy</param>
        public override void CopyFrom(SettingsBase settingsToCopy)
        {
            if (settingsToCopy is not PatientSettings patientSettings)
            {
                Logger.Error("PatientSettings.CopyFrom: settingsToCopy was not PatientSettings");
                throw new ArgumentException("PatientSettings was not PatientSettings");
            }

            base.CopyFrom(settingsToCopy);

            this.ValidatedFullName.Value = patientSettings.ValidatedFullName.Value;
            this.identification = patientSettings.identification;
            this.physician = patientSettings.physician;
            this.procedure = patientSettings.procedure;
            this.comments = patientSettings.comments;
            this.ValidatedGender.Value = patientSettings.ValidatedGender.Value;
            this.ValidatedHeightInCm.Value = patientSettings.ValidatedHeightInCm.Value;
            this.ValidatedWeightInKg.Value = patientSettings.ValidatedWeightInKg.Value;
            this.ValidatedAgeInMonths.Value = patientSettings.ValidatedAgeInMonths.Value;
            this.ValidatedFlowCalibrationFactor.Value = patientSettings.ValidatedFlowCalibrationFactor.Value;
            this.disableVideo.Value = patientSettings.disableVideo.Value;
            this.hisId = patientSettings.hisId;
        }
        #endregion
    }
}
