/*
 * Code-behind for the tilt-table step settings panel. It copies the table angle of a
 * TiltTableStepDetails, taken from its ManeuverStepSettings data context, into a dependency
 * property and checks edits against that setting's minimum and maximum. An in-range angle is
 * written back to the setting; an out-of-range angle raises an error flag whose callback shows a
 * localized message with both bounds. The panel hides itself when the context holds no tilt-table
 * step.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.Gat;
using Jalmetor.NovaScope.Settings.LanguageStore;

namespace Jalmetor.NovaScope.View.Dialogs;

public partial class StepSettingsPartTiltTable
{
    /// <summary>
    /// Default -1. Change callbacks fire only on a real change, so a loaded angle equal to the
    /// current value is not rechecked.
    /// </summary>
    public static readonly DependencyProperty TableAngleProperty =
        DependencyProperty.Register(nameof(TableAngle),
            typeof(int),
            typeof(StepSettingsPartTiltTable),
            new PropertyMetadata(-1, OnTableAnglePropertyChanged));

    public static readonly DependencyProperty IsTableAngleInErrorProperty =
        DependencyProperty.Register(nameof(IsTableAngleInError),
            typeof(bool),
            typeof(StepSettingsPartTiltTable),
            new PropertyMetadata(false, OnIsTableAngleInErrorPropertyChanged));

    /// <summary>
    /// Null unless the data context's StepDetails is a TiltTableStepDetails; both callbacks do
    /// nothing while it is null.
    /// </summary>
    private TiltTableStepDetails typedDataContext;

    public StepSettingsPartTiltTable()
    {
        InitializeComponent();

        DataContextChanged += this.StepSettingsPartTiltTable_DataContextChanged;
    }

    public SettingsValueMinMax<int> TableAngleRange => this.typedDataContext?.TableAngle;

    public int TableAngle
    {
        get => (int)this.GetValue(TableAngleProperty);

        private set => this.SetValue(TableAngleProperty, value);
    }
    
    public bool IsTableAngleInError
    {
        get => (bool)this.GetValue(IsTableAngleInErrorProperty);

        private set => this.SetValue(IsTableAngleInErrorProperty, value);
    }

    private static void OnTableAnglePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is StepSettingsPartTiltTable { typedDataContext: not null } stepSettingsPartTiltTable)
        {
            if (e.NewValue is int tableAngle)
            {
                // Both bounds are inclusive: with a range of 0 to 30, 30 is stored and 31 sets the
                // error flag while the setting keeps its previous value.
                if (tableAngle >= stepSettingsPartTiltTable.TableAngleRange?.Min && tableAngle <= stepSettingsPartTiltTable.TableAngleRange.Max)
                {
                    stepSettingsPartTiltTable.IsTableAngleInError = false;

                    stepSettingsPartTiltTable.TableAngleRange.Value = tableAngle;
                }
                else
                {
                    stepSettingsPartTiltTable.IsTableAngleInError = true;
                }
            }
        }
    }

    private static void OnIsTableAngleInErrorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is StepSettingsPartTiltTable { typedDataContext: not null } stepSettingsPartTiltTable)
        {
            if (stepSettingsPartTiltTable.IsTableAngleInError)
            {
                // The message receives the minimum and maximum as plain numbers, or empty text
                // when there is no range.
                stepSettingsPartTiltTable.TableAngleErrorText.Text = LanguageStore.Instance.GetFormattedString("ManeuverSettings.TableAngleError",
                    stepSettingsPartTiltTable.TableAngleRange?.Min.ToString() ?? String.Empty,
                    stepSettingsPartTiltTable.TableAngleRange?.Max.ToString() ?? String.Empty);
            }
            else
            {
                stepSettingsPartTiltTable.TableAngleErrorText.Text = string.Empty;
            }
        }
    }

    private void StepSettingsPartTiltTable_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Unlike the stabilize panel, this one subscribes to no change events on the details, so
        // later changes made directly in the settings are not picked up here.
        this.typedDataContext = (e.NewValue as ManeuverStepSettings)?.StepDetails as TiltTableStepDetails;

        this.Visibility = this.typedDataContext != null ? Visibility.Visible : Visibility.Hidden;

        if (this.typedDataContext != null)
        {
            // Setting the angle runs the change callback, which validates the loaded value and
            // writes it back to the setting when it is in range.
            this.TableAngle = this.typedDataContext.TableAngle.Value;
        }
    }

}
