/*
 * Shows one on/off option for a maneuver step and mirrors it in both directions. On a data context
 * change, the flag is read from the step details into IsPhysiocalEnabled, and each later change to
 * that property is written back into the cached details. Whether the option can be used depends on
 * the details' runtime type and the step name.
 */
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.Gat;
using Jalmetor.NovaScope.View.Dialogs;
using System.Windows;
using System.Windows.Controls;


namespace Jalmetor.NovaScope.View.Dialogs
{
  public partial class StepSettingsPartPhysiocal : UserControl
  {
    /// <summary>
    /// Null when the context is not a ManeuverStepSettings or has no details; changes are then not
    /// written anywhere.
    /// </summary>
    ManeuverStepDetails? typedDataContext;

    public StepSettingsPartPhysiocal()
    {
      InitializeComponent();
      DataContextChanged += StepSettingsPartPhysiocal_DataContextChanged;
    }

    public bool IsPhysiocalEnabled
    {
      get => (bool)GetValue(IsPhysiocalEnabledProperty);
      private set => SetValue(IsPhysiocalEnabledProperty, value);
    }
    public static readonly DependencyProperty IsPhysiocalEnabledProperty = DependencyProperty.Register("IsPhysiocalEnabled", typeof(bool), typeof(StepSettingsPartPhysiocal), new PropertyMetadata(false, OnIsPhysiocalEnabledPropertyChanged));

    static void OnIsPhysiocalEnabledPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (d is StepSettingsPartPhysiocal userControl && userControl.typedDataContext != null)
      {
        if (e.NewValue is bool value)
        {
          userControl.typedDataContext.IsPhysiocalEnabled = value;
        }
      }
    }

    void StepSettingsPartPhysiocal_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      var stepSettingsContext = e.NewValue as ManeuverStepSettings;

      // Assigned before IsPhysiocalEnabled below, so the property callback writes into the new
      // details and not the previous ones.
      typedDataContext = stepSettingsContext?.StepDetails;

      IsPhysiocalEnabled = typedDataContext?.IsPhysiocalEnabled ?? false;

      var detailsType = typedDataContext?.GetType();
      // Stabilize steps and the listed calibration and stabilization steps do not allow this option.
      if (detailsType != null && detailsType != typeof(StabilizeStepDetails) &&
        stepSettingsContext is not { StepName: EGATStepName.Calibrate } &&
        stepSettingsContext is not { StepName: EGATStepName.StepCalibratePressure } &&
        stepSettingsContext is not { StepName: EGATStepName.StepConditionalCalibratePressure } &&
        stepSettingsContext is not { StepName: EGATStepName.StepStabilize })
      {
        Visibility = Visibility.Visible;
        IsEnabled = true;
        Focusable = true;
        return;
      }
      // Reached when there are no details, the details are StabilizeStepDetails, or the step name
      // is one of the four excluded ones; the control is then disabled and cannot take focus.
      IsEnabled = false;
      Focusable = false;
    }
  }
}
