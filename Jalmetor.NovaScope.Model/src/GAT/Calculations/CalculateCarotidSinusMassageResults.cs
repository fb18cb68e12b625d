/*
 * Builds the carotid sinus massage result rows for one executed maneuver and then averages those
 * rows across repeated tests. Calculate walks the steps after any leading step flagged by
 * CalculateBaselineIndex and takes the first qualifying time-controlled step as the baseline. For
 * each massage step it adds a massage row and, when a baseline exists, a massage-minus-baseline
 * delta row. Each measured row covers the window from its step's start tick to the next step's
 * start tick, so every measured step needs a following step. CalculateAverageOverAllResults
 * expects the per-test rows to exist already and merges them by description.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.General.Enums.GAT;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model.GAT.Results;
using Jalmetor.NovaScope.Settings.LanguageStore;

namespace Jalmetor.NovaScope.Model.GAT.Calculations
{
    internal static class CalculateCarotidSinusMassageResults
    {
        /// <summary>
        /// Holds the row most recently built by either helper; each helper overwrites it and
        /// returns it, and the callers use only the returned value.
        /// </summary>
        private static CarotidSinusMassageManeuverStepResults carotidSinusMassageManeuverStepResults;

        internal static void Calculate(ExecutedManeuver executedManeuver, List<Signal> signals)
        {
            // index starts at 0 or 1 and is incremented once per visited step, so it always equals
            // the absolute position of the current step, and index + 1 addresses the following
            // step.
            var index = CalculateBaselineIndex.Calculate(executedManeuver);
            CarotidSinusMassageManeuverStepResults breatheNormallyStepResults = null;

            foreach (var executedSerializableManeuverStep in executedManeuver.ExecutedManeuverSteps.Skip(index))
            {
                switch (executedSerializableManeuverStep.StepType)
                {
                    case EGATManeuverStepType.TimeControlled:
                        var descriptionBaseline = LanguageStore.Instance.GetFormattedString(
                            "GATReport.ResultTable.Baseline");
                        // A baseline is only taken while at least two more steps follow this one;
                        // for example, with 5 steps and index 1, 1 < 3 qualifies and the window
                        // runs from step 1 to step 2.
                        if (index < executedManeuver.ExecutedManeuverSteps.Count - 2)
                        {
                            // Only the first qualifying time-controlled step becomes the baseline,
                            // and later ones are ignored.
                            if (breatheNormallyStepResults == null)
                            {
                                breatheNormallyStepResults = CalculateBreatheNormallyStepResult(descriptionBaseline,
                                    executedSerializableManeuverStep,
                                    executedManeuver.ExecutedManeuverSteps[index + 1], signals);
                                executedManeuver.ManeuverResults.ManeuverStepResults.Add(breatheNormallyStepResults);
                            }
                        }

                        break;
                    case EGATManeuverStepType.SinusMassage:
                    {
                        var description = LanguageStore.Instance.GetFormattedString(
                            "GATReport.ResultTable.Massage",
                            executedSerializableManeuverStep.ValueUsedForStepDescription);
                        // The massage row's window ends at the next step's start, read by absolute
                        // index.
                        var massageStepResults = CalculateMassageStepResult(description,
                            executedSerializableManeuverStep, executedManeuver.ExecutedManeuverSteps[index + 1],
                            signals);
                        executedManeuver.ManeuverResults.ManeuverStepResults.Add(massageStepResults);

                        // Without a baseline the massage row is still added, but no delta row
                        // follows it.
                        if (breatheNormallyStepResults != null)
                        {
                            // The delta row is added first and then fetched back through Last() to
                            // set RRIntervals as massage minus baseline, for example 950 - 850 =
                            // 100.
                            executedManeuver.ManeuverResults.ManeuverStepResults.Add(
                                new CarotidSinusMassageManeuverStepResults
                                {
                                    Description = LanguageStore.Instance.GetFormattedString(
                                        "GATReport.ResultTable.DeltaTwoSignals",
                                        massageStepResults.Description, breatheNormallyStepResults.Description),
                                    CommonSingleValuesOfSignalManeuverStepResults =
                                        CalculateDeltaOfTwoStepsForSingleValuesResults.Calculate(
                                            massageStepResults.CommonSingleValuesOfSignalManeuverStepResults,
                                            breatheNormallyStepResults
                                                .CommonSingleValuesOfSignalManeuverStepResults)
                                });

                            ((CarotidSinusMassageManeuverStepResults) executedManeuver.ManeuverResults
                                .ManeuverStepResults.Last()).RRIntervals = massageStepResults.RRIntervals -
                                                                           breatheNormallyStepResults.RRIntervals;
                        }
                        else
                        {
                            Logger.Error(CultureInfo.InvariantCulture,
                                "Baseline step was not performed/recognized, delta result(s) are not calculated");
                        }

                        break;
                    }
                }

                index++;
            }
        }

        /// <summary>
        /// Uses the first test's row order as the template, so the list must contain at least one
        /// test; the averaged maneuver is inserted at position 0 of allExecutedManeuvers.
        /// </summary>
        internal static void CalculateAverageOverAllResults(List<ExecutedManeuver> allExecutedCarotidSinusMassageTests,
            AllExecutedManeuvers allExecutedManeuvers)
        {
            var averageExecutedManeuver = new ExecutedManeuver
            {
                Name = EGATManeuver.CarotidSinusMassageTest,
                ManeuverResults = new CarotidSinusMassageManeuverResults()
            };

            foreach (var stepResult in allExecutedCarotidSinusMassageTests[0].ManeuverResults.ManeuverStepResults)
            {
                var carotidSinusMassageResults = new CarotidSinusMassageManeuverStepResults
                {
                    Description = stepResult.Description
                };
                // Flattens every row of every test, including the first, so each description
                // matches at least itself and the divisor below is never zero.
                var stepResults = allExecutedCarotidSinusMassageTests
                    .SelectMany(y => y.ManeuverResults.ManeuverStepResults)
                    .Cast<CarotidSinusMassageManeuverStepResults>().ToList();
                CalculateCommonSingleValuesOfSignalResults.CalculateSummaryResults(
                    carotidSinusMassageResults.CommonSingleValuesOfSignalManeuverStepResults,
                    stepResults.FindAll(x => x.Description == stepResult.Description)
                        .Select(y => y.CommonSingleValuesOfSignalManeuverStepResults).ToList());

                // Mean RR value over rows with the same description; for example, 800, 900 and
                // 1000 from three tests give 2700 / 3 = 900, and a NaN in any of them makes the
                // mean NaN.
                carotidSinusMassageResults.RRIntervals =
                    stepResults.FindAll(x => x.Description == stepResult.Description).Sum(y => y.RRIntervals) /
                    stepResults.Count(h => h.Description == stepResult.Description);

                averageExecutedManeuver.ManeuverResults.ManeuverStepResults.Add(carotidSinusMassageResults);
            }

            var allHrvResults =
                allExecutedCarotidSinusMassageTests.Select(y => y.ManeuverResults.HRVResults).ToList();
            // HRV results are summarized separately from the per-step rows, from each test's
            // HRVResults.
            CalculateHrvResults.CalculateSummaryResults(averageExecutedManeuver, allHrvResults);
            allExecutedManeuvers.ExecutedManeuvers.Insert(0, averageExecutedManeuver);
        }

        private static CarotidSinusMassageManeuverStepResults CalculateMassageStepResult(string description,
            ExecutedManeuverStep executedManeuverStep, ExecutedManeuverStep nextExecutedManeuverStep,
            List<Signal> signals)
        {
            // Single values come from CalculateMin over the window from this step's start tick to
            // the next step's start tick.
            carotidSinusMassageManeuverStepResults = new CarotidSinusMassageManeuverStepResults
            {
                Description = description,
                CommonSingleValuesOfSignalManeuverStepResults =
                    CalculateCommonSingleValuesOfSignalResults.CalculateMin(executedManeuverStep.TimeInTicks,
                        nextExecutedManeuverStep.TimeInTicks, signals,
                        false)
            };

            // RRIntervals is set only when an IbiAP signal exists and GetSourceValues(0, 10)
            // yields something, otherwise it keeps its constructed value; it takes the largest IBI
            // value inside the window, or NaN when the window holds none.
            if (signals.FirstOrDefault(x => x.SignalIdentifier == ESignalIdentifier.IbiAP)?.LargeList
                .GetSourceValues(0, 10).Any() == true)
                carotidSinusMassageManeuverStepResults.RRIntervals = signals
                    .FirstOrDefault(x => x.SignalIdentifier == ESignalIdentifier.IbiAP)
                    ?.LargeList.GetSourceValuesAt(executedManeuverStep.TimeInTicks, nextExecutedManeuverStep.TimeInTicks)
                    .Select(x => (double) x).DefaultIfEmpty(double.NaN).Max() ?? double.NaN;

            return carotidSinusMassageManeuverStepResults;
        }

        private static CarotidSinusMassageManeuverStepResults CalculateBreatheNormallyStepResult(string description,
            ExecutedManeuverStep executedManeuverStep,
            ExecutedManeuverStep nextExecutedManeuverStep, List<Signal> signals)
        {
            // Unlike the massage row, single values come from Calculate, which receives the whole
            // next step rather than only its start tick.
            carotidSinusMassageManeuverStepResults = new CarotidSinusMassageManeuverStepResults
            {
                Description = description,
                CommonSingleValuesOfSignalManeuverStepResults =
                    CalculateCommonSingleValuesOfSignalResults.Calculate(executedManeuverStep.TimeInTicks,
                        nextExecutedManeuverStep, signals)
            };

            // Uses the same IbiAP guard as the massage row, but the baseline RR value is the mean
            // of the window's IBI values instead of the maximum.
            if (signals.FirstOrDefault(x => x.SignalIdentifier == ESignalIdentifier.IbiAP)?.LargeList
                .GetSourceValues(0, 10).Any() == true)
                carotidSinusMassageManeuverStepResults.RRIntervals = signals
                    .FirstOrDefault(x => x.SignalIdentifier == ESignalIdentifier.IbiAP)
                    ?.LargeList.GetSourceValuesAt(executedManeuverStep.TimeInTicks, nextExecutedManeuverStep.TimeInTicks)
                    .Select(x => (double) x).ToArray().Average() ?? double.NaN;

            return carotidSinusMassageManeuverStepResults;
        }
    }
}
