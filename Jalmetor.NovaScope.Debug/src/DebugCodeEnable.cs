/*
 * Holds the switches that the debug window toggles at run time, each an auto-property with a
 * default set in the constructor. Only Hw and Update have custom setters, and each assignment to
 * them raises HwStartStop or UpdateStartStop with the new value, even when the value is unchanged.
 * Restart raises SimulateRestart. DoReDrawAll gets no assignment in the constructor, so it starts
 * false; the debug window sets it when some drawing options change.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Jalmetor.NovaScope.Debug
{
    public class DebugCodeEnable
    {
        public delegate void HwStartStopHandler(bool enable);
        // Event triggered when Hw check-box changes.
        public event HwStartStopHandler HwStartStop = _ => { };

        public delegate void UpdateStartStopHandler(bool enable);
        // Event triggered when Update check-box changes.
        public event UpdateStartStopHandler UpdateStartStop = _ => { };

        public delegate void SimulateRestartHandler ();
        // Event triggered when a restart is requested.
        public event SimulateRestartHandler SimulateRestart = () => { };
        /// <summary>
        /// Both backing fields start true through their initializers, which bypass the setters, so
        /// no event is raised at construction.
        /// </summary>
        private bool hw = true;
        private bool update = true;

        public DebugCodeEnable()
        {
            this.HwDispatch = true;
            this.UpdateResample = true;
            this.UpdateDrawSignals = true;
            this.UpdateDrawRest = true;
            this.UpdateStartBackground = false;
            this.UpdateRenderToWpf = true;
            this.UpdateBindings = true;
            this.UpdateSignalControls = true;
            this.UpdateCalcAlgorithms = true;

            this.UpdateDrawAllSamples = false;
            this.UpdateViewDataIndicesAll = false;
            this.UpdateResampleAll = false;
            this.ShowDrawnPoints = false;
            this.SpikeMinMax = false;
            this.DrawMinMax = true;
            this.MinMaxColorThreshold = 25;

            this.UpdateActionsOnUiThread = false;
            // Thread is the first member of EUpdateTimerType, so this matches the enum's default
            // value.
            this.TimerType = EUpdateTimerType.Thread;
        }

        public bool Hw
        {
            get
            {
                return this.hw;
            }

            set
            {
                this.hw = value;
                // Raised after the field is stored, so a handler that reads Hw back sees the new
                // value.
                this.HwStartStop(this.hw);
            }
        }

        public bool HwDispatch { get; set; }

        public bool Update
        {
            get
            {
                return this.update;
            }

            set
            {
                this.update = value;
                this.UpdateStartStop(this.update);
            }
        }

        public bool UpdateResample { get; set; }

        public bool UpdateDrawSignals { get; set; }

        public bool UpdateDrawRest { get; set; }

        public bool UpdateStartBackground { get; set; }

        public bool UpdateRenderToWpf { get; set; }

        public bool UpdateBindings { get; set; }

        public bool UpdateSignalControls { get; set; }

        public bool UpdateDrawAllSamples { get; set; }

        public bool UpdateCalcAlgorithms { get; set; }

        public bool UpdateResampleAll { get; set; }

        public bool UpdateViewDataIndicesAll { get; set; }

        public bool ShowDrawnPoints { get; set; }

        public bool UpdateActionsOnUiThread { get; set; }

        public EUpdateTimerType TimerType { get; set; }

        public bool SpikeMinMax { get; set; }

        public bool DrawMinMax { get; set; }

        public int MinMaxColorThreshold { get; set; }

        public bool DoReDrawAll { get; set; }

        /// <summary>
        /// Raises SimulateRestart synchronously on the caller's thread; with no subscribers only
        /// the no-op handler runs.
        /// </summary>
        public void Restart()
        {
            this.SimulateRestart();
        }
    }
}
