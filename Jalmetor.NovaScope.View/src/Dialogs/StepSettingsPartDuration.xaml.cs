/*
 * Edits the duration of a maneuver step whose details implement IDurationDetails, and shows the
 * control only when the data context is a ManeuverStepSettings with such details. Each change to
 * the Duration dependency property is checked against the Min and Max of the details' range. An
 * in-range value is written into the range's Value; an out-of-range one sets IsDurationInError
 * instead, and that flag's callback fills or clears the error text. The details are looked up from
 * DataContext on every access rather than cached.
 */
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.Gat;
using Jalmetor.NovaScope.Settings.LanguageStore;
using Jalmetor.NovaScope.View.Dialogs;
using System;
using System.Windows;
using System.Windows.Controls;


namespace Jalmetor.NovaScope.View.Dialogs
{
  public partial class StepSettingsPartDuration : UserControl
  {
    public StepSettingsPartDuration()
    {
      InitializeComponent();
      DataContextChanged += StepSettingsPartDuration_DataContextChanged;
    }

    /// <summary>
    /// UpdateIsDurationInError treats a null result here as an error.
    /// </summary>
    public SettingsValueMinMax<TimeSpan>? DurationRange => TypedDataContext?.Duration;

    public TimeSpan Duration
    {
      get => (TimeSpan)GetValue(DurationProperty);
      private set => SetValue(DurationProperty, value);
    }
    public static readonly DependencyProperty DurationProperty = DependencyProperty.Register("Duration", typeof(TimeSpan), typeof(StepSettingsPartDuration), new PropertyMetadata(TimeSpan.Zero, OnDurationPropertyChanged));

    public bool IsDurationInError
    {
      get => (bool)GetValue(IsDurationInErrorProperty);
      private set => SetValue(IsDurationInErrorProperty, value);
    }

    public static readonly DependencyProperty IsDurationInErrorProperty = DependencyProperty.Register("IsDurationInError", typeof(bool), typeof(StepSettingsPartDuration), new PropertyMetadata(false, OnIsDurationInErrorPropertyChanged));

    IDurationDetails? TypedDataContext => (DataContext as ManeuverStepSettings)?.StepDetails as IDurationDetails;

    static void OnDurationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (d is StepSettingsPartDuration userControl && userControl.TypedDataContext != null)
      {
        userControl.UpdateIsDurationInError();
      }
    }

    static void OnIsDurationInErrorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (d is StepSettingsPartDuration userControl && userControl.TypedDataContext != null)
      {
        // Bounds are shown as minutes and seconds; for example, a Min of 30 seconds and a Max of 5
        // minutes give "0:30" and "5:00".
        if (userControl.IsDurationInError)
          userControl.StepDurationErrorText.Text = LanguageStore.Instance.GetFormattedString("ManeuverSettings.DurationError", userControl.DurationRange?.Min.ToString(@"m\:ss") ?? string.Empty, userControl.DurationRange?.Max.ToString(@"m\:ss") ?? string.Empty);
        else
          userControl.StepDurationErrorText.Text = string.Empty;
      }
    }

    void StepSettingsPartDuration_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (TypedDataContext != null)
      {
        // Seeds the control from the stored value. When this differs from the current value, the
        // Duration callback runs and checks it against the new range.
        Duration = DurationRange?.Value ?? TimeSpan.Zero;
      }

      Visibility = TypedDataContext != null ? Visibility.Visible : Visibility.Collapsed;
    }

    void UpdateIsDurationInError()
    {
      if (DurationRange is SettingsValueMinMax<TimeSpan> durationRangeChecked)
      {
        // Both bounds are inclusive: with Min 0:30 and Max 5:00, both 0:30 and 5:00 are stored,
        // while 5:01 only sets the error flag and leaves the stored Value untouched.
        if (Duration >= durationRangeChecked.Min && Duration <= durationRangeChecked.Max)
        {
          IsDurationInError = false;
          durationRangeChecked.Value = Duration;
          return;
        }
      }
      IsDurationInError = true;
    }
  }
}
