using System;
using System.Collections;
using System.Windows;

namespace Jalmetor.NovaScope.Model.Algorithms
{
    /// <summary>
    /// Contains a continous buffer of data samples.This buffer is filled by dequeueing values from a SafeDataBuffer.
    /// Additionally the ContinuousDataBuffer interpolates its samples to the desired sampletime if an input signal skips samples.
    /// </summary>
    public class ContinuousDataBuffer : IDisposable
    {
        /// <summary>
        /// Turns the irregular samples from a SafeDataBuffer into an evenly spaced series: short
        /// gaps are filled with a quadratic fit, long gaps with defaultValue.
        /// </summary>
        private readonly double defaultValue;
        private readonly Queue interpolatedSamples;
        private readonly int maxMissingSamplesToInterpolate;
        private readonly Point[] lastSamples = new Point[3];
        private readonly double sampleTimeMs;
        private readonly double sampleTimeTicks;

        public ContinuousDataBuffer(double sampleTimeSec, int maxMissingSamplesToInterpolate, double defaultValue)
        {
            // A sample time of 0 falls back to 5 ms; for example, 0.005 s becomes 5 ms.
            this.sampleTimeMs = (sampleTimeSec == 0) ? 5 : 1000 * sampleTimeSec;
            this.sampleTimeTicks = TimeConverter.MillisecondsToRelativeTime(this.sampleTimeMs);
            this.maxMissingSamplesToInterpolate = maxMissingSamplesToInterpolate;
            this.defaultValue = defaultValue;
            // Pre-initializes size to improve performance during dequeueing of samples
            this.interpolatedSamples = new Queue(maxMissingSamplesToInterpolate + 2);
            this.Clear();
        }

        public SafeDataBuffer SafeDataBuffer { get; set; }

        public int BufferSize
        {
            get
            {
                // Reading the size first pulls every pending sample from the source, so the count
                // includes newly filled gaps.
                this.AddNewSamples();
                return interpolatedSamples.Count;
            }
        }

        public double LastTimestamp { get { return this.SafeDataBuffer?.LastTimestamp ?? Double.NaN; } }

        public void Dispose()
        {
            this.Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        public void Clear()
        {
            this.interpolatedSamples.Clear();
            this.SafeDataBuffer?.Clear();
            // The history starts as three points at time 0 with the default value, so the first
            // gap is measured from time 0.
            this.lastSamples[0] = new Point(0, this.defaultValue);
            this.lastSamples[1] = this.lastSamples[0];
            this.lastSamples[2] = this.lastSamples[0];
        }

        public Point DequeueSample()
        {
            if (this.BufferSize > 0)
                if (this.interpolatedSamples.Dequeue() is Point sample)
                    return sample;
            
            return new Point(Double.NaN, Double.NaN);
        }
        
        private void AddNewSamples()
        {
            if (this.SafeDataBuffer == null)
                return;

            // Try dequeuing new sample
            bool successfulDequeue = this.SafeDataBuffer.TryDequeueSample(out this.lastSamples[2]);

            // We may have queued several samples; dequeue all
            while (successfulDequeue)
            {
                // Replaces sample by the previous one if sample was set to NaN in BufferIn (e.g. in MovingAverage algorithm)
                if (Double.IsNaN(this.lastSamples[2].Y))
                    this.lastSamples[2].Y = this.lastSamples[1].Y;
                // A NaN value is replaced by the previous one, which keeps NaN out of the gap
                // count and the fit.
                if (Double.IsNaN(this.lastSamples[2].X))
                    this.lastSamples[2].X = this.lastSamples[1].X;

                // Compute number of missing samples
                double numMissingSamples = TimeConverter.RelativeTimeToMilliseconds(this.lastSamples[2].X - this.lastSamples[1].X) / sampleTimeMs - 1;

                // Fix strange missing signal calculation
                if (numMissingSamples > 10000)
                    numMissingSamples = 0;

                // Check whether any signals are missing
                if (numMissingSamples > 0.5)
                {
                    // Convert.ToInt32 rounds half to even, so 2.5 becomes 2 missing samples.
                    if (numMissingSamples <= this.maxMissingSamplesToInterpolate) // Insert interpolated samples
                        this.AddInterpolatedSamples(Convert.ToInt32(numMissingSamples));
                    else // Insert default samples as we missed too many samples
                        this.AddDefaultSamples(Convert.ToInt32(numMissingSamples));
                }

                // Finally add current sample
                this.interpolatedSamples.Enqueue(this.lastSamples[2]);
                this.lastSamples[0] = this.lastSamples[1];
                this.lastSamples[1] = this.lastSamples[2];

                // Continue dequeueing until queue is empty
                successfulDequeue = this.SafeDataBuffer.TryDequeueSample(out this.lastSamples[2]);
            }
        }

        private void AddDefaultSamples(int nbrMissingSamples)
        {
            for (var i = 0; i < nbrMissingSamples; i++)
            {
                // Each filler sample goes one sample time past the previous one and also becomes
                // the last point in the history.
                double newXValue = this.lastSamples[1].X + this.sampleTimeTicks;
                var extraSample = new Point(newXValue, this.defaultValue);
                this.interpolatedSamples.Enqueue(extraSample);
                this.lastSamples[0] = this.lastSamples[1];
                this.lastSamples[1] = extraSample;
            }
        }

        private void AddInterpolatedSamples(int nbrMissingSamples)
        {
            // Fit polynomial to last 3 samples
            double x0 = this.lastSamples[0].X;
            double y0 = this.lastSamples[0].Y;
            double x1 = this.lastSamples[1].X;
            double y1 = this.lastSamples[1].Y;
            double x2 = this.lastSamples[2].X;
            double y2 = this.lastSamples[2].Y;

            // Transform timestamps to t0 = 0
            x2 -= x0;
            x1 -= x0;
            x0 = 0;

            // Solve linear equation
            double a = (x1 == x0) ? 0 : ((y1 - y0) * (x0 - x2) + (y2 - y0) * (x1 - x0)) / ((x0 - x2) * (x1 * x1 - x0 * x0) + (x1 - x0) * (x2 * x2 - x0 * x0));
            double b = (x1 == x0) ? (y2 - y1) / (x2 - x1) : (y1 - y0 - a * (x1 * x1 - x0 * x0)) / (x1 - x0);
            double c = (x1 == x0) ? y1 - b * x1 : y0 - a * x0 * x0 - b * x0;

            // Transform timestamps back to original time values
            x0 = this.lastSamples[0].X;

            // Insert interpolated missing signals
            for (var s = 2; s < (nbrMissingSamples + 2); s++)
            {
                // Interpolate current x and y value
                double xVal = s * this.sampleTimeTicks;
                double yVal = a * xVal * xVal + b * xVal + c;

                // Transform timestamps back to original time values
                var interpolatedSample = new Point(x0 + xVal, yVal);

                // Enqueue interpolated value and shift samples
                this.interpolatedSamples.Enqueue(interpolatedSample);
                this.lastSamples[0] = this.lastSamples[1];
                this.lastSamples[1] = interpolatedSample;
            }
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Free managed resources
                this.Clear();
                this.SafeDataBuffer = null;
            }
        }
    }
}
