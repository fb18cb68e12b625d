/*
 * Keeps three signal and graph grids scrolled to their selected rows whenever the bound view model
 * reports a selection change. The constructor hooks data-context changes, and each change moves
 * the selection subscription from the old context to the new one, so only the current view model
 * drives scrolling.
 */
namespace Jalmetor.NovaScope.View.Dialogs.MeasurementSettingsViews;

using System;
using System.Windows;
using System.Windows.Controls;
using ViewModel.Dialogs.MeasurementSettingsVModels;

public partial class GraphTrend : UserControl
{
    public GraphTrend()
    {
        this.InitializeComponent();
        this.DataContextChanged += this.OnDataContextChanged;
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        switch (e.OldValue)
        {
            // Delete the old context's event handler connection
            case GraphTrendSubVM oldContext:
                oldContext.SignalOrGraphSelectionChanged -= this.DataContextNew_SignalsSelectionChanged;
                break;
        }

        switch (e.NewValue)
        {
            // Add the event handler connection for the new context(s)
            case GraphTrendSubVM newContext:
                newContext.SignalOrGraphSelectionChanged += this.DataContextNew_SignalsSelectionChanged;
                break;
        }

        // Once the context becomes null, the control stops listening for context changes
        // altogether.
        if (this.DataContext is null)
        {
            this.DataContextChanged -= this.OnDataContextChanged;
        }
    }

    /// <summary>
    /// Runs on each selection change, and each grid scrolls its own selected item into view.
    /// </summary>
    private void DataContextNew_SignalsSelectionChanged(object sender, EventArgs e)
    {
        this.dgAvailableSignals.ScrollIntoView(this.dgAvailableSignals.SelectedItem);
        this.dgVisibleSignals.ScrollIntoView(this.dgVisibleSignals.SelectedItem);
        this.dgBeatToBeatGraphs.ScrollIntoView(this.dgBeatToBeatGraphs.SelectedItem);
    }
}
