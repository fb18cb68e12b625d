namespace Jalmetor.NovaScope.HardwareInterface.ArmCuff
{
    using System.Globalization;

    /// <summary>
    /// The ArmCuffPressure class will contain all relevant information of the a arm cuff measurement. It represent all available parameters in mmHg/Beats/Minute.
    /// </summary>
    public class ArmCuffPressure
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ArmCuffPressure"/> class.
        /// </summary>
        public ArmCuffPressure()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ArmCuffPressure"/> class.
        /// </summary>
        /// <param name="original">Orginal object from which the parameters will be copy.</param>
        public ArmCuffPressure(ArmCuffPressure original)
        {
            this.SysInMmHg = original.SysInMmHg;
            this.DiaInMmHg = original.DiaInMmHg;
            this.MapInMmHg = original.MapInMmHg;
            this.HrBeatsPerMinute = original.HrBeatsPerMinute;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ArmCuffPressure"/> class.
        /// </summary>
        /// <param name="sys">SYS pressure.</param>
        /// <param name="dia">DIA pressure.</param>
        /// <param name="map">MAP pressure.</param>
        /// <param name="hr">HR</param>
        public ArmCuffPressure(int sys, int dia, int map, int hr)
        {
            this.SysInMmHg = sys;
            this.DiaInMmHg = dia;
            this.MapInMmHg = map;
            this.HrBeatsPerMinute = hr;
        }

        /// <summary>
        /// Gets or sets current systolic pressure in mmHg.
        /// </summary>
        public double SysInMmHg { get; set; }

        /// <summary>
        /// Gets or sets current diastolic pressure in mmHg.
        /// </summary>
        public double DiaInMmHg { get; set; }

        /// <summary>
        /// Gets or sets current Mean Arterial Pressure (MAP) in mmHg.
        /// </summary>
        public double MapInMmHg { get; set; }

        /// <summary>
        /// Gets or sets current heart rate in BPM.
        /// </summary>
        public double HrBeatsPerMinute { get; set; }

        /// <summary>
        /// Calculate the average value of a number of measurements.
        /// </summary>
        /// <param name="measurements">specified the measurements to use to make the average from</param>
        /// <returns>return an object where each parameter is the average of all measurements</returns>
        public static ArmCuffPressure Average(params ArmCuffPressure[] measurements)
        {
            // An empty argument list skips both loops and returns all zeros without dividing.
            var averagedMeasurement = new ArmCuffPressure();

            foreach (var measurement in measurements)
            {
                // Each value is divided by the count before summing. For example, sys values 120
                // and 130 give 60 + 65 = 125.
                averagedMeasurement.SysInMmHg += measurement.SysInMmHg / measurements.Length;
                averagedMeasurement.DiaInMmHg += measurement.DiaInMmHg / measurements.Length;
                averagedMeasurement.MapInMmHg += measurement.MapInMmHg / measurements.Length;
                averagedMeasurement.HrBeatsPerMinute += measurement.HrBeatsPerMinute / measurements.Length;
            }

            // A zero in any measurement is treated as missing and forces that field's average to
            // 0. For example, sys values 120 and 0 give 0, not 60.
            foreach (var measurement in measurements)
            {
                if (measurement.SysInMmHg == 0)
                {
                    averagedMeasurement.SysInMmHg = 0;
                }

                if (measurement.DiaInMmHg == 0)
                {
                    averagedMeasurement.DiaInMmHg = 0;
                }

                if (measurement.MapInMmHg == 0)
                {
                    averagedMeasurement.MapInMmHg = 0;
                }

                if (measurement.HrBeatsPerMinute == 0)
                {
                    averagedMeasurement.HrBeatsPerMinute = 0;
                }
            }

            return averagedMeasurement;
        }

        /// <summary>
        /// Gets a string that represents the object.
        /// </summary>
        /// <returns>A string representation of the object.</returns>
        public override string ToString()
        {
            // The current culture affects the decimal separator, so this text is meant for display
            // rather than parsing.
            return string.Format(CultureInfo.CurrentCulture, "SYS: {0} DIA: {1} MAP: {2} HR: {3}", this.SysInMmHg, this.DiaInMmHg, this.MapInMmHg, this.HrBeatsPerMinute);
        }
    }
}
