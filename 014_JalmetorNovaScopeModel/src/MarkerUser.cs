using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Settings.LanguageStore;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Media;
using System.Xml;


namespace Jalmetor.NovaScope.Model
{
    public class MarkerUser : Marker
    {
        private bool addToComments;
        private string label;

        public MarkerUser()
        {
            label = string.Empty;
            addToComments = false;
        }

        public MarkerUser(double x, string label, bool selected, bool readOnly, bool visible) :
            base(x, selected, readOnly, visible, EMarkerType.eUnknown)
        {
            this.label = label;
            addToComments = false;
        }

        public MarkerUser(double x, string label, bool selected, bool readOnly, bool visible, EMarkerType markerType, bool addToComments = false) :
            base(x, selected, readOnly, visible, markerType)
        {
            this.label = label;
            this.addToComments = addToComments;
        }

        public string Label
        {
            get { return label; }
            set
            {
                if (!ReadOnly)
                {
                    label = value;
                    OnPropertyChanged("Label");
                }
            }
        }

        public bool AddToComments
        {
            get { return addToComments; }
            set
            {
                if (!ReadOnly)
                {
                    addToComments = value;
                    OnPropertyChanged("AddToComments");
                }
            }
        }

        public ImageSource MarkerCommentIcon
        {
            get
            {
                if (addToComments)
                    return (ImageSource)new ImageSourceConverter().ConvertFromString("pack://application:,,,/Icons/PatientDataIconMarker.png");
                else
                    return (ImageSource)new ImageSourceConverter().ConvertFromString("pack://application:,,,/Icons/PatientDataIcon.png");
            }
        }

        /// <param name="markerTime">Time tick</param>
        public static void AddMarker(long markerTime, string label, List<MarkerUser> calculatedMarkers)
        {
            //// Find a marker at the same time with a tilt progress or unknown marker type.
            var marker = calculatedMarkers
                .FirstOrDefault(x => x.MarkerTime == markerTime && (x.MarkerType == EMarkerType.eTiltProgress || x.MarkerType == EMarkerType.eUnknown));

            if (marker != null)
            {
                // The read-only flag is lifted only while the label is appended, because the Label
                // setter ignores writes to read-only markers.
                bool isReadOnly = marker.ReadOnly;
                marker.ReadOnly = false;

                // Appends with ", " so repeated calls at one tick give "a, b, c". Any merged
                // marker becomes visible and of type eTiltProgress.
                marker.Label += $", {label}";

                marker.Visible = true;
                marker.MarkerType = EMarkerType.eTiltProgress;
                marker.ReadOnly = isReadOnly;
            }
            else
            {
                calculatedMarkers.Add(new MarkerUser(markerTime, label, false, true, true, EMarkerType.eTiltProgress));
            }
        }

        /// <summary>
        /// Implemented by parent objects to read domain specific data.
        /// </summary>
        protected override void ReadFrom(XmlReader reader)
        {
            // Fields are set directly so that read-only markers still load their stored values.
            label = reader.GetAttribute("Label") ?? string.Empty;

            if (bool.TryParse(reader.GetAttribute("AddToComments"), out bool b))
            {
                addToComments = b;
            }

            if (MarkerType == EMarkerType.eUnknown)
            {
                //// Figure out the marker type when user created labels are read.
                MarkerType = UnknownTo(this);
                ReadOnly = MarkerType == EMarkerType.eTiltProgress || MarkerType == EMarkerType.eRecording;
            }
        }

        /// <summary>
        /// Implemented by parent objects to write domain specific data.
        /// The base element is already closed when entering this method.
        /// </summary>
        protected override void WriteTo(XmlWriter writer)
        {
            writer?.WriteAttributeString("Label", Label);
            writer?.WriteAttributeString("AddToComments", AddToComments.ToString(CultureInfo.InvariantCulture));
        }

        private static EMarkerType UnknownTo(MarkerUser unknown)
        {
            // An empty label is treated as a plain user marker.
            if (unknown.Label.Length == 0)
                return EMarkerType.eUser;

            //// Resulting in EMarkerType.eTiltProgress
            string[] tiltProgressPatterns =
            [
                @"^M Phase ",
                @"^ArmCuff: ",
                @"^BraCal: ",
                @"^Cuff = ",
                @"^AV-delay=",
                @"^FlowCal: ",
                @"^HRmax ",
                @"^HRmin ",
                @"^Hardware marker ",
                @"^NIBPM "
            ];

            // Labels from hardware and tilt-progress sources are matched by their fixed,
            // non-localized prefixes.
            foreach (string pattern in new List<string>(tiltProgressPatterns))
            {
                if (Regex.Match(unknown.Label, pattern).Success)
                {
                    return EMarkerType.eTiltProgress;
                }
            }

            // Any label containing " Skipped;" counts as a recording marker, whatever maneuver
            // name it has.
            if (unknown.Label.Contains(" Skipped;"))
                return EMarkerType.eRecording;

            //// Resulting in EMarkerType.eRecording
            string[] recordingPatterns =
            [
                LanguageStore.Instance.GetString("ShortManeuverName.StabilizeAndCalibrate"),        
                LanguageStore.Instance.GetString("ShortManeuverName.Valsalva"),                     
                LanguageStore.Instance.GetString("ShortManeuverName.StandTest"),                    
                LanguageStore.Instance.GetString("ShortManeuverName.DeepBreathingTest"),            
                LanguageStore.Instance.GetString("ShortManeuverName.TiltTableTest"),                
                LanguageStore.Instance.GetString("ShortManeuverName.ColdPressorTest"),              
                LanguageStore.Instance.GetString("ShortManeuverName.HandGripTest"),                 
                LanguageStore.Instance.GetString("ShortManeuverName.DrugsAdministrationTest"),      
                LanguageStore.Instance.GetString("ShortManeuverName.CarotidSinusMassageTest")
            ];

            foreach (string pattern in new List<string>(recordingPatterns))
            {
                // Localized names are used unescaped and without a "^" anchor; the instance number
                // is a single digit 1-9 or none, so "Valsalva12: Start" matches no pattern here.
                string putPattern = $@"{string.Format(pattern)}[1-9]?: ";

                if (Regex.Match(unknown.Label, putPattern + "'").Success)
                {
                    return EMarkerType.eRecording;
                }

                if (Regex.Match(unknown.Label, putPattern + "Start").Success)
                {
                    return EMarkerType.eRecording;
                }

                if (Regex.Match(unknown.Label, putPattern + "Skipped").Success)
                {
                    return EMarkerType.eRecording;
                }

                if (Regex.Match(unknown.Label, putPattern + "Protocol").Success)
                {
                    return EMarkerType.eRecording;
                }

                if (Regex.Match(unknown.Label, putPattern + "User").Success)
                {
                    return EMarkerType.eRecording;
                }
            }

            // Any label that matches none of the patterns is treated as a user marker.
            return EMarkerType.eUser;
        }
    }
}
