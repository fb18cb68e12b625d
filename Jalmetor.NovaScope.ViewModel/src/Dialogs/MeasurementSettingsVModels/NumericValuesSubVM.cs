using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.Helpers;
using Jalmetor.NovaScope.Settings.SettingsFiles;
using Jalmetor.NovaScope.ViewModel.Navigation;

namespace Jalmetor.NovaScope.ViewModel.Dialogs.MeasurementSettingsVModels
{
    /// <summary>
    /// The SubViewModel for the numeric value page of the measurement settings dialog.
    /// </summary>
    public sealed class NumericValuesSubVM : MeasurementSettingsBaseSubVM
    {
        private NumericalValueSettings numericalValueSettings;

        /// <summary>
        /// Initializes a new instance of the <see cref="NumericValuesSubVM"/> class.
        /// </summary>
        /// <param name="viewManager">Shared ViewManager instance.</param>
        /// <param name="viewSignalDataSettings">Initial signal data settings.</param>
        /// <param name="numericalValueSettings">Initial numerical value settings.</param>
        public NumericValuesSubVM(IViewManager viewManager, ViewSignalDataSettings viewSignalDataSettings, NumericalValueSettings numericalValueSettings)
            : base(DialogNames.NumericValues, viewManager, viewSignalDataSettings)
        {
            this.numericalValueSettings = numericalValueSettings;
        }

        /// <summary>
        /// Updates the settings of the dialog. This is called each time the dialog is opened.
        /// </summary>
        /// <param name="numericalValueSettings">The new numerical value settings.</param>
        /// <param name="viewSignalDataSettings">The new view signal data settings.</param>
        public void UpdateSettings(NumericalValueSettings numericalValueSettings, ViewSignalDataSettings viewSignalDataSettings)
        {
            // Assigning here replaces the instance that Accept writes the visible list into.
            this.numericalValueSettings = numericalValueSettings;
            ViewSignalDataSettings = viewSignalDataSettings;

            // Used for populating the two views.
            List<ViewSignalData> optionItems = new List<ViewSignalData>();

            // build the visible signals - must use the signaldata replica from viewsignaldatasettings.
            foreach (ViewSignalData signalData in numericalValueSettings.NumericalValues)
            {
                // Visible entries are mapped by SignalId onto the instances in
                // ViewSignalDataSettings, so that Remove and Contains on the option lists, which
                // compare entries, match the same objects.
                var vSignalData = ViewSignalDataSettings.ViewSignalDatas.FirstOrDefault(vsd => vsd.SignalId == signalData.SignalId);
                if (vSignalData != null)
                {
                    optionItems.Add(vSignalData);
                }
                else
                {
                    // Signals missing from ViewSignalDataSettings are logged with a hexadecimal ID
                    // and left out of both lists.
                    Logger.Error($"SignalData {signalData.ShortDisplayName} with ID: {signalData.SignalId.ToString("X").Insert(0, "0x")} not found.");
                }
            }

            // Offers only signals that are not Invisible and that pass the license and hardware
            // check, sorted by group and then by ID.
            AvailableSignalsOptionList = new OptionEnumList<ViewSignalData>("AvailableNumericSignals", ViewSignalDataSettings.ViewSignalDatas
                .Where(vsd => (vsd.SignalVisibility != ESignalVisibility.None) && SignalChecker.CheckLicenseAndHardware(vsd.SignalId)).OrderBy(vsd => vsd.GroupId).ThenBy(vsd => vsd.SignalId));
            // Signals that are already visible are removed from the available list so that no
            // signal appears in both.
            foreach (ViewSignalData item in optionItems)
            {
                AvailableSignalsOptionList.Items.Remove(item);
            }

            // The option lists are new objects on each call, so handlers are attached again here
            // instead of in the constructor.
            AvailableSignalsOptionList.SelectedItemChanged += AvailableSignalsOptionList_SelectedItemChanged;

            // A visible signal that fails the license or hardware check is dropped from both
            // lists, so it is lost after Accept.
            VisibleSignals = new OptionEnumList<ViewSignalData>("VisibleNumericalSignals", optionItems.Where(vsd => SignalChecker.CheckLicenseAndHardware(vsd.SignalId)), false);

            VisibleSignals.SelectedItemChanged += VisibleSignals_SelectedItemChanged;

            // The grouped view wraps the new option list; a view left from an earlier call would
            // still point at the old list.
            var available = new ListCollectionView(AvailableSignalsOptionList.Items);
            available.GroupDescriptions.Add(new PropertyGroupDescription(nameof(ViewSignalData.GroupName)));
            AvailableSignals = available;
            AvailableSignals.SortDescriptions.Add(new SortDescription(nameof(ViewSignalData.GroupId), ListSortDirection.Ascending));
            AvailableSignals.SortDescriptions.Add(new SortDescription(nameof(ViewSignalData.SignalId), ListSortDirection.Ascending));
        }

        /// <summary>
        /// When the user confirms, this will update the settings and unregister itself.
        /// </summary>
        public void Accept()
        {
            // The stored list is replaced with the visible signals in their current order, which
            // sets the display order.
            numericalValueSettings.NumericalValues = new SettingsBaseList<ViewSignalData>("NumericalValues", ESettingsType.Profile, VisibleSignals.Items);

            AvailableSignalsOptionList.SelectedItemChanged -= AvailableSignalsOptionList_SelectedItemChanged;
            VisibleSignals.SelectedItemChanged -= VisibleSignals_SelectedItemChanged;
        }

        /// <summary>
        /// When the user cancels, this will unregister itself.
        /// </summary>
        public void Cancel()
        {
            AvailableSignalsOptionList.SelectedItemChanged -= AvailableSignalsOptionList_SelectedItemChanged;
            VisibleSignals.SelectedItemChanged -= VisibleSignals_SelectedItemChanged;
        }
    }
}
