/*
 * Holds per-measurement properties; each instance owns a PressureCalibrationResult made in the
 * constructor, and the copy constructor runs that constructor before CopyFrom.
 */
namespace Jalmetor.NovaScope.Model
{
    public class MeasurementProp
    {
        public MeasurementProp()
        {
            PressureCalibrationResult = new PressureCalibrationResult();
        }

        public MeasurementProp(MeasurementProp original) : this()
        {
            CopyFrom(original);
        }

        public PressureCalibrationResult PressureCalibrationResult { get; }

        public void CopyFrom(MeasurementProp original)
        {
        }
    }
}
