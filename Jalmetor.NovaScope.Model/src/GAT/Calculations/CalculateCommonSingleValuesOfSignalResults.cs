using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Model.GAT.Results;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalmetor.NovaScope.Model.GAT.Calculations;

/// <summary>
/// Provides methods to perform calculations and retrieve results related to standing up maneuvers in GAT (General Autonomic Test) or OH (Orthostatic Hypotension) analysis.
/// </summary>
internal static class CalculateCommonSingleValuesOfSignalResults
{
    /// <summary>
    /// These four arrays are shared by every call. GetValues overwrites all of them, so a caller
    /// must read the results before the next GetValues call, and concurrent calls would overwrite
    /// each other's values.
    /// </summary>
    private static double[] hrValues = [];

    private static double[] sbpValues = [];

    private static double[] dbpValues = [];

    private static double[] mapValues = [];

    /// <summary>
    /// Calculates the average signal results from the start of a maneuver up to the next executed maneuver step.
    /// </summary>
    /// <param name="startManeuverTime">The start time of the maneuver.</param>
    /// <param name="nextExecutedManeuverStep">The next executed maneuver step.</param>
    /// <param name="signals">The list of signals.</param>
    /// <returns>The calculated average signal results.</returns>
    internal static CommonSingleValuesOfSignalManeuverStepResults Calculate(
        long startManeuverTime,
        ExecutedManeuverStep nextExecutedManeuverStep,
        List<Signal> signals)
    {
        CommonSingleValuesOfSignalManeuverStepResults commonSingleValuesOfSignalManeuverStepResults = new();
        Signal? hr = signals.FirstOrDefault(x => x.SignalIdentifier == ESignalIdentifier.Hr);
        // Only the first 10 HR source values are probed. If HR is absent or empty, nothing is
        // computed and every result keeps its default value.
        if (hr != null
            && hr.LargeList != null
            && hr.LargeList.GetSourceValues(0, 10).Any() == true)
        {
            GetValues(startManeuverTime, nextExecutedManeuverStep.TimeInTicks, signals);
            long timeSpan = nextExecutedManeuverStep.TimeInTicks - startManeuverTime;
            // TimeInTicks is divided by 10 and passed as milliseconds, so one tick is 0.1 ms. For
            // example, 1800000 ticks become 180000 ms, which is three minutes. Convert.ToInt32
            // throws OverflowException beyond int.MaxValue ms, about 24.8 days, and a next step
            // earlier than the start gives a negative Duration.
            commonSingleValuesOfSignalManeuverStepResults.Duration = new TimeSpan(0, 0, 0, 0, Convert.ToInt32(timeSpan / 10));
            commonSingleValuesOfSignalManeuverStepResults.SBP = Average(sbpValues);
            commonSingleValuesOfSignalManeuverStepResults.DBP = Average(dbpValues);
            commonSingleValuesOfSignalManeuverStepResults.MAP = Average(mapValues);
            commonSingleValuesOfSignalManeuverStepResults.HR = Average(hrValues);
            // Zip pairs SBP and DBP sample by sample, and stops at the shorter array. A pair with a
            // NaN on either side gives NaN, which Average drops.
            commonSingleValuesOfSignalManeuverStepResults.PulsePressure = Average(sbpValues.Zip(dbpValues, (sbp, dbp) => sbp - dbp).ToArray());
        }
        return commonSingleValuesOfSignalManeuverStepResults;
    }

    /// <summary>
    /// Calculates the signal results for the entire stand-up period.
    /// </summary>
    /// <param name="executedManeuverStep">The executed maneuver step.</param>
    /// <param name="nextExecutedManeuverStep">The next executed maneuver step.</param>
    /// <param name="signals">The list of signals.</param>
    /// <returns>The calculated signal results for the entire stand-up period.</returns>
    internal static CommonSingleValuesOfSignalManeuverStepResults CalculateWholeStandUpPeriod(
        ExecutedManeuverStep executedManeuverStep,
        ExecutedManeuverStep nextExecutedManeuverStep,
        List<Signal> signals)
    {
        CommonSingleValuesOfSignalManeuverStepResults commonSingleValuesOfSignalManeuverStepResults = new();
        Signal? hr = signals.FirstOrDefault(x => x.SignalIdentifier == ESignalIdentifier.Hr);
        if (hr != null
            && hr.LargeList != null
            && hr.LargeList.GetSourceValues(0, 10).Any() == true)
        {
            GetValues(executedManeuverStep.TimeInTicks, nextExecutedManeuverStep.TimeInTicks, signals);
            long timeSpan = nextExecutedManeuverStep.TimeInTicks - executedManeuverStep.TimeInTicks;
            commonSingleValuesOfSignalManeuverStepResults.Duration = new TimeSpan(0, 0, 0, 0, Convert.ToInt32(timeSpan / 10));
            // For the stand-up period, pressures use the minimum while HR uses the maximum.
            // PulsePressure is not set here and keeps its default.
            commonSingleValuesOfSignalManeuverStepResults.SBP = Min(sbpValues);
            commonSingleValuesOfSignalManeuverStepResults.DBP = Min(dbpValues);
            commonSingleValuesOfSignalManeuverStepResults.MAP = Min(mapValues);
            commonSingleValuesOfSignalManeuverStepResults.HR = Max(hrValues);
        }
        return commonSingleValuesOfSignalManeuverStepResults;
    }

    /// <summary>
    /// Calculates the signal results for the three minutes stand-up period.
    /// </summary>
    /// <param name="executedManeuverStep">The executed maneuver step.</param>
    /// <param name="nextExecutedManeuverStep">The next executed maneuver step.</param>
    /// <param name="signals">The list of signals.</param>
    /// <returns>The calculated signal results for the three minutes stand-up period.</returns>
    internal static CommonSingleValuesOfSignalManeuverStepResults CalculateThreeMinutesStandUpPeriod(
        ExecutedManeuverStep executedManeuverStep,
        ExecutedManeuverStep nextExecutedManeuverStep,
        List<Signal> signals)
    {
        CommonSingleValuesOfSignalManeuverStepResults commonSingleValuesOfSignalManeuverStepResults = new();
        Signal? hr = signals.FirstOrDefault(x => x.SignalIdentifier == ESignalIdentifier.Hr);
        if (hr != null
            && hr.LargeList != null
            && hr.LargeList.GetSourceValues(0, 10).Any() == true)
        {
            // Values are always taken over the full 1800000 ticks (three minutes), even when the
            // next step starts earlier. Only Duration is clipped below.
            GetValues(executedManeuverStep.TimeInTicks, executedManeuverStep.TimeInTicks + 1800000, signals);
            long timeSpan = 1800000;
            // Duration is the shorter of three minutes and the gap to the next step.
            if (nextExecutedManeuverStep.TimeInTicks - executedManeuverStep.TimeInTicks < 1800000)
            {
                timeSpan = nextExecutedManeuverStep.TimeInTicks - executedManeuverStep.TimeInTicks;
            }
            commonSingleValuesOfSignalManeuverStepResults.Duration = new TimeSpan(0, 0, 0, 0, Convert.ToInt32(timeSpan / 10));
            commonSingleValuesOfSignalManeuverStepResults.SBP = Min(sbpValues);
            commonSingleValuesOfSignalManeuverStepResults.DBP = Min(dbpValues);
            commonSingleValuesOfSignalManeuverStepResults.MAP = Min(mapValues);
            commonSingleValuesOfSignalManeuverStepResults.HR = Max(hrValues);
        }
        return commonSingleValuesOfSignalManeuverStepResults;
    }

    /// <summary>
    /// Calculates the summary results based on the values of all common single values of signal maneuver steps.
    /// </summary>
    /// <param name="commonSingleValuesOfSignalManeuverStepResults">The common single values of signal maneuver step results.</param>
    /// <param name="allCommonSingleValuesOfSignalManeuverSteps">The list of all common single values of signal maneuver steps.</param>
    internal static void CalculateSummaryResults(
        CommonSingleValuesOfSignalManeuverStepResults commonSingleValuesOfSignalManeuverStepResults,
        List<CommonSingleValuesOfSignalManeuverStepResults> allCommonSingleValuesOfSignalManeuverSteps)
    {
        // The mean is taken over all steps. An empty list gives 0/0 = NaN, and any step holding
        // NaN makes that average NaN. Duration and PulsePressure of the target are left unchanged.
        commonSingleValuesOfSignalManeuverStepResults.HR = allCommonSingleValuesOfSignalManeuverSteps.Sum(y => y.HR) / allCommonSingleValuesOfSignalManeuverSteps.Count;
        commonSingleValuesOfSignalManeuverStepResults.DBP = allCommonSingleValuesOfSignalManeuverSteps.Sum(y => y.DBP) / allCommonSingleValuesOfSignalManeuverSteps.Count;
        commonSingleValuesOfSignalManeuverStepResults.MAP = allCommonSingleValuesOfSignalManeuverSteps.Sum(y => y.MAP) / allCommonSingleValuesOfSignalManeuverSteps.Count;
        commonSingleValuesOfSignalManeuverStepResults.SBP = allCommonSingleValuesOfSignalManeuverSteps.Sum(y => y.SBP) / allCommonSingleValuesOfSignalManeuverSteps.Count;
    }

    /// <summary>
    /// Calculates the common single values of a signal within a specified time range and returns the results as a CommonSingleValuesOfSignalManeuverStepResults object.
    /// </summary>
    /// <param name="beginTime">The start time of the signal calculation range.</param>
    /// <param name="endTime">The end time of the signal calculation range.</param>
    /// <param name="signals">The list of signals to include in the calculation.</param>
    /// <param name="invertHr">A boolean value indicating whether to invert the HR values.</param>
    /// <returns>A CommonSingleValuesOfSignalManeuverStepResults object containing the calculated results.</returns>
    internal static CommonSingleValuesOfSignalManeuverStepResults CalculateMax(
        long beginTime,
        long endTime,
        List<Signal> signals,
        bool invertHr = false)
    {
        CommonSingleValuesOfSignalManeuverStepResults commonSingleValuesOfSignalManeuverStepResults = new();
        Signal? hr = signals.FirstOrDefault(x => x.SignalIdentifier == ESignalIdentifier.Hr);
        if (hr != null
            && hr.LargeList != null
            && hr.LargeList.GetSourceValues(0, 10).Any() == true)
        {
            GetValues(beginTime, endTime, signals);
            long timeSpan = endTime - beginTime;
            commonSingleValuesOfSignalManeuverStepResults.Duration = new TimeSpan(0, 0, 0, 0, Convert.ToInt32(timeSpan / 10));
            commonSingleValuesOfSignalManeuverStepResults.SBP = Max(sbpValues);
            commonSingleValuesOfSignalManeuverStepResults.DBP = Max(dbpValues);
            commonSingleValuesOfSignalManeuverStepResults.MAP = Max(mapValues);
            // With invertHr, HR takes the opposite extreme from the pressures: the minimum here.
            commonSingleValuesOfSignalManeuverStepResults.HR = invertHr ? Min(hrValues) : Max(hrValues);
            commonSingleValuesOfSignalManeuverStepResults.PulsePressure = Max(sbpValues.Zip(dbpValues, (sbp, dbp) => sbp - dbp).ToArray());
        }
        return commonSingleValuesOfSignalManeuverStepResults;
    }

    /// <summary>
    /// Calculates the CommonSingleValuesOfSignalManeuverStepResults object based on the given signals, begin time, and end time.
    /// </summary>
    /// <param name="beginTime">The starting time.</param>
    /// <param name="endTime">The ending time.</param>
    /// <param name="signals">The list of signals.</param>
    /// <param name="invertHr">A boolean value indicating whether to invert the HR values.</param>
    /// <returns>The calculated CommonSingleValuesOfSignalManeuverStepResults object.</returns>
    internal static CommonSingleValuesOfSignalManeuverStepResults CalculateMin(
        long beginTime,
        long endTime,
        List<Signal> signals,
        bool invertHr = false)
    {
        CommonSingleValuesOfSignalManeuverStepResults commonSingleValuesOfSignalManeuverStepResults = new();
        Signal? hr = signals.FirstOrDefault(x => x.SignalIdentifier == ESignalIdentifier.Hr);
        if (hr != null
            && hr.LargeList != null
            && hr.LargeList.GetSourceValues(0, 10).Any() == true)
        {
            GetValues(beginTime, endTime, signals);
            long timeSpan = endTime - beginTime;
            commonSingleValuesOfSignalManeuverStepResults.Duration = new TimeSpan(0, 0, 0, 0, Convert.ToInt32(timeSpan / 10));
            commonSingleValuesOfSignalManeuverStepResults.SBP = Min(sbpValues);
            commonSingleValuesOfSignalManeuverStepResults.DBP = Min(dbpValues);
            commonSingleValuesOfSignalManeuverStepResults.MAP = Min(mapValues);
            // With invertHr, HR takes the maximum here while the pressures take the minimum.
            commonSingleValuesOfSignalManeuverStepResults.HR = invertHr ? Max(hrValues) : Min(hrValues);
            commonSingleValuesOfSignalManeuverStepResults.PulsePressure = Min(sbpValues.Zip(dbpValues, (sbp, dbp) => sbp - dbp).ToArray());
        }
        return commonSingleValuesOfSignalManeuverStepResults;
    }

    /// <summary>
    /// This must run before reading the arrays. All four use the same begin and end times, so the
    /// results describe one common window.
    /// </summary>
    private static void GetValues(long beginTime, long endTime, List<Signal> signals)
    {
        hrValues = SelectX(signals.FirstOrDefault(x => x.SignalIdentifier == ESignalIdentifier.Hr)?.LargeList?.GetSourceValuesAt(beginTime, endTime));
        sbpValues = SelectX(signals.FirstOrDefault(x => x.SignalIdentifier == ESignalIdentifier.SysReBAP)?.LargeList?.GetSourceValuesAt(beginTime, endTime));
        dbpValues = SelectX(signals.FirstOrDefault(x => x.SignalIdentifier == ESignalIdentifier.DiaReBAP)?.LargeList?.GetSourceValuesAt(beginTime, endTime));
        mapValues = SelectX(signals.FirstOrDefault(x => x.SignalIdentifier == ESignalIdentifier.MapReBAP)?.LargeList?.GetSourceValuesAt(beginTime, endTime));
    }

    /// <summary>
    /// Null or empty input gives an empty array. Each element is cast to double, which throws
    /// InvalidCastException if a boxed value is not a double. NaN samples are kept, so the signals
    /// stay aligned sample by sample; Min, Max and Average drop them.
    /// </summary>
    private static double[] SelectX(IEnumerable<object>? sourceValues)
    {
        double[] result = [];
        // Count() enumerates the source once, and ToArray enumerates it again.
        if (sourceValues != null && sourceValues.Count() > 0)
        {
            result = sourceValues.ToArray()
                                 .Select(x => (double)x)
                                 .ToArray();
        }
        return result;
    }

    /// <summary>
    /// Returns NaN for an empty array instead of letting Max throw InvalidOperationException.
    /// </summary>
    private static double Max(double[] sourceValues)
    {
        double result = double.NaN;
        sourceValues = sourceValues.Where(d => double.IsNaN(d) == false).ToArray();
        if (sourceValues.Length > 0)
        {
            result = sourceValues.Max();
        }
        return result;
    }

    /// <summary>
    /// Returns NaN for an empty array instead of letting Min throw InvalidOperationException.
    /// </summary>
    private static double Min(double[] sourceValues)
    {
        double result = double.NaN;
        sourceValues = sourceValues.Where(d => double.IsNaN(d) == false).ToArray();
        if (sourceValues.Length > 0)
        {
            result = sourceValues.Min();
        }
        return result;
    }

    /// <summary>
    /// Returns NaN for an empty array instead of letting Average throw InvalidOperationException.
    /// </summary>
    private static double Average(double[] sourceValues)
    {
        double result = double.NaN;
        sourceValues = sourceValues.Where(d => double.IsNaN(d) == false).ToArray();
        if (sourceValues.Length > 0)
        {
            result = sourceValues.Average();
        }
        return result;
    }
}
