/*
 * Presents a list of TimeZoneInfo options to a view as their Id strings. Setting the selected
 * string looks the zone up among the system's time zones rather than within Items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.ViewModel.Navigation
{
    public class OptionTimeZoneList: OptionList<TimeZoneInfo>, IOptionList
    {
        #region Constructors

        public OptionTimeZoneList(string name, IEnumerable<TimeZoneInfo> items):
            base(name, items, autoSelect: true)
        {
        }

        public OptionTimeZoneList(string name, IEnumerable<TimeZoneInfo> items, bool autoSelect):
            base(name, items, autoSelect)
        {
        }

        #endregion Constructors

        #region Properties

        public ObservableCollection<string> ItemStrings
        {
            get
            {
                // Built anew from Items on every read, so edits to the returned collection are not
                // kept.
                ObservableCollection<string> strings = [];

                foreach (TimeZoneInfo timeZoneInfo in Items)
                {
                    strings.Add(timeZoneInfo.Id);
                }
                return strings;
            }
        }

        public string SelectedItemString
        {
            // Gives an empty string when nothing is selected.
            get { return SelectedItem?.Id ?? string.Empty; }
            set
            {
                // An unknown, null or invalid id is logged and leaves the selection as it was, so
                // a bad value never escapes the setter.
                try
                {
                    // The zone comes from the system's list, not from Items.
                    SelectedItem = TimeZoneInfo.FindSystemTimeZoneById(value);
                }
                catch (Exception e)
                {
                    Logger.Error(CultureInfo.InvariantCulture, "Regional settings: failed to set time zone", e);
                }
            }
        }

        #endregion
    }
}
