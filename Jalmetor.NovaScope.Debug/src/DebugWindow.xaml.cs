/*
 * Code-behind for the debug window. It exposes properties for binding that read and write the
 * DebugData.Instance objects, so the window keeps no copy of the debug settings and every change
 * lands on the shared objects. Frame-rate values are turned into invariant-culture strings,
 * code-enable flags pass straight through, and a few setters also request a full redraw. Button
 * handlers set request flags, cycle the fan mode, trigger a restart or forward button captions as
 * action names. DebugUpdateWindow is true from Loaded to Unloaded, and closing only hides the
 * window.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Jalmetor.NovaScope.Debug
{
    public partial class DebugWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Sizes are in WPF device-independent units; ToggleNovaPlus switches the main window
        /// between 1280 x 800 and 1920 x 1080.
        /// </summary>
        private const int DefaultWindowHeight = 800;
        private const int DefaultWindowWidth = 1280;
        private const int NovaPlusWindowHeight = 1080;
        private const int NovaPlusWindowWidth = 1920;

        private bool debugUpdateWindow = false;
        /// <summary>
        /// Keeps the polling task started in IPadUpdateCheckBox_Checked running until Unchecked
        /// clears it.
        /// </summary>
        private bool updateIPadCommunication;

        public DebugWindow()
        {
            this.InitializeComponent();
            this.Loaded += this.OnDebugWindow_Loaded;
            this.Unloaded += this.OnDebugWindow_Unloaded;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public bool DebugUpdateWindow
        {
            get
            {
                return this.debugUpdateWindow;
            }

            set
            {
                this.debugUpdateWindow = value;
                this.OnPropertyChanged(nameof(this.DebugUpdateWindow));
            }
        }

        /// <summary>
        /// Assigning parses the text with Convert.ToInt32, which throws FormatException for
        /// non-integer text before anything is stored. The value goes through SetPointHz, which
        /// raises NewSetPoint, and the change is echoed to the UI only while the window is loaded.
        /// </summary>
        public string FrameRateSetPointHz
        {
            get
            {
                return DebugData.Instance.FrameRate.SetPointHz.ToString("0", CultureInfo.InvariantCulture);
            }

            set
            {
                DebugData.Instance.FrameRate.SetPointHz = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                if (this.DebugUpdateWindow)
                {
                    this.OnPropertyChanged(nameof(this.FrameRateSetPointHz));
                }
            }
        }

        public string FrameRateMeasuredHz
        {
            get
            {
                // One decimal place, so 39.96 Hz shows as 40.0.
                return DebugData.Instance.FrameRate.MeasuredHz.ToString("0.0", CultureInfo.InvariantCulture);
            }
        }

        public string FrameRateDrawTimeMs
        {
            get
            {
                var valueMs = 1000 * DebugData.Instance.FrameRate.DrawTimeSec;
                // Values below 10 ms get three decimals and others none, so 0.0025 s shows as
                // 2.500 and 0.0123 s shows as 12.
                return valueMs < 10 ? valueMs.ToString("0.000", CultureInfo.InvariantCulture) : valueMs.ToString("0", CultureInfo.InvariantCulture);
            }
        }

        public string FrameRateDrawTimeMinMs
        {
            get
            {
                var valueMs = 1000 * DebugData.Instance.FrameRate.MinTime;
                // Same formatting as FrameRateDrawTimeMs, applied to the smallest draw time in the
                // window.
                return valueMs < 10 ? valueMs.ToString("0.000", CultureInfo.InvariantCulture) : valueMs.ToString("0", CultureInfo.InvariantCulture);
            }
        }

        public string FrameRateDrawTimeMaxMs
        {
            get
            {
                var valueMs = 1000 * DebugData.Instance.FrameRate.MaxTime;
                // Same formatting, applied to the largest draw time in the window.
                return valueMs < 10 ? valueMs.ToString("0.000", CultureInfo.InvariantCulture) : valueMs.ToString("0", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Exposes the shared object itself so bindings can follow its own PropertyChanged notices.
        /// </summary>
        public DebugHwInfo HwInfo
        {
            get
            {
                return DebugData.Instance.HwInfo;
            }
        }

        public DebugState DebugState
        {
            get
            {
                return DebugData.Instance.DebugState;
            }
        }

        /// <summary>
        /// Setting Hw or Update through these forwards raises HwStartStop or UpdateStartStop; the
        /// other code-enable forwards only store the value.
        /// </summary>
        public bool CodeEnableHw
        {
            get
            {
                return DebugData.Instance.CodeEnable.Hw;
            }

            set
            {
                DebugData.Instance.CodeEnable.Hw = value;
            }
        }

        public bool CodeEnableHwDispatch
        {
            get
            {
                return DebugData.Instance.CodeEnable.HwDispatch;
            }

            set
            {
                DebugData.Instance.CodeEnable.HwDispatch = value;
            }
        }

        public bool CodeEnableUpdate
        {
            get
            {
                return DebugData.Instance.CodeEnable.Update;
            }

            set
            {
                DebugData.Instance.CodeEnable.Update = value;
            }
        }

        public bool CodeEnableUpdateResample
        {
            get
            {
                return DebugData.Instance.CodeEnable.UpdateResample;
            }

            set
            {
                DebugData.Instance.CodeEnable.UpdateResample = value;
            }
        }

        public bool CodeEnableUpdateDrawSignals
        {
            get
            {
                return DebugData.Instance.CodeEnable.UpdateDrawSignals;
            }

            set
            {
                DebugData.Instance.CodeEnable.UpdateDrawSignals = value;
            }
        }

        public bool CodeEnableUpdateDrawRest
        {
            get
            {
                return DebugData.Instance.CodeEnable.UpdateDrawRest;
            }

            set
            {
                DebugData.Instance.CodeEnable.UpdateDrawRest = value;
            }
        }

        public bool CodeEnableUpdateStartBackground
        {
            get
            {
                return DebugData.Instance.CodeEnable.UpdateStartBackground;
            }

            set
            {
                DebugData.Instance.CodeEnable.UpdateStartBackground = value;
                // Sets DoReDrawAll to true whatever value was assigned.
                DebugData.Instance.CodeEnable.DoReDrawAll = true;
            }
        }

        public bool CodeEnableUpdateRenderToWpf
        {
            get
            {
                return DebugData.Instance.CodeEnable.UpdateRenderToWpf;
            }

            set
            {
                DebugData.Instance.CodeEnable.UpdateRenderToWpf = value;
            }
        }

        public bool CodeEnableUpdateBindings
        {
            get
            {
                return DebugData.Instance.CodeEnable.UpdateBindings;
            }

            set
            {
                DebugData.Instance.CodeEnable.UpdateBindings = value;
            }
        }

        public bool CodeEnableUpdateSignalControls
        {
            get
            {
                return DebugData.Instance.CodeEnable.UpdateSignalControls;
            }

            set
            {
                DebugData.Instance.CodeEnable.UpdateSignalControls = value;
            }
        }

        public bool CodeEnableUpdateDrawAllSamples
        {
            get
            {
                return DebugData.Instance.CodeEnable.UpdateDrawAllSamples;
            }

            set
            {
                DebugData.Instance.CodeEnable.UpdateDrawAllSamples = value;
            }
        }

        public bool CodeEnableUpdateAlgorithms
        {
            get
            {
                return DebugData.Instance.CodeEnable.UpdateCalcAlgorithms;
            }

            set
            {
                DebugData.Instance.CodeEnable.UpdateCalcAlgorithms = value;
            }
        }

        public bool CodeEnableUpdateResampleAll
        {
            get
            {
                return DebugData.Instance.CodeEnable.UpdateResampleAll;
            }

            set
            {
                DebugData.Instance.CodeEnable.UpdateResampleAll = value;
            }
        }

        public bool CodeEnableUpdateViewDataIndicesAll
        {
            get
            {
                return DebugData.Instance.CodeEnable.UpdateViewDataIndicesAll;
            }

            set
            {
                DebugData.Instance.CodeEnable.UpdateViewDataIndicesAll = value;
            }
        }

        public bool CodeEnableShowDrawnPoints
        {
            get
            {
                return DebugData.Instance.CodeEnable.ShowDrawnPoints;
            }

            set
            {
                DebugData.Instance.CodeEnable.ShowDrawnPoints = value;
            }
        }

        public bool CodeEnableInvokeUpdateTimerActionsOnUi
        {
            get
            {
                return DebugData.Instance.CodeEnable.UpdateActionsOnUiThread;
            }

            set
            {
                DebugData.Instance.CodeEnable.UpdateActionsOnUiThread = value;
            }
        }

        public EUpdateTimerType CodeEnableTimerType
        {
            get
            {
                return DebugData.Instance.CodeEnable.TimerType;
            }

            set
            {
                DebugData.Instance.CodeEnable.TimerType = value;
            }
        }

        public bool CodeEnableSpikeMinMax
        {
            get
            {
                return DebugData.Instance.CodeEnable.SpikeMinMax;
            }

            set
            {
                DebugData.Instance.CodeEnable.SpikeMinMax = value;
                // Goes through the forwarding property, so UpdateViewDataIndicesAll is set to
                // true. The DrawMinMax and threshold setters do the same, and each also sets
                // DoReDrawAll.
                this.CodeEnableUpdateViewDataIndicesAll = true;
                DebugData.Instance.CodeEnable.DoReDrawAll = true;
            }
        }

        public bool CodeEnableDrawMinMax
        {
            get
            {
                return DebugData.Instance.CodeEnable.DrawMinMax;
            }

            set
            {
                DebugData.Instance.CodeEnable.DrawMinMax = value;
                this.CodeEnableUpdateViewDataIndicesAll = true;
                DebugData.Instance.CodeEnable.DoReDrawAll = true;
            }
        }

        public int CodeEnableMinMaxColorThreshold
        {
            get
            {
                return DebugData.Instance.CodeEnable.MinMaxColorThreshold;
            }

            set
            {
                DebugData.Instance.CodeEnable.MinMaxColorThreshold = value;
                this.CodeEnableUpdateViewDataIndicesAll = true;
                DebugData.Instance.CodeEnable.DoReDrawAll = true;
            }
        }

        private void IPadUpdateCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            this.updateIPadCommunication = true;
            // The task runs on the default scheduler. On each pass it raises the UpdateIpadState
            // action, waits a second, then updates the Wi-Fi label with every comma in WiFiStatus
            // turned into a line break, so a,b shows as two lines.
            new Task(() =>
            {
                // The flag is read on the task's thread; after Unchecked clears it, the loop ends
                // once the current pass finishes, up to about a second later.
                while (this.updateIPadCommunication)
                {
                    DebugData.Instance.RaiseActionButtonClicked("UpdateIpadState");
                    Thread.Sleep(1000);
                    // The label belongs to the UI thread, so the update is marshalled there, and
                    // Invoke blocks the loop until it has run.
                    this.WiFiStatusLabel.Dispatcher?.Invoke(() =>
                    {
                        this.WiFiStatusLabel.Text = DebugData.Instance.WiFiStatus.Replace(',', '\n');
                    });
                }
            }).Start();
        }

        private void IPadUpdateCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            this.updateIPadCommunication = false;
        }

        private void ToggleNovaPlus(object sender, RoutedEventArgs e)
        {
            var window = Application.Current.MainWindow;
            if (window == null)
            {
                return;
            }

            // Height is a double, so it is compared within 0.1. A main window 800 high grows to
            // 1920 x 1080, and any other height, including 1080, goes back to 1280 x 800.
            if (Math.Abs(window.Height - DefaultWindowHeight) < 0.1)
            {
                window.Height = NovaPlusWindowHeight;
                window.Width = NovaPlusWindowWidth;
            }
            else
            {
                window.Height = DefaultWindowHeight;
                window.Width = DefaultWindowWidth;
            }
            // Both branches then place the window's top-left corner at 10, 10.
            window.Top = 10;
            window.Left = 10;
        }

        private void ToggleWindowedMode(object sender, RoutedEventArgs e)
        {
            var window = Application.Current.MainWindow;
            if (window == null)
            {
                return;
            }

            // A window in any style other than SingleBorderWindow, such as None, becomes a normal
            // bordered window at 0, 0; a bordered one becomes borderless and maximized.
            if (window.WindowStyle != WindowStyle.SingleBorderWindow)
            {
                window.WindowStyle = WindowStyle.SingleBorderWindow;
                window.WindowState = WindowState.Normal;
                window.Top = 0;
                window.Left = 0;
            }
            else
            {
                window.WindowStyle = WindowStyle.None;
                window.WindowState = WindowState.Maximized;
            }
        }

        private void OnDebugWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.DebugUpdateWindow = true;
        }

        private void OnDebugWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            // With both handlers detached, a later load of this instance no longer sets
            // DebugUpdateWindow back to true.
            this.Loaded -= this.OnDebugWindow_Loaded;
            this.Unloaded -= this.OnDebugWindow_Unloaded;
            this.DebugUpdateWindow = false;
        }

        private void OnPropertyChanged(string property)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling the close and hiding keeps this instance, with its state, available to be
            // shown again.
            e.Cancel = true;
            this.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Ignores text that is not a number, and ignores 0, which would cause a modulo-by-zero in
        /// EndDraw.
        /// </summary>
        private void OnBtnSetPoint_Click(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(this.TxtFrameRateSet.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var setPointHz) && setPointHz != 0)
            {
                DebugData.Instance.FrameRate.SetPointHz = setPointHz;
            }
        }

        private void ButtonRestart_Click(object sender, RoutedEventArgs e)
        {
            DebugData.Instance.CodeEnable.Restart();
        }

        private void ButtonSetFanControl_Click(object sender, RoutedEventArgs e)
        {
            // Cycles 0 Auto, 1 On, 2 Off and back to 0; the initial -1 goes to (-1 + 1) % 3 = 0.
            // The setter marks the settings modified, which enables commit.
            DebugData.Instance.HwInfo.FanControlMode = (DebugData.Instance.HwInfo.FanControlMode + 1) % 3;
        }

        private void ButtonCommitFanControl_Click(object sender, RoutedEventArgs e)
        {
            // The setter calls UpdateUi, so CanCommit turns false while the request stands.
            DebugData.Instance.HwInfo.CommitRequest = true;
        }

        private void ButtonGetFanControl_Click(object sender, RoutedEventArgs e)
        {
            // GetRequest is a plain auto-property, so this raises no change notice.
            DebugData.Instance.HwInfo.GetRequest = true;
        }

        private void ButtonResetState_Click(object sender, RoutedEventArgs e)
        {
            // ResetState notifies on every set, so each click reaches listeners even when it is
            // already true.
            DebugData.Instance.DebugState.ResetState = true;
        }

        private void ActionButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                // The button's caption becomes the action name passed to ActionButtonClicked
                // subscribers; a sender that is not a Button is ignored.
                DebugData.Instance.RaiseActionButtonClicked(button.Content.ToString() ?? string.Empty);
            }
        }
    }
}
