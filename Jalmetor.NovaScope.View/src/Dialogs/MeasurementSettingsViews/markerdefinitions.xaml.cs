/*
 * Scrolls the marker grid to its last row whenever the bound view model reports an added
 * predefined marker. Data-context changes move that subscription from the old view model to the
 * new one, and a null context stops listening for context changes.
 */
namespace Jalmetor.NovaScope.View.Dialogs.MeasurementSettingsViews;

using System;
using System.Windows;
using System.Windows.Controls;
using ViewModel.Dialogs.MeasurementSettingsVModels;

public partial class MarkerDefinitions : UserControl
{
    public MarkerDefinitions()
    {
        this.InitializeComponent();
        this.DataContextChanged += this.OnDataContextChanged;
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        switch (e.OldValue)
        {
            // Delete the old context's event handler connection
            case MarkerDefinitionsSubVM oldContext:
                oldContext.PredefinedMarkerAdded -= this.DataContextNew_PredefinedLabelAdded;
                break;
        }

        switch (e.NewValue)
        {
            // Add the event handler connection for the new context(s)
            case MarkerDefinitionsSubVM newContext:
                newContext.PredefinedMarkerAdded += this.DataContextNew_PredefinedLabelAdded;
                break;
        }

        if (this.DataContext is null)
        {
            this.DataContextChanged -= this.OnDataContextChanged;
        }
    }

    private void DataContextNew_PredefinedLabelAdded(object sender, EventArgs e)
    {
        // An empty grid has no last row to index, so scrolling is skipped; otherwise the last
        // item, for example index 4 of 5 items, is brought into view.
        if (this.dgMarkers.HasItems)
        {
            this.dgMarkers.ScrollIntoView(this.dgMarkers.Items[this.dgMarkers.Items.Count - 1]);
        }
    }
}
