/*
 * Derives deep-breathing test results from a respiration wave and from RR intervals. Calculate
 * walks the maneuver steps from the baseline onward. For each deep-breathing step it takes the
 * respiration samples between that step's start and the next step's start, splits them into breath
 * cycles with FindAllResponses, and picks the five consecutive cycles with the largest summed
 * peak-to-trough amplitude. Those five cycles produce maximum and minimum step results, the RSA
 * ratio, and start and end markers, which are returned; Calculate then appends a delta of the
 * first two step results. CalculateAverageOverAllResults separately merges several finished tests
 * into one averaged maneuver placed first in the list.
 */
using System.ComponentModel;
using System.Data;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.General.Enums.GAT;
using Jalmetor.NovaScope.Model.LargeList;
using Jalmetor.NovaScope.Settings.LanguageStore;
using Jalmetor.NovaScope.Model.GAT.Results;
using System.Windows;
using System.Resources;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.Model.GAT.Calculations
{
    /// <summary>
    /// Holds static helpers that write their results into the passed maneuver's ManeuverResults and
    /// return any markers they create.
    /// </summary>
    internal class CalculateDeepBreathingResults
    {
        /// <summary>
        /// Returns the markers of every deep-breathing step. It also adds step results and a delta
        /// row to ManeuverResults, so the step results must exist before the delta at the end is
        /// built.
        /// </summary>
        internal static List<MarkerUser> Calculate(ExecutedManeuver executedManeuver, List<Signal> signals)
        {
            // baselineIndex serves as the running index of the current step: it starts at the
            // skipped offset and grows once per loop pass. For example, with a baseline of 2, the
            // first step seen is index 2 and baselineIndex + 1 points at step 3.
            var baselineIndex = CalculateBaselineIndex.Calculate(executedManeuver, "GAT.StepBaseline");

            List<MarkerUser> markers = new List<MarkerUser>();

            foreach (var executedManeuverStep in executedManeuver.ExecutedManeuverSteps.Skip(baselineIndex))
            {
                if (executedManeuverStep.StepType == EGATManeuverStepType.DeepBreathing)
                {
                    // Add descriptions and resulttable headers
                    string description;
                    if (executedManeuver.ManeuverResults?.ManeuverStepResults.Count == 0)
                    {
                        description = LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.Baseline");
                    }
                    else if (executedManeuver.ManeuverResults?.ManeuverStepResults.Count == 1)
                    {
                        description = LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.ColdPressor");
                    }
                    else
                    {
                        description = LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.PostColdPressor");
                    }

                    // The next step's start time serves as this step's end, so the analysed range
                    // runs from this step's start up to the next step's start.
                    markers.AddRange(CalculateDeepBreathingStepResult(executedManeuver, executedManeuverStep, executedManeuver.ExecutedManeuverSteps[baselineIndex + 1], signals));

                }
                // This is incremented for every step, deep breathing or not, so it stays aligned
                // with the Skip enumeration.
                baselineIndex++;
            }

            // Add a delta for second maneuver step results, if there is min. 1 maneuver results.
            if (executedManeuver.ManeuverResults?.ManeuverStepResults.Any() == true)
            {
                // CalculateMinAndMaxOverFiveCycleAverage appends the maximum row and then the
                // minimum row, so when the list was empty before, entry 0 is the maximum
                // five-cycle result and entry 1 is the minimum.
                DeepBreathingManeuverStepResults? firstManeuverStepResult = (DeepBreathingManeuverStepResults)executedManeuver.ManeuverResults.ManeuverStepResults[0];

                // Add a delta for first maneuver step results, if there are min. 2 maneuver steps results.
                if (executedManeuver.ManeuverResults.ManeuverStepResults.Count > 1)
                {
                    DeepBreathingManeuverStepResults? secondManeuverStepResult = (DeepBreathingManeuverStepResults)executedManeuver.ManeuverResults.ManeuverStepResults[1];
                    // The delta is the first entry minus the second. For maximum and minimum RR
                    // averages of 1020 and 810, it is 210.
                    var deltaManeuverStepResult = new DeepBreathingManeuverStepResults
                    {
                        Description = LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.Delta"),
                        CommonSingleValuesOfSignalManeuverStepResults =
                                CalculateDeltaOfTwoStepsForSingleValuesResults.Calculate(firstManeuverStepResult.CommonSingleValuesOfSignalManeuverStepResults, secondManeuverStepResult.CommonSingleValuesOfSignalManeuverStepResults)
                    };

                    // Without this check a NaN on either side would make the delta NaN; when
                    // either side is NaN, the delta keeps the RR value the new object starts with.
                    if (!double.IsNaN(firstManeuverStepResult.RRIntervals) && !double.IsNaN(secondManeuverStepResult.RRIntervals))
                    {
                        deltaManeuverStepResult.RRIntervals = firstManeuverStepResult.RRIntervals - secondManeuverStepResult.RRIntervals;
                    }

                    executedManeuver.ManeuverResults.ManeuverStepResults.Add(deltaManeuverStepResult);
                }
            }

            return markers;
        }

        /// <summary>
        /// Requires a non-empty list, because index 0 is read, and step results that are all
        /// DeepBreathingManeuverStepResults, or the Cast throws. The first test's step rows act as
        /// the template for the averaged rows.
        /// </summary>
        internal static void CalculateAverageOverAllResults(List<ExecutedManeuver> allExecutedDeepBreathingTests, AllExecutedManeuvers allExecutedManeuvers)
        {
            ExecutedManeuver averageManeuverResults = new()
            {
                Name = EGATManeuver.DeepBreathingTest,
                ManeuverResults = new DeepBreathingManeuverResults()
            };

            // Only descriptions present in the first test get an averaged row.
            foreach (var stepResult in allExecutedDeepBreathingTests[0].ManeuverResults?.ManeuverStepResults ?? new List<ManeuverStepResults>()) // the step result are the same for each step
            {

                var averageStepResult = new DeepBreathingManeuverStepResults
                {
                    Description = stepResult.Description
                };

                // Create a list of all step results
                var allStepResultsWithSameDescription =
                    allExecutedDeepBreathingTests.SelectMany(y => y.ManeuverResults?.ManeuverStepResults ?? new List<ManeuverStepResults>()).Cast<DeepBreathingManeuverStepResults>()
                        .ToList();

                // Calculate the average of all common single values of signal results
                CalculateCommonSingleValuesOfSignalResults.CalculateSummaryResults(averageStepResult.CommonSingleValuesOfSignalManeuverStepResults, allStepResultsWithSameDescription.FindAll(x => x.Description == stepResult.Description).Select(y => y.CommonSingleValuesOfSignalManeuverStepResults).ToList());

                // Calculate the average of all results
                averageStepResult.RRIntervals = allStepResultsWithSameDescription.FindAll(x => x.Description == stepResult.Description).Sum(y => y.RRIntervals) / allStepResultsWithSameDescription.Count(h => h.Description == stepResult.Description);

                averageManeuverResults.ManeuverResults?.ManeuverStepResults.Add(averageStepResult);
            }

            // The pattern gives a typed reference to the DeepBreathingManeuverResults created
            // above; the else branch logs before throwing.
            if (averageManeuverResults.ManeuverResults is not DeepBreathingManeuverResults averageDeepBreathingManeuverResults)
            {
                Logger.Error("CalculateDeepBreathingResult.CalculateAverageOverAllResults: executedManeuver.ManeuverResults was null");
                throw new NullReferenceException("executedManeuver.ManeuverResults was null");
            }

            var allResults = allExecutedDeepBreathingTests.Select(y => y.ManeuverResults).Cast<DeepBreathingManeuverResults>().ToList();
            // The RSA ratio is a plain mean across tests, so 1.2 and 1.4 give 1.3.
            averageDeepBreathingManeuverResults.RespiratorySinusArrhythmiaRatio = allResults.Sum(y => y.RespiratorySinusArrhythmiaRatio) / allResults.Count;

            // Tests without HRV results are dropped, so the summary uses only the tests that have
            // them.
            var allHrvResults = allExecutedDeepBreathingTests.Select(y => y.ManeuverResults?.HRVResults).Where(x => x != null).Cast<HRVResults>().ToList() ?? [];
            CalculateHrvResults.CalculateSummaryResults(averageManeuverResults, allHrvResults);
            // The averaged maneuver is inserted at index 0 so that it precedes the individual
            // tests.
            allExecutedManeuvers.ExecutedManeuvers.Insert(0, averageManeuverResults);
        }

        /// <summary>
        /// Calculates the step result for the deep breathing maneuver. (this calls CalculateMinMax that does the actual result calculation)
        /// </summary>
        /// <param name="executedManeuver">Passthrough to CalculateMinMax</param>
        /// <param name="executedManeuverStep">Used to get the begin time in ticks of the step</param>
        /// <param name="nextExecutedManeuverStep">Used to get the end time in ticks of the step</param>
        /// <param name="signals">Passthrough to CalculateMinMax</param>
        private static List<MarkerUser> CalculateDeepBreathingStepResult(ExecutedManeuver executedManeuver, ExecutedManeuverStep executedManeuverStep, ExecutedManeuverStep nextExecutedManeuverStep, List<Signal> signals)
        {
            List<MarkerUser> markers = new List<MarkerUser>();
            markers.AddRange(CalculateMinMax(executedManeuver, executedManeuverStep.TimeInTicks, nextExecutedManeuverStep.TimeInTicks, signals));
            return markers;
        }

        /// <summary>
        /// Returns the two markers of the best five-cycle window, or none when there is no usable
        /// respiration signal or fewer than five cycles. It also sets DetectedBreathCycles and
        /// ExpectedBreathCycles.
        /// </summary>
        private static List<MarkerUser> CalculateMinMax(ExecutedManeuver executedManeuver, long beginTimeInTicks, long endTimeInTicks, List<Signal> signals)
        {
            List<MarkerUser> markers = new List<MarkerUser>();
            // Uses the first EcgRespWave signal that has data among its first ten source values.
            // If there is none, nothing is computed and ManeuverResults is left unchanged.
            Signal? resFilteredSignal = signals.FirstOrDefault(s => s.SignalIdentifier == ESignalIdentifier.EcgRespWave && s.LargeList?.GetSourceValues(0, 10).Any() == true);
            if (resFilteredSignal != null)
            {
                // Values and timestamps are read over the same tick range so that index k of one
                // pairs with index k of the other; FindAllResponses depends on this pairing.
                var selectedValues = resFilteredSignal.LargeList.GetSourceValuesAt(beginTimeInTicks, endTimeInTicks)
                    .Select(x => (double)x).ToList();
                var selectedTimestamps = resFilteredSignal.LargeList.XAxis.GetSourceValuesAt(beginTimeInTicks, endTimeInTicks)
                    .Select(x => (double)x).ToList();

                List<DeepBreatingResponse> allResponses = FindAllResponses(selectedValues, selectedTimestamps);
                // Throws after logging when ManeuverResults is null or of another type, so the
                // writes below can use the typed results.
                if (executedManeuver.ManeuverResults is not DeepBreathingManeuverResults deepBreathingManeuverResults)
                {
                    Logger.Error("CalculateDeepBreathingResult.CalculateMinMax: executedManeuver.ManeuverResults was null");
                    throw new NullReferenceException("executedManeuver.ManeuverResults was null");
                }
                deepBreathingManeuverResults.DetectedBreathCycles = allResponses.Count;
                // The value comes from the first step whose description contains "'Deep
                // Breathing". If there is no such step, the empty string fails the parse below and
                // becomes "?".
                deepBreathingManeuverResults.ExpectedBreathCycles = executedManeuver.ExecutedManeuverSteps.FirstOrDefault(x => x.Description.Contains("'Deep Breathing"))?.ValueUsedForStepDescription ?? string.Empty;
                if (int.TryParse(deepBreathingManeuverResults.ExpectedBreathCycles, out int expectedBreathCyclesInt))
                {
                    // A parsed value above 100 acts as milliseconds per cycle: the time from the
                    // deep-breathing step to the "Breathe normally" step divided by it gives the
                    // count. For example, 600000 ticks is 60000 ms, and 60000 / 6000 gives "10". A
                    // missing step yields null, and null or 0 gives "?". Values of 100 or less
                    // stay as parsed.
                    if (expectedBreathCyclesInt > 100)
                    {
                        long? beginTicks = executedManeuver.ExecutedManeuverSteps.FirstOrDefault(x => x.Description.Contains("'Deep Breathing"))?.TimeInTicks;
                        long? endTicks = executedManeuver.ExecutedManeuverSteps.FirstOrDefault(x => x.Description.Contains("Breathe normally"))?.TimeInTicks;
                        long? measuredTimeTicks = endTicks - beginTicks;
                        // This is ten ticks per millisecond, the same scale as the divide by 10
                        // for Duration further down.
                        long unitsPerMillisecond = 10;

                        var measuredTimeInMs = (int?)(measuredTimeTicks / unitsPerMillisecond); // time in ms
                        int? measuredCycleCount = measuredTimeInMs / expectedBreathCyclesInt;

                        deepBreathingManeuverResults.ExpectedBreathCycles = (measuredCycleCount > 0) ? measuredCycleCount.ToString() : "?";
                    }
                }
                else
                {
                    deepBreathingManeuverResults.ExpectedBreathCycles = "?";
                }

                // With fewer than five cycles, no markers or five-cycle rows are made and the flag
                // is left unchanged.
                if (allResponses.Count >= 5)
                {
                    deepBreathingManeuverResults.AreThereAtLeastFiveBreathCycles = true;
                    // After step i (i ≥ 4), runningSum holds responses i-4 through i; the oldest
                    // response is subtracted only after the sum is stored. Responses 1,2,3,4,5,6
                    // give sums 15 and 20, so there are n - 4 windows.
                    double runningSum = 0;
                    List<double> fiveCycleSums = new List<double>();
                    for (int i = 0; i < allResponses.Count; i++)
                    {
                        runningSum += allResponses[i].Response;
                        var removeIndex = i + 1 - 5;
                        if (removeIndex >= 0)
                        {
                            fiveCycleSums.Add(runningSum);
                            runningSum -= allResponses[removeIndex].Response;
                        }
                    }

                    // Entry k of fiveCycleSums is the window starting at response k, so index
                    // k maps straight back into allResponses; ties pick the earliest window.
                    int indexOfMaxFiveCycle = fiveCycleSums.IndexOf(fiveCycleSums.Max());
                    string startLabel = "M Phase " + LanguageStore.Instance.GetString("GAT.MarkerStartFiveCycleAverage");
                    string endLabel = "M Phase " + LanguageStore.Instance.GetString("GAT.MarkerEndFiveCycleAverage");
                    // The start marker is placed at the first cycle's begin and the end marker at
                    // the fifth cycle's end; index + 4 always exists because window k covers
                    // responses k through k+4.
                    MarkerUser.AddMarker(allResponses[indexOfMaxFiveCycle].BeginTimeInTicks, startLabel, markers);
                    MarkerUser.AddMarker(allResponses[indexOfMaxFiveCycle + 4].EndTimeInTicks, endLabel, markers);
                    CalculateMinAndMaxOverFiveCycleAverage(executedManeuver, allResponses.Skip(indexOfMaxFiveCycle).Take(5).ToList(), signals);
                }
            }

            return markers;
        }

        /// <summary>
        /// Builds the maximum and minimum five-cycle rows, sets the RSA ratio and appends the rows
        /// maximum first, an order that the delta in Calculate relies on. Makes no changes unless
        /// exactly five responses are passed.
        /// </summary>
        private static void CalculateMinAndMaxOverFiveCycleAverage(ExecutedManeuver executedManeuver, List<DeepBreatingResponse> responses, List<Signal> signals)
        {
            if (responses == null || responses.Count != 5)
                return;

            DeepBreathingManeuverStepResults maximumFiveCycleManeuverStepResult = new DeepBreathingManeuverStepResults()
            {
                Description = LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.MaximumFiveCycle"),
            };
            DeepBreathingManeuverStepResults minimumFiveCycleManeuverStepResult = new DeepBreathingManeuverStepResults()
            {
                Description = LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.MinimumFiveCycle"),
            };
            // The span runs from the first cycle's begin to the fifth cycle's end, divided by 10
            // to get milliseconds, so 400000 ticks gives 40000 ms. Convert.ToInt32 throws
            // OverflowException outside the int range.
            var duration = responses[4].EndTimeInTicks - responses[0].BeginTimeInTicks;
            maximumFiveCycleManeuverStepResult.CommonSingleValuesOfSignalManeuverStepResults.Duration = new TimeSpan(0, 0, 0, 0, Convert.ToInt32(duration / 10)); // In order to make the correct millisecond
            minimumFiveCycleManeuverStepResult.CommonSingleValuesOfSignalManeuverStepResults.Duration = new TimeSpan(0, 0, 0, 0, Convert.ToInt32(duration / 10));

            List<CommonSingleValuesOfSignalManeuverStepResults> resultsForMinimumFiveCycleAverage =
                new List<CommonSingleValuesOfSignalManeuverStepResults>();
            List<CommonSingleValuesOfSignalManeuverStepResults> resultsForMaximumFiveCycleAverage =
                new List<CommonSingleValuesOfSignalManeuverStepResults>();



            List<double> minimumRrIntervals = new List<double>();
            List<double> maximumRrIntervals = new List<double>();
            // Each cycle contributes one minimum and one maximum snapshot of the common signal
            // values; CalculateSummaryResults combines the five snapshots further down.
            foreach (DeepBreatingResponse response in responses)
            {
                CommonSingleValuesOfSignalManeuverStepResults commonSingleValuesOfSignalManeuverStepResultsForMin =
                    CalculateCommonSingleValuesOfSignalResults.CalculateMin(response.BeginTimeInTicks, response.EndTimeInTicks, signals, true);
                CommonSingleValuesOfSignalManeuverStepResults commonSingleValuesOfSignalManeuverStepResultsForMax =
                    CalculateCommonSingleValuesOfSignalResults.CalculateMax(response.BeginTimeInTicks, response.EndTimeInTicks, signals, true);

                // RR values are used only when an EcgRR signal has data among its first ten source
                // values.
                Signal? rrIntervalSignal = signals.FirstOrDefault(x => x.SignalIdentifier == ESignalIdentifier.EcgRR);
                if (rrIntervalSignal?.LargeList.GetSourceValues(0, 10).Any() == true)
                {
                    // GetRrValues returns an empty array when no non-NaN RR sample lies within the
                    // cycle; such a cycle adds no RR minimum or maximum.
                    double[] rrValues = GetRrValues(response.BeginTimeInTicks, response.EndTimeInTicks, signals);
                    if (rrValues.Length > 0)
                    {
                        minimumRrIntervals.Add(rrValues.Min());
                        maximumRrIntervals.Add(rrValues.Max());
                    }
                }

                resultsForMinimumFiveCycleAverage.Add(commonSingleValuesOfSignalManeuverStepResultsForMin);
                resultsForMaximumFiveCycleAverage.Add(commonSingleValuesOfSignalManeuverStepResultsForMax);
            }

            // The averages cover only the cycles that had RR samples; both lists grow together.
            // Minima 800 and 820 with maxima 1000 and 1040 give 810 and 1020.
            if (minimumRrIntervals.Any())
            {
                minimumFiveCycleManeuverStepResult.RRIntervals = minimumRrIntervals.Average();
                maximumFiveCycleManeuverStepResult.RRIntervals = maximumRrIntervals.Average();
            }

            CalculateCommonSingleValuesOfSignalResults.CalculateSummaryResults(minimumFiveCycleManeuverStepResult.CommonSingleValuesOfSignalManeuverStepResults, resultsForMinimumFiveCycleAverage);
            CalculateCommonSingleValuesOfSignalResults.CalculateSummaryResults(maximumFiveCycleManeuverStepResult.CommonSingleValuesOfSignalManeuverStepResults, resultsForMaximumFiveCycleAverage);
            if (executedManeuver.ManeuverResults is DeepBreathingManeuverResults deepBreathingManeuverResults)
            { 
                // The ratio is maximum over minimum, so 1020 / 810 is about 1.26. It is computed
                // even when no RR samples were found, using whatever RRIntervals the new rows
                // start with.
                deepBreathingManeuverResults.RespiratorySinusArrhythmiaRatio =
                    maximumFiveCycleManeuverStepResult.RRIntervals / minimumFiveCycleManeuverStepResult.RRIntervals;
            }
            executedManeuver.ManeuverResults.ManeuverStepResults.Add(maximumFiveCycleManeuverStepResult);
            executedManeuver.ManeuverResults.ManeuverStepResults.Add(minimumFiveCycleManeuverStepResult);
        }

        /// <summary>
        /// Looks up the first EcgRR signal again and returns its samples in the range without NaNs,
        /// or an empty array when there is no such signal.
        /// </summary>
        private static double[] GetRrValues(long beginTime, long endTime, List<Signal> signals)
        {
            var rrIntervalSignal = signals.FirstOrDefault(x => x.SignalIdentifier == ESignalIdentifier.EcgRR);
            return rrIntervalSignal?.LargeList.GetSourceValuesAt(beginTime, endTime).Select(x => (double)x).Where(d => !double.IsNaN(d)).ToArray() ?? [];
        }

        /// <summary>
        /// Detects alternating peaks and troughs, then pairs each peak with the next trough to form
        /// cycles that follow one another with no gaps. Returns an empty list when there are fewer
        /// than two peaks or no trough.
        /// </summary>
        private static List<DeepBreatingResponse> FindAllResponses(List<double> allValues, List<double> allTimestamps)
        {
            List<int> maximaIndices = [];
            List<int> minimaIndices = [];
            var lastIndex = allValues.Count - 1;
            var currentIndex = 0;

            // With a look-ahead of 2 only the next sample is compared, so this walks downhill
            // while each next sample is lower or equal. It returns -1 when sample 1 is already
            // higher, and detection then starts at 0.
            currentIndex = FindNextMinIndex(currentIndex, allValues, 2);
            if (currentIndex < 0)
            {
                currentIndex = 0;
            }

            while (true)
            {
                // A look-ahead of 3 accepts an extreme only once the two samples after it are both
                // strictly beyond it, since ties move the candidate forward; this skips one-sample
                // wiggles.
                currentIndex = FindNextMaxIndex(currentIndex, allValues, 3);

                // An extreme at the last sample ends the scan, because the wave may keep rising or
                // falling past the window.
                if (currentIndex < 0 || currentIndex == lastIndex)
                    break;

                maximaIndices.Add(currentIndex);

                currentIndex = FindNextMinIndex(currentIndex, allValues, 3);
                if (currentIndex < 0 || currentIndex == lastIndex)
                    break;

                minimaIndices.Add(currentIndex);
            }

            List<DeepBreatingResponse> allResponses = [];

            if (maximaIndices.Count < 2 || minimaIndices.Count == 0)
                return allResponses;

            // Average peak-to-peak spacing in timestamp units, used to extrapolate the start of
            // the first cycle and the end of the last. With peaks at 1000, 2000 and 4000 this
            // gives (4000 - 1000) / 2 = 1500. At least two peaks are present here.
            double approxDelta = (allTimestamps[maximaIndices[maximaIndices.Count - 1]] - allTimestamps[maximaIndices[0]]) / (maximaIndices.Count - 1); // first max to last max
            long beginTimeInTicks;

            // Peaks at 1000, 2000 and 3000 with troughs at 1500 and 2500 give approxDelta 1000;
            // the else branch then sets begin to (2000 + 1500) / 2 - 1000 = 750.
            if (minimaIndices[0] < maximaIndices[0])
            {
                beginTimeInTicks = Convert.ToInt64((allTimestamps[maximaIndices[0]] + allTimestamps[minimaIndices[0]]) / 2);
            }
            else
            {
                int firstImportantMax = maximaIndices.First(x => x > minimaIndices[0]);
                beginTimeInTicks = Convert.ToInt64((allTimestamps[firstImportantMax] + allTimestamps[minimaIndices[0]]) / 2 - approxDelta);
            }
            // Each peak is paired with the first trough after it, and the cycle ends midway
            // between that trough and the next peak. Continuing the example, cycle 0 ends at 1750,
            // cycle 1 ends at 2750, and peak 2 finds no trough left, so the loop stops with two
            // responses.
            for (int i = 0; i < maximaIndices.Count; i++)
            {
                int maxIndex = maximaIndices[i];
                while (minimaIndices.Count > 0 && minimaIndices[0] < maxIndex) // Remove old min
                {
                    minimaIndices.RemoveAt(0);
                }

                if (minimaIndices.Count == 0)
                    break;

                int minIndex = minimaIndices[0];
                // The response is the peak-to-trough amplitude in the signal's own units.
                double response = allValues[maxIndex] - allValues[minIndex];
                long endTimeInTicks;

                if (i < maximaIndices.Count - 1)
                {
                    endTimeInTicks = Convert.ToInt64((allTimestamps[maximaIndices[i + 1]] + allTimestamps[minIndex]) / 2);
                }
                else
                {
                    // The last paired peak has no following peak, so its end is extrapolated one
                    // average cycle past its begin.
                    endTimeInTicks = beginTimeInTicks + Convert.ToInt64(approxDelta);
                }

                var deepBreathingResult = new DeepBreatingResponse(maxIndex, minIndex, response, beginTimeInTicks, endTimeInTicks);
                allResponses.Add(deepBreathingResult);

                // Each cycle begins where the previous one ended, so cycles neither overlap nor
                // leave gaps.
                beginTimeInTicks = endTimeInTicks;
            }

            return allResponses;
        }

        /// <summary>
        /// Scans forward keeping the highest value seen, where ties move the candidate later, and
        /// stops once lookAheadBeatCount samples pass without a new high or the list ends. Returns
        /// -1 when the start stays highest. For [1,3,5,4,2,6] from 0 with a look-ahead of 3 it
        /// returns 2, and index 5 is never reached.
        /// </summary>
        private static int FindNextMaxIndex(int startIndex, List<double> allValues, int lookAheadBeatCount)
        {
            if (allValues.Count == 0)
            {
                return -1;
            }

            double maxValueFound = allValues[startIndex];
            int indexOfMaxValue = startIndex;

            for (int i = startIndex + 1; i < allValues.Count && i - indexOfMaxValue < lookAheadBeatCount; i++)
            {
                double currentValue = allValues[i];
                if (currentValue >= maxValueFound)
                {
                    maxValueFound = currentValue;
                    indexOfMaxValue = i;
                }
            }

            if (indexOfMaxValue != startIndex)
            {
                return indexOfMaxValue;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Mirrors FindNextMaxIndex for the lowest value: ties move the candidate later, and it
        /// returns -1 when the start stays lowest.
        /// </summary>
        private static int FindNextMinIndex(int startIndex, List<double> allValues, int lookAheadBeatCount)
        {
            if (allValues.Count == 0)
            {
                return -1;
            }

            double minValueFound = allValues[startIndex];
            int indexOfMinValue = startIndex;

            for (int i = startIndex + 1; i < allValues.Count && i - indexOfMinValue < lookAheadBeatCount; i++)
            {
                double currentValue = allValues[i];
                if (currentValue <= minValueFound)
                {
                    minValueFound = currentValue;
                    indexOfMinValue = i;
                }
            }

            if (indexOfMinValue != startIndex)
            {
                return indexOfMinValue;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Describes one breath cycle: the indices point into the selected sample window, not the
        /// whole signal, Response is the peak-to-trough amplitude, and the begin and end times are
        /// in ticks.
        /// </summary>
        public struct DeepBreatingResponse
        {
            public long MaxIndex;
            public long MinIndex;
            public long BeginTimeInTicks;
            public long EndTimeInTicks;
            public double Response;

            public DeepBreatingResponse(long maxIndex, long minIndex, double response, long beginTimeInTicks, long endTimeInTicks)
            {
                MaxIndex = maxIndex;
                MinIndex = minIndex;
                Response = response;
                BeginTimeInTicks = beginTimeInTicks;
                EndTimeInTicks = endTimeInTicks;
            }
        }


    }
}
