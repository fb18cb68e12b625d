/*
 * Edits the arm-cuff settings of one maneuver step in a WPF control whose DataContext is a
 * ManeuverStepSettings carrying ArmCuffStepDetails. When the DataContext changes, the interval,
 * count and enable flag are copied into dependency properties. Edits to them run UpdateIsInError,
 * which checks them against the details' min/max ranges and the step duration. Accepted values are
 * written back into the details, and the error flags' change callbacks rebuild the localized error
 * texts. Every property callback does nothing while typedDataContext is null, and
 * DataContextChanged relies on that to load values without validating them.
 */
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.Gat;
using Jalmetor.NovaScope.Settings.LanguageStore;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Jalmetor.NovaScope.View.Dialogs;

public partial class StepSettingsPartArmCuff : UserControl
{
    /// <summary>
    /// Changing this only triggers revalidation; UpdateIsInError reads the step duration from the
    /// details' Duration, not from this property.
    /// </summary>
    public static readonly DependencyProperty StepDurationProperty = DependencyProperty.Register("StepDuration", typeof(TimeSpan), typeof(StepSettingsPartArmCuff), new PropertyMetadata(TimeSpan.Zero, OnStepDurationPropertyChanged));

    /// <summary>
    /// A change is copied into the details' ArmCuffEnable and decides whether the interval and
    /// count grids are shown.
    /// </summary>
    public static readonly DependencyProperty IsArmCuffEnabledProperty = DependencyProperty.Register("IsArmCuffEnabled", typeof(bool), typeof(StepSettingsPartArmCuff), new PropertyMetadata(false, OnIsArmCuffEnabledPropertyChanged));

    public static readonly DependencyProperty ArmCuffIntervalProperty = DependencyProperty.Register("ArmCuffInterval", typeof(TimeSpan), typeof(StepSettingsPartArmCuff), new PropertyMetadata(TimeSpan.Zero, OnArmCuffIntervalPropertyChanged));

    /// <summary>
    /// The two error flags drive the error texts: each change of either flag rebuilds both texts
    /// through UpdateCountErrorText.
    /// </summary>
    public static readonly DependencyProperty IsArmCuffIntervalInErrorProperty = DependencyProperty.Register("IsArmCuffIntervalInError", typeof(bool), typeof(StepSettingsPartArmCuff), new PropertyMetadata(false, OnIsArmCuffIntervalInErrorPropertyChanged));

    public static readonly DependencyProperty ArmCuffCountProperty = DependencyProperty.Register("ArmCuffCount", typeof(int), typeof(StepSettingsPartArmCuff), new PropertyMetadata(0, OnArmCuffCountPropertyChanged));

    public static readonly DependencyProperty IsArmCuffCountInErrorProperty = DependencyProperty.Register("IsArmCuffCountInError", typeof(bool), typeof(StepSettingsPartArmCuff), new PropertyMetadata(false, OnIsArmCuffCountInErrorPropertyChanged));

    /// <summary>
    /// Null when the DataContext is not a ManeuverStepSettings whose StepDetails are
    /// ArmCuffStepDetails; it is also cleared briefly while a new DataContext is loaded.
    /// </summary>
    private ArmCuffStepDetails? typedDataContext;

    /// <summary>
    /// Both ranges are read live from the current details, so they follow a DataContext change
    /// without being cached.
    /// </summary>
    public SettingsValueMinMax<TimeSpan>? ArmCuffIntervalRange => typedDataContext?.ArmCuffInterval;

    public SettingsValueMinMax<int>? ArmCuffCountRange => typedDataContext?.ArmCuffCount;

    public TimeSpan StepDuration
    {
        get { return (TimeSpan)GetValue(StepDurationProperty); }
        set { SetValue(StepDurationProperty, value); }
    }

    public bool IsArmCuffEnabled
    {
        get { return (bool)GetValue(IsArmCuffEnabledProperty); }
        private set { SetValue(IsArmCuffEnabledProperty, value); }
    }

    public TimeSpan ArmCuffInterval
    {
        get { return (TimeSpan)GetValue(ArmCuffIntervalProperty); }
        private set { SetValue(ArmCuffIntervalProperty, value); }
    }

    public bool IsArmCuffIntervalInError
    {
        get { return (bool)GetValue(IsArmCuffIntervalInErrorProperty); }
        private set { SetValue(IsArmCuffIntervalInErrorProperty, value); }
    }

    public int ArmCuffCount
    {
        get { return (int)GetValue(ArmCuffCountProperty); }
        private set { SetValue(ArmCuffCountProperty, value); }
    }

    public bool IsArmCuffCountInError
    {
        get { return (bool)GetValue(IsArmCuffCountInErrorProperty); }
        private set { SetValue(IsArmCuffCountInErrorProperty, value); }
    }

    private static void OnStepDurationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is StepSettingsPartArmCuff userControl && userControl.typedDataContext is not null)
        {
            userControl.UpdateIsInError();
        }
    }

    private static void OnIsArmCuffEnabledPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is StepSettingsPartArmCuff userControl && userControl.typedDataContext is not null)
        {
            if (e.NewValue is bool newValue)
            {
                if (userControl.typedDataContext is not null)
                {
                    userControl.typedDataContext.ArmCuffEnable = newValue;
                }
            }

            userControl.UpdateVisibilities();
        }
    }

    private static void OnArmCuffIntervalPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is StepSettingsPartArmCuff userControl && userControl.typedDataContext is not null)
        {
            userControl.UpdateIsInError();
        }
    }

    private static void OnIsArmCuffIntervalInErrorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is StepSettingsPartArmCuff userControl && userControl.typedDataContext is not null)
        {
            userControl.UpdateCountErrorText();
        }
    }

    private static void OnArmCuffCountPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is StepSettingsPartArmCuff userControl && userControl.typedDataContext is not null)
        {
            userControl.UpdateIsInError();
        }
    }

    private static void OnIsArmCuffCountInErrorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is StepSettingsPartArmCuff userControl && userControl.typedDataContext is not null)
        {
            userControl.UpdateCountErrorText();
        }
    }

    public StepSettingsPartArmCuff()
    {
        InitializeComponent();

        DataContextChanged += StepSettingsPartArmCuff_DataContextChanged;
    }

    private void StepSettingsPartArmCuff_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Assigned only after the interval and count below are set, so neither is validated against
        // the other value of the previous details; validation then runs once against the new details.
        ArmCuffStepDetails? newDetails = (e.NewValue as ManeuverStepSettings)?.StepDetails as ArmCuffStepDetails;
        typedDataContext = null;

        ArmCuffInterval = newDetails?.ArmCuffInterval.Value ?? TimeSpan.Zero;
        ArmCuffCount = newDetails?.ArmCuffCount.Value ?? 0;

        typedDataContext = newDetails;

        // Set after typedDataContext so its callback can write the flag back into the details. If
        // the flag keeps its old value, no callback fires, which is why visibilities are updated
        // explicitly at the end.
        IsArmCuffEnabled = typedDataContext?.ArmCuffEnable ?? false;

        if (typedDataContext is not null)
        {
            UpdateIsInError();
        }

        // The whole control collapses for steps whose details are not arm-cuff details.
        Visibility = typedDataContext is not null ? Visibility.Visible : Visibility.Collapsed;

        UpdateVisibilities();
    }

    private void UpdateVisibilities()
    {
        // The "== false" test hides the grids only when a range exists and is marked unused; a
        // null range does not hide them here.
        if (!IsArmCuffEnabled || ArmCuffIntervalRange?.IsUsed == false)
        {
            IntervalGrid.Visibility = Visibility.Collapsed;
            CountGrid.Visibility = Visibility.Collapsed;

            return;
        }

        IntervalGrid.Visibility = Visibility.Visible;

        // Falls back to EGATStepName.Start when the DataContext is not a ManeuverStepSettings,
        // which leaves the count grid visible.
        EGATStepName stepName = (DataContext as ManeuverStepSettings)?.StepName ?? EGATStepName.Start;

        if (stepName == EGATStepName.StepStandUpFromSitting ||
            stepName == EGATStepName.StepStandUpFromSupine)
        {
            CountGrid.Visibility = Visibility.Collapsed;
            return;
        }

        CountGrid.Visibility = Visibility.Visible;
    }

    private void UpdateIsInError()
    {
        // Both ranges exist only when details are loaded; without them both flags are forced to
        // true.
        if (ArmCuffIntervalRange is SettingsValueMinMax<TimeSpan> intervalValue &&
            ArmCuffCountRange is SettingsValueMinMax<int> countValue)
        {
            TimeSpan interval = ArmCuffInterval;

            if (typedDataContext is not null)
            {
                // The bounds are inclusive, and only an in-range interval is stored in the
                // details, so Value keeps the last accepted interval.
                if (interval >= intervalValue.Min &&
                    interval <= intervalValue.Max)
                {
                    IsArmCuffIntervalInError = false;
                    intervalValue.Value = interval;
                }
                else
                {
                    IsArmCuffIntervalInError = true;
                    // Called directly because the flag's callback fires only when the flag
                    // changes; if it was already true, the text would otherwise not be refreshed.
                    UpdateCountErrorText();
                }

                // The check uses the interval even when that interval is out of range. Example:
                // interval 0:30 and count 5 give 150 s, so with a 120 s step the count is in error
                // even if 5 lies within its min/max.
                double totalArmCuffDuration = interval.TotalSeconds * ArmCuffCount;
                double stepDuration = typedDataContext.Duration.Value.TotalSeconds;

                if (ArmCuffCount >= countValue.Min &&
                    ArmCuffCount <= countValue.Max &&
                    totalArmCuffDuration <= stepDuration)
                {
                    IsArmCuffCountInError = false;
                    countValue.Value = ArmCuffCount;
                }
                else
                {
                    IsArmCuffCountInError = true;
                    // As with the interval, this refreshes the text when the flag was already
                    // true, because the suggested count may have changed.
                    UpdateCountErrorText();
                }
            }
        }
        else
        {
            IsArmCuffIntervalInError = true;
            IsArmCuffCountInError = true;
        }
    }

    private void UpdateCountErrorText()
    {
        if (IsArmCuffCountInError && ArmCuffCountRange is not null && typedDataContext is not null)
        {
            int min = ArmCuffCountRange.Min;
            int max = ArmCuffCountRange.Max;
            // The suggested count is how many whole intervals fit into the step, clamped to [min,
            // max]. Example: a 120 s step with a 0:50 interval gives 2.4, truncated to 2; with min
            // 3 it becomes 3.
            int areYouSureCount = Math.Min(Math.Max((int)(typedDataContext.Duration.Value.TotalSeconds / ArmCuffInterval.TotalSeconds), min), max);

            ArmCuffCountErrorText.Text = LanguageStore.Instance.GetFormattedString("ManeuverSettings.ArmCuffCountError", min, areYouSureCount);
        }
        else
        {
            ArmCuffCountErrorText.Text = string.Empty;
        }

        if (IsArmCuffIntervalInError && ArmCuffIntervalRange is not null)
        {
            // Shows the range minimum and the details' stored Value, which is the last accepted
            // interval, both formatted as minutes:seconds.
            ArmCuffIntervalErrorText.Text = LanguageStore.Instance.GetFormattedString("ManeuverSettings.ArmCuffIntervalError", ArmCuffIntervalRange?.Min.ToString("m\\:ss") ?? string.Empty, ArmCuffIntervalRange?.Value.ToString("m\\:ss") ?? string.Empty);
        }
        else
        {
            ArmCuffIntervalErrorText.Text = string.Empty;
        }
    }
}
