/*
 * Validates a bound value as a number between Min and Max and returns a localized message on
 * failure. The value is turned into text, a comma is read as the decimal separator when the text
 * has no dot, and the text is parsed with the invariant culture.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

using Jalmetor.NovaScope.Settings.LanguageStore;

namespace Jalmetor.NovaScope.ViewModel
{
	/// <summary>
	/// Custom validation class
	/// </summary>
	public class ValidateDouble : ValidationRule
	{
		public double Min { get; set; }
		public double Max { get; set; }
		public new string Name
		{
			// A set NameLanguageKey takes precedence over the plain name, so the message shows the
			// translated text.
			get => NameLanguageKey != null ? LanguageStore.Instance.GetString(NameLanguageKey!, null!) : name;
			set => name = value;
		}
		public string? NameLanguageKey { get; set; }

		private string name = string.Empty;

		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			if (value == null)
			{
				return new ValidationResult(false, $"{LanguageStore.Instance.GetFormattedString("Validation.PleaseEnterNumberFor", Name)}");
			}

			var valueString = value.ToString() ?? string.Empty;
			//: Change comma to point as decimal seperator
			if (valueString.Contains(".") == false)
			{
				// Example: "1,234" becomes "1.234" and parses as 1.234, not 1234.
				valueString = valueString.Replace(',', '.');
			}
			if (double.TryParse(valueString, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture, out var doubleValue) == false)
			{
				return new ValidationResult(false, $"{LanguageStore.Instance.GetFormattedString("Validation.PleaseEnterNumberFor", Name)}");
			}

			// Both bounds are inclusive; they default to 0, so when neither is set only 0 passes.
			if ((doubleValue < Min) || (doubleValue > Max))
			{
				return new ValidationResult(false, $"{LanguageStore.Instance.GetFormattedString("Validation.PleaseEnterValueBetween", new Object[] { Min, Max })}");
			}
			return new ValidationResult(true, null);
		}
	}
}
