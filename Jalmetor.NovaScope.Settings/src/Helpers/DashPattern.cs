/*
 * Turns a list of dash lengths into a normalised line pattern: each length is rounded to a whole
 * number, non-positive results are dropped, and fewer than two remaining entries mean a solid
 * line. An instance exposes a frozen WPF DoubleCollection for strokes and a float copy of the
 * rounded pattern. Its equality compares the rounded entries, and its hash is their sum.
 */
namespace Jalmetor.NovaScope.Settings.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Windows.Media;

    public class DashPattern
    {
        /// <summary>
        /// The hash uses only the sum of the entries, so e.g. 2 4 and 3 3 (both 6) share a hash;
        /// equality compares the entries themselves.
        /// </summary>
        private readonly int patternSum;

        /// <summary>
        /// Example: 2.4, 0.3 and 3.6 round to 2, 0 and 4; the 0 is dropped, leaving 2 4 with sum 6,
        /// which is a dashed line. StrokeDashArray is built from the original unrounded doubles,
        /// and a solid line gets 1 0 instead.
        /// </summary>
        public DashPattern(params double[] dashPattern)
        {
            this.GetDashPattern = this.CreateIntArray(dashPattern);
            this.patternSum = this.SumPattern(this.GetDashPattern);

            this.IsSolidLine = this.GetDashPattern.Length < 2;

            this.StrokeDashArray = this.IsSolidLine ? new DoubleCollection(new[] { 1.0, 0.0 }) : new DoubleCollection(dashPattern);
            // Freezing makes the collection read-only, so copies can share it without either side
            // changing it.
            this.StrokeDashArray.Freeze();
        }

        public DashPattern(DashPattern other)
        {
            // Shares the rounded array and the stroke collection with other instead of copying
            // them; neither is modified after construction.
            this.GetDashPattern = other.GetDashPattern;
            this.patternSum = other.patternSum;

            this.IsSolidLine = other.IsSolidLine;
            this.StrokeDashArray = other.StrokeDashArray;
            this.StrokeDashArray.Freeze();
        }

        public DoubleCollection StrokeDashArray { get; }

        public bool IsSolidLine { get; }

        private int[] GetDashPattern { get; }

        public float[] GetDashPatternAsFloatArray
        {
            get
            {
                // Builds a fresh array on each call, so callers cannot alter the internal pattern.
                var values = new float[this.GetDashPattern.Length];

                for (int i = 0; i < this.GetDashPattern.Length; i++)
                {
                    values[i] = this.GetDashPattern[i];
                }

                return values;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            DashPattern other;

            // Requires an exact type match, so an instance of a derived type never equals a
            // DashPattern.
            if (obj.GetType() == typeof(DashPattern))
            {
                other = (DashPattern)obj;
            }
            else
            {
                return false;
            }

            return this.Equals(other);
        }

        private bool Equals(DashPattern other)
        {
            // The sum comparison rejects most differing patterns cheaply before the entries are
            // compared in order.
            return this.patternSum == other.patternSum && this.GetDashPattern.SequenceEqual(other.GetDashPattern);
        }

        public override int GetHashCode()
        {
            return this.patternSum;
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            for (int i = 0; i < this.GetDashPattern.Length; i++)
            {
                double value = this.GetDashPattern[i];
                // Entries are whole numbers, so R prints them without decimals. Example: 2 4
                // becomes "2 4" once the trailing space is trimmed, and an empty pattern gives an
                // empty string.
                builder.AppendFormat(CultureInfo.CurrentCulture, "{0:R} ", value);
            }

            return builder.ToString().TrimEnd();
        }

        /// <summary>
        /// Creates the integer array.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns> List&lt;System.Int32&gt;. </returns>
        private int[] CreateIntArray(IEnumerable<double> value)
        {
            var intValue = new List<int>();

            if (value != null)
            {
                foreach (var doubleValue in value)
                {
                    // Adding 0.5 and then truncating rounds positive values half up, so 2.5
                    // becomes 3. Values under 0.5 and all negatives end at zero or below and are
                    // skipped. A null input yields an empty array, which means a solid line.
                    int intDashPattern = (int)(doubleValue + 0.5);
                    if (intDashPattern > 0)
                    {
                        intValue.Add(intDashPattern);
                    }
                }
            }

            return intValue.ToArray();
        }

        private int SumPattern(int[] pattern)
        {
            var sum = 0;

            foreach (var i in pattern)
            {
                sum += i;
            }

            return sum;
        }
    }
}
