/*
 * Immutable dash style for graph lines. The constructor keeps the positive pattern values as
 * floats, which GetDashPattern, Equals, GetHashCode and ToString all use. It also builds a frozen
 * WPF StrokeDashArray for binding. Fewer than two kept values mark the style as a solid line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Media;

namespace Jalmetor.NovaScope.ViewModel.Graph
{
    public class LineStyle
    {
        private readonly float[] dashPattern;

        /// <param name="dashPattern">Order: dash, space, dash, space, ...</param>
        public LineStyle(params double[] dashPattern)
        {
            this.dashPattern = CreateFloatArray(dashPattern);
            // One or zero kept values cannot form a dash and gap, so the style is solid; for
            // example (5) and (0, 3) both end up solid, because the 0 is dropped.
            this.IsSolidLine = this.dashPattern.Length < 2;

            // A solid line gets {1, 0}, a dash with a zero gap; freezing makes the collection
            // read-only so it can be shared between bindings and threads.
            this.StrokeDashArray = this.IsSolidLine ? new DoubleCollection(new[] { 1.0, 0 }) : new DoubleCollection(dashPattern);
            this.StrokeDashArray.Freeze();
        }

        public DoubleCollection StrokeDashArray { get; }

        public bool IsSolidLine { get; }

        public float[] GetDashPattern()
        {
            return this.dashPattern;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();

            foreach (var v in this.dashPattern)
            {
                // The round-trip format keeps every distinct float distinct in the text, which
                // GetHashCode relies on; the decimal separator follows the current culture.
                sb.AppendFormat(CultureInfo.CurrentCulture, "{0:R} ", (double)v);                
            }

            return sb.ToString().TrimEnd();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is LineStyle linestyle) || this.dashPattern.Length != linestyle.dashPattern.Length)
            {
                return false;
            }

            for (int i = 0; i < this.dashPattern.Length; i++)
            {
                if (this.dashPattern[i] != linestyle.dashPattern[i])
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode() => this.ToString().GetHashCode();

        private static float[] CreateFloatArray(IEnumerable<double> value)
        {
            var values = new List<float>();

            if(value != null)
            {
                foreach (double aValue in value)
                {
                    float fValue = (float)aValue;

                    // Zero, negative and NaN entries fail this test and are dropped; a null
                    // pattern yields an empty array.
                    if (fValue > 0)
                    {
                        values.Add(fValue);
                    }
                }
            }

            return values.ToArray();
        }
    }
}
