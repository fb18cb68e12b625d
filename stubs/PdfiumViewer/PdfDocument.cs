// Stand-in for the PdfiumViewer library (PDF page rendering through PDFium), which is not served
// here. It holds only the members that the view's PdfPaginator calls, written from that caller;
// the pages are rendered by Docnet.Core, which ships PDFium.
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Docnet.Core;
using Docnet.Core.Converters;
using Docnet.Core.Models;
using Docnet.Core.Readers;

namespace PdfiumViewer;

/// <summary>
/// How a page is rendered; with CorrectFromDpi the image has the page size at the given dpi.
/// </summary>
[Flags]
public enum PdfRenderFlags
{
    None = 0,
    CorrectFromDpi = 1,
}

/// <summary>
/// An open PDF file whose pages can be rendered to images.
/// </summary>
public sealed class PdfDocument : IDisposable
{
    private const double PointsPerInch = 72.0;

    private readonly byte[] content;
    private readonly IDocReader reader;

    private PdfDocument(byte[] content)
    {
        this.content = content;
        reader = DocLib.Instance.GetDocReader(content, new PageDimensions(1.0));
    }

    public int PageCount => reader.GetPageCount();

    public static PdfDocument Load(string path) => new(File.ReadAllBytes(path));

    /// <summary>
    /// The page (counted from 0) on a white background, annotations included.
    /// </summary>
    public Image Render(int page, float dpiX, float dpiY, PdfRenderFlags flags)
    {
        var scale = flags.HasFlag(PdfRenderFlags.CorrectFromDpi) ? dpiX / PointsPerInch : 1.0;
        using var scaledReader = DocLib.Instance.GetDocReader(content, new PageDimensions(scale));
        using var pageReader = scaledReader.GetPageReader(page);

        var width = pageReader.GetPageWidth();
        var height = pageReader.GetPageHeight();
        var bgra = pageReader.GetImage(new NaiveTransparencyRemover(255, 255, 255), RenderFlags.RenderAnnotations);

        var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
        var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
        for (var row = 0; row < height; row++)
        {
            Marshal.Copy(bgra, row * width * 4, data.Scan0 + row * data.Stride, width * 4);
        }

        bitmap.UnlockBits(data);
        bitmap.SetResolution(dpiX, dpiY);
        return bitmap;
    }

    public void Dispose() => reader.Dispose();
}
