/*
 * Keeps the shared state for a graph drawn on two alternating bitmaps, old and new, and maps time
 * units to pixel columns across them. Update passes the visible time range to the subclass's
 * CheckSwap. When CheckSwap reports a swap, it has already rewritten the offsets and ranges, and
 * Update then exchanges the two bitmap proxies and raises a counter. Each SwapProcessed call
 * lowers that counter by one, never below zero, so Swapped stays true until every swap has been
 * matched.
 */
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.Helpers;

using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Jalmetor.NovaScope.Graph;

internal abstract class GraphBitmapData
{
    /// <summary>
    /// Guards only the swapped counter; the bitmap proxies are exchanged outside it.
    /// </summary>
    private readonly object swapLock = new object();

    private int swapped;

    protected GraphBitmapData
    (
        WriteableBitmap bitmapOld,
        WriteableBitmap bitmapNew,
        System.Drawing.Bitmap gdiBitmapOld,
        System.Drawing.Bitmap gdiBitmapNew,
        double bitmapWidthUnits,
        double offsetOldUnits,
        double offsetNewUnits
    )
    {
        this.BitmapOld = new WriteableBitmapProxy(bitmapOld, gdiBitmapOld);
        this.BitmapNew = new WriteableBitmapProxy(bitmapNew, gdiBitmapNew);
        this.BitmapWidthUnits = bitmapWidthUnits;
        this.LeftNewUnits = offsetNewUnits;
        this.LeftOldUnits = offsetOldUnits;
        this.BitmapTimeRange = new GraphRange();
        this.BitmapPixelRange = new GraphRange();
        this.swapped = 0;
    }

    public WriteableBitmapProxy BitmapOld { get; private set; }

    public WriteableBitmapProxy BitmapNew { get; private set; }

    public double BitmapWidthUnits { get; private set; }

    public double LeftOldUnits { get; protected set; }

    public double LeftNewUnits { get; protected set; }

    public GraphRange BitmapTimeRange { get; protected set; }

    public GraphRange BitmapPixelRange { get; protected set; }

    public bool Swapped => this.swapped > 0;

    public abstract bool RedrawTicks { get; }

    internal void SwapProcessed()
    {
        // If the lock is not obtained within the timeout, the counter is left unchanged and an
        // error is logged.
        if (Monitor.TryEnter(this.swapLock, FactorySettings.LockTimeout))
        {
            try
            {
                if (this.swapped > 0)
                {
                    this.swapped--;
                }
            }
            finally
            {
                Monitor.Exit(this.swapLock);
            }
        }
        else
        {
            Logger.Error(CultureInfo.InvariantCulture, "GraphBitmapData: SwapProcessed() failed to obtain lock!");
        }
    }

    public void Update(double screenTimeRangeMinUnits, double screenTimeRangeMaxUnits)
    {
        if (this.CheckSwap(screenTimeRangeMinUnits, screenTimeRangeMaxUnits))
        {
            // swap
            WriteableBitmapProxy tmp = this.BitmapNew;
            WriteableBitmapProxy tmp2 = this.BitmapOld;
            this.BitmapOld = tmp;
            this.BitmapNew = tmp2;

            // If this lock fails, the proxies stay exchanged but the swap is not counted.
            if (Monitor.TryEnter(this.swapLock, FactorySettings.LockTimeout))
            {
                try
                {
                    this.swapped++;
                }
                finally
                {
                    Monitor.Exit(this.swapLock);
                }
            }
            else
            {
                Logger.Error(CultureInfo.InvariantCulture, "GraphBitmapData: Update() failed to obtain lock!");
            }
        }
    }

    /// <summary>
    /// The base layout shows none of the old bitmap and all of the new one.
    /// </summary>
    public virtual RectangleGeometry GetVisibleAreaOld(double currentUnits)
    {
        return new RectangleGeometry(new Rect(0, 0, 0, 0));
    }

    public virtual RectangleGeometry GetVisibleAreaNew(double currentUnits)
    {
        return new RectangleGeometry(new Rect(0, 0, this.BitmapNew.PixelWidth, this.BitmapNew.PixelHeight));
    }

    public GraphBitmapData CloneShallow()
    {
        // MemberwiseClone copies references, so the clone shares the proxies and the lock object.
        // The ranges are copied because CheckSwap changes their Min and Max in place, and without
        // copies those changes would reach the original.
        var clone = (GraphBitmapData)this.MemberwiseClone();
        clone.BitmapTimeRange = new GraphRange(this.BitmapTimeRange);
        clone.BitmapPixelRange = new GraphRange(this.BitmapPixelRange);
        return clone;
    }

    /// <summary>
    /// Maps BitmapTimeRange linearly onto BitmapPixelRange and rounds up. Example: time Min 10 with
    /// Range 10 and pixel Min 0 with Range 500 turn units 14 into ceil(4 * 500 / 10) = 200.
    /// </summary>
    public int UnitsToPixels(double units)
    {
        return (int)Math.Ceiling(
            this.BitmapPixelRange.Min +
            (((units - this.BitmapTimeRange.Min) * this.BitmapPixelRange.Range) / this.BitmapTimeRange.Range));
    }

    public int UnitsToPixelsInOld(double units)
    {
        return this.UnitsToPixels(units);
    }

    public int UnitsToPixelsInNew(double units)
    {
        int pixels = this.UnitsToPixels(units);

        // Here the pixel range spans the old bitmap followed by the new one, so the old width is
        // subtracted to get a column inside the new bitmap. With a 200-pixel old bitmap, 250
        // becomes column 50.
        if (this.BitmapTimeRange.Min < this.LeftNewUnits)
        {
            return pixels - this.BitmapOld.PixelWidth;
        }

        return pixels;
    }

    protected abstract bool CheckSwap(
        double screenTimeRangeMinUnits,
        double screenTimeRangeMaxUnits
    );
}
