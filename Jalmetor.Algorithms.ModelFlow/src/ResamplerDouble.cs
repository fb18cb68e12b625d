/*
 * Linear interpolation of plain doubles, with NaN marking that no output was ready.
 */
namespace Jalmetor.Algorithms.ModelFlow
{
    internal class ResamplerDouble : Resampler<double>
    {
        public ResamplerDouble(double sampleRateIn, double sampleRateOut)
            : base(sampleRateIn, sampleRateOut)
        {
        }

        protected override double Interpolate(double prevValue, double currentValue, double fraction)
        {
            // A fraction of 1 returns currentValue exactly.
            return prevValue + fraction * (currentValue - prevValue);
        }

        protected override double GetEmpty()
        {
            return double.NaN;
        }
    }
}
