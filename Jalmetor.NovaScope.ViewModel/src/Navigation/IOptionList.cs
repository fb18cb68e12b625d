/*
 * A named option list that can be marked unavailable, exposing its items as display strings and
 * reading and writing its selection as a string.
 */
using System.Collections.ObjectModel;

namespace Jalmetor.NovaScope.ViewModel.Navigation
{
    public interface IOptionList
    {
        string Name { get; }
        bool IsAvailable { get; set; }
        ObservableCollection<string> ItemStrings { get; }
        string SelectedItemString { get; set; }
    }
}
