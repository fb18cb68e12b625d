/*
 * Lays out a print page at a given page size and writable region, then builds one GraphControl for
 * each graph data object in the template's graph container and stacks them in grid rows. The data
 * constructor must run first, because it is the only path that fills the graph list. UpdateGraphs
 * then prepares every graph for print: it applies the given time range to the x scale, recomputes
 * the ticks, sets marker visibility from the flags, hides the range selection and cursor, and
 * forces a full redraw.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Jalmetor.NovaScope.Settings.Helpers;
using Jalmetor.NovaScope.Graph;
using Jalmetor.NovaScope.ViewModel.Graph;

namespace Jalmetor.NovaScope.View.Print
{
    public sealed partial class TemplateGraphPage
    {
        /// <summary>
        /// Filled by InitializeGraphs in row order; each entry pairs a control with the data it is
        /// bound to.
        /// </summary>
        private readonly List<Graph> graphs = new();

        public TemplateGraphPage()
        {
            InitializeComponent();
        }

        public TemplateGraphPage(TemplateData templateData, Size pageSize, Rect writableRegion)
            : this()
        {
            DataContext = templateData;
            // Layout runs in WPF order (measure, arrange, update) so the page is sized before its
            // graphs are created.
            Measure(pageSize);
            Arrange(writableRegion);
            UpdateLayout();
            InitializeGraphs();
        }

        public TemplateData TemplateData => DataContext as TemplateData;

        public double SignalDrawAreaWidth
        {
            get
            {
                var maxValue = 1.0;
                if (graphs.Count > 0)
                {
                    // Only the first graph's width is reported; with no graphs the result is 1.0.
                    maxValue = graphs[0].Control.SignalDrawAreaWidth;
                }
                return maxValue;
            }
        }

        internal void UpdateGraphs(GraphRange screenTimeRange, bool printMarkers, bool printRecordingMarkers, string label = "")
        {
            UpdateLayout();

            // A null or empty label keeps the current region text.
            if (!string.IsNullOrEmpty(label))
            {
                this.PageRegionLabel.Text = label;
            }

            foreach (var graph in this.graphs)
            {
                graph.Control.UpdateLayout();

                // The time range is applied first so that the ticks computed next use it.
                graph.Data.ScaleXLinked.UnitRange = screenTimeRange;
                graph.Data.ScaleXLinked.CalcTicks(graph.Data.GraphScaleFactor);
                graph.Data.ScaleXLinked.PlotStrategy.ClearPreviousScaleX();

                graph.Data.Markers.Show = printMarkers;
                graph.Data.RecordingMarkers.Show = printRecordingMarkers;

                // Range selection and cursor are hidden on every call, whatever the flags say.
                graph.Data.RangeSelection.Show = false;
                graph.Data.Cursor.Show = false;

                // Every part is marked dirty so that DoDraw repaints the whole graph.
                graph.Data.MarkAllDirty();
                graph.Data.DoDraw();
            }

            UpdateLayout();
        }

        private void InitializeGraphs()
        {
            // When there is no TemplateData or no container, no graphs are built and the list
            // stays empty.
            if (TemplateData == null || TemplateData.GraphContainerDataContext == null)
            {
                return;
            }

            var gd = TemplateData.GraphContainerDataContext.ReadOnlyGraphDataObjects;

            if (gd == null)
            {
                return;
            }

            this.GcdGrid.RowDefinitions.Clear();
            this.GcdGrid.Children.Clear();

            for (var row = 0; row < gd.Count; row++)
            {
                // Each row gets an equal star share with a 50 minimum, so three graphs in a
                // 600-high grid get 200 each.
                this.GcdGrid.RowDefinitions.Add
                (
                    new RowDefinition
                    {
                        Height = new GridLength(1.0, GridUnitType.Star),
                        MinHeight = 50
                    }
                );

                var graph = new Graph(gd[row]);

                graphs.Add(graph);

                this.GcdGrid.Children.Add(graph.Control);

                // Count minus one is the row that was just added, which equals row.
                Grid.SetRow(graph.Control, GcdGrid.RowDefinitions.Count - 1);
                Grid.SetColumn(graph.Control, 0);
            }

            // The container is updated only after all controls are in the grid.
            TemplateData.GraphContainerDataContext.Update();
        }

        /// <summary>
        /// Pairs a graph's data with a new GraphControl whose DataContext is that data.
        /// </summary>
        private struct Graph
        {
            public Graph(GraphData data)
            {
                Data = data;
                Control = new GraphControl
                {
                    DataContext = data
                };
            }

            public GraphControl Control { get; }
            public GraphData Data { get; }
        }
    }
}
