using Jalmetor.NovaScope.Model.GAT.Results;

namespace Jalmetor.NovaScope.Model.GAT.Calculations
{
    /// <summary>
    /// This class contains calculations that need to be performed on data that is contained in - at minimum - two maneuver steps
    /// </summary>
    internal static class CalculateDeltaOfTwoStepsForMultipleValuesResults
    {
        /// <summary>
        /// This method calculates the delta of the average, minimum, maximum and standard deviation values of the signals SBP, DBP, MAP and HR.
        /// </summary>
        /// <param name="maneuverStepResults1">This parameter contains the results for SBP, DBP, MAP and HR of step 1 from which the results of step 2 are deducted.</param>
        /// <param name="maneuverStepResults2">This parameter contains the results for SBP, DBP, MAP and HR of step 2.</param>
        /// <returns>This method returns the results requested.</returns>
        internal static CommonMultipleValuesOfSignalManeuverStepResults Calculate(CommonMultipleValuesOfSignalManeuverStepResults maneuverStepResults1,
            CommonMultipleValuesOfSignalManeuverStepResults maneuverStepResults2)
        {
            // Each field is step 1 minus step 2, so a rise from step 2 to step 1 gives a positive
            // delta. For example, an SBP average of 130 against 120 gives 10. Swapping the
            // arguments flips every sign.
            CommonMultipleValuesOfSignalManeuverStepResults commonMultipleValuesOfSignalManeuverStepResultsTemp = new CommonMultipleValuesOfSignalManeuverStepResults
            {
                SBP =
                {
                    Average = maneuverStepResults1.SBP.Average - maneuverStepResults2.SBP.Average,
                    Max = maneuverStepResults1.SBP.Max - maneuverStepResults2.SBP.Max,
                    Min = maneuverStepResults1.SBP.Min - maneuverStepResults2.SBP.Min,
                    SD = maneuverStepResults1.SBP.SD - maneuverStepResults2.SBP.SD
                },
                DBP =
                {
                    Average = maneuverStepResults1.DBP.Average - maneuverStepResults2.DBP.Average,
                    Max = maneuverStepResults1.DBP.Max - maneuverStepResults2.DBP.Max,
                    Min = maneuverStepResults1.DBP.Min - maneuverStepResults2.DBP.Min,
                    SD = maneuverStepResults1.DBP.SD - maneuverStepResults2.DBP.SD
                },
                MAP =
                {
                    Average = maneuverStepResults1.MAP.Average - maneuverStepResults2.MAP.Average,
                    Max = maneuverStepResults1.MAP.Max - maneuverStepResults2.MAP.Max,
                    Min = maneuverStepResults1.MAP.Min - maneuverStepResults2.MAP.Min,
                    SD = maneuverStepResults1.MAP.SD - maneuverStepResults2.MAP.SD
                },
                HR =
                {
                    Average = maneuverStepResults1.HR.Average - maneuverStepResults2.HR.Average,
                    Max = maneuverStepResults1.HR.Max - maneuverStepResults2.HR.Max,
                    Min = maneuverStepResults1.HR.Min - maneuverStepResults2.HR.Min,
                    SD = maneuverStepResults1.HR.SD - maneuverStepResults2.HR.SD
                }
            };

            // A new object is returned on every call and neither input is modified.
            return commonMultipleValuesOfSignalManeuverStepResultsTemp;
        }

        /// <summary>
        /// This method calculates the delta of the minimum, maximum and standard deviation values of the signals SBP, DBP, MAP and HR to be averaged .
        /// </summary>
        /// <param name="maneuverStepResults1">This parameter contains the results for SBP, DBP, MAP and HR of step 1 from which the results of step 2 are deducted.</param>
        /// <param name="maneuverStepResults2">This parameter contains the results for SBP, DBP, MAP and HR of step 2.</param>
        /// <returns>This method returns the results requested.</returns>
        internal static CommonMultipleValuesOfSignalManeuverStepResults CalculateToAverage(CommonMultipleValuesOfSignalManeuverStepResults maneuverStepResults1,
            CommonMultipleValuesOfSignalManeuverStepResults maneuverStepResults2)
        {
            // This differs from Calculate: Max and Min of step 1 are measured against the average
            // of step 2, not against step 2's own Max and Min. For example, an SBP Max of 150
            // against a step 2 average of 120 gives 30.
            CommonMultipleValuesOfSignalManeuverStepResults commonMultipleValuesOfSignalManeuverStepResultsTemp = new CommonMultipleValuesOfSignalManeuverStepResults
            {
                SBP =
                {
                    Average = maneuverStepResults1.SBP.Average - maneuverStepResults2.SBP.Average,
                    Max = maneuverStepResults1.SBP.Max - maneuverStepResults2.SBP.Average,
                    Min = maneuverStepResults1.SBP.Min - maneuverStepResults2.SBP.Average,
                    SD = maneuverStepResults1.SBP.SD - maneuverStepResults2.SBP.SD
                },
                DBP =
                {
                    Average = maneuverStepResults1.DBP.Average - maneuverStepResults2.DBP.Average,
                    Max = maneuverStepResults1.DBP.Max - maneuverStepResults2.DBP.Average,
                    Min = maneuverStepResults1.DBP.Min - maneuverStepResults2.DBP.Average,
                    SD = maneuverStepResults1.DBP.SD - maneuverStepResults2.DBP.SD
                },
                MAP =
                {
                    Average = maneuverStepResults1.MAP.Average - maneuverStepResults2.MAP.Average,
                    Max = maneuverStepResults1.MAP.Max - maneuverStepResults2.MAP.Average,
                    Min = maneuverStepResults1.MAP.Min - maneuverStepResults2.MAP.Average,
                    SD = maneuverStepResults1.MAP.SD - maneuverStepResults2.MAP.SD
                },
                HR =
                {
                    Average = maneuverStepResults1.HR.Average - maneuverStepResults2.HR.Average,
                    Max = maneuverStepResults1.HR.Max - maneuverStepResults2.HR.Average,
                    Min = maneuverStepResults1.HR.Min - maneuverStepResults2.HR.Average,
                    SD = maneuverStepResults1.HR.SD - maneuverStepResults2.HR.SD
                }
            };

            // A new object is returned on every call and neither input is modified.
            return commonMultipleValuesOfSignalManeuverStepResultsTemp;
        }
    }
}
