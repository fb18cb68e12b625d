/*
 * Works out Valsalva maneuver results from recorded signals. Calculate walks the executed steps
 * and keeps the first baseline step's result in a static field. For a PressureFeedback step
 * followed by a Valsalva step, it finds phase boundaries on the SysReBAP signal, appends phase
 * rows, delta rows, the Valsalva ratio and pressure recovery time, and returns markers at those
 * boundaries. The baseline step must therefore be handled before the PressureFeedback step within
 * one run. CalculateAverageOverAllResults merges several executed Valsalva maneuvers into one
 * summary maneuver. Times are in units of 0.1 ms.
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

namespace Jalmetor.NovaScope.Model.GAT.Calculations;

internal static class CalculateValsalvaResults
{
    /// <summary>
    /// One time unit is 1000 TimeSpan ticks of 100 ns, i.e. 0.1 ms. This is why spans in these
    /// units are divided by 10 to get milliseconds, and why 2 s becomes 20,000 units.
    /// </summary>
    private const long TicksPerTimeUnit = 1000L;

    /// <summary>
    /// Value is 2 seconds in arbitrary units (1/10th of a millisecond) to use in calculations.
    /// Used to expand beyond the start of the valsalva step, to find the true start
    /// and to evaluate for all four phases.
    /// </summary>
    private static readonly long ExtraTimeBeforeValsalvaStepForCalculation = TimeSpan.FromSeconds(2).Ticks / TicksPerTimeUnit;

    /// <summary>
    /// Static, so the first baseline result survives from the baseline step to the later PressureFeedback
    /// step within one Calculate run. Calculate resets it at the start, and
    /// CalculateValsalvaStepResult reads it, so runs must not interleave.
    /// </summary>
    private static ValsalvaManeuverStepResults valsalvaBaselineManeuverStepResults;

    /// <summary>
    /// Returns the markers of every Valsalva step that was calculated. Step results are added
    /// straight into executedManeuver.ManeuverResults as a side effect. Steps before the baseline
    /// index are not visited.
    /// </summary>
    internal static List<MarkerUser> Calculate(ExecutedManeuver executedManeuver, List<Signal> signals, List<Marker> markers)
    {
        // The walk starts at this position, and the same variable then tracks the current step's
        // position, so index + 1 and index + 2 address the steps that follow it.
        var index = CalculateBaselineIndex.Calculate(executedManeuver, "GAT.StepBaseline");

        valsalvaBaselineManeuverStepResults = null;
        var baselineMarkers = new List<MarkerUser>();

        foreach (var executedManeuverStep in executedManeuver.ExecutedManeuverSteps.Skip(index))
        {
            switch (executedManeuverStep.StepType)
            {
                case EGATManeuverStepType.PressureFeedbackRest:
                    // Only the first baseline step yields a result. Once the field is set, later
                    // PressureFeedbackRest steps are skipped.
                    if (valsalvaBaselineManeuverStepResults == null)
                    {
                        // Make sure are dealing with the first baseline, nothing will be calculated for following baselines
                        var valsalvaBaselineManeuverStepResult = CalculateBreatheNormallyStepResult(
                            executedManeuverStep.TimeInTicks,
                            executedManeuver.ExecutedManeuverSteps[index + 1],
                            signals
                        );
                        // The baseline row goes into the maneuver's results here, so it comes
                        // before the phase rows that the Valsalva step adds later.
                        executedManeuver.ManeuverResults.ManeuverStepResults.Add(valsalvaBaselineManeuverStepResult);
                    }
                    break;
                case EGATManeuverStepType.PressureFeedback:
                    // On the back of the first baseline, breathe normal step there must 
                    // be a valsalva step with two steps after that (valsalva and recovery)
                    if (valsalvaBaselineManeuverStepResults != null && executedManeuver.ExecutedManeuverSteps.Count > index + 2
                        && executedManeuver.ExecutedManeuverSteps[index + 2].Description.Contains(LanguageStore.Instance.GetString(@"ShortManeuverName.Valsalva", null)))
                    {
                        // The arguments map as follows: this step's start is the Valsalva start,
                        // the next step's start is the end of exhalation, and the start of the
                        // step two ahead ends the search window.
                        baselineMarkers.AddRange(CalculateValsalvaStepResult(
                            executedManeuver,
                            executedManeuverStep.TimeInTicks,
                            executedManeuver.ExecutedManeuverSteps[index + 1].TimeInTicks,
                            executedManeuver.ExecutedManeuverSteps[index + 2].TimeInTicks,
                            signals
                            )
                        );
                    }
                    else
                    {
                        // Reached both when no baseline was stored before this step and when the
                        // step two ahead is absent or its description lacks the localized Valsalva
                        // name. Nothing is added for this step then.
                        Logger.Error(
                            CultureInfo.InvariantCulture,
                            @"Baseline step was not performed/recognized, valsalva step is NOT calculated"
                        );
                    }
                    break;
            }
            // Advancing on every pass, including step types the switch ignores, keeps index equal
            // to the current step's position in ExecutedManeuverSteps.
            index++;
        }

        // Empty when no PressureFeedback step qualified or when no matching SysReBAP signal was
        // found.
        return baselineMarkers;
    }

    /// <summary>
    /// Phase boundary times found by GetTimeOfFourPhases, in the signal's X-axis units. When no
    /// matching signal was found, every field except PressureRecovery is 0.
    /// </summary>
    public struct ValsalvaPhaseTimes
    {
        public ValsalvaPhaseTimes(
            long startValsalva,
            long phase1Max,
            long phase2Min,
            long phase2LateMax,
            long phase3Min,
            long phase4Max,
            long pressureRecovery,
            long phase4End)
        {
            StartValsalva = startValsalva;
            Phase1Max = phase1Max;
            Phase2Min = phase2Min;
            Phase2LateMax = phase2LateMax;
            Phase3Min = phase3Min;
            Phase4Max = phase4Max;
            PressureRecovery = pressureRecovery;
            Phase4End = phase4End;
        }

        public long StartValsalva;

        public long Phase1Max;

        public long Phase2Min;

        /// <summary>
        /// long.MinValue when the phase 3 minimum does not lie after the phase 2 minimum, so no
        /// late phase 2 maximum exists.
        /// </summary>
        public long Phase2LateMax;

        public long Phase3Min;

        /// <summary>
        /// Highest sample seen on the way from the recovery maximum to Phase4End.
        /// </summary>
        public long Phase4Max;

        /// <summary>
        /// A duration, not a point in time: from Phase3Min to the first sample back within 3 of the
        /// baseline value. long.MaxValue when no such sample was found.
        /// </summary>
        public long PressureRecovery;

        /// <summary>
        /// The first sample within 3 of the baseline after the recovery maximum, or the closest
        /// approach to the baseline when none comes that near.
        /// </summary>
        public long Phase4End;
    }

    /// <summary>
    /// Aggregate multiple different results to a single results set for presentation and data analysis.
    /// </summary>
    /// <param name="allExecutedValsalvaTests">Maneuver to aggregate over.</param>
    /// <param name="allExecutedManeuvers">All executed maneuvers to insert aggregated data in.</param>
    /// <remarks>The two maneuvers have to have had identically the same number and type of maneuver steps.</remarks>
    /// <exception cref="NullReferenceException">The maneuver provided is a generic mix-in results type</exception>
    internal static void CalculateAverageOverAllResults(
        List<ExecutedManeuver> allExecutedValsalvaTests,
        AllExecutedManeuvers allExecutedManeuvers)
    {
        // The summary maneuver gets fresh ValsalvaManeuverResults, so the Valsalva-level fields
        // set below have somewhere to go.
        var executedManeuver = new ExecutedManeuver
        {
            Name = EGATManeuver.Valsalva,
            ManeuverResults = new ValsalvaManeuverResults()
        };

        // Default ManeuverResults is CommonSingleValuesOfSignalManeuverResults, but this calculation needs ValsalvaManeuverResults.
        foreach (var stepResult in allExecutedValsalvaTests[0].ManeuverResults.ManeuverStepResults)
        {
            // One summary row is made per step row of the first maneuver, so that maneuver's row
            // order and descriptions decide the output. The list must hold at least one maneuver,
            // because index 0 is read directly.
            var summaryValsalvaManeuverStepResults = new ValsalvaManeuverStepResults { Description = stepResult.Description };
            // Pools every step row of every maneuver. The cast throws InvalidCastException if any
            // row is not a ValsalvaManeuverStepResults.
            var allMatchingExecutedValsalvaManeuvers = allExecutedValsalvaTests.SelectMany(y => y.ManeuverResults.ManeuverStepResults)
                                                                               .Cast<ValsalvaManeuverStepResults>()
                                                                               .ToList();
            // Rows are matched by Description text only. All rows with the same description are
            // averaged together, including every phase 2+ row, whose description is the empty
            // string.
            CalculateCommonSingleValuesOfSignalResults.CalculateSummaryResults(
                summaryValsalvaManeuverStepResults.CommonSingleValuesOfSignalManeuverStepResults,
                allMatchingExecutedValsalvaManeuvers.FindAll(x => x.Description == stepResult.Description)
                                                    .Select(y => y.CommonSingleValuesOfSignalManeuverStepResults).ToList()
            );

            // A plain mean of the matching rows: pulse pressures 40, 44 and 48 give 132 / 3 = 44.
            summaryValsalvaManeuverStepResults.PulsePressure =
                    allMatchingExecutedValsalvaManeuvers.FindAll(x => x.Description == stepResult.Description)
                                                        .Sum(y => y.PulsePressure) / allMatchingExecutedValsalvaManeuvers.Count(h => h.Description == stepResult.Description);
            executedManeuver.ManeuverResults.ManeuverStepResults.Add(summaryValsalvaManeuverStepResults);
        }

        // ManeuverResults was just set to ValsalvaManeuverResults, so this match yields a typed
        // handle for the ratio and recovery time fields.
        if (executedManeuver.ManeuverResults is not ValsalvaManeuverResults summaryValsalvaManeuverResults)
        {
            Logger.Error("CalculateValsalvaResults.CalculateAverageOverAllResults: executedManeuver.ManeuverResults is not summaryValsalvaManeuverResults");
            throw new NullReferenceException("executedManeuver.ManeuverResults is not summaryValsalvaManeuverResults");
        }

        // Every input maneuver must carry ValsalvaManeuverResults, otherwise the cast throws.
        var valsalvaResults = allExecutedValsalvaTests.Select(y => y.ManeuverResults).Cast<ValsalvaManeuverResults>().ToList();

        // Mean of the per-maneuver ratios: 1.4 and 1.6 give 1.5.
        summaryValsalvaManeuverResults.ValsalvaRatio = valsalvaResults.Sum(y => y.ValsalvaRatio) / valsalvaResults.Count;
        // Averaged in TimeSpan ticks with integer division. Maneuvers whose recovery time was set
        // to TimeSpan.Zero because no recovery was found still count as zero in the mean.
        summaryValsalvaManeuverResults.PressureRecoveryTime = new TimeSpan(valsalvaResults.Sum(y => y.PressureRecoveryTime.Ticks) / valsalvaResults.Count);

        var hrvResults = allExecutedValsalvaTests.Select(y => y.ManeuverResults.HRVResults).ToList();
        // The HRV summary is written onto the summary maneuver by CalculateHrvResults.
        CalculateHrvResults.CalculateSummaryResults(executedManeuver, hrvResults);

        // Inserted at position 0, so the summary precedes the individual maneuvers.
        allExecutedManeuvers.ExecutedManeuvers.Insert(0, executedManeuver);
    }

    /// <summary>
    /// Builds the baseline row from the step start and the following step, and stores it in the
    /// static field before returning it. CalculateValsalvaStepResult later reads that field for the
    /// reference SBP, the baseline description and the two baseline delta rows.
    /// </summary>
    private static ValsalvaManeuverStepResults CalculateBreatheNormallyStepResult(long startExhaleTime, ExecutedManeuverStep nextExecutedManeuverStep, List<Signal> signals)
    {
        valsalvaBaselineManeuverStepResults = new ValsalvaManeuverStepResults
        {
            Description = LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.Baseline"),
            CommonSingleValuesOfSignalManeuverStepResults = CalculateCommonSingleValuesOfSignalResults.Calculate(startExhaleTime, nextExecutedManeuverStep, signals)
        };
        // Copied up so that CalculateAverageOverAllResults, which averages the Valsalva-level
        // PulsePressure, sees the baseline value.
        valsalvaBaselineManeuverStepResults.PulsePressure = valsalvaBaselineManeuverStepResults.CommonSingleValuesOfSignalManeuverStepResults.PulsePressure;

        return valsalvaBaselineManeuverStepResults;
    }

    /// <summary>
    /// Appends rows in this order: phase 1, phase 2, phase 2+, delta of 2 and 1, delta of 2+ and
    /// baseline, phase 3, phase 4, delta of 4 and baseline. It then sets the ratio and recovery
    /// time. Markers cover the start of phase 1 and the end of each phase.
    /// </summary>
    private static List<MarkerUser> CalculateValsalvaStepResult(
        ExecutedManeuver executedManeuver,
        long valsalvaStartTime,
        long exhaleStopTime,
        long valsalvaEndRecoveryTime,
        List<Signal> signals)
    {
        // The baseline SBP, description and common results are all needed below, so a missing
        // baseline stops the calculation with a logged error.
        if (valsalvaBaselineManeuverStepResults == null)
        {
            Logger.Error("CalculateValsalvaResults.CalculateValsalvaStepResult: valsalvaBaselineManeuverStepResults is null");
            throw new NullReferenceException("CalculateValsalvaResults.CalculateValsalvaStepResult: valsalvaBaselineManeuverStepResults is null");
        }

        var baselineMarkers = new List<MarkerUser>();

        // Because of the resolution of the sampling the start might be not within the range of the sampled signals,
        // so start valsalva calculation 2 seconds early for itself.
        var startTimeMinusTwoOfValsalva = valsalvaStartTime - ExtraTimeBeforeValsalvaStepForCalculation;
        // Searches the SysReBAP signal from 2 s before the step up to the end of the recovery
        // step. The baseline SBP is the level that recovery is measured against.
        var phaseTimes = GetTimeOfFourPhases(
            startTimeMinusTwoOfValsalva,
            exhaleStopTime,
            valsalvaEndRecoveryTime,
            signals,
            ESignalIdentifier.SysReBAP,
            valsalvaBaselineManeuverStepResults.CommonSingleValuesOfSignalManeuverStepResults.SBP
        );

        // Phase1Max is 0 when GetTimeOfFourPhases found no matching signal, since its times then
        // fall back to 0. In that case no rows, markers, ratio or recovery time are produced and
        // the returned list stays empty.
        var phaseNameMarker = "M Phase";
        // Phase 1 calculation ********************************
        if (phaseTimes.Phase1Max != 0)
        {
            var valsalvaManeuverStepResultsPhase1 = new ValsalvaManeuverStepResults
            {
                Description = LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.Phase1")
            };
            // Max keeps the window end at or after Phase1Max, should the phase 2 minimum come
            // earlier.
            var maxTimePhase1 = Max(phaseTimes.Phase1Max, phaseTimes.Phase2Min);
            // The phase 1 row takes its maxima from the 2 s early start, not from StartValsalva.
            valsalvaManeuverStepResultsPhase1.CommonSingleValuesOfSignalManeuverStepResults = CalculateCommonSingleValuesOfSignalResults.CalculateMax(
                startTimeMinusTwoOfValsalva, maxTimePhase1, signals);

            var startNameMarkerPhase =
                $"{phaseNameMarker} {LanguageStore.Instance.GetFormattedString("GAT.MarkerPhaseStart", 1)}";
            var endNameMarkerPhase =
                $"{phaseNameMarker} {LanguageStore.Instance.GetFormattedString("GAT.MarkerPhaseEnd", 1)}";
            // The markers span phase 1 from the detected start to its maximum, while the row's
            // window begins earlier.
            MarkerUser.AddMarker(phaseTimes.StartValsalva, startNameMarkerPhase, baselineMarkers);
            MarkerUser.AddMarker(phaseTimes.Phase1Max, endNameMarkerPhase, baselineMarkers);

            // Units of 0.1 ms divided by 10 give milliseconds. For example, StartValsalva 120,000
            // and Phase1Max 135,000 give 15,000 units, i.e. 1,500 ms.
            var durationTicks = phaseTimes.Phase1Max - phaseTimes.StartValsalva;
            valsalvaManeuverStepResultsPhase1.CommonSingleValuesOfSignalManeuverStepResults.Duration
                = new TimeSpan(0, 0, 0, 0, Convert.ToInt32(durationTicks / 10));
            valsalvaManeuverStepResultsPhase1.PulsePressure
                = valsalvaManeuverStepResultsPhase1.CommonSingleValuesOfSignalManeuverStepResults.PulsePressure;
            executedManeuver.ManeuverResults.ManeuverStepResults.Add(valsalvaManeuverStepResultsPhase1);

            // Phase 2 calculation ********************************
            var maneuverStepPhase2 = new ValsalvaManeuverStepResults
            {
                Description = LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.Phase2")
            };

            // Phase 2 runs from the phase 1 maximum to the later of the phase 2 minimum and the
            // late maximum. With no late maximum, its long.MinValue sentinel loses to Phase2Min.
            var maxTimePhase2 = Max(phaseTimes.Phase2Min, phaseTimes.Phase2LateMax);

            maneuverStepPhase2.CommonSingleValuesOfSignalManeuverStepResults = CalculateCommonSingleValuesOfSignalResults.CalculateMin(
                phaseTimes.Phase1Max, maxTimePhase2, signals);

            var endNameMarkerPhase2 = $"{phaseNameMarker} {LanguageStore.Instance.GetFormattedString("GAT.MarkerPhaseEnd", 2)}";
            // The phase 2 end marker sits at the same window end used for the row.
            MarkerUser.AddMarker(maxTimePhase2, endNameMarkerPhase2, baselineMarkers);

            durationTicks = maxTimePhase2 - phaseTimes.Phase1Max;
            maneuverStepPhase2.CommonSingleValuesOfSignalManeuverStepResults.Duration
                = new TimeSpan(0, 0, 0, 0, Convert.ToInt32(durationTicks / 10));
            maneuverStepPhase2.PulsePressure
                = maneuverStepPhase2.CommonSingleValuesOfSignalManeuverStepResults.PulsePressure;
            executedManeuver.ManeuverResults.ManeuverStepResults.Add(maneuverStepPhase2);
            // The HR from the phase 2 minimum row is the numerator of the Valsalva ratio set at
            // the end.
            var heartRateAtEndOfPhase2 = maneuverStepPhase2.CommonSingleValuesOfSignalManeuverStepResults.HR;

            // Phase 2+/Lateral calculation **********************
            var maneuverStepPhaseLate = new ValsalvaManeuverStepResults
            {
                Description = string.Empty
            };

            // (20,000,000 + 5,000,000) ticks / 1000 = 25,000 units, i.e. 2.5 s.
            var twoAndAHalfSeconds = (TimeSpan.FromSeconds(2).Ticks + TimeSpan.FromMilliseconds(500).Ticks) / TicksPerTimeUnit;
            // The 2.5 s window can only be formed around a real late maximum. Otherwise the row
            // keeps its default common results, with PulsePressure set to NaN.
            if (phaseTimes.Phase2LateMax != long.MinValue)
            {
                // Maxima from 2.5 s before the late phase 2 maximum up to the phase 3 minimum.
                maneuverStepPhaseLate.CommonSingleValuesOfSignalManeuverStepResults = CalculateCommonSingleValuesOfSignalResults.CalculateMax(
                    phaseTimes.Phase2LateMax - twoAndAHalfSeconds, phaseTimes.Phase3Min, signals);
            }
            else
            {
                // This row's common results, NaN included, are passed as the first operand of the
                // phase 2+ and baseline delta below.
                maneuverStepPhaseLate.CommonSingleValuesOfSignalManeuverStepResults.PulsePressure = double.NaN;
            }

            // The phase 2+ row reuses the phase 2 span for its duration.
            durationTicks = maxTimePhase2 - phaseTimes.Phase1Max;
            maneuverStepPhaseLate.CommonSingleValuesOfSignalManeuverStepResults.Duration
                = new TimeSpan(0, 0, 0, 0, Convert.ToInt32(durationTicks / 10));
            maneuverStepPhaseLate.PulsePressure
                = maneuverStepPhaseLate.CommonSingleValuesOfSignalManeuverStepResults.PulsePressure;
            executedManeuver.ManeuverResults.ManeuverStepResults.Add(maneuverStepPhaseLate);

            // Delta (2) - (1) calculations ******************
            var deltaSingleSignals = new ValsalvaManeuverStepResults
            {
                Description = LanguageStore.Instance.GetFormattedString(
                    "GATReport.ResultTable.DeltaTwoSignals",
                    LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.Phase2Min"),
                    LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.Phase1Max"))
            };

            // Phase 2 results are passed first and phase 1 second, in the same order as the names
            // in the description.
            deltaSingleSignals.CommonSingleValuesOfSignalManeuverStepResults =
                CalculateDeltaOfTwoStepsForSingleValuesResults.Calculate(
                    maneuverStepPhase2.CommonSingleValuesOfSignalManeuverStepResults,
                    valsalvaManeuverStepResultsPhase1.CommonSingleValuesOfSignalManeuverStepResults);
            deltaSingleSignals.PulsePressure = deltaSingleSignals.CommonSingleValuesOfSignalManeuverStepResults.PulsePressure;
            executedManeuver.ManeuverResults.ManeuverStepResults.Add(deltaSingleSignals);

            // Delta (2+) - baseline calculations ******************
            deltaSingleSignals = new ValsalvaManeuverStepResults
            {
                Description = LanguageStore.Instance.GetFormattedString(
                    "GATReport.ResultTable.DeltaTwoSignals",
                    LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.Phase2Late"),
                    valsalvaBaselineManeuverStepResults.Description)
            };

            // Phase 2+ against the baseline stored by CalculateBreatheNormallyStepResult, with the
            // later step passed first again.
            deltaSingleSignals.CommonSingleValuesOfSignalManeuverStepResults = CalculateDeltaOfTwoStepsForSingleValuesResults.Calculate(
                maneuverStepPhaseLate.CommonSingleValuesOfSignalManeuverStepResults,
                valsalvaBaselineManeuverStepResults.CommonSingleValuesOfSignalManeuverStepResults);
            deltaSingleSignals.PulsePressure = deltaSingleSignals.CommonSingleValuesOfSignalManeuverStepResults.PulsePressure;
            executedManeuver.ManeuverResults.ManeuverStepResults.Add(deltaSingleSignals);

            // Phase 3 calculation ********************************
            var maneuverStepPhase3 = new ValsalvaManeuverStepResults
            {
                Description = LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.Phase3")
            };
            // The phase 3 minimum is searched from the late phase 2 maximum when one exists.
            if (phaseTimes.Phase2LateMax != long.MinValue)
            {
                maneuverStepPhase3.CommonSingleValuesOfSignalManeuverStepResults = CalculateCommonSingleValuesOfSignalResults.CalculateMin(
                    phaseTimes.Phase2LateMax, phaseTimes.Phase3Min, signals);
            }
            else
            {
                // Without a late maximum, the phase 3 window starts where the phase 2 window
                // ended.
                maneuverStepPhase3.CommonSingleValuesOfSignalManeuverStepResults = CalculateCommonSingleValuesOfSignalResults.CalculateMin(
                    maxTimePhase2, phaseTimes.Phase3Min, signals);
            }

            var endNameMarkerPhase3 = $"{phaseNameMarker} {LanguageStore.Instance.GetFormattedString("GAT.MarkerPhaseEnd", 3)}";
            MarkerUser.AddMarker(phaseTimes.Phase3Min, endNameMarkerPhase3, baselineMarkers);

            // The duration is measured from the end of the phase 2 window, even when the row's
            // window starts at the late maximum.
            durationTicks = phaseTimes.Phase3Min - maxTimePhase2;
            // When the phase took no measurable time, the duration would be zero, which would be incorrect.
            if ((durationTicks == 0) && !double.IsNaN(maneuverStepPhase3.CommonSingleValuesOfSignalManeuverStepResults.DBP))
                durationTicks = 10;
            // The forced 10 units become 1 ms after the division by 10. When DBP is NaN, a zero
            // span stays zero.
            maneuverStepPhase3.CommonSingleValuesOfSignalManeuverStepResults.Duration
                = new TimeSpan(0, 0, 0, 0, Convert.ToInt32(durationTicks / 10));
            maneuverStepPhase3.PulsePressure
                = maneuverStepPhase3.CommonSingleValuesOfSignalManeuverStepResults.PulsePressure;
            executedManeuver.ManeuverResults.ManeuverStepResults.Add(maneuverStepPhase3);

            // PressureRecovery was measured from Phase3Min, so Phase3Min plus PressureRecovery is
            // the absolute time of the first near-baseline sample. The phase 4 window ends at the
            // latest of that time, Phase4End and Phase4Max.
            var maxTimePhase4 = Max(phaseTimes.Phase4End, phaseTimes.Phase4Max, phaseTimes.Phase3Min + phaseTimes.PressureRecovery);

            // Phase 4 calculation ********************************
            var maneuverStepPhase4 = new ValsalvaManeuverStepResults
            {
                Description = LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.Phase4")
            };
            // The phase 4 row holds the maxima between the phase 3 minimum and that end.
            maneuverStepPhase4.CommonSingleValuesOfSignalManeuverStepResults = CalculateCommonSingleValuesOfSignalResults.CalculateMax(
                phaseTimes.Phase3Min, maxTimePhase4, signals);

            durationTicks = maxTimePhase4 - phaseTimes.Phase3Min;
            maneuverStepPhase4.CommonSingleValuesOfSignalManeuverStepResults.Duration
                = new TimeSpan(0, 0, 0, 0, Convert.ToInt32(durationTicks / 10));
            maneuverStepPhase4.PulsePressure
                = maneuverStepPhase4.CommonSingleValuesOfSignalManeuverStepResults.PulsePressure;
            executedManeuver.ManeuverResults.ManeuverStepResults.Add(maneuverStepPhase4);

            // A second pass takes minima over the same window. It supplies only the HR used for
            // the ratio and is not added as a row.
            var signalResult = CalculateCommonSingleValuesOfSignalResults.CalculateMin(
                phaseTimes.Phase3Min, maxTimePhase4, signals, false);

            var endNameMarkerPhase4 = $"{phaseNameMarker} {LanguageStore.Instance.GetFormattedString("GAT.MarkerPhaseEnd", 4)}";
            MarkerUser.AddMarker(maxTimePhase4, endNameMarkerPhase4, baselineMarkers);

            var heartRateAtEndOfPhase4 = signalResult.HR;

            // Delta (4) - baseline calculations ******************
            deltaSingleSignals = new ValsalvaManeuverStepResults
            {
                Description = LanguageStore.Instance.GetFormattedString(
                    "GATReport.ResultTable.DeltaTwoSignals",
                    LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.Phase4Max"),
                    valsalvaBaselineManeuverStepResults.Description)
            };

            // Phase 4 maxima against the baseline, with phase 4 passed first.
            deltaSingleSignals.CommonSingleValuesOfSignalManeuverStepResults = CalculateDeltaOfTwoStepsForSingleValuesResults.Calculate(
                maneuverStepPhase4.CommonSingleValuesOfSignalManeuverStepResults,
                valsalvaBaselineManeuverStepResults.CommonSingleValuesOfSignalManeuverStepResults);
            deltaSingleSignals.PulsePressure = deltaSingleSignals.CommonSingleValuesOfSignalManeuverStepResults.PulsePressure;
            executedManeuver.ManeuverResults.ManeuverStepResults.Add(deltaSingleSignals);

            // Calculate Valsalva results *************************
            var valsalvaManeuverResults = (ValsalvaManeuverResults)executedManeuver.ManeuverResults;
            // Divides the phase 2 minimum-row HR by the HR from the phase 4 minimum pass: 90 and
            // 60 give 1.5.
            valsalvaManeuverResults.ValsalvaRatio = heartRateAtEndOfPhase2 / heartRateAtEndOfPhase4;
            // The long.MaxValue sentinel for no recovery becomes TimeSpan.Zero. Otherwise units
            // become milliseconds, e.g. 45,000 units give 4,500 ms.
            valsalvaManeuverResults.PressureRecoveryTime = phaseTimes.PressureRecovery == long.MaxValue
                    ? TimeSpan.Zero
                    : new TimeSpan(0, 0, 0, 0, Convert.ToInt32(phaseTimes.PressureRecovery / 10));
        }

        return baselineMarkers;
    }

    /// <summary>
    /// Finds phase boundary indices in one SysReBAP window by short local searches and returns
    /// their X-axis times. Most searches keep moving while they find a better sample and stop a few
    /// samples after the last improvement, as set by checkForEquals. With no matching signal, every
    /// index stays 0 and all times are 0 apart from PressureRecovery.
    /// </summary>
    private static ValsalvaPhaseTimes GetTimeOfFourPhases(
        long beginTimeInTicks,
        long exhaleStopTime,
        long endTimeInTicks,
        List<Signal> signals,
        ESignalIdentifier signalIdentifier,
        double baselineAverageValue)
    {
        // Tolerance in samples. Depending on the loop, a search stops once it is this many
        // samples, or more than this many, past its last improvement.
        const int checkForEquals = 3;
        // Indices left at 0 map to the first X value, or to 0 when no signal was found.
        var phase1MaxIndex = 0;
        var startValsalvaIndex = 0;
        var indexMin2 = 0;
        var indexMax2Late = 0;
        var indexMin2Late = 0;
        var pressureRecoveryIndex = 0;
        var indexMaxRecoverySignal = 0;
        var indexMinRecoverySignal = 0;
        var xValues = new List<double>();
        // Set only when a sample within 3 of the baseline is found from the phase 3 minimum
        // onward. Otherwise PressureRecovery is reported as long.MaxValue.
        var signalDoResponseToValsalvaIsRecorded = false;

        // Check if the signals contains valid values for at least Milar.
        var validSignal = signals.FirstOrDefault(
            s => s.SignalIdentifier == signalIdentifier && s.LargeList.GetSourceValues(0, 10).Any()
        );

        // Without a matching signal all searches are skipped. xValues then stays empty, so
        // GetTimeValue returns 0 for every index.
        if (validSignal != null)
        {
            // values and xValues are read over the same time window and used side by side by
            // index. values must not be empty, because values[0] is read next.
            var values = validSignal.LargeList.GetSourceValuesAt(beginTimeInTicks, endTimeInTicks).Select(x => (double)x).ToList();
            xValues = validSignal.LargeList.XAxis.GetSourceValuesAt(beginTimeInTicks, endTimeInTicks).Select(x => (double)x).ToList();

            var minValue = values[0];   // Start with first value, just in case it is the minimum value of the Valsalva maneuver.
            var minValueIndex = 0;
            // Find near the beginning two subsequent points that are as low as was found earlier
            // (e.g. 2 mmHg lower hardly supports the hypothesis that it started lower).
            for (var i = 0; i < values.Count; i++)
            {
                // Walks forward while each sample is at or below the lowest so far, and stops at
                // the first rise. For example, 120, 118, 118, 121 stops at 121 with the minimum at
                // index 2.
                if (i - minValueIndex >= checkForEquals)
                    break;
                var value = values[i];
                if (value > minValue)
                    break;
                minValueIndex = i;
                minValue = value;
            }
            var phase1MaxValue = values[minValueIndex];
            phase1MaxIndex = minValueIndex;
            // Find near the minimum point two subsequent points that are equally high or higher that
            // was found earlier (e.g. 2 mmHg lower does not count).
            for (var i = minValueIndex; i < values.Count; i++)
            {
                // From that minimum, any sample equal or higher becomes the phase 1 maximum, and
                // up to three lower samples after it are tolerated. With a maximum at index 4, a
                // higher sample at index 8 is never read, because 8 - 4 > 3.
                if (i - phase1MaxIndex > checkForEquals)
                    break;
                var value = values[i];
                if (value < phase1MaxValue)
                    continue;
                phase1MaxIndex = i;   // Has to be equal than or higher to be overriden.
                phase1MaxValue = value;
            }

            var startValsalvaValue = values[phase1MaxIndex];
            startValsalvaIndex = phase1MaxIndex;
            // Search in between minimum and maximum point of the area of the two subsequent points that are
            // as high or lower than the maximum that was found already.
            for (var i = phase1MaxIndex; i >= 0; i--)
            {
                // Walks backward from the maximum, taking any sample at or below the lowest so far
                // and skipping up to two higher ones in a row. For 120, 118, 118, 121, 125
                // starting from index 4, the start ends at index 1.
                if (startValsalvaIndex - i >= checkForEquals)
                    break;
                var value = values[i];
                // Every point lower is a better solution.
                if (value <= startValsalvaValue)
                {
                    startValsalvaIndex = i;   // Has to be lower than or lower than to be overriden.
                    startValsalvaValue = value;
                }
            }

            var tempMin2 = values[phase1MaxIndex];
            indexMin2 = phase1MaxIndex;
            // Search after the maximum point for the two subsequent points that are as high or lower than
            // the one found earlier
            for (var i = phase1MaxIndex; i < values.Count; i++)
            {
                // The same kind of search runs forward from the phase 1 maximum for the phase 2
                // minimum: lower or equal samples are taken, and up to two higher samples in a row
                // are skipped.
                if (i - indexMin2 >= checkForEquals)
                    break;
                var value = values[i];
                // Every point that is lower will be a better solution.
                if (value <= tempMin2)
                {
                    indexMin2 = i; // Has to be lower than or lower than to be overriden.
                    tempMin2 = value;
                }
            }

            // 1 s (10,000 units) before and 6 s (60,000 units) after the end of exhalation bound
            // the search for the phase 3 minimum.
            var beforeExhaleStopTime = exhaleStopTime - TimeSpan.FromSeconds(1).Ticks / TicksPerTimeUnit;
            var afterExhaleStopTime = exhaleStopTime + TimeSpan.FromSeconds(6).Ticks / TicksPerTimeUnit;


            // Each bound maps to the last sample strictly before it. The range runs from the
            // before index up to, but not including, the after index.
            var beforeExhaleStopTimeIndex = xValues.FindLastIndex(i => i < beforeExhaleStopTime);
            var afterExhaleStopTimeIndex = xValues.FindLastIndex(i => i < afterExhaleStopTime);
            var signalRange = values.GetRange(beforeExhaleStopTimeIndex, afterExhaleStopTimeIndex - beforeExhaleStopTimeIndex);
            // IndexOf finds the first occurrence of the minimum, so ties resolve to the earliest
            // sample.
            indexMin2Late = beforeExhaleStopTimeIndex + signalRange.IndexOf(signalRange.Min());

            // Iterate forward for the two subsequent points that are as high or higher than the
            // one found earier
            var recoveryMaxValue = values[indexMin2Late];
            // The recovery maximum search starts at the phase 3 minimum, takes samples at or above
            // the best so far, and skips up to two lower samples in a row.
            indexMaxRecoverySignal = indexMin2Late;
            for (var i = indexMaxRecoverySignal; i < values.Count; i++)
            {
                if (i - indexMaxRecoverySignal >= checkForEquals)
                    break;
                var value = values[i];
                // Every point that has a higher (or equal) value is a better solution.
                if (value >= recoveryMaxValue)
                {
                    indexMaxRecoverySignal = i;
                    recoveryMaxValue = value;
                }
            }

            // A late phase 2 maximum exists only when the phase 3 minimum comes after the phase 2
            // minimum. It is the highest sample from indexMin2 up to, but not including,
            // indexMin2Late.
            if (indexMin2Late > indexMin2)
            {
                var range = values.GetRange(indexMin2, indexMin2Late - indexMin2);
                indexMax2Late = indexMin2 + range.IndexOf(range.Max());
            }
            else
            {
                // int.MinValue is turned into the long.MinValue sentinel when the result is built.
                indexMax2Late = int.MinValue;
            }

            // The start of the recovery point, where it starts closing in to the baseline value.
            pressureRecoveryIndex = indexMin2Late;
            // The starting sample fixes the direction, so the distance left to the baseline is
            // positive while still on the starting side and negative once past it.
            var startValueIsBelowBaseline = values[indexMin2Late] < baselineAverageValue;
            for (var i = indexMin2Late; i < values.Count; i++)   // First is more or less equal to baseline
            {
                // With a baseline of 120 and a start of 95, remaining is 120 minus the sample, so
                // the first sample of 117 or more stops the search. A start of 130 instead stops
                // at the first sample of 123 or less.
                var newBaselineRemaining = startValueIsBelowBaseline
                    ? baselineAverageValue - values[i]
                    : values[i] - baselineAverageValue;
                // Being within 3 in the signal's units counts as back at baseline, and overshoot
                // counts too.
                if (newBaselineRemaining > 3)
                    continue;

                pressureRecoveryIndex = i;
                signalDoResponseToValsalvaIsRecorded = true;
                break;
            }

            // Find the recovery to baseline value for presentation. But just below baseline is also correct.
            indexMinRecoverySignal = indexMaxRecoverySignal;
            // The phase 4 end search starts at the recovery maximum and fixes its own direction
            // against the baseline.
            startValueIsBelowBaseline = values[indexMaxRecoverySignal] < baselineAverageValue;
            var closestBaselineRemaining = double.MaxValue;
            for (var i = indexMaxRecoverySignal; i < values.Count; i++)   // First is more or less equal to baseline
            {
                // A new higher sample moves the phase 4 maximum and resets the end candidate to
                // that sample.
                if (values[i] > recoveryMaxValue)
                {
                    recoveryMaxValue = values[i];
                    indexMaxRecoverySignal = indexMinRecoverySignal = i;
                }
                var newBaselineRemaining = startValueIsBelowBaseline
                    ? baselineAverageValue - values[i]
                    : values[i] - baselineAverageValue;
                // The first sample within 3 of the baseline, or past it, ends the search as
                // Phase4End.
                if (newBaselineRemaining <= 3)
                {
                    indexMinRecoverySignal = i;
                    break;
                }

                // Without such a sample, the end is the closest approach seen. The closest
                // distance is not reset when a new maximum is found.
                if (newBaselineRemaining < closestBaselineRemaining)
                {
                    closestBaselineRemaining = newBaselineRemaining;
                    indexMinRecoverySignal = i;
                }
            }
        }

        // The positional order must match the constructor: start, phase 1 maximum, phase 2
        // minimum, late maximum, phase 3 minimum, phase 4 maximum, recovery duration, phase 4 end.
        // The recovery duration is the time of the recovery sample minus the time of the phase 3
        // minimum.
        return new ValsalvaPhaseTimes
            (
                GetTimeValue(xValues, startValsalvaIndex),
                GetTimeValue(xValues, phase1MaxIndex),
                GetTimeValue(xValues, indexMin2),
                (indexMax2Late != int.MinValue) ? GetTimeValue(xValues, indexMax2Late) : long.MinValue,
                GetTimeValue(xValues, indexMin2Late),
                GetTimeValue(xValues, indexMaxRecoverySignal),
                signalDoResponseToValsalvaIsRecorded ? GetTimeValue(xValues, pressureRecoveryIndex) - GetTimeValue(xValues, indexMin2Late) : long.MaxValue,   // max Pressure Recovery
                GetTimeValue(xValues, indexMinRecoverySignal)
                );
    }

    /// <summary>
    /// returns the time that is set on the given index.
    /// </summary>
    /// <param name="timeValues">The list in which the index is searched.</param>
    /// <param name="index">index in list</param>
    /// <returns></returns>
    private static long GetTimeValue(IReadOnlyList<double> timeValues, int index)
    {
        // Returns 0 when the list is null or the index is at or past its end, which is how an
        // empty window yields zero times. A negative index is not range-checked here, which is why
        // the int.MinValue sentinel is tested before calling.
        long xValue = 0;
        if (timeValues?.Count > index)
        {
            // Convert.ToInt64 rounds the double X value to the nearest whole number.
            xValue = Convert.ToInt64(timeValues[index]);
        }

        return xValue;
    }

    /// <summary>
    /// Largest of the given times. It keeps each window end no earlier than any of its candidates.
    /// </summary>
    private static long Max(params long[] values)
    {
        return values.Max();
    }
}
