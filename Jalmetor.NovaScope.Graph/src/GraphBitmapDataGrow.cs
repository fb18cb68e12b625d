/*
 * Fills the new bitmap from its left edge as time advances, so its visible width grows in
 * proportion to the units elapsed since LeftNewUnits. When the screen's end passes the end of the
 * bitmap's time range, CheckSwap resets both offsets and the ranges to the screen range, and the
 * base class swaps the bitmaps. RedrawTicks follows the pending swap count.
 */
using Jalmetor.NovaScope.Settings.Helpers;

using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Jalmetor.NovaScope.Graph;

internal class GraphBitmapDataGrow : GraphBitmapData
{
    /// <summary>
    /// Both offsets start at the range's Min, so the old and new bitmaps share the same left time
    /// edge.
    /// </summary>
    public GraphBitmapDataGrow(
        WriteableBitmap bitmapOld,
        WriteableBitmap bitmapNew,
        System.Drawing.Bitmap gdiBitmapOld,
        System.Drawing.Bitmap gdiBitmapNew,
        GraphRange unitRangeNew
    )
        : this(
              bitmapOld,
              bitmapNew,
              gdiBitmapOld,
              gdiBitmapNew,
              unitRangeNew.Range,
              unitRangeNew.Min,
              unitRangeNew.Min
          ) { }

    private GraphBitmapDataGrow
    (
        WriteableBitmap bitmapOld,
        WriteableBitmap bitmapNew,
        System.Drawing.Bitmap gdiBitmapOld,
        System.Drawing.Bitmap gdiBitmapNew,
        double bitmapWidthUnits,
        double offsetOldUnits,
        double offsetNewUnits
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
        this.BitmapTimeRange = new GraphRange(offsetNewUnits, offsetNewUnits + bitmapWidthUnits);
        this.BitmapPixelRange = new GraphRange(0, bitmapNew.PixelWidth);
    }

    public override bool RedrawTicks => this.Swapped;

    public override RectangleGeometry GetVisibleAreaOld(double currentUnits)
    {
        // GetVisibleAreaNew always builds its rectangle at the origin, so X and Y are zero here
        // and the result covers the whole old bitmap.
        RectangleGeometry newArea = this.GetVisibleAreaNew(currentUnits);
        Rect tmpRect = newArea.Rect;
        tmpRect.Width = this.BitmapOld.PixelWidth - newArea.Rect.X;
        tmpRect.Height = this.BitmapOld.PixelHeight - newArea.Rect.Y;

        return new RectangleGeometry(tmpRect);
    }

    public override RectangleGeometry GetVisibleAreaNew(double currentUnits)
    {
        // Example: LeftNewUnits 0, BitmapWidthUnits 10, a 500-pixel bitmap and currentUnits 4 give
        // ceil(0.4 * 500) = 200 pixels. Times before LeftNewUnits clamp to zero width.
        double pixWidth = Math.Ceiling((currentUnits - this.LeftNewUnits) / this.BitmapWidthUnits * this.BitmapNew.PixelWidth);
        return new RectangleGeometry(new Rect(0, 0, Math.Max(0, pixWidth), Math.Max(0, this.BitmapNew.PixelHeight)));
    }

    protected override bool CheckSwap(double screenTimeRangeMinUnits, double screenTimeRangeMaxUnits)
    {
        // Only growth past the end causes a swap; a screen range that shrinks or moves back leaves
        // the layout unchanged.
        if (screenTimeRangeMaxUnits > this.BitmapTimeRange.Max)
        {
            this.LeftOldUnits = this.LeftNewUnits = screenTimeRangeMinUnits;
            this.BitmapTimeRange.Min = screenTimeRangeMinUnits;
            this.BitmapTimeRange.Max = screenTimeRangeMaxUnits;
            this.BitmapPixelRange.Min = 0;
            this.BitmapPixelRange.Max = this.BitmapNew.PixelWidth;
            return true;
        }

        return false;
    }
}
