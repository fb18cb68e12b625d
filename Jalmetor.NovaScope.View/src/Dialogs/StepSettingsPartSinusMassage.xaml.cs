/*
 * Keeps a Side dependency property and the Side of SinusMassageStepDetails in step in both
 * directions. The property's callback writes into the cached details, and a PropertyChanged
 * subscription on the details copies outside changes back to the property. The data context
 * handler moves that subscription from the old details to the new ones.
 */
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Settings.Gat;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Jalmetor.NovaScope.View.Dialogs
{
  public partial class StepSettingsPartSinusMassage : UserControl
  {
    public StepSettingsPartSinusMassage()
    {
      InitializeComponent();
      DataContextChanged += StepSettingsPartSinusMassage_DataContextChanged;
    }

    public ESide Side
    {
      get => (ESide)GetValue(SideProperty);
      private set => SetValue(SideProperty, value);
    }

    /// <summary>
    /// Left is the default, and also the fallback when the data context has no sinus massage
    /// details.
    /// </summary>
    public static readonly DependencyProperty SideProperty = DependencyProperty.Register(nameof(Side), typeof(ESide), typeof(StepSettingsPartSinusMassage), new PropertyMetadata(ESide.Left, PropertyChangedCallback));

    SinusMassageStepDetails? typedDataContext;

    private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (d is StepSettingsPartSinusMassage stepSettingsPartSinusMassage)
      {
        if (stepSettingsPartSinusMassage.typedDataContext != null)
          stepSettingsPartSinusMassage.typedDataContext.Side = stepSettingsPartSinusMassage.Side;
      }
    }

    private void StepSettingsPartSinusMassage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // Unsubscribing before the field is replaced stops the old details from still pushing their
      // Side into this control.
      if (typedDataContext is SinusMassageStepDetails oldValue)
      {
        oldValue.PropertyChanged -= DataContext_PropertyChanged;
      }

      if ((e.NewValue as ManeuverStepSettings)?.StepDetails is SinusMassageStepDetails newValue)
      {
        newValue.PropertyChanged += DataContext_PropertyChanged;
      }

      typedDataContext = (e.NewValue as ManeuverStepSettings)?.StepDetails as SinusMassageStepDetails;

      Side = typedDataContext?.Side ?? ESide.Left;

      Visibility = typedDataContext != null ? Visibility.Visible : Visibility.Collapsed;
    }

    private void DataContext_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
      if (sender is SinusMassageStepDetails stepDetails && e.PropertyName == nameof(SinusMassageStepDetails.Side))
      {
        // If the details raise PropertyChanged for a value the callback just wrote, this assigns
        // the same Side again. That does not fire the dependency property callback, so the round
        // trip ends here.
        Side = stepDetails.Side;
      }
    }
  }
}
