namespace Jalmetor.NovaScope.HardwareInterface.ExpansionBoard
{
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using Jalmetor.NovaScope.General.Enums;

    /// <summary>
    /// Definition of a fan configuration.
    /// </summary>
    public class FanConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FanConfiguration"/> class.
        /// Default constructor for a FanConfiguration, serves no other purpose but is required for serialization.
        /// </summary>
        public FanConfiguration()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FanConfiguration"/> class.
        /// Used to set a complete fan configuration, packed data retrieved from the expansion board.
        /// </summary>
        /// <param name="collection">Packed fan configuration data.</param>
        public FanConfiguration(Collection<byte> collection)
        {
            // The collection needs at least 8 bytes, or indexing throws. Bytes 4-5 and 6-7 are
            // big-endian 16-bit gains scaled by 1000, so 0x07, 0xD0 gives 2000 / 1000 = 2.0. The
            // largest gain is 65.535.
            this.Mode = (EFanMode)collection[0];
            this.MaxPwm = collection[1];
            this.TemperatureSetPoint = collection[2];
            this.TemperatureMinimum = collection[3];
            this.ProportionalGain = (((collection[4] << 8) | collection[5]) / 1000.0);
            this.IntegralGain = (((collection[6] << 8) | collection[7]) / 1000.0);
        }

        /// <summary>
        /// Gets the default firmware fan configuration.
        /// </summary>
        public static FanConfiguration Default => new()
        {
            Mode = EFanMode.On,
            MaxPwm = 30,
            TemperatureSetPoint = 50,
            TemperatureMinimum = 25,
            ProportionalGain = 2,
            IntegralGain = 0.05
        };

        /// <summary>
        /// Gets or sets fan control mode.
        /// </summary>
        public EFanMode Mode { get; set; }

        /// <summary>
        /// Gets or sets maximum pwm.
        /// </summary>
        public int MaxPwm { get; set; }

        /// <summary>
        /// Gets or sets the board temperature set point[°C].
        /// </summary>
        public int TemperatureSetPoint { get; set; }

        /// <summary>
        /// Gets or sets minimum board temperature [°C].
        /// </summary>
        public int TemperatureMinimum { get; set; }

        /// <summary>
        /// Gets or sets proportional gain.
        /// </summary>
        public double ProportionalGain { get; set; }

        /// <summary>
        /// Gets or sets integral gain.
        /// </summary>
        public double IntegralGain { get; set; }

        /// <summary>
        /// Provides a string representation of the fan configuration.
        /// </summary>
        /// <returns>String representation of the fan configuration.</returns>
        public override string ToString()
        {
            string fan;
            switch (this.Mode)
            {
                case EFanMode.Auto:
                    fan = string.Format(
                        CultureInfo.CurrentCulture,
                        "fan max: {0}%, setPoint: {1}°C, minimum: {2}°C, gain_p: {3:0.000}, gain_i: {4:0.000}",
                        this.MaxPwm,
                        this.TemperatureSetPoint,
                        this.TemperatureMinimum,
                        this.ProportionalGain,
                        this.IntegralGain);
                    break;
                case EFanMode.On:
                    // In On mode only MaxPwm is shown.
                    fan = string.Format(CultureInfo.CurrentCulture, "fan pwm: {0}%", this.MaxPwm);
                    break;
                case EFanMode.Off:
                    fan = "fan disabled";
                    break;
                default:
                    fan = "invalid";
                    break;
            }

            return fan;
        }

        /// <summary>
        /// Determine whether two objects are considered equal.
        /// </summary>
        /// <param name="obj">test against object.</param>
        /// <returns>True when the objects are considered equal.</returns>
        public override bool Equals(object? obj)
        {
            if (obj is not FanConfiguration gain)
            {
                return false;
            }

            // The gain values are sent as 16 bit values scaled by 1000, so
            // we need to compare those scaled values.
            ushort fixedPointP1 = (ushort)(this.ProportionalGain * 1000.0);
            // The casts truncate. For example, 0.05 * 1000 is just above 50 and becomes 50, so
            // values that would round to the same wire value compare equal.
            ushort fixedPointP2 = (ushort)(gain.ProportionalGain * 1000.0);
            ushort fixedPointI1 = (ushort)(this.IntegralGain * 1000.0);
            ushort fixedPointI2 = (ushort)(gain.IntegralGain * 1000.0);

            // Gains are compared as their fixed-point wire form, while all other fields are
            // compared directly.
            return this.Mode == gain.Mode &&
                this.MaxPwm == gain.MaxPwm &&
                this.TemperatureSetPoint == gain.TemperatureSetPoint &&
                this.TemperatureMinimum == gain.TemperatureMinimum &&
                fixedPointP1 == fixedPointP2 &&
                fixedPointI1 == fixedPointI2;
        }

        /// <inheritdoc/>
        public override int GetHashCode() => HashCode.Combine(this.Mode, this.MaxPwm, this.TemperatureSetPoint, this.TemperatureMinimum, (ushort)(this.ProportionalGain * 1000.0), (ushort)(this.IntegralGain * 1000.0));
    }
}
