using Jalmetor.Algorithms.AT.Model;

namespace Jalmetor.Algorithms.AT
{
    /// <summary>
    /// Heart rate variability: time domain parameters, and a Lomb periodogram for the frequency domain
    /// </summary>
    public static class HrvApi
    {
        /// <summary>
        /// Number of frequency bins of a periodogram
        /// </summary>
        public const int PeriodogramBins = 500;

        /// <summary>
        /// Highest frequency of a periodogram in Hz; bin k lies at k * MaxFrequencyHz / PeriodogramBins
        /// </summary>
        public const double MaxFrequencyHz = 1000.0 / 600;

        // The beat positions count in ms
        private const double PositionsPerSecond = 1000;

        // Bin width of the histogram of the triangular index: 1/128 s
        private const double HistogramBinMs = 1000.0 / 128;

        /// <summary>
        /// Calculates the time and frequency domain parameters of the beat values (RR intervals in ms). Beats that are
        /// not normal or have no valid value are left out and returned in removedBeats. With fewer than three beats all
        /// parameters are NaN.
        /// </summary>
        public static HrvParameters CalculateHrvParameters(IList<Beat> beats, int nrOfBeats, ref IList<Beat> removedBeats)
        {
            HrvParameters parameters = new();
            List<Beat> used = new();
            removedBeats ??= new List<Beat>();

            foreach (Beat beat in beats.Take(nrOfBeats))
            {
                if (beat.Classification == 1 && beat.X > 0 && !double.IsInfinity(beat.X))
                    used.Add(beat);
                else
                    removedBeats.Add(beat);
            }

            if (used.Count < 3)
            {
                return parameters;
            }

            double[] rr = used.Select(b => b.X).ToArray();
            double mean = rr.Average();
            double[] differences = rr.Skip(1).Select((x, i) => x - rr[i]).ToArray();

            parameters.TimeDomain.SDNN = Math.Sqrt(rr.Sum(x => (x - mean) * (x - mean)) / (rr.Length - 1));
            parameters.TimeDomain.RMSDD = Math.Sqrt(differences.Average(d => d * d));
            parameters.TimeDomain.PNN50 = 100.0 * differences.Count(d => Math.Abs(d) > 50) / differences.Length;
            parameters.TimeDomain.HRVI = rr.Length / (double)rr.GroupBy(x => Math.Floor(x / HistogramBinMs)).Max(g => g.Count());

            double[] psd = CalculatePeriodogram(used, used.Count, SpecatrogramRangeType.TimeRange);
            parameters.FrequencyDomain.VLF = BandPower(psd, 0.003, 0.04);
            parameters.FrequencyDomain.LF = BandPower(psd, 0.04, 0.15);
            parameters.FrequencyDomain.HF = BandPower(psd, 0.15, 0.4);
            parameters.FrequencyDomain.LFHFRatio = parameters.FrequencyDomain.LF / parameters.FrequencyDomain.HF;

            return parameters;
        }

        /// <summary>
        /// Lomb periodogram of the beat values against the beat times (Position in ms): the power spectral density in
        /// X²/Hz in PeriodogramBins bins from 0 to MaxFrequencyHz. The computation is the same for either range type.
        /// With fewer than three beats all bins are 0.
        /// </summary>
        public static double[] CalculatePeriodogram(IList<Beat> beats, int nrOfBeats, SpecatrogramRangeType rangeType)
        {
            double[] psd = new double[PeriodogramBins];
            List<Beat> used = beats.Take(nrOfBeats).ToList();

            if (used.Count < 3)
            {
                return psd;
            }

            double[] t = used.Select(b => b.Position / PositionsPerSecond).ToArray();
            double mean = used.Average(b => b.X);
            double[] y = used.Select(b => b.X - mean).ToArray();
            double duration = t.Max() - t.Min();

            if (duration <= 0)
            {
                return psd;
            }

            // One-sided density: the unnormalised Lomb power times twice the mean sample interval
            double scale = 2 * duration / (used.Count - 1);

            for (int k = 1; k < PeriodogramBins; k++)
            {
                double omega = 2 * Math.PI * k * MaxFrequencyHz / PeriodogramBins;
                double tau = Math.Atan2(t.Sum(ti => Math.Sin(2 * omega * ti)), t.Sum(ti => Math.Cos(2 * omega * ti))) / (2 * omega);
                double c = 0, s = 0, cc = 0, ss = 0;

                for (int i = 0; i < t.Length; i++)
                {
                    double cos = Math.Cos(omega * (t[i] - tau));
                    double sin = Math.Sin(omega * (t[i] - tau));
                    c += y[i] * cos;
                    s += y[i] * sin;
                    cc += cos * cos;
                    ss += sin * sin;
                }

                double power = 0.5 * ((cc > 0 ? c * c / cc : 0) + (ss > 0 ? s * s / ss : 0));
                psd[k] = power * scale;
            }

            return psd;
        }

        /// <summary>
        /// Power of the bins from lowHz up to highHz
        /// </summary>
        private static double BandPower(double[] psd, double lowHz, double highHz)
        {
            double binWidth = MaxFrequencyHz / PeriodogramBins;
            int first = (int)Math.Ceiling(lowHz / binWidth - 1e-9);
            int last = (int)Math.Ceiling(highHz / binWidth - 1e-9);

            return psd.Skip(first).Take(last - first).Sum() * binWidth;
        }
    }
}
