/*
 * Computes heart rate and systolic, diastolic and mean blood pressure statistics for one maneuver
 * step, and averages those statistics across steps. Calculate checks that heart rate data exists,
 * then has GetValues fill four static arrays with the non-NaN samples between the step's time and
 * the next step's time, and reduces each array to average, max, min and SD. Those arrays are state
 * shared by every call, so Calculate reads whatever the most recent GetValues call stored.
 * CalculateSummaryResults takes a list of per-step results and writes the mean of each field into
 * one result object.
 */
using Jalmetor.NovaScope.Model.Algorithms;
using Jalmetor.NovaScope.Model.GAT.Results;
using Jalmetor.NovaScope.Model.LargeList;

namespace Jalmetor.NovaScope.Model.GAT.Calculations;

internal static class CalculateCommonMultipleValuesOfSignalResults
{
    internal static CommonMultipleValuesOfSignalManeuverStepResults Calculate(ExecutedManeuverStep executedManeuverStep, ExecutedManeuverStep nextExecutedManeuverStep, List<Signal> signals)
    {
        var commonMultipleValuesOfSignalManeuverStepResults = new CommonMultipleValuesOfSignalManeuverStepResults();
        // This is the gate for all further work. If the HR signal is absent, its LargeList is
        // null, or GetSourceValues(0, 10) yields nothing, the result is returned untouched, with
        // no Duration and no statistics.
        var hasHeartRateValues = signals.FirstOrDefault(x => x.SignalIdentifier == General.Enums.ESignalIdentifier.Hr)?.LargeList?.GetSourceValues(0, 10).Any() ?? false;
        if (hasHeartRateValues)
        {
            // This must run before the length checks below, because it replaces the static arrays
            // they read.
            GetValues(executedManeuverStep.TimeInTicks, nextExecutedManeuverStep.TimeInTicks, signals);

            var timeDiffInTicks = nextExecutedManeuverStep.TimeInTicks - executedManeuverStep.TimeInTicks;
            // The tick difference divided by 10 is used as milliseconds, with integer division
            // truncating. For example, a difference of 25,005 ticks gives 2,500 ms.
            // Convert.ToInt32 throws if the quotient exceeds the int range.
            commonMultipleValuesOfSignalManeuverStepResults.Duration = new TimeSpan(0, 0, 0, 0, Convert.ToInt32(timeDiffInTicks / 10));

            // Average, Max and Min throw on an empty sequence. This guard leaves the SBP fields at
            // their defaults when no non-NaN samples fell in the window.
            if (sbpValues.Length > 0)
            {
                commonMultipleValuesOfSignalManeuverStepResults.SBP.Average = sbpValues.Average();
                commonMultipleValuesOfSignalManeuverStepResults.SBP.Max = sbpValues.Max();
                commonMultipleValuesOfSignalManeuverStepResults.SBP.Min = sbpValues.Min();
                // CalcSd is passed the average just computed, so Average must be assigned before
                // this line.
                commonMultipleValuesOfSignalManeuverStepResults.SBP.SD = CalcSd.Calculate(sbpValues, commonMultipleValuesOfSignalManeuverStepResults.SBP.Average);
            }
            if (dbpValues.Length > 0)
            {
                commonMultipleValuesOfSignalManeuverStepResults.DBP.Average = dbpValues.Average();
                commonMultipleValuesOfSignalManeuverStepResults.DBP.Max = dbpValues.Max();
                commonMultipleValuesOfSignalManeuverStepResults.DBP.Min = dbpValues.Min();
                commonMultipleValuesOfSignalManeuverStepResults.DBP.SD = CalcSd.Calculate(dbpValues, commonMultipleValuesOfSignalManeuverStepResults.DBP.Average);
            }
            if (mapValues.Length > 0)
            {
                commonMultipleValuesOfSignalManeuverStepResults.MAP.Average = mapValues.Average();
                commonMultipleValuesOfSignalManeuverStepResults.MAP.Max = mapValues.Max();
                commonMultipleValuesOfSignalManeuverStepResults.MAP.Min = mapValues.Min();
                commonMultipleValuesOfSignalManeuverStepResults.MAP.SD = CalcSd.Calculate(mapValues, commonMultipleValuesOfSignalManeuverStepResults.MAP.Average);
            }
            // This check is still needed even though the gate passed. The gate sampled a fixed
            // range, while hrValues holds only the samples inside this step's time window.
            if (hrValues.Length > 0)
            {
                commonMultipleValuesOfSignalManeuverStepResults.HR.Average = hrValues.Average();
                commonMultipleValuesOfSignalManeuverStepResults.HR.Max = hrValues.Max();
                commonMultipleValuesOfSignalManeuverStepResults.HR.Min = hrValues.Min();
                commonMultipleValuesOfSignalManeuverStepResults.HR.SD = CalcSd.Calculate(hrValues, commonMultipleValuesOfSignalManeuverStepResults.HR.Average);
            }
        }

        return commonMultipleValuesOfSignalManeuverStepResults;
    }

    /// <summary>
    /// For each of the four signal identifiers, this takes the first matching signal and reads its
    /// samples between beginTime and endTime. It casts them to double and drops NaN, so 70, NaN, 72
    /// becomes [70, 72]. A missing signal or a null LargeList yields an empty array.
    /// </summary>
    private static void GetValues(long beginTime, long endTime, List<Signal> signals)
    {
        hrValues = signals.FirstOrDefault(x => x.SignalIdentifier == General.Enums.ESignalIdentifier.Hr)?.LargeList?.GetSourceValuesAt(beginTime, endTime).Select(x => (double)x).ToArray().Where(d => !double.IsNaN(d)).ToArray() ?? [];
        sbpValues = signals.FirstOrDefault(x => x.SignalIdentifier == General.Enums.ESignalIdentifier.SysReBAP)?.LargeList?.GetSourceValuesAt(beginTime, endTime).Select(x => (double)x).ToArray().Where(d => !double.IsNaN(d)).ToArray() ?? [];
        dbpValues = signals.FirstOrDefault(x => x.SignalIdentifier == General.Enums.ESignalIdentifier.DiaReBAP)?.LargeList?.GetSourceValuesAt(beginTime, endTime).Select(x => (double)x).ToArray().Where(d => !double.IsNaN(d)).ToArray() ?? [];
        mapValues = signals.FirstOrDefault(x => x.SignalIdentifier == General.Enums.ESignalIdentifier.MapReBAP)?.LargeList?.GetSourceValuesAt(beginTime, endTime).Select(x => (double)x).ToArray().Where(d => !double.IsNaN(d)).ToArray() ?? [];
    }

    /// <summary>
    /// Each field becomes the unweighted mean of that field across all steps. This includes Max,
    /// Min and SD, so step maxima of 80 and 90 give a summary Max of 85, not 90. Steps whose
    /// statistics were skipped still count, and they contribute whatever values they were left
    /// with.
    /// </summary>
    internal static void CalculateSummaryResults(CommonMultipleValuesOfSignalManeuverStepResults commonMultipleValuesOfSignalManeuverStepResults, List<CommonMultipleValuesOfSignalManeuverStepResults> allCommonMultipleValuesResults)
    {
        commonMultipleValuesOfSignalManeuverStepResults.HR.Average = allCommonMultipleValuesResults.Sum(y => y.HR.Average) / allCommonMultipleValuesResults.Count;
        commonMultipleValuesOfSignalManeuverStepResults.HR.SD = allCommonMultipleValuesResults.Sum(y => y.HR.SD) / allCommonMultipleValuesResults.Count;
        commonMultipleValuesOfSignalManeuverStepResults.HR.Max = allCommonMultipleValuesResults.Sum(y => y.HR.Max) / allCommonMultipleValuesResults.Count;
        commonMultipleValuesOfSignalManeuverStepResults.HR.Min = allCommonMultipleValuesResults.Sum(y => y.HR.Min) / allCommonMultipleValuesResults.Count;
        commonMultipleValuesOfSignalManeuverStepResults.SBP.Average = allCommonMultipleValuesResults.Sum(y => y.SBP.Average) / allCommonMultipleValuesResults.Count;
        commonMultipleValuesOfSignalManeuverStepResults.SBP.SD = allCommonMultipleValuesResults.Sum(y => y.SBP.SD) / allCommonMultipleValuesResults.Count;
        commonMultipleValuesOfSignalManeuverStepResults.SBP.Max = allCommonMultipleValuesResults.Sum(y => y.SBP.Max) / allCommonMultipleValuesResults.Count;
        commonMultipleValuesOfSignalManeuverStepResults.SBP.Min = allCommonMultipleValuesResults.Sum(y => y.SBP.Min) / allCommonMultipleValuesResults.Count;
        commonMultipleValuesOfSignalManeuverStepResults.MAP.Average = allCommonMultipleValuesResults.Sum(y => y.MAP.Average) / allCommonMultipleValuesResults.Count;
        commonMultipleValuesOfSignalManeuverStepResults.MAP.SD = allCommonMultipleValuesResults.Sum(y => y.MAP.SD) / allCommonMultipleValuesResults.Count;
        commonMultipleValuesOfSignalManeuverStepResults.MAP.Max = allCommonMultipleValuesResults.Sum(y => y.MAP.Max) / allCommonMultipleValuesResults.Count;
        commonMultipleValuesOfSignalManeuverStepResults.MAP.Min = allCommonMultipleValuesResults.Sum(y => y.MAP.Min) / allCommonMultipleValuesResults.Count;
        commonMultipleValuesOfSignalManeuverStepResults.DBP.Average = allCommonMultipleValuesResults.Sum(y => y.DBP.Average) / allCommonMultipleValuesResults.Count;
        commonMultipleValuesOfSignalManeuverStepResults.DBP.SD = allCommonMultipleValuesResults.Sum(y => y.DBP.SD) / allCommonMultipleValuesResults.Count;
        commonMultipleValuesOfSignalManeuverStepResults.DBP.Max = allCommonMultipleValuesResults.Sum(y => y.DBP.Max) / allCommonMultipleValuesResults.Count;
        commonMultipleValuesOfSignalManeuverStepResults.DBP.Min = allCommonMultipleValuesResults.Sum(y => y.DBP.Min) / allCommonMultipleValuesResults.Count;
    }

    /// <summary>
    /// These four arrays are written only by GetValues and read by Calculate. They start empty.
    /// </summary>
    private static double[] hrValues = [];
    private static double[] sbpValues = [];
    private static double[] dbpValues = [];
    private static double[] mapValues = [];
}
