/*
 * Builds the cold pressor result rows for one executed maneuver and averages them across repeated
 * tests. Calculate labels up to three time-controlled steps after any leading baseline-flagged
 * step as baseline, cold pressor and post cold pressor. It measures each labeled step from its
 * start to the next step and then inserts delta rows against the baseline row.
 * CalculateAverageOverAllResults expects those rows to exist already and merges them by
 * description, with HRV results summarized alongside.
 */
using System.Collections.Generic;
using System.Linq;
using Jalmetor.NovaScope.General.Enums.GAT;
using Jalmetor.NovaScope.Model.GAT.Results;
using Jalmetor.NovaScope.Settings.LanguageStore;

namespace Jalmetor.NovaScope.Model.GAT.Calculations
{
    internal static class CalculateColdPressorResults
    {
        /// <summary>
        /// Holds the row most recently built by CalculateBreatheNormallyStepResult; it is
        /// overwritten on each call, and callers use the returned value.
        /// </summary>
        private static ColdPressorManeuverStepResults coldPressorManeuverStepResults;

        internal static void Calculate(ExecutedManeuver executedManeuver, List<Signal> signals)
        {
            // index tracks the absolute step position; its offset from the baseline selects the row label.
            var baselineIndex = CalculateBaselineIndex.Calculate(executedManeuver);
            var index = baselineIndex;

            foreach (var executedSerializableManeuverStep in executedManeuver.ExecutedManeuverSteps.Skip(index))
            {
                var stepDescription = string.Empty;

                switch (executedSerializableManeuverStep.StepType)
                {
                    case EGATManeuverStepType.TimeControlled:
                        // Only positions 0, 1 and 2 from the baseline get a label; steps at any other
                        // position add no row.
                        switch (index - baselineIndex)
                        {
                            case 0:
                                stepDescription = LanguageStore.Instance.GetFormattedString(
                                    "GATReport.ResultTable.Baseline");
                                break;
                            case 1:
                                stepDescription = LanguageStore.Instance.GetFormattedString(
                                    "GATReport.ResultTable.ColdPressor");
                                break;
                            case 2:
                                stepDescription = LanguageStore.Instance.GetFormattedString(
                                    "GATReport.ResultTable.PostColdPressor");
                                break;
                        }

                        break;
                }

                // Any step left without a label, including every step that is not time-controlled,
                // adds no row but still advances index at the end of the loop.
                if (stepDescription.Length > 0)
                {
                    // The labeled step's window ends at the next step by absolute position, so a
                    // labeled step needs a following step.
                    var breatheNormallyStepResults = CalculateBreatheNormallyStepResult(stepDescription,
                        executedSerializableManeuverStep, executedManeuver.ExecutedManeuverSteps[index + 1],
                        signals);
                    executedManeuver.ManeuverResults.ManeuverStepResults.Add(breatheNormallyStepResults);
                }

                index++;
            }

            // Row 0 is assumed to be the baseline; this holds only when the baseline step
            // produced a row.
            if (executedManeuver.ManeuverResults.ManeuverStepResults.Any())
            {
                var baselineResults =
                    (ColdPressorManeuverStepResults) executedManeuver.ManeuverResults.ManeuverStepResults[0];

                // With rows [Baseline, ColdPressor, PostColdPressor], this inserts ColdPressor
                // minus Baseline at position 2, giving [Baseline, ColdPressor, delta,
                // PostColdPressor].
                if (executedManeuver.ManeuverResults.ManeuverStepResults.Count > 1)
                {
                    var coldPressorResults = (ColdPressorManeuverStepResults) executedManeuver.ManeuverResults
                        .ManeuverStepResults[1];
                    executedManeuver.ManeuverResults.ManeuverStepResults.Insert(2,
                        new ColdPressorManeuverStepResults
                        {
                            Description = LanguageStore.Instance.GetFormattedString(
                                "GATReport.ResultTable.DeltaTwoSignals",
                                coldPressorResults.Description, baselineResults.Description),
                            CommonMultipleValuesOfSignalManeuverStepResults =
                                CalculateDeltaOfTwoStepsForMultipleValuesResults.Calculate(
                                    coldPressorResults.CommonMultipleValuesOfSignalManeuverStepResults,
                                    baselineResults
                                        .CommonMultipleValuesOfSignalManeuverStepResults)
                        });
                }

                // This check runs after the first insertion, so a fourth row means PostColdPressor
                // now sits at position 3; its delta against the baseline goes in at 4, which
                // leaves five rows.
                if (executedManeuver.ManeuverResults.ManeuverStepResults.Count > 3)
                {
                    var coldPressorResults = (ColdPressorManeuverStepResults) executedManeuver.ManeuverResults
                        .ManeuverStepResults[3];
                    executedManeuver.ManeuverResults.ManeuverStepResults.Insert(4,
                        new ColdPressorManeuverStepResults
                        {
                            Description = LanguageStore.Instance.GetFormattedString(
                                "GATReport.ResultTable.DeltaTwoSignals",
                                coldPressorResults.Description, baselineResults.Description),
                            CommonMultipleValuesOfSignalManeuverStepResults =
                                CalculateDeltaOfTwoStepsForMultipleValuesResults.Calculate(
                                    coldPressorResults.CommonMultipleValuesOfSignalManeuverStepResults,
                                    baselineResults
                                        .CommonMultipleValuesOfSignalManeuverStepResults)
                        });
                }
            }
        }

        private static ColdPressorManeuverStepResults CalculateBreatheNormallyStepResult(string description,
            ExecutedManeuverStep executedManeuverStep,
            ExecutedManeuverStep nextExecutedManeuverStep, List<Signal> signals)
        {
            // Multiple-value results are computed from the step and its following step and are
            // attached after construction.
            coldPressorManeuverStepResults = new ColdPressorManeuverStepResults
            {
                Description = description
            };
            coldPressorManeuverStepResults.CommonMultipleValuesOfSignalManeuverStepResults =
                CalculateCommonMultipleValuesOfSignalResults.Calculate(executedManeuverStep, nextExecutedManeuverStep,
                    signals);
            return coldPressorManeuverStepResults;
        }

        /// <summary>
        /// Merges the rows of all tests by description, in the order of the first test's rows, so
        /// the list must hold at least one test; every row must be a ColdPressorManeuverStepResults
        /// or the cast throws.
        /// </summary>
        internal static void CalculateAverageOverAllResults(List<ExecutedManeuver> allExecutedColdPressorTests,
            AllExecutedManeuvers allExecutedManeuvers)
        {
            var averageExecutedManeuver = new ExecutedManeuver
            {
                Name = EGATManeuver.ColdPressorTest,
                ManeuverResults = new ColdPressorManeuverResults()
            };

            foreach (var stepResult in allExecutedColdPressorTests[0].ManeuverResults.ManeuverStepResults)
            {
                var coldPressorResults = new ColdPressorManeuverStepResults
                {
                    Description = stepResult.Description
                };
                // The flattened list is rebuilt on each pass and includes the first test, so each
                // description finds at least its own row.
                var stepResults = allExecutedColdPressorTests
                    .SelectMany(y => y.ManeuverResults.ManeuverStepResults)
                    .Cast<ColdPressorManeuverStepResults>().ToList();
                // CalculateSummaryResults receives the new row's results object as the target and
                // the matching rows' multiple-value results as input.
                CalculateCommonMultipleValuesOfSignalResults.CalculateSummaryResults(
                    coldPressorResults.CommonMultipleValuesOfSignalManeuverStepResults,
                    stepResults.FindAll(x => x.Description == stepResult.Description)
                        .Select(y => y.CommonMultipleValuesOfSignalManeuverStepResults).ToList());

                averageExecutedManeuver.ManeuverResults.ManeuverStepResults.Add(coldPressorResults);
            }

            var allHrvResults =
                allExecutedColdPressorTests.Select(y => y.ManeuverResults.HRVResults).ToList();
            CalculateHrvResults.CalculateSummaryResults(averageExecutedManeuver, allHrvResults);
            // Inserting at 0 puts the averaged maneuver ahead of the individual tests.
            allExecutedManeuvers.ExecutedManeuvers.Insert(0, averageExecutedManeuver);
        }
    }
}
