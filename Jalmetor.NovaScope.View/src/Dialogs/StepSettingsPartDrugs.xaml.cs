/*
 * Edits the drug name and administration instruction of a drug-administration step. Binding a step
 * copies its stored values into the DrugName and AdministrationInstruction properties. A later
 * change to either property is compared with the stored value, and differing text must pass
 * IsCorrectString, which blanks, the placeholder and unconfirmed entries all fail, before it is
 * written to the step. The two error flags record whether the last differing entry was rejected
 * and are reset on every bind. The control is hidden whenever the bound settings are not a drug
 * step.
 */
using System.Windows;
using System.Windows.Controls;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.Gat;
using Jalmetor.NovaScope.Settings.LanguageStore;

namespace Jalmetor.NovaScope.View.Dialogs
{
    public partial class StepSettingsPartDrugs : UserControl
    {
        /// <summary>
        /// A placeholder shown when there is no value; it is rejected as input, the same as blank
        /// text.
        /// </summary>
        private const string EmptyTextString = "-";

        /// <summary>
        /// The default is the placeholder, so binding while the value is already "-" raises no
        /// change callback.
        /// </summary>
        public static readonly DependencyProperty DrugNameProperty = DependencyProperty.Register(nameof(DrugName),
            typeof(string), typeof(StepSettingsPartDrugs), new PropertyMetadata(EmptyTextString, OnDrugNamePropertyChanged));
        /// <summary>
        /// No change callback is registered; the flag is written only by the text callback and the
        /// data-context handler.
        /// </summary>
        public static readonly DependencyProperty IsDrugNameInErrorProperty = DependencyProperty.Register(nameof(IsDrugNameInError),
            typeof(bool), typeof(StepSettingsPartDrugs), new PropertyMetadata(false));
        public static readonly DependencyProperty AdministrationInstructionProperty = DependencyProperty.Register(nameof(AdministrationInstruction),
            typeof(string), typeof(StepSettingsPartDrugs), new PropertyMetadata(EmptyTextString, OnAdministrationInstructionPropertyChanged));
        public static readonly DependencyProperty IsAdministrationInstructionInErrorProperty = DependencyProperty.Register(nameof(IsAdministrationInstructionInError),
            typeof(bool), typeof(StepSettingsPartDrugs), new PropertyMetadata(false));

        /// <summary>
        /// Null when the DataContext is not a drug step; both change callbacks then do nothing.
        /// </summary>
        private DrugAdministrationStepDetails typedDataContext;
        
        public StepSettingsPartDrugs()
        {
            this.InitializeComponent();
            this.DataContextChanged += StepSettingsPartDrugs_DataContextChanged;
        }

        public string DrugName
        {
            get => (string)this.GetValue(DrugNameProperty);
            private set => this.SetValue(DrugNameProperty, value);
        }
        
        public bool IsDrugNameInError
        {
            get => (bool)this.GetValue(IsDrugNameInErrorProperty);
            private set => this.SetValue(IsDrugNameInErrorProperty, value);
        }
        
        public string AdministrationInstruction
        {
            get => (string)this.GetValue(AdministrationInstructionProperty);
            private set => this.SetValue(AdministrationInstructionProperty, value);
        }
        
        public bool IsAdministrationInstructionInError
        {
            get => (bool)this.GetValue(IsAdministrationInstructionInErrorProperty);
            private set => this.SetValue(IsAdministrationInstructionInErrorProperty, value);
        }

        /// <summary>
        /// Only text that differs from the stored name goes to confirmation; reassigning the stored
        /// value does not show the dialog.
        /// </summary>
        private static void OnDrugNamePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is StepSettingsPartDrugs drugsStepControl)
            {
                if (e.NewValue is string newValue && drugsStepControl.typedDataContext != null)
                {
                    // Cleared before the comparison, so returning to the stored text also clears
                    // an earlier rejection.
                    drugsStepControl.IsDrugNameInError = false;
                    if (drugsStepControl.typedDataContext.DrugName != newValue)
                    {
                        // The confirmation dialog is modal, so this callback does not return until
                        // the user answers.
                        drugsStepControl.IsDrugNameInError = IsCorrectString(newValue, "GAT.ConfirmDrugNameText") == false;
                        
                        if (drugsStepControl.IsDrugNameInError == false)
                        {
                            // Stored only after the user confirms. A cancelled or rejected entry
                            // stays in the control and is flagged, and the settings keep the old
                            // name.
                            drugsStepControl.typedDataContext.DrugName = newValue;
                        }
                    }
                }
            }
        }

        private static void OnAdministrationInstructionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is StepSettingsPartDrugs drugsStepControl)
            {
                if (e.NewValue is string newValue && drugsStepControl.typedDataContext != null)
                {
                    drugsStepControl.IsAdministrationInstructionInError = false;
                    // Same flow as the drug name, with its own confirmation text key.
                    if (drugsStepControl.typedDataContext.AdministrationInstruction != newValue)
                    {
                        drugsStepControl.IsAdministrationInstructionInError = IsCorrectString(newValue, "GAT.ConfirmDrugInstructionText") == false;

                        if (drugsStepControl.IsAdministrationInstructionInError == false)
                        {
                            drugsStepControl.typedDataContext.AdministrationInstruction = newValue;
                        }
                    }   
                }
            }
        }

        /// <summary>
        /// Blank text or the placeholder fails without a dialog. Otherwise a modal dialog asks for
        /// confirmation, and a closed dialog with no result counts as rejected.
        /// </summary>
        private static bool IsCorrectString(string theString, string confirmationString)
        {
            bool isCorrectString = !string.IsNullOrWhiteSpace(theString) &&
                                   theString != EmptyTextString;

            if (isCorrectString)
            {
                // The entered text is passed as the format argument of the localized confirmation
                // message.
                var message = LanguageStore.Instance.GetFormattedString(confirmationString, theString);
                    
                ConfirmDrugNameDialog dialog = new ConfirmDrugNameDialog();
                dialog.ConfirmDrugNameDialogText.Text = message;
                dialog.ShowDialog();

                isCorrectString = dialog.DialogResult.GetValueOrDefault();
            }

            return isCorrectString;
        }

        private void StepSettingsPartDrugs_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext that is not ManeuverStepSettings, or whose details belong to another
            // step type, gives null here.
            typedDataContext = (e.NewValue as ManeuverStepSettings)?.StepDetails as DrugAdministrationStepDetails;
            // Both flags are cleared before the values load, so a rejection on the previously
            // bound step does not carry over.
            IsDrugNameInError = false;
            IsAdministrationInstructionInError = false;
            // Loads the stored values first; because they equal the settings, the change callbacks
            // skip confirmation.
            DrugName = typedDataContext?.DrugName ?? EmptyTextString;
            AdministrationInstruction = typedDataContext?.AdministrationInstruction ?? EmptyTextString;
            Visibility = typedDataContext != null ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
