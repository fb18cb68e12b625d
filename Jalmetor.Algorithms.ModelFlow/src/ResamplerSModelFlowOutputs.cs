/*
 * Resamples ModelFlow output records: the three reconstructed waveforms are linearly interpolated,
 * while per-beat blocks are held at their latest reported values between beats.
 */
using System;

namespace Jalmetor.Algorithms.ModelFlow
{
    internal class ResamplerSModelFlowOutputs : Resampler<ModelFlowAPI.SModelFlowOutputs>
    {
        private ModelFlowAPI.SPressureDerived latestPressureDerived;
        private ModelFlowAPI.SHemodynamics latestHemodynamics;
        private ModelFlowAPI.SIndexed latestIndexed;

        public ResamplerSModelFlowOutputs(double sampleRateIn, double sampleRateOut)
            : base(sampleRateIn, sampleRateOut)
        {
        }
        /// <summary>
        /// Runs for every input, even ones that produce no output when downsampling, so a beat
        /// report is cached until the next emitted sample. Hemodynamics and Indexed are cached
        /// together, both keyed on the Hemodynamics flag.
        /// </summary>
        protected override void BeforeAddInputSample(ModelFlowAPI.SModelFlowOutputs valueToAdd)
        {
            if (Convert.ToBoolean(valueToAdd.PressureDerived.NewData))
            {
                this.latestPressureDerived = valueToAdd.PressureDerived;
            }

            if (Convert.ToBoolean(valueToAdd.Hemodynamics.NewData))
            {
                this.latestHemodynamics = valueToAdd.Hemodynamics;
                this.latestIndexed = valueToAdd.Indexed;
            }
        }

        protected override ModelFlowAPI.SModelFlowOutputs Interpolate(ModelFlowAPI.SModelFlowOutputs prevValue, ModelFlowAPI.SModelFlowOutputs currentValue, double fraction)
        {
            // Fields not overwritten below, such as the detection flags and delay counts, come
            // from the earlier input.
            ModelFlowAPI.SModelFlowOutputs res = prevValue;

            res.SampleIndex = currentValue.SampleIndex;

            // Cap-hold these values until new values are obtained
            res.PressureDerived = latestPressureDerived;
            res.Hemodynamics = latestHemodynamics;
            res.Indexed = latestIndexed;
            // The upstroke amplitude is taken from the newest input rather than from the held
            // block.
            res.PressureDerived.DeltaSYSreBAP_mmHg = currentValue.PressureDerived.DeltaSYSreBAP_mmHg;
            // Clearing the cached flags after copying means only the first output after a new beat
            // report carries NewData set; later outputs repeat the values with the flag cleared.
            this.latestPressureDerived.NewData = Convert.ToInt32(false);
            this.latestHemodynamics.NewData = Convert.ToInt32(false);

            // Interpolate
            res.Reconstructed.ReBAP_mmHg = Interpolate(prevValue.Reconstructed.ReBAP_mmHg, currentValue.Reconstructed.ReBAP_mmHg, fraction);
            res.Reconstructed.ReAoP_mmHg = Interpolate(prevValue.Reconstructed.ReAoP_mmHg, currentValue.Reconstructed.ReAoP_mmHg, fraction);
            res.Reconstructed.Flow_l_per_min = Interpolate(prevValue.Reconstructed.Flow_l_per_min, currentValue.Reconstructed.Flow_l_per_min, fraction);

            return res;
        }

        protected override ModelFlowAPI.SModelFlowOutputs GetEmpty()
        {
            return new ModelFlowAPI.SModelFlowOutputs();
        }

        private static double Interpolate(double prevValue, double currentValue, double fraction)
        {
            return prevValue + fraction * (currentValue - prevValue);
        }
    }
}
