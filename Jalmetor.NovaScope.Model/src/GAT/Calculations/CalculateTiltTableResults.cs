/*
 * Builds the tilt-table report rows for one executed maneuver and averages those rows across
 * several tilt-table tests. Calculate walks the maneuver's steps from the baseline index onward.
 * It turns the first tilt-table step into a baseline row. It turns each later tilt-table step into
 * a tilt row plus delta rows against the baseline and against the preceding tilt, each measured
 * between a step and the step after it. CalculateAverageOverAllResults pools rows with matching
 * descriptions from all tests into one summary maneuver, which is placed at the front of the
 * maneuver list.
 */
namespace Jalmetor.NovaScope.Model.GAT.Calculations;

using Jalmetor.NovaScope.General.Enums.GAT;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model.GAT.Results;
using Jalmetor.NovaScope.Settings.LanguageStore;

using System.Collections.Generic;
using System.Linq;





internal static class CalculateTiltTableResults
{
    /// <summary>
    /// Overwritten by every CalculateStepResult call, which also returns the same instance; nothing
    /// else here reads it.
    /// </summary>
    private static TiltTableManeuverStepResults? tiltTableManeuverStepResults;


    internal static void Calculate(ExecutedManeuver executedManeuver, List<Signal> signals)
    {

        // Starting index, which then advances with every visited step (see the increment at the
        // loop end). It always points at the current step, so index + 1 is the following step that
        // closes the measured interval. A step must therefore follow every tilt-table step.
        int indexExecutedManeuverStep = CalculateBaselineIndex.Calculate(executedManeuver, "GAT.StepTiltTable");

        bool TiltTableOneFound = false;
        TiltTableManeuverStepResults? tiltTableOnePositionResult = null;
        TiltTableManeuverStepResults? previousTiltResult = null;
        // Counts every tilt-table step, including the baseline, so the baseline is 1 and the first
        // tilt after it is labelled 2. For example, baseline, tilt, tilt yields labels 2 and 3.
        int tiltCounter = 1;
        foreach (ExecutedManeuverStep executedManeuverStep in executedManeuver.ExecutedManeuverSteps.Skip(indexExecutedManeuverStep))
        {
            // Only TiltTable steps produce rows; other step types fall through and just advance
            // the index.
            switch (executedManeuverStep.StepType)
            {
                // only show these (other are ignored)
                case EGATManeuverStepType.TiltTable:

                    // True only for the first tilt-table step, because tiltCounter grows after
                    // each one. That step becomes the baseline that every later delta row refers
                    // to.
                    if (tiltCounter == 1 && tiltTableOnePositionResult == null)
                    {
                        // save 1st baseline
                        var description = LanguageStore.Instance.GetFormattedString($"GATReport.ResultTable.BaselineTiltTable");
                        // calculate 1st tilt
                        if (TiltTableOneFound == false)
                        {
                            tiltTableOnePositionResult = CalculateStepResult(description, executedManeuverStep, executedManeuver.ExecutedManeuverSteps[indexExecutedManeuverStep + 1], signals);
                            executedManeuver.ManeuverResults.ManeuverStepResults.Add(tiltTableOnePositionResult);
                            TiltTableOneFound = true;

                        }
                    }
                    else if (tiltTableOnePositionResult != null)
                    {

                        var description = LanguageStore.Instance.GetFormattedString($"GATReport.ResultTable.Tilt", tiltCounter.ToString(), executedManeuverStep.ValueUsedForStepDescription);
                        TiltTableManeuverStepResults tiltStepResult = CalculateStepResult(description, executedManeuverStep, executedManeuver.ExecutedManeuverSteps[indexExecutedManeuverStep + 1], signals);
                        executedManeuver.ManeuverResults.ManeuverStepResults.Add(tiltStepResult);

                        // calculate delta signals tilt 1 & 1st baseline 
                        {
                            // Recomputes the same signal values as tiltStepResult, as a separate
                            // object passed as the first argument to both delta calculations.
                            var resultsTilt = CalculateCommonMultipleValuesOfSignalResults.Calculate(executedManeuverStep, executedManeuver.ExecutedManeuverSteps[indexExecutedManeuverStep + 1], signals);

                            executedManeuver.ManeuverResults.ManeuverStepResults.Add(new TiltTableManeuverStepResults()
                            {
                                Description = LanguageStore.Instance.GetFormattedString($"GATReport.ResultTable.DeltaTwoSignalsAverage",
                                                                                        LanguageStore.Instance.GetFormattedString($"GATReport.ResultTable.TiltOnly", tiltCounter.ToString()),
                                                                                        LanguageStore.Instance.GetFormattedString($"GATReport.ResultTable.Baseline")),
                                CommonMultipleValuesOfSignalManeuverStepResults = CalculateDeltaOfTwoStepsForMultipleValuesResults.CalculateToAverage(resultsTilt, tiltTableOnePositionResult.CommonMultipleValuesOfSignalManeuverStepResults!)
                            });


                            // calculate delta signals tilt 2,3.. & tilt 1,2.. 
                            if (tiltCounter > 2)
                            {
                                // At tiltCounter 2 no earlier tilt exists and previousTiltResult
                                // is still null, hence the greater-than-2 guard. From 3 on it
                                // holds the preceding tilt's row, so tilt 3 is compared with tilt
                                // 2. If it is null anyway, the error is logged and only that delta
                                // row is skipped.
                                if (previousTiltResult == null)
                                {
                                    Logger.Error($"CalculateTiltTableResults.Calculate: previousTiltResult was null");
                                }
                                else
                                {
                                    executedManeuver.ManeuverResults.ManeuverStepResults.Add(new TiltTableManeuverStepResults()
                                    {
                                        Description = LanguageStore.Instance.GetFormattedString($"GATReport.ResultTable.DeltaTwoSignalsAverage",
                                                                                                LanguageStore.Instance.GetFormattedString($"GATReport.ResultTable.TiltOnly", tiltCounter.ToString()),
                                                                                                LanguageStore.Instance.GetFormattedString($"GATReport.ResultTable.TiltOnly", (tiltCounter - 1).ToString())),
                                        CommonMultipleValuesOfSignalManeuverStepResults = CalculateDeltaOfTwoStepsForMultipleValuesResults.CalculateToAverage(resultsTilt, previousTiltResult.CommonMultipleValuesOfSignalManeuverStepResults!)
                                    });
                                }
                            }

                            // Only tilt rows are remembered here, never the baseline.
                            previousTiltResult = tiltStepResult;
                        }

                    }
                    // Incremented for baseline and tilt steps alike, and only for TiltTable steps.
                    tiltCounter++;
                    break;
            }
            indexExecutedManeuverStep++;
        }
    }

    /// <summary>
    /// Wraps the signal values measured from a step to its successor in a row with the given
    /// description.
    /// </summary>
    private static TiltTableManeuverStepResults CalculateStepResult(string description, ExecutedManeuverStep executedManeuverStep, ExecutedManeuverStep nextExecutedManeuverStep, List<Signal> signals)
    {
        tiltTableManeuverStepResults = new TiltTableManeuverStepResults()
        {
            Description = description,
            CommonMultipleValuesOfSignalManeuverStepResults = CalculateCommonMultipleValuesOfSignalResults.Calculate(executedManeuverStep, nextExecutedManeuverStep, signals),
        };

        return tiltTableManeuverStepResults;
    }

    /// <summary>
    /// The list must hold at least one test. The first test's rows decide which summary rows exist
    /// and in what order, so rows only other tests have are left out.
    /// </summary>
    internal static void CalculateAverageOverAllResults(List<ExecutedManeuver> allExecutedTiltTableTests, AllExecutedManeuvers allExecutedManeuvers)
    {
        ExecutedManeuver executedManeuverSummary = new()
        {
            Name = EGATManeuver.TiltTableTest,
            ManeuverResults = new TiltTableManeuverResults(),
        };

        foreach (ManeuverStepResults stepResult in allExecutedTiltTableTests[0].ManeuverResults.ManeuverStepResults)
        {
            TiltTableManeuverStepResults averageTiltTableManeuverStepResults = new TiltTableManeuverStepResults() { Description = stepResult.Description };

            // Flattens every row of every test. Cast throws InvalidCastException if any row is not
            // a TiltTableManeuverStepResults. The list is rebuilt on each iteration with the same
            // content.
            List<TiltTableManeuverStepResults> results = allExecutedTiltTableTests.SelectMany(y => y.ManeuverResults.ManeuverStepResults).Cast<TiltTableManeuverStepResults>().ToList();

            // Rows are matched purely by description text. All rows sharing a description across
            // tests, including duplicates within one test, feed the averaged row.
            CalculateCommonMultipleValuesOfSignalResults.CalculateSummaryResults(averageTiltTableManeuverStepResults.CommonMultipleValuesOfSignalManeuverStepResults, results.FindAll(x => x.Description == stepResult.Description).Select(y => y.CommonMultipleValuesOfSignalManeuverStepResults!).ToList());
            executedManeuverSummary.ManeuverResults.ManeuverStepResults.Add(averageTiltTableManeuverStepResults);
        }

        // One entry per test, in test order; entries may be null.
        List<HRVResults?> hrvResults = allExecutedTiltTableTests.Select(y => y.ManeuverResults.HRVResults).ToList();

        CalculateHrvResults.CalculateSummaryResults(executedManeuverSummary, hrvResults);

        // Insert at position 0
        allExecutedManeuvers.ExecutedManeuvers.Insert(0, executedManeuverSummary);
    }

}
