// Stand-in for clprint.exe, the command line tool that prints a PDF file on an installed Windows
// printer, which the print window runs from PrinterDrivers\ beside the program and which is not
// served. Written from that caller (PrintWindowVM.DoPrintDocumentNow); it takes the arguments it
// passes:
//     /print /printer:"NAME" /pdffile:"FILE" /orientation:portrait|landscape
// Each page of the PDF is rendered at 300 dpi through the PdfiumViewer stand-in (Docnet.Core, which
// ships PDFium) and printed with System.Drawing.Printing on the named printer, with that printer's
// own settings and the given paper orientation. A page of the other shape is turned a quarter turn;
// each page is scaled to fill the paper, centred. Exit code 0 when the pages were handed to the
// printer, 1 on wrong arguments, a missing file, an unknown printer or a printing error.
using System.Drawing.Printing;
using PdfiumViewer;

const float Dpi = 300;

string Value(string name) => args.FirstOrDefault(arg => arg.StartsWith(name, StringComparison.OrdinalIgnoreCase))?[name.Length..].Trim('"');

var printer = Value("/printer:");
var pdfFile = Value("/pdffile:");
if (!args.Contains("/print", StringComparer.OrdinalIgnoreCase) || string.IsNullOrEmpty(printer) || string.IsNullOrEmpty(pdfFile))
{
    Console.Error.WriteLine("usage: clprint /print /printer:\"NAME\" /pdffile:\"FILE\" /orientation:portrait|landscape");
    return 1;
}

if (!File.Exists(pdfFile))
{
    Console.Error.WriteLine($"clprint: no file {pdfFile}");
    return 1;
}

using var pdf = PdfDocument.Load(pdfFile);
using var document = new PrintDocument { DocumentName = Path.GetFileName(pdfFile), PrintController = new StandardPrintController() };
document.PrinterSettings.PrinterName = printer;
if (!document.PrinterSettings.IsValid)
{
    Console.Error.WriteLine($"clprint: no printer {printer}");
    return 1;
}

document.DefaultPageSettings.Landscape = "landscape".Equals(Value("/orientation:"), StringComparison.OrdinalIgnoreCase);

var page = 0;
document.PrintPage += (_, e) =>
{
    using var image = pdf.Render(page, Dpi, Dpi, PdfRenderFlags.CorrectFromDpi);
    var paper = e.PageBounds;
    if (image.Width > image.Height != paper.Width > paper.Height)
    {
        image.RotateFlip(RotateFlipType.Rotate90FlipNone);
    }

    var scale = Math.Min((float)paper.Width / image.Width, (float)paper.Height / image.Height);
    var width = image.Width * scale;
    var height = image.Height * scale;

    // The drawing origin is the corner of the printable area, so the hard margins are taken off to
    // place the page on the paper.
    e.Graphics.DrawImage(image, (paper.Width - width) / 2 - e.PageSettings.HardMarginX, (paper.Height - height) / 2 - e.PageSettings.HardMarginY, width, height);

    page++;
    e.HasMorePages = page < pdf.PageCount;
};

try
{
    document.Print();
}
catch (Exception exception)
{
    Console.Error.WriteLine($"clprint: {exception.Message}");
    return 1;
}

return 0;
