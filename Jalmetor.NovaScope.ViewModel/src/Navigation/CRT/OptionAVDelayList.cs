/*
 * Exposes a list of AVDelay options to a view as invariant-culture text. Setting the selected text
 * parses it back to an integer and selects the first item whose Delay matches.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Globalization;

namespace Jalmetor.NovaScope.ViewModel.Navigation.CRT
{
    public class OptionAVDelayList: OptionList<AVDelay>, IOptionList
    {
        #region Constructors

        public OptionAVDelayList(string name, IEnumerable<AVDelay> items):
            base(name,items,autoSelect : true)
        {
        }

        public OptionAVDelayList(string name, IEnumerable<AVDelay> items, bool autoSelect):
            base(name,items,autoSelect)
        {
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Built anew from Items on every read, so edits to the returned collection are not kept
        /// and it does not follow later changes to Items.
        /// </summary>
        public ObservableCollection<string> ItemStrings
        {
            get
            {
                ObservableCollection<string> strings = [];

                foreach(AVDelay avDelay in Items)
                {
                    strings.Add(avDelay.Delay.ToString(CultureInfo.InvariantCulture));
                }
                return strings;
            }
        }

        public string SelectedItemString
        {
            // Gives an empty string when nothing is selected.
            get { return SelectedItem?.Delay.ToString(CultureInfo.InvariantCulture) ?? string.Empty; }
            set
            {
                // Text that is not an integer, or that matches no Delay, leaves the selection
                // unchanged; for example "40" selects the first item with Delay 40.
                if(int.TryParse(value, out int intValue))
                {
                    AVDelay avd = Items.FirstOrDefault(avd => avd.Delay == intValue);
                    if(avd is not null)
                    {
                        SelectedItem = avd;
                    }
                }
            }
        }

        #endregion
    }
}
