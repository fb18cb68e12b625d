using System;
using System.Globalization;

namespace Jalmetor.NovaScope.HardwareInterface.ExpansionBoard
{
    /// <summary>
    /// Structure representing a reference number of the form W000.000.
    /// </summary>
    public struct ReferenceNumber : IEquatable<ReferenceNumber>
    {
        /// <summary>
        /// Maximum valid major part length.
        /// </summary>
        public const int RefMajorSize = 4;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceNumber"/> struct.
        /// </summary>
        /// <param name="referenceNumber">Reference number to parse, of the form W000.000.</param>
        public ReferenceNumber(string referenceNumber) : this()
        {
            // Defaults are set before parsing so that any early return leaves an invalid, empty
            // result with ParseError explaining the failure.
            this.Major = string.Empty;
            this.Minor = 0;

            this.IsValid = false;
            this.ParseError = string.Empty;

            this.Parse(referenceNumber);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceNumber"/> struct.
        /// </summary>
        /// <param name="major">Initializing major part of reference number.</param>
        /// <param name="minor">Initializing minor part of reference number.</param>
        public ReferenceNumber(string major, long minor) : this()
        {
            // MajorNumber is set only as a side effect of Validate through ValidateMajor. Invalid
            // parts are kept as given, with IsValid false.
            this.Major = major;
            this.Minor = minor;

            this.ParseError = string.Empty;

            this.IsValid = this.Validate();
        }

        /// <summary>
        /// Gets a value indicating whether the reference number is a valid one.
        /// </summary>
        public bool IsValid { get; private set; }

        /// <summary>
        /// Gets a descriptive message describing why the reference number could not be parsed.
        /// </summary>
        public string ParseError { get; private set; }

        /// <summary>
        /// Gets major part of reference (the part before the '.').
        /// </summary>
        public string Major { get; private set; }

        /// <summary>
        /// Gets major number, this is the alphabetic character only ignored.
        /// </summary>
        public long MajorNumber { get; private set; }

        /// <summary>
        /// Gets minor number, the part after the '.'.
        /// </summary>
        public long Minor { get; private set; }

        /// <summary>
        /// Compares two ReferenceNumber objects for equality.
        /// </summary>
        /// <param name="first">First operand to compare.</param>
        /// <param name="second">Second operand to compare.</param>
        /// <returns>True if the operands are equal.</returns>
        public static bool operator ==(ReferenceNumber first, ReferenceNumber second) => first.Equals(second);

        /// <summary>
        /// Compares two ReferenceNumber objects for (in)equality.
        /// </summary>
        /// <param name="first">First operand to compare.</param>
        /// <param name="second">Second operand to compare.</param>
        /// <returns>True if the operands are not equal.</returns>
        public static bool operator !=(ReferenceNumber first, ReferenceNumber second) => !first.Equals(second);

        /// <summary>
        /// Tries to determine whether an object is equal to this ReferenceNumber object.
        /// </summary>
        /// <param name="obj">Operand to compare to.</param>
        /// <returns>True if the operands are equal.</returns>
        public override bool Equals(object? obj)
        {
            // This overload compares only Major and Minor. The typed Equals, used by == and !=,
            // also compares IsValid, ParseError and MajorNumber.
            if (obj is not ReferenceNumber)
            {
                return false;
            }

            ReferenceNumber re = (ReferenceNumber)obj;
            return this.Minor == re.Minor && this.Major == re.Major;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // Minor is padded to at least three digits, so ("W1", 7) prints "W1.007". Invalid
            // numbers get a " (invalid)" suffix.
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1:000}{2}", this.Major, this.Minor, this.IsValid ? string.Empty : " (invalid)");
        }

        /// <inheritdoc/>
        public override int GetHashCode() => this.ToString().GetHashCode();

        /// <summary>
        /// Parses a reference number, which has to be of the form
        ///     a letter followed by at most 3 digits, a '.' and a non-negative number below int.MaxValue.
        /// </summary>
        /// <param name="referenceNumber">Reference number to parse.</param>
        /// <remarks>
        /// Some examples of valid *major* values are: "W001", "W1".
        /// Some examples of invalid *major* values are: "", "123", "ABC", "BONZO", "D1234", "[new]".
        /// Some examples of valid *minor* values are: "0", "123456789".
        /// Some examples of invalid *minor* values are: "-1", "1-", "123456789012", "ABC", "BONZO", "[new]".
        /// </remarks>
        private void Parse(string referenceNumber)
        {
            // Exactly one '.' is required. "W1.2.3" splits into three parts and is rejected.
            string[] twoParts = referenceNumber.Split('.');
            if (twoParts.Length != 2)
            {
                this.ParseError = string.Format(CultureInfo.InvariantCulture, "Invalid reference number '{0}' given! (could not be split into major and minor parts)", referenceNumber);
                return;
            }

            // Major is stored before validation, so it remains set even when the major part is
            // rejected.
            this.Major = twoParts[0];
            if (!this.ValidateMajor())
            {
                this.ParseError = string.Format(CultureInfo.InvariantCulture, "Invalid reference number '{0}' given! (major part)", referenceNumber);
                return;
            }

            // long.TryParse accepts a sign and surrounding whitespace. "-1" parses here and is
            // then rejected by the range check.
            if (long.TryParse(twoParts[1], out long minor))
            {
                this.Minor = minor;
                if (!this.ValidateMinor())
                {
                    this.ParseError = string.Format(CultureInfo.InvariantCulture, "Invalid reference number '{0}' given! (minor part)", referenceNumber);
                    return;
                }
            }
            else
            {
                this.ParseError = string.Format(CultureInfo.InvariantCulture, "Invalid reference number '{0}' given! (minor part could not be parsed into an integer value)", referenceNumber);
                return;
            }

            // IsValid is only reached after both parts pass. Every failure path returns earlier
            // with ParseError set.
            this.IsValid = true;
        }

        private bool Validate() => this.ValidateMajor() && this.ValidateMinor();

        /// <summary>
        /// Valid minors run from 0 to int.MaxValue - 1.
        /// </summary>
        private bool ValidateMinor() => this.Minor >= 0 && this.Minor < int.MaxValue;

        private bool ValidateMajor()
        {
            // Max 4 characters, first is an alphabetic character and the rest reserved for some class defined number
            if (this.Major.Length > 0 && this.Major.Length <= RefMajorSize && char.IsLetter(this.Major[0]))
            {
                // The length check uses the untrimmed text, but the number is parsed from the
                // trimmed text after the letter. "W" alone leaves an empty string and fails. A
                // sign such as "W-1" is accepted.
                if (long.TryParse(this.Major.Trim().Substring(1), out long majorNumber))
                {
                    this.MajorNumber = majorNumber;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether this ReferenceNumber equals another ReferenceNumber.
        /// </summary>
        /// <param name="other">Another ReferenceNumber to compare to.</param>
        /// <returns>True if the reference numbers are equal.</returns>
        public bool Equals(ReferenceNumber other) => this.IsValid == other.IsValid && this.ParseError == other.ParseError && this.Major == other.Major && this.MajorNumber == other.MajorNumber && this.Minor == other.Minor;
    }
}
