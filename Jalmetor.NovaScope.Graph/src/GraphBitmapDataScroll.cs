/*
 * Scrolls over two side-by-side bitmaps, each one bitmap width of time long. The new bitmap is
 * drawn from its left edge up to the current time, and the remainder of the old bitmap to the
 * right of that column stays visible. CheckSwap remembers the last screen end it saw, which lets
 * it tell a step into the next bitmap from a jump longer than a whole bitmap, and it shifts the
 * offsets to match before the base class swaps the proxies. RedrawTicks is always true.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System;
using Jalmetor.NovaScope.Settings.Helpers;

namespace Jalmetor.NovaScope.Graph;

internal class GraphBitmapDataScroll : GraphBitmapData
{
    /// <summary>
    /// Holds the screen end from the previous CheckSwap call, or the new bitmap's end time after
    /// construction.
    /// </summary>
    private double previousEndUnit;

    public GraphBitmapDataScroll(
        WriteableBitmap bitmapOld,
        WriteableBitmap bitmapNew,
        System.Drawing.Bitmap gdiBitmapOld,
        System.Drawing.Bitmap gdiBitmapNew,
        GraphRange unitRangeNew,
        bool reinitialize
    )
        : this(
              bitmapOld,
              bitmapNew,
              gdiBitmapOld,
              gdiBitmapNew,
              unitRangeNew.Range,
              unitRangeNew.Min,
              unitRangeNew.Min,
              reinitialize
          )
    { }

    private GraphBitmapDataScroll
    (
        WriteableBitmap bitmapOld,
        WriteableBitmap bitmapNew,
        System.Drawing.Bitmap gdiBitmapOld,
        System.Drawing.Bitmap gdiBitmapNew,
        double bitmapWidthUnits,
        double offsetOldUnits,
        double offsetNewUnits,
        bool reinitialize
    )
        : base(
            bitmapOld,
            bitmapNew,
            gdiBitmapOld,
            gdiBitmapNew,
            bitmapWidthUnits,
            offsetOldUnits,
            offsetNewUnits)
    {
        // The ranges are set up as in the rolling layout: the new bitmap alone, or one width
        // either side of the offset.
        if (reinitialize)
        {
            this.BitmapTimeRange = new GraphRange(offsetNewUnits, offsetNewUnits + bitmapWidthUnits);
            this.BitmapPixelRange = new GraphRange(0, bitmapNew.PixelWidth);
        }
        else
        {
            this.BitmapTimeRange = new GraphRange(offsetNewUnits - bitmapWidthUnits, offsetNewUnits + bitmapWidthUnits);
            this.BitmapPixelRange = new GraphRange(0, bitmapOld.PixelWidth + bitmapNew.PixelWidth);
        }

        this.previousEndUnit = offsetNewUnits + bitmapWidthUnits;
    }

    public override bool RedrawTicks => true;

    public override RectangleGeometry GetVisibleAreaOld(double currentUnits)
    {
        double fraction = (currentUnits - this.LeftNewUnits) / this.BitmapWidthUnits;
        // Example: LeftNewUnits 10, BitmapWidthUnits 10, a 500-pixel old bitmap and currentUnits
        // 14 give an offset of 200. The old area is then columns 200..500, and GetVisibleAreaNew
        // returns columns 0..200.
        double pixOffset = Math.Max(0, Math.Ceiling(fraction * this.BitmapOld.PixelWidth));
        return new RectangleGeometry(new Rect(pixOffset, 0, Math.Max(0, this.BitmapOld.PixelWidth - pixOffset), Math.Max(0, this.BitmapNew.PixelHeight)));
    }

    public override RectangleGeometry GetVisibleAreaNew(double currentUnits)
    {
        double fraction = (currentUnits - this.LeftNewUnits) / this.BitmapWidthUnits;
        double pixOffset = Math.Max(0, Math.Ceiling(fraction * this.BitmapOld.PixelWidth));
        return new RectangleGeometry(new Rect(0, 0, Math.Max(0, pixOffset), Math.Max(0, this.BitmapNew.PixelHeight)));
    }

    protected override bool CheckSwap(double screenTimeRangeMinUnits, double screenTimeRangeMaxUnits)
    {
        var result = false;
        if (screenTimeRangeMaxUnits > this.BitmapTimeRange.Max)
        {
            // Move center of bitmaps rightwards so that screenTimeRangeMinMax fits in left side
            double unitDelta = screenTimeRangeMaxUnits - this.previousEndUnit;
            // A jump longer than one bitmap width places the new bitmap's right edge exactly at
            // the screen end.
            if (unitDelta > this.BitmapWidthUnits)
            {
                this.LeftNewUnits = screenTimeRangeMaxUnits - this.BitmapWidthUnits;
                this.LeftOldUnits = this.LeftNewUnits - this.BitmapWidthUnits;
            }
            else
            {
                // spilloverBefore is the room left in the new bitmap after the previous end, and
                // spilloverAfter is the overshoot beyond it. Together they put LeftNewUnits at the
                // old LeftNewUnits plus one width. Example: LeftNewUnits 0, width 10, previous end
                // 9 and screen end 12 give 1 and 2, and LeftNewUnits becomes 10.
                double spilloverBefore = (this.LeftNewUnits + this.BitmapWidthUnits) - this.previousEndUnit;
                double spilloverAfter = unitDelta - spilloverBefore;
                // change state
                this.LeftNewUnits = screenTimeRangeMaxUnits - spilloverAfter;
                this.LeftOldUnits = this.LeftNewUnits - this.BitmapWidthUnits;
            }

            this.BitmapTimeRange.Min = this.LeftNewUnits - this.BitmapWidthUnits;
            this.BitmapTimeRange.Max = this.LeftNewUnits + this.BitmapWidthUnits;
            this.BitmapPixelRange.Min = 0;
            this.BitmapPixelRange.Max = this.BitmapOld.PixelWidth + this.BitmapNew.PixelWidth;

            result = true;
        }

        // Updated on every call, not only on swaps, so the next delta measures the movement since
        // the last call.
        this.previousEndUnit = screenTimeRangeMaxUnits;
        return result;
    }
}
