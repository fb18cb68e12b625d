/*
 * Decides whether a maneuver's second executed step is a baseline step by searching its
 * description, case-insensitively, for localized baseline text; it returns 1 if found and 0
 * otherwise, and callers skip that many leading steps.
 */
using System;
using Jalmetor.NovaScope.Settings.LanguageStore;

namespace Jalmetor.NovaScope.Model.GAT.Calculations
{
    public static class CalculateBaselineIndex
    {
        private const string DefaultBaselineIdentifier = "GAT.StepBaseline";
        private const string TiltTableBaselineIdentifier = "GAT.StepTiltTable";

        public static int Calculate(
            ExecutedManeuver executedManeuver,
            string baselineIdentifier = DefaultBaselineIdentifier)
        {
            var isValidBaseline = false;

            // With fewer than two steps there is no second step to test, so the result stays 0.
            if (executedManeuver.ExecutedManeuverSteps.Count > 1)
            {
                var searchText = LanguageStore.Instance.GetFormattedString(baselineIdentifier, string.Empty);

                // Tilt-table text is formatted with argument 1 instead of an empty string.
                if (baselineIdentifier == TiltTableBaselineIdentifier)
                    searchText = LanguageStore.Instance.GetFormattedString(baselineIdentifier, 1);

                isValidBaseline = executedManeuver.ExecutedManeuverSteps[1].Description.IndexOf(searchText,
                    StringComparison.OrdinalIgnoreCase) != -1;
            }

            return isValidBaseline ? 1 : 0;
        }
    }
}
