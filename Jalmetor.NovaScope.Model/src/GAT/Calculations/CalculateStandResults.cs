/*
 * Derives stand-test result rows from an executed maneuver's steps and recorded signals, and
 * averages those rows across several stand tests. Calculate walks the steps from the baseline
 * index and builds a baseline row for the first arm-cuff step. For the second arm-cuff step it
 * adds "at N seconds", "within" and delta rows, then writes heart-rate and nadir/recovery values
 * back onto the baseline row and returns the automatic markers it made.
 * CalculateAverageOverAllResults matches rows by description across tests and inserts one summary
 * maneuver at the front of the list. Times are in ticks throughout, with 10000 ticks to a second,
 * and the row builders share one static field as a holder for the row they build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.General.Enums.GAT;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model.GAT.Results;
using Jalmetor.NovaScope.Settings.LanguageStore;

namespace Jalmetor.NovaScope.Model.GAT.Calculations
{
    internal static class CalculateStandResults
    {
        #region Fields

        /// <summary>
        /// Three consecutive RR intervals are compared at each beat mark; the count checks in
        /// HrParameters use 3*5+1 = 16 and 3*10+1 = 31 samples, enough to reach indices 15 and 30.
        /// </summary>
        private const           int           RangeSize = 3;
        /// <summary>
        /// Window width in seconds: an "at N s" row covers N-1 s to N+1 s, and the heart-rate
        /// search window opens this long (20000 ticks) before the stand.
        /// </summary>
        private const           double        AtTime = 2.0;
        /// <summary>
        /// Number of further samples CalculateMax and CalculateMin examine after their last new
        /// extreme before they stop.
        /// </summary>
        private const           int           LookAhead = 5;
        /// <summary>
        /// Tolerance for treating two doubles as equal: a sample as the nadir value, or two marker
        /// times as the same marker.
        /// </summary>
        private const           double        MinDiff = 0.001;

        /// <summary>
        /// Holds the row most recently built by the row-building methods; each of them overwrites
        /// it, and being static it is shared by every call.
        /// </summary>
        private static StandManeuverStepResults standManeuverStepResults;

        #endregion Fields

        #region Methods

        /// <summary>
        /// Returns only the markers made by HrParameters; the result rows go into
        /// executedManeuver.ManeuverResults.ManeuverStepResults as a side effect, in the order
        /// baseline, at-N rows, then within/delta pairs.
        /// </summary>
        internal static List<MarkerUser> Calculate(ExecutedManeuver executedManeuver, List<Signal> signals, List<Marker> markers)
        {
            var localMarkers =  new List<MarkerUser>();
            // i starts at the baseline step and is incremented once per loop pass, so it stays the
            // index of executedManeuverStep in the full step list and i + 1 is the step that
            // follows it.
            int i = CalculateBaselineIndex.Calculate(executedManeuver, "GAT.StepBaseline");
            int k = 1;
            StandManeuverStepResults baseLineResult = null;
            foreach (var executedManeuverStep in executedManeuver.ExecutedManeuverSteps.Skip(i))
            {
                // Steps of any other type produce nothing but still advance i.
                switch (executedManeuverStep.StepType)
                {
                    // Stand steps
                    case EGATManeuverStepType.ArmCuffMeasuring:
                        {
                            // k counts only the arm-cuff stand steps. The first is the baseline and the
                            // second is the first stand; any later stand steps are passed over
                            // without producing rows.
                            switch (k)
                            {
                                case 1: // baseline sit down stand

                                    string position;
                                    // The label suffix is the sit-down or supine text from the
                                    // first matching marker, or empty when none matches.
                                    position = BaselinePosition(executedManeuverStep.TimeInTicks, markers);

                                    // The baseline averages its signals from this step's start to
                                    // the next step's start. The last stand step in the list would
                                    // make [i + 1] go out of range.
                                    baseLineResult = CalculateSitDownStepResult(LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.Baseline") + " Position: " +
                                                                                position, executedManeuverStep, executedManeuver.ExecutedManeuverSteps[i + 1], signals);
                                    // The baseline row gets the same At table value as the at-N
                                    // rows.
                                    baseLineResult.StandManeuver = EStandManeuverTable.At;
                                    // The row is stored now; HrParameters and NadirAndBaseline
                                    // fill further fields on this same object during the stand
                                    // step, and those values show in the stored row.
                                    executedManeuver.ManeuverResults.ManeuverStepResults.Add(baseLineResult);
                                    break;
                                case 2: // 1st stand
                                    if (baseLineResult == null)
                                    {
                                        Logger.Error("CalculateStandResult.Calculate: baseLineResult was null");
                                        throw new NullReferenceException("baseLineResult was null");
                                    }

                                    // The stand lasts until the next step starts, so like the
                                    // baseline it needs a following step.
                                    var lengthStepInTicks = executedManeuver.ExecutedManeuverSteps[i + 1].TimeInTicks - executedManeuverStep.TimeInTicks;
                                    // Ticks divided by 10 give milliseconds. Example: 1,950,000
                                    // ticks → 195,000 ms → 195 s.
                                    var lengthStepInSeconds = new TimeSpan(0, 0, 0, 0,
                                                                           Convert.ToInt32((lengthStepInTicks / 10)));
                                    // One row every 30 s up to the step length, capped at 180 s.
                                    // With 195 s this gives rows at 30, 60, 90, 120, 150 and 180
                                    // s; with 95 s only 30, 60 and 90.
                                    for (var seconds = 30; seconds <= lengthStepInSeconds.TotalSeconds && seconds <= 180; seconds += 30)
                                    {
                                        AddAtNSecondsStand(executedManeuver, signals, executedManeuverStep, seconds);
                                    }

                                    // Each within call adds two rows: the values from
                                    // CalculateCommonSingleValuesOfSignalResults.CalculateMin over
                                    // the window, and their delta from the baseline.
                                    if (lengthStepInSeconds.TotalSeconds >= 15)
                                    {
                                        AddWithinSecondsStand(baseLineResult, executedManeuver, signals, executedManeuverStep, 15);
                                    }

                                    // A step of 180.5 s passes this check but not the next one,
                                    // since (int)180.5 is 180; with 195 s the within windows are
                                    // 15, 180 and 195 s.
                                    if (lengthStepInSeconds.TotalSeconds >= 180)
                                    {
                                        AddWithinSecondsStand(baseLineResult, executedManeuver, signals, executedManeuverStep, 180);
                                    }

                                    // A stand lasting more than 180 whole seconds gets a second "within" window
                                    // covering the whole step. Its length is above 180, so it
                                    // takes the Total descriptions.
                                    if ((int)lengthStepInSeconds.TotalSeconds > 180)
                                    {
                                        AddWithinSecondsStand(baseLineResult, executedManeuver, signals, executedManeuverStep, (int)lengthStepInSeconds.TotalSeconds);
                                    }

                                    // Both analyses span the whole stand window but store their
                                    // values on the baseline row; NadirAndBaseline compares
                                    // against the baseline row's SBP, MAP and DBP set in case 1,
                                    // so it must run after that case.
                                    localMarkers.AddRange(HrParameters(baseLineResult, executedManeuverStep.TimeInTicks, executedManeuverStep.TimeInTicks + lengthStepInTicks, signals, markers));
                                    NadirAndBaseline(baseLineResult, executedManeuverStep.TimeInTicks, executedManeuverStep.TimeInTicks+lengthStepInTicks, signals);
                                    break;
                            }
                            // k advances only for arm-cuff steps, so other step types between them
                            // don't change which one counts as the stand.
                            k++;
                            break;
                        }
                }

                i++;
            }

            return localMarkers;
        }

        /// <summary>
        /// Needs at least one test: the first test's rows decide which descriptions get a summary
        /// row and in what order. Rows in other tests whose description is absent from the first
        /// test are left out.
        /// </summary>
        internal static void CalculateAverageOverAllResults(List<ExecutedManeuver> allExecutedStandTests, AllExecutedManeuvers allExecutedManeuvers)
         {
            var allResultsExecutedStandTests = new ExecutedManeuver {Name = EGATManeuver.StandTest, ManeuverResults = new StandManeuverResults()};
            foreach (var stepResult in allExecutedStandTests[0].ManeuverResults.ManeuverStepResults)
            {
                StandManeuverStepResults standSummaryResult = new StandManeuverStepResults {Description = stepResult.Description};
                // Flattens every row of every test and casts it to StandManeuverStepResults, so
                // all rows must be of that type or the cast throws. It is rebuilt on each pass
                // with the same content.
                List<StandManeuverStepResults> averages = allExecutedStandTests.SelectMany(y => y.ManeuverResults.ManeuverStepResults).Cast<StandManeuverStepResults>().ToList();
                CalculateCommonSingleValuesOfSignalResults.CalculateSummaryResults(standSummaryResult.CommonSingleValuesOfSignalManeuverStepResults,
                                                                                   averages.FindAll(x => x.Description == stepResult.Description)
                                                                                           .Select(y => y.CommonSingleValuesOfSignalManeuverStepResults).ToList());
                // Each average divides by the number of rows with this description, which is at
                // least one because the first test's own row is in the list. Example: HrMaxMin 20
                // in test A and 30 in test B gives 25; a NaN in any test makes the average NaN.
                standSummaryResult.HrMaxMin = averages.FindAll(x => x.Description == stepResult.Description).Sum(y => y.HrMaxMin) /
                                              averages.Count(h => h.Description == stepResult.Description);
                standSummaryResult.Hrr = averages.FindAll(x => x.Description == stepResult.Description).Sum(y => y.Hrr) /
                                         averages.Count(h => h.Description == stepResult.Description);
                standSummaryResult.Ratio = averages.FindAll(x => x.Description == stepResult.Description).Sum(y => y.Ratio) /
                                           averages.Count(h => h.Description == stepResult.Description);
                standSummaryResult.RrAt15ThBeat = averages.FindAll(x => x.Description == stepResult.Description).Sum(y => y.RrAt15ThBeat) /
                                                  averages.Count(h => h.Description == stepResult.Description);
                standSummaryResult.RrAt30ThBeat = averages.FindAll(x => x.Description == stepResult.Description).Sum(y => y.RrAt30ThBeat) /
                                                  averages.Count(h => h.Description == stepResult.Description);
                // These helpers average the nadir/recovery tuples component by component.
                Sbp(averages, stepResult, standSummaryResult);
                Map(averages, stepResult, standSummaryResult);
                Dbp(averages, stepResult, standSummaryResult);
                // The table value is copied from the first test's row.
                standSummaryResult.StandManeuver = ((StandManeuverStepResults)stepResult).StandManeuver;
                allResultsExecutedStandTests.ManeuverResults.ManeuverStepResults.Add(standSummaryResult);
            }

            // The summary maneuver goes in front of the individual ones.
            allExecutedManeuvers.ExecutedManeuvers.Insert(0, allResultsExecutedStandTests);
        }

        /// <summary>
        /// Scans markers in list order from the step start; the first marker whose label contains
        /// either instruction text decides, with sit-down checked before supine for that marker.
        /// Returns an empty string when no marker matches.
        /// </summary>
        private static string BaselinePosition(long timeInTicks, List<Marker> markers)
        {
            // The baseline is step 3 of the stand test; its marker quotes the instruction
            string key = LanguageStore.Instance.GetString("ShortManeuverName.StandTest") + "3";

            // Contains matches only if a marker label holds this exact formatted text, including
            // the quotes around the instruction.
            string sitDownText = LanguageStore.Instance.GetFormattedString("GAT.MarkerText", key, $"'{LanguageStore.Instance.GetString("GAT.StepSitDownInstruction")}'");
            string supineText  = LanguageStore.Instance.GetFormattedString("GAT.MarkerText", key, $"'{LanguageStore.Instance.GetString("GAT.StepSupineInstruction")}'");

            // The foreach casts each Marker to MarkerUser, so a marker of any other type throws
            // InvalidCastException.
            foreach (MarkerUser calculatedMarker in markers)
            {
                // Markers before the step start are ignored whatever their label.
                if (calculatedMarker.MarkerTime >= timeInTicks)
                {
                    if (calculatedMarker.Label.Contains(sitDownText))
                    {
                        return LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.StandTest.StepSitDown");
                    }

                    if (calculatedMarker.Label.Contains(supineText))
                    {
                        return LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.StandTest.StepSupine");
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// For SBP, MAP and DBP, stores the time from stand start to the nadir and from the nadir
        /// back to the baseline value.
        /// </summary>
        private static void NadirAndBaseline(StandManeuverStepResults baseLineResult, long beginTimeInTicks, long endTimeInTicks, List<Signal> signals)
        {
            baseLineResult.NadirAndBaselineSbp = GetTimeOfNadirAndBaseline(beginTimeInTicks, endTimeInTicks, signals, ESignalIdentifier.SysReBAP, baseLineResult.CommonSingleValuesOfSignalManeuverStepResults.SBP);
            baseLineResult.NadirAndBaselineMap = GetTimeOfNadirAndBaseline(beginTimeInTicks, endTimeInTicks, signals, ESignalIdentifier.MapReBAP, baseLineResult.CommonSingleValuesOfSignalManeuverStepResults.MAP);
            baseLineResult.NadirAndBaselineDbp = GetTimeOfNadirAndBaseline(beginTimeInTicks, endTimeInTicks, signals, ESignalIdentifier.DiaReBAP, baseLineResult.CommonSingleValuesOfSignalManeuverStepResults.DBP);
        }

        private static IEnumerable<MarkerUser> HrParameters(StandManeuverStepResults baseLineResult, long beginTimeInTicks, long endTimeInTicks, List<Signal> signals, List<Marker> markers)
        {
            var localMarkers = new List<MarkerUser>();

            List<double> timeAxes = new List<double>();

            // RRmax and RRmin
            var rrSignal = signals.FirstOrDefault(s => s.SignalIdentifier == ESignalIdentifier.EcgRR && s.LargeList.GetSourceValues(0, 10).Any());

            if (rrSignal != null)
            {
                var localRrValues = rrSignal.LargeList.GetSourceValuesAt(beginTimeInTicks, endTimeInTicks).Select(x => (double)x).ToList();
                timeAxes = rrSignal.LargeList.XAxis.GetSourceValuesAt(beginTimeInTicks, endTimeInTicks).Select(x => (double)x).ToList();
                // Sixteen intervals reach index 15, and RrAt15ThBeat is the smallest of indices 13
                // to 15. With 31 or more, RrAt30ThBeat is the largest of indices 28 to 30 and
                // Ratio is their quotient, e.g. 900 / 600 = 1.5. Fewer samples leave these fields
                // unchanged.
                if (localRrValues.Count >= RangeSize * 5 + 1)
                {
                    var rrMin = localRrValues.GetRange(13, 3).Min();
                    baseLineResult.RrAt15ThBeat = rrMin;
                    if (localRrValues.Count >= RangeSize * 10 + 1)
                    {
                        var rrMax = localRrValues.GetRange(28, 3).Max();

                        baseLineResult.RrAt30ThBeat = rrMax;
                        baseLineResult.Ratio        = rrMax / rrMin;
                    }
                }
            }

            // HRrecovery
            rrSignal = signals.FirstOrDefault(s => s.SignalIdentifier == ESignalIdentifier.Hr && s.LargeList.GetSourceValues(0, 10).Any());
            if (rrSignal != null)
            {
                // The window opens 2 s (20000 ticks) before the stand start, and timeAxes is
                // reloaded for the same window so that index and indexMR address its times.
                var localRrValuesAfter = rrSignal.LargeList.GetSourceValuesAt(beginTimeInTicks - (long)(AtTime * 10000), endTimeInTicks).Select(x => (double)x).ToList();
                timeAxes = rrSignal.LargeList.XAxis.GetSourceValuesAt(beginTimeInTicks - (long)(AtTime * 10000), endTimeInTicks).Select(x => (double)x).ToList();

                // The mean HR over the 5 s (50000 ticks) before the stand seeds the maximum, so
                // CalculateMax reports only values above it. At least one sample is needed there,
                // since Average throws on an empty list.
                var hrBaseLine = rrSignal.LargeList.GetSourceValuesAt(beginTimeInTicks - 50000, beginTimeInTicks).Select(x => (double)x).ToList();
                var    maxHr   = hrBaseLine.Average();
                var    minHR   = double.MaxValue;
                int    index   = -1;
                int    indexMR = -1;
                double hrMaxMin = double.NaN;
                // Example: seed 70 and window 68, 72, 75, 74, 73, 71, 70, 69: 75 at index 2
                // becomes the maximum, and the search stops after five more values bring nothing
                // higher.
                index = CalculateMax(localRrValuesAfter, LookAhead, ref maxHr);
                // The minimum is searched from the maximum onward and its index converted back to
                // the full window. If six or fewer values remain, minHR stays at double.MaxValue
                // and HrMaxMin stays NaN.
                indexMR = CalculateMin(localRrValuesAfter.GetRange(index, localRrValuesAfter.Count - index), LookAhead, ref minHR) + index;
                if (maxHr > minHR)
                {
                    hrMaxMin = maxHr - minHR;
                }

                baseLineResult.HrMaxMin = hrMaxMin;
                // HRR is the first HR sample from stand start + 9.5 s (95000 ticks) minus the
                // first from stand start + 19.5 s; it is NaN if either window is empty.
                var localHrrValues1 = rrSignal.LargeList.GetSourceValuesAt(beginTimeInTicks - 5000 + 100000, endTimeInTicks).Take(1).Select(x => (double)x).ToList();
                var localHrrValues2 = rrSignal.LargeList.GetSourceValuesAt(beginTimeInTicks - 5000 + 200000, endTimeInTicks).Take(1).Select(x => (double)x).ToList();
                var hrr = localHrrValues1.Count>0&&localHrrValues2.Count>0?localHrrValues1[0] - localHrrValues2[0]:double.NaN;

                baseLineResult.Hrr = hrr;
                var markerHrrArray = $"M Phase";
                // CalculateMax returns 0 when no value beats the seed, so the Rmax marker then
                // sits at the window's first sample.
                if (index >= 0)
                {

                    string markerHrrArrayRmax = markerHrrArray + " " + LanguageStore.Instance.GetString("GAT.MarkerHrrRmax");
                    AddMarker(timeAxes[index], markerHrrArrayRmax, localMarkers);
                }

                // CalculateMin starts from double.MaxValue, so if nothing lower follows the
                // maximum, indexMR equals index and AddMarker appends the Rmin text to the Rmax
                // marker instead of adding a second one.
                if (indexMR >= 0)
                {
                    string markerHrrArrayRmin = markerHrrArray + " " + LanguageStore.Instance.GetString("GAT.MarkerHrrRmin");
                    AddMarker(timeAxes[indexMR], markerHrrArrayRmin, localMarkers);
                }
            }

            return localMarkers;
        }

        /// <summary>
        /// Scans from the start for values above the hrMax passed in, updating it and resetting the
        /// countdown at each new maximum. It stops once five values after the last new maximum (six
        /// at the start) bring no improvement, and the last lookAhead values are never examined.
        /// Returns the index of the last new maximum, or 0 if none was found or the list has
        /// lookAhead values or fewer.
        /// </summary>
        private static int CalculateMax(List<double> allValues, int lookAhead, ref double hrMax)
        {
            var   localLookAhead = lookAhead;
            int   index          = 0;
            for (var i = 0; i < allValues.Count - lookAhead && localLookAhead >= 0; i++, localLookAhead--)
            {
                if (allValues[i] > hrMax)
                {
                    hrMax        = allValues[i];
                    localLookAhead = lookAhead;
                    index        = i;
                }
            }

            return index;
        }

        /// <summary>
        /// Mirror of CalculateMax for values below hrMin, with the same stopping rules, returning 0
        /// when nothing lower is found.
        /// </summary>
        private static int CalculateMin(List<double> allValues, int lookAhead, ref double hrMin)
        {
            var   localLookAhead = lookAhead;
            int   index          = 0;
            for (var i = 0; i < allValues.Count - lookAhead && localLookAhead >= 0; i++, localLookAhead--)
            {
                if (allValues[i] < hrMin)
                {
                    hrMin        = allValues[i];
                    localLookAhead = lookAhead;
                    index        = i;
                }
            }

            return index;
        }

        /// <summary>
        /// Markers within MinDiff of the same time are merged into one label, e.g. "A, B". ReadOnly
        /// is cleared only while the existing marker is changed, then restored.
        /// </summary>
        private static void AddMarker(double markerTime, string label, List<MarkerUser> calculatedMarkers)
        {
            var localMarker = calculatedMarkers.FirstOrDefault(x => Math.Abs(x.MarkerTime - markerTime) < MinDiff);
            if (localMarker != null)
            {
                bool readOnly = localMarker.ReadOnly;
                localMarker.ReadOnly = false;
                localMarker.Label    += ", " + label;
                localMarker.Visible  = true;
                localMarker.ReadOnly = readOnly;
            }
            else
            {
                calculatedMarkers.Add(new MarkerUser(markerTime, label, false, true, true, EMarkerType.Autogenerated));
            }
        }

        /// <summary>
        /// Builds the "at N s" row from the signals between N-1 s and N+1 s after step start; for N
        /// = 30 that is start + 290000 to start + 310000 ticks. The two temporary steps only carry
        /// these bounds.
        /// </summary>
        private static void AddAtNSecondsStand(ExecutedManeuver executedManeuver, List<Signal> signals, ExecutedManeuverStep executedManeuverStep, int atSeconds)
        {
            // The resource key is built from N, e.g. GATReport.ResultTable.StandTest.At30s.
            var description = LanguageStore.Instance.GetFormattedString($"GATReport.ResultTable.StandTest.At{atSeconds}s");
            ExecutedManeuverStep raMin = new ExecutedManeuverStep {TimeInTicks = executedManeuverStep.TimeInTicks + (long)((atSeconds - AtTime / 2) * 10000)};
            ExecutedManeuverStep raPlus = new ExecutedManeuverStep {TimeInTicks = executedManeuverStep.TimeInTicks + (long)((atSeconds + AtTime / 2) * 10000)};
            var result = CalculateAtNSecondsStepResult(description, raMin, raPlus, signals);
            result.StandManeuver = EStandManeuverTable.At;
            executedManeuver.ManeuverResults.ManeuverStepResults.Add(result);
        }

        /// <summary>
        /// Adds two rows: the within row over the first withinSeconds of the step, then a delta row
        /// holding that row's HR, SBP, MAP and DBP minus the baseline's. Windows up to 180 s use
        /// per-second keys such as Within15s or Delta180s; longer ones use the Total keys.
        /// </summary>
        private static void AddWithinSecondsStand(StandManeuverStepResults baseLineResult, ExecutedManeuver executedManeuver, List<Signal> signals, ExecutedManeuverStep executedManeuverStep, int withinSeconds)
        {
            var description = LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.StandTest.WithinTotal");
            if (withinSeconds <= 180)
            {
                description = LanguageStore.Instance.GetFormattedString($"GATReport.ResultTable.StandTest.Within{withinSeconds}s");
            }

            standManeuverStepResults = new StandManeuverStepResults()
            {
                Description = description,
                CommonSingleValuesOfSignalManeuverStepResults = CalculateCommonSingleValuesOfSignalResults.CalculateMin(executedManeuverStep.TimeInTicks, executedManeuverStep.TimeInTicks + withinSeconds * 10000, signals, true),
                StandManeuver = EStandManeuverTable.Within,
            };

            executedManeuver.ManeuverResults.ManeuverStepResults.Add(standManeuverStepResults);
            // Reads back the row just added, because the static field is reassigned below and the
            // delta needs this separate reference.
            var standResult = (StandManeuverStepResults)executedManeuver.ManeuverResults.ManeuverStepResults[^1];

            description = LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.StandTest.DeltaTotal");
            if (withinSeconds <= 180)
            {
                description = LanguageStore.Instance.GetFormattedString($"GATReport.ResultTable.StandTest.Delta{withinSeconds}s");
            }
            
            standManeuverStepResults = new StandManeuverStepResults()
            {
                Description = description,
                CommonSingleValuesOfSignalManeuverStepResults = new CommonSingleValuesOfSignalManeuverStepResults(),
                StandManeuver                                 = EStandManeuverTable.Delta,
            };
            // Example: within SBP 98 and baseline SBP 120 give a delta of −22.
            standManeuverStepResults.CommonSingleValuesOfSignalManeuverStepResults.HR  = standResult.CommonSingleValuesOfSignalManeuverStepResults.HR  - baseLineResult.CommonSingleValuesOfSignalManeuverStepResults.HR;
            standManeuverStepResults.CommonSingleValuesOfSignalManeuverStepResults.SBP = standResult.CommonSingleValuesOfSignalManeuverStepResults.SBP - baseLineResult.CommonSingleValuesOfSignalManeuverStepResults.SBP;
            standManeuverStepResults.CommonSingleValuesOfSignalManeuverStepResults.MAP = standResult.CommonSingleValuesOfSignalManeuverStepResults.MAP - baseLineResult.CommonSingleValuesOfSignalManeuverStepResults.MAP;
            standManeuverStepResults.CommonSingleValuesOfSignalManeuverStepResults.DBP = standResult.CommonSingleValuesOfSignalManeuverStepResults.DBP - baseLineResult.CommonSingleValuesOfSignalManeuverStepResults.DBP;
            executedManeuver.ManeuverResults.ManeuverStepResults.Add(standManeuverStepResults);
        }

        /// <summary>
        /// Same averaging as Sbp, for the DBP tuple.
        /// </summary>
        private static void Dbp(List<StandManeuverStepResults> allSteps, ManeuverStepResults stepResult, StandManeuverStepResults standSummaryResult)
        {
            double? tempDBPLastStandAllResults = allSteps.FindAll(x => x.Description == stepResult.Description).Sum(y => y.NadirAndBaselineDbp?.Item1) / allSteps.Count(h => h.Description == stepResult.Description);
            double? tempDBPLastExamAllResults = allSteps.FindAll(x => x.Description == stepResult.Description).Sum(y => y.NadirAndBaselineDbp?.Item2) / allSteps.Count(h => h.Description == stepResult.Description);
            if (tempDBPLastStandAllResults != null && tempDBPLastExamAllResults != null)
            {
                standSummaryResult.NadirAndBaselineDbp = new Tuple<double, double>(tempDBPLastStandAllResults.Value, tempDBPLastExamAllResults.Value);
            }
        }

        /// <summary>
        /// Same averaging as Sbp, for the MAP tuple.
        /// </summary>
        private static void Map(List<StandManeuverStepResults> allSteps, ManeuverStepResults stepResult, StandManeuverStepResults standSummaryResult)
        {
            double? tempMAPLastStandAllResults = allSteps.FindAll(x => x.Description == stepResult.Description).Sum(y => y.NadirAndBaselineMap?.Item1) / allSteps.Count(h => h.Description == stepResult.Description);
            double? tempMAPLastExamAllResults = allSteps.FindAll(x => x.Description == stepResult.Description).Sum(y => y.NadirAndBaselineMap?.Item2) / allSteps.Count(h => h.Description == stepResult.Description);
            if (tempMAPLastStandAllResults != null && tempMAPLastExamAllResults != null)
            {
                standSummaryResult.NadirAndBaselineMap = new Tuple<double, double>(tempMAPLastStandAllResults.Value, tempMAPLastExamAllResults.Value);
            }
        }

        /// <summary>
        /// Averages each tuple component over the rows with this description. Rows without a tuple
        /// add nothing to the sum but still count in the divisor: two rows, one with 4 and one
        /// without, give 2.
        /// </summary>
        private static void Sbp(List<StandManeuverStepResults> allSteps, ManeuverStepResults stepResult, StandManeuverStepResults standSummaryResult)
        {
            double? tempSbpLastStandAllResults = allSteps.FindAll(x => x.Description == stepResult.Description).Sum(y => y.NadirAndBaselineSbp?.Item1) / allSteps.Count(h => h.Description == stepResult.Description);
            double? tempSbpLastExamAllResults  = allSteps.FindAll(x => x.Description == stepResult.Description).Sum(y => y.NadirAndBaselineSbp?.Item2) / allSteps.Count(h => h.Description == stepResult.Description);
            if (tempSbpLastStandAllResults != null && tempSbpLastExamAllResults != null)
            {
                standSummaryResult.NadirAndBaselineSbp = new Tuple<double, double>(tempSbpLastStandAllResults.Value, tempSbpLastExamAllResults.Value);
            }
        }

        /// <summary>
        /// The row covers this step's start up to the start of nextExecutedManeuverStep.
        /// </summary>
        private static StandManeuverStepResults CalculateSitDownStepResult(string description, ExecutedManeuverStep executedManeuverStep,
                                                                           ExecutedManeuverStep nextExecutedManeuverStep, List<Signal> signals)
        {
            standManeuverStepResults = new StandManeuverStepResults
            {
                Description                = description,
                CommonSingleValuesOfSignalManeuverStepResults = CalculateCommonSingleValuesOfSignalResults.Calculate(executedManeuverStep.TimeInTicks, nextExecutedManeuverStep, signals)
            };

            return standManeuverStepResults;
        }

        /// <summary>
        /// Same build as CalculateSitDownStepResult; callers pass temporary steps that hold the
        /// window bounds.
        /// </summary>
        private static StandManeuverStepResults CalculateAtNSecondsStepResult(string description, ExecutedManeuverStep executedManeuverStep,
                                                                              ExecutedManeuverStep nextExecutedManeuverStep, List<Signal> signals)
        {
            standManeuverStepResults = new StandManeuverStepResults
            {
                Description                = description,
                CommonSingleValuesOfSignalManeuverStepResults = CalculateCommonSingleValuesOfSignalResults.Calculate(executedManeuverStep.TimeInTicks, nextExecutedManeuverStep, signals)
            };

            return standManeuverStepResults;
        }

        /// <summary>
        /// Returns the time from beginTimeInTicks to the first sample at the window minimum, and
        /// the time from that sample to the first sample from there on within 1 of baselineValue.
        /// Example: begin 0, minimum at 120000 and a return near baseline at 300000 give (120000,
        /// 180000). Any part that is not found stays NaN.
        /// </summary>
        private static Tuple<double, double> GetTimeOfNadirAndBaseline(long beginTimeInTicks, long endTimeInTicks, List<Signal> signals, ESignalIdentifier signalIdentifier, double baselineValue)
        {
            double tNadir = double.NaN;
            double tBaseline = double.NaN;
            var signal = signals.FirstOrDefault(s => s.SignalIdentifier == signalIdentifier && s.LargeList.GetSourceValues(0, 10).Any());

            if (signal != null)
            {
                var values  = signal.LargeList.GetSourceValuesAt(beginTimeInTicks, endTimeInTicks).Select(x => (double)x).ToList();
                if (values.Count > 0)
                {
                    var timeAxes= signal.LargeList.XAxis.GetSourceValuesAt(beginTimeInTicks, endTimeInTicks).Select(x => (double)x).ToList();
                    var nadir = values.Min();

                    for (var i = 0; i < values.Count; i++)
                    {
                        if (double.IsNaN(tNadir) && Math.Abs(values[i] - nadir) < MinDiff)
                        {
                            tNadir = timeAxes[i] - beginTimeInTicks;
                        }

                        // The check starts at the nadir sample itself, so a nadir within 1 of the
                        // baseline gives 0, which is raised to 1 below.
                        if (!double.IsNaN(tNadir) && double.IsNaN(tBaseline) && Math.Abs(values[i] - baselineValue) < 1)
                        {
                            tBaseline = timeAxes[i] - tNadir - beginTimeInTicks;
                            break;
                        }
                    }
                }
            }

            // When terminating a step at exactly max or min value, time wil lbe 0, this is not fancy in a report
            if (Math.Abs(tBaseline) < 1)
            {
                tBaseline = 1;
            }

            // NaN fails this test and passes through unchanged.
            if (Math.Abs(tNadir) < 1)
            {
                tNadir = 1;
            }

            return Tuple.Create(tNadir, tBaseline);
        }

        #endregion Methods
    }
}
