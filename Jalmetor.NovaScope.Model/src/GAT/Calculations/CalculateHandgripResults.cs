using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Jalmetor.NovaScope.General.Enums.GAT;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model.GAT.Results;
using Jalmetor.NovaScope.Settings.LanguageStore;

namespace Jalmetor.NovaScope.Model.GAT.Calculations
{
	/// <summary>
	/// This class contains calculations for the HAND GRIP test
	/// </summary>
	internal static class CalculateHandgripResults
	{
		private static HandGripManeuverStepResults handGripManeuverStepResults;
		private static HandGripManeuverStepResults baseLineResult;

		/// <summary>
		/// This method calculates the results of the HAND GRIP test
		/// </summary>
		/// <param name="executedManeuver">This parameter contains the collection of signals associated with the HAND GRIP test</param>
		/// <param name="signals">This parameter contains the TimeStampsBase, RRi collection statistical data and the R peaks collection of signals associated with the HAND GRIP test</param>
		internal static void Calculate(ExecutedManeuver executedManeuver, List<Signal> signals)
		{
			int indexStepBaseline = CalculateBaselineIndex.Calculate(executedManeuver, "GAT.StepBaseline");
			// The field is reset on each call so that a baseline left over from a previous
			// maneuver is not used in this one.
			baseLineResult = null;

			foreach (ExecutedManeuverStep executedManeuverStep in executedManeuver.ExecutedManeuverSteps.Skip(indexStepBaseline))
			{
				switch (executedManeuverStep.StepType)
				{
					case EGATManeuverStepType.TimeControlled:
						// The label depends on whether any result row exists yet. Only the very
						// first row is labelled as baseline, and every later TimeControlled step
						// is labelled as post hand grip.
						string stepDescription = executedManeuver.ManeuverResults.ManeuverStepResults.Count == 0 ? LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.Baseline") : LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.PostHandGrip");
						// The following step passed here is taken at indexStepBaseline + 1. If the
						// current step is the last one, this indexer goes past the end of the
						// list.
						HandGripManeuverStepResults breatheNormally = CalculateBreatheNormallyStepResult(stepDescription, executedManeuverStep, executedManeuver.ExecutedManeuverSteps[indexStepBaseline + 1], signals);
                        executedManeuver.ManeuverResults.ManeuverStepResults.Add(breatheNormally);

						// The first TimeControlled step becomes the reference step.
						// Every later one produces a post minus baseline delta row.
						if (baseLineResult == null)
						{
							baseLineResult = breatheNormally;
						}
						else
						{
							executedManeuver.ManeuverResults.ManeuverStepResults.Add(new HandGripManeuverStepResults
							{
								Description = LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.DeltaTwoSignals", new object[]{ LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.Post"), baseLineResult.Description }),
								CommonMultipleValuesOfSignalManeuverStepResults = CalculateDeltaOfTwoStepsForMultipleValuesResults.Calculate(breatheNormally.CommonMultipleValuesOfSignalManeuverStepResults, baseLineResult.CommonMultipleValuesOfSignalManeuverStepResults)
							});
						}
						break;
					// The MaxGripForce step adds no delta row. Only its own statistics are
					// reported.
					case EGATManeuverStepType.MaxGripForce:
						string description = LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.MaxForce");
						executedManeuver.ManeuverResults.ManeuverStepResults.Add(CalculateBreatheNormallyStepResult(description, executedManeuverStep, executedManeuver.ExecutedManeuverSteps[indexStepBaseline + 1], signals));
						break;
					case EGATManeuverStepType.ControlledGripForce:
						// The step description includes ValueUsedForStepDescription, so each
						// ControlledGripForce step gets its own label. The averaging over tests later
						// matches on that label.
						string description1 = LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.HandGrip", new object[]{ executedManeuverStep.ValueUsedForStepDescription });
                        HandGripManeuverStepResults breatheNormally1 = CalculateBreatheNormallyStepResult(description1, executedManeuverStep, executedManeuver.ExecutedManeuverSteps[indexStepBaseline + 1], signals);
						executedManeuver.ManeuverResults.ManeuverStepResults.Add(breatheNormally1);

						// If no TimeControlled step came before this one, the step
						// result is still added, but the delta row is skipped and an error is
						// logged.
						if (baseLineResult != null)
						{
							executedManeuver.ManeuverResults.ManeuverStepResults.Add(new HandGripManeuverStepResults
							{
								Description = LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.DeltaTwoSignals", new object[]{ LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.HandGripOnly"), baseLineResult.Description }),
								CommonMultipleValuesOfSignalManeuverStepResults = CalculateDeltaOfTwoStepsForMultipleValuesResults.Calculate(breatheNormally1.CommonMultipleValuesOfSignalManeuverStepResults, baseLineResult.CommonMultipleValuesOfSignalManeuverStepResults)
							});
						}
						else
						{
							Logger.Error(CultureInfo.InvariantCulture, "Baseline step was not performed/recognized, delta result(s) are not calculated");
						}
						break;
				}

				// This must run for every step, including step types the switch does not handle,
				// or the next step lookup falls out of step with the loop.
				indexStepBaseline++;
			}
		}

		/// <summary>
		/// This method calculates the results of the steps that are in BreatheNormally maneuver step group
		/// </summary>
		/// <param name="description">This parameter contains the description that should be in result parameter StepDescription</param>
		/// <param name="executedManeuverStep">This parameter contains the executed BreatheNormally maneuver step for which results should be calculated</param>
		/// <param name="nextExecutedManeuverStep">This parameter contains the next executed maneuver step after the BreatheNormally maneuver step for which results should be calculated</param>
		/// <param name="signals">This parameter contains the RRi, R peaks and TimeStampsBase collections of signals of the ECG (TTR) device</param>
		/// <returns>This method returns the results requested</returns>
		private static HandGripManeuverStepResults CalculateBreatheNormallyStepResult(string description, ExecutedManeuverStep executedManeuverStep, ExecutedManeuverStep nextExecutedManeuverStep, List<Signal> signals)
		{
			// This static field is overwritten on every call and only ever holds the most recent
			// step result.
			handGripManeuverStepResults = new HandGripManeuverStepResults { Description = description };

			handGripManeuverStepResults.CommonMultipleValuesOfSignalManeuverStepResults = CalculateCommonMultipleValuesOfSignalResults.Calculate(executedManeuverStep, nextExecutedManeuverStep, signals);

			return handGripManeuverStepResults;
		}

		/// <summary>
		/// This method calculates the average results over all conditionally performed handgrip tests.
		/// </summary>
		/// <param name="allExecutedHandgripTests">This parameter contains all conditionally performed handgrip tests for HRV results should be calculated</param>
		/// <param name="allExecutedManeuvers">This parameter contains allExecutedManeuvers instance to be able to insert result over all in the list</param>
		internal static void CalculateAverageOverAllResults(List<ExecutedManeuver> allExecutedHandgripTests,
			AllExecutedManeuvers allExecutedManeuvers)
		{
			ExecutedManeuver executedManeuverHandgripTestAverageOverAll = new ExecutedManeuver
			{
				Name = EGATManeuver.HandGripTest,
				ManeuverResults = new HandGripManeuverResults()
			};

			// The list of rows and their order come from the first test only. Rows that exist only
			// in later tests are left out, and an empty list throws.
			foreach (ManeuverStepResults stepResult in allExecutedHandgripTests[0].ManeuverResults.ManeuverStepResults)
			{
				HandGripManeuverStepResults handGripAverageOverAllManeuverStepResults = new HandGripManeuverStepResults
				{
					Description = stepResult.Description
				};

				//Get all step results of all hand grip tests, the results with the same description are averaged below
				List<HandGripManeuverStepResults> allHandGripManeuverStepResults = allExecutedHandgripTests.SelectMany(y => y.ManeuverResults.ManeuverStepResults)
					.Cast<HandGripManeuverStepResults>()
					.ToList();

				// Rows are matched across tests by their Description text. If one test has two
				// rows with the same description, both go into the same average.
				CalculateCommonMultipleValuesOfSignalResults.CalculateSummaryResults(handGripAverageOverAllManeuverStepResults.CommonMultipleValuesOfSignalManeuverStepResults,
					allHandGripManeuverStepResults.FindAll(x => x.Description == stepResult.Description)
						.Select(y => y.CommonMultipleValuesOfSignalManeuverStepResults).ToList());

				executedManeuverHandgripTestAverageOverAll.ManeuverResults.ManeuverStepResults.Add(handGripAverageOverAllManeuverStepResults);
			}

			List<HRVResults> allHrvResults = allExecutedHandgripTests.Select(y => y.ManeuverResults.HRVResults).ToList();
			CalculateHrvResults.CalculateSummaryResults(executedManeuverHandgripTestAverageOverAll, allHrvResults);

			//Insert on first index to be sure it will be in front of all executed HAND GRIP test
			allExecutedManeuvers.ExecutedManeuvers.Insert(0, executedManeuverHandgripTestAverageOverAll);
		}
	}
}
