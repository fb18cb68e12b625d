using System;

namespace Jalmetor.NovaScope.ViewModel.Graph;

/// <summary>
/// Class to store the dirty state of the GraphLayerDatas.
/// </summary>
public class GraphDirty : ICloneable
{
    /// <summary>
    /// Gets a value indicating whether redraw all GraphLayerDatas.
    /// </summary>
    public int All
    {
        get => _all;

        internal set
        {
            // Assigning an equal value is a no-op; nothing else happens on change either, so no
            // notification is raised.
            if (_all != value)
            {
                _all = value;
            }
        }
    }

    /// <summary>
    /// Gets a value indicating whether redraw GraphLayerDatas related to new samples.
    /// </summary>
    public int NewSamples
    {
        get => _newSamples;

        internal set
        {
            if (_newSamples != value)
            {
                _newSamples = value;
            }
        }
    }

    /// <summary>
    /// Gets a value indicating whether redraw GraphLayerDatas related to changed tool.
    /// </summary>
    public int ChangeTool
    {
        get => _changeTool;

        internal set
        {
            if (_changeTool != value)
            {
                _changeTool = value;
            }
        }
    }

    private int _all;
    private int _changeTool;
    private int _newSamples;

    /// <summary>
    /// Create a deep copy.
    /// </summary>
    /// <returns>The deep cloned copy.</returns>
    public object Clone()
    {
        // MemberwiseClone copies the three int fields, so the clone is a full independent copy
        // despite the shallow copy.
        return MemberwiseClone();
    }
}
