/*
 * Edits the grip-force fraction of one maneuver step in a WPF control whose DataContext is a
 * ManeuverStepSettings carrying GripForceStepDetails. When the DataContext changes, the stored
 * fraction is loaded into a dependency property. Each change of that property is checked against
 * the details' inclusive min/max range; an accepted value is written back into the details, and a
 * rejected one sets the error flag. Changes of the flag set or clear the localized error text,
 * which shows the allowed range.
 */
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.Gat;
using Jalmetor.NovaScope.Settings.LanguageStore;
using System.Windows;
using System.Windows.Controls;

namespace Jalmetor.NovaScope.View.Dialogs;

public partial class StepSettingsPartControlledGrip : UserControl
{
    /// <summary>
    /// The default of -1 means a first load of any non-negative stored value changes the property,
    /// so the callback validates it.
    /// </summary>
    public static readonly DependencyProperty GripForceFractionProperty = DependencyProperty.Register("GripForceFraction", typeof(int), typeof(StepSettingsPartControlledGrip), new PropertyMetadata(-1, OnGripForceFractionPropertyChanged));

    public static readonly DependencyProperty IsGripForceFractionInErrorProperty = DependencyProperty.Register("IsGripForceFractionInError", typeof(bool), typeof(StepSettingsPartControlledGrip), new PropertyMetadata(false, OnIsGripForceFractionInErrorPropertyChanged));

    /// <summary>
    /// Null when the DataContext does not carry GripForceStepDetails; the callbacks then skip
    /// validation and text updates.
    /// </summary>
    private GripForceStepDetails? typedDataContext;

    public SettingsValueMinMax<int>? GripForceFractionRange => typedDataContext?.GripForceFraction;

    public int GripForceFraction
    {
        get { return (int)GetValue(GripForceFractionProperty); }
        private set { SetValue(GripForceFractionProperty, value); }
    }

    public bool IsGripForceFractionInError
    {
        get { return (bool)GetValue(IsGripForceFractionInErrorProperty); }
        private set { SetValue(IsGripForceFractionInErrorProperty, value); }
    }

    private static void OnGripForceFractionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is StepSettingsPartControlledGrip userControl)
        {
            if (e.NewValue is int newValue)
            {
                if (userControl.typedDataContext is not null)
                {
                    // Uses lifted nullable comparison: if the range were null, the first test
                    // would be false and the value would be flagged as in error.
                    if (newValue >= userControl.GripForceFractionRange?.Min &&
                        newValue <= userControl.GripForceFractionRange.Max)
                    {
                        userControl.IsGripForceFractionInError = false;
                        userControl.GripForceFractionRange.Value = newValue;
                    }
                    else
                    {
                        userControl.IsGripForceFractionInError = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The text is set only when the flag changes, so it keeps the bounds it showed when the flag
    /// last became true.
    /// </summary>
    private static void OnIsGripForceFractionInErrorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is StepSettingsPartControlledGrip userControl && userControl.typedDataContext is not null)
        {
            if (userControl.IsGripForceFractionInError)
            {
                userControl.GripForceFractionErrorText.Text = LanguageStore.Instance.GetFormattedString("ManeuverSettings.GripForceFractionError", userControl.GripForceFractionRange?.Min.ToString() ?? string.Empty, userControl.GripForceFractionRange?.Max.ToString() ?? string.Empty);
            }
            else
            {
                userControl.GripForceFractionErrorText.Text = string.Empty;
            }
        }
    }

    public StepSettingsPartControlledGrip()
    {
        InitializeComponent();

        DataContextChanged += StepSettingsPartControlledGrip_DataContextChanged;
    }

    private void StepSettingsPartControlledGrip_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Unlike the arm-cuff control, typedDataContext is assigned before the value is loaded, so
        // the property callback validates the loaded value at once.
        typedDataContext = (e.NewValue as ManeuverStepSettings)?.StepDetails as GripForceStepDetails;

        Visibility = typedDataContext is not null ? Visibility.Visible : Visibility.Collapsed;

        if (typedDataContext is not null)
        {
            GripForceFraction = typedDataContext.GripForceFraction.Value;
        }
    }
}
