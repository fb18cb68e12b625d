using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.HardwareInterface.AnalogIO;
using System.Globalization;

namespace Jalmetor.NovaScope.ViewModel
{
    /// <summary>The result of a single analog output port (AO, ECG) or input port (AI) calibration</summary>
    public class AnalogIOCalibrationResult
    {
        /// <summary>
        /// Shown in place of any value whose calibration step has not yet run, so the UI never
        /// displays NaN.
        /// </summary>
        private const string EmptyValueString = "-";
        /// <summary>
        /// Three decimals; values are formatted with the invariant culture so the decimal separator
        /// is always a dot.
        /// </summary>
        private const string DoubleFormatString = "0.000";
        private readonly double targetVoltage;

        /// <summary>The description of the next calibration step</summary>
        public string NextStepDescription { get; set; } = string.Empty;

        /// <summary>The voltage currently still assumed by the port for an analog value of zero</summary>
        public double ZeroCalibrationValue { get; private set; } = double.NaN;

        /// <summary>The voltage currently still assumed by the port for a positive endpoint analog value</summary>
        public double PositiveCalibrationValue { get; private set; } = double.NaN;

        /// <summary>The voltage currently still assumed by the port for a negative endpoint analog value</summary>
        public double NegativeCalibrationValue { get; private set; } = double.NaN;

        /// <summary>Initializes a new instance of the <see cref="AnalogIOCalibrationResult"/> class</summary>
        /// <param name="isInputPort">A value indicating whether the result relates to an input port</param>
        /// <param name="analogPort">The analog port for which the result was obtained</param>
        /// <param name="targetVoltage">The desired absolute (positive or negative) target voltage of the port</param>
        /// <param name="maxZeroError">The maximum allowed zero error of the port</param>
        /// <param name="maxValueError">The maximum allowed error for the endpoints of the port</param>
        public AnalogIOCalibrationResult(bool isInputPort, IAnalogSignal analogPort, double targetVoltage, double maxZeroError, double maxValueError)
        {
            this.IsInputPort = isInputPort;
            this.Port = analogPort;
            this.targetVoltage = targetVoltage;
            this.MaxZeroError = maxZeroError;
            this.MaxValueError = maxValueError;
            // NaN marks "not measured yet"; the IsStepNExecuted and IsComplete properties depend
            // on this marker.
            this.ZeroError = double.NaN;
            this.PositiveEndpointError = double.NaN;
            this.NegativeEndpointError = double.NaN;
            // Steps are numbered 1 to 6, starting with the zero measurement.
            this.CalibrationStep = 1;
        }

        /// <summary>Gets the name of the port</summary>
        public string PortName => this.Port.Name;

        /// <summary>Gets a value indicating whether the result relates to an input port</summary>
        public bool IsInputPort { get; }

        /// <summary>Gets the analog port for which the result was obtained</summary>
        public IAnalogSignal Port { get; }

        /// <summary>Gets a value indicating whether the calibration is complete</summary>
        public bool IsComplete => !double.IsNaN(this.ZeroCalibrationValue) && !double.IsNaN(this.PositiveCalibrationValue) && !double.IsNaN(this.NegativeCalibrationValue) && !double.IsNaN(this.ZeroError) && !double.IsNaN(this.PositiveEndpointError) && !double.IsNaN(this.NegativeEndpointError);
        
        /// <summary>Gets the number of the last or next calibration step</summary>
        public int CalibrationStep { get; set; }

        /// <summary>Gets the gain that needs to be applied to the AI port or via a sensor calibration (SSC) for the passed on unit (typically mmHg or deg C) to be equal to the representation volt</summary>
        public double OptimalGain
        {
            get
            {
                // Stays 0 when the positive and negative readings are equal, which avoids a
                // division by zero.
                double result = 0;
                double measuredVoltageRange = this.PositiveCalibrationValue - this.NegativeCalibrationValue;
                // The target voltage is applied symmetrically, so the full span is twice it; a 10
                // V target gives a 20 V span.
                double actualVoltageRange = this.targetVoltage * 2;
                if (measuredVoltageRange != 0)
                {
                    // Input ports map measured span to expected span, outputs the inverse.
                    // Example: target 10 V, readings +10.1 and -9.9 give a span of 20.0 and a gain
                    // of 1.0 either way; readings +10.2 and -9.8 also give 1.0, since gain ignores
                    // the shift.
                    if (this.IsInputPort)
                    {
                        result = measuredVoltageRange / actualVoltageRange;
                    }
                    else
                    {
                        result = actualVoltageRange / measuredVoltageRange;
                    }
                }

                return result;
            }
        }

        /// <summary>Gets the offset that needs to be applied to the AI port or via a sensor calibration (SSC) for the passed on unit (typically mmHg or deg C) to be equal to the represented volt</summary>
        public double OptimalOffset
        {
            get
            {
                // Before step 3 the NaN readings make this NaN, which is why the string form waits
                // for step 3.
                double voltageRange = this.PositiveCalibrationValue - this.NegativeCalibrationValue;
                // Midpoint of the two endpoints. Example: +10.2 and -9.8 give a span of 20.0 and a
                // midpoint of 0.2.
                double originalZero = this.PositiveCalibrationValue - (voltageRange / 2);
                double result;
                if (this.IsInputPort)
                {
                    result = originalZero;
                }
                else
                {
                    // For outputs the offset cancels the step 1 zero reading after gain is
                    // applied. Example: gain 1.0 and a zero reading of 0.05 give -0.05.
                    result = -this.OptimalGain * this.ZeroCalibrationValue;
                }

                return result;
            }
        }

        /// <summary>Gets a value indicating whether the first step has been executed</summary>
        public bool IsStep1Executed => !double.IsNaN(this.ZeroCalibrationValue);

        /// <summary>Gets a value indicating whether the second step has been executed</summary>
        public bool IsStep2Executed => !double.IsNaN(this.PositiveCalibrationValue);

        /// <summary>Gets a value indicating whether the third step has been executed</summary>
        public bool IsStep3Executed => !double.IsNaN(this.NegativeCalibrationValue);

        /// <summary>Gets a value indicating whether the fourth step has been executed</summary>
        public bool IsStep4Executed => !double.IsNaN(this.ZeroError);

        /// <summary>Gets a value indicating whether the fifth step has been executed</summary>
        public bool IsStep5Executed => !double.IsNaN(this.PositiveEndpointError);

        /// <summary>Gets a value indicating whether the sixth step has been executed</summary>
        public bool IsStep6Executed => !double.IsNaN(this.NegativeEndpointError);

        /// <summary>Gets the last determined zero error of the port</summary>
        public double ZeroError { get; private set; }

        /// <summary>Gets the maximum allowed zero error of the port</summary>
        public double MaxZeroError { get; private set; }

        /// <summary>Gets the last determined positive endpoint error of the port</summary>
        public double PositiveEndpointError { get; private set; }

        /// <summary>Gets the last determined negative endpoint error of the port</summary>
        public double NegativeEndpointError { get; private set; }

        /// <summary>Gets the maximum allowed error that can occur on the endpoints of the port</summary>
        public double MaxValueError { get; private set; }

        /// <summary>Gets the zero calibration value as a string, or a dash until the first calibration step</summary>
        public string ZeroCalibrationValueString
        {
            get
            {
                if (this.IsStep1Executed)
                {
                    return this.ZeroCalibrationValue.ToString(DoubleFormatString, CultureInfo.InvariantCulture);
                }
                else
                {
                    return AnalogIOCalibrationResult.EmptyValueString;
                }
            }
        }

        /// <summary>Gets the positive calibration value as a string, or a dash until the second calibration step</summary>
        public string PositiveCalibrationValueString
        {
            get
            {
                if (this.IsStep2Executed)
                {
                    return this.PositiveCalibrationValue.ToString(DoubleFormatString, CultureInfo.InvariantCulture);
                }
                else
                {
                    return AnalogIOCalibrationResult.EmptyValueString;
                }
            }
        }

        /// <summary>Gets the negative calibration value as a string, or a dash until the third calibration step</summary>
        public string NegativeCalibrationValueString
        {
            get
            {
                if (this.IsStep3Executed)
                {
                    return this.NegativeCalibrationValue.ToString(DoubleFormatString, CultureInfo.InvariantCulture);
                }
                else
                {
                    return AnalogIOCalibrationResult.EmptyValueString;
                }
            }
        }

        /// <summary>Gets the zero error as a string (as milliVolt), or a dash until the fourth calibration step</summary>
        public string ZeroErrorString
        {
            get
            {
                if (this.IsStep4Executed)
                {
                    // Errors are stored in volts but shown in millivolts, so 0.0012 is displayed
                    // as "1.200".
                    return (1000 * this.ZeroError).ToString(DoubleFormatString, CultureInfo.InvariantCulture);
                }
                else
                {
                    return AnalogIOCalibrationResult.EmptyValueString;
                }
            }
        }

        /// <summary>Gets the positive endpoint error as a string (as milliVolt), or a dash until the fifth calibration step</summary>
        public string PositiveEndpointErrorString
        {
            get
            {
                if (this.IsStep5Executed)
                {
                    return (1000 * this.PositiveEndpointError).ToString(DoubleFormatString, CultureInfo.InvariantCulture);
                }
                else
                {
                    return AnalogIOCalibrationResult.EmptyValueString;
                }
            }
        }

        /// <summary>Gets the negative endpoint error as a string (as milliVolt), or a dash until the sixth calibration step</summary>
        public string NegativeEndpointErrorString
        {
            get
            {
                if (this.IsStep6Executed)
                {
                    return (1000 * this.NegativeEndpointError).ToString(DoubleFormatString, CultureInfo.InvariantCulture);
                }
                else
                {
                    return AnalogIOCalibrationResult.EmptyValueString;
                }
            }
        }

        /// <summary>Gets the gain that needs to be applied to the AI port or via a sensor calibration (SSC) for the passed on unit (typically mmHg or deg C) to be equal to the represented volt, as a string, or a dash until the third calibration step</summary>
        public string OptimalGainString
        {
            get
            {
                // Gain and offset need both endpoint readings, which are present once step 3 has
                // run.
                if (this.IsStep3Executed)
                {
                    return this.OptimalGain.ToString(DoubleFormatString, CultureInfo.InvariantCulture);
                }
                else
                {
                    return AnalogIOCalibrationResult.EmptyValueString;
                }
            }
        }

        /// <summary>Gets the offset that needs to be applied to the AI port or via a sensor calibration (SSC) for the passed on unit (typically mmHg or deg C) to be equal to the represented volt, as a string, or a dash until the third calibration step</summary>
        public string OptimalOffsetString
        {
            get
            {
                if (this.IsStep3Executed)
                {
                    return this.OptimalOffset.ToString(DoubleFormatString, CultureInfo.InvariantCulture);
                }
                else
                {
                    return AnalogIOCalibrationResult.EmptyValueString;
                }
            }
        }

        /// <summary>
        /// Resets every measurement to NaN and restarts at step 1, so the calibration can be
        /// repeated on the same port.
        /// </summary>
        public void Clear()
        {
            this.ZeroCalibrationValue = double.NaN;
            this.PositiveCalibrationValue = double.NaN;
            this.NegativeCalibrationValue = double.NaN;
            this.ZeroError = double.NaN;
            this.PositiveEndpointError = double.NaN;
            this.NegativeEndpointError = double.NaN;
            this.CalibrationStep = 1;
        }

        /// <summary>Adds the result of a calibration step, moving the state of the result forward</summary>
        /// <param name="value">The result value from that calibration step</param>
        public void AddResult(double value)
        {
            // Does not advance CalibrationStep; the caller must set the next step before adding
            // the next value.
            this.AddResult(value, this.CalibrationStep);
        }

        /// <summary>Adds the result of a calibration step</summary>
        /// <param name="value">The result value from the calibration step</param>
        /// <param name="step">The calibration step in which the value was determined</param>
        public void AddResult(double value, int step)
        {
            // The step is stored even when it lies outside 1 to 6; such a value changes no
            // measurement.
            this.CalibrationStep = step;
            // Re-adding an earlier step overwrites only that value; the later results remain.
            switch (this.CalibrationStep)
            {
                case 1:
                    this.ZeroCalibrationValue = value;
                    break;
                case 2:
                    this.PositiveCalibrationValue = value;
                    break;
                case 3:
                    this.NegativeCalibrationValue = value;
                    break;
                case 4:
                    this.ZeroError = value;
                    break;
                case 5:
                    this.PositiveEndpointError = value;
                    break;
                case 6:
                    this.NegativeEndpointError = value;
                    break;
            }
        }
    }
}
