/*
 * Calls three caller-supplied actions at three rates: the high-resolution action on every tick,
 * and the medium and low actions once enough milliseconds have accumulated against their intervals
 * from GeneralSystemSettings. A tick comes from a dedicated thread, a DispatcherTimer, a
 * System.Timers.Timer or the WPF rendering event, chosen by timerType, which DebugData can change
 * at run time. Every tick path calls DebugCheckTimerType and then InvokeTimers, which may marshal
 * to the UI thread before ExecuteTimers runs the actions. Start and Stop only set volatile flags,
 * so each mechanism ends itself on its next tick or loop pass.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

using Jalmetor.NovaScope.Debug;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings;

namespace Jalmetor.NovaScope.ViewModel
{
    /// <summary>
    /// Handles the timing for the UI and cursor translation
    /// Use the 'EUpdateTimerType' to select the implementation, see toolkit to enable selection!
    /// </summary>
    public class UpdateTimer : IDisposable
    {
        #region PUBLIC MEMBERS

        /// <summary>
        /// Creates both timer objects and hooks up their handlers, but nothing runs until Start;
        /// IntervalMsec reads the GeneralSystemSettings instance that is built here from the
        /// reference's current setting.
        /// </summary>
        public UpdateTimer(SettingReference<GeneralSystemSettings> generalSystemSettingsRef,
                            Action lowResolutionAction,
                            Action mediumResolutionAction,
                            Action highResolutionAction)
        {
            this.generalSystemSettingsRef = generalSystemSettingsRef;
            generalSystemSettings = new GeneralSystemSettings(this.generalSystemSettingsRef.Setting);

            dispatcherTimer = new DispatcherTimer(DispatcherPriority.Background);
            dispatcherTimer.Tick += OnUpdateTimer_Tick;

            systemTimer = new System.Timers.Timer();
            systemTimer.Elapsed += OnSystemTimer_Elapsed;

            this.lowResolutionAction = lowResolutionAction;
            this.mediumResolutionAction = mediumResolutionAction;
            this.highResolutionAction = highResolutionAction;
        }

        /// <summary>
        /// High Resolution Interval, should not be >100msec
        /// </summary>
        public int IntervalMsec
        {
            get
            {
                return generalSystemSettings.IntervalHighMsec;
            }

            set
            {
                // The value is held only in the local settings instance; DebugCheckTimerType
                // replaces that instance when the setting reference reports a change, and a value
                // set here is then lost.
                generalSystemSettings.IntervalHighMsec = value;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Starts a thread that execute all three actions, base on the interval settings
        /// </summary>
        public void Start()
        {
            // Clearing the pause means Start also resumes after Toggle; an unknown timer type
            // falls to the default branch and starts nothing.
            pauseThread = false;

            switch (timerType)
            {
                default:
                    break;

                case EUpdateTimerType.Thread:
                    runThread = true;
                    // Each Start creates a new thread; Stop does not join the previous one, so
                    // that thread may still be finishing its last pass.
                    updateThread = new Thread(new ThreadStart(ThreadFunction))
                    {
                        Name = "UpdateThread"
                    };
                    updateThread.Start();
                    break;

                case EUpdateTimerType.DispatcherTimer:
                    runDispatcherTimer = true;
                    dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, IntervalMsec);
                    dispatcherTimer.Start();
                    break;

                case EUpdateTimerType.SystemTimer:
                    runSystemTimer = true;
                    systemTimer.Interval = IntervalMsec;
                    systemTimer.Start();
                    break;

                case EUpdateTimerType.RenderingEvent:
                    runRendererEvent = true;
                    // Subscribes through the application dispatcher so the handler is attached to
                    // the UI thread's rendering loop.
                    Application.Current.Dispatcher.Invoke(() => CompositionTarget.Rendering += CompositionTarget_Rendering);
                    break;
            }
        }

        /// <summary>
        /// Stops the thread
        /// </summary>
        public void Stop()
        {
            // Only clears flags: the thread exits after one more InvokeTimers, while the timers
            // and the rendering handler notice on their next tick, stop or unsubscribe, and still
            // run that tick's actions.
            runRendererEvent = runSystemTimer = runDispatcherTimer = runThread = pauseThread = false;
        }

        public void Toggle()
        {
            // While paused, the thread polls every 100 ms and the timer and rendering handlers
            // return early; Start and Stop both clear the pause.
            pauseThread = !pauseThread;
        }

        #endregion PUBLIC MEMBERS


        #region PRIVATE MEMBERS

        private readonly DispatcherTimer dispatcherTimer;
        private readonly System.Timers.Timer systemTimer;
        private readonly SettingReference<GeneralSystemSettings> generalSystemSettingsRef;
        private GeneralSystemSettings generalSystemSettings;
        private readonly Action highResolutionAction;
        private readonly Action lowResolutionAction;
        private readonly Action mediumResolutionAction;
        private readonly Stopwatch stopwatch = new Stopwatch();
        /// <summary>
        /// Set while a DispatcherTimer or System.Timers tick is running its actions, so an
        /// overlapping tick is dropped instead of running the actions twice.
        /// </summary>
        private volatile bool handlingTimer = false;
        private volatile bool pauseThread = false;
        private volatile bool runDispatcherTimer = false;
        private volatile bool runRendererEvent = false;
        private volatile bool runSystemTimer = false;
        private volatile bool runThread = false;
        /// <summary>
        /// Milliseconds accumulated toward the low and medium intervals; ExecuteTimers resets each
        /// one to zero when its action fires.
        /// </summary>
        private double timerLowMSecPassed = 0;
        private double timerMediumMSecPassed = 0;
        private EUpdateTimerType timerType = EUpdateTimerType.Thread;
        private Thread? updateThread;

        /// <summary>
        /// Thread function for the Thread implementation
        /// </summary>
        private void ThreadFunction()
        {
            while (runThread)
            {
                if (pauseThread)
                {
                    Thread.Sleep(100);
                }
                else
                {
                    // The elapsed time covers the whole previous pass, including its sleep, so the
                    // accumulators track real time; before the stopwatch has ever been started
                    // this adds 0.
                    var elapsedMillis = stopwatch.ElapsedMilliseconds;
                    timerLowMSecPassed += elapsedMillis;
                    timerMediumMSecPassed += elapsedMillis;

                    stopwatch.Restart();

                    try
                    {
                        InvokeTimers();
                    }
                    catch (Exception e)
                    {
                        Logger.Error(CultureInfo.InvariantCulture, $"ThreadFunction: {e.Message}");
                    }

                    var timeSpentSeconds = stopwatch.Elapsed.TotalSeconds;
                    // Sleeps for the interval minus the time the actions took, at least 1 ms: with
                    // IntervalMsec 20 and 7 ms of work it sleeps 13 ms, and with 25 ms of work it
                    // sleeps 1 ms.
                    var waitTime = IntervalMsec - (timeSpentSeconds * 1000);
                    Thread.Sleep(Math.Max(1, (int)waitTime));

                    DebugCheckTimerType();
                }
            }
            try
            {
                InvokeTimers();
            }
            catch (Exception e)
            {
                Logger.Error(CultureInfo.InvariantCulture, $"ThreadFunction: {e.Message}");
            }
        }

        /// <summary>
        /// Update timer tick for the Dispatcher implementation
        /// </summary>
        private void OnUpdateTimer_Tick(object? sender, EventArgs e)
        {
            DebugCheckTimerType();
            if (handlingTimer)
            {
                return;
            }

            if (pauseThread)
            {
                return;
            }

            handlingTimer = true;

            // if stop was called and we still get the event, stop the timer
            if (!runDispatcherTimer)
            {
                dispatcherTimer.Stop();
            }

            // Wall-clock time passed since last tick event
            timerLowMSecPassed += IntervalMsec;
            // The accumulators advance by the configured interval rather than by measured time, so
            // a late tick counts as exactly IntervalMsec.
            timerMediumMSecPassed += IntervalMsec;
            // A changed IntervalMsec reaches the timer only here, so it takes effect from the
            // following tick.
            if (IntervalMsec != (int)dispatcherTimer.Interval.TotalMilliseconds)
            {
                dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, IntervalMsec);
            }

            // try/finally clears the flag even when an action throws; the exception itself is not
            // caught here and reaches the dispatcher.
            try
            {
                InvokeTimers();
            }
            finally
            {
                handlingTimer = false;
            }
        }

        /// <summary>
        /// Update timer tick for the System.Timers implementation
        /// </summary>
        private void OnSystemTimer_Elapsed(object? sender, ElapsedEventArgs e)
        {
            DebugCheckTimerType();
            // System.Timers.Timer raises Elapsed on thread-pool threads, so ticks can overlap;
            // this flag makes an overlapping tick return early.
            if (handlingTimer)
            {
                return;
            }

            if (pauseThread)
            {
                return;
            }

            handlingTimer = true;

            // if stop was called and we still get the event, stop the timer
            if (!runSystemTimer)
            {
                systemTimer.Stop();
            }

            // Wall-clock time passed since last tick event
            timerLowMSecPassed += IntervalMsec;
            timerMediumMSecPassed += IntervalMsec;
            if (IntervalMsec != systemTimer.Interval)
            {
                systemTimer.Interval = IntervalMsec;
            }

            try
            {
                InvokeTimers();
            }
            catch (Exception ex)
            {
                // Unlike the dispatcher handler, this one logs and swallows failures and then
                // resets handlingTimer.
                Logger.Error(CultureInfo.InvariantCulture, "UpdateTimer: OnSystemTimer_Elapsed failed to invoke all timers!", ex);
            }

            handlingTimer = false;
        }

        /// <summary>
        /// Timer tick event for the renederer with 60/120hz
        /// </summary>
        private void CompositionTarget_Rendering(object? sender, EventArgs e)
        {
            DebugCheckTimerType();

            if (pauseThread)
            {
                return;
            }

            if (!runRendererEvent)
            {
                CompositionTarget.Rendering -= CompositionTarget_Rendering;
            }

            // Rendering fires once per frame, so the high action runs on every frame regardless of
            // IntervalMsec, while the accumulators use the measured time between frames.
            var elapsedMillis = stopwatch.ElapsedMilliseconds;
            timerLowMSecPassed += elapsedMillis;
            timerMediumMSecPassed += elapsedMillis;

            stopwatch.Restart();

            InvokeTimers();
        }

        /// <summary>
        /// Execute all three actions
        /// </summary>
        private void InvokeTimers()
        {
            Application app = Application.Current;

            // Marshals only when the debug flag asks for it and the caller is off the UI thread;
            // Invoke is synchronous, so the thread mode's stopwatch still includes the actions'
            // run time.
            if (DebugData.Instance.CodeEnable.UpdateActionsOnUiThread &&
                app is not null &&
                app.Dispatcher.CheckAccess() == false)
            {
                Application.Current.Dispatcher.Invoke(ExecuteTimers);
            }
            else
            {
                ExecuteTimers();
            }
        }

        private void ExecuteTimers()
        {
            highResolutionAction();

            // The thresholds come from the current settings instance; with IntervalMsec 20 and
            // IntervalMediumMsec 100, the medium action runs on every fifth tick of the timer
            // modes.
            if (timerMediumMSecPassed >= generalSystemSettings.IntervalMediumMsec)
            {
                // Resetting to zero drops any excess: 105 accumulated against 100 restarts from 0,
                // not from 5.
                timerMediumMSecPassed = 0;
                mediumResolutionAction();
            }

            if (timerLowMSecPassed >= generalSystemSettings.IntervalLowMsec)
            {
                timerLowMSecPassed = 0;
                lowResolutionAction();
            }
        }

        /// <summary>
        /// The debug tool can set the interval thought the registry, this allows this function to detect it and update NovaScope
        /// </summary>
        private void DebugCheckTimerType()
        {
            if (generalSystemSettingsRef.IsChanged)
            {
                generalSystemSettingsRef.Update();
                generalSystemSettings = new GeneralSystemSettings(generalSystemSettingsRef.Setting);
            }

            // Registry changed
            if (timerType != DebugData.Instance.CodeEnable.TimerType)
            {
                timerType = DebugData.Instance.CodeEnable.TimerType;
                // Restarts only when a mechanism is running; otherwise the new type takes effect
                // at the next Start. Because this runs inside a tick, the old mechanism ends
                // itself as Stop describes.
                if (runThread || runDispatcherTimer || runSystemTimer || runRendererEvent)
                {
                    Stop();
                    Start();
                }
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            systemTimer.Dispose();
        }

        #endregion PRIVATE MEMBERS
    }
}
