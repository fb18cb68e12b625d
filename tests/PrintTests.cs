/*
 * Runs PrintHelper against a TcpListener on a loopback port the system picks. One test copies the
 * whole connection into memory and compares it with the PDF file. The other checks that a missing
 * file, an empty host and a stopped listener give false or null.
 */
using System.Net;
using System.Net.Sockets;
using Jalmetor.NovaScope.View.Print;
using Xunit;

namespace Jalmetor.Tests;

/// <summary>
/// The view's raw network printing (PrintHelper, compiled in from Jalmetor.NovaScope.View) against a printer stand-in
/// on 127.0.0.1 that takes jobs on a free port.
/// </summary>
public sealed class PrintTests : IDisposable
{
    private readonly string pdfFile = Path.Combine(Path.GetTempPath(), "print-" + Guid.NewGuid() + ".pdf");
    private readonly TcpListener printer = new(IPAddress.Loopback, 0);

    public PrintTests()
    {
        printer.Start();
        // The PDF header is followed by 70000 bytes cycling through 0 to 255, so any cut or
        // altered transfer fails the byte comparison.
        File.WriteAllBytes(pdfFile, [.. "%PDF-1.4 report"u8, .. Enumerable.Range(0, 70000).Select(i => (byte)i)]);
    }

    private int Port => ((IPEndPoint)printer.LocalEndpoint).Port;

    public void Dispose()
    {
        printer.Stop();
        File.Delete(pdfFile);
    }

    [Fact]
    public void PrintDataSendsTheWholePdfToThePrinterFoundByName()
    {
        var received = Task.Run(() =>
        {
            using var job = printer.AcceptTcpClient();
            using var stream = job.GetStream();
            // CopyTo returns when PrintHelper closes the connection; the timeout ends a read that
            // would otherwise wait forever.
            stream.ReadTimeout = 5000;
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            return copy.ToArray();
        });

        Assert.True(new PrintHelper(pdfFile, "localhost", Port).PrintData());
        Assert.True(received.Wait(10000));
        Assert.Equal(File.ReadAllBytes(pdfFile), received.Result);
    }

    [Fact]
    public void APrinterThatDoesNotAnswerOrAMissingFileFailsWithoutThrowing()
    {
        Assert.Equal(IPAddress.Loopback, PrintHelper.CheckHostIp("127.0.0.1", Port));
        Assert.False(new PrintHelper(pdfFile + ".missing", "127.0.0.1", Port).PrintData());
        // An empty host name yields null rather than an address.
        Assert.Null(PrintHelper.CheckHostIp("", Port));

        // With the listener stopped, the port check and a print attempt must both return false.
        printer.Stop();
        Assert.False(PrintHelper.CheckHostIpAndPortNumber("127.0.0.1", Port));
        Assert.False(new PrintHelper(pdfFile, "127.0.0.1", Port).PrintData());
    }
}
