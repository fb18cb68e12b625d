/*
 * Mirrors an incoming list of time-ordered markers into a held list, changing it only where the
 * two differ. Each held marker's PropertyChanged is subscribed, so any marker edit marks the
 * graph's new-samples layers dirty. Markers wraps the live list rather than copying it. Dispose
 * unsubscribes and empties the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model;
using System.Windows.Media;

namespace Jalmetor.NovaScope.ViewModel.Graph;

/// <summary>
/// GraphMarkers class.
/// </summary>
public class GraphMarkers : GraphLayerData, IDisposable
{
    public GraphMarkers(GraphData graphData) : base(graphData, true, Colors.Yellow)
    {
    }

    /// <summary>
    /// Gets Markers.
    /// </summary>
    public ReadOnlyCollection<Marker> Markers => new(markers);

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// With disposing false, reached from the finalizer, it only logs and leaves subscriptions
    /// alone. The flag is set even then, so later calls do nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposed)
        {
            if (disposing)
            {
                ClearMarkers();
            }
            else
            {
                Logger.Error(CultureInfo.InvariantCulture,
                    "{0}: Dispose(false) was called, please call IDisposable.Dispose()!", nameof(GraphMarkers));
            }
        }

        disposed = true;
    }

    private void OnMarkerPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        GraphData.MarkNewSamplesDirty();
    }

    ~GraphMarkers()
    {
        Dispose(false);
    }

    public void SelectNone()
    {
        foreach (var marker in markers)
        {
            marker.Selected = false;
        }
    }

    internal void ClearMarkers()
    {
        for (int i = 0; i < markers.Count; i++)
        {
            markers[i].PropertyChanged -= OnMarkerPropertyChanged;
        }

        markers.Clear();
    }

    /// <summary>
    /// Both lists are assumed sorted by MarkerTime. Example: held [1,3,5], new [3,4]. At i=0, 1 is
    /// dropped and 3 matches. At i=1, 5 &gt; 4, so 4 is inserted. The tail loop then drops 5,
    /// giving [3,4] and true.
    /// </summary>
    internal bool UpdateMarkers(IList<Marker> newMarkers)
    {
        bool redraw = false;

        for (int i = 0; i < newMarkers.Count; i++)
        {
            while (i < markers.Count && markers[i].MarkerTime < newMarkers[i].MarkerTime)
            {
                // An old marker that should be removed
                markers[i].PropertyChanged -= OnMarkerPropertyChanged;
                markers.RemoveAt(i);
                redraw = true;
            }

            // An equal time keeps the held marker object and ignores the new one.
            if (i >= markers.Count || markers[i].MarkerTime > newMarkers[i].MarkerTime)
            {
                // A new marker that should be inserted
                markers.Insert(i, newMarkers[i]);
                markers[i].PropertyChanged += OnMarkerPropertyChanged;
                redraw = true;
            }
        }

        // Held markers beyond the new count are later than every new one and go.
        while (markers.Count > newMarkers.Count)
        {
            // An old marker that should be removed
            markers[newMarkers.Count].PropertyChanged -= OnMarkerPropertyChanged;
            markers.RemoveAt(newMarkers.Count);
            redraw = true;
        }

        return redraw;
    }

    private bool disposed;

    private readonly List<Marker> markers = new();
}
