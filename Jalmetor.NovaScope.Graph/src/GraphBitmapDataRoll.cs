/*
 * Places the old and new bitmaps side by side, each one bitmap width of time long. Whenever the
 * screen's end passes the end of the time range, the pair rolls forward by one whole width. The
 * new bitmap is visible up to the current time and the old bitmap in full. RedrawTicks follows the
 * pending swap count.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System;
using Jalmetor.NovaScope.Settings.Helpers;

namespace Jalmetor.NovaScope.Graph;

internal class GraphBitmapDataRoll : GraphBitmapData
{
    public GraphBitmapDataRoll(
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

    /// <summary>
    /// With reinitialize, the ranges cover only the new bitmap, starting at its offset. Otherwise
    /// they span one width before the offset and one after; offset 20 and width 10 give time 10..30
    /// over pixel columns 0 to the sum of both bitmap widths.
    /// </summary>
    protected GraphBitmapDataRoll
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
    }

    public override bool RedrawTicks => this.Swapped;

    public override RectangleGeometry GetVisibleAreaOld(double currentUnits)
    {
        RectangleGeometry newArea = this.GetVisibleAreaNew(currentUnits);
        Rect tmpRect = newArea.Rect;
        // X is zero, because GetVisibleAreaNew builds its rectangle at the origin, so the whole
        // old bitmap is visible.
        tmpRect.Width = BitmapOld.PixelWidth - newArea.Rect.X;
        tmpRect.Height = BitmapOld.PixelHeight - newArea.Rect.Y;
        return new RectangleGeometry(tmpRect);
    }

    public override RectangleGeometry GetVisibleAreaNew(double currentUnits)
    {
        // The width grows with the time elapsed since LeftNewUnits and is clamped at zero for
        // earlier times.
        double pixWidth = Math.Ceiling((currentUnits - this.LeftNewUnits) / this.BitmapWidthUnits * this.BitmapNew.PixelWidth);
        return new RectangleGeometry(new Rect(0, 0, Math.Max(0, pixWidth), Math.Max(0, this.BitmapNew.PixelHeight)));
    }

    protected override bool CheckSwap(double screenTimeRangeMinUnits, double screenTimeRangeMaxUnits)
    {
        if (screenTimeRangeMaxUnits > this.BitmapTimeRange.Max)
        {
            // The previous range end becomes the new left edge, so the layout advances by exactly
            // one bitmap width however far the screen moved. Example: Max 20 and width 10 give
            // LeftNewUnits 20 and a time range of 10..30.
            this.LeftOldUnits = this.LeftNewUnits = this.BitmapTimeRange.Max;
            this.BitmapTimeRange.Min = this.LeftNewUnits - this.BitmapWidthUnits;
            this.BitmapTimeRange.Max = this.LeftNewUnits + this.BitmapWidthUnits;
            this.BitmapPixelRange.Min = 0;
            this.BitmapPixelRange.Max = this.BitmapOld.PixelWidth + this.BitmapNew.PixelWidth;
            return true;
        }

        return false;
    }
}
