/*
 * Converts one pressure value and its measurement site between a ModelFlowAPI.SPressure struct and
 * settable properties. The struct is kept, so ToStruct returns it with its other fields as last
 * read.
 */
namespace Jalmetor.Algorithms.ModelFlow
{
    internal class Pressure
    {
        private ModelFlowAPI.SPressure pressureStruct;

        public Pressure()
        {
        }

        internal Pressure(ModelFlowAPI.SPressure pressure)
          : this()
        {
            FromStruct(pressure);
        }

        public EPressureType PressureType { get; set; }
        public double Pressure_mmHg { get; set; }


        /// <summary>
        /// Codes 0 to 3 select Aorta, Brachial, Radial and Finger; any other value, such as 9,
        /// falls back to Finger.
        /// </summary>
        public static EPressureType IntToEPressureType(int pressureType)
        {
            switch (pressureType)
            {
                case 0:
                    return EPressureType.Aorta;

                case 1:
                    return EPressureType.Brachial;

                case 2:
                    return EPressureType.Radial;

                case 3:
                    return EPressureType.Finger;

                default:
                    return EPressureType.Finger;
            }
        }

        #region Internal conversion methods

        internal void FromStruct(ModelFlowAPI.SPressure pressure)
        {
            pressureStruct = pressure;

            PressureType = IntToEPressureType(pressureStruct.PressureType);
            Pressure_mmHg = pressureStruct.Pressure_mmHg;
        }

        internal ModelFlowAPI.SPressure ToStruct()
        {
            // Casts the enum to its underlying integer, so an out-of-range code read in goes back
            // out as the integer of Finger.
            pressureStruct.PressureType = (int)PressureType;
            pressureStruct.Pressure_mmHg = Pressure_mmHg;

            return pressureStruct;
        }

        #endregion
    }
}
