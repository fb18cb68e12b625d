/*
 * Holds one alarm rule as an immutable value: a priority plus an integer band, where a reading
 * outside the band trips the alarm. The band round-trips through one XML element whose attribute
 * names come from the private PropertyNames enum, so what CreateSettingsNode writes is what
 * ParseSettingsNode reads back. A missing bound is stored as int.MinValue or int.MaxValue, and
 * ToString and CompareTo treat those values as open. Ordering goes by priority first and then by
 * bounds, while equality compares all three values exactly.
 */
namespace Jalmetor.NovaScope.Settings.Helpers
{
    using System;
    using System.Globalization;
    using System.Xml.Linq;
    using Jalmetor.NovaScope.General;
    using Jalmetor.NovaScope.General.Enums;

    public readonly struct AlarmLevel : IComparable<AlarmLevel>, IEquatable<AlarmLevel>
    {
        public const string XmlTagAlarmLevel = "AlarmLevel";

        /// <summary>
        /// These form the allowed band for IsBoundaryValid, and they are also the bounds
        /// ParseSettingsNode returns when the element has another name.
        /// </summary>
        private const int LowerBoundThreshold = 30;
        private const int UpperBoundThreshold = 247;

        public AlarmLevel(EAlarmPriority priority, int lowerBound, int upperBound)
        {
            // Zeroes every field first, so the struct is fully assigned before the properties are
            // set.
            this = default;
            this.Priority = priority;
            this.UpperBound = upperBound;
            this.LowerBound = lowerBound;
        }

        public EAlarmPriority Priority { get; }

        public int LowerBound { get; }

        public int UpperBound { get; }

        public static bool operator ==(AlarmLevel first, AlarmLevel second)
        {
            return first.Equals(second);
        }

        public static bool operator !=(AlarmLevel first, AlarmLevel second)
        {
            return !(first == second);
        }

        public static bool operator >(AlarmLevel first, AlarmLevel second)
        {
            return first.CompareTo(second) > 0;
        }

        public static bool operator <(AlarmLevel first, AlarmLevel second)
        {
            return first.CompareTo(second) < 0;
        }

        /// <summary>
        /// Missing attributes become sentinels: a missing LowerBound becomes int.MinValue and a
        /// missing UpperBound becomes int.MaxValue, so such a level fails IsBoundaryValid. An
        /// element with another local name is not rejected; it yields priority None with the
        /// 30..247 thresholds.
        /// </summary>
        public static AlarmLevel ParseSettingsNode(XElement settingsNode)
        {
            if (settingsNode == null)
            {
                throw new ArgumentNullException("settingsNode");
            }

            var priority = EAlarmPriority.None;
            int lowerBound = LowerBoundThreshold;
            int upperBound = UpperBoundThreshold;

            if (settingsNode.Name.LocalName == XmlTagAlarmLevel)
            {
                // Renaming a PropertyNames member changes the attribute name, and existing XML
                // then no longer supplies that value.
                var priorityAttribute = settingsNode.Attribute(PropertyNames.Priority.ToString());
                var lowAttribute = settingsNode.Attribute(PropertyNames.LowerBound.ToString());
                var highAttribute = settingsNode.Attribute(PropertyNames.UpperBound.ToString());

                priority = priorityAttribute.ParseEnum<EAlarmPriority>(default(EAlarmPriority));
                lowerBound = lowAttribute != null ? lowAttribute.ParseNumber(int.MinValue) : int.MinValue;
                upperBound = highAttribute != null ? highAttribute.ParseNumber(int.MaxValue) : int.MaxValue;
            }

            return new AlarmLevel(priority, lowerBound, upperBound);
        }

        public XElement CreateSettingsNode()
        {
            var settingsNode = new XElement(XmlTagAlarmLevel);

            settingsNode.Add(new XAttribute(PropertyNames.Priority.ToString(), this.Priority));
            settingsNode.Add(new XAttribute(PropertyNames.LowerBound.ToString(), this.LowerBound));
            settingsNode.Add(new XAttribute(PropertyNames.UpperBound.ToString(), this.UpperBound));

            return settingsNode;
        }

        /// <summary>
        /// Tests if alarm boundary is valid
        /// </summary>
        /// <returns>true if LowerBound less than UpperBound and bounds are within Upper/Lower thresholds, false otherwise</returns>
        public bool IsBoundaryValid
        {
            get
            {
                // Example: 30..247 passes, and 50..40 fails on order. A parsed level with an open
                // lower bound (int.MinValue) fails the threshold check.
                return this.LowerBound < this.UpperBound && this.LowerBound >= LowerBoundThreshold && this.UpperBound <= UpperBoundThreshold;
            }
        }

        /// <summary>
        /// Returns true when value lies outside the band or is NaN. With bounds 40..120, the values
        /// 130 and NaN give true and 80 gives false. NaN needs its own check because every
        /// comparison with NaN is false.
        /// </summary>
        public bool Test(double value)
        {
            return value < this.LowerBound || value > this.UpperBound || double.IsNaN(value);
        }

        public override string ToString()
        {
            // Open bounds print as ---. The lower bound is checked first, so a level with both
            // bounds open prints "[Priority] ---:2147483647".
            if (this.LowerBound == int.MinValue)
            {
                return string.Format(CultureInfo.InvariantCulture, "[{0}] ---:{1}", this.Priority, this.UpperBound);
            }
            if (this.UpperBound == int.MaxValue)
            {
                return string.Format(CultureInfo.InvariantCulture, "[{0}] {1}:---", this.Priority, this.LowerBound);
            }

            return string.Format(CultureInfo.InvariantCulture, "[{0}] {1}:{2}", this.Priority, this.LowerBound, this.UpperBound);
        }

        public override int GetHashCode()
        {
            return this.Priority.GetHashCode() ^ this.LowerBound.GetHashCode() ^ this.UpperBound.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is AlarmLevel)
            {
                var other = (AlarmLevel)obj;
                return Equals(other);
            }

            return false;
        }

        public bool Equals(AlarmLevel other)
        {
            if (this.Priority == other.Priority)
            {
                if (this.UpperBound.Equals(other.UpperBound))
                {
                    return this.LowerBound.Equals(other.LowerBound);
                }
            }

            return false;
        }

        /// <summary>
        /// The priority difference decides first. Lower bounds are compared only when both are set,
        /// and in reverse order. Example: with the same priority, this lower 40 against other lower
        /// 50 gives 10, so the smaller lower bound ranks greater. Upper bounds compare in normal
        /// order, again only when both are set. When open bounds skip both checks, the result is 0
        /// even where Equals returns false.
        /// </summary>
        public int CompareTo(AlarmLevel other)
        {
            if (this.Priority != other.Priority)
            {
                return (int)this.Priority - (int)other.Priority;
            }

            if ((this.LowerBound != int.MinValue) && (other.LowerBound != int.MinValue))
            {
                if (!this.LowerBound.Equals(other.LowerBound))
                {
                    return other.LowerBound - this.LowerBound;
                }
            }

            if ((this.UpperBound != int.MaxValue) && (other.UpperBound != int.MaxValue))
            {
                if (!this.UpperBound.Equals(other.UpperBound))
                {
                    return this.UpperBound - other.UpperBound;
                }
            }

            return 0;
        }

        /// <summary>
        /// Member names serve as the XML attribute names for both parsing and writing.
        /// </summary>
        private enum PropertyNames
        {
            Priority,
            LowerBound,
            UpperBound
        }
    }
}
