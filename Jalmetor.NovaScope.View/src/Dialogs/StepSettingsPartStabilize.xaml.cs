/*
 * Code-behind for the stabilize-step settings panel. It mirrors the calibrate flag and calibrate
 * start time of a StabilizeStepDetails, found inside a ManeuverStepSettings data context, into
 * dependency properties. On a context change it moves its PropertyChanged subscription, copies the
 * values in, and hides itself when there is no stabilize step. Start-time and duration changes
 * check that calibration starts at least one minute before the step ends. Valid starts are written
 * back to the settings range; invalid ones raise an error flag whose callback fills the error
 * text. The calibrate flag flows both ways between the control and the details.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.Gat;
using Jalmetor.NovaScope.Settings.LanguageStore;

namespace Jalmetor.NovaScope.View.Dialogs;

public partial class StepSettingsPartStabilize
{
    /// <summary>
    /// Margin kept free at the end of the step: with a 5:00 duration, calibration may start no
    /// later than 4:00.
    /// </summary>
    public static readonly TimeSpan CalibrateSpareTime = new (0, 1, 0);

    /// <summary>
    /// Changing it only triggers a recheck; the check itself reads Duration from the step details,
    /// not this value.
    /// </summary>
    public static readonly DependencyProperty StepDurationProperty = 
        DependencyProperty.Register(nameof(StepDuration), 
            typeof(TimeSpan),
            typeof(StepSettingsPartStabilize),
            new PropertyMetadata(TimeSpan.Zero, OnStepDurationPropertyChanged));

    public static readonly DependencyProperty IsCalibrateEnabledProperty =
        DependencyProperty.Register(nameof(IsCalibrateEnabled),
            typeof(bool),
            typeof(StepSettingsPartStabilize),
            new PropertyMetadata(false, OnIsCalibrateEnabledPropertyChanged));

    public static readonly DependencyProperty CalibrateStartAtTimeProperty = 
        DependencyProperty.Register(nameof(CalibrateStartAtTime),
            typeof(TimeSpan),
            typeof(StepSettingsPartStabilize),
            new PropertyMetadata(TimeSpan.Zero, OnCalibrateStartAtTimePropertyChanged));

    public static readonly DependencyProperty IsCalibrateStartAtTimeInErrorProperty = 
        DependencyProperty.Register(nameof(IsCalibrateStartAtTimeInError),
            typeof(bool),
            typeof(StepSettingsPartStabilize),
            new PropertyMetadata(false, OnIsCalibrateStartAtTimeInErrorPropertyChanged));

    /// <summary>
    /// Null unless the data context is a ManeuverStepSettings whose StepDetails is a
    /// StabilizeStepDetails; every change callback tests it first, so nothing is validated or
    /// written without a stabilize step.
    /// </summary>
    private StabilizeStepDetails typedDataContext;

    public StepSettingsPartStabilize()
    {
        InitializeComponent();

        DataContextChanged += StepSettingsPartStabilize_DataContextChanged;
    }

    /// <summary>
    /// Null whenever typedDataContext is null, which CheckDurationError uses as its guard.
    /// </summary>
    public SettingsValueMinMax<TimeSpan> CalibrateStartRange => this.typedDataContext?.CalibrateStartAtTime;
    public TimeSpan StepDuration
    {
        get => (TimeSpan)this.GetValue(StepDurationProperty);
        set => this.SetValue(StepDurationProperty, value);
    }

    public bool IsCalibrateEnabled
    {
        get => (bool) this.GetValue(IsCalibrateEnabledProperty);

        private set => this.SetValue(IsCalibrateEnabledProperty, value);
    }

    public TimeSpan CalibrateStartAtTime
    {
        get => (TimeSpan) this.GetValue(CalibrateStartAtTimeProperty);

        private set => this.SetValue(CalibrateStartAtTimeProperty, value);
    }

    public bool IsCalibrateStartAtTimeInError
    {
        get => (bool)this.GetValue(IsCalibrateStartAtTimeInErrorProperty);

        private set => this.SetValue(IsCalibrateStartAtTimeInErrorProperty, value);
    }

    private static void OnStepDurationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is StepSettingsPartStabilize { typedDataContext: not null } stepSettingsPartStabilize)
        {
            stepSettingsPartStabilize.CheckDurationError();
        }
    }
    
    private static void OnIsCalibrateEnabledPropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        if (d is StepSettingsPartStabilize { typedDataContext: not null } stepSettingsPartStabilize)
        {
            if (e.NewValue is bool isCalibrateEnabled)
            {
                if (stepSettingsPartStabilize.typedDataContext != null)
                {
                    stepSettingsPartStabilize.typedDataContext.CalibrateEnable = isCalibrateEnabled;
                }
            }
        }
    }

    private static void OnCalibrateStartAtTimePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is StepSettingsPartStabilize { typedDataContext: not null } stepSettingsPartStabilize)
        {
            stepSettingsPartStabilize.CheckDurationError();
        }
    }

    private static void OnIsCalibrateStartAtTimeInErrorPropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        if (d is StepSettingsPartStabilize { typedDataContext: not null } stepSettingsPartStabilize)
        {
            if (stepSettingsPartStabilize.IsCalibrateStartAtTimeInError)
            {
                // The message receives the range minimum and the latest allowed start, both as
                // m:ss. With a 0:40 duration the difference is negative and is shown as "0:00".
                var stepDuration = stepSettingsPartStabilize.typedDataContext.Duration.Value;
                stepSettingsPartStabilize.CalibrateStartAtTimeErrorText.Text = LanguageStore.Instance.GetFormattedString("ManeuverSettings.DurationError",
                    stepSettingsPartStabilize.CalibrateStartRange?.Min.ToString(@"m\:ss") ?? String.Empty,  (stepDuration - CalibrateSpareTime).TotalSeconds < 0 ? "0:00" : (stepDuration - CalibrateSpareTime).ToString(@"m\:ss"));
            }
            else
            {
                stepSettingsPartStabilize.CalibrateStartAtTimeErrorText.Text = string.Empty;
            }
        }
    }

    /// <summary>
    /// Example: duration 3:00 gives a latest start of 2:00; a start of 1:45 is accepted and stored,
    /// while 2:30 sets the error flag.
    /// </summary>
    private void CheckDurationError()
    {
        if (CalibrateStartRange != null)
        {
            var startTime = this.CalibrateStartAtTime;
            var maxStartTime = this.typedDataContext?.Duration.Value - CalibrateSpareTime;
            if (startTime <= maxStartTime)
            {
                this.IsCalibrateStartAtTimeInError = false;

                // Only accepted values reach the settings, so while in error the settings keep the
                // last valid start.
                this.CalibrateStartRange.Value = this.CalibrateStartAtTime;
            }
            else
            {
                // Dependency-property callbacks fire only when the value changes, so the error
                // text is rebuilt when the flag flips, not on each further invalid edit.
                this.IsCalibrateStartAtTimeInError = true;
            }
        }
    }


    private void StepSettingsPartStabilize_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Detach from the previous details so their later changes no longer update this panel.
        if (e.OldValue is ManeuverStepSettings oldDetails && oldDetails.StepDetails is StabilizeStepDetails old)
        {
            old.PropertyChanged -= this.StepDetails_PropertyChanged;
        }

        if (e.NewValue is ManeuverStepSettings newDetails && newDetails.StepDetails is StabilizeStepDetails newValue)
        {
            newValue.PropertyChanged += this.StepDetails_PropertyChanged;
        }

        // Assigned before the values are copied in, so the callbacks those assignments trigger act
        // on the new details. The calibrate callback writes the same flag back, and the start-time
        // callback revalidates. For a non-matching context the callbacks see null and skip.
        this.typedDataContext = (e.NewValue as ManeuverStepSettings)?.StepDetails as StabilizeStepDetails;
        this.IsCalibrateEnabled = this.typedDataContext?.CalibrateEnable ?? false;
        this.CalibrateStartAtTime = this.typedDataContext?.CalibrateStartAtTime.Value ?? TimeSpan.Zero;
        
        // Hidden rather than Collapsed, so the panel still takes up its layout space.
        this.Visibility = this.typedDataContext != null ? Visibility.Visible : Visibility.Hidden;
    }

    private void StepDetails_PropertyChanged(Object sender, PropertyChangedEventArgs e)
    {
        if (sender is StabilizeStepDetails stepDetails)
        {
            // Only CalibrateEnable is mirrored back from the details; other property changes are
            // ignored.
            if (e.PropertyName == nameof(StabilizeStepDetails.CalibrateEnable))
            {
                IsCalibrateEnabled = stepDetails.CalibrateEnable;
            }
        }
    }
}
