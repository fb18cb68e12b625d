/*
 * A WPF validation rule that accepts a bound value only when it parses as an IP address, and
 * otherwise fails with a localized error message.
 */
using System.Globalization;
using System.Net;
using System.Windows.Controls;
using Jalmetor.NovaScope.Settings.LanguageStore;

namespace Jalmetor.NovaScope.ViewModel
{
    public class IPAddressValidation : ValidationRule
    {
        /// <summary>
        /// Validation for ip address
        /// </summary>
        public override ValidationResult Validate( object value, CultureInfo cultureInfo )
        {
            IPAddress IpAddress;

            // A non-string value becomes null through the cast and fails the parse; both IPv4 and
            // IPv6 text pass.
            if( IPAddress.TryParse( value as string, out IpAddress ) )
            {
                return new ValidationResult( true, null );
            }

            return new ValidationResult( false, LanguageStore.Instance.GetString( "ValidationResult.Message.InvalidIPAddress" ) );
        }
    }
}
