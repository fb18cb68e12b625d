/*
 * Holds the configuration of one GAT maneuver: its kind, description, enabled flag and ordered
 * list of ManeuverStepSettings, and converts it to and from an XML element. ParseSettingsNode and
 * CopyFrom replace the whole step list, while InsertStep, DeleteStep and the sinus massage and
 * stand test updates edit it in place by maneuver kind, keeping linked steps such as a drug step
 * and its response together. The internal static factories build each kind's default step layout
 * and, given an earlier instance, carry over its enabled flag and some of its steps. Property
 * writes and parsing only take effect when the base CheckEditable allows them.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Xml.Linq;

using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.General.Enums.GAT;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.SettingsFiles;

namespace Jalmetor.NovaScope.Settings.Gat
{
    /// <summary>
    /// Settings object for a single maneuver; it inherits the base state (name, settings type,
    /// profile flag, supported applications) and implements the ISettings XML round trip on top of
    /// it.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "The settings need to have many dependencies because it is the general object.")]
    public sealed class ManeuverSettings : SettingsBase, ISettings
    {
        #region fields

        /// <summary>
        /// Passed to the base as the settings name; CreateSettingsNode and ParseSettingsNode use
        /// that Name as the XML element name, so changing it changes which stored elements are
        /// recognised.
        /// </summary>
        private const string SettingsName = "ManeuverSettings";

        /// <summary>
        /// Attribute names written by CreateSettingsNode and read back by ParseSettingsNode; both
        /// sides use the same constants, so a stored file only round-trips while these stay
        /// unchanged.
        /// </summary>
        private const string ManeuverNameXAttributeName = "maneuverName";
        private const string DescriptionXAttributeName = "description";
        private const string IsEnabledXAttributeName = "isEnabled";

        /// <summary>
        /// Holds the enum default until an object initializer, ParseSettingsNode or CopyFrom sets
        /// it; GetStep, DeleteStep and the stand test check all branch on it.
        /// </summary>
        private EGATManeuver maneuverName;
        private string description = string.Empty;
        /// <summary>
        /// Defaults to true, the same fallback ParseSettingsNode passes when the attribute is
        /// missing.
        /// </summary>
        private bool isEnabled = true;

        #endregion fields

        #region properties

        /// <summary>
        /// Creates a maneuver with an empty step list of the same settings type; the static
        /// factories then set name and description and append the steps.
        /// </summary>
        public ManeuverSettings(ESettingsType settingType, bool profileSpecific, Collection<EApplication> supportedApps)
            : base(SettingsName, settingType, profileSpecific, supportedApps)
        {
            StepSettingsList = new SettingsBaseList<ManeuverStepSettings>(SettingsName, settingType);
        }

        /// <summary>
        /// Copy constructor: the base is built from the other instance's name, type, profile flag
        /// and applications, then CopyFrom fills every field.
        /// </summary>
        public ManeuverSettings(ManeuverSettings other)
            : base(other.Name, other.SettingType, other.IsProfileSpecific, other.SupportedApplications)
        {
            StepSettingsList = null!;       // Needs to be null, because we do not know the file type, so it will be initialized in CopyFrom.
            // CopyFrom is what assigns StepSettingsList here; without this call the non-nullable
            // property would stay null.
            CopyFrom(other);
        }

        /// <summary>
        /// Parameterless form for a transient, not profile-specific settings object with no
        /// supported applications, for example one that ParseSettingsNode fills afterwards.
        /// </summary>
        public ManeuverSettings()
            : base(SettingsName, ESettingsType.Transient, false, [])
        {
            // SettingType is read after base construction, so the list gets Transient here.
            StepSettingsList = new SettingsBaseList<ManeuverStepSettings>(SettingsName, SettingType);
        }

        /// <summary>
        /// The init accessor is private, so only object initializers inside this class, as in the
        /// static factories, can set it; ParseSettingsNode and CopyFrom write the field directly
        /// instead.
        /// </summary>
        public EGATManeuver ManeuverName
        {
            get => maneuverName;
            private init
            {
                // When CheckEditable returns false the assignment is dropped without error and the
                // field keeps its earlier value; Description and IsEnabled follow the same
                // pattern.
                if (CheckEditable())
                {
                    maneuverName = value;
                }
            }
        }

        public string Description
        {
            get => description;
            init
            {
                if (CheckEditable())
                {
                    description = value;
                }
            }
        }

        /// <summary>
        /// The list order is the run order of the steps, the order of the XML children and the
        /// order the insert and delete methods work on. ParseSettingsNode and CopyFrom assign a new
        /// list, so a reference taken earlier does not see their result, while
        /// UpdateStandTestConfiguration refills the existing instance.
        /// </summary>
        public SettingsBaseList<ManeuverStepSettings> StepSettingsList
        {
            get;
            private set;
        }

        /// <summary>
        /// Unlike the other properties this has a public setter, so it can change after
        /// construction, still subject to CheckEditable.
        /// </summary>
        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                if(CheckEditable())
                {
                    isEnabled = value;
                }
            }
    }

        #endregion properties

        /// <summary>
        /// Builds one element named Name carrying the three attributes and one child element per
        /// step in list order; each child comes from the step's own CreateSettingsNode with this
        /// maneuver's SettingType. The enum is written as its text form and the bool as XAttribute
        /// formats it, lowercase "true" or "false".
        /// </summary>
        public XElement CreateSettingsNode(ESettingsType settingsToStore)
        {
            XElement rootElement = new(Name);

            rootElement.Add(new XAttribute(ManeuverNameXAttributeName, maneuverName));
            rootElement.Add(new XAttribute(DescriptionXAttributeName, description));
            rootElement.Add(new XAttribute(IsEnabledXAttributeName, isEnabled));

            foreach (ManeuverStepSettings mss in StepSettingsList)
            {
                rootElement.Add(mss.CreateSettingsNode(SettingType));
            }

            return rootElement;
        }

        /// <summary>
        /// Accepts either this maneuver's own element or a parent that holds it as a direct child.
        /// On a match that is editable it reads the attributes with fallbacks and rebuilds the step
        /// list from the child elements in document order; a null node, or one where no matching
        /// element is found, is only logged and leaves the current state untouched.
        /// </summary>
        public void ParseSettingsNode(XElement? settingsRootNode)
        {
            if (settingsRootNode != null && settingsRootNode.Name != Name)
            {
                // Element returns the first direct child with that name or null, and null leads to
                // the logged error branch below.
                settingsRootNode = settingsRootNode.Element(Name);
            }

            if (settingsRootNode != null && settingsRootNode.Name == Name)
            {
                // A matching node is ignored without any log entry when CheckEditable returns
                // false.
                if (CheckEditable())
                {
                    // maneuverName is assigned before the step loop because the Valsalva check
                    // inside the loop reads it; the second arguments are the fallbacks
                    // default(EGATManeuver), empty text and true.
                    maneuverName = settingsRootNode.Attribute(ManeuverNameXAttributeName).ParseEnum(default(EGATManeuver));
                    description = settingsRootNode.Attribute(DescriptionXAttributeName).ParseString(string.Empty);
                    isEnabled = settingsRootNode.Attribute(IsEnabledXAttributeName).ParseBoolean(true);

                    // A fresh list replaces the previous one instead of clearing it.
                    StepSettingsList = new(Name, SettingType);
                    // Every child element is treated as a step, whatever its name, and each step
                    // is created with this maneuver's type, profile flag and supported
                    // applications before it parses itself.
                    foreach (var element in settingsRootNode.Elements())
                    {
                        ManeuverStepSettings newStep = new(SettingType, IsProfileSpecific, SupportedApplications);
                        newStep.ParseSettingsNode(element);


                        // There was a mistake in previous version. So this check will need to convert it into the correct one.
                        if (
                            maneuverName == EGATManeuver.Valsalva && 
                            newStep.StepName == EGATStepName.StepValsalva && 
                            newStep.WifiDisplayPage != EWifiPage.ExhaleFeedback)
                        {
                            // The change happens before the step is added, so both the in-memory
                            // list and the next CreateSettingsNode output carry ExhaleFeedback.
                            newStep.WifiDisplayPage = EWifiPage.ExhaleFeedback;
                        }

                        StepSettingsList.Add(newStep);
                    }
                }
            }
            else
            {
                // Names the element that was found, or "<empty>" for a null node, for the log
                // message.
                string rootNodeName = settingsRootNode != null ? settingsRootNode.Name.ToString() : "<empty>";

                Logger.Error(CultureInfo.InvariantCulture, $"ManeuverSettings.ParseSettingsNode: '{Name}' expected, but '{rootNodeName}' found.");
            }
        }

        /// <summary>
        /// Only another ManeuverSettings is accepted; any other type is logged and rejected with
        /// ArgumentException before anything changes. The base state is copied first, then the
        /// fields are written directly without CheckEditable, and StepSettingsList is replaced by a
        /// new list built from the other's list.
        /// </summary>
        public override void CopyFrom(SettingsBase settingsToCopy)
        {
            if (settingsToCopy is not ManeuverSettings otherSettings)
            {
                Logger.Error("ManeuverSettings.CopyFrom: settingsToCopy was not ManeuverSettings");
                throw new ArgumentException("settingsToCopy was not ManeuverSettings");
            }

            base.CopyFrom(settingsToCopy);

            maneuverName = otherSettings.ManeuverName;
            description = otherSettings.Description;
            isEnabled = otherSettings.isEnabled;
            StepSettingsList = new(otherSettings.StepSettingsList);
        }

        #region Step list management methods

        #region Adding steps

        /// <summary>
        /// Appends an already built step; the static factories call it in the order the steps
        /// should run.
        /// </summary>
        private void AddStep(ManeuverStepSettings newStep)
        {
            StepSettingsList.Add(newStep);
        }

        /// <summary>
        /// Appends whatever GetStep builds for the current maneuver kind and returns the last
        /// appended step, or null when GetStep builds nothing, for example a rest step for a tilt
        /// table maneuver.
        /// </summary>
        private ManeuverStepSettings? AddStep(bool isRestStep, bool isCarotidSinusMassageWarningStep = false)
        {
            var insertedList = GetStep(isRestStep, isCarotidSinusMassageWarningStep);
            foreach (var step in insertedList)
            {
                StepSettingsList.Add(step);
            }

            return insertedList.LastOrDefault();
        }

        /// <summary>
        /// With a previous step the new steps go right after it, or after its response when it is a
        /// drug step, and the first inserted step is returned; without one they are appended and
        /// the last appended step is returned. For a drug test the two paths therefore return the
        /// drug step and the response step respectively. When GetStep builds nothing the list is
        /// unchanged and null is returned.
        /// </summary>
        public ManeuverStepSettings? InsertStep(ManeuverStepSettings? previousStepSettings, bool isRestStep, bool isCarotidSinusMassageWarningStep = false)
        {
            ManeuverStepSettings? lastInsertedStepSettings;

            if (previousStepSettings != null)
            {
                var insertedList = GetStep(isRestStep, isCarotidSinusMassageWarningStep);

                // A drug step is followed by its response step, so inserting after a
                // DrugAdministration step skips over that pair (index + 2) to keep the drug and
                // response steps together.
                int index = previousStepSettings.StepType == EGATManeuverStepType.DrugAdministration
                    ? StepSettingsList.IndexOf(previousStepSettings) + 2
                    : StepSettingsList.IndexOf(previousStepSettings) + 1;

                // Example: with [Start, Calibrate, Baseline, Drug, Response] and Drug at index 3,
                // index becomes 5, equal to Count, so the new pair is appended. The clamp keeps
                // index within Insert's range 0..Count. A previous step not in the list gives
                // IndexOf -1, so the steps go to position 0 or 1.
                if (index > StepSettingsList.Count)
                {
                    index = StepSettingsList.Count;
                }

                foreach (var step in insertedList)
                {
                    // Raising index after each insert keeps the inserted steps in the order
                    // GetStep built them.
                    StepSettingsList.Insert(index, step);
                    index++;
                }

                lastInsertedStepSettings = insertedList.FirstOrDefault();
            }
            else
            {
                // Without a previous step, the step will be added at the end.
                lastInsertedStepSettings = AddStep(isRestStep, isCarotidSinusMassageWarningStep);
            }
            return lastInsertedStepSettings;
        }

        /// <summary>
        /// Builds, without adding them anywhere, the steps one add action creates for the current
        /// ManeuverName. Rest steps exist only for drug tests (a 5-minute response) and carotid
        /// sinus massage tests (a 5-minute post-massage step); a warning request yields the massage
        /// warning step for any maneuver; otherwise tilt table gives one 10-minute step, drug test
        /// a drug and response pair, massage test a 10-second pre-massage and a 5-second left
        /// massage. Every other maneuver kind gets an empty list.
        /// </summary>
        private List<ManeuverStepSettings> GetStep(bool isRestStep, bool isCarotidSinusMassageWarningStep = false)
        {
            List<ManeuverStepSettings> insertedList = [];
            if (isRestStep)
            {
                switch (ManeuverName)
                {
                    case EGATManeuver.DrugsAdministrationTest:
                        insertedList.Add(ManeuverStepSettings.GetResponseStep(this, new TimeSpan(0, 5, 0)));
                        break;

                    case EGATManeuver.CarotidSinusMassageTest:
                        insertedList.Add(ManeuverStepSettings.GetPostMassageStep(this, new TimeSpan(0, 5, 0)));
                        break;
                }
            }
            else
            {
                if (isCarotidSinusMassageWarningStep)
                {
                    // When the patient has a pacemaker, the user can not add other steps to the maneuver. A prompt must be generated to warn the user.
                    insertedList.Add(ManeuverStepSettings.GetCarotidSinusMassageWarningStep(this));
                }
                else
                {
                    switch (ManeuverName)
                    {
                        case EGATManeuver.TiltTableTest:
                            insertedList.Add(ManeuverStepSettings.GetTiltTableStep(this, new TimeSpan(0, 10, 0), 0)); // new default.
                            break;

                        case EGATManeuver.DrugsAdministrationTest:
                            // The drug and response steps are built as a pair; InsertStep and
                            // DeleteStep both depend on the response directly following its drug
                            // step.
                            insertedList.Add(ManeuverStepSettings.GetDrugAdministrationStep(this, new TimeSpan(0, 5, 0), "-", "-")); // new default.
                            insertedList.Add(ManeuverStepSettings.GetResponseStep(this, new TimeSpan(0, 5, 0))); // new default.
                            break;

                        case EGATManeuver.CarotidSinusMassageTest: // new default.
                            insertedList.Add(ManeuverStepSettings.GetPreMassageStep(this, new TimeSpan(0, 0, 10)));
                            // UpdateSinusMassageStepConfiguration looks the newly added massage
                            // step up by the left step name, so it depends on this default side.
                            insertedList.Add(ManeuverStepSettings.GetCarotidSinusMassageStep(this, new TimeSpan(0, 0, 5), ESide.Left));
                            // Do not need to show the response step, because we do not have a method to show a notification.
                            break;
                    }
                }
            }

            return insertedList;
        }

        #endregion Adding steps

        #region Deleting steps
        /// <summary>
        /// Null, Start and Calibrate steps are never removed; cold pressor and hand grip maneuvers
        /// remove nothing, and maneuver kinds without a case, such as Valsalva, pass through
        /// unchanged. Tilt table and massage maneuvers remove only the given step, while drug tests
        /// remove it together with its partner step.
        /// </summary>
        public void DeleteStep(ManeuverStepSettings settingsToDelete)
        {
            if (settingsToDelete != null && (settingsToDelete.StepName != EGATStepName.Start && settingsToDelete.StepName != EGATStepName.Calibrate))
            {
                switch (ManeuverName)
                {
                    case EGATManeuver.ColdPressorTest: // Cold pressor just have centered delete icon. other do not have it.
                    case EGATManeuver.HandGripTest:
                        break;

                    case EGATManeuver.TiltTableTest:
                        StepSettingsList.Remove(settingsToDelete);
                        break;

                    case EGATManeuver.DrugsAdministrationTest:
                        // Removal works from the position before removal. Example: in [Start,
                        // Calibrate, Baseline, Drug, Response], deleting Drug at index 3 removes
                        // it and RemoveAt(3) then removes the Response that slid into its place;
                        // deleting Response at index 4 removes it and RemoveAt(3) removes the Drug
                        // before it. Any other non-response step takes the step after it along.
                        int index = StepSettingsList.IndexOf(settingsToDelete);
                        if (index > StepSettingsList.Count)
                        {
                            index = StepSettingsList.Count;
                        }

                        StepSettingsList.Remove(settingsToDelete);
                        if (settingsToDelete.StepName == EGATStepName.StepResponse)
                        {
                            StepSettingsList.RemoveAt(index - 1);
                        }
                        else
                        {
                            StepSettingsList.RemoveAt(index); // delete response step.
                        }
                        break;

                    case EGATManeuver.CarotidSinusMassageTest:
                        StepSettingsList.Remove(settingsToDelete);
                        break;
                }
            }
        }

        #endregion Deleting steps object methods

        #endregion Step list management methods

        /// <summary>
        /// Use this method to update the sinus configuration based on the new configuration id provided.
        /// </summary>
        /// <param name="newSideConfiguration">New <see cref="ESinusMassageConfigurations"/> value</param>
        public void UpdateSinusMassageStepConfiguration(ESinusMassageConfigurations newSideConfiguration)
        {
            // Nothing changes when the list already matches the requested configuration as
            // DetermineCurrentMassageConfiguration reports it.
            if (DetermineCurrentMassageConfiguration() != newSideConfiguration)
            {
                // Two massage steps mean the list ends with the four steps of a second massage
                // (warning, pre-massage, massage, post-massage), as GetCarotidSinusMassageManeuver
                // and the additions below lay them out, so removing the last four leaves a single
                // massage. This depends on nothing having been appended after that block.
                if (StepSettingsList.Count(x => x.StepName is EGATStepName.StepCarotidSinusMassageLeft or EGATStepName.StepCarotidSinusMassageRight) == 2)
                {
                    StepSettingsList.RemoveAt(StepSettingsList.Count - 1);
                    StepSettingsList.RemoveAt(StepSettingsList.Count - 1);
                    StepSettingsList.RemoveAt(StepSettingsList.Count - 1);
                    StepSettingsList.RemoveAt(StepSettingsList.Count - 1);
                }

                // After the trim there is one massage step, so First and Last below find the same
                // step; its side, instruction text key and step name are set to the first side of
                // the new configuration. The cast expects SinusMassageStepDetails, and null
                // details raise NullReferenceException.
                switch (newSideConfiguration)
                {
                    case ESinusMassageConfigurations.Left:
                    case ESinusMassageConfigurations.Left_Right:
                        SinusMassageStepDetails massageDetails1 = (SinusMassageStepDetails)StepSettingsList.First(x => x.StepName is EGATStepName.StepCarotidSinusMassageLeft or EGATStepName.StepCarotidSinusMassageRight).StepDetails ??
                            throw new NullReferenceException("StepDetails was null");
                        massageDetails1.Side = ESide.Left;
                        massageDetails1.Instructions = "GAT.StepCarotidSinusMassageInstructionLeft";
                        StepSettingsList.Last(x => x.StepName is EGATStepName.StepCarotidSinusMassageLeft or EGATStepName.StepCarotidSinusMassageRight).StepName = EGATStepName.StepCarotidSinusMassageLeft;
                        break;

                    case ESinusMassageConfigurations.Right:
                    case ESinusMassageConfigurations.Right_Left:
                        SinusMassageStepDetails massageDetails2 = (SinusMassageStepDetails)StepSettingsList.First(x => x.StepName is EGATStepName.StepCarotidSinusMassageLeft or EGATStepName.StepCarotidSinusMassageRight).StepDetails ??
                            throw new NullReferenceException("StepDetails was null");
                        massageDetails2.Side = ESide.Right;
                        massageDetails2.Instructions = "GAT.StepCarotidSinusMassageInstructionRight";
                        StepSettingsList.Last(x => x.StepName is EGATStepName.StepCarotidSinusMassageLeft or EGATStepName.StepCarotidSinusMassageRight).StepName = EGATStepName.StepCarotidSinusMassageRight;
                        break;
                }

                // For the two-sided configurations a second block is appended: the warning
                // (AddStep(false, true)), pre-massage and massage (AddStep(false)) and
                // post-massage (AddStep(true)). This relies on ManeuverName being
                // CarotidSinusMassageTest, since GetStep builds massage steps only for that kind.
                switch (newSideConfiguration)
                {
                    case ESinusMassageConfigurations.Right_Left:
                        AddStep(false, true);
                        AddStep(false);
                        AddStep(true);

                        // The new massage step is found by the left step name it was built with;
                        // for Right_Left it stays on the left, so only its details are set.
                        SinusMassageStepDetails addedMassageDetails = (SinusMassageStepDetails)StepSettingsList.Last(x => x.StepName == EGATStepName.StepCarotidSinusMassageLeft).StepDetails ??
                            throw new NullReferenceException("StepDetails was null");
                        addedMassageDetails.Side = ESide.Left;
                        addedMassageDetails.Instructions = "GAT.StepCarotidSinusMassageInstructionLeft";
                        break;

                    case ESinusMassageConfigurations.Left_Right:
                        AddStep(false, true);
                        AddStep(false);
                        AddStep(true);

                        // For Left_Right the new step is switched to the right: side and
                        // instruction key first, then its step name, so the lookup by the left
                        // name has to happen before the rename.
                        SinusMassageStepDetails addedMassageDetails2 = (SinusMassageStepDetails)StepSettingsList.Last(x => x.StepName == EGATStepName.StepCarotidSinusMassageLeft).StepDetails ??
                            throw new NullReferenceException("StepDetails was null");
                        addedMassageDetails2.Side = ESide.Right;
                        addedMassageDetails2.Instructions = "GAT.StepCarotidSinusMassageInstructionRight";
                        StepSettingsList.Last(x => x.StepName is EGATStepName.StepCarotidSinusMassageLeft or EGATStepName.StepCarotidSinusMassageRight).StepName = EGATStepName.StepCarotidSinusMassageRight;
                        break;
                }
            }
        }

        /// <summary>
        /// Use this method to get the current <see cref="ESinusMassageConfigurations"/>
        /// </summary>
        /// <returns>The current <see cref="ESinusMassageConfigurations"/></returns>
        public ESinusMassageConfigurations DetermineCurrentMassageConfiguration()
        {
            ESinusMassageConfigurations id = ESinusMassageConfigurations.Left;

            // With no massage step the result defaults to Left. Otherwise the count and the
            // side of the first massage step decide: one step gives its side only, two steps give
            // the pair starting with that first side.
            if (StepSettingsList.Any(x => x.StepType == EGATManeuverStepType.SinusMassage))
            {
                // Detection matches StepType, while UpdateSinusMassageStepConfiguration matches
                // step names. Example: two massage steps whose first has side Right give
                // Right_Left; any count other than one is read as a pair.
                int stepCount = StepSettingsList.Count(x => x.StepType == EGATManeuverStepType.SinusMassage);
                SinusMassageStepDetails massageDetails = (SinusMassageStepDetails)StepSettingsList.First(x => x.StepType == EGATManeuverStepType.SinusMassage).StepDetails ??
                    throw new NullReferenceException("StepDetails was null");

                if (stepCount == 1 && massageDetails.Side == ESide.Left)
                {
                    id = ESinusMassageConfigurations.Left;
                }
                else if (stepCount == 1 && massageDetails.Side == ESide.Right)
                {
                    id = ESinusMassageConfigurations.Right;
                }
                else if (massageDetails.Side == ESide.Right)
                {
                    id = ESinusMassageConfigurations.Right_Left;
                }
                else
                {
                    id = ESinusMassageConfigurations.Left_Right;
                }
            }

            return id;
        }

        /// <summary>
        /// Every step, including ones that are not stand steps, passes through ConvertStandUpStep
        /// with true for the sitting configuration. The converted steps are collected first and
        /// written back afterwards because the list cannot change while it is enumerated; Clear and
        /// AddRange keep the same list instance.
        /// </summary>
        public void UpdateStandTestConfiguration(EFirstStepOfStandTestConfiguration newPositionConfiguration)
        {
            if (DetermineCurrentStandTestConfiguration() != newPositionConfiguration)
            {
                List<ManeuverStepSettings> newStepSettings = [];

                foreach (ManeuverStepSettings oldStep in StepSettingsList)
                {
                    ManeuverStepSettings newStep = ManeuverStepSettings.ConvertStandUpStep(oldStep, newPositionConfiguration == EFirstStepOfStandTestConfiguration.Sitting);

                    newStepSettings.Add(newStep);
                }

                StepSettingsList.Clear();
                StepSettingsList.AddRange(newStepSettings);
            }
        }
        /// <summary>
        /// Any maneuver other than StandTest reports Sitting. For a stand test, Sitting is reported
        /// when a sit-down baseline, sit-down or stand-up-from-sitting step is present, otherwise
        /// Supine, so a stand test without such steps counts as Supine.
        /// </summary>
        public EFirstStepOfStandTestConfiguration DetermineCurrentStandTestConfiguration()
        {
            EFirstStepOfStandTestConfiguration standType = EFirstStepOfStandTestConfiguration.Sitting;

            if (ManeuverName == EGATManeuver.StandTest)
            {
                standType = StepSettingsList.Any(mss => mss.StepName is EGATStepName.StepSitDownBaseline or EGATStepName.StepSitDown or EGATStepName.StepStandUpFromSitting)
                    ? EFirstStepOfStandTestConfiguration.Sitting
                    : EFirstStepOfStandTestConfiguration.Supine;
            }

            return standType;
        }

        /// <summary>
        /// This attribute is attached to GetStabilizeAndCalibrateManeuver, the first method after
        /// the region marker.
        /// </summary>
        [SuppressMessage("Design", "CA1502:AvoidExcessiveComplexity", Justification = "All default maneuvers are created in this method.")]
        #region Static methods that returns default maneuveres

        internal static ManeuverSettings GetStabilizeAndCalibrateManeuver(SettingsBase settingsBase, ManeuverSettings? other)
        {
            // Each factory follows one pattern: a new instance with the given object's settings
            // type, profile flag and supported applications, the maneuver name set through the
            // private init accessor, IsEnabled taken from other or true when other is null, then
            // steps appended in run order. This maneuver has no pressure calibration step, only
            // Start and Stabilize.
            ManeuverSettings stabilizeCalibrationSettings = new(settingsBase.SettingType, settingsBase.IsProfileSpecific, settingsBase.SupportedApplications)
            {
                ManeuverName = EGATManeuver.StabilizeAndCalibrate,
                Description = "Description of Stabilize and Calibrate maneuver"
            };
            stabilizeCalibrationSettings.IsEnabled = other == null || other.IsEnabled;

            stabilizeCalibrationSettings.AddStep(ManeuverStepSettings.GetStartStep(settingsBase));
            stabilizeCalibrationSettings.AddStep(ManeuverStepSettings.GetStabilizeStep(settingsBase));
            return stabilizeCalibrationSettings;
        }

        internal static ManeuverSettings GetValsalvaManeuver(SettingsBase settingsBase, ManeuverSettings? other)
        {
            ManeuverSettings valsalvaSettings = new(settingsBase.SettingType, settingsBase.IsProfileSpecific, settingsBase.SupportedApplications)
            {
                ManeuverName = EGATManeuver.Valsalva,
                Description = "Description of Valsalva maneuver"
            };
            valsalvaSettings.IsEnabled = other == null || other.IsEnabled;

            valsalvaSettings.AddStep(ManeuverStepSettings.GetStartStep(settingsBase));
            valsalvaSettings.AddStep(ManeuverStepSettings.GetCalibratePressureStep(settingsBase, true));
            // Only IsEnabled comes from other; the steps are always the defaults: a 1-minute
            // baseline, a 15-second Valsalva step and a 3-minute rest.
            valsalvaSettings.AddStep(ManeuverStepSettings.GetValsalvaBaselineStep(settingsBase, new TimeSpan(0, 1, 0)));
            valsalvaSettings.AddStep(ManeuverStepSettings.GetValsalvaStep(settingsBase, new TimeSpan(0, 0, 15), 5, 40, 5));
            valsalvaSettings.AddStep(ManeuverStepSettings.GetValsalvaRestStep(EGATStepName.StepBreatheNormally, settingsBase, new TimeSpan(0, 3, 0), false));
            return valsalvaSettings;
        }

        internal static ManeuverSettings GetStandUpManeuver(SettingsBase settingsBase, ManeuverSettings? other)
        {
            ManeuverSettings standSettings = new(settingsBase.SettingType, settingsBase.IsProfileSpecific, settingsBase.SupportedApplications)
            {
                ManeuverName = EGATManeuver.StandTest,
                Description = "Description of Stand Test"
            };
            standSettings.IsEnabled = other == null || other.IsEnabled;

            // The sitting variants are used only when the earlier maneuver has a sit-down baseline
            // step, a narrower test than DetermineCurrentStandTestConfiguration uses; with no
            // earlier maneuver the lying variants are used. This one flag picks the type of all
            // three stand steps.
            bool startsInSittingPosition = other?.StepSettingsList.FirstOrDefault(mss => mss.StepName == EGATStepName.StepSitDownBaseline) != null;

            standSettings.AddStep(ManeuverStepSettings.GetStartStep(settingsBase));
            standSettings.AddStep(ManeuverStepSettings.GetCalibratePressureStep(settingsBase, true));
            standSettings.AddStep(ManeuverStepSettings.GetStandUpStep(settingsBase, new TimeSpan(0, 10, 0),
                startsInSittingPosition ? EStandTestStepType.BaselineSitting : EStandTestStepType.BaselineLying,
                new TimeSpan(0, 2, 0), 1, false, false));
            standSettings.AddStep(ManeuverStepSettings.GetStandUpStep(settingsBase, new TimeSpan(0, 10, 0),
                startsInSittingPosition ? EStandTestStepType.SitDownTestStanding : EStandTestStepType.LieDownTestStanding,
                new TimeSpan(0, 2, 0), 1, true, false));
            standSettings.AddStep(ManeuverStepSettings.GetStandUpStep(settingsBase, new TimeSpan(0, 10, 0),
                startsInSittingPosition ? EStandTestStepType.SitDownTestSitting : EStandTestStepType.LieDownTestLying,
                new TimeSpan(0, 2, 0), 1, true, false));
            return standSettings;
        }

        internal static ManeuverSettings GetDeepBreathingManeuver(SettingsBase settingsBase, ManeuverSettings? other)
        {
            ManeuverSettings deepBreathingSettings = new(settingsBase.SettingType, settingsBase.IsProfileSpecific, settingsBase.SupportedApplications)
            {
                ManeuverName = EGATManeuver.DeepBreathingTest,
                Description = "Description of Deep Breathing Test"
            };
            deepBreathingSettings.IsEnabled = other == null || other.IsEnabled;

            // Only IsEnabled comes from other; the steps are always the defaults: a 3-minute
            // baseline, a 1-minute deep breathing step and a 30-second rest.
            deepBreathingSettings.AddStep(ManeuverStepSettings.GetStartStep(settingsBase));
            deepBreathingSettings.AddStep(ManeuverStepSettings.GetCalibratePressureStep(settingsBase, true));
            deepBreathingSettings.AddStep(ManeuverStepSettings.GetDeepBreathingBaselineStep(settingsBase, new TimeSpan(0, 3, 0)));
            deepBreathingSettings.AddStep(ManeuverStepSettings.GetDeepBreathingStep(settingsBase, new TimeSpan(0, 1, 0), 5000, 5000));
            deepBreathingSettings.AddStep(ManeuverStepSettings.GetDeepBreathingRestStep(EGATStepName.StepBreatheNormally, settingsBase, new TimeSpan(0, 0, 30), true));
            return deepBreathingSettings;
        }

        internal static ManeuverSettings GetTiltTableManeuver(SettingsBase settingsBase, ManeuverSettings? other)
        {
            ManeuverSettings tiltTableSettings = new(settingsBase.SettingType, settingsBase.IsProfileSpecific, settingsBase.SupportedApplications)
            {
                ManeuverName = EGATManeuver.TiltTableTest,
                Description = "Description of Tilt Table Test",
                IsEnabled = other == null || other.IsEnabled,
            };

            tiltTableSettings.AddStep(ManeuverStepSettings.GetStartStep(settingsBase));
            tiltTableSettings.AddStep(ManeuverStepSettings.GetCalibratePressureStep(settingsBase, true));

            ManeuverStepSettings firstTiltStep = ManeuverStepSettings.GetTiltTableStep(settingsBase, new TimeSpan(0, 10, 0), 0);
            // firstTiltStep is only a template whose StepName selects the earlier maneuver's tilt
            // steps; each one is copied into a fresh step, so all of them are kept in their old
            // order.
            List<ManeuverStepSettings> tiltingSteps = other?.StepSettingsList.Where(mss => mss.StepName == firstTiltStep.StepName).ToList() ?? [];

            foreach (ManeuverStepSettings tiltingStep in tiltingSteps)
            {
                ManeuverStepSettings newTiltStep = ManeuverStepSettings.GetTiltTableStep(settingsBase, new TimeSpan(0, 10, 0), 0);
                newTiltStep.CopyFrom(tiltingStep);
                tiltTableSettings.AddStep(newTiltStep);
            }

            // The three default tilt steps are added only without an earlier maneuver; an earlier
            // maneuver with no tilt steps yields just Start and the calibration step.
            if (other == null)
            {
                tiltTableSettings.AddStep(ManeuverStepSettings.GetTiltTableStep(settingsBase, new TimeSpan(0, 10, 0), 0));
                tiltTableSettings.AddStep(ManeuverStepSettings.GetTiltTableStep(settingsBase, new TimeSpan(0, 10, 0), 70));
                tiltTableSettings.AddStep(ManeuverStepSettings.GetTiltTableStep(settingsBase, new TimeSpan(0, 3, 0), 0));
            }

            return tiltTableSettings;
        }

        internal static ManeuverSettings GetColdPressorManeuver(SettingsBase settingsBase, ManeuverSettings? other)
        {
            ManeuverSettings coldPressorSettings = new(settingsBase.SettingType, settingsBase.IsProfileSpecific, settingsBase.SupportedApplications)
            {
                ManeuverName = EGATManeuver.ColdPressorTest,
                Description = "Description of Cold Pressor Test"
            };
            coldPressorSettings.IsEnabled = other == null || other.IsEnabled;

            coldPressorSettings.AddStep(ManeuverStepSettings.GetStartStep(settingsBase));
            coldPressorSettings.AddStep(ManeuverStepSettings.GetCalibratePressureStep(settingsBase, true));
            // Only IsEnabled comes from other; the steps are always a 5-minute baseline, a
            // 1-minute cold pressor step and a 5-minute post-removal step.
            coldPressorSettings.AddStep(ManeuverStepSettings.GetColdPressorStep(settingsBase, new TimeSpan(0, 5, 0), EColdPressorTestStepType.BaseLine));
            coldPressorSettings.AddStep(ManeuverStepSettings.GetColdPressorStep(settingsBase, new TimeSpan(0, 1, 0), EColdPressorTestStepType.ColdPressor));
            coldPressorSettings.AddStep(ManeuverStepSettings.GetColdPressorStep(settingsBase, new TimeSpan(0, 5, 0), EColdPressorTestStepType.PostRemoval));
            return coldPressorSettings;
        }

        internal static ManeuverSettings GetHandGripManeuver(SettingsBase settingsBase, ManeuverSettings? other)
        {
            ManeuverSettings gripSettings = new(settingsBase.SettingType, settingsBase.IsProfileSpecific, settingsBase.SupportedApplications)
            {
                ManeuverName = EGATManeuver.HandGripTest,
                Description = "Description of Hand Grip Test",
            };
            gripSettings.IsEnabled = other == null || other.IsEnabled;

            // Only IsEnabled comes from other; the steps are always the defaults, with two
            // 1-minute grip steps that differ in their flag and number arguments.
            gripSettings.AddStep(ManeuverStepSettings.GetStartStep(settingsBase));
            gripSettings.AddStep(ManeuverStepSettings.GetCalibratePressureStep(settingsBase, true));
            gripSettings.AddStep(ManeuverStepSettings.GetBaselineStep(settingsBase, new TimeSpan(0, 1, 0)));
            gripSettings.AddStep(ManeuverStepSettings.GetHandGripStep(settingsBase, new TimeSpan(0, 1, 0), true, 100));
            gripSettings.AddStep(ManeuverStepSettings.GetHandGripStep(settingsBase, new TimeSpan(0, 1, 0), false, 75));
            gripSettings.AddStep(ManeuverStepSettings.GetRestStep(EGATStepName.StepRelax, settingsBase, new TimeSpan(0, 1, 0), true));
            return gripSettings;
        }

        internal static ManeuverSettings GetDrugAdministrationManeuver(SettingsBase settingsBase, ManeuverSettings? other)
        {
            ManeuverSettings drugAdministrationSettings = new(settingsBase.SettingType, settingsBase.IsProfileSpecific, settingsBase.SupportedApplications)
            {
                ManeuverName = EGATManeuver.DrugsAdministrationTest,
                Description = "Description of Drug Administration Test",
                IsEnabled = other == null || other.IsEnabled,
            };

            drugAdministrationSettings.AddStep(ManeuverStepSettings.GetStartStep(settingsBase));
            drugAdministrationSettings.AddStep(ManeuverStepSettings.GetCalibratePressureStep(settingsBase, true));

            // The baseline keeps the settings of the earlier maneuver's first baseline step when
            // there is one, otherwise the 5-minute default.
            ManeuverStepSettings newBaselineStep = ManeuverStepSettings.GetBaselineStep(settingsBase, new TimeSpan(0, 5, 0));
            ManeuverStepSettings? previousStep = other?.StepSettingsList.FirstOrDefault(mss => mss.StepName == newBaselineStep.StepName);
            if (previousStep != null)
            {
                newBaselineStep.CopyFrom(previousStep);
            }

            drugAdministrationSettings.AddStep(newBaselineStep);

            // These two steps only supply the StepName values used to pick drug and response steps
            // out of the earlier list.
            ManeuverStepSettings firstDrugsStep = ManeuverStepSettings.GetDrugAdministrationStep(settingsBase, new TimeSpan(0, 5, 0), "NSS", "Placebo");
            ManeuverStepSettings firstResponseStep = ManeuverStepSettings.GetResponseStep(settingsBase, new TimeSpan(0, 5, 0));

            // Each earlier drug step is rebuilt as a pair with a response step. A response's
            // settings are copied only when the i-th response directly follows the i-th drug step
            // in the old list; otherwise the pair gets a default 5-minute response. Example: old
            // [Start, Calibrate, Baseline, Drug, Response, Drug, Response] has drugs at 3 and 5
            // and responses at 4 and 6, so both responses are kept. Without an earlier maneuver no
            // drug pair is added.
            List<ManeuverStepSettings> oldStepSettingsList = other?.StepSettingsList.ToList() ?? [];

            List<ManeuverStepSettings> drugsSteps = oldStepSettingsList.Where(mss => mss.StepName == firstDrugsStep.StepName).ToList();
            List<ManeuverStepSettings> responseSteps = oldStepSettingsList.Where(mss => mss.StepName == firstResponseStep.StepName).ToList();

            for (int i = 0; i < drugsSteps.Count; i++)
            {
                ManeuverStepSettings drugsStep = ManeuverStepSettings.GetDrugAdministrationStep(settingsBase, new TimeSpan(0, 5, 0), "NSS", "Placebo");
                drugsStep.CopyFrom(drugsSteps[i]);

                ManeuverStepSettings responseStep = ManeuverStepSettings.GetResponseStep(settingsBase, new TimeSpan(0, 5, 0));
                if (responseSteps.Count > i && oldStepSettingsList.IndexOf(drugsSteps[i]) == (oldStepSettingsList.IndexOf(responseSteps[i]) - 1))
                {
                    responseStep.CopyFrom(responseSteps[i]);
                }

                drugAdministrationSettings.AddStep(drugsStep);
                drugAdministrationSettings.AddStep(responseStep);
            }

            return drugAdministrationSettings;
        }

        internal static ManeuverSettings GetCarotidSinusMassageManeuver(SettingsBase settingsBase, ManeuverSettings? other)
        {
            ManeuverSettings carotidSinusMassageSettings = new(settingsBase.SettingType, settingsBase.IsProfileSpecific, settingsBase.SupportedApplications)
            {
                ManeuverName = EGATManeuver.CarotidSinusMassageTest,
                Description = "Description of Carotid Sinus Massage Test",
                IsEnabled = other == null || other.IsEnabled
            };

            carotidSinusMassageSettings.AddStep(ManeuverStepSettings.GetStartStep(settingsBase));
            carotidSinusMassageSettings.AddStep(ManeuverStepSettings.GetCalibratePressureStep(settingsBase, true));

            ManeuverStepSettings firstPreMassage = ManeuverStepSettings.GetPreMassageStep(settingsBase, new TimeSpan(0, 0, 10));
            ManeuverStepSettings firstMassage = ManeuverStepSettings.GetCarotidSinusMassageStep(settingsBase, new TimeSpan(0, 0, 5), ESide.Left);
            ManeuverStepSettings firstPostStep = ManeuverStepSettings.GetPostMassageStep(settingsBase, new TimeSpan(0, 5, 0));

            // Massage steps are matched by step type, pre-massage steps by both name and patient
            // instructions, and post-massage and baseline steps by name.
            List<ManeuverStepSettings> massageSteps = other?.StepSettingsList.Where(mss => mss.StepType == EGATManeuverStepType.SinusMassage).ToList() ?? [];
            List<ManeuverStepSettings> preMassageSteps = other?.StepSettingsList.Where(mss => mss.StepName == firstPreMassage.StepName && mss.PatientInstructions == firstPreMassage.PatientInstructions).ToList() ?? [];
            List<ManeuverStepSettings> postManeuverSteps = other?.StepSettingsList.Where(mss => mss.StepName == firstPostStep.StepName).ToList() ?? [];
            List<ManeuverStepSettings> baselineSteps = other?.StepSettingsList.Where(mss => mss.StepName == EGATStepName.StepBaseline).ToList() ?? [];

            if (preMassageSteps.Count > 0)
            {
                firstPreMassage.CopyFrom(preMassageSteps[0]);
            }

            // The earlier maneuver's first baseline step object itself is added rather than a
            // copy, so both maneuvers then hold the same step instance; without one a 5-minute
            // default is used.
            carotidSinusMassageSettings.AddStep(baselineSteps.Count > 0
                ? baselineSteps[0]
                : ManeuverStepSettings.GetBaselineStep(settingsBase, new TimeSpan(0, 5, 0)));

            // A warning step always comes right before the first pre-massage step.
            carotidSinusMassageSettings.AddStep(ManeuverStepSettings.GetCarotidSinusMassageWarningStep(settingsBase));

            // With earlier massage or post-massage steps, the first block takes their first
            // entries; a second block follows only when the earlier maneuver had more than one
            // massage step, giving Start, Calibrate, Baseline, Warning, Pre, Massage, Post, then
            // Warning, Pre, Massage, Post. UpdateSinusMassageStepConfiguration relies on that
            // trailing four-step block.
            if (massageSteps.Count > 0 || postManeuverSteps.Count > 0)
            {
                if (massageSteps.Count > 0)
                {
                    firstMassage.CopyFrom(massageSteps[0]);
                }

                carotidSinusMassageSettings.AddStep(firstPreMassage);
                carotidSinusMassageSettings.AddStep(firstMassage);

                if (postManeuverSteps.Count > 0)
                {
                    firstPostStep.CopyFrom(postManeuverSteps[0]);
                }

                carotidSinusMassageSettings.AddStep(firstPostStep);

                if (massageSteps.Count > 1)
                {
                    carotidSinusMassageSettings.AddStep(ManeuverStepSettings.GetCarotidSinusMassageWarningStep(settingsBase));

                    // The default side of the second massage is the opposite of the first
                    // massage's side after its copy, and is set before massageSteps[1] is copied
                    // over it.
                    ManeuverStepSettings nextMassage = ManeuverStepSettings.GetCarotidSinusMassageStep(settingsBase, new TimeSpan(0, 0, 5), ((SinusMassageStepDetails?)firstMassage.StepDetails)?.Side == ESide.Left ? ESide.Right : ESide.Left);
                    ManeuverStepSettings nextPreMassage = ManeuverStepSettings.GetPreMassageStep(settingsBase, new TimeSpan(0, 0, 10));
                    if (preMassageSteps.Count > 1)
                    {
                        nextPreMassage.CopyFrom(preMassageSteps[1]);
                    }

                    carotidSinusMassageSettings.AddStep(nextPreMassage);

                    nextMassage.CopyFrom(massageSteps[1]);
                    carotidSinusMassageSettings.AddStep(nextMassage);

                    ManeuverStepSettings nextPostMassage = ManeuverStepSettings.GetPostMassageStep(settingsBase, new TimeSpan(0, 5, 0));
                    if (postManeuverSteps.Count > 1)
                    {
                        nextPostMassage.CopyFrom(postManeuverSteps[1]);
                    }
                    carotidSinusMassageSettings.AddStep(nextPostMassage);
                }
            }
            else
            {
                // Without earlier massage or post-massage steps the block uses defaults, except
                // the pre-massage step, which may already hold settings copied above.
                carotidSinusMassageSettings.AddStep(firstPreMassage);
                carotidSinusMassageSettings.AddStep(firstMassage);
                carotidSinusMassageSettings.AddStep(firstPostStep);
            }

            return carotidSinusMassageSettings;
        }

        #endregion Static methods that returns default maneuveres

        public override string ToString()
        {
            // Example: a Valsalva maneuver prints as "Maneuver 'Valsalva'".
            return $"Maneuver '{maneuverName}'";
        }
    }
}
