/*
 * Wraps a non-generic collection view and hands each member straight to it, adding typed
 * enumeration over T. The event accessors attach handlers directly to the wrapped view, so
 * removing a handler through this wrapper detaches it from that view. Only the enumeration changes
 * shape: items are cast to T lazily, each time they are enumerated.
 */
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Jalmetor.NovaScope.General;

/// <summary>
/// A typed face of a collection view: every view member is handed on to the wrapped view.
/// </summary>
public class CollectionViewGeneric<T> : ICollectionView<T>
{
    private readonly System.ComponentModel.ICollectionView view;

    public CollectionViewGeneric(System.ComponentModel.ICollectionView view)
    {
        this.view = view;
    }

    public event NotifyCollectionChangedEventHandler? CollectionChanged
    {
        add => view.CollectionChanged += value;
        remove => view.CollectionChanged -= value;
    }

    public event CurrentChangingEventHandler? CurrentChanging
    {
        add => view.CurrentChanging += value;
        remove => view.CurrentChanging -= value;
    }

    public event EventHandler? CurrentChanged
    {
        add => view.CurrentChanged += value;
        remove => view.CurrentChanged -= value;
    }

    /// <summary>
    /// This enumerates the unfiltered, unsorted source. Cast throws InvalidCastException during
    /// enumeration, not here, if an item is not a T.
    /// </summary>
    public IEnumerable<T> SourceCollectionGeneric => view.SourceCollection.Cast<T>();

    public bool CanFilter => view.CanFilter;

    public bool CanGroup => view.CanGroup;

    public bool CanSort => view.CanSort;

    public CultureInfo Culture
    {
        get => view.Culture;
        set => view.Culture = value;
    }

    public object CurrentItem => view.CurrentItem;

    public int CurrentPosition => view.CurrentPosition;

    /// <summary>
    /// The predicate receives items as object, not as T.
    /// </summary>
    public Predicate<object> Filter
    {
        get => view.Filter;
        set => view.Filter = value;
    }

    public ObservableCollection<GroupDescription> GroupDescriptions => view.GroupDescriptions;

    public ReadOnlyObservableCollection<object> Groups => view.Groups;

    public bool IsCurrentAfterLast => view.IsCurrentAfterLast;

    public bool IsCurrentBeforeFirst => view.IsCurrentBeforeFirst;

    public bool IsEmpty => view.IsEmpty;

    public SortDescriptionCollection SortDescriptions => view.SortDescriptions;

    public IEnumerable SourceCollection => view.SourceCollection;

    public bool Contains(object item) => view.Contains(item);

    public IDisposable DeferRefresh() => view.DeferRefresh();

    /// <summary>
    /// This enumerates the view itself, so its filter and sort order apply, unlike
    /// SourceCollectionGeneric.
    /// </summary>
    public IEnumerator<T> GetEnumerator() => view.Cast<T>().GetEnumerator();

    /// <summary>
    /// The non-generic enumerator is the view's own and casts nothing.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator() => view.GetEnumerator();

    public bool MoveCurrentTo(object item) => view.MoveCurrentTo(item);

    public bool MoveCurrentToFirst() => view.MoveCurrentToFirst();

    public bool MoveCurrentToLast() => view.MoveCurrentToLast();

    public bool MoveCurrentToNext() => view.MoveCurrentToNext();

    public bool MoveCurrentToPosition(int position) => view.MoveCurrentToPosition(position);

    public bool MoveCurrentToPrevious() => view.MoveCurrentToPrevious();

    public void Refresh() => view.Refresh();
}
