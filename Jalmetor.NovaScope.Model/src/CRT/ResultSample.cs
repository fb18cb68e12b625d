/*
 * Holds one SYS result with its timestamp and with validity and ignore flags, and averages a
 * collection of them. A sample counts as valid only when it is flagged valid and its SYS is a
 * number.
 */
using System;
using System.Collections.ObjectModel;

namespace Jalmetor.NovaScope.Model.CRT
{
    public class ResultSample
    {
        private bool valid = true;

        public ResultSample()
        {
            Timestamp = Double.NaN;
            Ignore = false;
            SYS = Double.NaN;
        }

        /// <summary>
        /// SYS stays NaN here, so the sample reports invalid until SYS is set.
        /// </summary>
        public ResultSample(double timestamp, bool valid) : this()
        {
            Timestamp = timestamp;
            IsValid = valid;
            Ignore = false;
        }

        public ResultSample(double timestamp, bool valid, double sys) : this()
        {
            Timestamp = timestamp;
            IsValid = valid;
            SYS = sys;
        }

        public double Timestamp { get; set; }

        public bool IsValid
        {
            // A NaN SYS makes the sample invalid whatever the stored flag says.
            get => valid && !Double.IsNaN(SYS);
            set => valid = value;
        }

        public bool Ignore { get; set; }

        public double SYS { get; set; }

        public static ResultSample Average(ReadOnlyCollection<ResultSample> values)
        {
            var sum = new ResultSample(0, true) { SYS = 0 };
            double divider = 0;

            foreach (var item in values)
            {
                if (item != null && item.IsValid && !item.Ignore)
                {
                    sum.Timestamp += item.Timestamp;
                    sum.SYS += item.SYS;
                    divider++;
                }
            }

            // With no valid, non-ignored items, divider is 0, so 0/0 makes Timestamp and SYS NaN
            // and the average reports invalid.
            return sum / divider;
        }

        public static ResultSample operator /(ResultSample left, double right)
        {
            var rs = new ResultSample();
            // A NaN divisor returns an all-NaN sample. The result always starts with a fresh valid
            // flag and Ignore false.
            if (!Double.IsNaN(right))
            {
                rs.Timestamp = left.Timestamp / right;
                rs.SYS = left.SYS / right;
            }

            return rs;
        }

        public override string ToString()
        {
            string validity = IsValid ? "Ok " : "NOK";
            string ignoring = Ignore ? "IGN" : "USE";
            return $"{validity} {ignoring} {SYS:##0.0} @{Timestamp}";
        }
    }
}
