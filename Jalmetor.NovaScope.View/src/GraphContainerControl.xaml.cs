/*
 * Builds a vertical stack of graph controls inside GccGrid, one per GraphData object of the
 * GraphContainerData set as DataContext, with thin splitters between them. The stack is rebuilt
 * whenever the DataContext changes or the container reports a change of ReadOnlyGraphDataObjects.
 * Mouse-down picks the graph under the pointer, and that graph stays selected until mouse-up. Each
 * mouse event during that span goes to the selected graph and then spreads through its links to
 * other graphs, so each reached graph handles it once. Mouse events that arrive with no graph
 * selected are ignored.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Jalmetor.NovaScope.Debug;
using Jalmetor.NovaScope.Graph;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.ViewModel.Graph;

namespace Jalmetor.NovaScope.View
{
    /// <summary>
    /// Interaction logic for GraphContainerControl.xaml
    /// </summary>
    public sealed partial class GraphContainerControl : UserControl
    {
        /// <summary>
        /// Controls created by the last rebuild, in row order; used for hit testing and link
        /// propagation, and emptied together with the grid.
        /// </summary>
        private readonly Collection<GraphControl> graphControls = new();
        /// <summary>
        /// Visited set for one propagation pass; it is cleared before each pass so the recursion
        /// over linked graphs stops at graphs it has already handled.
        /// </summary>
        private readonly HashSet<GraphControl> processedGraphControls = new();
        private readonly string id;
        private GraphContainerData? graphContainerData;
        /// <summary>
        /// Set on mouse-down to the graph under the pointer and reset to null on mouse-up; while it
        /// is null, ProcessMouseEvent does nothing.
        /// </summary>
        private GraphControl? selectedGraphControl;

        public GraphContainerControl()
        {
            this.id = ObjectIdMap.GetId(this);
            this.InitializeComponent();

            this.Loaded += this.OnLoaded;
            this.DataContextChanged += this.OnDataContextChanged;
        }

        private void OnLoaded(object sender, RoutedEventArgs e) { }

        private void OnDataContextChanged(
            object sender,
            DependencyPropertyChangedEventArgs e)
        {
            // Detach from the previous container so its later list changes no longer rebuild this
            // control.
            if (e.OldValue is GraphContainerData graphContainerData)
            {
                graphContainerData.PropertyChanged -= this.OnGraphContainerData_PropertyChanged;
            }

            var newGraphContainerData = e.NewValue as GraphContainerData;
            this.graphContainerData = newGraphContainerData;
            if (newGraphContainerData != null)
            {
                newGraphContainerData.PropertyChanged += this.OnGraphContainerData_PropertyChanged;
                // The new container's list may already be filled, so the rebuild happens at once
                // rather than waiting for a change notification.
                this.DispatchReloadGraphDataCollection();
            }

            // A null DataContext is treated as teardown: both handlers are removed, so a later
            // DataContext assignment is not observed by this control.
            if (this.DataContext == null)
            {
                this.Loaded -= this.OnLoaded;
                this.DataContextChanged -= this.OnDataContextChanged;

                this.ClearGraphControls();

                this.selectedGraphControl = null;
                this.graphContainerData = null;
            }
        }

        private void OnGraphContainerData_PropertyChanged(
            object? sender,
            PropertyChangedEventArgs args)
        {
            // Only a change of the graph list triggers a rebuild; the property name is matched as
            // a literal string, and every other property change is ignored.
            if (args.PropertyName == "ReadOnlyGraphDataObjects")
            {
                this.DispatchReloadGraphDataCollection();
            }
        }

        private void DispatchReloadGraphDataCollection()
        {
            // The notification may come from another thread, and the grid may only be changed on
            // its dispatcher thread; Invoke runs the rebuild there and blocks the caller until it
            // is done.
            if (this.Dispatcher.CheckAccess())
            {
                this.ReloadGraphDataCollection();
            }
            else
            {
                this.Dispatcher.Invoke(new Action(this.ReloadGraphDataCollection));
            }
        }

        /// <summary>
        /// Rebuild layout example: three graphs give five rows (graph, splitter, graph, splitter,
        /// graph), with Auto height for splitter rows and equal Star shares for graph rows.
        /// </summary>
        private void ReloadGraphDataCollection()
        {
            this.ClearGraphControls();

            // Copied to a list so the count and indexing stay fixed during the loop; the result is
            // null when no container is set.
            var graphDataObjects =
                this.graphContainerData?.ReadOnlyGraphDataObjects.ToList();

            // The pattern is false for both a null list and an empty one, so either case only
            // logs.
            if (graphDataObjects is not { Count: > 0 })
            {
                Logger.Info(
                    $"{this.id}: new GraphContainerData received, contains no GraphData objects.");
            }
            else
            {
                Logger.Info(
                    $"{this.id}: new GraphContainerData received, contains {graphDataObjects.Count} GraphData objects.");
                for (var i = 0;
                     i < graphDataObjects.Count;
                     i++)
                {
                    // A splitter goes before every graph except the first, so splitters only ever
                    // sit between two graphs.
                    if (i > 0)
                    {
                        // PreviousAndNext makes dragging a splitter trade height between the graph
                        // rows directly above and below it.
                        var gridSplitter = new GridSplitter
                            {
                                Height = 3,
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                VerticalAlignment = VerticalAlignment.Center,
                                ResizeBehavior = GridResizeBehavior.PreviousAndNext,
                                Background = Brushes.Transparent
                            };

                        this.GccGrid.Children.Add(gridSplitter);

                        this.GccGrid.RowDefinitions.Add(
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                        // The splitter's row was just appended, so its index is the row count
                        // minus one.
                        Grid.SetRow(gridSplitter, this.GccGrid.RowDefinitions.Count - 1);
                    }


                    var graphControl = new GraphControl();

                    // ECG graphs get a minimum of 35 mm converted to pixels; at 4 pixels per mm
                    // that is 140 px. Other graphs keep the default MinHeight.
                    if (graphDataObjects[i].HasEcgSignal)
                    {
                        graphControl.MinHeight = 35
                                                 * graphDataObjects[i].Screen.PixelsPerMmY;
                    }

                    this.GccGrid.Children.Add(graphControl);

                    // The row copies the control's MinHeight so a splitter drag cannot shrink the
                    // row below the ECG minimum.
                    this.GccGrid.RowDefinitions.Add(
                        new RowDefinition
                            {
                                Height = new GridLength(1, GridUnitType.Star),
                                MinHeight = graphControl.MinHeight
                            });
                    graphControl.DataContext = graphDataObjects[i];
                    Grid.SetRow(graphControl, this.GccGrid.RowDefinitions.Count - 1);

                    this.graphControls.Add(graphControl);
                }
            }
        }

        /// <summary>
        /// The grid's rows, columns and children are removed first, then each old control's data is
        /// detached before the list is emptied.
        /// </summary>
        private void ClearGraphControls()
        {
            this.GccGrid.RowDefinitions.Clear();
            this.GccGrid.ColumnDefinitions.Clear();
            this.GccGrid.Children.Clear();

            foreach (var graphControl in this.graphControls)
            {
                graphControl.SetDataContext(null);
            }

            this.graphControls.Clear();
        }

        private void UserControl_MouseWheel(object? sender, MouseWheelEventArgs e)
        {
            this.ProcessMouseEvent(EUserEventType.MouseWheel, e);
        }

        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.ProcessMouseEvent(EUserEventType.MouseDoubleClick, e);
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The pointer position relative to this container is translated into each graph's
            // coordinates, and the first graph whose hit test returns a visual becomes the
            // selection; if no graph is hit, the selection is left as it was.
            var p = Mouse.GetPosition(this);
            foreach (var graphControl in this.graphControls)
            {
                if (VisualTreeHelper.HitTest(
                        graphControl,
                        this.TranslatePoint(p, graphControl)) != null)
                {
                    this.selectedGraphControl = graphControl;
                    break;
                }
            }

            ((UIElement)e.Source).CaptureMouse();
            // Mouse capture is taken on the event source just before this call, so move and up
            // events keep arriving while the pointer leaves the control during a drag.
            this.ProcessMouseEvent(EUserEventType.MouseDown, e);
        }

        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ((UIElement)e.Source).ReleaseMouseCapture();
            // The up event is forwarded before the selection is cleared, so the selected graph
            // still receives it.
            this.ProcessMouseEvent(EUserEventType.MouseUp, e);

            this.selectedGraphControl = null;
        }

        private void UserControl_MouseMove(object? sender, MouseEventArgs e)
        {
            this.ProcessMouseEvent(EUserEventType.MouseMove, e);
        }

        private void ProcessMouseEvent(
            EUserEventType userEventType,
            MouseEventArgs userEventData)
        {
            if (this.selectedGraphControl != null)
            {
                this.processedGraphControls.Clear();
                // The selected graph is both the starting point and the current graph of the
                // recursion.
                this.ExecuteActionAndProcessLinked(
                    this.selectedGraphControl,
                    this.selectedGraphControl,
                    userEventType,
                    userEventData);
            }
        }

        /// <summary>
        /// Runs the action on one graph, then recurses into every graph linked to it. Graphs
        /// already processed for this event are skipped, so each graph runs the action once.
        /// </summary>
        private void ExecuteActionAndProcessLinked(
            GraphControl graphControlOriginal,
            GraphControl graphControl,
            EUserEventType userEventType,
            MouseEventArgs? userEventData)
        {
            // Add returns false for a graph already handled in this pass, which also stops cycles
            // of mutually linked graphs.
            if (!this.processedGraphControls.Add(graphControl))
            {
                return;
            }

            graphControl.GraphToolAction(
                userEventType,
                userEventData);
            foreach (var nonLinkedGraphControl in this.graphControls)
            {
                // The first argument is the graph one step back in the recursion. If A links B and
                // B links C, A runs first, then B (coming from A), then C (coming from B); C's
                // link back to B is skipped.
                if (graphControlOriginal != nonLinkedGraphControl &&
                    graphControl.IsLinkedTo(nonLinkedGraphControl))
                {
                    this.ExecuteActionAndProcessLinked(
                        graphControl,
                        nonLinkedGraphControl,
                        userEventType,
                        userEventData);
                }
            }
        }
    }
}
