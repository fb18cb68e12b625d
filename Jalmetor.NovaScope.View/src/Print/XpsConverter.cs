/*
 * Opens the XPS file read-only and walks the pages of its fixed document sequence. Each page is
 * rendered over a white rectangle into a 300-DPI bitmap. The bitmap is encoded as PNG in memory
 * and drawn to fill a new PDF page whose size is converted from WPF units to points. The PDF is
 * saved only after every page has been added.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;
using PdfSharp.Drawing;

namespace Jalmetor.NovaScope.View.Print
{
    /// <summary>
    /// Turns a written XPS report into a PDF: each page is drawn at print resolution on a white
    /// background and placed as an image on a PDF page of the same size.
    /// </summary>
    public static class XpsConverter
    {
        /// <summary>
        /// Worked example for an A4 page of 793.7 WPF units: 793.7 × 300 / 96 = 2480.3, which
        /// becomes 2481 pixels, and 793.7 × 72 / 96 = 595.3 points.
        /// </summary>
        private const double Dpi = 300;
        private const double WpfUnitsPerInch = 96;
        private const double PointsPerInch = 72;

        /// <summary>
        /// Writes the PDF beside the XPS file, with the same name, and returns its path.
        /// </summary>
        public static string Convert(string xpsPath)
        {
            // Only the extension is changed, so the PDF is written into the folder of the XPS
            // file.
            var pdfPath = Path.ChangeExtension(xpsPath, ".pdf");

            using (var xpsDocument = new XpsDocument(xpsPath, FileAccess.Read))
            using (var pdfDocument = new PdfSharp.Pdf.PdfDocument())
            {
                var paginator = xpsDocument.GetFixedDocumentSequence().DocumentPaginator;
                for (var pageNumber = 0; pageNumber < paginator.PageCount; pageNumber++)
                {
                    using (var page = paginator.GetPage(pageNumber))
                    {
                        var size = page.Size;
                        // Math.Ceiling rounds fractional sizes up, so the last partial pixel row
                        // and column still fit in the bitmap.
                        var bitmap = new RenderTargetBitmap(
                            (int)Math.Ceiling(size.Width * Dpi / WpfUnitsPerInch),
                            (int)Math.Ceiling(size.Height * Dpi / WpfUnitsPerInch),
                            Dpi,
                            Dpi,
                            PixelFormats.Pbgra32);

                        // The white rectangle is rendered before the page, so areas the page
                        // leaves undrawn come out white instead of transparent.
                        var background = new DrawingVisual();
                        using (var context = background.RenderOpen())
                        {
                            context.DrawRectangle(Brushes.White, null, new Rect(size));
                        }

                        bitmap.Render(background);
                        bitmap.Render(page.Visual);

                        var encoder = new PngBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(bitmap));
                        using (var png = new MemoryStream())
                        {
                            encoder.Save(png);
                            // The stream is rewound so that XImage reads the PNG from its first
                            // byte.
                            png.Position = 0;

                            var pdfPage = pdfDocument.AddPage();
                            pdfPage.Width = XUnit.FromPoint(size.Width * PointsPerInch / WpfUnitsPerInch);
                            pdfPage.Height = XUnit.FromPoint(size.Height * PointsPerInch / WpfUnitsPerInch);

                            using (var graphics = XGraphics.FromPdfPage(pdfPage))
                            using (var image = XImage.FromStream(png))
                            {
                                // The image is stretched over the whole page in points, so its
                                // 300-DPI pixels are scaled down to the page size.
                                graphics.DrawImage(image, 0, 0, pdfPage.Width.Point, pdfPage.Height.Point);
                            }
                        }
                    }
                }

                pdfDocument.Save(pdfPath);
            }

            return pdfPath;
        }
    }
}
