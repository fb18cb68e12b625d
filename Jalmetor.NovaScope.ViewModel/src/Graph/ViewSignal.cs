/*
 * Binds one model Signal to the UI of its containing ViewMeasurement. It computes the displayed
 * value, its text, the heart rate source label and the alarm priority. Where the value comes from
 * depends on the measurement mode (live, cursor or range selection), and range averages are cached
 * between reads. The owner calls UpdateUI and UpdateAlarmPriority to push change notifications. It
 * must also call Dispose to unhook the heart rate SourceChanged event; the finalizer only logs an
 * error when that was missed.
 */
using Jalmetor.NovaScope.Debug;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model;
using Jalmetor.NovaScope.Model.Algorithms;
using Jalmetor.NovaScope.Model.LargeList;
using Jalmetor.NovaScope.Settings.Helpers;
using Jalmetor.NovaScope.Settings.LanguageStore;
using Jalmetor.NovaScope.ViewModel.Views;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;

namespace Jalmetor.NovaScope.ViewModel.Graph
{
    /// <summary>Adds a ViewValue interface to a Signal</summary>

    public class ViewSignal : INotifyPropertyChanged, IDisposable
    {
        #region Delegates

        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        #endregion Delegates

        #region Member variables

        /// <summary>
        /// Supplies the mode flags, cursor position, active measurement and graph tool that the
        /// value properties read.
        /// </summary>
        private readonly ViewMeasurement containingViewMeasurement;

        /// <summary>My idea is this: By storing HeartRate differently, people who want to use other meta-signal types
        /// won't have to have a reference to this file. Who knows, they could decide to encode it another way, though...
        /// as long as we're all consistent.
        /// </summary>
        private readonly bool isHeartRate;

        private EAlarmPriority alarmPriority;
        /// <summary>
        /// Range cache used by CurrentValue in SelectRange mode; NaN means nothing is cached, and
        /// since NaN never equals itself, the first comparison always triggers a calculation.
        /// </summary>
        private double previousAverage = double.NaN;
        private double previousRangeEnd = double.NaN;
        private double previousRangeStart = double.NaN;
        private ViewSignalData viewSignalData;

        #endregion Member variables

        #region Initialization

        public ViewSignal(ViewMeasurement measurement, Signal signal, ViewSignalData viewSignalData)
        {
            this.containingViewMeasurement = measurement;

            this.Signal = signal;
            this.viewSignalData = viewSignalData;

            this.isHeartRate = this.Signal.SignalIdentifier == ESignalIdentifier.Hr;

            // Only a HeartRateSignal raises SourceChanged; other heart rate signals take their
            // source from a separate HrSource signal in SignalSource.
            if (this.isHeartRate && signal is HeartRateSignal)
            {
                ((HeartRateSignal)signal).SourceChanged += this.HrSourceChanged;
            }
        }

        #endregion Initialization

        #region Properties

        public Signal Signal { get; }

        public bool Disposed { get; private set; }

        public ViewSignalData ViewSignalData
        {
            get
            {
                return this.viewSignalData;
            }

            set
            {
                this.viewSignalData = value;
                this.OnPropertyChanged(nameof(this.ViewSignalData));
            }
        }

        public bool ShowSignalSource => !string.IsNullOrEmpty(this.SignalSource);

        public bool IsEcgSignal => this.ViewSignalData.IsEcgSignal;

        public string SignalSource
        {
            get
            {
                if (this.isHeartRate)
                {
                    if (this.Signal is HeartRateSignal hrSignal)
                    {
                        return LanguageStore.Instance.GetString("EHeartRateSource." + hrSignal.CurrentSource.ToString());
                    }
                    else if (this.CursorPosition > 0.0)
                    {
                        // For a heart rate signal that is not a HeartRateSignal, the source is
                        // read from the active measurement's HrSource signal at the cursor; with
                        // the cursor at 0 or below, or no such signal, the label is empty.
                        var origHrSignal = this.containingViewMeasurement.ActiveMeasurement?
                            .Signals.FirstOrDefault(s => s.SignalIdentifier == ESignalIdentifier.HrSource);

                        if (origHrSignal != null)
                        {
                            var val = origHrSignal.AsILargeListDouble?.GetSourceValueAt(this.CursorPosition) ?? -1;
                            // The sample is rounded and used only if it is a defined enum value,
                            // otherwise 0; for example 2.4 gives 2 if 2 is defined, and a missing
                            // list gives -1, which maps to 0 unless -1 is defined.
                            var hrSource = (EHeartRateSource)(Enum.IsDefined(typeof(EHeartRateSource), (int)Math.Round(val)) ? (int)Math.Round(val) : 0);
                            return LanguageStore.Instance.GetString("EHeartRateSource." + hrSource.ToString());
                        }
                    }
                }

                return string.Empty;
            }
        }

        public double CursorPosition => this.containingViewMeasurement.CursorPosition;

        public double CurrentValue
        {
            get
            {
                // NaN is returned when the object is disposed or the signal has no double list,
                // and CurrentValueString shows NaN as "---".
                double currentValue = double.NaN;

                if (!this.Disposed && this.Signal.AsILargeListDouble != null)
                {
                    // The checks run in order: pure live mode shows the last sample average; other
                    // live mode shows the view value at the time base's screen time (-1 without an
                    // active measurement); range selection shows the range average; anything else
                    // shows the view value at the cursor.
                    if (this.containingViewMeasurement.IsJustLiveMode)
                    {
                        currentValue = this.Signal.AsILargeListDouble.LastSampleAverage;
                    }
                    else if (this.containingViewMeasurement.IsLiveMode)
                    {
                        currentValue = this.Signal.AsILargeListDouble.GetViewValueAt(
                            this.containingViewMeasurement.ActiveMeasurement?.TimeBase.ScreenTime ?? -1.0, false);
                    }
                    else if (this.containingViewMeasurement.GraphContainerData.Tool == EGraphTool.SelectRange)
                    {
                        //Using this property to average is extremely expensive. Mouse events are processed even
                        //when the mouse is not being moved. This means that when the property is accessed to bind to
                        //UI elements, it was being recalculated constantly, maxing out the CPU. The 'previousAverage'
                        //is used to only recalculate when the range actually changes.

                        if (this.containingViewMeasurement.ActiveMeasurement?.RangeSelection == null)
                        {
                            Logger.Error("ViewSignal.CurrentValue: this.containingViewMeasurement.ActiveMeasurement.RangeSelection is null");
                            // Range mode needs a selection; the error is logged and then thrown to
                            // whoever reads the property, usually a binding.
                            throw new NullReferenceException("this.containingViewMeasurement.ActiveMeasurement.RangeSelection is null");
                        }

                        //The reason to store these values is because CursorPosition and
                        //the RangeSelection.End properties goes onto collecteing mouse move events, creating
                        //a synchrnoized task every single mouse move, the result is MAD CPU USAGE WTF
                        double rangeStart = this.CursorPosition;
                        double rangeEnd = this.containingViewMeasurement.ActiveMeasurement.RangeSelection.End;

                        // Use this because we only want to calculate when the cursor position has changed
                        if (Mouse.LeftButton == MouseButtonState.Released)
                        {
                            // Recomputes only when either bound has moved; for example, after a
                            // drag from 10 to 20 ends, the first read computes the average and
                            // later reads reuse it until the cursor or the end changes.
                            if (rangeStart != this.previousRangeStart || rangeEnd != this.previousRangeEnd)
                            {
                                this.previousRangeStart = rangeStart;
                                this.previousRangeEnd = rangeEnd;

                                currentValue = this.Signal.AsILargeListDouble.GetAverageOverRange(rangeStart, rangeEnd);
                                this.previousAverage = currentValue;
                            }
                            else
                            {
                                currentValue = this.previousAverage;
                            }
                        }
                        else
                        {
                            currentValue = this.previousAverage;
                        }
                    }
                    else
                    {
                        //We here should always use GetViewValue - otherwise we can get current values for screentTimes in the
                        //future (whihc makes no sense)
                        currentValue = this.Signal.AsILargeListDouble.GetViewValueAt(this.CursorPosition, false);

                        // Clearing the cache here makes a later range selection over the same
                        // bounds recalculate instead of returning an old average.
                        this.previousRangeStart = double.NaN;
                        this.previousRangeEnd = double.NaN;
                        this.previousAverage = double.NaN;
                    }
                }

                return currentValue;
            }
        }

        /// <summary>
        /// Reads CurrentValue twice; in range mode the second read is served from the cache, while
        /// in other modes both reads query the signal.
        /// </summary>
        public string CurrentValueString => !double.IsNaN(this.CurrentValue)
                    ? this.CurrentValue.ToString(this.viewSignalData.CurrentValueFormat, CultureInfo.InvariantCulture)
                    : "---";

        /// <summary>
        /// The computed priority is exposed only in pure live mode; every other mode shows None
        /// while the field keeps its last value.
        /// </summary>
        public EAlarmPriority AlarmPriority => this.containingViewMeasurement.IsJustLiveMode
                    ? this.alarmPriority
                    : EAlarmPriority.None;

        #endregion Properties

        #region Methods: public

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public override string ToString()
        {
            return $"{this.Signal.Name} ({this.Signal.SourceType})";
        }

        #endregion Methods: public

        #region Methods: internal

        internal void UpdateUI()
        {
            // All notifications are skipped when the debug switch UpdateSignalControls is off.
            if (DebugData.Instance.CodeEnable.UpdateSignalControls)
            {
                this.OnPropertyChanged(nameof(this.CursorPosition));
                this.OnPropertyChanged(nameof(this.CurrentValue));
                this.OnPropertyChanged(nameof(this.CurrentValueString));
                this.OnPropertyChanged(nameof(this.SignalSource));
                this.OnPropertyChanged(nameof(this.ShowSignalSource));
            }
        }

        internal void UpdateAlarmPriority()
        {
            if (!this.Disposed)
            {
                // No priority is computed before the signal has source data, so the field keeps
                // its previous value.
                if (this.Signal?.AsILargeListDouble != null && this.Signal.AsILargeListDouble.SourceDataCount > 0)
                {
                    var prevPrio = this.alarmPriority;

                    // The first alarm level whose test accepts the current value wins, so the
                    // order of AlarmLevels decides the priority; the change event fires only when
                    // the priority differs from before.
                    this.alarmPriority = this.Signal.AlarmLevels.ToList().FirstOrDefault(lvl => lvl.Test(this.CurrentValue)).Priority;

                    if (prevPrio != this.alarmPriority)
                    {
                        this.OnPropertyChanged(nameof(this.AlarmPriority));
                    }
                }
            }
        }

        #endregion Methods: internal

        #region Methods: protected

        protected virtual void Dispose(bool disposing)
        {
            if (!this.Disposed)
            {
                if (disposing)
                {
                    // Only the managed path unhooks the event; from the finalizer the event source
                    // is left untouched and an error is logged instead.
                    if (this.Signal is HeartRateSignal hrSignal)
                    {
                        hrSignal.SourceChanged -= this.HrSourceChanged;
                    }
                }
                else
                {
                    Logger.Error("ViewSignal: Dispose(false) was called, please call IDisposable.Dispose()!");
                }
            }

            // Set on every call, so repeated Dispose calls change nothing further, and
            // CurrentValue returns NaN from then on.
            this.Disposed = true;
        }

        #endregion Methods: protected

        #region Methods: private

        private void HrSourceChanged(object sender, EventArgs e)
        {
            // Raised from the signal's source change so bindings re-read the label and its
            // visibility.
            this.OnPropertyChanged("SignalSource");
            this.OnPropertyChanged("ShowSignalSource");
        }

        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Methods: private

        #region Finalizer

        /// <summary>Enforces the use of IDisposable, since an object referenced by events from another might
        /// not get garbage collected.
        /// </summary>
        //WARNING: Please do NOT remove this, it's here to help us find bugs
        ~ViewSignal()
        {
            this.Dispose(disposing: false);
        }

        #endregion Finalizer
    }
}
