/*
 * Calculates results for a list of executed maneuvers and builds moving-window periodograms for a
 * signal. For each maneuver, CalculateResults marks it hidden when an invisible recording marker
 * lies near its begin time, gives it a fresh results object of its type, and fills that object
 * through the matching calculator. It then runs the HRV calculation for most types, and finally
 * passes the visible maneuvers of each type to that type's averaging step together with
 * allExecutedManeuvers. Only the Valsalva, stand and deep-breathing calculators return marker
 * users, which are collected and returned. CalculatePeriodogram stands apart: it feeds non-NaN
 * samples into a moving window and stores a truncated periodogram for every time point from
 * startTime onward.
 */
namespace Jalmetor.NovaScope.Model.GAT.Calculations
{
    using Jalmetor.Algorithms.AT.Model;
    using Jalmetor.Algorithms.AT;
    using General.Enums.GAT;
    using Logging;
    using Results;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// A static class that calculates the results for each ExecutedManeuver
    /// </summary>
    public static class CalculateManeuverResults
    {
        /// <summary>
        /// The phase marker
        /// </summary>
        public const string PhaseMarker = "M Phase";

        /// <summary>
        /// Calculates the result of an ExecutedManeuver
        /// </summary>
        /// <param name="executedManeuvers">The executedManeuvers.</param>
        /// <param name="signals">A list of signals</param>
        /// <param name="allExecutedManeuvers">Managers containing all definitions and executions</param>
        /// <param name="timeConverter">The time converter.</param>
        /// <param name="markers">a list of markers that may have set in the manager </param>
        /// <param name="recordingMarkers">a list of markers that are present in the recording</param>
        /// <exception cref="System.ArgumentNullException">
        /// executedManeuvers
        /// or
        /// timeConverter
        /// or
        /// allExecutedManeuvers
        /// </exception>
        public static List<MarkerUser> CalculateResults(
            List<ExecutedManeuver> executedManeuvers,
            List<Signal> signals,
            AllExecutedManeuvers allExecutedManeuvers,
            TimeConverter timeConverter,
            List<Marker> markers,
            IList<MarkerRecording> recordingMarkers)
        {
            if (executedManeuvers == null)
            {
                throw new ArgumentNullException(nameof(executedManeuvers));
            }
            if (allExecutedManeuvers == null)
            {
                throw new ArgumentNullException(nameof(allExecutedManeuvers));
            }
            if (timeConverter == null)
            {
                throw new ArgumentNullException(nameof(timeConverter));
            }
            // Collects the marker users returned by the Valsalva, stand and deep-breathing
            // calculators; the list is empty when none of those maneuvers are present.
            List<MarkerUser> users = [];

            foreach (ExecutedManeuver executedManeuver in executedManeuvers)
            {
                try
                {
                    // A maneuver is hidden only when an invisible recording marker lies strictly
                    // within 100 time units of its begin time, for example a marker at 5000 and a
                    // begin time of 5060 (difference 60). A difference of exactly 100 does not
                    // hide it. Hidden maneuvers still get their own results here but are left out
                    // of the averaging steps below. A null recordingMarkers makes Any throw, which
                    // the catch below logs.
                    executedManeuver.HideManeuver = recordingMarkers.Any(x => Math.Abs(x.MarkerTime - executedManeuver.BeginTime) < 100 && !x.Visible);
                    // Each case first assigns a fresh results object of the matching type, because
                    // the calculator that follows fills ManeuverResults in place. Names without a
                    // case, such as Unknown, Idle and StabilizeAndCalibrate, get no results object.
                    switch (executedManeuver.Name)
                    {
                        case EGATManeuver.Valsalva:
                            executedManeuver.ManeuverResults = new ValsalvaManeuverResults();
                            users.AddRange(CalculateValsalvaResults.Calculate(executedManeuver, signals, markers));
                            break;
                        case EGATManeuver.TiltTableTest:
                            executedManeuver.ManeuverResults = new TiltTableManeuverResults();
                            CalculateTiltTableResults.Calculate(executedManeuver, signals);
                            break;
                        case EGATManeuver.StandTest:
                            executedManeuver.ManeuverResults = new StandManeuverResults();
                            users.AddRange(CalculateStandResults.Calculate(executedManeuver, signals, markers));
                            break;
                        case EGATManeuver.HandGripTest:
                            executedManeuver.ManeuverResults = new HandGripManeuverResults();
                            CalculateHandgripResults.Calculate(executedManeuver, signals);
                            break;
                        case EGATManeuver.DrugsAdministrationTest:
                            executedManeuver.ManeuverResults = new DrugAdministrationManeuverResults();
                            CalculateDrugAdministrationResults.Calculate(executedManeuver, signals);
                            break;
                        case EGATManeuver.DeepBreathingTest:
                            executedManeuver.ManeuverResults = new DeepBreathingManeuverResults();
                            users.AddRange(CalculateDeepBreathingResults.Calculate(executedManeuver, signals));
                            break;
                        case EGATManeuver.ColdPressorTest:
                            executedManeuver.ManeuverResults = new ColdPressorManeuverResults();
                            CalculateColdPressorResults.Calculate(executedManeuver, signals);
                            break;
                        case EGATManeuver.CarotidSinusMassageTest:
                            executedManeuver.ManeuverResults = new CarotidSinusMassageManeuverResults();
                            CalculateCarotidSinusMassageResults.Calculate(executedManeuver, signals);
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception exception)
                {
                    // Only the exception message is logged and the loop moves on to the next
                    // maneuver, so a maneuver whose calculator threw may keep a results object
                    // that is only partly filled.
                    Logger.Error(
                        CultureInfo.InvariantCulture,
                        "Calculation of a maneuver result went wrong with message: {0}",
                        exception.Message);
                }

                // Do not calculate the hrv-parameters for Unknown, Idle & StabilizeAndCalibrate
                if (executedManeuver.Name != EGATManeuver.Unknown &&
                    executedManeuver.Name != EGATManeuver.Idle &&
                    executedManeuver.Name != EGATManeuver.StabilizeAndCalibrate)
                {
                    // This call sits outside the try block, so HRV results are still calculated
                    // after the type-specific calculation failed and was logged.
                    CalculateHrvResults.Calculate(executedManeuver, timeConverter, signals);
                }
            }

            // CARDIAC AUTONOMIC ARREST REFLEX
            if (executedManeuvers.Any(x => x != null && x.Name == EGATManeuver.CarotidSinusMassageTest && !x.HideManeuver))
            {
                // Each averaging block runs only when at least one non-null, visible maneuver of
                // its type exists, so the averaging methods never receive an empty list. The same
                // filter is applied again to build the list that is passed in.
                CalculateCarotidSinusMassageResults.CalculateAverageOverAllResults(
                    executedManeuvers.Where(z => z != null && z.Name == EGATManeuver.CarotidSinusMassageTest && !z.HideManeuver).ToList(),
                    allExecutedManeuvers);
            }

            // DEEP BREATHING
            // Average over all results
            if (executedManeuvers.Any(x => x != null && x.Name == EGATManeuver.DeepBreathingTest && !x.HideManeuver))
            {
                CalculateDeepBreathingResults.CalculateAverageOverAllResults(
                    executedManeuvers.Where(z => z != null && z.Name == EGATManeuver.DeepBreathingTest && !z.HideManeuver).ToList(),
                    allExecutedManeuvers);
            }

            // VALSALVA-TEST
            if (executedManeuvers.Any(x => x != null && x.Name == EGATManeuver.Valsalva && !x.HideManeuver))
            {
                CalculateValsalvaResults.CalculateAverageOverAllResults(
                    executedManeuvers.Where(z => z != null && z.Name == EGATManeuver.Valsalva && !z.HideManeuver).ToList(),
                    allExecutedManeuvers);
            }

            // STAND-TEST
            if (executedManeuvers.Any(x => x != null && x.Name == EGATManeuver.StandTest && !x.HideManeuver))
            {
                CalculateStandResults.CalculateAverageOverAllResults(
                    executedManeuvers.Where(z => z != null && z.Name == EGATManeuver.StandTest && !z.HideManeuver).ToList(),
                    allExecutedManeuvers);
            }

            // TILT TEST
            if (executedManeuvers.Any(x => x != null && x.Name == EGATManeuver.TiltTableTest && !x.HideManeuver))
            {
                CalculateTiltTableResults.CalculateAverageOverAllResults(
                    executedManeuvers.Where(z => z != null && z.Name == EGATManeuver.TiltTableTest && !z.HideManeuver).ToList(),
                    allExecutedManeuvers);
            }

            // COLD PRESSOR TEST
            if (executedManeuvers.Any(x => x != null && x.Name == EGATManeuver.ColdPressorTest && !x.HideManeuver))
            {
                CalculateColdPressorResults.CalculateAverageOverAllResults(
                    executedManeuvers.Where(z => z != null && z.Name == EGATManeuver.ColdPressorTest && !z.HideManeuver).ToList(),
                    allExecutedManeuvers);
            }

            // HANDGRIP TEST
            if (executedManeuvers.Any(x => x != null && x.Name == EGATManeuver.HandGripTest && !x.HideManeuver))
            {
                CalculateHandgripResults.CalculateAverageOverAllResults(
                    executedManeuvers.Where(z => z != null && z.Name == EGATManeuver.HandGripTest && !z.HideManeuver).ToList(),
                    allExecutedManeuvers);
            }

            // DRUG ADMINISTRATION TEST
            if (executedManeuvers.Any(x => x != null && x.Name == EGATManeuver.DrugsAdministrationTest && !x.HideManeuver))
            {
                CalculateDrugAdministrationResults.CalculateAverageOverAllResults(
                    executedManeuvers.Where(z => z != null && z.Name == EGATManeuver.DrugsAdministrationTest && !z.HideManeuver).ToList(),
                    allExecutedManeuvers);
            }

            // The returned list holds only what the three user-producing calculators returned and
            // may be empty.
            return users;
        }

        /// <summary>
        /// Calculates the periodogram signal.
        /// </summary>
        /// <param name="sourceSignal">The source signal.</param>
        /// <param name="timeConverter">The timeConverter.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="periodogramTime">The Periodogram time.</param>
        /// <param name="calculationWindow">The calculation window.</param>
        public static Dictionary<double, double[]> CalculatePeriodogram(
            Signal sourceSignal,
            TimeConverter timeConverter,
            double startTime,
            double periodogramTime,
            TimeSpan calculationWindow)
        {
            // Maps each output time point to the first 60% of the bins of the periodogram
            // calculated at that point; it stays empty when there is nothing to calculate.
            Dictionary<double, double[]> periodicSignalFrequencyData = [];

            // The fetch range starts one calculation window before startTime, so the moving window
            // already holds a full window of samples when the first output is produced. For
            // example, a startTime of 1000, a window that converts to 300 and a periodogramTime of
            // 500 read samples from 700 to 1500.
            var relativeStartTime = TimeConverter.TimeSpanToRelativeTime(calculationWindow);
            var longerStartTime = startTime - relativeStartTime;
            var longerEndTime = startTime + periodogramTime;

            // A null source signal, or null results from the lookups, give empty lists, which
            // leads to an empty dictionary.
            var timePoints = sourceSignal?.LargeList.XAxis.GetSourceValuesAt(longerStartTime, longerEndTime)?.Select(x => (double)x).ToList() ?? [];
            var signalvalues = sourceSignal?.LargeList.GetSourceValuesAt(longerStartTime, longerEndTime)?.Select(x => (double)x).ToList() ?? [];

            // Work is done only when samples exist, the time and value counts match so indexes
            // line up, and a time converter is given; otherwise the empty dictionary is returned.
            if (timePoints?.Count > 0 && timePoints.Count == signalvalues?.Count && timeConverter != null)
            {
                var periodogramWindow = new MovingWindow(calculationWindow);

                for (var i = 0; i < timePoints.Count; i++)
                {
                    // NaN samples are skipped completely, so they never enter the window or
                    // produce an output entry.
                    if (double.IsNaN(signalvalues[i]))
                    {
                        continue;
                    }
                    var timepoint = timePoints[i];
                    // The relative time divided by 10 serves both as the window key, read as
                    // milliseconds, and as the beat position. Convert.ToInt32 rounds the position
                    // to the nearest whole number with ties to even, so 1234.5 becomes 1234.
                    var relativeTimePoint = timeConverter.AbsoluteTimeToRelativeTime(timepoint) / 10;

                    var beat = new Beat
                    {
                        X = signalvalues[i],
                        Position = Convert.ToInt32(relativeTimePoint),
                        Classification = 1
                    };
                    // Adding samples that lie before startTime only fills the window; these
                    // samples produce no output.
                    periodogramWindow.Add(TimeSpan.FromMilliseconds(relativeTimePoint), beat);

                    // The raw axis value is compared with startTime, so every sample from
                    // startTime to the end of the fetched range adds one entry.
                    if (timepoint >= startTime)
                    {
                        var listOfBeats = periodogramWindow.Values;
                        if (listOfBeats != null)
                        {
                            var nrOfBeats = 0;
                            // FilterBeatList reports through nrOfBeats the count that the
                            // periodogram call then uses, so nrOfBeats must be reset to zero for
                            // each time point.
                            var periodogram = HrvApi.CalculatePeriodogram(EcgApi.FilterBeatList(listOfBeats, ref nrOfBeats, 1000), nrOfBeats, SpecatrogramRangeType.MovingWindow);
                            // The cast truncates toward zero: a periodogram of 257 bins keeps 154
                            // (257 × 0.6 = 154.2).
                            var limit = (int)(periodogram.Length * 0.6);
                            // Dictionary.Add throws ArgumentException when a time point repeats.
                            // Such an exception is not caught here.
                            periodicSignalFrequencyData.Add(timepoint, periodogram.Take(limit).ToArray());
                        }
                    }
                }
            }
            // Callers get an empty dictionary when any of the checks above failed or when every
            // sample from startTime onward was NaN.
            return periodicSignalFrequencyData;
        }
    }
}
