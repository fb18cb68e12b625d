using System;
using System.Globalization;

namespace Jalmetor.NovaScope.HardwareInterface.ExpansionBoard
{
    /// <summary>
    /// Structure representing a version number of the form v0.0.0.
    /// </summary>
    public struct EmbeddedVersion : IEquatable<EmbeddedVersion>
    {
        /// <summary>
        /// None version value used to indicate that no valid version has been received.
        /// </summary>
        public static readonly EmbeddedVersion None = new()
        {
            Major = 0,
            Minor = 0,
            Revision = 0
        };

        /// <summary>
        /// Gets Major version value.
        /// </summary>
        public byte Major { get; init; }

        /// <summary>
        /// Gets Minor version value.
        /// </summary>
        public byte Minor { get; init; }

        /// <summary>
        /// Gets Revision number value.
        /// </summary>
        public byte Revision { get; init; }

        /// <summary>
        /// Check if two operands are equal.
        /// </summary>
        /// <param name="first">First operand to compare.</param>
        /// <param name="second">Second operand to compare.</param>
        /// <returns>True if the operands are equal.</returns>
        public static bool operator ==(EmbeddedVersion first, EmbeddedVersion second) => first.Equals(second);

        /// <summary>
        /// Check if two operands are *not* equal.
        /// </summary>
        /// <param name="first">First operand to compare.</param>
        /// <param name="second">Second operand to compare.</param>
        /// <returns>True if the operands are *not* equal.</returns>
        public static bool operator !=(EmbeddedVersion first, EmbeddedVersion second) => !first.Equals(second);

        /// <inheritdoc/>
        public override bool Equals(object? obj)
        {
            // This uses the same three-field comparison as the typed Equals, so both overloads
            // agree.
            if (obj is not EmbeddedVersion ev)
            {
                return false;
            }

            return this.Major == ev.Major &&
                this.Minor == ev.Minor &&
                this.Revision == ev.Revision;
        }

        /// <inheritdoc/>
        public override int GetHashCode() => this.ToString().GetHashCode();

        /// <inheritdoc/>
        public override string ToString()
        {
            // The interpolated string is already built before Format runs, so the culture has no
            // effect. With three bytes the result is, for example, "v1.2.3".
            return string.Format(CultureInfo.InvariantCulture, $"v{this.Major}.{this.Minor}.{this.Revision}");
        }

        /// <inheritdoc/>
        public bool Equals(EmbeddedVersion other)
        {
            return this.Major == other.Major &&
                this.Minor == other.Minor &&
                this.Revision == other.Revision;
        }
    }
}
