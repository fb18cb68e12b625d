using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings;
using Jalmetor.NovaScope.Settings.Helpers;
using Jalmetor.NovaScope.ViewModel.Navigation;

namespace Jalmetor.NovaScope.ViewModel.Dialogs.MeasurementSettingsVModels
{
    /// <summary>
    /// Base class for the measurement settings sub view models who have an available signals view of some kind.
    /// </summary>
    public abstract class MeasurementSettingsBaseSubVM : ViewModelBase
    {
        /// <summary>
        /// Mirrors AvailableSignalsOptionList.SelectedItem, except that assigning null leaves the
        /// option list selection unchanged.
        /// </summary>
        private ViewSignalData selectedSignal;

        /// <summary>
        /// Initializes a new instance of the <see cref="MeasurementSettingsBaseSubVM"/> class.
        /// </summary>
        /// <param name="name">Name of the derived viewmodel. This is used in the language read out in View.Navigator.Resources.</param>
        /// <param name="viewManager">Passed down view manager instance.</param>
        /// <param name="viewSignalDataSettings">Initial settings.</param>
        protected MeasurementSettingsBaseSubVM(string name, IViewManager viewManager, ViewSignalDataSettings viewSignalDataSettings)
            : base(name, viewManager)
        {
            ViewSignalDataSettings = viewSignalDataSettings;

            MoveUpSignal = new RelayCommand(_ => CanMoveUpSignal, _ =>
            {
                DoMoveUpSignal();
            });
            MoveDownSignal = new RelayCommand(_ => CanMoveDownSignal, _ =>
            {
                DoMoveDownSignal();
            });
            ShowSignal = new RelayCommand(_ => CanShow, _ =>
            {
                DoShowSignal();
            });
            HideSignal = new RelayCommand(_ => CanHide, _ =>
            {
                DoHideSignal();
            });
            // Empty placeholders until a derived class fills them; the third argument false on
            // VisibleSignals is passed through as given.
            AvailableSignalsOptionList = new OptionEnumList<ViewSignalData>("AvailableSignals", new List<ViewSignalData>());
            VisibleSignals = new OptionEnumList<ViewSignalData>("VisibleSignals", new List<ViewSignalData>(), false);
        }

        /// <summary>
        /// Event raised when the state of the signals changes.
        /// </summary>
        public event EventHandler SignalOrGraphSelectionChanged = (_, _) => { };

        /// <summary>
        /// Gets or sets a value indicating whether this settings SubVM is the active one, see ViewModelBase as well.
        /// </summary>
        public override bool IsActive
        {
            get => base.IsActive;

            set
            {
                base.IsActive = value;
                if (base.IsActive)
                {
                    // An empty property name tells bindings that every property may have changed,
                    // so the page refreshes fully when it becomes active.
                    OnPropertyChanged(string.Empty);

                    if (AvailableSignals != null)
                    {
                        // Moves to the first available signal and expands its group so something
                        // visible is current when the page opens.
                        AvailableSignals.MoveCurrentToFirst();

                        if (AvailableSignals.CurrentPosition > -1)
                        {
                            if (AvailableSignals.CurrentItem is ViewSignalData availableSignal)
                            {
                                SetGroupState(availableSignal.GroupName, true);
                            }
                        }

                        // Adds the GroupId and SignalId sort only when fewer than two are present,
                        // so activating the page again does not stack duplicate sorts.
                        if (AvailableSignals.SortDescriptions.Count < 2)
                        {
                            AvailableSignals.SortDescriptions.Add(new SortDescription(nameof(ViewSignalData.GroupId), ListSortDirection.Ascending));
                            AvailableSignals.SortDescriptions.Add(new SortDescription(nameof(ViewSignalData.SignalId), ListSortDirection.Ascending));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the command to move the selected signal up.
        /// </summary>
        public ICommand MoveUpSignal { get; private set; }

        /// <summary>
        /// Gets the command to move the selected signal down.
        /// </summary>
        public ICommand MoveDownSignal { get; private set; }

        /// <summary>
        /// Gets the command to show the selected signal.
        /// </summary>
        public ICommand ShowSignal { get; private set; }

        /// <summary>
        /// Gets the command to hide the selected signal.
        /// </summary>
        public ICommand HideSignal { get; private set; }

        /// <summary>
        /// Gets the filtered list of available signals
        /// </summary>
        public ListCollectionView AvailableSignals { get; protected set; }

        /// <summary>
        /// Gets or sets the selected signal.
        /// </summary>
        public ViewSignalData SelectedSignal
        {
            get
            {
                return selectedSignal;
            }

            set
            {
                selectedSignal = value;
                if (selectedSignal != null)
                {
                    // Null is not passed to the option list, so clearing SelectedSignal keeps the
                    // previous option selection.
                    AvailableSignalsOptionList.SelectedItem = selectedSignal;
                }
            }
        }

        /// <summary>
        /// Gets the non-filtered list of available signals
        /// </summary>
        public OptionEnumList<ViewSignalData> AvailableSignalsOptionList { get; protected set; }

        /// <summary>
        /// Gets the list of visible signals.
        /// </summary>
        public OptionEnumList<ViewSignalData> VisibleSignals { get; protected set; }

        /// <summary>
        /// Gets or sets the latest view signal data object used for this measurement settings window.
        /// </summary>
        protected ViewSignalDataSettings ViewSignalDataSettings { get; set; }

        private bool CanShow => selectedSignal != null;

        /// <summary>
        /// CanMoveUpSignal and CanMoveDownSignal log an error each time they are evaluated with
        /// nothing selected, which can happen often during command re-queries.
        /// </summary>
        private bool CanHide => VisibleSignals.SelectedItem != null;

        private bool CanMoveUpSignal
        {
            get
            {
                if (VisibleSignals.SelectedItem == null)
                {
                    Logger.Error("MeasurementSettingsBaseSubVM.CanMoveUpSignal: VisibleSignals.SelectedItem is null");
                    return false;
                }

                int index = VisibleSignals.Items.IndexOf(VisibleSignals.SelectedItem);
                // Index 0 is already at the top, and -1 means the item is not in the list, so both
                // disable moving up.
                return index >= 1;
            }
        }

        private bool CanMoveDownSignal
        {
            get
            {
                if (VisibleSignals.SelectedItem == null)
                {
                    Logger.Error("MeasurementSettingsBaseSubVM.CanMoveDownSignal: VisibleSignals.SelectedItem is null");
                    return false;
                }

                int index = VisibleSignals.Items.IndexOf(VisibleSignals.SelectedItem);
                return (index >= 0) && (index < VisibleSignals.Items.Count - 1);
            }
        }

        /// <summary>
        /// Handles the ListBox changed event for our visible signals list.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments, ignored.</param>
        protected void VisibleSignals_SelectedItemChanged(object sender, EventArgs e)
        {
            // Raises change notices for the command properties so bound buttons re-query their
            // CanExecute.
            OnPropertyChanged(nameof(MoveDownSignal));
            OnPropertyChanged(nameof(MoveUpSignal));
            OnPropertyChanged(nameof(ShowSignal));
            OnPropertyChanged(nameof(HideSignal));
        }

        /// <summary>
        /// Handles the ListBox changed event for our available signals list.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments, ignored.</param>
        protected void AvailableSignalsOptionList_SelectedItemChanged(object sender, EventArgs e)
        {
            // Sets the backing field directly to avoid the SelectedSignal setter writing back into
            // the list that raised this event.
            selectedSignal = AvailableSignalsOptionList.SelectedItem;
            OnPropertyChanged(nameof(SelectedSignal));
        }

        /// <summary>
        /// Notifies our owner of changes to the visible signals.
        /// </summary>
        protected void OnSignalOrGraphSelectionChanged()
        {
            SignalOrGraphSelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void DoShowSignal()
        {
            if (selectedSignal == null)
            {
                Logger.Error("MeasurementSettingsBaseSubVM.DoShowSignal: selectedSignal was null");
                return;
            }

            if (AvailableSignals == null)
            {
                Logger.Error("MeasurementSettingsBaseSubVM.DoShowSignal: AvailableSignals was null");
                return;
            }

            // Index into the unfiltered list; it is taken before any change because RemoveAt below
            // relies on it.
            int selectedSignalIndex = AvailableSignalsOptionList.Items.IndexOf(selectedSignal);
            if (!VisibleSignals.Items.Contains(selectedSignal) && selectedSignalIndex > -1)
            {
                VisibleSignals.Items.Add(selectedSignal);
                VisibleSignals.SelectedItem = selectedSignal;

                // Moves the view's current item off the signal being removed: forward, or back if
                // it is last, so a neighbour stays current.
                if (AvailableSignals.CurrentPosition < AvailableSignals.Count - 1)
                {
                    AvailableSignals.MoveCurrentToNext(); // the last one is our signal
                }
                else
                {
                    AvailableSignals.MoveCurrentToPrevious(); // move back
                }

                // Removing from the source list also removes the item from the AvailableSignals
                // view built over it.
                AvailableSignalsOptionList.Items.RemoveAt(selectedSignalIndex); // from options tree

                // Once the last available signal is shown the position is -1 and there is no group
                // to update; the owner is notified either way.
                if (AvailableSignals.CurrentPosition > -1)
                {
                    SetGroupState((AvailableSignals.CurrentItem as ViewSignalData)?.GroupName, true);
                }
                OnSignalOrGraphSelectionChanged();
            }
        }

        private void DoHideSignal()
        {
            if (VisibleSignals.SelectedItem == null)
            {
                Logger.Error("MeasurementSettingsBaseSubVM.DoHideSignal: VisibleSignals.SelectedItem was null");
                return;
            }

            int selectedSignalIndex = VisibleSignals.Items.IndexOf(VisibleSignals.SelectedItem);
            if (selectedSignalIndex > -1)
            {
                // update the signal selection:
                // the signal is added to option, the selected signal is the one visible, the current item (by browsing) gives us the group name of the current signal.
                AvailableSignalsOptionList.Items.Add(VisibleSignals.SelectedItem);
                // Through the setter, the hidden signal becomes selected again in the available
                // list.
                SelectedSignal = VisibleSignals.SelectedItem;
                SetGroupState((AvailableSignals?.CurrentItem as ViewSignalData)?.GroupName, true);

                // Removed only after it is added to the available list, so the signal is never
                // missing from both lists.
                VisibleSignals.Items.RemoveAt(selectedSignalIndex);

                if (VisibleSignals.Items.Count > 0)
                {
                    // Selects the item that now takes the removed one's place, or the new last
                    // item: removing index 4 of 5 selects index 3.
                    VisibleSignals.SelectedItem = VisibleSignals.Items[Math.Min(VisibleSignals.Items.Count - 1, selectedSignalIndex)];
                }

                // The owner is notified once the signal has left the visible list.
                OnSignalOrGraphSelectionChanged();
                OnPropertyChanged(nameof(SelectedSignal));
            }
        }

        private void DoMoveUpSignal()
        {
            if (VisibleSignals.SelectedItem == null)
            {
                Logger.Error("MeasurementSettingsBaseSubVM.DoHideSignal: VisibleSignals.SelectedItem was null");
                return;
            }

            ViewSignalData viewSignalData = VisibleSignals.SelectedItem;
            // Signals with a null ShortName are never moved.
            if (viewSignalData.ShortName != null)
            {
                int selectedSignalIndex = VisibleSignals.Items.IndexOf(viewSignalData);
                if (selectedSignalIndex >= 1)
                {
                    // to get the ListBox update view and SelectedItem and selection state correctly we do this:
                    // 1. remove item from the index
                    // 2. add item to previous index
                    // 3. select previous item
                    // 4. select current item (the 'new' one, same as we moved up)
                    VisibleSignals.Items.RemoveAt(selectedSignalIndex);
                    VisibleSignals.Items.Insert(selectedSignalIndex - 1, viewSignalData);
                    // Briefly selecting the neighbour and then the moved item forces the selection
                    // change to be raised, so the ListBox highlights the moved signal.
                    VisibleSignals.SelectedItem = VisibleSignals.Items[selectedSignalIndex];
                    VisibleSignals.SelectedItem = viewSignalData;
                }
            }
        }

        private void DoMoveDownSignal()
        {
            if (VisibleSignals.SelectedItem == null)
            {
                Logger.Error("MeasurementSettingsBaseSubVM.DoHideSignal: VisibleSignals.SelectedItem was null");
                return;
            }

            ViewSignalData viewSignalData = VisibleSignals.SelectedItem;
            if (viewSignalData.ShortName != null)
            {
                int selectedSignalIndex = VisibleSignals.Items.IndexOf(viewSignalData);
                if (selectedSignalIndex >= 0 && selectedSignalIndex < VisibleSignals.Items.Count - 1)
                {
                    VisibleSignals.Items.RemoveAt(selectedSignalIndex);
                    VisibleSignals.Items.Insert(selectedSignalIndex + 1, viewSignalData);
                    VisibleSignals.SelectedItem = viewSignalData;
                }
            }
        }

        /// <summary>
        /// Sets the expanded state of every signal in the group, then refreshes the view so the
        /// grouping shows it; a null group name does nothing.
        /// </summary>
        private void SetGroupState(string groupName, bool isExpanded)
        {
            if (groupName == null)
            {
                return;
            }

            foreach (ViewSignalData viewSignalData in AvailableSignalsOptionList.Items)
            {
                if (viewSignalData.GroupName == groupName)
                {
                    viewSignalData.IsGroupExpanded = isExpanded;
                }
            }

            AvailableSignals?.Refresh();
        }
    }
}
