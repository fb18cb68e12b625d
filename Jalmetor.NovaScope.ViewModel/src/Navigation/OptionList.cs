/*
 * Holds named, selectable option lists for view models, plus a page base class and an enum helper.
 * OptionList<T> keeps its own ObservableCollection of the items and a single selection. Changes to
 * the items or the selection raise SelectedItemChanged and PropertyChanged. These notifications
 * include the names ItemStrings and SelectedItemString, which only the subclasses define. The
 * enum, int and string subclasses turn the selection into text and back for binding.
 * NavigationPage forwards navigation, dialogs and dispatching to the ViewManager of the
 * ViewModelManager it is given, and raises its own PropertyChanged through that dispatch.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System;
using System.Globalization;

namespace Jalmetor.NovaScope.ViewModel.Navigation
{
  /// <summary>
  /// Both methods check at run time that T is an enum, because the struct and IComparable
  /// constraints also admit types such as int.
  /// </summary>
  internal static class EnumHelper
  {
    /// <summary>
    /// Returns the names in the order of items and keeps duplicates; an enum value with no named
    /// member yields its number as text.
    /// </summary>
    internal static IEnumerable<string> GetNames<T>(IEnumerable<T> items) where T : struct, IComparable
    {
      if (!typeof(T).IsEnum)
      {
        throw new ArgumentException("T should be an enumeration type!");
      }

      List<string> answer = new();
      foreach (T eVal in items)
      {
        answer.Add(eVal.ToString() ?? string.Empty);
      }

      return answer;
    }

    /// <summary>
    /// Lists every value the enum declares, in the order Enum.GetValues returns them.
    /// </summary>
    internal static IEnumerable<string> GetNames<T>() where T : struct, IComparable
    {
      if (!typeof(T).IsEnum)
      {
        throw new ArgumentException("T should be an enumeration type!");
      }

      List<string> answer = new();
      foreach (T eVal in Enum.GetValues(typeof(T)))
      {
        answer.Add(eVal.ToString() ?? string.Empty);
      }

      return answer;
    }
  }

  /// <summary>
  /// Every navigation, dialog and dispatch helper reads viewModelManager.ViewManager at the time of
  /// the call, so the page holds no view manager of its own.
  /// </summary>
  public abstract class NavigationPage : INotifyPropertyChanged, IViewModelBase
  {
    private readonly ViewModelManager viewModelManager;

    protected NavigationPage(string pageName, ViewModelManager viewModelManager)
    {
      PageName = pageName;
      this.viewModelManager = viewModelManager;
    }

    public IViewManager ViewManager => viewModelManager.ViewManager;

    public ViewModelManager ViewModel => viewModelManager;

    /// <summary>
    /// Starting with an empty handler keeps the event non-null before any subscriber is added.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged = (_, _) => { };

    protected ViewModelManager ViewModelManager => viewModelManager;

    public virtual bool IsActive { get; set; }

    public string PageName { get; }

    public object? DialogArguments { get; set; }

    public virtual void FunctionKeyPressed(object? sender, FunctionKeyEventArgs functionKeyEventArgs)
    {
    }

    internal static string ConvertToString(object? parameter)
    {
      return parameter?.ToString() ?? string.Empty;
    }

    /// <summary>
    /// Parses the text of parameter with the invariant culture and NumberStyles.Any, so "1,234.5"
    /// gives 1234.5; null or unparsable input gives 0 instead of an exception.
    /// </summary>
    internal static double ConvertToDouble(object? parameter)
    {
      if (parameter == null)
        return 0;

      return !double.TryParse(parameter.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out double result) ?
        0 : result;
    }

    /// <summary>
    /// NumberStyles.Any accepts a zero fraction, so "12.0" gives 12, while "12.5" fails to parse
    /// and gives 0, as do null and out-of-range text.
    /// </summary>
    internal static int ConvertToInt(object? parameter)
    {
      if (parameter == null)
        return 0;

      return !int.TryParse(parameter.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out int result) ?
        0 : result;
    }

    /// <summary>
    /// Only text that bool.TryParse accepts, such as "True" or "false", gives the value it names;
    /// "1", null or anything else gives false.
    /// </summary>
    internal static bool ConvertToBool(object? parameter)
    {
      if (parameter == null)
        return false;

      if (!bool.TryParse(parameter.ToString(), out bool result))
      {
        return false;
      }

      return result;
    }

    protected void Dispatch(Action action)
    {
      viewModelManager.ViewManager.Dispatch(action);
    }

    protected void NavigateTo(string page)
    {
      viewModelManager.ViewManager.NavigateTo(page);
    }

    protected bool ShowDialog(string dialog, object? dataSource)
    {
      return viewModelManager.ViewManager.ShowDialog(dialog, dataSource);
    }

    protected void CloseDialog(bool? dialogResult)
    {
      viewModelManager.ViewManager.CloseDialog(dialogResult);
    }

    /// <summary>
    /// The handler list is captured now, but the event is raised inside the action passed to
    /// Dispatch, so when it fires depends on the view manager.
    /// </summary>
    protected void OnPropertyChanged(string propertyName)
    {
      PropertyChangedEventHandler? handler = PropertyChanged;
      if (handler != null)
      {
        Dispatch(() => handler(this, new PropertyChangedEventArgs(propertyName)));
      }
    }
  }

  public class OptionEnumList<T> : OptionList<T>, IOptionList
  {
    /// <summary>
    /// Auto-selects the first item when there is one.
    /// </summary>
    public OptionEnumList(string name, IEnumerable<T> items)
      : base(name, items, true)
    {
    }

    public OptionEnumList(string name, IEnumerable<T> items, bool autoSelect)
      : base(name, items, autoSelect)
    {
    }

    /// <summary>
    /// Built anew on each read from the items' ToString texts, so edits to the returned collection
    /// do not reach Items.
    /// </summary>
    public ObservableCollection<string> ItemStrings
    {
      get
      {
        ObservableCollection<string> answer = new();
        foreach (T item in Items)
        {
          answer.Add(item?.ToString() ?? string.Empty);
        }

        return answer;
      }
    }

    public string SelectedItemString
    {
      get
      {
        string answer = string.Empty;
        if (SelectedItem != null)
        {
          answer = SelectedItem.ToString() ?? string.Empty;
        }

        return answer;
      }

      // Selects the first item whose text equals value; for example, "High" in {Low, High} gives
      // index 1 and selects Items[1]. Text that matches no item leaves the selection unchanged.
      set
      {
        int index = ItemStrings.IndexOf(value);
        if (index > -1)
        {
          SelectedItem = Items[index];
        }
      }
    }
  }

  public class OptionIntList : OptionList<int>, IOptionList
  {
    public OptionIntList(string name, IEnumerable<int> items)
      : base(name, items, true)
    {
    }

    public OptionIntList(string name, IEnumerable<int> items, bool autoSelect)
      : base(name, items, autoSelect)
    {
    }

    public ObservableCollection<string> ItemStrings
    {
      get
      {
        ObservableCollection<string> answer = new();
        foreach (int item in Items)
        {
          answer.Add(item.ToString(CultureInfo.InvariantCulture));
        }

        return answer;
      }
    }
    public string SelectedItemString
    {
      get
      {
        // An int cannot be null, so with nothing selected this shows default(int), which is "0".
        return SelectedItem.ToString(CultureInfo.InvariantCulture);
      }
      set
      {
        // Any parsable number is selected even when it is not in Items; text that does not parse
        // leaves the selection as it is.
        if (int.TryParse(value, out int result))
        {
          SelectedItem = result;
        }
      }
    }
  }

  /// <summary>
  /// The private helpers and UnselectItem write selectedItem directly, bypassing the SelectedItem
  /// setter and its rule of never clearing the selection while items exist.
  /// </summary>
  public abstract class OptionList<T> : INotifyPropertyChanged
  {
    private readonly bool autoSelect;
    /// <summary>
    /// default(T) is null for reference types and the zero value for value types such as int, where
    /// it cannot be told apart from a real item with that value.
    /// </summary>
    private readonly T? noItemSelected;

    private ObservableCollection<T> items;
    private T? selectedItem;

    protected OptionList(string name, IEnumerable<T> items, bool autoSelect)
    {
      noItemSelected = default;
      Name = name;
      IsAvailable = true;
      this.autoSelect = autoSelect;
      // The items are copied into a new ObservableCollection, so later changes to the passed
      // sequence are not tracked.
      this.items = new ObservableCollection<T>(items);
      this.items.CollectionChanged += Items_CollectionChanged;
      // Sets the initial selection without raising any event.
      SelectAutoOrNone();
    }

    public event PropertyChangedEventHandler PropertyChanged = (_, _) => { };

    /// <summary>
    /// Occurs when the selected item has changed
    /// </summary>
    public event EventHandler SelectedItemChanged = (_, _) => { };
    public string Name { get; }
    public bool IsAvailable { get; set; }

    public ObservableCollection<T> Items
    {
      get => items;
      // Assigning replaces the collection and moves the handler from the old collection to the new
      // one. The selection is reset to the first item or to none, whatever was selected before.
      // The subclasses' string views are announced by their literal names.
      set
      {
        items.CollectionChanged -= Items_CollectionChanged;
        items = new ObservableCollection<T>(value);
        items.CollectionChanged += Items_CollectionChanged;
        SelectAutoOrNone();
        OnSelectedItemChanged();
        OnPropertyChanged("ItemStrings");
        OnPropertyChanged("SelectedItemString");
        OnPropertyChanged(nameof(Items));
      }
    }

    public T? SelectedItem
    {
      get => selectedItem;
      set
      {
        // Keep track of previous item to enable passing previous item in the event through OnSelectedItemChanged.
        T? previousItem = selectedItem;

        selectedItem = value;
        if (value == null && items.Count > 0)
        {
          // Never unselect when there are elements.
          selectedItem = items[0];
        }

        // SelectedItemChanged is raised with the previous item even when the new value equals the
        // old one.
        OnSelectedItemChanged(previousItem);
        OnPropertyChanged("SelectedItemString");
        OnPropertyChanged(nameof(SelectedItem));
      }
    }

    public int SelectedIndex
    {
      get
      {
        int answer = -1;
        if (selectedItem != null)
        {
          // IndexOf returns the first match, so with duplicate items this gives the index of the
          // first equal one; a selection that is not in Items gives -1.
          answer = items.IndexOf(selectedItem);
        }

        return answer;
      }
    }

    /// <summary>
    /// Clears the selection even while items exist, which the SelectedItem setter refuses to do;
    /// the change event carries EventArgs.Empty, not the previous item.
    /// </summary>
    public void UnselectItem()
    {
      selectedItem = noItemSelected;
      OnSelectedItemChanged();
      OnPropertyChanged("SelectedItemString");
      OnPropertyChanged(nameof(SelectedItem));
    }

    private void Items_CollectionChanged(object? _, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      OnPropertyChanged(nameof(Items));
      OnPropertyChanged("ItemStrings");
      // The selection is reset only when the selected item has left the collection; other changes
      // keep it. For example, removing the selected A from {A, B} with auto-select selects B.
      if (selectedItem != null && !items.Contains(selectedItem))
      {
        SelectAutoOrNone();
        OnSelectedItemChanged();
        OnPropertyChanged(nameof(SelectedItem));
        OnPropertyChanged("SelectedItemString");
      }
    }

    private void SelectAutoOrNone()
    {
      if (autoSelect && items.Count > 0)
      {
        selectedItem = items[0];
      }
      else
      {
        selectedItem = noItemSelected;
      }
    }

    /// <summary>
    /// This overload passes EventArgs.Empty; the other passes General.EventArgs&lt;T&gt; with the
    /// previous item, and only the SelectedItem setter uses it.
    /// </summary>
    private void OnSelectedItemChanged()
    {
      SelectedItemChanged.Invoke(this, EventArgs.Empty);
    }

    private void OnSelectedItemChanged(T? previousItem)
    {
      SelectedItemChanged(this, new General.EventArgs<T>(previousItem));
    }

    private void OnPropertyChanged(string propertyName)
    {
      // Unlike NavigationPage, this raises the event directly on the calling thread.
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }

  public class OptionStringList : OptionList<string>, IOptionList
  {
    public OptionStringList(string name, IEnumerable<string> items)
      : base(name, items, true)
    {
    }

    public OptionStringList(string name, IEnumerable<string> items, bool autoSelect)
      : base(name, items, autoSelect)
    {
    }

    public ObservableCollection<string> ItemStrings
    {
      get
      {
        // Returns Items itself, so edits made through ItemStrings change the option list.
        return Items;
      }
    }

    public string SelectedItemString
    {
      get
      {
        return SelectedItem ?? string.Empty;
      }
      set
      {
        // A string that is not in Items is stored as given; null selects the first item when there
        // is one.
        SelectedItem = value;
      }
    }
  }
}
