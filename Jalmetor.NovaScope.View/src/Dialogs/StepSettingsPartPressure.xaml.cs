/*
 * Edits three integer pressure settings of a maneuver step (target, threshold and target band)
 * when the step details are PressureFeedbackStepDetails, and collapses itself otherwise. Each
 * setting follows the same pattern: a dependency property whose change callback checks the new
 * value against the matching SettingsValueMinMax range. The callback stores the value in the
 * range's Value when it fits, and otherwise raises a per-setting error flag whose own callback
 * fills or clears the matching error text from the language store. The cached details field must
 * be set before the three values are loaded, because every callback does nothing while it is null.
 */
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.Gat;
using Jalmetor.NovaScope.Settings.LanguageStore;
using Jalmetor.NovaScope.View.Dialogs;
using System.Windows;
using System.Windows.Controls;

namespace Jalmetor.NovaScope.View.Dialogs
{
  public partial class StepSettingsPartPressure : UserControl
  {
    /// <summary>
    /// Set only in the data context handler; null for any context that is not a
    /// ManeuverStepSettings with pressure feedback details.
    /// </summary>
    PressureFeedbackStepDetails? typedDataContext;

    public StepSettingsPartPressure()
    {
      InitializeComponent();
      DataContextChanged += StepSettingsPartPressure_DataContextChanged;
    }

    /// <summary>
    /// These return null without details; the range checks below then fail and flag an error
    /// instead of storing a value.
    /// </summary>
    public SettingsValueMinMax<int>? PressureTargetRange => typedDataContext?.PressureTarget;
    public SettingsValueMinMax<int>? PressureThresholdRange => typedDataContext?.PressureThreshold;
    public SettingsValueMinMax<int>? PressureTargetBandRange => typedDataContext?.PressureTargetBand;

    public int PressureTarget
    {
      get => (int)GetValue(PressureTargetProperty);
      private set => SetValue(PressureTargetProperty, value);
    }
    /// <summary>
    /// The -1 default is replaced on each data context change that has pressure details. A callback
    /// fires only when the value actually changes, so loading a value equal to the current one does
    /// not re-run the range check.
    /// </summary>
    public static readonly DependencyProperty PressureTargetProperty = DependencyProperty.Register("PressureTarget", typeof(int), typeof(StepSettingsPartPressure), new PropertyMetadata(-1, OnPressureTargetPropertyChanged));

    public bool IsPressureTargetInError
    {
      get => (bool)GetValue(IsPressureTargetInErrorProperty);
      private set => SetValue(IsPressureTargetInErrorProperty, value);
    }

    public static readonly DependencyProperty IsPressureTargetInErrorProperty = DependencyProperty.Register("IsPressureTargetInError", typeof(bool), typeof(StepSettingsPartPressure), new PropertyMetadata(false, OnIsPressureTargetInErrorPropertyChanged));

    public int PressureThreshold
    {
      get => (int)GetValue(PressureThresholdProperty);
      private set => SetValue(PressureThresholdProperty, value);
    }
    public static readonly DependencyProperty PressureThresholdProperty = DependencyProperty.Register("PressureThreshold", typeof(int), typeof(StepSettingsPartPressure), new PropertyMetadata(-1, OnPressureThresholdPropertyChanged));

    public bool IsPressureThresholdInError
    {
      get => (bool)GetValue(IsPressureThresholdInErrorProperty);
      private set => SetValue(IsPressureThresholdInErrorProperty, value);
    }

    public static readonly DependencyProperty IsPressureThresholdInErrorProperty = DependencyProperty.Register("IsPressureThresholdInError", typeof(bool), typeof(StepSettingsPartPressure), new PropertyMetadata(false, OnIsPressureThresholdInErrorPropertyChanged));

    public int PressureTargetBand
    {
      get => (int)GetValue(PressureTargetBandProperty);
      private set => SetValue(PressureTargetBandProperty, value);
    }
    public static readonly DependencyProperty PressureTargetBandProperty = DependencyProperty.Register("PressureTargetBand", typeof(int), typeof(StepSettingsPartPressure), new PropertyMetadata(-1, OnPressureTargetBandPropertyChanged));

    public bool IsPressureTargetBandInError
    {
      get => (bool)GetValue(IsPressureTargetBandInErrorProperty);
      private set => SetValue(IsPressureTargetBandInErrorProperty, value);
    }

    public static readonly DependencyProperty IsPressureTargetBandInErrorProperty = DependencyProperty.Register("IsPressureTargetBandInError", typeof(bool), typeof(StepSettingsPartPressure), new PropertyMetadata(false, OnIsPressureTargetBandInErrorPropertyChanged));

    static void OnPressureTargetPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (d is StepSettingsPartPressure userControl && userControl.typedDataContext != null)
      {
        if (e.NewValue is int value)
        {
          // Lifted comparisons on int? are false when the range is null, so a missing range counts
          // as out of range. Bounds are inclusive: with Min 10 and Max 50, both 10 and 50 are
          // stored, while 51 only sets the error flag and leaves the stored Value as it was.
          if (value >= userControl.PressureTargetRange?.Min && value <= userControl.PressureTargetRange?.Max)
          {
            userControl.IsPressureTargetInError = false;
            userControl.PressureTargetRange.Value = value;
            return;
          }
          userControl.IsPressureTargetInError = true;
        }
      }
    }

    static void OnIsPressureTargetInErrorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (d is StepSettingsPartPressure userControl && userControl.typedDataContext != null)
      {
        // The range bounds fill the two placeholders of the localized message; a null range puts
        // empty strings in their place.
        if (userControl.IsPressureTargetInError)
          userControl.PressureTargetErrorText.Text = LanguageStore.Instance.GetFormattedString("ManeuverSettings.PressureTargetError", userControl.PressureTargetRange?.Min.ToString() ?? string.Empty, userControl.PressureTargetRange?.Max.ToString() ?? string.Empty);
        else
          userControl.PressureTargetErrorText.Text = string.Empty;
      }
    }

    static void OnPressureThresholdPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (d is StepSettingsPartPressure userControl && userControl.typedDataContext != null)
      {
        if (e.NewValue is int value)
        {
          // Same inclusive check as for the target, but against the threshold range; an
          // out-of-range value is never stored.
          if (value >= userControl.PressureThresholdRange?.Min && value <= userControl.PressureThresholdRange?.Max)
          {
            userControl.IsPressureThresholdInError = false;
            userControl.PressureThresholdRange.Value = value;
            return;
          }
          userControl.IsPressureThresholdInError = true;
        }
      }
    }

    static void OnIsPressureThresholdInErrorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (d is StepSettingsPartPressure userControl && userControl.typedDataContext != null)
      {
        if (userControl.IsPressureThresholdInError)
          userControl.PressureThresholdErrorText.Text = LanguageStore.Instance.GetFormattedString("ManeuverSettings.PressureThresholdError", userControl.PressureThresholdRange?.Min.ToString() ?? string.Empty, userControl.PressureThresholdRange?.Max.ToString() ?? string.Empty);
        else
          userControl.PressureThresholdErrorText.Text = string.Empty;
      }
    }

    static void OnPressureTargetBandPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (d is StepSettingsPartPressure userControl && userControl.typedDataContext != null)
      {
        if (e.NewValue is int value)
        {
          // Same inclusive check, against the target band range.
          if (value >= userControl.PressureTargetBandRange?.Min && value <= userControl.PressureTargetBandRange?.Max)
          {
            userControl.IsPressureTargetBandInError = false;
            userControl.PressureTargetBandRange.Value = value;
            return;
          }
          userControl.IsPressureTargetBandInError = true;
        }
      }
    }

    static void OnIsPressureTargetBandInErrorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (d is StepSettingsPartPressure userControl && userControl.typedDataContext != null)
      {
        // Written as a conditional expression, but behaves like the if/else error callbacks above.
        userControl.PressureTargetBandErrorText.Text = userControl.IsPressureTargetBandInError
          ? LanguageStore.Instance.GetFormattedString("ManeuverSettings.PressureTargetBandError", userControl.PressureTargetBandRange?.Min.ToString() ?? string.Empty, userControl.PressureTargetBandRange?.Max.ToString() ?? string.Empty)
          : string.Empty;
      }
    }

    void StepSettingsPartPressure_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // If the context is not a ManeuverStepSettings, or its details are another type, the field
      // stays null and the control is collapsed.
      typedDataContext = (e.NewValue as ManeuverStepSettings)?.StepDetails as PressureFeedbackStepDetails;

      Visibility = typedDataContext != null ? Visibility.Visible : Visibility.Collapsed;
      if (typedDataContext != null)
      {
        // Each assignment that changes the value runs its callback, which checks the loaded value
        // against its range and writes it back to Value if it fits.
        PressureTarget = typedDataContext.PressureTarget.Value;
        PressureThreshold = typedDataContext.PressureThreshold.Value;
        PressureTargetBand = typedDataContext.PressureTargetBand.Value;
      }
    }
  }
}
