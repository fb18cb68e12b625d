/*
 * Prints an existing PDF file by rasterising its pages: the constructor loads the document once,
 * and GetPage renders the requested page at 300 dpi, re-encodes it as PNG into a WPF BitmapImage,
 * and wraps it in a laid-out Image element on a page of PageSize, swapped to match each page's
 * orientation. Dispose releases the loaded document.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Jalmetor.NovaScope.Logging;
using PdfiumViewer;

namespace Jalmetor.NovaScope.View.Print
{
    public sealed class PdfPaginator : CustomPaginator
    {
        private readonly PdfDocument pdfDocument;

        public PdfPaginator(Size pageSize, string pdfFilePath)
        {
            this.pdfDocument = PdfDocument.Load(pdfFilePath);
            PageSize = pageSize;
        }

        public override Boolean IsPageCountValid
        {
            get
            {
                return PageCount > 0;
            }
        }

        public override Int32 PageCount
        {
            get
            {
                return pdfDocument.PageCount;
            }
        }

        public override Size PageSize { get; set; }

        public override IDocumentPaginatorSource Source
        {
            get { return null; }
        }

        public override void Dispose()
        {
            pdfDocument.Dispose();
        }

        public override DocumentPage GetPage(Int32 pageNumber)
        {
            DocumentPage page = null;

            // Out-of-range numbers are logged and answered with null rather than
            // DocumentPage.Missing.
            if (pageNumber < 0 || pageNumber >= PageCount)
            {
                Logger.Error("PdfPaginator: Tried to fetch a page that was not within range");
            }
            else
            {
                System.Drawing.Image img = pdfDocument.Render(pageNumber, 300, 300, PdfRenderFlags.CorrectFromDpi);

                Int32 imgHeight = img.Height;
                Int32 imgWidth = img.Width;

                // Width and height of PageSize are swapped where its orientation differs from the
                // image's (a square image counts as portrait), so each page follows its PDF page.
                var pageSize = (imgHeight < imgWidth) == (this.PageSize.Height < this.PageSize.Width) ? this.PageSize : new Size(this.PageSize.Height, this.PageSize.Width);

                BitmapImage iImg = new BitmapImage();
                using (Stream stream = new MemoryStream())
                {
                    img.Save(stream, ImageFormat.Png);
                    // Save leaves the stream at its end; rewinding lets the decoder read the PNG
                    // from the start.
                    stream.Position = 0;
                    iImg.BeginInit();
                    iImg.StreamSource = stream;
                    // OnLoad decodes the whole image during EndInit, so the bitmap stays usable
                    // after the using block disposes the stream.
                    iImg.CacheOption = BitmapCacheOption.OnLoad;
                    iImg.EndInit();
                }
                img.Dispose();

                Image i = new Image() { Source = iImg };
                // The Image is not in a visual tree, so Measure and Arrange are called here to
                // give it a size before it becomes the page visual.
                i.Measure(pageSize);
                i.Arrange(new Rect(pageSize));

                Rect r = new Rect(pageSize);
                page = new DocumentPage(i, pageSize, r, r);
            }

            return page;
        }
    }
}
