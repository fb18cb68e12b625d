using System.Globalization;
using System.Windows.Controls;
using Jalmetor.NovaScope.Settings.LanguageStore;

namespace Jalmetor.NovaScope.ViewModel
{
    /// <summary>
    /// Accepts only a whole number within Min and Max, both inclusive. Empty text, decimal text and
    /// non-string input fail as not a whole number.
    /// </summary>
    public class DateTimeValidation : ValidationRule
    {
        /// <summary> Gets or sets the value of the min property ( this must be int value) </summary>
        public int Min { get; set; }

        /// <summary> Gets or sets the value of the max property ( this must be int value) </summary>
        public int Max { get; set; }

        /// <summary>
        /// Validation for int numbers
        /// </summary>
        public override ValidationResult Validate( object value, CultureInfo cultureInfo )
        {
            int intNumber;

            // value as string is null for non-string input, and TryParse then fails.
            if (!int.TryParse(value as string, out intNumber))
            {
                return new ValidationResult(false, LanguageStore.Instance.GetString("ValidationResult.Message.WholeNumberRequired"));
            }

            if (intNumber < Min || intNumber > Max)
            {
                return new ValidationResult(false, LanguageStore.Instance.GetFormattedString("ValidationResult.Message.NumberOutOfRange", Min, Max));
            }

            return new ValidationResult(true,null);
        }
    }
}
