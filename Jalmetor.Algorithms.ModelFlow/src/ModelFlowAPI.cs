using System;
using System.Runtime.InteropServices;
// ReSharper disable InconsistentNaming

namespace Jalmetor.Algorithms.ModelFlow
{
    /// <summary>
    /// The 200Hz Modelflow waveform algorithm in the form of a .Net wrapper around the native ModelFlow_C.dll library.
    /// You can use this class to acquire the full waveform analysis and parameter estimation contained in ModelFlow.
    /// This means that you will have to supply this class with pressure samples, as well as patient data and
    /// flow and pressure calibration values.
    /// </summary>
    public sealed class ModelFlowAPI
    {
        /// <summary>
        /// The 200Hz ModelFlow DLL always acts in terms of 200Hz
        /// </summary>
        private const double ModelSampleRate_Hz = 200;

        #region Resampling-related

        /// <summary>
        /// Used to resample the input pressure signal to 200Hz, if needed
        /// </summary>
        private readonly ResamplerDouble inputResampler;

        /// <summary>
        /// Used to resample the model output signals (pressures, flow) back to the input sample rate, if needed
        /// </summary>
        private readonly ResamplerSModelFlowOutputs outputResampler;

        /// <summary>
        /// If the input sample rate differs from 200Hz
        /// </summary>
        private bool needResampling;

        /// <summary>
        /// Internal variable used to count samples, if needed
        /// </summary>
        private int currentDelay;

        #endregion

        /// <summary>
        /// Creates a new instance of the ModelFlowAPI object at 200 Hz
        /// </summary>
        public ModelFlowAPI()
            : this(ModelSampleRate_Hz)
        {
            // Runs after the chained constructor, so the first access to Inputs here resolves the
            // DLL and maps the native inputs; on an instance built through the other constructor
            // these slots keep whatever the native structure holds.
            if (Inputs != null)
            {
                CalibratePressureCalSetReadSlot = 1;
                CalibratePressureCalSetWriteSlot = 1;
                CalibratePressureCalResetSlot = 0;
            }
        }

        /// <summary>
        /// Creates a new instance of the ModelFlowAPI object.
        /// </summary>
        /// <param name="sampleRate_Hz">
        /// Sample rate used as input as well as output
        /// </param>
        public ModelFlowAPI(double sampleRate_Hz)
        {
            // The same rate is used for input and output, so a caller always gets one output per
            // input sample once the delay has passed.
            SampleRate_Hz = sampleRate_Hz;

            // An exact floating-point comparison; any rate other than exactly 200 sends every
            // sample through both resamplers.
            this.needResampling = sampleRate_Hz != ModelSampleRate_Hz;

            // Example: at 1000 Hz, 1000/200 = 5 input samples per model sample, so SampleDelay = 5
            // - 1 = 4; at 100 Hz, 200 % 100 == 0 gives no delay; at 150 Hz, 200 % 150 = 50 gives a
            // delay of 1.
            if (sampleRate_Hz > ModelSampleRate_Hz)
            {
                // If input SR is greater than 200Hz, it is not possible to output at the desired rate. Delay the
                // output by the number of input samples per 200Hz sample, minus one
                this.SampleDelay = (int)Math.Ceiling(sampleRate_Hz / ModelSampleRate_Hz) - 1;
            }
            else
            {
                // Input is less than or equal to 200Hz. If the input rate is in fact 200Hz, no delay is needed. If
                // it is less, then every output sample needs to be filled with a duplicate of the previous 200Hz
                // sample, which intruduces a delay.
                this.SampleDelay = (ModelSampleRate_Hz % sampleRate_Hz) == 0 ? 0 : 1;
            }

            // Both resamplers are always built, even at 200 Hz, where they are never fed.
            this.inputResampler = new ResamplerDouble(sampleRate_Hz, ModelSampleRate_Hz);
            this.outputResampler = new ResamplerSModelFlowOutputs(ModelSampleRate_Hz, sampleRate_Hz);
        }

        /// <summary>
        /// This property contains the sample rate in Hz
        /// </summary>
        public double SampleRate_Hz { get; private set; }

        /// <summary>
        /// This property contains the delay in samples added by <see cref="CalcModelFlow"/>. The delay is either
        /// zero or otherwise you will find pressures and flows in the 'n+SampleDelay' sample.
        /// </summary>
        public double SampleDelay { get; private set; }

        /// <summary>
        /// Version
        /// </summary>
        public Version Version
        {
            get
            {
                // The version is cached; the first call also settles dllPresent, which stays 0 or
                // 1 afterwards.
                if (this.version != null)
                    return version;

                // Once the DLL is known to be absent, an all-zero Version is returned without
                // another native call.
                if (dllPresent == 0)
                {
                    this.version = new Version();
                    return version;
                }

                try
                {
                    SVersion ver = NativeMethods.finGetVersion();
                    this.version = new Version(ver.Major, ver.Minor, ver.Build, ver.Beta);

                    dllPresent = version.Major + version.Minor + version.Revision + version.Build == 0 ? 0 : 1;

                }
                catch (DllNotFoundException)
                {
                    dllPresent = 0;
                    this.version = new Version();
                }

                return version;
            }
        }

        /// <summary>
        /// This property contains the age, gender, weight and length values of the patient
        /// </summary>
        public Patient PatientData
        {
            get
            {
                // Returns a default Patient when the DLL is absent; the setter and the other
                // calibration properties instead dereference a null Inputs and throw.
                return Inputs != null ? Inputs.Patient : new Patient();
            }

            set
            {
                // Only the managed copy changes; it reaches the native structure at the next
                // ExecuteCalcModelFlow, which marshals all inputs per sample.
                Inputs.Patient = value;
            }
        }

        /// <summary>
        /// This property defines the type of pressure entering the model.
        /// </summary>
        public EPressureType PressureType
        {
            get
            {
                return Inputs.Pressure.PressureType;
            }
            set
            {
                Inputs.Pressure.PressureType = value;
            }
        }

        #region Modifying Flow

        /// <summary>
        /// This property defines the percentual difference between CO_thermodilution and CO_ModelFlow
        /// </summary>
        /// <remarks>
        /// Please note: if you want to save the calibration value, you have to save it and load it yourself. There is
        /// no mechanism build-in that saves custom values into the DLL.
        /// </remarks>
        public double CalibrateFlowFactor
        {
            get
            {
                return Inputs.CalibrateFlow.CalFlowFactor_perc;
            }

            set
            {
                Inputs.CalibrateFlow.CalFlowFactor_perc = value;
            }
        }

        #endregion

        #region Modifying Pressures

        /// <summary>
        /// Value in mmHg during the calibration period 
        /// </summary>
        public double CalibratePressureSYSInMmHg
        {
            get
            {
                return Inputs.CalibratePressure.CalSYS_mmHg;
            }

            set
            {
                Inputs.CalibratePressure.CalSYS_mmHg = value;
            }
        }

        /// <summary>
        /// Value mmHg during the calibration period
        /// </summary>
        public double CalibratePressureDIAInMmHg
        {
            get
            {
                return Inputs.CalibratePressure.CalDIA_mmHg;
            }

            set
            {
                Inputs.CalibratePressure.CalDIA_mmHg = value;
            }
        }

        /// <summary>
        /// Set to iimediately trigger the internal process to calculate the pressures parameters
        /// </summary>
        public bool CalibratePressureCalcNow
        {
            get
            {
                return Inputs.CalibratePressure.CalCalcNow;
            }

            set
            {
                Inputs.CalibratePressure.CalCalcNow = value;
            }
        }

        /// <summary>
        /// Defines whether the calibration period is active
        /// </summary>
        public bool CalibratePressureActive
        {
            get
            {
                return Inputs.CalibratePressure.CalActive;
            }

            set
            {
                Inputs.CalibratePressure.CalActive = value;
            }
        }

        /// <summary>
        /// Defines the 'read slot' within the internal collection of calibration values
        /// </summary>
        public uint CalibratePressureCalSetReadSlot
        {
            get
            {
                return Inputs.CalibratePressure.CalSetReadSlot;
            }

            set
            {
                Inputs.CalibratePressure.CalSetReadSlot = value;
            }
        }

        /// <summary>
        /// Defines the 'write slot' within the internal collection of calibration values
        /// </summary>
        public uint CalibratePressureCalSetWriteSlot
        {
            get
            {
                return Inputs.CalibratePressure.CalSetWriteSlot;
            }

            set
            {
                Inputs.CalibratePressure.CalSetWriteSlot = value;
            }
        }

        /// <summary>
        /// If non-zero, reset internal collection of calibration values
        /// </summary>
        /// <remarks>
        /// This is usually only done once at the beginning of a session
        /// </remarks>
        public uint CalibratePressureCalResetSlot
        {
            get
            {
                return Inputs.CalibratePressure.CalResetSlot;
            }

            set
            {
                Inputs.CalibratePressure.CalResetSlot = value;
            }
        }

        #endregion

        /// <summary>
        /// Instantiate outputs object, if access to DLL, otherwise returns null 
        /// </summary>
        public ModelFlowOutputs Outputs
        {
            get
            {
                // The native outputs pointer is fetched only once; later reads return the same
                // managed wrapper, refreshed by CalcModelFlow, and stay null while the DLL is
                // absent.
                if (this.ptrOutputs == IntPtr.Zero && DllPresent)
                {
                    this.ptrOutputs = NativeMethods.finGetAccesToOutputs();
                    // A snapshot of the native structure at this moment; it does not track later
                    // native changes.
                    this.outputs = new ModelFlowOutputs((SModelFlowOutputs)System.Runtime.InteropServices.Marshal.PtrToStructure(this.ptrOutputs, typeof(SModelFlowOutputs)));
                }

                return this.outputs;
            }
        }

        // If the DLL can be accessed
        private bool DllPresent
        {
            get
            {
                // -1 means not yet probed; reading Version performs the probe and sets dllPresent
                // to 0 or 1.
                if (dllPresent == -1)
                    _ = Version; // calling the version determines whether the DLL is present
                return dllPresent == 1;
            }
        }

        // Instantiate inputs object, if access to DLL, otherwise returns null 
        private ModelFlowInputs Inputs
        {
            get
            {
                // Like Outputs, the pointer is fetched once; the managed inputs object is the
                // source of truth that is copied to native memory before each calculation.
                if (this.ptrInputs == IntPtr.Zero && DllPresent)
                {
                    this.ptrInputs = NativeMethods.finGetAccesToInputs();
                    this.inputs = new ModelFlowInputs((SModelFlowInputs)System.Runtime.InteropServices.Marshal.PtrToStructure(this.ptrInputs, typeof(SModelFlowInputs)));
                }

                return this.inputs;
            }
        }

        /// <summary>
        /// Initialize DLL and acquire the pointers to inputs and outputs
        /// </summary>
        public void InitModel()
        {
            // Without the DLL this is a no-op, and Inputs and Outputs stay null.
            if (!DllPresent) return;

            // Initialize DLL
            NativeMethods.finInitModel();

            // Restarts the output delay count, so after re-initialisation the first SampleDelay
            // calls again leave the outputs unchanged.
            this.currentDelay = 0;

            // Instantiate inputs and outputs
            _ = Inputs;
            // Forces the pointers and wrappers to exist before the first CalcModelFlow, which uses
            // this.outputs and this.ptrInputs directly.
            _ = Outputs;
        }

        /// <summary>
        /// Execute the ModelFlow algorithm over a pressure sample value at the input sample rate
        /// </summary>
        public void CalcModelFlow(double pressure_mmHg)
        {
            // Called once per input sample; with resampling the outputs are updated only after
            // SampleDelay calls.
            if (this.needResampling)
            {
                CalcModelFlowResampled(pressure_mmHg);
            }
            else
            {
                ExecuteCalcModelFlow(pressure_mmHg);
                // Without the DLL, outputsTemp keeps its default and this.outputs is null, so this
                // line needs InitModel on a present DLL first.
                this.outputs.StructToClass(this.outputsTemp);
            }
        }

        /// <summary>
        /// Dispose – do nothing at the moment
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Resampling fits the input pressure from inputSampleRate to 200Hz and also outputs the resulting
        /// pressure calculations back in inputSampleRate
        /// </summary>
        private void CalcModelFlowResampled(double pressure_mmHg)
        {
            // Add new sample
            this.inputResampler.AddInputSample(pressure_mmHg);

            // Process all samples that are ready
            while (this.inputResampler.HasNewOutputSample)
            {
                // Execute DLL
                double sample = this.inputResampler.GetNextOutputSample();
                // A single input sample can yield zero, one or several model samples depending on
                // the rate ratio; each is run through the model in order.
                ExecuteCalcModelFlow(sample);

                // Within the DLL, internals are stored. Now store outputs in separate storage
                this.outputResampler.AddInputSample(outputsTemp);
            }

            // Validate if currentSample should be out delayed
            if (this.currentDelay < SampleDelay)
            {
                // Returns without touching Outputs, so during the first SampleDelay calls the
                // caller sees the previous output values.
                this.currentDelay++;
                return;
            }

            // Acquire sample
            SModelFlowOutputs outputsNext = outputResampler.GetNextOutputSample();

            // Copy output structure into output class
            outputs.StructToClass(outputsNext);
        }

        /// <summary>
        /// Actual execution
        /// </summary>
        private void ExecuteCalcModelFlow(double pressure_mmHg)
        {
            // Guards every native call; with no DLL the outputs stay untouched.
            if (!DllPresent) return;

            // Update pressure sample
            Inputs.Pressure.Pressure_mmHg = pressure_mmHg;

            // Copy the inputs to internal C++ structure (read-only)
            Marshal.StructureToPtr(Inputs.ToStruct(), this.ptrInputs, false);

            // Process sample
            NativeMethods.finCalcModelFlow();

            // Copy C++ structure back to input class
            this.Inputs.FromStruct((SModelFlowInputs)Marshal.PtrToStructure(this.ptrInputs, typeof(SModelFlowInputs)));

            // Copy internal C++ structure to output wrapper (read-only)
            this.outputsTemp = (SModelFlowOutputs)Marshal.PtrToStructure(this.ptrOutputs, typeof(SModelFlowOutputs));
        }

        #region DLL-related

        // The entire process is written such that pointers are only acquired once; at the first access
        // of the inputs or outputs

        /// <summary>
        /// Pointer to the object that contains the pressure and calibration values
        ///  </summary>
        private IntPtr ptrInputs = IntPtr.Zero;

        /// <summary>
        /// Pointer to the object that contains the waveforms, estimates and other outputs
        ///  </summary>
        private IntPtr ptrOutputs = IntPtr.Zero;

        /// <summary>
        /// Indicates whether DLL can be accessed. Also indicates whether the instances of
        /// inputs and outputs are avaiable
        /// </summary>
        private int dllPresent = -1;

        /// <summary>
        /// Version
        /// </summary>
        private Version version;

        /// <summary>
        /// ModelFlow input class
        /// </summary>
        private ModelFlowInputs inputs;

        /// <summary>
        /// ModelFlow output class
        /// </summary>
        private ModelFlowOutputs outputs;

        /// <summary>
        /// Temporary value for non-resampled outputs
        /// </summary>
        private SModelFlowOutputs outputsTemp;

        /// <summary>
        /// All external DLL references
        /// </summary>
        private static class NativeMethods
        {
            // DLL name
            private const string
                ModelFlowApiDll = "Jalmetor.Algorithms.ModelFlow_C.dll";

            // API - Version
            [DllImport(ModelFlowApiDll, CallingConvention = CallingConvention.Cdecl)]
            internal static extern SVersion finGetVersion();

            // API - Access to Outputs
            [DllImport(ModelFlowApiDll, CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr finGetAccesToOutputs();

            // API - Access to Inputs
            [DllImport(ModelFlowApiDll, CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr finGetAccesToInputs();

            // API - Initialize
            [DllImport(ModelFlowApiDll, CallingConvention = CallingConvention.Cdecl)]
            internal static extern void finInitModel();

            // API - Execute
            [DllImport(ModelFlowApiDll, CallingConvention = CallingConvention.Cdecl)]
            internal static extern void finCalcModelFlow();

            /// <summary>
            /// These imports are declared but not called from this class; values go through the
            /// shared inputs structure instead.
            /// </summary>
            [DllImport(ModelFlowApiDll, CallingConvention = CallingConvention.Cdecl)]
            internal static extern SPatient finGetPatientData();

            [DllImport(ModelFlowApiDll, CallingConvention = CallingConvention.Cdecl)]
            internal static extern EResult finSetPatientData(SPatient patientNew);

            [DllImport(ModelFlowApiDll, CallingConvention = CallingConvention.Cdecl)]
            internal static extern EResult finSetPressureType(EPressureType pressureType);

            [DllImport(ModelFlowApiDll, CallingConvention = CallingConvention.Cdecl)]
            internal static extern void finSetPressureSample(double rPressure_mmHg);

            [DllImport(ModelFlowApiDll, CallingConvention = CallingConvention.Cdecl)]
            internal static extern void finCalPressureStarted();

            [DllImport(ModelFlowApiDll, CallingConvention = CallingConvention.Cdecl)]
            internal static extern void finCalPressureStopped();

            [DllImport(ModelFlowApiDll, CallingConvention = CallingConvention.Cdecl)]
            internal static extern void finCalPressureExecute(double rSYS_mmHg, double rDIA_mmHg);

            [DllImport(ModelFlowApiDll, CallingConvention = CallingConvention.Cdecl)]
            internal static extern void finCalFlowSetFactor(double rCalFlowFactor_perc);
        }

        #endregion

        #region Input structs

        /// <summary>
        /// The layout of these structs must match the native definitions field for field, because
        /// whole structures are copied with Marshal.StructureToPtr and PtrToStructure.
        /// </summary>
        internal struct SCalibrateFlow
        {
            public double CalFlowFactor_perc;
        }
        internal struct SCalibratePressure
        {
            /// <summary>
            /// Native booleans are carried as int here; the managed wrappers convert them.
            /// </summary>
            public int CalActive;
            public double CalSYS_mmHg;
            public double CalDIA_mmHg;
            public int CalCalcNow;
            public uint CalSetReadSlot;
            public uint CalSetWriteSlot;
            public uint CalResetSlot;
        }
        
        internal struct SPatient
        {
            public int Gender;
            public int Age_years;
            public int Weight_kg;
            public int Length_cm;
        }
        
        internal struct SPressure
        {
            public int PressureType;
            public double Pressure_mmHg;
        }
        
        internal struct SVentilation
        {
            public double Ventilation;
        }

        #endregion 

        #region Output & Inputs structs

        internal struct SVersion
        {
            public byte Major;
            public byte Minor;
            public byte Build;
            public byte Beta;
        }

        /// <summary>
        /// The field order must stay the same as the native inputs structure, because the pointer
        /// from finGetAccesToInputs is overwritten with this layout.
        /// </summary>
        internal struct SModelFlowInputs
        {
            public SPatient Patient;
            public SPressure Pressure;
            public SCalibratePressure CalibratePressure;
            public SCalibrateFlow CalibrateFlow;
            public SVentilation Ventilation;
        }


        #endregion

        #region Output structs

        /// <summary>
        /// The field order must stay the same as the native outputs structure, which is read
        /// directly from finGetAccesToOutputs.
        /// </summary>
        internal struct SModelFlowOutputs
        {
            public SSampleIndex SampleIndex;
            public SReconstructed Reconstructed;
            public SDetection Detection;
            public SPressureDerived PressureDerived;
            public SHemodynamics Hemodynamics;
            public SIndexed Indexed;
        }

        internal struct SSampleIndex
        {
            public double SampleTime_sec;
            public uint Index;
        }

        internal struct SReconstructed
        {
            public int ReBAPDelay_samples;  // Number of samples in ReBAPPress_mmHg that have not been set (unknown, default = 0.0)
            public double ReBAP_mmHg;
            public int ReAoPDelay_samples;  // Number of samples in ReAoP_mmHg that have not been set (unknown, default = 0.0)
            public double ReAoP_mmHg;
            public int FlowDelay_samples;   // Number of samples in Flow_l_per_min that have not been set (unknown, default = 0.0)
            public double Flow_l_per_min;
        }

        internal struct SDetection
        {
            public int DetectPhysiocalActive;
            public int DetectNoBeat;
            public int DetectFalseBeat;
        }

        internal struct SPressureDerived
        {
            /// <summary>
            /// Non-zero only on the sample where a new beat value was produced; the output
            /// resampler keys its hold logic on this.
            /// </summary>
            public int NewData;
            public double TimeUpstroke_s;           // Duration of upstroke phase
            public double DeltaSYSreBAP_mmHg;       // Pressure amplitude of upstroke referenced to (virtual, reconstructed) BAP
            public double SysReBAP_mmHg;            // Systolic reconstructed Blood Aorta Pressure
            public double DiaReBAP_mmHg;            // Diastolic reconstructed Blood Aorta Pressure
            public double MapReBAP_mmHg;            // Mean (waveform averaged) reconstructed Blood Aorta Pressure

            public double SysFinAP_mmHg;            // Systolic Finger Arterial Pressure
            public double DiaFinAP_mmHg;            // Diastolic Finger Arterial Pressure
            public double MapFinAP_mmHg;            // Mean (waveform averaged) Finger Arterial Pressure
            public double IBI_ms;                   // Time interval between last detected beat start and actual beat start
            public double HR_beats_per_min;         // Heart Rate, this value (including it's decimal part) is NOT the maximum value of the array HR_beat_per_min
            public double Dpdt_mmHg_per_s;          // Pressure amplitude/upstroke time
            public double RPP_mmHg_per_min;         // Rate-Pressure product
            public double SPTI_mmHg_s;              // Systolic Pressure-Time Index
            public double DPTI_mmHg_s;              // Diastolic Pressure-Time Index
            public double DPTI_per_SPTI;
        }

        internal struct SHemodynamics
        {
            public int NewData;
            public double TimeUpstroke_s;           // Duration of upstroke phase
            public double SV_ml;                    // Stroke Volume - NOT Indexed !!!
            public double CO_l_per_min;             // Cardiac Output - NOT Indexed !!!
            public double LVET_ms;                  // Left Ventricular Ejection Time, the time between opening and closing aortic valve
            public double Zao_MU;                   // Aortic impedance characteristic, approximation of aortic characteristic impedance Zc
            public double Cwk_ml_per_mmHg;          // Aortic compliance using 3-element (incl. Zao) Windkessel model
            public double Rp_MU;                    // Peripheral resistance wrt flow - NOT Indexed !!!
            public double TPR_MU;                   // Total Peripheral Resistance wrt mean pressures - NOT Indexed !!!
            public double MaxAortaArea_mm2;			// aortic area in mm2
            public double SPV;                      // Systolic Pressure Variation
            public double PPV;                      // Pulse Pressure Variation
            public double SVV;                      // Stroke Volume Variation
        }

        internal struct SIndexed
        {
            public double BSA_m2;                   // Body Surface Area
            public double SVI_ml_per_m2;            // Indexed Stroke Volume
            public double CI_l_per_min_m2;          // Indexed Cardiac Output
            public double TPRI_MU_m2;               // Indexed Total Peripheral Resistance
        }

        #endregion
    }
}
