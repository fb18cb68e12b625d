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
	/// This class contains calculations for the DRUG ADMINISTRATION test
	/// </summary>
	internal static class CalculateDrugAdministrationResults
	{
		/// <summary>
		/// This static field is overwritten on every call to CalculateBreatheNormallyStepResult and
		/// only ever holds the most recent step result.
		/// </summary>
		private static DrugAdministrationManeuverStepResults drugAdministrationManeuverStepResults;

		/// <summary>
		/// This method calculates the results of the DRUG ADMINISTRATION test
		/// </summary>
		/// <param name="executedManeuver">This parameter contains the collection of signals associated with the DRUG ADMINISTRATION test</param>
		/// <param name="signals">This parameter contains the TimeStampsBase, RRi collection statistical data and the R peaks collection of signals associated with the DRUG ADMINISTRATION test</param>
		internal static void Calculate(ExecutedManeuver executedManeuver, List<Signal> signals)
		{
			// The loop starts at the baseline step. indexStepBaseline is then advanced once per
			// step, so that index + 1 always points at the step following the current one.
			int indexStepBaseline = CalculateBaselineIndex.Calculate(executedManeuver, "GAT.StepBaseline");
			DrugAdministrationManeuverStepResults drugAdministrationsParent = null;
			// The first TimeControlled step becomes the reference step. Every later
			// one of these is labelled as a response and compared against it.
			bool findFirst = false;
			foreach (ExecutedManeuverStep executedManeuverStep in executedManeuver.ExecutedManeuverSteps.Skip(indexStepBaseline))
			{
				switch (executedManeuverStep.StepType)
				{
					case EGATManeuverStepType.TimeControlled:
						if (!findFirst)
						{
							// The following step passed here is taken at indexStepBaseline + 1. If
							// the current step is the last one, this indexer goes past the end of
							// the list.
							drugAdministrationsParent = CalculateBreatheNormallyStepResult(LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.Baseline"), executedManeuverStep, executedManeuver.ExecutedManeuverSteps[indexStepBaseline + 1], signals);
							executedManeuver.ManeuverResults.ManeuverStepResults.Add(drugAdministrationsParent);
							findFirst = true;
						}
						else
						{
							DrugAdministrationManeuverStepResults response = CalculateBreatheNormallyStepResult(LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.Response"), executedManeuverStep, executedManeuver.ExecutedManeuverSteps[indexStepBaseline + 1], signals);
							executedManeuver.ManeuverResults.ManeuverStepResults.Add(response);

							// drugAdministrationsParent is set in the same branch that sets
							// findFirst. It can only be null here if
							// CalculateBreatheNormallyStepResult returned null.
							if (drugAdministrationsParent != null)
							{
								// The delta is response minus baseline, so a positive value means
								// the response step is higher than the baseline.
								executedManeuver.ManeuverResults.ManeuverStepResults.Add(new DrugAdministrationManeuverStepResults
								{
									Description = LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.DeltaTwoSignals", new object[]{ response.Description, drugAdministrationsParent.Description }),
									CommonMultipleValuesOfSignalManeuverStepResults = CalculateDeltaOfTwoStepsForMultipleValuesResults.Calculate(response.CommonMultipleValuesOfSignalManeuverStepResults, drugAdministrationsParent.CommonMultipleValuesOfSignalManeuverStepResults)
								});
							}
							else
							{
								Logger.Error(CultureInfo.InvariantCulture, "Baseline step was not performed/recognized, delta result(s) are not calculated");
							}
						}

						break;
					case EGATManeuverStepType.DrugAdministration:
						// The step description includes ValueUsedForStepDescription, so each
						// administration step gets its own label. The averaging over tests later
						// matches on that label.
						DrugAdministrationManeuverStepResults response1 = CalculateBreatheNormallyStepResult(LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.Administration", new object[]{executedManeuverStep.ValueUsedForStepDescription}), executedManeuverStep, executedManeuver.ExecutedManeuverSteps[indexStepBaseline + 1], signals);
						executedManeuver.ManeuverResults.ManeuverStepResults.Add(response1);

						// If no TimeControlled step came before this one, the step
						// result is still added, but the delta row is skipped and an error is
						// logged.
						if (drugAdministrationsParent != null)
						{
							executedManeuver.ManeuverResults.ManeuverStepResults.Add(new DrugAdministrationManeuverStepResults
							{
								Description = LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.DeltaTwoSignals", new object[]{ LanguageStore.Instance.GetFormattedString("GATReport.ResultTable.AdministrationOnly"), drugAdministrationsParent.Description }),
								CommonMultipleValuesOfSignalManeuverStepResults = CalculateDeltaOfTwoStepsForMultipleValuesResults.Calculate(response1.CommonMultipleValuesOfSignalManeuverStepResults, drugAdministrationsParent.CommonMultipleValuesOfSignalManeuverStepResults)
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
		private static DrugAdministrationManeuverStepResults CalculateBreatheNormallyStepResult(string description, ExecutedManeuverStep executedManeuverStep, ExecutedManeuverStep nextExecutedManeuverStep, List<Signal> signals)
		{
			drugAdministrationManeuverStepResults = new DrugAdministrationManeuverStepResults
			{
				Description = description,
				CommonMultipleValuesOfSignalManeuverStepResults = CalculateCommonMultipleValuesOfSignalResults.Calculate(executedManeuverStep, nextExecutedManeuverStep, signals)
			};

			return drugAdministrationManeuverStepResults;
		}

		/// <summary>
		/// This method calculates the average results over all conditionally performed drug administration tests.
		/// </summary>
		/// <param name="allExecutedDrugAdministrationTests">This parameter contains all conditionally performed drug administration tests for HRV results should be calculated</param>
		/// <param name="allExecutedManeuvers">This parameter contains allExecutedManeuvers instance to be able to insert result over all in the list</param>
		internal static void CalculateAverageOverAllResults(List<ExecutedManeuver> allExecutedDrugAdministrationTests,
			AllExecutedManeuvers allExecutedManeuvers)
		{
			// This synthetic maneuver holds the averages over all drug administration tests and is
			// never computed from signals.
			ExecutedManeuver executedManeuverDrugAdministrationTestsAverageOverAll = new ExecutedManeuver
			{
				Name = EGATManeuver.DrugsAdministrationTest,
				ManeuverResults = new DrugAdministrationManeuverResults()
			};

			// The list of rows and their order come from the first test only. Rows that exist only
			// in later tests are left out, and an empty list throws.
			foreach (ManeuverStepResults stepResult in allExecutedDrugAdministrationTests[0].ManeuverResults.ManeuverStepResults)
			{
				DrugAdministrationManeuverStepResults drugAdministrationAverageOverAllManeuverStepResults = new DrugAdministrationManeuverStepResults
				{
					Description = stepResult.Description
				};

				//Get all step results of all drug administration tests, the results with the same description are averaged below
				List<DrugAdministrationManeuverStepResults> allBreatheAfterDrugAdministrationStepResults = allExecutedDrugAdministrationTests.SelectMany(y => y.ManeuverResults.ManeuverStepResults)
					.Cast<DrugAdministrationManeuverStepResults>()
					.ToList();

				// Rows are matched across tests by their Description text. If one test has two
				// rows with the same description, both go into the same average.
				CalculateCommonMultipleValuesOfSignalResults.CalculateSummaryResults(drugAdministrationAverageOverAllManeuverStepResults.CommonMultipleValuesOfSignalManeuverStepResults,
					allBreatheAfterDrugAdministrationStepResults.FindAll(x => x.Description == stepResult.Description)
						.Select(y => y.CommonMultipleValuesOfSignalManeuverStepResults).ToList());

				executedManeuverDrugAdministrationTestsAverageOverAll.ManeuverResults.ManeuverStepResults.Add(drugAdministrationAverageOverAllManeuverStepResults);
			}

			// HRV results from every test are averaged together into the summary maneuver.
			List<HRVResults> allHrvResults = allExecutedDrugAdministrationTests.Select(y => y.ManeuverResults.HRVResults).ToList();
			CalculateHrvResults.CalculateSummaryResults(executedManeuverDrugAdministrationTestsAverageOverAll, allHrvResults);

			//Insert on first index to be sure it will be in front of all executed DRUG ADMINISTRATION test
			allExecutedManeuvers.ExecutedManeuvers.Insert(0, executedManeuverDrugAdministrationTestsAverageOverAll);
		}
	}
}
