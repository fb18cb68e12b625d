using Jalmetor.NovaScope.Model.GAT.Results;

namespace Jalmetor.NovaScope.Model.GAT.Calculations
{
	/// <summary>
	/// This class contains calculations that need to be performed on single value data that is contained in - at minimum - two maneuver steps
	/// </summary>
	internal static class CalculateDeltaOfTwoStepsForSingleValuesResults
	{
		/// <summary>
		/// This method calculates the delta of the average values of the signals SBP, DBP, MAP and HR.
		/// </summary>
		/// <param name="commonSingleValuesOfSignalManeuverStepResults1">This parameter contains the results for SBP, DBP, MAP and HR of step 1 from which the results of step 2 are deducted.</param>
		/// <param name="commonSingleValuesOfSignalManeuverStepResults2">This parameter contains the results for SBP, DBP, MAP and HR of step 2.</param>
		/// <returns>This method returns the results requested.</returns>
		internal static CommonSingleValuesOfSignalManeuverStepResults Calculate(CommonSingleValuesOfSignalManeuverStepResults commonSingleValuesOfSignalManeuverStepResults1,
			CommonSingleValuesOfSignalManeuverStepResults commonSingleValuesOfSignalManeuverStepResults2)
		{
				// Each signal is step 1 minus step 2, and PulsePressure is included too, unlike
				// the multiple value version. For example, an HR of 80 against 72 gives 8.
				CommonSingleValuesOfSignalManeuverStepResults commonSingleValuesOfSignalManeuverStepResultsTemp = new CommonSingleValuesOfSignalManeuverStepResults
				{
					SBP = commonSingleValuesOfSignalManeuverStepResults1.SBP - commonSingleValuesOfSignalManeuverStepResults2.SBP,
					DBP = commonSingleValuesOfSignalManeuverStepResults1.DBP - commonSingleValuesOfSignalManeuverStepResults2.DBP,
					MAP = commonSingleValuesOfSignalManeuverStepResults1.MAP - commonSingleValuesOfSignalManeuverStepResults2.MAP,
					HR = commonSingleValuesOfSignalManeuverStepResults1.HR - commonSingleValuesOfSignalManeuverStepResults2.HR,
					PulsePressure = commonSingleValuesOfSignalManeuverStepResults1.PulsePressure - commonSingleValuesOfSignalManeuverStepResults2.PulsePressure
				};

				// A new object is returned on every call and neither input is modified.
				return commonSingleValuesOfSignalManeuverStepResultsTemp;
		}

		/// <summary>
		/// This method calculates the TILT TABLE delta of the maximum, minimum values of the signals SBP, DBP, MAP and HR with the baseline values.
		/// </summary>
		/// <param name="commonMultipleValuesOfSignalManeuverStepResultsCurrentStep">This parameter contains the multiple result without range for SBP, DBP, MAP and HR of current step to be subtracted.</param>
		/// <param name="commonSingleValuesOfSignalManeuverStepResultsPreviousStep">This parameter contains the average result of the baseline to be subtracted.</param>
		/// <returns>This method returns the results requested.</returns>
		internal static CommonSingleValuesOfSignalManeuverStepResults CalculateDeltaForTiltTableStep(CommonMultipleValuesOfSignalManeuverStepResults commonMultipleValuesOfSignalManeuverStepResultsCurrentStep,
			CommonSingleValuesOfSignalManeuverStepResults commonSingleValuesOfSignalManeuverStepResultsPreviousStep)
		{
			// PulsePressure is never assigned here, so it keeps whatever default the constructor
			// gives it.
			CommonSingleValuesOfSignalManeuverStepResults commonSingleValuesOfSignalManeuverStepResultsDeltaTiltTable = new CommonSingleValuesOfSignalManeuverStepResults();

			// The result is the larger absolute distance of the step's Max or Min from the
			// baseline value, so the sign of the change is lost. For example, a baseline of 120
			// with Max 135 and Min 100 gives max(15, 20) = 20.
			double maxAbs = System.Math.Abs(commonMultipleValuesOfSignalManeuverStepResultsCurrentStep.SBP.Max - commonSingleValuesOfSignalManeuverStepResultsPreviousStep.SBP);
			double minAbs = System.Math.Abs(commonMultipleValuesOfSignalManeuverStepResultsCurrentStep.SBP.Min - commonSingleValuesOfSignalManeuverStepResultsPreviousStep.SBP);
			// Because the value comes from Math.Abs, it is never negative. A drop below the
			// baseline and a rise above it of the same size give the same result.
			commonSingleValuesOfSignalManeuverStepResultsDeltaTiltTable.SBP = System.Math.Max(maxAbs, minAbs);

			maxAbs = System.Math.Abs(commonMultipleValuesOfSignalManeuverStepResultsCurrentStep.DBP.Max - commonSingleValuesOfSignalManeuverStepResultsPreviousStep.DBP);
			minAbs = System.Math.Abs(commonMultipleValuesOfSignalManeuverStepResultsCurrentStep.DBP.Min - commonSingleValuesOfSignalManeuverStepResultsPreviousStep.DBP);
			commonSingleValuesOfSignalManeuverStepResultsDeltaTiltTable.DBP = System.Math.Max(maxAbs, minAbs);

			maxAbs = System.Math.Abs(commonMultipleValuesOfSignalManeuverStepResultsCurrentStep.MAP.Max - commonSingleValuesOfSignalManeuverStepResultsPreviousStep.MAP);
			minAbs = System.Math.Abs(commonMultipleValuesOfSignalManeuverStepResultsCurrentStep.MAP.Min - commonSingleValuesOfSignalManeuverStepResultsPreviousStep.MAP);
			commonSingleValuesOfSignalManeuverStepResultsDeltaTiltTable.MAP = System.Math.Max(maxAbs, minAbs);
			
			maxAbs = System.Math.Abs(commonMultipleValuesOfSignalManeuverStepResultsCurrentStep.HR.Max - commonSingleValuesOfSignalManeuverStepResultsPreviousStep.HR);
			minAbs = System.Math.Abs(commonMultipleValuesOfSignalManeuverStepResultsCurrentStep.HR.Min - commonSingleValuesOfSignalManeuverStepResultsPreviousStep.HR);
			commonSingleValuesOfSignalManeuverStepResultsDeltaTiltTable.HR = System.Math.Max(maxAbs, minAbs);

			return commonSingleValuesOfSignalManeuverStepResultsDeltaTiltTable;
		}
	}
}
