using Jalmetor.NovaScope.General.Enums;
using System;
using System.Collections.Generic;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings;

namespace Jalmetor.NovaScope.Model.Algorithms
{
    /// <summary>
    /// Class that does the calculation of all algorithms active
    /// </summary>
    public sealed class AlgorithmManager : IDisposable
    {
        /// <summary>
        /// Modules are run in list order; the list is set to null on dispose, which the guarded
        /// methods check for.
        /// </summary>
        private List<CalcModule> calcModules;
        private bool disposed;
        public Measurement Measurement { get; private set; }

        public bool HasNibpmCuffSwitched { get; set; }


        public AlgorithmManager(Measurement measurement)
        {
            calcModules = new List<CalcModule>();
            Measurement = measurement;

            // ModelFlow first: it adds its heart rate to the measurement's signals while initialising, where
            // CalcHeartRate looks for it
            AddModule(new CalcModelFlow(this));
            AddModule(new CalcHeartRate(this));
            AddModule(new CalcAverageCo(this));
            AddModule(new CalcPAirway(this));

            var generalSystemSettings = SettingsManager.Instance.GetSettingOnly<GeneralSystemSettings>("GeneralSystemSettings");
            if (generalSystemSettings.GenerateConstant || generalSystemSettings.GenerateSine || generalSystemSettings.GenerateBlock)
            {
                AddModule(new CalcGenerate(this));
            }
        }

        #region Dispose, Initialize, Uninitialize

        public void Dispose()
        {
            Dispose(true);
            // The finalizer only logs, so suppressing it after an explicit dispose avoids a false
            // error report.
            GC.SuppressFinalize(this); // Take this object off the finalization queue and prevent finalization code for this object from executing a second time.
        }

        ~AlgorithmManager()
        {
            Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Release managed resources.
                    // Make sure tha all calculations are finalized and all results are processed
                    WaitForTasksCompletion();
                    MoveDataToModel();

                    ClearModules();
                    calcModules = null;
                    Measurement = null;
                }
                else
                {
                    // Release unmanaged resources.
                    Logger.Error("AlgorithmManager: Dispose(false) was called, please call IDisposable.Dispose()!");
                }

                disposed = true;
            }
        }
        #endregion

        /// <summary>
        /// Disposes each module and then empties the list; this throws if called after dispose,
        /// because the list is null by then.
        /// </summary>
        internal void ClearModules()
        {
            foreach (var module in calcModules)
            {
                module.Dispose();
            }

            calcModules.Clear();
        }

        private void AddModule(CalcModule module)
        {
            // Initializes a module only once, so a module that was already initialized is not set
            // up again.
            if (!module.IsInitialized)
            {
                module.Initialize();
            }

            calcModules.Add(module);
        }

        internal CalcModule FindModule(ESignalSourceIdentifier moduleType)
        {
            if (calcModules == null)
            {
                return null;
            }

            return calcModules.Find(m => m.AlgorithmModuleType == moduleType);
        }

        internal AlgorithmSignal FindSignal(ESignalIdentifier signalIdentifier)
        {
            if (calcModules == null)
            {
                return null;
            }

            foreach (var module in calcModules)
            {
                var algo = module.Algorithms.Find(a => a.SignalIdentifier == signalIdentifier);
                // Only a licensed signal is returned. An unlicensed match does not stop the
                // search, so a later module can still supply a licensed one.
                if (algo?.Licensed ?? false)
                {
                    return algo;
                }
            }

            return null;
        }

        private void SetDataIn()
        {
            if (calcModules != null)
            {
                foreach (var module in calcModules)
                {
                    module.SetDataIn();
                }
            }
        }

        private void Calculate(bool calcAllSamples)
        {
            if (calcModules != null)
            {
                foreach (var module in calcModules)
                {
                    // The flag is ORed in so a pending switch is not lost by a module; it is then
                    // cleared here, which means each switch is passed on only once.
                    module.HasNIBPMCuffSwitched |= HasNibpmCuffSwitched;
                    module.ActivateTask(calcAllSamples);
                }
            }

            HasNibpmCuffSwitched = false;
        }

        private void WaitForTasksCompletion()
        {
            if (calcModules != null)
            {
                foreach (var module in calcModules)
                {
                    module.WaitForTasksCompletion();
                }
            }
        }

        /// <summary>
        /// Returns true when any module moved data. Every module is always visited, because the OR
        /// assignment does not short-circuit.
        /// </summary>
        private bool MoveDataToModel()
        {
            bool dataPresent = false;
            if (calcModules != null)
            {
                foreach (var module in calcModules)
                {
                    dataPresent |= module.MoveDataToModel();
                }
            }

            return dataPresent;
        }

        /// <summary>
        /// Update does all the calculations and processes the resulting data into their respective AlgoDataInOut
        /// </summary>
        /// <param name="waitForTaskCompletion">true means that MUST wait on all tasks to complete and 
        /// all results are written to model: Intended for live measurement mode.</param>
        internal void Update(bool waitForTaskCompletion)
        {
            // if some results still are present in dataout, move them again to the model
            MoveDataToModel();

            // Give datain of all algorithms to a new array
            SetDataIn();

            // Start calculations asynchronously
            Calculate(waitForTaskCompletion);

            if (waitForTaskCompletion)
            {
                WaitForTasksCompletion();
                MoveDataToModel();
            }
        }

        internal void Reset()
        {
            // Not null-guarded, so this throws after dispose.
            foreach (var module in calcModules)
            {
                module.Reset();
            }
        }
    }
}
