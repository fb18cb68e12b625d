using System.Runtime.Serialization;

namespace Jalmetor.NovaScope.ViewModel
{
    /// <summary>The result of a single Discrete input or output calibration</summary>
    [DataContract]
    public class BasicIOCalibrationResult
    {
        /// <summary>Gets or sets the description of the next calibration step</summary>
        [DataMember]
        public string NextStepDescription { get; set; } = string.Empty;

        /// <summary>Initializes a new instance of the <see cref="BasicIOCalibrationResult"/> class</summary>
        /// <param name="portName">The name of the digital port (AO, AI, ECG, EO, EI or PWV)</param>
        /// <param name="portNumber">The number of the digital port (AO, AI, ECG, EO, EI or PWV)</param>
        /// <param name="isInputPort">A value indicating whether the result relates to an input port</param>
        public BasicIOCalibrationResult(string portName, int portNumber, bool isInputPort)
        {
            this.PortName = portName;
            this.PortNumber = portNumber;
            this.IsInputPort = isInputPort;
            // NaN gain and offset make IsValid false until the calibration writes real values.
            this.IsCalibrated = false;
            this.CalibratedGain = double.NaN;
            this.CalibratedOffset = double.NaN;
        }

        /// <summary>Gets or sets the name of the port</summary>
        [DataMember]
        public string PortName { get; set; }

        /// <summary>Gets or sets the number of the digital port</summary>
        [DataMember]
        public int PortNumber { get; set; }

        /// <summary>Gets or sets a value indicating whether the result relates to an input port</summary>
        [DataMember]
        public bool IsInputPort { get; set; }

        /// <summary>Gets or sets a value indicating whether the calibration were executed</summary>
        [DataMember]
        public bool IsCalibrated { get; set; }

        /// <summary>Gets or sets a computed new Gain</summary>
        [DataMember]
        public double CalibratedGain { get; set; }

        /// <summary>Gets or sets a computed new Offset</summary>
        [DataMember]
        public double CalibratedOffset { get; set; }

        /// <summary>Gets or sets the zero (or default) calibration value</summary>
        [DataMember]
        public double ZeroCalibrationValue { get; set; }

        /// <summary>Gets or sets the positive calibration value</summary>
        [DataMember]
        public double PositiveCalibrationValue { get; set; }

        /// <summary>Gets or sets the negative calibration value</summary>
        [DataMember]
        public double NegativeCalibrationValue { get; set; }

        /// <summary>Gets or sets the number of the last or next calibration step</summary>
        [DataMember]
        public int CalibrationStep { get; set; }

        /// <summary>
        /// A gain of zero, a negative gain or NaN counts as invalid.
        /// </summary>
        public bool IsGainValid
        {
            get { return this.CalibratedGain > 0; }
        }

        public bool IsOffsetValid
        {
            get { return !double.IsNaN(this.CalibratedOffset); }
        }

        public bool IsValid
        {
            get { return this.IsGainValid && this.IsOffsetValid; }
        }
    }
}
