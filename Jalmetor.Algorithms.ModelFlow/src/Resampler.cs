/*
 * Converts a stream of values from one sample rate to another by linear interpolation between
 * consecutive inputs, queuing zero or more outputs per input; subclasses supply the interpolation,
 * the empty value and an optional per-input hook.
 */
using System.Collections.Generic;

namespace Jalmetor.Algorithms.ModelFlow
{
    internal abstract class Resampler<T>
    {
        private readonly Queue<T> outputs = new Queue<T>();
        private bool firstSample = true;
        private T prevValue;
        private int countIn;
        private int countOut;

        protected Resampler(double sampleRateIn, double sampleRateOut)
        {
            this.SampleRateIn = sampleRateIn;
            this.SampleRateOut = sampleRateOut;
        }

        public double SampleRateIn { get; private set; }

        public double SampleRateOut { get; private set; }

        public bool HasNewOutputSample => outputs.Count > 0;

        public void AddInputSample(T currentValue)
        {
            // The first input serves as its own predecessor, so the very first output equals it.
            if (this.firstSample)
            {
                this.prevValue = currentValue;
                this.firstSample = false;
            }

            BeforeAddInputSample(currentValue);
            double fIncrement = this.SampleRateIn / this.SampleRateOut;

            double fPrcIncomplInSample;
            // Output number countOut lies at input time countOut*fIncrement; while that is not
            // after the current input, it is emitted. For 100 Hz to 200 Hz (increment 0.5) each
            // input yields the midpoint (fraction 0.5) and then itself (fraction 1).
            while ((fPrcIncomplInSample = (this.countOut * fIncrement) - this.countIn) <= 0)
            {
                this.outputs.Enqueue(Interpolate(prevValue, currentValue, fPrcIncomplInSample + 1));

                // prevent int overflow and make rounding errors less likely
                if (fPrcIncomplInSample == 0 && this.countOut > 0)
                {
                    this.countIn = 0;
                    this.countOut = 0;
                }

                this.countOut++;
            }

            this.prevValue = currentValue;
            this.countIn++;
        }

        public T GetNextOutputSample()
        {
            // An empty queue yields the subclass's empty value instead of throwing.
            return this.outputs.Count == 0 ? GetEmpty() : outputs.Dequeue();
        }

        protected abstract T Interpolate(T prevValue, T currentValue, double fraction);

        protected abstract T GetEmpty();

        protected virtual void BeforeAddInputSample(T valueToAdd)
        {
        }

    }
}
