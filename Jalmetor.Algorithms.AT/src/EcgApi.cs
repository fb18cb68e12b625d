using Jalmetor.Algorithms.AT.Model;

namespace Jalmetor.Algorithms.AT
{
    /// <summary>
    /// Beat list operations
    /// </summary>
    public static class EcgApi
    {
        // Physiological range of a beat interval: 24 to 240 beats per minute
        private const double MinIntervalMs = 250;
        private const double MaxIntervalMs = 2500;

        // A beat interval deviating more than this from the running mean is ectopic
        private const double MaxDeviation = 0.2;

        // Number of accepted intervals in the running mean
        private const int RunningMeanLength = 5;

        /// <summary>
        /// Returns the normal beats in time order: beats that are not classified normal (1), have no value, follow
        /// the previous beat after an interval outside the physiological range, or jump more than 20 % from the
        /// running mean interval are left out.
        /// </summary>
        /// <param name="beats">The beats</param>
        /// <param name="nrOfBeats">Set to the number of beats returned</param>
        /// <param name="sampleRateHz">The sample rate the beat positions count in</param>
        public static List<Beat> FilterBeatList(IList<Beat> beats, ref int nrOfBeats, int sampleRateHz)
        {
            List<Beat> filtered = new();
            List<double> accepted = new();
            int rejectedInRow = 0;
            Beat previous = null;

            foreach (Beat beat in beats.Where(b => b != null).OrderBy(b => b.Position))
            {
                double interval = previous == null ? double.NaN : (beat.Position - previous.Position) * 1000.0 / sampleRateHz;
                previous = beat;

                if (beat.Classification != 1 || double.IsNaN(beat.X) || double.IsInfinity(beat.X))
                {
                    continue;
                }

                if (!double.IsNaN(interval))
                {
                    if (interval < MinIntervalMs || interval > MaxIntervalMs)
                    {
                        continue;
                    }

                    if (accepted.Count > 0 && Math.Abs(interval - accepted.Average()) > MaxDeviation * accepted.Average())
                    {
                        // A lasting change of rate is no ectopy: after a run of rejections the running mean starts anew
                        if (++rejectedInRow < RunningMeanLength)
                        {
                            continue;
                        }

                        accepted.Clear();
                    }

                    rejectedInRow = 0;
                    accepted.Add(interval);
                    if (accepted.Count > RunningMeanLength)
                    {
                        accepted.RemoveAt(0);
                    }
                }

                filtered.Add(beat);
            }

            nrOfBeats = filtered.Count;
            return filtered;
        }
    }
}
