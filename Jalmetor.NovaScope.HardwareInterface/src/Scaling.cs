namespace Jalmetor.NovaScope.HardwareInterface
{
    using System.Globalization;

    /// <summary>
    /// Class representing the scaling of signals.
    /// </summary>
    public class Scaling
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Scaling"/> class with default values.
        /// </summary>
        public Scaling()
        {
            // The defaults make every conversion an identity: ValueToBits(5) returns 5.
            this.Gain = 1.0;
            this.Offset = 0.0;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Scaling"/> class with the specified value.
        /// </summary>
        /// <param name="gain">Initializing scaling factor.</param>
        /// <param name="offset">Initializing offset value.</param>
        public Scaling(double gain, double offset)
        {
            this.Gain = gain;
            this.Offset = offset;
        }

        /// <summary>
        /// Gets or sets the scaling factor.
        /// </summary>
        public double Gain { get; set; }

        /// <summary>
        /// Gets or sets the zero level.
        /// </summary>
        public double Offset { get; set; }

        /// <summary>
        /// This is the inverse of ValueToBits. With gain 2 and offset 10, bits 20 give (20 - 10) /
        /// 2 = 5. A zero Gain yields Infinity or NaN rather than throwing.
        /// </summary>
        public double BitsToValue(double bits)
        {
            return (bits - this.Offset) / this.Gain;
        }

        /// <summary>
        /// With gain 2 and offset 10, value 5 gives 5 * 2 + 10 = 20 bits.
        /// </summary>
        public double ValueToBits(double value)
        {
            return (value * this.Gain) + this.Offset;
        }

        public double UnitsToVolts(double units)
        {
            return (units * this.Gain) + this.Offset;
        }

        public double VoltsToUnits(double volts)
        {
            return (volts - this.Offset) * this.Gain;
        }

        /// <summary>
        /// This divides by Gain, so a zero Gain yields Infinity or NaN rather than an exception.
        /// </summary>
        public double AdcToBits(double adc)
        {
            return (adc - this.Offset) / this.Gain;
        }

        public double BitsToDac(double bits)
        {
            return (bits * this.Gain) + this.Offset;
        }

        /// <summary>
        /// Gets a string that represents the object.
        /// </summary>
        /// <returns>A string representation of the object.</returns>
        public override string ToString()
        {
            // The invariant culture keeps the text identical on every machine, which matters
            // because GetHashCode hashes this string.
            return string.Format(CultureInfo.InvariantCulture, "gain: {0:0.0#######}; offset: {1:0.0#######}", this.Gain, this.Offset);
        }

        /// <summary>
        /// Test this object for equality can return if they are the same or not
        /// </summary>
        /// <param name="obj">agains which object is compared</param>
        /// <returns>true when the instances are the same, false when they are difference</returns>
        public override bool Equals(object? obj)
        {
            if (obj is not Scaling scaling)
            {
                return false;
            }

            // This uses exact double comparison, so values that differ only by rounding are
            // unequal.
            return ((this.Gain == scaling.Gain) &&
                (this.Offset == scaling.Offset));
        }

        public override int GetHashCode()
        {
            // The hash is built from the formatted text, so values that differ beyond the eighth
            // decimal share a hash.
            return this.ToString().GetHashCode();
        }
    }
}
