/*
 * Fits the whole visible time range onto the new bitmap alone. Any change in the screen range's
 * start or end triggers a swap and spreads that range over the new bitmap's full pixel width,
 * while the old bitmap keeps the base class's empty visible area.
 */
using Jalmetor.NovaScope.Settings.Helpers;

using System;
using System.Windows.Media.Imaging;

namespace Jalmetor.NovaScope.Graph;

internal class GraphBitmapDataFit : GraphBitmapData
{
    /// <summary>
    /// The old offset lies one range width before the new one. Example: Min 100 with Range 60 gives
    /// an old offset of 40 and a new offset of 100.
    /// </summary>
    public GraphBitmapDataFit(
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
              unitRangeNew.Min - unitRangeNew.Range,
              unitRangeNew.Min
          ) { }

    private GraphBitmapDataFit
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

    public override bool RedrawTicks => true;

    protected override bool CheckSwap(double screenTimeRangeMinUnits, double screenTimeRangeMaxUnits)
    {
        // The comparison is an exact double comparison, so even a tiny shift of either end causes
        // a swap. RedrawTicks is always true in this layout.
        if (this.BitmapTimeRange.Min != screenTimeRangeMinUnits || this.BitmapTimeRange.Max != screenTimeRangeMaxUnits)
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
