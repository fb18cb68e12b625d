namespace Jalmetor.NovaScope.ViewModel.Graph;

using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Media;

using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.Helpers;

/// <summary>
/// Graph signal, one of the layers of the graph.
/// </summary>
public class GraphSignal : GraphLayerData, IDisposable
{
    private bool active;

    private bool disposed;

    private GraphScaleY scaleY;

    /// <summary>
    /// Initializes a new instance of the <see cref="GraphSignal"/> class.
    /// </summary>
    /// <param name="graphData">Parent graph data.</param>
    /// <param name="viewSignal">View signal configuration.</param>
    /// <param name="scaleY">Existing or new (or null) Y scale.</param>
    public GraphSignal(GraphData graphData, ViewSignal viewSignal, GraphScaleY scaleY)
        : base(graphData, true, Colors.White)
    {
        ArgumentNullException.ThrowIfNull(viewSignal);

        // The line colours are copied here and refreshed on every "ViewSignalData" change, so the
        // screen and print colours always follow the configuration.
        this.ViewSignal = viewSignal;
        this.Color = viewSignal.ViewSignalData.LineColorScreen;
        this.PrintColor = viewSignal.ViewSignalData.LineColorPrinter;
        // This subscription keeps the view signal holding a reference to this object; Dispose
        // removes it, and the finalizer alone does not.
        ViewSignal.PropertyChanged += this.OnViewSignalPropertyChanged;

        // A null scale is allowed; the signal then simply has no Y scale until one is set.
        this.AddToScaleY(scaleY);
        this.Active = false;
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="GraphSignal"/> is active.
    /// </summary>
    public bool Active
    {
        get
        {
            return this.active;
        }

        internal set
        {
            this.active = value;
            OnPropertyChanged(nameof(Active));
        }
    }

    /// <summary>
    /// Gets the height multiplier.
    /// </summary>
    public double GraphScaleFactor { get; private set; }

    /// <summary>
    /// Gets a value indicating whether this <see cref="GraphSignal"/> is in print mode.
    /// </summary>
    public bool IsPrintMode { get; private set; }

    /// <summary>
    /// Gets the view signal configuration.
    /// </summary>
    public ViewSignal ViewSignal { get; }

    /// <summary>
    /// Gets the configured name of this signal.
    /// </summary>
    public string Name => this.ViewSignal.Signal.Name;

    /// <summary>
    /// Gets the short display name of this signal.
    /// </summary>
    public string ShortDisplayName => this.ViewSignal.Signal.ShortDisplayName;

    /// <summary>
    /// Gets a value indicating whether this signal's range is linked to another signal.
    /// </summary>
    public bool HasLinkedScaleY => this.ViewSignal.ViewSignalData.Range.HasLink;

    /// <summary>
    /// Gets the name of the signal this signal's range is linked to.
    /// </summary>
    public string LinkScaleYName => this.ViewSignal.ViewSignalData.Range.LinkedSignalName;

    /// <summary>
    /// Gets a value indicating whether another signal on the same Y scale is linked to this one.
    /// </summary>
    public bool IsLinkBase => this.scaleY?.Signals.Any(s => s != this && s.ViewSignal.ViewSignalData.Range.LinkedSignalId == this.ViewSignal.ViewSignalData.SignalId) == true;

    /// <summary>
    /// Gets Y scale configuration.
    /// </summary>
    public GraphScaleY ScaleY
    {
        get
        {
            return this.scaleY;
        }

        set
        {
            this.ChangeScaleY(value);
        }
    }

    /// <inheritdoc />
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    internal void SetPrintMode(double graphScaleFactor)
    {
        IsPrintMode = true;
        GraphScaleFactor = graphScaleFactor;
    }

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// </summary>
    /// <param name="disposing"><c>true</c> or <c>false</c>.</param>
    protected virtual void Dispose(bool disposing)
    {
        // Dispose can be called more than once; only the first call detaches the signal from its
        // scale and events.
        if (!this.disposed)
        {
            if (disposing)
            {
                // Free other state (managed objects).
                RemoveFromScaleY();

                if (ViewSignal != null)
                {
                    ViewSignal.PropertyChanged -= this.OnViewSignalPropertyChanged;
                }
            }
            else
            {
                // Reaching the finalizer means Dispose was never called, so the signal may still
                // be registered on a scale and on the view signal.
                Logger.Error(CultureInfo.InvariantCulture, "GraphSignal: Dispose(false) was called, please call IDisposable.Dispose()!");
            }

            this.disposed = true;
        }
    }

    /// <summary>
    /// Used by the ScaleY setter; unlike the range-driven overload, it does not register the new
    /// scale with the graph data.
    /// </summary>
    private void ChangeScaleY(GraphScaleY graphScaleY)
    {
        if (ReferenceEquals(graphScaleY, this.scaleY))
        {
            return;
        }

        // The signal is removed first, so the old scale can be dropped from the graph once it has
        // no signals left.
        RemoveFromScaleY();
        AddToScaleY(graphScaleY);
        OnPropertyChanged(nameof(ScaleY));
        OnPropertyChanged(nameof(HasLinkedScaleY));
        OnPropertyChanged(nameof(LinkScaleYName));
        OnPropertyChanged(nameof(IsLinkBase));
    }

    /// <summary>
    /// Reacts to a range change in the configuration by moving the signal to a scale that has the
    /// new unit range, so signals with equal ranges share one vertical scale.
    /// </summary>
    private void ChangeScaleY()
    {
        // If not changed, don't do anything
        if (this.scaleY?.UnitRange.Equals(ViewSignal.ViewSignalData.Range) == true)
        {
            return;
        }

        RemoveFromScaleY();

        // First look for an existing scale
        this.scaleY = this.GraphData.ScalesY.FirstOrDefault(scaleY => scaleY.UnitRange.Equals(ViewSignal.ViewSignalData.Range));

        // No existing scale, create a new one
        if (this.scaleY == null)
        {
            this.scaleY = new GraphScaleY(this.GraphData, ViewSignal.ViewSignalData.Range);
        }
        // AddToScaleY also sets the field, so the scale just found or created is attached and
        // subscribed in one step.
        AddToScaleY(this.scaleY);
        // Called for both a found scale and a new one, so GraphData.AddScaleY has to tolerate a
        // scale it already holds.
        this.GraphData.AddScaleY(this.scaleY);
        OnPropertyChanged(nameof(ScaleY));
        OnPropertyChanged(nameof(HasLinkedScaleY));
        OnPropertyChanged(nameof(LinkScaleYName));
        OnPropertyChanged(nameof(IsLinkBase));
    }

    private void AddToScaleY(GraphScaleY graphScaleY)
    {
        this.scaleY = graphScaleY;
        if (this.scaleY != null)
        {
            this.scaleY.AddSignal(this);
            this.scaleY.PropertyChanged += this.OnScaleYPropertyChanged;
        }
    }

    private void RemoveFromScaleY()
    {
        // Detaching also unsubscribes from the scale's events; without this, the old scale would
        // keep raising link notifications on this signal.
        if (scaleY != null)
        {
            this.scaleY.RemoveSignal(this);
            this.scaleY.PropertyChanged -= this.OnScaleYPropertyChanged;

            // If no signals are using this y-scale - remove it
            if (this.scaleY.Signals.Count == 0)
            {
                this.GraphData.RemoveScaleY(this.scaleY);
            }

            // The field is cleared, so a second call, for example from Dispose after ChangeScaleY,
            // does nothing.
            this.scaleY = null;
        }
    }

    /// <summary>
    /// Link-related display properties depend on the scale's state, so any change on the scale is
    /// passed on to bindings of this signal.
    /// </summary>
    private void OnScaleYPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        OnPropertyChanged(nameof(HasLinkedScaleY));
        OnPropertyChanged(nameof(LinkScaleYName));
        OnPropertyChanged(nameof(IsLinkBase));
    }

    private void OnViewSignalPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName?.Equals("ViewSignalData") == true)
        {
            if (ViewSignal?.ViewSignalData != null)
            {
                this.Color = ViewSignal.ViewSignalData.LineColorScreen;
                this.PrintColor = ViewSignal.ViewSignalData.LineColorPrinter;
            }
        }
        else if (e.PropertyName?.Equals("ScaleY") == true)
        {
            ChangeScaleY();
        }

        // The link properties are raised for every view-signal change, including property names
        // that are not handled above.
        OnPropertyChanged(nameof(HasLinkedScaleY));
        OnPropertyChanged(nameof(LinkScaleYName));
        OnPropertyChanged(nameof(IsLinkBase));
    }

    /// <inheritdoc />
    ~GraphSignal()
    {
        Dispose(false);
    }

    /// <inheritdoc />
    public override string ToString()
    {
        // Used for debugging.
        return this.ViewSignal.Signal.Name;
    }
}
