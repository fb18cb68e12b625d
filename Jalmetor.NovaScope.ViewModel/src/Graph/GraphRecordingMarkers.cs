/*
 * Keeps recording markers from an incoming list by appending only those newer than the last one
 * held. A shorter incoming list resets it.
 */
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Jalmetor.NovaScope.Model;
using System.Windows.Media;

namespace Jalmetor.NovaScope.ViewModel.Graph;

/// <summary>
/// GraphRecordingMarkers class.
/// </summary>
public class GraphRecordingMarkers : GraphLayerData
{
    public GraphRecordingMarkers(GraphData graphData) : base(graphData, true, Colors.LightGray)
    {
    }

    /// <summary>
    /// Gets Markers.
    /// </summary>
    public ReadOnlyCollection<MarkerRecording> Markers =>
        new(markers.OrderBy(x => x.MarkerTime).ToList());

    internal void ClearMarkers()
    {
        markers.Clear();
    }

    internal bool UpdateMarkers(IList<MarkerRecording> newMarkers)
    {
        // Markers is a sorted copy, so this compares held and incoming counts. With fewer incoming
        // markers, all held ones are dropped and re-added below.
        if (Markers.Count > newMarkers.Count)
        {
            // A clear marker has removed  the markers
            markers.Clear();
        }

        int oldLength = markers.Count;
        // When nothing is held, the threshold is 0, so markers at time 0 or earlier are skipped.
        double lastMarkerTime = oldLength > 0
            ? markers.ElementAt(oldLength - 1).MarkerTime
            : 0;

        for (var i = 0; i < newMarkers.Count; i++)
        {
            if (newMarkers[i].MarkerTime > lastMarkerTime)
            {
                markers.Add(newMarkers[i]);
            }
        }

        // True only when at least one marker was appended.
        return oldLength < markers.Count;
    }

    private readonly List<MarkerRecording> markers = new();
}
