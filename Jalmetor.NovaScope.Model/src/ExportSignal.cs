/*
 * Walks one signal's samples in order for export, using SampleIndex as a cursor that runs from 0
 * up to MaxIndex. MaxIndex is set to one less than the list's LastValidSourceIndex. TimeStamp and
 * SampleValue read the X-axis value and the source value at the cursor, and both return 0.0 once
 * Done. Next advances the cursor and Reset rewinds it.
 */
using System.Globalization;

namespace Jalmetor.NovaScope.Model
{
    /// <summary>
    /// Signal class for exporting purposes, contains extra properties for keeping track of
    /// state
    /// </summary>
    internal class ExportSignal
    {
        public ExportSignal(Signal signal)
        {
            Content = signal;
            Reset();
        }

        public Signal Content { get; }
        public int SampleIndex { get; private set; }
        private int MaxIndex { get; set; }

        /// <summary>
        /// True if at least one more sample is available
        /// </summary>
        public bool HasNext
        {
            get
            {
                if (Content == null)
                {
                    return false;
                }

                // For example, with LastValidSourceIndex 3, MaxIndex is 2 and indices 0, 1 and 2
                // are readable. HasNext turns false at index 2, and Done turns true only after
                // Next moves the cursor to 3.
                return (SampleIndex + 1) <= MaxIndex;
            }
        }

        /// <summary>
        /// True if all samples are processed
        /// </summary>
        public bool Done
        {
            get
            {
                if (Content == null)
                {
                    return false;
                }

                return SampleIndex > MaxIndex;
            }
        }

        public double TimeStamp
        {
            get
            {
                double time = 0.0;
                if (!Done)
                {
                    time = Content.LargeList.XAxis.GetSourceValue(SampleIndex);
                }

                return time;
            }
        }

        public double SampleValue
        {
            get
            {
                double sample = 0.0;
                if (!Done)
                {
                    sample = (double)Content.LargeList.GetSourceValue(SampleIndex)!;
                }

                return sample;
            }
        }

        public void Next()
        {
            // Once Done, the index stops at MaxIndex + 1, so extra calls cannot move it further.
            if (!Done)
            {
                SampleIndex++;
            }
        }

        public void Reset()
        {
            SampleIndex = 0;
            MaxIndex = Content.LargeList.LastValidSourceIndex - 1;
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture,
            "{0}: sampleidx: {1} ({2}, {3})", Content.ShortName, SampleIndex, TimeStamp, SampleValue);
    }
}
