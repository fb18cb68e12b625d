/*
 * Draws rectangles, lines, signal traces and text into the old and new bitmaps held by
 * GraphBitmapData. Each X value is converted from graph units to pixels separately for each
 * bitmap, while Y is passed through as pixels and truncated to int. A drawing call maps the point
 * into the old bitmap unless BitmapTimeRange.Min equals LeftNewUnits and the caller does not force
 * it, and always maps it into the new bitmap. It then draws with a short-lived Graphics. The
 * clear, rectangle, line and signal paths afterwards report the touched area through
 * AddDirtyRectangle.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.ViewModel.Graph;
using Jalmetor.NovaScope.Debug;
using Point = System.Drawing.Point;

namespace Jalmetor.NovaScope.Graph
{
	internal class GraphBitmapDrawing
	{
		public GraphBitmapDrawing(GraphBitmapData graphBitmapData, GraphScaleX graphScaleX)
		{
			Data = graphBitmapData;
			ScaleX = graphScaleX;
		}

		public GraphBitmapData Data { get; private set; }

		public GraphScaleX ScaleX { get; private set; }

		/// <summary>
		/// After MemberwiseClone the copy would share Data and ScaleX with this instance, so both
		/// are replaced with copies obtained from CloneShallow and Clone.
		/// </summary>
		public GraphBitmapDrawing Clone()
		{
			GraphBitmapDrawing newClone = (GraphBitmapDrawing)MemberwiseClone();
			newClone.Data = Data.CloneShallow();
			newClone.ScaleX = ScaleX.Clone();
			return newClone;
		}

		public void ClearBitmaps(System.Windows.Media.Color color)
		{
			ClearBitmap (Data.BitmapOld, color);
			ClearBitmap (Data.BitmapNew, color);
		}

		/// <summary>
		/// A unit strictly below LeftNewUnits selects the old bitmap, and anything else selects the
		/// new one. For example, with LeftNewUnits 100, unit 99.5 clears the old bitmap and unit
		/// 100 clears the new.
		/// </summary>
		public void ClearBitmapContainingUnit(double unitOfBitmapToClear, System.Windows.Media.Color color)
		{
			ClearBitmap (unitOfBitmapToClear < Data.LeftNewUnits ? Data.BitmapOld : Data.BitmapNew, color);
		}


		public void DrawRect(System.Windows.Point topLeft, System.Windows.Point bottomRight, System.Windows.Media.Color color, bool drawInOldWhenBitmapsHaveSameTimeRange)
		{
			// X is in graph units and Y in pixels. Equal coordinates are accepted, and only a
			// reversed rectangle throws.
			if (topLeft.X > bottomRight.X) {
				throw new GraphException ("Top left X is right of bottom right X which is not allowed");
			}

			if (bottomRight.Y < topLeft.Y) {
				throw new GraphException("BottomRight is higher than topLeft which is not allowed");
			}

			// The old bitmap is skipped when its time range starts at LeftNewUnits, unless the
			// caller sets the flag. The new bitmap is always drawn.
			if (Data.BitmapTimeRange.Min != Data.LeftNewUnits || drawInOldWhenBitmapsHaveSameTimeRange) {
				Point gdiTopLeftOld = new Point (Data.UnitsToPixelsInOld (topLeft.X), (int)topLeft.Y);
				Point gdiBottomRightOld = new Point (Data.UnitsToPixelsInOld (bottomRight.X), (int)bottomRight.Y);
				DrawRect (Data.BitmapOld, color, gdiTopLeftOld, gdiBottomRightOld);
			}

			Point gdiTopLeftNew = new Point (Data.UnitsToPixelsInNew (topLeft.X), (int)topLeft.Y);
			Point gdiBottomRightNew = new Point(Data.UnitsToPixelsInNew(bottomRight.X), (int)bottomRight.Y);
			DrawRect(Data.BitmapNew, color, gdiTopLeftNew, gdiBottomRightNew);
		}

		public void DrawLine(System.Windows.Point pointStart, System.Windows.Point pointEnd, Pen pen)
		{
			// Passing Rect.Empty means no clipping. The old bitmap is always drawn in, with each
			// bitmap's own unit mapping.
			DrawLine (pointStart, pointEnd, pen, Rect.Empty, true, false);
		}

		public void DrawLine(System.Windows.Point pointStart, System.Windows.Point pointEnd, Pen pen, Rect clippingRectangle, bool drawInOldWhenBitmapsHaveSameTimeRange, bool bitmapCompensation)
		{
			if (Data.BitmapTimeRange.Min != Data.LeftNewUnits || drawInOldWhenBitmapsHaveSameTimeRange) {
				Point startOld;
				Point endOld;
				// With bitmapCompensation the old-bitmap coordinates use the new bitmap's
				// unit-to-pixel mapping, so the line lands on the same pixel columns in both
				// bitmaps.
				if (!bitmapCompensation) {
					startOld = new Point (Data.UnitsToPixelsInOld (pointStart.X), (int)pointStart.Y);
					endOld = new Point (Data.UnitsToPixelsInOld (pointEnd.X), (int)pointEnd.Y);
				} else {
					startOld = new Point (Data.UnitsToPixelsInNew(pointStart.X), (int)pointStart.Y);
					endOld = new Point(Data.UnitsToPixelsInNew(pointEnd.X), (int)pointEnd.Y);
				}
				using (Graphics gdiGraphics = Graphics.FromImage (Data.BitmapOld.GdiBitmap)) {
					// An empty Rect means no clip. Otherwise the clip is used as pixel coordinates
					// converted to float.
					if (!clippingRectangle.IsEmpty) {
						gdiGraphics.SetClip (new RectangleF((float)clippingRectangle.X, (float)clippingRectangle.Y,(float)clippingRectangle.Width, (float)clippingRectangle.Height));
					}
					DrawGdiLine(gdiGraphics, pen, startOld, endOld);
				}

				// The unclipped endpoints are reported. AddDirtyRectangle clamps them to the
				// bitmap bounds.
				AddDirtyRectangle (Data.BitmapOld, startOld, endOld);
			}

			Point gdiStartNew = new Point (Data.UnitsToPixelsInNew (pointStart.X), (int)pointStart.Y);
			Point gdiEndNew = new Point (Data.UnitsToPixelsInNew (pointEnd.X), (int)pointEnd.Y);
			using (Graphics gdiGraphics = Graphics.FromImage (Data.BitmapNew.GdiBitmap)){
				if (!clippingRectangle.IsEmpty) {
					gdiGraphics.SetClip (new RectangleF((float)clippingRectangle.X, (float)clippingRectangle.Y,(float)clippingRectangle.Width, (float)clippingRectangle.Height));
				}
				DrawGdiLine(gdiGraphics, pen, gdiStartNew, gdiEndNew);
			}

			AddDirtyRectangle (Data.BitmapNew, gdiStartNew, gdiEndNew);
		}


		public void DrawSignal(List<System.Windows.Point> points, Pen pen, Brush brush, Rect clippingRectangle, bool drawLines, bool drawPoints)
		{
			if (0 == points.Count) {
				return;
			}

			//Draw in img1 if possible.
			bool draw1 = Data.BitmapTimeRange.Min != Data.LeftNewUnits;

			//Create gdiPoints beforehand to not do this redundantly.
			List<Point> gdiPoints1 = new List<Point>();
			// Every point is converted once per bitmap, and the Y extent is tracked so a single
			// dirty rectangle can cover the whole trace afterwards.
			List<Point> gdiPoints2 = new List<Point>();

			// Minimums start at the bitmap height and maximums at 0, so the first in-range point
			// sets both.
			int minY1 = Data.BitmapOld.PixelHeight;
			int maxY1 = 0;
			int minY2 = Data.BitmapOld.PixelHeight;
			int maxY2 = 0;
			// Sets the point marker width and the horizontal dirty padding: 1 pixel when lines are
			// drawn, 3 when only points are drawn.
			int xOffset = drawLines ? 1 : 3;

			foreach (System.Windows.Point point in points) {
				if (draw1) {
					int x1 = Data.UnitsToPixelsInOld(point.X);
					int y1 = (int)point.Y;
					minY1 = System.Math.Min(y1, minY1);
					maxY1 = System.Math.Max(y1, maxY1);

					gdiPoints1.Add(new Point (x1, y1));
				}

				int x2 = Data.UnitsToPixelsInNew (point.X);
				int y2 = (int)point.Y;
				minY2 = System.Math.Min(y2, minY2);
				maxY2 = System.Math.Max(y2, maxY2);

				gdiPoints2.Add(new Point (x2, y2));
			}

			// The old-bitmap list stays empty when draw1 is false, which skips that bitmap.
			if (gdiPoints1.Count > 0) {
				using (Graphics gdiGraphics = Graphics.FromImage (Data.BitmapOld.GdiBitmap)) {
					gdiGraphics.SetClip(new RectangleF((float)clippingRectangle.X, (float)clippingRectangle.Y, (float)clippingRectangle.Width, (float)clippingRectangle.Height));
					if (drawLines) {
						DrawGdiLines (gdiGraphics, pen, gdiPoints1);
					}
					if (drawPoints) {
						DrawGdiPoints (gdiGraphics, brush, gdiPoints1, xOffset, 3);
					}
				}
				// The dirty rectangle spans from the first to the last point's X, padded by
				// xOffset, and over the Y extent padded by 3 to cover the markers. For example,
				// pixel X 10..50 and Y 20..40 with lines give (9,17)-(51,43).
				Point startDirtyRect = new Point (gdiPoints1 [0].X - xOffset, minY1 - 3);
				Point endDirtyRect = new Point (gdiPoints1 [gdiPoints1.Count - 1].X + xOffset, maxY1 + 3);
				AddDirtyRectangle (Data.BitmapOld, startDirtyRect, endDirtyRect);
			}

			if (gdiPoints2.Count > 0) {
				using (Graphics gdiGraphics = Graphics.FromImage (Data.BitmapNew.GdiBitmap)) {
					gdiGraphics.SetClip(new RectangleF((float)clippingRectangle.X, (float)clippingRectangle.Y, (float)clippingRectangle.Width, (float)clippingRectangle.Height));
					if (drawLines) {
						DrawGdiLines (gdiGraphics, pen, gdiPoints2);
					}
					if (drawPoints) {
						DrawGdiPoints (gdiGraphics, brush, gdiPoints2, xOffset, 3);
					}
				}
				Point startDirtyRect = new Point (gdiPoints2 [0].X - xOffset, minY2 - 3);
				Point endDirtyRect = new Point (gdiPoints2 [gdiPoints2.Count - 1].X + xOffset, maxY2 + 3);
				AddDirtyRectangle (Data.BitmapNew, startDirtyRect, endDirtyRect);
			}
		}


		/// <summary>
		/// Draws into both bitmaps without checking the time range and marks no dirty region.
		/// Returns the pixel X used in the new bitmap.
		/// </summary>
		public int DrawString(System.Windows.Point point, string label, Font font, Brush brush, StringFormat stringFormat = null)
		{
			Point gdiPointOld = new Point (Data.UnitsToPixelsInOld (point.X), (int)point.Y);
			DrawGdiString(Data.BitmapOld, label, font, brush, gdiPointOld, stringFormat);

			Point gdiPointNew = new Point (Data.UnitsToPixelsInNew (point.X), (int)point.Y);
			DrawGdiString(Data.BitmapNew, label, font, brush, gdiPointNew, stringFormat);
			return gdiPointNew.X;
		}

		public SizeF MeasureString(string label, Font font)
		{
			// Measuring uses a Graphics created on the old bitmap, so the result depends on that
			// bitmap's GDI+ settings.
			using (Graphics gdiGraphics = Graphics.FromImage (Data.BitmapOld.GdiBitmap))
			{
				return gdiGraphics.MeasureString(label, font);
			}
		}


		private static void ClearBitmap(WriteableBitmapProxy bitmapToClear, System.Windows.Media.Color color)
		{
			using (Graphics gdiGraphics = Graphics.FromImage (bitmapToClear.GdiBitmap)) {
				gdiGraphics.Clear(SystemDrawingConverter.Convert(color));
			}

			// The end point one past the last pixel is clamped by AddDirtyRectangle, so the whole
			// bitmap is marked dirty.
			AddDirtyRectangle (bitmapToClear, new Point(0,0), new Point(bitmapToClear.PixelWidth, bitmapToClear.PixelHeight));
		}

		private static void DrawRect(WriteableBitmapProxy writeableBitmap, System.Windows.Media.Color color, Point gdiTopLeft, Point gdiBottomRight)
		{
			using (Graphics gdiGraphics = Graphics.FromImage (writeableBitmap.GdiBitmap)) {
				// A rectangle exactly matching the bitmap size is cleared instead of filled.
				// FillRectangle's width and height are right minus left, excluding the
				// bottom-right pixel, while the dirty rectangle includes it.
				if (gdiTopLeft.X == 0 && gdiTopLeft.Y == 0 && gdiBottomRight.X == writeableBitmap.PixelWidth && gdiBottomRight.Y == writeableBitmap.PixelHeight) {
					gdiGraphics.Clear(SystemDrawingConverter.Convert(color));
				} else {
					System.Drawing.SolidBrush brush = new SolidBrush (SystemDrawingConverter.Convert(color));
					gdiGraphics.FillRectangle (brush, gdiTopLeft.X, gdiTopLeft.Y, gdiBottomRight.X - gdiTopLeft.X, gdiBottomRight.Y - gdiTopLeft.Y);
					brush.Dispose ();
				}
			}
			AddDirtyRectangle (writeableBitmap, gdiTopLeft, gdiBottomRight);
		}


		private static void DrawGdiLines(System.Drawing.Graphics gdiGraphics, System.Drawing.Pen gdiPen, List<Point> pointList)
		{
			// A single point becomes a 1x1 fill. Any failure there is logged rather than thrown. A
			// list whose first X is Int32.MinValue draws nothing.
			if (0 == pointList.Count) {
				return;
			}

			if (1 == pointList.Count) {
				if (pointList [0].X > Int32.MinValue) {
					try {
						gdiGraphics.FillRectangle (gdiPen.Brush, pointList [0].X, pointList [0].Y, 1, 1);
					} catch (Exception ex) {
						Logger.Error ($"GraphBitmapDrawing exception while DrawGdiLines for {gdiPen.Brush}, {pointList[0].X}, {pointList[0].Y}:\n{ex.Message}");
					}
				}
			} else {
				if (pointList [0].X > Int32.MinValue) {
					gdiGraphics.DrawLines (gdiPen, pointList.ToArray ());
				}
			}
			// Debug aid: each point gets a white 1x3 marker, the first point a green bar just left
			// of it, and the last point a blue bar at it. Each bar is 2 wide and spans Y-4 to Y+4.
			if (DebugData.Instance.CodeEnable.ShowDrawnPoints) {
				using (System.Drawing.Brush whiteBrush = new SolidBrush(Color.White)) {
					DrawGdiPoints (gdiGraphics, whiteBrush, pointList, 1, 3);
				}
				using (System.Drawing.Brush greenBrush = new System.Drawing.SolidBrush (Color.Green)) {
					gdiGraphics.FillRectangle (greenBrush, pointList [0].X - 2, pointList [0].Y - 4, 2, 9);
				}
				using (System.Drawing.Brush blueBrush = new System.Drawing.SolidBrush (Color.Blue)) {
					gdiGraphics.FillRectangle (blueBrush, pointList [pointList.Count - 1].X, pointList [pointList.Count - 1].Y - 4, 2, 9);
				}
			}
		}

		private static void DrawGdiPoints(System.Drawing.Graphics gdiGraphics, Brush gdiBrush, List<Point> pointList, int width, int height)
		{
			foreach (Point point in pointList) {
				// Each marker starts at X and one pixel above Y, so a height of 3 covers Y-1 to
				// Y+1.
				gdiGraphics.FillRectangle (gdiBrush, point.X, point.Y-1, width, height);
			}
		}


		private static void DrawGdiLine(System.Drawing.Graphics gdiGraphics, System.Drawing.Pen pen, System.Drawing.Point start, System.Drawing.Point end)
		{
			// Negative coordinates are clamped to 0 on both axes.
			start.X = System.Math.Max (0, start.X);
			start.Y = System.Math.Max (0, start.Y);
			end.X = System.Math.Max (0, end.X);
			end.Y = System.Math.Max (0, end.Y);

			// If both endpoints coincide after clamping, a 1x1 fill is used instead of DrawLine.
			// For example, (-5,10)-(-2,10) both become (0,10).
			if (start == end) {
				gdiGraphics.FillRectangle (pen.Brush, start.X, start.Y, 1, 1);
			} else {
				gdiGraphics.DrawLine (pen, start, end);
			}
		}

		private static void DrawGdiString(WriteableBitmapProxy writeableBitmap, string label, Font font, Brush brush, Point gdiPoint, StringFormat stringFormat = null)
		{
			using (Graphics gdiGraphics = Graphics.FromImage (writeableBitmap.GdiBitmap)) {
				// A null stringFormat falls back to the DrawString overload without a format.
				if (null != stringFormat) {
					gdiGraphics.DrawString (label, font, brush, new PointF (gdiPoint.X, gdiPoint.Y), stringFormat);
				} else {
					gdiGraphics.DrawString (label, font, brush, new PointF (gdiPoint.X, gdiPoint.Y));
				}
			}
		}

		private static void AddDirtyRectangle(WriteableBitmapProxy writeableBitmap, Point startPoint, Point endPoint)
		{
			//If out of beyond range, forget it!
			if ((startPoint.X < 0 && endPoint.X < 0) ||
				(startPoint.X >= writeableBitmap.PixelWidth && endPoint.X >= writeableBitmap.PixelWidth) ||
				(startPoint.Y < 0 && endPoint.Y < 0) ||
				(startPoint.Y >= writeableBitmap.PixelHeight && endPoint.Y >= writeableBitmap.PixelHeight)) {
				return;
			}

			//Error checking:
			int gdiXStart = System.Math.Min (writeableBitmap.PixelWidth-1,  System.Math.Max (0, startPoint.X));
			int gdiXEnd = System.Math.Min (writeableBitmap.PixelWidth-1,  System.Math.Max (0, endPoint.X));
			int gdiYStart = System.Math.Min (writeableBitmap.PixelHeight-1,  System.Math.Max (0, startPoint.Y));
			int gdiYEnd = System.Math.Min (writeableBitmap.PixelHeight-1,  System.Math.Max (0, endPoint.Y));

			//Calculate topLeft point:
			int x = gdiXStart <= gdiXEnd ? gdiXStart : gdiXEnd;
			int y = gdiYStart <= gdiYEnd ? gdiYStart : gdiYEnd;
			int width = gdiXStart <= gdiXEnd ? gdiXEnd-gdiXStart+1 : gdiXStart-gdiXEnd+1;
			int height = gdiYStart <= gdiYEnd ? gdiYEnd-gdiYStart+1 : gdiYStart-gdiYEnd+1;

			writeableBitmap.AddDirtyRect (new Int32Rect(x, y, width, height));
		}

	}
}
