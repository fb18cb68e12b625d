using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Model.LargeList;

namespace Jalmetor.NovaScope.Model.Algorithms
{
    /// <summary>
    /// Base for a background calculation module: collects required input signals, connects them to
    /// SafeDataBuffers, and runs CalculateModule on a task that at most one instance of runs at a
    /// time.
    /// </summary>
    public abstract class CalcModule : IDisposable
    {
        private CancellationTokenSource cancelTokenSource;
        private bool disposed;
        private GeneralSystemSettings generalSystemSettings;
        private bool isInitialized;
        private Task task;

        protected abstract void InitializeAlgorithms();

        protected abstract void ModuleMeasurementActions();

        protected abstract void CalculateModule(CancellationToken ct, bool calcAllSamples);

        protected CalcModule(AlgorithmManager algorithmManager, ESignalSourceIdentifier algorithmModuleType)
        {
            this.generalSystemSettings =
                SettingsManager.Instance.GetSettingOnly<GeneralSystemSettings>("GeneralSystemSettings");
            this.cancelTokenSource = new CancellationTokenSource();

            this.AlgorithmManager = algorithmManager;
            this.AlgorithmModuleType = algorithmModuleType;
        }

        public bool IsInitialized
        {
            get { return this.isInitialized; }
        }

        public bool HasNIBPMCuffSwitched { get; set; }

        private readonly List<AlgorithmSignal> algorithms = new List<AlgorithmSignal>();

        internal List<AlgorithmSignal> Algorithms
        {
            get { return this.algorithms; }
        }

        /// <summary>
        /// One SafeDataBuffer per required input signal, in the order they were added; Connect
        /// rebuilds this list.
        /// </summary>
        private readonly List<SafeDataBuffer> dataIn = new List<SafeDataBuffer>();

        internal List<SafeDataBuffer> DataIn
        {
            get { return this.dataIn; }
        }

        // Indicate what kind of channel calculations this class is performing
        internal ESignalSourceIdentifier AlgorithmModuleType { get; set; }

        // Calculation parameters

        /// <summary>
        /// Limits the number of samples calculated for one signal during each task execution.
        /// To be multiplied by the number of possible calculated channels to get effective work amount per task.
        /// </summary>
        private readonly int maxCalcPerInterrupt = 400;

        /// <summary>
        /// Internally used data buffers.
        /// The 2 collections are synchronized using the list index.
        /// </summary>
        // Keeps references to all signals from <datain />
        private readonly List<KeyValuePair<ESignalIdentifier, ContinuousDataBuffer>> requiredInputSignals =
            new List<KeyValuePair<ESignalIdentifier, ContinuousDataBuffer>>();

        // Buffer Signal values used as input for calculations, offering a possibility for sample-postponement or interpolation
        private List<ContinuousDataBuffer> dataInContinuous = new List<ContinuousDataBuffer>();

        protected List<ContinuousDataBuffer> DataInContinuous
        {
            get { return this.dataInContinuous; }
            set { this.dataInContinuous = value; }
        }

        protected GeneralSystemSettings GeneralSystemSettings
        {
            get { return this.generalSystemSettings; }
            set { this.generalSystemSettings = value; }
        }

        protected int MaxCalcPerInterrupt
        {
            get { return this.maxCalcPerInterrupt; }
        }

        protected AlgorithmManager AlgorithmManager { get; }

        protected Measurement Measurement { get { return this.AlgorithmManager.Measurement; } }

        /// <summary>
        /// Implement IDisposable.
        /// Do not make this method virtual.
        /// a derived class should not be able to override this method.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        // Use C# destructor syntax for finalization code.
        // This destructor will run only if the Dispose method
        // does not get called.
        // It gives the base class the opportunity to finalize.
        // Do not provide destructors in types derived from this class.
        ~CalcModule()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            this.Dispose(false);
        }

        /// <summary>
        /// Only registers the input; nothing is connected until Initialize calls Connect. A null
        /// buffer means the input is read straight from DataIn without gap filling.
        /// </summary>
        public void AddRequiredInputSignal(ESignalIdentifier signalIdentifier,
            ContinuousDataBuffer continuousDataBuffer)
        {
            this.requiredInputSignals.Add(
                new KeyValuePair<ESignalIdentifier, ContinuousDataBuffer>(signalIdentifier, continuousDataBuffer));
        }

        /// <summary>
        /// InitializeAlgorithms must run first, because Connect returns early while Algorithms is
        /// empty and uses the inputs the derived class registers there.
        /// </summary>
        public void Initialize()
        {
            this.InitializeAlgorithms();

            // Connect() must be called after the InitializeAlgorithms() method (if it calls InitializeAlgorithms()):
            this.Connect();
            this.isInitialized = true;
        }

        /// <summary>
        /// An algorithm dll calls the SetLicenses-method to inform which signals it is licensed to calculate.
        /// All found signal objects are stored in <inFilteredSignals />.
        /// 
        /// The License Activator checks at startup the current configured signals of all algorithms, and
        /// checks which signals are allowed to be monitored. All signals that are not licensed are not be calculated.
        /// </summary>
        /// <returns>
        /// Indicates if the algorithm signal is checked by the License Activator; False indicates an unknown license!
        /// When false: Algorithms should not add this channel to calculations.
        /// </returns>
        public virtual bool CheckLicense(ESignalIdentifier signalIdentifier)
        {
            // True indicates that the license is valid for calculation, false indicates that it is NOT!
            return SignalChecker.CheckLicenseAndHardware(signalIdentifier);
        }

        /// <summary>
        /// Returns true if any algorithm signal wrote at least one sample; nothing is moved while
        /// the module is not running.
        /// </summary>
        internal bool MoveDataToModel()
        {
            var bufferWrote = false;

            if (this.Running())
            {
                foreach (AlgorithmSignal signal in this.Algorithms)
                    bufferWrote |= signal.MoveDataToModel();
            }

            return bufferWrote;
        }

        internal void SetDataIn()
        {
            if (this.Running())
            {
                // Iterates over a copy so that a concurrent Connect, which clears and refills
                // DataIn, does not invalidate the enumeration.
                var dataInCopy = new List<SafeDataBuffer>(this.DataIn);
                foreach (var dataBuffer in dataInCopy)
                    dataBuffer.GetNewDataInFromModel(this.MaxCalcPerInterrupt);
            }
        }

        /// <summary>
        /// Retrieve the signal string even if index is out of range.
        /// </summary>
        /// <param name="signalId"></param>
        /// <returns></returns>
        protected static string GetString(int signalId)
        {
            // Identifiers up to AlgorithmIdentifierBase are used as they are; larger values have
            // AlgorithmIdentifierBase subtracted before conversion, so the result names the offset value.
            if (signalId <= (int)ESignalSourceIdentifier.AlgorithmIdentifierBase)
                return ((ESignalIdentifier)signalId).ToString();

            return ((ESignalIdentifier)(signalId - (int)ESignalSourceIdentifier.AlgorithmIdentifierBase)).ToString();
        }


        /// <summary>
        /// Runs only once. The task is stopped before the buffers are disposed, so the calculation
        /// never reads a disposed buffer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Free other state (managed objects).
                    this.DeactivateTask();

                    this.Algorithms.Clear();
                    foreach (ContinuousDataBuffer buffer in this.DataInContinuous)
                        buffer.Dispose();
                    this.DataInContinuous.Clear();

                    foreach (SafeDataBuffer buffer in this.dataIn)
                        buffer.Dispose();
                    this.DataIn.Clear();
                }
                // If disposing equals false, the method has been called by the
                // runtime from inside the finalizer and you should not reference
                // other objects. Only unmanaged resources can be disposed.
                else
                {
                    // Dispose should be called.
                    Logger.Error(CultureInfo.InvariantCulture,
                        "{0}: Dispose(false) was called, please call IDisposable.Dispose()!",
                        this.GetType().Name);
                }

                // Indicate that the instance has been disposed.
                this.disposed = true;
            }
        }

        /// <summary>
        /// Returns true if all signals, that need to be generated, are found (and need to be generated).
        /// Returns false otherwise.
        /// </summary>
        /// <returns></returns>
        protected bool Running()
        {
            // One unlicensed algorithm signal among the inputs stops the whole module, even when
            // its own outputs are licensed.
            foreach (SafeDataBuffer buffer in this.DataIn)
            {
                if (buffer.ModelSignal is AlgorithmSignal algoSignal && !algoSignal.Licensed)
                    return false;
            }

            // Also false when no algorithm is licensed, or when Connect emptied Algorithms because
            // an input was missing.
            return this.Algorithms != null && this.Algorithms.Any(algoSignal => algoSignal.Licensed);
        }

        /// <summary>
        /// Connects the required input signals to the input buffers of this module.
        /// </summary>
        private void Connect()
        {
            // Without algorithms there is nothing to compute, so the inputs are not connected and
            // DataIn stays empty.
            if (this.Algorithms.Count == 0)
                return;

            this.DataIn.Clear(); // In reviewmode, Connect will be called more than once

            foreach (var item in this.requiredInputSignals)
            {
                ESignalIdentifier signalIdentifier = item.Key;
                ContinuousDataBuffer continuousDataBuffer = item.Value; // Keep NULL when DataInCont is not used

                Signal signal = null;
                // Identifiers above AlgorithmIdentifierBase are looked up among other modules' algorithm
                // signals first; if none is found there, the measurement signals are searched.
                if ((int)signalIdentifier > (int)ESignalSourceIdentifier.AlgorithmIdentifierBase)
                    signal = this.AlgorithmManager.FindSignal(signalIdentifier);
                if (signal == null)
                    signal =
                        this.Measurement.Signals.FirstOrDefault(signalTmp =>
                            signalTmp.SignalIdentifier.Equals(signalIdentifier));

                if (signal == null)
                {
                    Logger.Error(string.Format(CultureInfo.InvariantCulture, "{0}: missing a required input signal: 0x{1:x2} ({2})",
                        this.GetType().Name, (int)signalIdentifier, signalIdentifier));
                    // A missing input disables the whole module: with Algorithms empty, Running is
                    // false and TaskFunc returns early. DataIn keeps the buffers connected before
                    // the failure.
                    this.Algorithms.Clear();
                    return;
                }

                var newDataIn = new SafeDataBuffer(signal);
                this.DataIn.Add(newDataIn);
                // Each ContinuousDataBuffer is linked to the new input buffer, so DataInContinuous
                // follows the order of the inputs that have a buffer, not of all inputs.
                if (continuousDataBuffer != null)
                {
                    continuousDataBuffer.SafeDataBuffer = newDataIn;
                    if (!this.DataInContinuous.Contains(continuousDataBuffer))
                        this.DataInContinuous.Add(continuousDataBuffer);
                }
            }

            // In review, signals already stored in the measurement are not recalculated, so they
            // are not written twice.
            if (this.Measurement.IsReview)
                this.Algorithms.RemoveAll(algoSignal => this.Measurement.Signals.Any(signal => signal.SignalIdentifier == algoSignal.SignalIdentifier));

            this.ModuleMeasurementActions();
        }

        /// <summary>
        /// Performs the module calculation unless cancellation was requested.
        /// </summary>
        private void TaskFunc(CancellationToken ct, bool calcAllSamples)
        {
            // Also covers a task that was queued but cancelled before it started running.
            if (ct.IsCancellationRequested)
                return; // Exit when requested

            try
            {
                // To prevent initialization errors hereafter:
                if ((this.requiredInputSignals.Count > 0) && ((this.DataIn.Count == 0) || (this.Algorithms.Count == 0)))
                    return; // Exit if no data available

                // Start calculation, after pre-data has been set to the current value at NovaScopePro Initialized (CalcCounter set to -1)
                this.CalculateModule(ct, calcAllSamples);
                HasNIBPMCuffSwitched = false;
            }

            catch (Exception ex)
            {
                Logger.Error(CultureInfo.InvariantCulture,
                    "CalcModule: '" + this.GetType().Name + "' Exception during task execution: " + ex.Message + "\r\n" +
                    ex.StackTrace);
            }
        }

        private void ConnectToDataStorage()
        {
            foreach (AlgorithmSignal algorithm in this.Algorithms.Where(algorithm => algorithm != null && algorithm.Licensed && algorithm.LargeList != null && !algorithm.LargeList.DataStorageConnected))
            {
                algorithm.LargeList.ConnectToDataStorage();
            }
        }

        /// <summary>
        /// Starts a run only when no earlier task is still active, so runs never overlap. A
        /// finished task's token source is disposed and replaced here.
        /// </summary>
        internal void ActivateTask(bool calcAllSamples)
        {
            if (this.task != null)
            {
                if (this.task.IsCanceled || this.task.IsCompleted || this.task.IsFaulted)
                {
                    this.task = null;

                    if (this.cancelTokenSource != null)
                    {
                        this.cancelTokenSource.Dispose();
                        this.cancelTokenSource = null;
                    }
                }
                else
                {
                    return;
                }
            }

            if (this.cancelTokenSource == null)
                this.cancelTokenSource = new CancellationTokenSource();

            // The token is read inside the lambda when the task runs, not when it is created;
            // DeactivateTask sets the field to null only after it keeps its own reference.
            this.task = Task.Factory.StartNew(() => this.TaskFunc(this.cancelTokenSource.Token, calcAllSamples),
                this.cancelTokenSource.Token);
        }

        /// <summary>
        /// Cancels a running task and blocks for up to 5 s until it ends. The token source is
        /// disposed only after the task finishes, because the task may still read the token.
        /// </summary>
        internal void DeactivateTask()
        {
            if (this.task == null)
                return;

            if (this.cancelTokenSource != null)
            {
                if (!this.task.IsCanceled && !this.task.IsCompleted && !this.task.IsFaulted)
                    this.cancelTokenSource.Cancel();

                CancellationTokenSource cts = this.cancelTokenSource;
                this.task.ContinueWith(t => cts.Dispose());
                this.cancelTokenSource = null;
            }

            this.WaitForTasksCompletion();

            this.task = null;
        }

        internal void WaitForTasksCompletion()
        {
            if (this.task != null)
            {
                try
                {
                    // A timeout is only logged; the task may keep running after this returns.
                    if (!this.task.Wait(5000))
                        Logger.Error(CultureInfo.InvariantCulture,
                            "CalcModule: '" + this.GetType().Name +
                            "' timeout: waited for task completion, but it never did!");
                }
                catch (TaskCanceledException)
                {
                    // Ignore: wait for completion caused a 'task cancelled' exception...
                }
                catch (Exception ex)
                {
                    Logger.Error(CultureInfo.InvariantCulture,
                        "CalcModule: '" + this.GetType().Name +
                        "' caused exception while waiting for task completion!", ex);
                }
            }
        }

        /// <summary>
        /// Clears algorithm output, input queues and interpolation history, so calculation starts
        /// again from each buffer's first sample index.
        /// </summary>
        internal virtual void Reset()
        {
            foreach (AlgorithmSignal a in this.Algorithms)
                a.Reset();
            foreach (SafeDataBuffer a in this.DataIn)
                a.Clear();
            foreach (ContinuousDataBuffer buffer in this.DataInContinuous)
                buffer?.Clear();
        }
    }
}
