/*
 * Renders a GraphData as a stack of layers on a canvas. Layers that draw to bitmaps paint into two
 * GDI bitmaps, an old one and a new one, which are shown through two WPF Image controls; the other
 * layers add WPF elements above those images. The GraphData Draw event drives Draw on the UI
 * thread. Draw compares a cloned dirty snapshot with GraphData.Dirty and then either rebuilds
 * layers, draw area, bitmaps and images, or draws only the new samples. Bitmap layers are drawn
 * either synchronously or on a task chained after the last task of any GraphControl, and that task
 * can be stopped through bitmapTaskCancelSource. Its result reaches the screen by copying GDI
 * pixels into the WriteableBitmaps on the dispatcher and then updating image positions, clips and
 * the moving cursor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Jalmetor.NovaScope.Debug;
using Jalmetor.NovaScope.Graph.Layer;
using Jalmetor.NovaScope.Graph.Tool;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.ViewModel.Graph;
using Jalmetor.NovaScope.ViewModel.Views;
using Color = System.Windows.Media.Color;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using Point = System.Windows.Point;
using Rectangle = System.Drawing.Rectangle;

namespace Jalmetor.NovaScope.Graph;

/// <summary>
/// Interaction logic for GraphControl.xaml
/// </summary>
public sealed partial class GraphControl : UserControl,
                                                         IDisposable
{
    /// <summary>
    /// Stroke thickness of the line-type moving cursor, in device-independent pixels.
    /// </summary>
    private const double MovingCursorLineWidth = 3;
    /// <summary>
    /// Width of the strip of bitmapGap that is made visible at the current x position when the
    /// cursor type is Gap.
    /// </summary>
    private const double MovingCursorGapWidth = 30;

    /// <summary>
    /// Tail of one task chain shared by every GraphControl instance: each new non-live background
    /// draw is continued from it, so background bitmap drawing of all controls runs one task after
    /// another.
    /// </summary>
    private static Task? taskLastAdded;

    /// <summary>
    /// Identifier assigned to this instance by ObjectIdMap at construction.
    /// </summary>
    private readonly string id;

    /// <summary>
    /// True while the running background task was started for a full redraw; an interruptible graph
    /// then does not cancel it in StartBackgroundTaskIfNotRunning.
    /// </summary>
    private bool backgroundIsDoingDrawAll;
    /// <summary>
    /// Part of the canvas covered by bitmap layers, set by DetermineDrawArea; its size, rounded up,
    /// sets the pixel size of all bitmaps in DrawAllSamples.
    /// </summary>
    private Rect bitmapArea;
    /// <summary>
    /// Replaced each time a background task starts; Draw and StartBackgroundTaskIfNotRunning cancel
    /// it, and UpdateImagePositionsOnCanvas does nothing while it is cancelled.
    /// </summary>
    private CancellationTokenSource bitmapTaskCancelSource = new ();

    /// <summary>
    /// Same size as the drawing bitmaps; receives a full copy of the background drawing's new GDI
    /// bitmap and is shown through imageGap clipped to a narrow strip.
    /// </summary>
    private WriteableBitmap? bitmapGap;

    /// <summary>
    /// Canvas area left after every layer has taken its border space; passed to the layers and to
    /// GraphData.SetPixelRange.
    /// </summary>
    private Rect drawArea;
    /// <summary>
    /// Drawing used on the UI thread; graphBitmapDrawingBackground is the clone taken when a
    /// background task starts, and that task draws into the clone.
    /// </summary>
    private GraphBitmapDrawing? graphBitmapDrawing;
    private GraphBitmapDrawing? graphBitmapDrawingBackground;
    private GraphData? graphData;

    /// <summary>
    /// Snapshot of GraphData.Dirty taken at the last handled change; Draw compares its All,
    /// NewSamples and ChangeTool members with the live values to pick the work to do.
    /// </summary>
    private GraphDirty prevDirty = new ();

    /// <summary>
    /// Serializes mouse forwarding in GraphToolAction against GraphTool replacement in Draw.
    /// </summary>
    private readonly object graphToolLock = new ();
    private Image? imageFirst;
    private Image? imageGap;
    private Image? imageSecond;

    /// <summary>
    /// Kept across DrawNewSamplesLayers calls so the gap is filled only once per buffer swap;
    /// cleared when a swap was seen.
    /// </summary>
    private bool isBitmapCopiedToGap;
    /// <summary>
    /// Set once a cancel has been requested for a swapped incremental draw, so later Draw calls
    /// don't cancel again while the task winds down.
    /// </summary>
    private bool isCancellingBackgroundTask;
    private readonly List<GraphLayer> layers = new ();
    /// <summary>
    /// Index in graphCanvas.Children where the bitmap images and moving cursor are inserted, so
    /// elements of later layers stay on top; -1 means no bitmap layer was passed.
    /// </summary>
    private int lastBitmapLayer;
    private Line? movingCursorLine;
    /// <summary>
    /// Data.Swapped captured by DoBackgroundTask; it tells BackgroundTaskCompleted whether to
    /// reposition images and resets isBitmapCopiedToGap in DrawNewSamplesLayers.
    /// </summary>
    private bool swapped;
    /// <summary>
    /// This control's most recent background task; IsBackgroundTaskRunning looks only at this one.
    /// </summary>
    private Task? taskDrawBitmap;
    /// <summary>
    /// True when the bitmaps were created outside live mode; Draw forces a full redraw when the
    /// live-mode state no longer matches this value.
    /// </summary>
    private bool useBackgroundTask;

    /// <summary>
    /// Hooks the lifecycle events; Unloaded removes all three subscriptions again.
    /// </summary>
    public GraphControl()
    {
        this.id = ObjectIdMap.GetId(this);

        this.InitializeComponent();
        this.Loaded += this.OnGraphControl_Loaded;
        this.Unloaded += this.OnGraphControl_Unloaded;
        this.DataContextChanged += this.OnGraphControl_DataContextChanged;
    }

    /// <summary>
    /// Data is set only here, while the graphData field follows later DataContext changes, so the
    /// two can differ afterwards.
    /// </summary>
    public GraphControl(GraphData data) : this()
    {
        this.Data = data;
        this.SetDataContext(data);
    }

    public GraphData? Data { get; }

    public Rect DrawArea => this.drawArea;

    public double SignalDrawAreaWidth => this.drawArea.Width / this.graphCanvas.ActualWidth;

    private GraphTool? GraphTool { get; set; }

    /// <summary>
    /// Only the cancellation source is released; layers, bitmaps and images are left as they are.
    /// </summary>
    public void Dispose()
    {
        this.Dispose(true);
    }

    /// <summary>
    /// Waits up to FactorySettings.LockTimeout for the tool lock; on timeout the event is logged
    /// and dropped. An event reaches the tool only when its args have the matching type, and
    /// MouseDown and MouseUp both go to OnMouseButton.
    /// </summary>
    public void GraphToolAction(EUserEventType userEventType, EventArgs? userEventData)
    {
        if (Monitor.TryEnter(this.graphToolLock, FactorySettings.LockTimeout))
        {
            try
            {
                if (this.GraphTool != null)
                {
                    switch (userEventType)
                    {
                        case EUserEventType.MouseDown:
                        case EUserEventType.MouseUp:

                            if (userEventData is MouseButtonEventArgs buttonEvent)
                            {
                                this.GraphTool.OnMouseButton(buttonEvent);
                            }
                            break;
                        case EUserEventType.MouseWheel:
                            if (userEventData is MouseWheelEventArgs wheelEvent)
                            {
                                this.GraphTool.OnMouseWheel(wheelEvent);
                            }
                            break;
                        case EUserEventType.MouseDoubleClick:
                            if (userEventData is MouseButtonEventArgs mouseEvent)
                            {
                                this.GraphTool.OnMouseDoubleClick(mouseEvent);
                            }
                            break;
                        case EUserEventType.MouseMove:
                            if (userEventData is MouseEventArgs moveEvent)
                            {
                                this.GraphTool.OnMouseMove(moveEvent);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            finally
            {
                Monitor.Exit(this.graphToolLock);
            }
        }
        else
        {
            Logger.Error(CultureInfo.InvariantCulture, "GraphControl: GraphToolAction() failed to obtain lock!");
        }
    }

    /// <summary>
    /// True when either control's GraphData is the Link of the other. If neither control has
    /// GraphData, the first comparison is null == null and the result is true.
    /// </summary>
    public bool IsLinkedTo(GraphControl other)
    {
        return this.graphData?.Link == other.graphData || other.graphData?.Link == this.graphData;
    }

    /// <summary>
    /// The color of the graph background alone decides: when it already equals the new color, the
    /// scale and border backgrounds are left unchanged and nothing is marked dirty.
    /// </summary>
    public void SetBackground(Color color)
    {
        if (this.graphData != null && this.graphData.BackgroundGraph.Color != color)
        {
            this.graphData.BackgroundGraph.Color = color;
            this.graphData.BackgroundScale.Color = color;
            this.graphData.BackgroundBorder.Color = color;
            this.graphData.MarkAllDirty();
        }
    }

    /// <summary>
    /// Moves the Draw subscription from the old GraphData to the new one; passing null disposes the
    /// cancellation source.
    /// </summary>
    public void SetDataContext(GraphData? newGraphData)
    {
        // Unsubscribe from the previous GraphData if there was one.
        if (this.graphData != null)
        {
            this.graphData.Draw -= this.OnGraphData_Draw;
        }
        else
        {
            // Detaching with null disposes the current source, so attaching again after that first
            // creates a fresh one.
            this.bitmapTaskCancelSource = new CancellationTokenSource();
        }

        // Subscribe to the new GraphData if there is one.
        this.graphData = newGraphData;
        if (this.graphData != null)
        {
            // The horizontal range is set up before subscribing, so the first Draw event finds the
            // X scale ready.
            this.graphData.DrawComplete = false;
            this.graphData.ScaleX.PlotStrategy.SetupHorizontalRange();
            this.graphData.Draw += this.OnGraphData_Draw;
        }
        else
        {
            this.Dispose();
        }
    }

    /// <summary>
    /// Only managed cleanup exists; the flag value false does nothing.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.bitmapTaskCancelSource.Dispose();
        }
    }

    /// <summary>
    /// Stretch None keeps bitmap pixels 1:1 with canvas units, which the 96-dpi bitmaps rely on for
    /// their positions and clips.
    /// </summary>
    private static Image CreateImage(WriteableBitmap bitmap)
    {
        return new Image
               {
                       Source = bitmap,
                       Stretch = System.Windows.Media.Stretch.None
               };
    }

    /// <summary>
    /// Copy a part of the GdiBitmap to the WriteableBitmap. With the call to AddDirtyRect the WPF will update that part of the bitmap to the screen.
    /// </summary>
    private static void CopyGdiBitmapToWriteableBitmap(Bitmap bitmap, WriteableBitmap writeableBitmap, List<Int32Rect> dirtyRectangles, bool copyGdiBitmap)
    {
        // An empty dirty list means nothing to update, and the bitmap is not locked. Otherwise the
        // bounding box of all dirty rectangles is registered with WPF. Pixels are copied only when
        // copyGdiBitmap is set; in print or live mode the GDI bitmap wraps the back buffer itself,
        // so registering the dirty area is enough.
        if (dirtyRectangles.Count == 0)
            return;
        writeableBitmap.Lock();
        // GetMaxDirtyRectangle also empties the list.
        Int32Rect dirtyRectangle = GetMaxDirtyRectangle(dirtyRectangles);
        writeableBitmap.AddDirtyRect(dirtyRectangle);
    
        if (copyGdiBitmap)
        {
            BitmapData sourceData = bitmap.LockBits(new Rectangle(0,
                                              0,
                                              bitmap.Width,
                                              bitmap.Height),
                                    ImageLockMode.ReadOnly,
                                    PixelFormat.Format32bppRgb);
            // When the box covers at least 90% of the width and of the height, one memcpy of
            // Stride times Height bytes replaces the row loop; e.g. 700x300 dirty in an 800x300
            // bitmap passes, since 700 >= 720 fails and takes the row loop.
            if (dirtyRectangle.Width >= 0.9 * writeableBitmap.PixelWidth && dirtyRectangle.Height >= 0.9 * writeableBitmap.PixelHeight)
            {
                NativeMethods.CopyMemory(writeableBitmap.BackBuffer, sourceData.Scan0, sourceData.Stride * bitmap.Height);
            }
            else
            {
                Rectangle sourceRectangle = new (dirtyRectangle.X, dirtyRectangle.Y, dirtyRectangle.Width, dirtyRectangle.Height);
                nint srcBuff = sourceData.Scan0;
                nint destBuff = writeableBitmap.BackBuffer;
                // Four bytes per pixel in both 32-bit formats, so a dirty X of 10 starts 40 bytes
                // into each row.
                nint src = srcBuff + (sourceRectangle.X * 4);
                nint dst = destBuff + (sourceRectangle.X * 4);
                int bottom = sourceRectangle.Bottom;
                // Bytes per row to copy; a width of 50 pixels copies 200 bytes.
                int xCount = sourceRectangle.Width * 4;
                for (int y = sourceRectangle.Top; y < bottom; ++y)
                {
                    // Each row offset uses its own bitmap's stride, because the GDI and WPF row
                    // lengths may differ.
                    nint sourcePixels = src + (y * sourceData.Stride);
                    nint destPixels = dst + (y * writeableBitmap.BackBufferStride);
                    NativeMethods.CopyMemory(destPixels, sourcePixels, xCount);
                }
            }

            bitmap.UnlockBits(sourceData);
        }
        writeableBitmap.Unlock();
        dirtyRectangles.Clear();
    }

    /// <summary>
    /// Bounding box of all rectangles. E.g. (10,5,20,10) and (40,0,5,30) give left 10, right 45,
    /// top 0, bottom 30, so (10,0,35,30). The only caller checks that the list is not empty.
    /// </summary>
    private static Int32Rect GetMaxDirtyRectangle(List<Int32Rect> dirtyRectangles)
    {
        int left = int.MaxValue;
        int right = 0;
        int top = int.MaxValue;
        int bottom = 0;
        foreach (Int32Rect rectangle in dirtyRectangles)
        {
            if (rectangle.X < left)
                left = rectangle.X;
            if (rectangle.X + rectangle.Width > right)
                right = rectangle.X + rectangle.Width;
            if (rectangle.Y < top)
                top = rectangle.Y;
            if (rectangle.Y + rectangle.Height > bottom)
                bottom = rectangle.Y + rectangle.Height;
        }
        dirtyRectangles.Clear();
        return new Int32Rect(left, top, right - left, bottom - top);
    }

    /// <summary>
    /// Any resize marks everything dirty, so the next Draw recomputes the draw area and recreates
    /// bitmaps at the new size.
    /// </summary>
    private void GraphControl_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        this.graphData?.MarkAllDirty();
    }

    /// <summary>
    /// Perform drawing
    /// </summary>
    private void OnGraphData_Draw(object? sender, EventArgs e)
    {
        // Any EventArgs other than EventArgs.Empty is taken as a request to detach: the handler
        // unsubscribes from the sender and draws nothing.
        if (e != EventArgs.Empty)
        {
            if (sender is GraphData theGraphData)
            {
                theGraphData.Draw -= this.OnGraphData_Draw;
                return;
            }
        }

        // Draw touches WPF elements, so calls from other threads are marshalled with a synchronous
        // Invoke and the raising thread waits until the draw ends.
        if (this.Dispatcher.CheckAccess())
        {
            this.Draw();
        }
        else
        {
            this.Dispatcher.Invoke(this.Draw);
        }
    }

    /// <summary>
    /// One call handles one kind of change: a full redraw when Dirty.All changed, otherwise new
    /// samples when Dirty.NewSamples changed, and then a tool change.
    /// </summary>
    private void Draw()
    {
        GraphData? gd = this.graphData;
        // A control without GraphData has nothing to draw.
        if (gd == null)
        {
            return;
        }

        if (gd.ViewMeasurement != null && gd.ViewMeasurement.IsLiveMode)
        {
            gd.DrawComplete = false;
        }
        // With a zero-size canvas nothing is drawn and prevDirty is kept, so the pending changes
        // are still seen on the next Draw.
        if (this.graphCanvas.ActualWidth == 0 || this.graphCanvas.ActualHeight == 0)
            return;
        // Read before either branch below clones Dirty into prevDirty; reading it afterwards would
        // hide the tool change.
        bool changeTool = this.prevDirty.ChangeTool != gd.Dirty.ChangeTool;

        // The moving cursor is updated on every call, even when no dirty flag changed.
        this.UpdateMovingCursorPosition();

        if (DebugData.Instance.CodeEnable.DoReDrawAll)
        {
            gd.MarkAllDirty();
        }

        // See EventListBoxSignalAvailability_Changed() for purpose of UseBackgroundTask.
        if (this.useBackgroundTask != (gd.ViewMeasurement?.IsLiveMode != true))
        {
            // Live and non-live modes create the GDI bitmaps differently (wrapping the back buffer
            // vs separate memory) and choose differently between a background task and drawing
            // inline, so a change of mode forces a full rebuild.
            gd.MarkAllDirty();
        }
        if (this.prevDirty.All != gd.Dirty.All)
        {
            // While a task still runs, it is only cancelled and prevDirty stays old, so the same
            // All change is handled by a later Draw once the task has ended.
            if (this.IsBackgroundTaskRunning())
            {
                this.bitmapTaskCancelSource.Cancel();
                return;
            }
            else
            {
                this.prevDirty = (GraphDirty)gd.Dirty.Clone();

                // Every layer adds its elements again during the rebuild, so the canvas is emptied
                // first.
                this.graphCanvas.Children.Clear();
                this.CreateLayers();
                this.DetermineDrawArea();
                this.DrawAllSamples(DebugData.Instance.CodeEnable.DoReDrawAll);
            }
        }
        else if (this.prevDirty.NewSamples != gd.Dirty.NewSamples)
        {
            // A swapped drawing with a running task is cancelled once and this draw is skipped;
            // prevDirty is left unchanged so the new samples are retried.
            if (this.graphBitmapDrawing?.Data.Swapped == true)
            {
                if (this.IsBackgroundTaskRunning())
                {
                    if (!this.isCancellingBackgroundTask)
                    {
                        this.isCancellingBackgroundTask = true;
                        this.bitmapTaskCancelSource.Cancel();
                    }
                    return;
                }
            }
            else
            {
                this.isCancellingBackgroundTask = false;
            }

            this.prevDirty = (GraphDirty)gd.Dirty.Clone();
            // Debug switch that turns incremental updates into full redraws by marking all dirty
            // and calling Draw again.
            if (DebugData.Instance.CodeEnable.UpdateDrawAllSamples)
            {
                gd.MarkAllDirty();
                this.Draw();
            }
            else
            {
                this.DrawNewSamples();
            }
        }

        if (changeTool)
        {
            // The tool is replaced with the same lock and timeout used by GraphToolAction; on
            // timeout the old tool is kept and still drawn below.
            if (Monitor.TryEnter(this.graphToolLock, FactorySettings.LockTimeout))
            {
                try
                {
                    // Use graphData.Dirty as the basis for graphDirty and to test IsClone()...
                    this.prevDirty = (GraphDirty)gd.Dirty.Clone();
                    this.CreateGraphTool();
                }
                finally
                {
                    Monitor.Exit(this.graphToolLock);
                }
            }
            else
            {
                Logger.Error(CultureInfo.InvariantCulture, "GraphControl: Draw() failed to obtain lock!");
            }

            this.GraphTool?.Draw(this.graphCanvas);
        }

        // A requested full redraw is handled by one Draw call only.
        DebugData.Instance.CodeEnable.DoReDrawAll = false;
    }

    /// <summary>
    /// List order is both paint order and the order in which border space is taken: backgrounds, Y
    /// scales, X scale, grids, recording markers, signals, markers, range, scroll, cursor. The gap
    /// copy in the bitmap passes is tied to the recording-markers position.
    /// </summary>
    private void CreateLayers()
    {
        if (this.graphData == null)
        {
            Logger.Error("GraphControl.CreateLayers: GraphData was null for CreateLayers");
            return;
        }

        this.layers.Clear();
        this.layers.Add(new LayerBackground(this.graphData, this.graphData.BackgroundBorder));
        this.layers.Add(new LayerBackground(this.graphData, this.graphData.BackgroundScale));
        this.layers.Add(new LayerBackground(this.graphData, this.graphData.BackgroundGraph, true));
        // Enumerable.Reverse gives a reversed sequence without reordering ScalesY itself.
        foreach (GraphScaleY scaleY in Enumerable.Reverse(this.graphData.ScalesY))
        {
            this.layers.Add(new LayerScaleY(this.graphData, scaleY));
        }

        this.layers.Add(new LayerScaleX(this.graphData));
        this.layers.Add(new LayerGridX(this.graphData, this.graphData.GridX));
        this.layers.Add(new LayerGridY(this.graphData, this.graphData.GridY));
        this.layers.Add(new LayerRecordingMarkers(this.graphData, this.graphData.RecordingMarkers));
        foreach (GraphSignal signal in this.graphData.ActiveSignals)
        {
            this.layers.Add(new LayerSignal(this.graphData, signal));
        }

        this.layers.Add(new LayerMarkers(this.graphData, this.graphData.Markers));
        this.layers.Add(new LayerRange(this.graphData, this.graphData.RangeSelection));
        this.layers.Add(new LayerScroll(this.graphData, this.graphData.Scroll));
        this.layers.Add(new LayerCursor(this.graphData, this.graphData.Cursor));
    }

    /// <summary>
    /// Called from Draw under graphToolLock; the factory picks the tool for graphData.Tool.
    /// </summary>
    private void CreateGraphTool()
    {
        if (this.graphData == null)
        {
            Logger.Error("GraphData was null");
            return;
        }

        this.GraphTool = GraphFactory.CreateGraphTool(this, this.graphData.Tool);
    }

    /// <summary>
    /// Each layer gets the current drawArea and then shrinks it by its border space. bitmapArea is
    /// set when the first bitmap layer is met and then shrinks only by the borders of later
    /// non-bitmap layers. E.g. canvas 800x400, non-bitmap left 50, bitmap layer, non-bitmap bottom
    /// 30: drawArea (50,0,750,370) and bitmapArea (50,0,750,370). Border space wider or taller than
    /// what is left throws a GraphException.
    /// </summary>
    private void DetermineDrawArea()
    {
        this.bitmapArea = Rect.Empty;
        this.drawArea = new Rect(0, 0, this.graphCanvas.ActualWidth, this.graphCanvas.ActualHeight);
        foreach (GraphLayer layer in this.layers)
        {
            BorderSpace borderSpace = layer.GetRequiredBorderSpace();
            if (layer.DrawToBitmap)
            {
                if (this.bitmapArea.IsEmpty)
                {
                    this.bitmapArea = this.drawArea;
                }
            }
            else if (!this.bitmapArea.IsEmpty)
            {
                // We've passed the first layer that draws to the Bitmap.
                // Remove the space required for the other layers from the bitmap drawarea.
                this.bitmapArea.X += borderSpace.Left;
                this.bitmapArea.Width -= borderSpace.Left + borderSpace.Right;
                this.bitmapArea.Y += borderSpace.Top;
                this.bitmapArea.Height -= borderSpace.Top + borderSpace.Bottom;
            }

            layer.DrawArea = this.drawArea;
            if (borderSpace.Left + borderSpace.Right > this.drawArea.Width)
            {
                throw new GraphException(Properties.Resources.ExceptionBorderSpaceHorizontalToLarge);
            }

            if (borderSpace.Top + borderSpace.Bottom > this.drawArea.Height)
            {
                throw new GraphException(Properties.Resources.ExceptionBorderSpaceVerticalToLarge);
            }

            this.drawArea.X += borderSpace.Left;
            this.drawArea.Width -= borderSpace.Left + borderSpace.Right;
            this.drawArea.Y += borderSpace.Top;
            this.drawArea.Height -= borderSpace.Top + borderSpace.Bottom;
        }

        // Scales then map units onto the final drawArea in pixels.
        this.graphData?.SetPixelRange(this.drawArea);
    }


    /// <summary>
    /// Rebuilds bitmaps only when they are missing, their size changed or force is set; a new
    /// GraphBitmapDrawing is made in every case. Then the non-bitmap layers are drawn, the images
    /// and moving cursor are created, and the bitmap layers are started.
    /// </summary>
    private void DrawAllSamples(bool force)
    {
        if (this.graphData == null)
        {
            Logger.Error("GraphControl.DrawAllSamples: GraphData was null");
            return;
        }

        this.graphData.DrawComplete = false;
        WriteableBitmap? bitmapOld = this.graphBitmapDrawing?.Data.BitmapOld.WriteableBitmap;
        WriteableBitmap? bitmapNew = this.graphBitmapDrawing?.Data.BitmapNew.WriteableBitmap;
        Bitmap? gdiBitmapOld = this.graphBitmapDrawing?.Data.BitmapOld.GdiBitmap;
        Bitmap? gdiBitmapNew = this.graphBitmapDrawing?.Data.BitmapNew.GdiBitmap;

        int width = (int)Math.Ceiling(this.bitmapArea.Width);
        if (this.graphData.IsPrintMode)
        {
            // Print mode widens the bitmap, e.g. 600 pixels times a scale factor of 2.0 gives
            // 1200.
            width = (int)(width * this.graphData.GraphScaleFactor);
        }

        int height = (int)Math.Ceiling(this.bitmapArea.Height);
        if (bitmapOld == null ||
            bitmapOld.PixelWidth != width ||
            bitmapOld.PixelHeight != height ||
            bitmapNew == null ||
            bitmapNew.PixelWidth != width ||
            bitmapNew.PixelHeight != height || force)
        {
            bitmapOld = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgr32, null);
            bitmapNew = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgr32, null);
            // In print or live mode the GDI bitmaps wrap the WriteableBitmap back buffers, so GDI
            // drawing lands directly in WPF pixels; otherwise they own separate memory that is
            // copied over after drawing.
            if (this.graphData.IsPrintMode || this.graphData.ViewMeasurement?.IsLiveMode == true)
            {
                gdiBitmapOld = new Bitmap(width, height, bitmapOld.BackBufferStride, PixelFormat.Format32bppRgb, bitmapOld.BackBuffer);
                gdiBitmapNew = new Bitmap(width, height, bitmapNew.BackBufferStride, PixelFormat.Format32bppRgb, bitmapNew.BackBuffer);
            }
            else
            {
                gdiBitmapOld = new Bitmap(width, height, PixelFormat.Format32bppRgb);
                gdiBitmapNew = new Bitmap(width, height, PixelFormat.Format32bppRgb);
            }

            this.bitmapGap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgr32, null);
            // Clearing the images makes CreateImageControls build new ones for the new bitmaps.
            this.imageFirst = null;
            this.imageSecond = null;
            this.imageGap = null;
            this.useBackgroundTask = this.graphData.ViewMeasurement?.IsLiveMode != true;
        }

        if (gdiBitmapOld == null)
        {
            Logger.Error("GraphControl.DrawAllSamples: gdiBitmapOld was null");
        }
        else if (gdiBitmapNew == null)
        {
            Logger.Error("GraphControl.DrawAllSamples: gdiBitmapNew was null");
        }
        else
        {
            this.CreateGraphBitmapData(bitmapOld, bitmapNew, gdiBitmapOld, gdiBitmapNew);
        }

        // Draw rest of bitmap datas on the graph canvas. This is needed to calculate the lastBitmapLayer.
        this.DrawAllSamplesLayers(false, new CancellationToken(false));

        // Images go in at lastBitmapLayer, which the pass just above recorded, so non-bitmap
        // elements drawn after bitmap layers stay above the images.
        this.CreateImageControls();

        this.CreateMovingCursor();

        // True means a task is already running; marking everything dirty makes a later Draw try
        // again.
        if (this.StartBackgroundTaskIfNotRunning(true))
        {
            this.graphData.MarkAllDirty();
        }

        this.UpdateImagePositionsOnCanvas();
    }

    /// <summary>
    /// Tells the bitmap data the current visible X unit range, lets non-bitmap layers add their new
    /// data on the canvas, then starts the bitmap layers.
    /// </summary>
    private void DrawNewSamples()
    {
        if (this.graphData == null)
        {
            Logger.Error("GraphControl.DrawNewSamples: GraphData was null");
            return;
        }

        if (this.graphBitmapDrawing == null)
        {
            Logger.Error("GraphControl.DrawNewSamples: GraphBitmapDrawing was null");
            return;
        }

        this.graphData.DrawComplete = false;
        this.graphBitmapDrawing.Data.Update(this.graphData.ScaleXLinked.UnitRange.Min, this.graphData.ScaleXLinked.UnitRange.Max);

        // Draw rest of bitmap datas on the graph canvas. This is needed to calculate the lastBitmapLayer.
        this.DrawNewSamplesLayers(false, new CancellationToken(false));

        // A task already running means these samples are not drawn now; marking new samples dirty
        // brings them back on a later Draw.
        if (this.StartBackgroundTaskIfNotRunning(false))
        {
            this.graphData.MarkNewSamplesDirty();
        }

        this.UpdateImagePositionsOnCanvas();
    }

    /// <summary>
    /// Returns true only when a task was still running, which tells the caller to mark dirty again.
    /// Cancelling only signals the token; the task keeps running until it checks the token, so the
    /// check below can still find it running.
    /// </summary>
    private bool StartBackgroundTaskIfNotRunning(bool drawAll)
    {
        if (this.graphData == null)
        {
            Logger.Error("GraphControl.StartBackgroundTaskIfNotRunning: GraphData was null");
            return false;
        }

        if (this.graphBitmapDrawing == null)
        {
            Logger.Error("GraphControl.StartBackgroundTaskIfNotRunning: GraphBitmapDrawing was null");
            return false;
        }

        if (this.graphData.Interruptible && this.IsBackgroundTaskRunning() && !this.backgroundIsDoingDrawAll)
        {
            this.bitmapTaskCancelSource.Cancel();
        }

        if (!this.IsBackgroundTaskRunning())
        {
            // The background work draws into its own clone, taken when the task starts.
            this.graphBitmapDrawingBackground = this.graphBitmapDrawing.Clone();
            this.bitmapTaskCancelSource = new CancellationTokenSource();
            // In print and live mode the bitmap layers are drawn inline in this call instead of on
            // a task.
            if (this.graphData.IsPrintMode || this.graphData.ViewMeasurement?.IsLiveMode == true)
            {
                // We're going to draw this on a dispatched thread so the mouse doesn't hang between the bitmap update that's soon to come.
                this.DoBackgroundTask(drawAll);
            }
            else
            {
                this.backgroundIsDoingDrawAll = drawAll;
                // The new task always follows the last task of any control; ContinueWith starts it
                // however the earlier task ended.
                if (taskLastAdded == null)
                {
                    taskLastAdded = this.taskDrawBitmap = Task.Factory.StartNew(() => this.DoBackgroundTaskWithErrorHandling(drawAll));
                }
                else
                {
                    taskLastAdded = this.taskDrawBitmap = taskLastAdded.ContinueWith(_ => this.DoBackgroundTaskWithErrorHandling(drawAll));
                }
            }
        }
        else
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Any exception is swallowed and the matching dirty flag is raised again, so the task itself
    /// never ends faulted and a later Draw repeats the work.
    /// </summary>
    private void DoBackgroundTaskWithErrorHandling(bool drawAll)
    {
        try
        {
            this.DoBackgroundTask(drawAll);
        }
        catch
        {
            if (this.graphData == null)
            {
                return;
            }

            if (drawAll)
            {
                this.graphData.MarkAllDirty();
            }
            else
            {
                this.graphData.MarkNewSamplesDirty();
            }
        }
    }

    /// <summary>
    /// Null means no task was ever started; a task that finished, faulted or was cancelled counts
    /// as not running.
    /// </summary>
    private bool IsBackgroundTaskRunning()
    {
        Task? bitmapTask = this.taskDrawBitmap;
        return bitmapTask != null
               && !(bitmapTask.IsCanceled || bitmapTask.IsCompleted || bitmapTask.IsFaulted);
    }

    /// <summary>
    /// Sets DrawComplete false on the UI thread, draws the bitmap layers into the background
    /// drawing, marks the swap processed and hands the result to the UI thread. A cancelled full
    /// redraw is marked dirty again, and DrawComplete ends true in every case.
    /// </summary>
    private void DoBackgroundTask(bool drawAll)
    {
        if (this.graphData == null)
        {
            return;
        }

        if (this.graphBitmapDrawing == null)
        {
            return;
        }

        // Without a WPF Application the completion step below is skipped.
        System.Windows.Application? application = System.Windows.Application.Current;
        if (!this.Dispatcher.CheckAccess())
        {
            this.Dispatcher.Invoke(
                                   DispatcherPriority.Normal,
                                   () =>
                                            {
                                                if (this.graphData != null)
                                                {
                                                    this.graphData.DrawComplete = false;
                                                }
                                            });
        }
        else
        {
            if (this.graphData != null)
            {
                this.graphData.DrawComplete = false;
            }
        }

        // The token comes from the source that is current when the work begins.
        CancellationToken ct = this.bitmapTaskCancelSource.Token;

        // Recorded before drawing, so DrawNewSamplesLayers can reset the gap flag for a swapped
        // buffer.
        this.swapped = this.graphBitmapDrawing.Data.Swapped;

        if (!ct.IsCancellationRequested)
        {
            // Draw all bitmap data on a background thread.
            if (drawAll)
            {
                this.DrawAllSamplesLayers(true, ct);
            }
            else
            {
                this.DrawNewSamplesLayers(true, ct);
            }

            // Only the token state before drawing guards this call, so it runs even when
            // cancellation arrived while the layers were drawing.
            this.graphBitmapDrawing.Data.SwapProcessed();
        }

        if (!ct.IsCancellationRequested)
        {
            if (application != null)
            {
                if (application.Dispatcher.Thread == Thread.CurrentThread)
                {
                    this.BackgroundTaskCompleted(ct, this.swapped);
                }
                else
                {
                    // A synchronous Invoke: the task waits until the pixels are copied and the
                    // images updated.
                    application.Dispatcher.Invoke(new Action<CancellationToken, bool>(this.BackgroundTaskCompleted), ct, this.swapped);
                }
            }
        }

        // Only full redraws are marked dirty again on cancellation; a cancelled incremental draw
        // is not re-marked here.
        if (ct.IsCancellationRequested && drawAll)
        {
            this.graphData?.MarkAllDirty();
        }

        if (this.graphData != null)
        {
            this.graphData.DrawComplete = true;
        }

        // Re-read after SwapProcessed so the next pass starts from the new swap state.
        this.swapped = this.graphBitmapDrawing.Data.Swapped;
    }

    /// <summary>
    /// Runs on the UI thread. It moves the background drawing's dirty pixels into the
    /// WriteableBitmaps and checks the token between steps, then shows the UI drawing's bitmaps and
    /// repositions them when the buffers had swapped.
    /// </summary>
    private void BackgroundTaskCompleted(CancellationToken ct, bool doUpdateImagePositions)
    {
        if (this.graphData == null)
        {
            return;
        }

        if (this.graphBitmapDrawingBackground == null)
        {
            return;
        }

        if (this.graphBitmapDrawing == null)
        {
            return;
        }

        if (this.imageFirst == null)
        {
            return;
        }

        if (this.imageSecond == null)
        {
            return;
        }

        // Debug switch; when it is off, the GDI results are not pushed to the WriteableBitmaps.
        if (DebugData.Instance.CodeEnable.UpdateRenderToWpf)
        {
            // When printing or updating live the background task can already perform the CopyGdiBitmapToWriteableBitmap()
            bool doCopyBitmap = !this.graphData.IsPrintMode && this.graphData.ViewMeasurement?.IsLiveMode != true;
            if (ct.IsCancellationRequested)
            {
                return;
            }

            CopyGdiBitmapToWriteableBitmap(
                                           this.graphBitmapDrawingBackground.Data.BitmapOld.GdiBitmap,
                                           this.graphBitmapDrawingBackground.Data.BitmapOld.WriteableBitmap,
                                           this.graphBitmapDrawingBackground.Data.BitmapOld.DirtyRectangles,
                                           doCopyBitmap);
            if (ct.IsCancellationRequested)
            {
                return;
            }

            CopyGdiBitmapToWriteableBitmap(
                                           this.graphBitmapDrawingBackground.Data.BitmapNew.GdiBitmap,
                                           this.graphBitmapDrawingBackground.Data.BitmapNew.WriteableBitmap,
                                           this.graphBitmapDrawingBackground.Data.BitmapNew.DirtyRectangles,
                                           doCopyBitmap);
        }

        if (ct.IsCancellationRequested)
        {
            return;
        }

        // Sources come from the UI-thread drawing, not from the background clone.
        this.imageFirst.Source = this.graphBitmapDrawing.Data.BitmapOld.WriteableBitmap;
        this.imageSecond.Source = this.graphBitmapDrawing.Data.BitmapNew.WriteableBitmap;
        if (doUpdateImagePositions)
        {
            this.UpdateImagePositionsOnCanvas();
        }
    }

    /// <summary>
    /// Called from the bitmap-drawing pass; the WriteableBitmap belongs to the UI thread, so the
    /// copy is invoked on its dispatcher. The rectangle is the whole bitmap, so the single-memcpy
    /// path is taken.
    /// </summary>
    private void CopyBitmapToGap()
    {
        if (this.bitmapGap == null)
        {
            Logger.Error("GraphControl.CopyBitmapToGap: bitmapGap was null");
            return;
        }

        if (this.graphBitmapDrawingBackground == null)
        {
            Logger.Error("GraphControl.CopyBitmapToGap: graphBitmapDrawingBackground was null");
            return;
        }

        this.bitmapGap.Dispatcher.Invoke(() => CopyGdiBitmapToWriteableBitmap(
                                                                              this.graphBitmapDrawingBackground.Data.BitmapNew.GdiBitmap,
                                                                              this.bitmapGap,
                                                                              new List<Int32Rect> { new (0, 0, this.bitmapGap.PixelWidth, this.bitmapGap.PixelHeight) },
                                                                              true));
    }

    /// <summary>
    ///   <para>
    /// This method determines the proper GraphBitmapData type to use,
    /// depending on the ScaleXLinked.PlotStrategy. And if the
    /// TotalUnitRange is smaller than the UnitRange. If the
    /// TotalUnitRange is smaller we can't do any optimizations. If it is
    /// smaller we can draw both bitmaps as GraphBitmapDataFit. This will
    /// draw the bitmap with the slowest drawing method (Fit), but it will
    /// be fast because the bitmap data is small.
    /// </para>
    /// </summary>
    private void CreateGraphBitmapData(WriteableBitmap bitmapOld, WriteableBitmap bitmapNew, Bitmap gdiBitmapOld, Bitmap gdiBitmapNew)
    {
        // Picks the bitmap-data type from the X plot strategy. canOptimize is true when the total
        // range is smaller than the visible range, e.g. 5 s of data in a 10 s window, and only
        // Scroll and Roll receive it. An unknown strategy is logged and the previous
        // graphBitmapDrawing stays in place.
        if (this.graphData == null)
        {
            Logger.Error("GraphControl.CreateGraphBitmapData: graphData was null");
            return;
        }

        GraphBitmapData? graphBitmapData = null;
        bool canOptimize = this.graphData.ScaleXLinked.TotalUnitRange.Range < this.graphData.ScaleXLinked.UnitRange.Range;
        switch (this.graphData.ScaleXLinked.PlotStrategy.Strategy)
        {
            case EGraphPlotStrategy.Scroll:
                graphBitmapData = new GraphBitmapDataScroll(bitmapOld, bitmapNew, gdiBitmapOld, gdiBitmapNew, this.graphData.ScaleXLinked.UnitRange, canOptimize);
                break;
            case EGraphPlotStrategy.Roll:
                graphBitmapData = new GraphBitmapDataRoll(bitmapOld, bitmapNew, gdiBitmapOld, gdiBitmapNew, this.graphData.ScaleXLinked.UnitRange, canOptimize);
                break;
            case EGraphPlotStrategy.Fit:
                graphBitmapData = new GraphBitmapDataFit(bitmapOld, bitmapNew, gdiBitmapOld, gdiBitmapNew, this.graphData.ScaleXLinked.UnitRange);
                break;
            case EGraphPlotStrategy.Grow:
                graphBitmapData = new GraphBitmapDataGrow(bitmapOld, bitmapNew, gdiBitmapOld, gdiBitmapNew, this.graphData.ScaleXLinked.UnitRange);
                break;
            default:
                break;
        }

        if (graphBitmapData == null)
        {
            Logger.Error("GraphControl.CreateGraphBitmapData: graphBitmapData was null, out of range enum {enumValue}", this.graphData.ScaleXLinked.PlotStrategy.Strategy);
            return;
        }

        this.graphBitmapDrawing = new GraphBitmapDrawing(graphBitmapData, this.graphData.ScaleXLinked);
    }

    /// <summary>
    /// Called twice per full redraw. The UI pass (drawBitmapItems false) draws non-bitmap layers on
    /// the canvas and records lastBitmapLayer; the background pass draws bitmap layers into the
    /// background clone. An exception in one layer is logged and the loop goes on with the next
    /// layer.
    /// </summary>
    private void DrawAllSamplesLayers(bool drawBitmapItems, CancellationToken ct)
    {
        if (!drawBitmapItems)
        {
            this.lastBitmapLayer = -1;
        }

        bool bitmapCopiedToGap = false;

        foreach (GraphLayer layer in this.layers)
        {
            try
            {
                if (ct.IsCancellationRequested)
                {
                    return;
                }

                if ((layer is LayerSignal && DebugData.Instance.CodeEnable.UpdateDrawSignals) ||
                    (layer is not LayerSignal && DebugData.Instance.CodeEnable.UpdateDrawRest))
                {
                    // The gap is filled just before recording markers are drawn, so it holds only
                    // what earlier bitmap layers painted; in this pass the copy does not depend on
                    // the layer's Show flag.
                    if (drawBitmapItems && !bitmapCopiedToGap && layer.LayerType == ELayer.RecordingMarkers)
                    {
                        this.CopyBitmapToGap();
                        bitmapCopiedToGap = true;
                    }

                    // Draw only the rest of the bitmap datas on a background thread.
                    if ((drawBitmapItems == layer.DrawToBitmap) && layer.GraphLayerData.Show == true)
                    {
                        // If background thread use BackgroundBitmap, otherwise use the normal Bitmap.
                        GraphBitmapDrawing? bmp = drawBitmapItems ? this.graphBitmapDrawingBackground : this.graphBitmapDrawing;
                        if (bmp != null)
                        {
                            layer.Draw(this.graphCanvas, this.drawArea, bmp);
                        }
                        else
                        {
                            Logger.Error("GraphControl.DrawAllSamplesLayers: drawing was null");
                        }
                    }

                    // Set after each bitmap layer whether or not it is shown, so it ends as the
                    // child count after the last bitmap layer; e.g. 4 elements added before it
                    // gives 4, and the images go at 4 and 5.
                    if (!drawBitmapItems && layer.DrawToBitmap)
                    {
                        // All objects added to the graphCanvas after this index will be drawn ontop of the bitmaps...
                        this.lastBitmapLayer = this.graphCanvas.Children.Count;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(CultureInfo.InvariantCulture, ($"GraphControl: exception occurred while drawing layers: {layer.LayerType.ToString()}{ex.Message}{ex.StackTrace}"), ex);
            }
        }

        if (!ct.IsCancellationRequested)
        {
            // When no recording-markers layer was reached, the gap is filled after all layers.
            if (drawBitmapItems && !bitmapCopiedToGap)
            {
                this.CopyBitmapToGap();
            }
        }

        // Don't touch the GraphTool, no need to draw it because it doesn't draw to bitmap.
        if (!ct.IsCancellationRequested && !drawBitmapItems && this.GraphTool != null && DebugData.Instance.CodeEnable.UpdateDrawRest)
        {
            this.GraphTool.Draw(this.graphCanvas);
        }
    }

    /// <summary>
    /// Same two-pass scheme as DrawAllSamplesLayers but calls DrawNewData, skips hidden layers
    /// completely (gap copy included) and has no per-layer catch. An exception leaves this method:
    /// DoBackgroundTaskWithErrorHandling catches it on a task, otherwise it reaches Draw's caller.
    /// </summary>
    private void DrawNewSamplesLayers(bool drawBitmapItems, CancellationToken ct)
    {
        if (this.swapped)
        {
            // A swapped buffer starts a new cycle, so the gap is filled again.
            this.isBitmapCopiedToGap = false;
        }

        foreach (GraphLayer layer in this.layers)
        {
            if (ct.IsCancellationRequested)
            {
                return;
            }

            if (((layer is LayerSignal && DebugData.Instance.CodeEnable.UpdateDrawSignals) ||
                (layer is not LayerSignal && DebugData.Instance.CodeEnable.UpdateDrawRest)) &&
               layer.GraphLayerData.Show == true)
            {
                if (drawBitmapItems && !this.isBitmapCopiedToGap && layer.LayerType == ELayer.RecordingMarkers)
                {
                    // GraphScaleX larger then TotalUnitRange, new partial signal drawing is drawn
                    this.CopyBitmapToGap();
                    this.isBitmapCopiedToGap = true;
                }

                // Draw only the rest of the bitmap datas on a background thread.
                if ((drawBitmapItems == layer.DrawToBitmap) && this.graphBitmapDrawing != null)
                {
                    // If background thread use BackgroundBitmap, otherwise use the normal Bitmap.
                    GraphBitmapDrawing? bmp = drawBitmapItems ? this.graphBitmapDrawingBackground : this.graphBitmapDrawing;
                    if (bmp != null)
                    {
                        layer.DrawNewData(this.graphCanvas, this.drawArea, bmp);
                    }
                    else
                    {
                        Logger.Error("GraphControl.DrawNewSamplesLayers: drawing was null");
                    }
                }
            }
        }

        if (!ct.IsCancellationRequested)
        {
            if (drawBitmapItems && !this.isBitmapCopiedToGap)
            {
                this.CopyBitmapToGap();
            }
        }

        // Don't touch the GraphTool, no need to draw it because it doesn't draw to bitmap.
        if (!ct.IsCancellationRequested && !drawBitmapItems && this.GraphTool != null && DebugData.Instance.CodeEnable.UpdateDrawRest)
        {
            this.GraphTool.Draw(this.graphCanvas);
        }
    }

    /// <summary>
    /// Inserts the old-bitmap image and then the new-bitmap image at lastBitmapLayer, moving the
    /// index on each time, so the cursor inserted next sits above both. Existing images are reused;
    /// DrawAllSamples clears them only when bitmaps were recreated. Both are clipped to their
    /// visible part at ValueNow.
    /// </summary>
    private void CreateImageControls()
    {
        if (this.graphData == null)
        {
            Logger.Error("GraphControl.CreateImageControls: graphData was null");
            return;
        }

        if (this.graphBitmapDrawing == null)
        {
            Logger.Error("GraphControl.CreateImageControls: graphBitmapDrawing was null");
            return;
        }

        if (this.lastBitmapLayer < 0)
        {
            // All control are non-bitmap layers (or no layers at all).
            this.lastBitmapLayer = this.graphCanvas.Children.Count;
        }

        if (this.imageFirst == null)
        {
            this.imageFirst = CreateImage(this.graphBitmapDrawing.Data.BitmapOld.WriteableBitmap);
        }

        this.graphCanvas.Children.Insert(this.lastBitmapLayer++, this.imageFirst);
        Canvas.SetTop(this.imageFirst, this.DrawArea.Top);
        Canvas.SetLeft(this.imageFirst, this.DrawArea.Left);

        if (this.imageSecond == null)
        {
            this.imageSecond = CreateImage(this.graphBitmapDrawing.Data.BitmapNew.WriteableBitmap);
        }

        this.graphCanvas.Children.Insert(this.lastBitmapLayer++, this.imageSecond);
        Canvas.SetTop(this.imageSecond, this.DrawArea.Top);
        Canvas.SetLeft(this.imageSecond, this.DrawArea.Left);

        this.imageFirst.Clip = this.graphBitmapDrawing.Data.GetVisibleAreaOld(this.graphData.ScaleXLinked.ValueNow);
        this.imageSecond.Clip = this.graphBitmapDrawing.Data.GetVisibleAreaNew(this.graphData.ScaleXLinked.ValueNow);
    }

    /// <summary>
    /// The cursor is created hidden and becomes visible when UpdateMovingCursorPosition positions
    /// it on a later Draw. A line spans the draw area vertically; a gap shows bitmapGap at the
    /// draw-area origin.
    /// </summary>
    private void CreateMovingCursor()
    {
        if (this.graphData == null)
        {
            Logger.Error("GraphControl.CreateMovingCursor: graphData was null");
            return;
        }

        EMovingCursorType type = this.graphData.ScaleXLinked.MovingCursorType;
        switch (type)
        {
            case EMovingCursorType.Line:
                this.movingCursorLine = new Line
                                        {
                                                Stroke = new SolidColorBrush(this.graphData.Cursor.Color),
                                                StrokeThickness = MovingCursorLineWidth,
                                                Y1 = this.drawArea.Top,
                                                Y2 = this.drawArea.Bottom,
                                                Visibility = Visibility.Hidden
                                        };
                this.graphCanvas.Children.Insert(this.lastBitmapLayer++, this.movingCursorLine);
                break;
            case EMovingCursorType.Gap:
                if (this.bitmapGap == null)
                {
                    Logger.Error("GraphControl.CreateMovingCursor: bitmapGap was null");
                    return;
                }

                this.imageGap = CreateImage(this.bitmapGap);
                this.imageGap.Visibility = Visibility.Hidden;
                this.graphCanvas.Children.Insert(this.lastBitmapLayer++, this.imageGap);
                Canvas.SetTop(this.imageGap, this.DrawArea.Top);
                Canvas.SetLeft(this.imageGap, this.DrawArea.Left);
                break;
            case EMovingCursorType.None:
            default:
                break;
        }
    }

    /// <summary>
    /// Repositions the two images only while the buffers are not swapped and no cancel is pending.
    /// Left edges come from the data's unit positions rounded up to pixels, and a position or clip
    /// is written only when it differs, so unchanged values set no property. A missing clip
    /// compares as an empty rectangle.
    /// </summary>
    private void UpdateImagePositionsOnCanvas()
    {
        if (this.graphData == null)
        {
            Logger.Error("GraphControl.UpdateImagePositionsOnCanvas: graphData was null");
            return;
        }

        if (this.graphBitmapDrawing == null)
        {
            Logger.Error("GraphControl.UpdateImagePositionsOnCanvas: graphBitmapDrawing was null");
            return;
        }

        if (this.imageFirst == null)
        {
            Logger.Error("GraphControl.UpdateImagePositionsOnCanvas: imageFirst was null");
            return;
        }

        if (this.imageSecond == null)
        {
            Logger.Error("GraphControl.UpdateImagePositionsOnCanvas: imageSecond was null");
            return;
        }

        if (this.bitmapTaskCancelSource.IsCancellationRequested)
        {
            return;
        }

        if (!this.graphBitmapDrawing.Data.Swapped)
        {
            double newLeft1 = this.graphData.ScaleXLinked.UnitsToPixelsCeiling(this.graphBitmapDrawing.Data.LeftOldUnits);
            if (newLeft1 != Canvas.GetLeft(this.imageFirst))
            {
                Canvas.SetLeft(this.imageFirst, newLeft1);
            }

            double newLeft2 = this.graphData.ScaleXLinked.UnitsToPixelsCeiling(this.graphBitmapDrawing.Data.LeftNewUnits);
            if (newLeft2 != Canvas.GetLeft(this.imageSecond))
            {
                Canvas.SetLeft(this.imageSecond, newLeft2);
            }

            RectangleGeometry newVisibleArea1 = this.graphBitmapDrawing.Data.GetVisibleAreaOld(this.graphData.ScaleXLinked.ValueNow);
            if (((this.imageFirst.Clip as RectangleGeometry) ?? new RectangleGeometry()).Rect != newVisibleArea1.Rect)
            {
                this.imageFirst.Clip = newVisibleArea1;
            }

            RectangleGeometry newVisibleArea2 = this.graphBitmapDrawing.Data.GetVisibleAreaNew(this.graphData.ScaleXLinked.ValueNow);
            if (((this.imageSecond.Clip as RectangleGeometry) ?? new RectangleGeometry()).Rect != newVisibleArea2.Rect)
            {
                this.imageSecond.Clip = newVisibleArea2;
            }
        }
    }

    /// <summary>
    /// The line is clamped to the draw area: with left 50 and right 750, a pixel of 800 becomes 750
    /// and 20 becomes 50. The gap strip is not clamped, and its X is relative to drawArea.Left
    /// because imageGap sits there; e.g. pixel 350.7 minus 50 truncates to 300 and shows 300 to
    /// 330.
    /// </summary>
    private void UpdateMovingCursorPosition()
    {
        if (this.graphData == null)
        {
            Logger.Error("GraphControl.UpdateMovingCursorPosition: graphData was null");
            return;
        }

        EMovingCursorType type = this.graphData.ScaleXLinked.MovingCursorType;
        switch (type)
        {
            case EMovingCursorType.Line:
                if (this.movingCursorLine != null)
                {
                    this.movingCursorLine.X1 = this.movingCursorLine.X2 = Math.Max(this.drawArea.Left,
                                                                                   Math.Min(this.drawArea.Right,
                                                                                            this.graphData.ScaleXLinked.UnitsToPixels(this.graphData.ScaleXLinked.ValueNow)));
                    this.movingCursorLine.Visibility = Visibility.Visible;
                }

                break;
            case EMovingCursorType.Gap:
                if (this.imageGap != null)
                {
                    int X = (int)(this.graphData.ScaleXLinked.UnitsToPixels(this.graphData.ScaleXLinked.ValueNow) - this.drawArea.Left);
                    this.imageGap.Clip = new RectangleGeometry(new Rect(X, 0, MovingCursorGapWidth, this.drawArea.Height));
                    this.imageGap.Visibility = Visibility.Visible;
                }

                break;
            case EMovingCursorType.None:
            default:
                break;
        }
    }

    #region Event handlers

    /// <summary>
    /// Computes DrawArea once the canvas has a layout; before any layers exist this is the whole
    /// canvas and bitmapArea stays empty.
    /// </summary>
    private void OnGraphControl_Loaded(object sender, RoutedEventArgs e)
    {
        this.DetermineDrawArea();
    }

    /// <summary>
    /// Detaching with null disposes the cancellation source; the handlers are removed too, so a
    /// later re-entry into the visual tree does not fire them again.
    /// </summary>
    private void OnGraphControl_Unloaded(object sender, RoutedEventArgs e)
    {
        this.SetDataContext(null);
        this.Loaded -= this.OnGraphControl_Loaded;
        this.Unloaded -= this.OnGraphControl_Unloaded;
        this.DataContextChanged -= this.OnGraphControl_DataContextChanged;
    }

    /// <summary>
    /// Only GraphData or null changes the attached data; a DataContext of another type is ignored
    /// and the current graphData stays.
    /// </summary>
    private void OnGraphControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is GraphData || e.NewValue == null)
        {
            this.SetDataContext(e.NewValue as GraphData);
        }
    }

    #endregion Event handlers

    /// <summary>
    /// memcpy from the C runtime with cdecl; length is in bytes and the regions must not overlap.
    /// </summary>
    private static class NativeMethods
    {
        [DllImport("msvcrt.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        public static extern void CopyMemory(nint pDest, nint pSrc, int length);
    }
}
