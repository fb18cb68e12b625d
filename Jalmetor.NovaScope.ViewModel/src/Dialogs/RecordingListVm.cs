/*
 * Backs a dialog that lists the recording markers of a measurement view and offers commands to
 * jump the cursor to a marker, toggle its visibility, delete it after confirmation, or close. The
 * list holds a copy of ViewMeasurement.RecordingMarkers, taken when the dialog turns active and
 * again whenever the measurement raises PropertyChanged for "RecordingMarkers". While the dialog
 * is active, choosing a row moves the cursor through the same path as the jump command. Hide and
 * delete act on ViewMeasurement, and the list shows their effect only through that notification.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Jalmetor.NovaScope.Model;
using Jalmetor.NovaScope.Settings.LanguageStore;
using Jalmetor.NovaScope.ViewModel.Navigation;
using Jalmetor.NovaScope.ViewModel.Views;
using System.Windows.Input;

namespace Jalmetor.NovaScope.ViewModel.Dialogs
{
    public sealed class RecordingListVM : ViewModelBase
    {
        /// <summary>
        /// A null measurement throws ArgumentNullException before any command or subscription is
        /// set up.
        /// </summary>
        public RecordingListVM(IViewManager viewManager, ViewMeasurement viewMeasurement) : base(DialogNames.RecordingList, viewManager)
        {
            if(viewMeasurement is null)
            {
                throw new ArgumentNullException(nameof(viewMeasurement));
            }
            ViewMeasurement = viewMeasurement;
            JumpToMarker = new RelayCommandAlways(p => DoJumpToMarker(p));
            // The command is enabled only when its parameter is a MarkerRecording whose ReadOnly
            // is false.
            DeleteMarker = new RelayCommand(p => CanDeleteMarkerLocal(p), p => DoDeleteMarker(p));
            ToggleHideMarker = new RelayCommandAlways(p => DoToggleHide(p));
            // The dialog closes with a null result.
            Close = new RelayCommandAlways(_ => ViewManager.CloseDialog(null));

            // No row is chosen by itself, so building the list goes to no marker.
            RecordingMarkers = new OptionEnumList<MarkerRecording>("RecordingMarkers", ViewMeasurement.RecordingMarkers, false);

            ViewMeasurement.PropertyChanged += ViewMeasurementPropertyChanged;
        }

        public override bool IsActive
        {
            get => base.IsActive;
            set
            {
                base.IsActive = value;
                if(base.IsActive)
                {
                    RecordingMarkers.Items = new ObservableCollection<MarkerRecording>(ViewMeasurement.RecordingMarkers);
                    // An empty property name tells bindings that every property changed, so the
                    // freshly copied rows are shown.
                    OnPropertyChanged(string.Empty);
                    // Wired only while the dialog is open, so only a row the user chooses moves
                    // the cursor.
                    RecordingMarkers.SelectedItemChanged += RecordingMarkersSelectedItemChanged;
                }
                else
                {
                    RecordingMarkers.SelectedItemChanged -= RecordingMarkersSelectedItemChanged;
                }
            }
        }

        public RelayCommandAlways ToggleHideMarker { get; private set; }
        public OptionEnumList<MarkerRecording> RecordingMarkers { get; }
        public RelayCommandAlways JumpToMarker { get; private set; }
        public ICommand Close { get; private set; }
        public RelayCommand DeleteMarker { get; private set; }


        public ViewMeasurement ViewMeasurement { get; }

        private static string ToString(MarkerRecording m)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} - {1}", m.MarkerTime, m.EndTime);
        }

        private static bool CanDeleteMarker(object parameter)
        {
            // A read-only marker, null or any other type gives false.
            return parameter is MarkerRecording m && !m.ReadOnly;
        }

        private void DoToggleHide(object parameter)
        {
            if (parameter is MarkerRecording m)
            {
                // Passes the inverse of Visible, so a visible marker is hidden and a hidden one is
                // shown again.
                ViewMeasurement.ToggleRegionMarkerHide(m, !m.Visible);
            }
        }

        private bool CanDeleteMarkerLocal(object parameter)
        {
            return CanDeleteMarker(parameter);
        }

        private void RecordingMarkersSelectedItemChanged(object sender, EventArgs e)
        {
            // Goes to the row chosen in the list. A null result falls through both branches of
            // DoJumpToMarker and leaves the cursor where it is.
            var mrec = ViewMeasurement.RecordingMarkers.FirstOrDefault(m => m.Equals(RecordingMarkers.SelectedItem));
            DoJumpToMarker(mrec);
        }

        private void DoDeleteMarker(object parameter)
        {
            if (parameter is MarkerRecording m)
            {
                // Caption and message come from the language store, with the marker label in the
                // message; if the user declines, the marker stays.
                string text = LanguageStore.Instance.GetString("DeleteMarkerDialog.CaptionRegion", null);
                string message = LanguageStore.Instance.GetFormattedString(
                    "DeleteMarkerDialog.AreYouSureToDeleteRegionMarker", m.Label);
                if (ViewManager.ShowConfirmationWindow(text, message))
                {
                    ViewMeasurement.RemoveRegionMarker(m);
                }
            }
        }

        /// <summary>
        /// Takes either a Marker or any value whose text parses as an index into RecordingMarkers.
        /// For example, with three markers the parameter "2" moves to the third one, while "3" or
        /// "-1" fails the range check and does nothing.
        /// </summary>
        private void DoJumpToMarker(object parameter)
        {
            if (parameter is Marker m)
            {
                ViewMeasurement.CursorToMarker(m);
            }
            else if (parameter != null
                && int.TryParse(parameter.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out int index)
                && index >= 0 && ViewMeasurement.RecordingMarkers.Count > index)
            {
                ViewMeasurement.CursorToMarker(ViewMeasurement.RecordingMarkers[index]);
            }
        }

        private void UpdateList()
        {
            // Rebuilding the list moves nothing: the selection the grid writes back while its rows
            // are replaced is not followed, and no row stays chosen.
            RecordingMarkers.SelectedItemChanged -= RecordingMarkersSelectedItemChanged;
            RecordingMarkers.Items = new ObservableCollection<MarkerRecording>(ViewMeasurement.RecordingMarkers);
            RecordingMarkers.UnselectItem();
            OnPropertyChanged(string.Empty);
            // Re-subscribes only while active, matching IsActive, so an inactive dialog never
            // moves the cursor on selection.
            if (base.IsActive)
            {
                RecordingMarkers.SelectedItemChanged += RecordingMarkersSelectedItemChanged;
            }
        }

        private void ViewMeasurementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any other property name is ignored, so only a change to the marker collection
            // rebuilds the list.
            if(e.PropertyName == "RecordingMarkers")
            {
                UpdateList();
            }
        }
    }
}
