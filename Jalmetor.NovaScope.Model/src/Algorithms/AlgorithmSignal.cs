using System.Collections.Generic;
using System.IO;
using System.Windows;
using Jalmetor.NovaScope.Model.LargeList;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.Model.Algorithms
{
    /// <summary>
    /// Class to collect data from a single algorithm (on/off etc.) For each new number of samples
    /// that have been processed in the calculation thread, there is a new (parallel) array of results
    /// available, which is stored in DataOut
    /// </summary>
    public class AlgorithmSignal : Signal
    {
        /// <summary>
        /// Null when the signal is unlicensed or not yet initialized; every use is
        /// null-conditional, so samples are silently dropped in that state.
        /// </summary>
        private SafeDataBuffer dataOut;

        /// <summary>
        /// Constructor for algorithm algoSignal, initializes to zero, so data must still be connected
        /// </summary>
        public AlgorithmSignal()
        {
            SourceType = ESourceType.Algorithm;
        }

        /// <summary>
        /// Constructor to create a new algorithm algoSignal
        /// </summary>
        /// <param name="calcModule"></param>
        /// <param name="algorithmIdentifier"></param>
        public AlgorithmSignal(CalcModule calcModule, ESignalIdentifier algorithmIdentifier)
        {
            Licensed = calcModule.CheckLicense(algorithmIdentifier);
            SignalIdentifier = algorithmIdentifier;
            SourceType = ESourceType.Algorithm;
            Init();

        }

        /// <summary>
        /// Function that is called from the AlgorithmManager class to initialize the algorithm algoSignal
        /// </summary>
        /// <param name="llc"></param>
        public void Initialize(LargeListContainer llc)
        {
            // Unlicensed signals get no storage or buffer, and their later enqueues become no-ops.
            if (!Licensed)
            {
                dataOut = null;
                return;
            }

            string directory = Path.GetDirectoryName(llc.XData.DataStoragePath);
            // GetDirectoryName returns null for a root or null path; the storage files cannot be
            // placed then, so initialization fails hard.
            if (directory == null)
            {
                Logger.Error("AlgorithmSignal.Initialize: Path could not be found");
                throw new DirectoryNotFoundException("AlgorithmSignal.Initialize: Path could not be found");
            }

            string fileNameY = DataFileName.Create(directory, EDataType.Algorithm, EAxis.AxisY, ShortName, SignalIdentifier);
            LargeList = new LargeListRandDouble16(llc, MinValue, MaxValue, fileNameY);


            dataOut = new SafeDataBuffer(this);
        }

        /// <summary>
        /// Function to confirm to MeasurementManager that the algoSignal is licensed
        /// </summary>
        public bool Licensed { get; set; }

        /// <summary>
        /// Function to add samples to the algoSignal outputBuffer
        /// </summary>
        /// <param name="sample"></param>
        public void EnqueueSample(Point sample)
        {
            // Fill on algoSignal set dataOut, but datain of properties
            dataOut?.EnqueueSample(sample);
        }

        /// <summary>
        /// Function to add samples to the algoSignal outputBuffer
        /// </summary>
        /// <param name="samples"></param>
        public void EnqueueSamples(List<Point> samples)
        {
            // Fill on algoSignal set dataOut, but datain of properties
            dataOut?.EnqueueSamples(samples);
        }

        internal bool MoveDataToModel()
        {
            // Returns false when there is no buffer, so unlicensed signals never report data.
            return dataOut != null && dataOut.WriteNewDataOutToModel();
        }
        internal void Reset()
        {
            dataOut?.Clear();
        }
    }
}
