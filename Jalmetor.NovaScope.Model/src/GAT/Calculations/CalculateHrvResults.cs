/*
 * Computes heart-rate-variability results for an executed maneuver from its recorded signals, and
 * averages a list of such results into one summary. Calculate takes the RR signal between the
 * first and last step times and turns each RR value into a Beat placed at its relative time. It
 * filters the beats and passes them to the HRV library for time- and frequency-domain parameters,
 * then derives band percentages, normalized units and natural logs itself. A periodogram of a
 * second filtered copy of the beats gives a peak frequency per band through
 * CalculatePeakFrequency. Mean HR, mean RR and BRS come from GetAverageOfSignalRange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalmetor.Algorithms.AT;
using Jalmetor.Algorithms.AT.Model;
using Jalmetor.Algorithms.License;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model.GAT.Results;

namespace Jalmetor.NovaScope.Model.GAT.Calculations
{
    internal static class CalculateHrvResults
    {
        /// <summary>
        /// Each field becomes the arithmetic mean, its sum divided by the list count; with two
        /// results whose SDNN are 40 and 60, SDNN becomes 50. The target HRVResults object must
        /// already exist. The three peak-frequency fields are not averaged and keep whatever value
        /// that object holds.
        /// </summary>
        internal static void CalculateSummaryResults(ExecutedManeuver executedManeuver, List<HRVResults> allHRVResults)
        {
            executedManeuver.ManeuverResults.HRVResults.BRS = allHRVResults.Sum(x => x.BRS) / allHRVResults.Count;
            executedManeuver.ManeuverResults.HRVResults.HRVI = allHRVResults.Sum(x => x.HRVI) / allHRVResults.Count;
            executedManeuver.ManeuverResults.HRVResults.LFHFRatioPower = allHRVResults.Sum(x => x.LFHFRatioPower) / allHRVResults.Count;
            executedManeuver.ManeuverResults.HRVResults.MeanHR = allHRVResults.Sum(x => x.MeanHR) / allHRVResults.Count;
            executedManeuver.ManeuverResults.HRVResults.MeanRR = allHRVResults.Sum(x => x.MeanRR) / allHRVResults.Count;
            executedManeuver.ManeuverResults.HRVResults.PNN50 = allHRVResults.Sum(x => x.PNN50) / allHRVResults.Count;
            executedManeuver.ManeuverResults.HRVResults.RMSDD = allHRVResults.Sum(x => x.RMSDD) / allHRVResults.Count;
            executedManeuver.ManeuverResults.HRVResults.SDNN = allHRVResults.Sum(x => x.SDNN) / allHRVResults.Count;
            executedManeuver.ManeuverResults.HRVResults.TotalPowerMs2 = allHRVResults.Sum(x => x.TotalPowerMs2) / allHRVResults.Count;
            executedManeuver.ManeuverResults.HRVResults.VLFPowerMs2 = allHRVResults.Sum(x => x.VLFPowerMs2) / allHRVResults.Count;
            executedManeuver.ManeuverResults.HRVResults.VLFPowerLog = allHRVResults.Sum(x => x.VLFPowerLog) / allHRVResults.Count;
            executedManeuver.ManeuverResults.HRVResults.VLFPowerPercentage = allHRVResults.Sum(x => x.VLFPowerPercentage) / allHRVResults.Count;
            executedManeuver.ManeuverResults.HRVResults.VLFPowerNu = allHRVResults.Sum(x => x.VLFPowerNu) / allHRVResults.Count;
            executedManeuver.ManeuverResults.HRVResults.LFPowerMs2 = allHRVResults.Sum(x => x.LFPowerMs2) / allHRVResults.Count;
            executedManeuver.ManeuverResults.HRVResults.LFPowerLog = allHRVResults.Sum(x => x.LFPowerLog) / allHRVResults.Count;
            executedManeuver.ManeuverResults.HRVResults.LFPowerPercentage = allHRVResults.Sum(x => x.LFPowerPercentage) / allHRVResults.Count;
            executedManeuver.ManeuverResults.HRVResults.LFPowerNu = allHRVResults.Sum(x => x.LFPowerNu) / allHRVResults.Count;
            executedManeuver.ManeuverResults.HRVResults.HFPowerMs2 = allHRVResults.Sum(x => x.HFPowerMs2) / allHRVResults.Count;
            executedManeuver.ManeuverResults.HRVResults.HFPowerLog = allHRVResults.Sum(x => x.HFPowerLog) / allHRVResults.Count;
            executedManeuver.ManeuverResults.HRVResults.HFPowerPercentage = allHRVResults.Sum(x => x.HFPowerPercentage) / allHRVResults.Count;
            executedManeuver.ManeuverResults.HRVResults.HFPowerNu = allHRVResults.Sum(x => x.HFPowerNu) / allHRVResults.Count;
        }

        /// <summary>
        /// Builds a fresh HRVResults over the span from the first step's time to the last step's
        /// time. It fills only the parts whose source signals hold data, and then stores that
        /// object on the maneuver.
        /// </summary>
        internal static void Calculate(ExecutedManeuver executedManeuver, TimeConverter timeConverter, List<Signal> signals)
        {
            // Without the AT feature nothing is computed and any existing results stay as
            // they are.
            if (LicenseAPI.HasFeature(ELicenseFeature.AT))
            {
                var steps = executedManeuver.ExecutedManeuverSteps;

                // With no steps the maneuver's stored results are left untouched.
                if (steps != null && steps.Count > 0)
                {
                    var hrvResults = new HRVResults();
                    var firstStep = executedManeuver?.ExecutedManeuverSteps?.First();
                    var lastStep = executedManeuver?.ExecutedManeuverSteps?.Last();

                    // When signals is null, nothing is computed, but the empty HRVResults created
                    // above still replaces the stored results below.
                    if (firstStep != null && lastStep != null && signals != null)
                    {
                        var rrSignal = signals.FirstOrDefault(x => x.SignalIdentifier == ESignalIdentifier.EcgRR);

                        // Reads only the first ten source values, as a check that the RR signal
                        // has any data at all. If it is missing or empty, the HRV part is skipped
                        // but BRS is still tried.
                        if (rrSignal?.LargeList.GetSourceValues(0, 10).Any() == true)
                        {
                            var rrValues = Array.Empty<double>();
                            // A missing signal yields an empty array. Each value is unboxed to
                            // double, so the list must hold boxed doubles.
                            var rrValuesAtTime = signals.FirstOrDefault(x => x.SignalIdentifier == ESignalIdentifier.EcgRR)?.LargeList.GetSourceValuesAt(firstStep.TimeInTicks, lastStep.TimeInTicks) ?? Array.Empty<object>();
                            if (rrValuesAtTime != null && rrValuesAtTime.Count() > 0)
                            {
                                rrValues = rrValuesAtTime?.Select(x => (double)x).ToArray();
                            }

                            var rrXValues = Array.Empty<double>();
                            // The X axis over the same range gives one timestamp per RR value,
                            // paired with it by index in the loop below.
                            var rrXValuesAtTime = signals.FirstOrDefault(x => x.SignalIdentifier == ESignalIdentifier.EcgRR)?.LargeList.XAxis.GetSourceValuesAt(firstStep.TimeInTicks, lastStep.TimeInTicks) ?? Array.Empty<object>();
                            if (rrXValuesAtTime != null && rrXValuesAtTime.Count() > 0)
                            {
                                rrXValues = rrXValuesAtTime?.Select(x => (double)x).ToArray();
                            }

                            var beats = new List<Beat>();
                            int counter = 0;

                            // If the counts differ, no beats are built and all HRV fields except
                            // BRS keep their defaults.
                            if (rrXValues != null && rrXValues.Length > 0 &&
                                rrValues != null && rrValues.Length > 0 &&
                                rrXValues.Length == rrValues.Length)
                            {
                                foreach (var rrValue in rrValues)
                                {
                                    var time = rrXValues[counter];
                                    // Convert.ToInt32 rounds halves to even, so a relative time of
                                    // 12345 gives 1234.5 and then position 1234.
                                    var time1 = timeConverter.AbsoluteTimeToRelativeTime(time) / 10;
                                    // Every beat gets the same classification value.
                                    var beat = new Beat
                                    {
                                        X = rrValue,
                                        Position = Convert.ToInt32(time1),
                                        Classification = 1,
                                    };
                                    beats.Add(beat);
                                    counter++;
                                }

                                int nrOfBeats = 0;
                                // nrOfBeats is passed by ref and receives the count that goes with
                                // the filtered list; both are handed on together.
                                var newBeats = EcgApi.FilterBeatList(beats, ref nrOfBeats, 1000);
                                IList<Beat> removedBeats = new List<Beat>();
                                var hrvA = HrvApi.CalculateHrvParameters(newBeats, nrOfBeats, ref removedBeats);

                                hrvResults.VLFPowerMs2 = hrvA.FrequencyDomain.VLF;
                                hrvResults.LFPowerMs2 = hrvA.FrequencyDomain.LF;
                                hrvResults.HFPowerMs2 = hrvA.FrequencyDomain.HF;

                                hrvResults.SDNN = hrvA.TimeDomain.SDNN;
                                hrvResults.RMSDD = hrvA.TimeDomain.RMSDD;
                                hrvResults.PNN50 = hrvA.TimeDomain.PNN50;
                                hrvResults.HRVI = hrvA.TimeDomain.HRVI;
                                hrvResults.LFHFRatioPower = hrvA.FrequencyDomain.LFHFRatio;

                                // Total power is the sum of the three bands, so the percentages
                                // add to 100 and the nu values to 1. With VLF 200, LF 300 and HF
                                // 500, the total is 1000, HF is 50 percent and 0.5 nu, and its log
                                // is ln 500, about 6.21.
                                hrvResults.TotalPowerMs2 = hrvResults.HFPowerMs2 + hrvResults.LFPowerMs2 + hrvResults.VLFPowerMs2;
                                hrvResults.HFPowerPercentage = hrvResults.HFPowerMs2 / hrvResults.TotalPowerMs2 * 100;
                                hrvResults.LFPowerPercentage = hrvResults.LFPowerMs2 / hrvResults.TotalPowerMs2 * 100;
                                hrvResults.VLFPowerPercentage = hrvResults.VLFPowerMs2 / hrvResults.TotalPowerMs2 * 100;
                                hrvResults.HFPowerNu = hrvResults.HFPowerMs2 / hrvResults.TotalPowerMs2;
                                hrvResults.LFPowerNu = hrvResults.LFPowerMs2 / hrvResults.TotalPowerMs2;
                                hrvResults.VLFPowerNu = hrvResults.VLFPowerMs2 / hrvResults.TotalPowerMs2;
                                hrvResults.HFPowerLog = Math.Log(hrvResults.HFPowerMs2);
                                hrvResults.LFPowerLog = Math.Log(hrvResults.LFPowerMs2);
                                hrvResults.VLFPowerLog = Math.Log(hrvResults.VLFPowerMs2);

                                // Both means come straight from the Hr and EcgRR signals over the
                                // same time range, not from the filtered beats.
                                hrvResults.MeanHR = GetAverageOfSignalRange(signals, ESignalIdentifier.Hr, firstStep.TimeInTicks, lastStep.TimeInTicks);
                                hrvResults.MeanRR = GetAverageOfSignalRange(signals, ESignalIdentifier.EcgRR, firstStep.TimeInTicks, lastStep.TimeInTicks);

                                // The periodogram gets its own filtered list built again from the
                                // unfiltered beats, so the count is reset before the ref call.
                                nrOfBeats = 0;
                                var temp = EcgApi.FilterBeatList(beats, ref nrOfBeats, 1000);
                                var lombList = HrvApi.CalculatePeriodogram(temp, nrOfBeats, SpecatrogramRangeType.TimeRange);

                                if (lombList.Any())
                                {
                                    // The bands are split at 0.003, 0.04, 0.15 and 0.4 Hz. When
                                    // the periodogram is empty, the peak fields keep their
                                    // defaults.
                                    hrvResults.VLFPeakHz = CalculatePeakFrequency(0.003, 0.04, lombList);
                                    hrvResults.LFPeakHz = CalculatePeakFrequency(0.04, 0.15, lombList);
                                    hrvResults.HFPeakHz = CalculatePeakFrequency(0.15, 0.4, lombList);
                                }
                            }
                        }

                        // Identifiers are compared as ints here. The same ten-value probe applies,
                        // and BRS is computed whether or not RR data existed.
                        var baroreflexSlopeSignal = signals.FirstOrDefault(x => (int)x.SignalIdentifier == (int)ESignalIdentifier.BRS);
                        if (baroreflexSlopeSignal?.LargeList.GetSourceValues(0, 10).Any() == true)
                        {
                            hrvResults.BRS = GetAverageOfSignalRange(signals, ESignalIdentifier.BRS, firstStep.TimeInTicks, lastStep.TimeInTicks);
                        }
                    }

                    // Results are replaced only when the maneuver has a results object.
                    if (executedManeuver?.ManeuverResults != null)
                    {
                        executedManeuver.ManeuverResults.HRVResults = hrvResults;
                    }
                }
            }
        }

        /// <summary>
        /// Treats psd as evenly spaced bins from zero to HrvApi.MaxFrequencyHz, each bin
        /// MaxFrequencyHz divided by Length wide. It searches bins from start_idx up to but not
        /// including end_idx and returns the frequency of the first largest bin. As an example,
        /// take a maximum of 0.5 Hz and 500 bins, so each bin is 0.001 Hz. The band 0.04 to 0.15
        /// then maps to indices 41 and 151, which covers bins 41 to 150. A peak at bin 100 returns
        /// 0.1 Hz.
        /// </summary>
        private static double CalculatePeakFrequency(double startFrequency, double endFrequency, double[] psd)
        {
            double peakFrequency = 0;
            double NyquistFreq = HrvApi.MaxFrequencyHz;
            int n_freq = psd.Length;

            // The +1 shifts both bounds up one bin.
            int start_idx = Convert.ToInt32(Calc_idx_from_freq(NyquistFreq, n_freq, startFrequency) + 1);
            int end_idx = Convert.ToInt32(Calc_idx_from_freq(NyquistFreq, n_freq, endFrequency) + 1);

            // Skip and Take clamp to the array, so a range past its end is empty and the method
            // returns 0.
            List<double> subpsd = psd.Skip(start_idx).Take(end_idx - start_idx).ToList();

            if (subpsd?.Count > 0)
            {
                var peakValue = subpsd.Max();
                int peakIndex = subpsd.IndexOf(peakValue) + start_idx;

                // Uses the same bin width as the index calculation to turn the index back into a
                // frequency.
                peakFrequency = NyquistFreq / n_freq * peakIndex;
            }
            return peakFrequency;
        }

        /// <summary>
        /// Adding 0.5 before truncating rounds a non-negative freq/df to the nearest index. With a
        /// bin width of 0.001, frequency 0.0035 gives 3.5 + 0.5, which is index 4.
        /// </summary>
        static long Calc_idx_from_freq(double samplefreq, long n_sample, double freq)
        {
            double df = samplefreq / n_sample;
            return (long)((freq / df) + 0.5);
        }

        /// <summary>
        /// Returns the mean of the non-NaN values of one signal within the tick range. It returns
        /// NaN when the signal is absent, the range is empty or every value is NaN. It also returns
        /// NaN when any exception occurs, such as a value that is not a boxed double failing to
        /// unbox; that exception is logged and not rethrown.
        /// </summary>
        private static double GetAverageOfSignalRange(List<Signal> signals, ESignalIdentifier signal, long startTimeInTicks, long endTimeInTicks)
        {
            double average = double.NaN;
            try
            {
                var sourceValues = signals.FirstOrDefault(x => x.SignalIdentifier == signal)?.LargeList.GetSourceValuesAt(startTimeInTicks, endTimeInTicks) ?? Array.Empty<object>();

                if (sourceValues != null && sourceValues.Count() > 0)
                {
                    // NaN samples are dropped so that a gap does not make the average NaN; values
                    // 60, NaN and 80 average to 70.
                    var doubleValues = sourceValues?.Select(x => (double)x).ToArray().Where(d => !double.IsNaN(d));

                    if (doubleValues != null && doubleValues.Count() > 0)
                    {
                        var result = doubleValues?.Average();

                        if (result != null)
                        {
                            average = (double)result;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"CalculateHRVResults: GetAverageOfSignalRange gave exception when calculating for {signal}: {ex.Message}");
            }
            return average;
        }
    }
}
