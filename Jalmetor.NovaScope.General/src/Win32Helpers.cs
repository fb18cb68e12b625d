using System.Runtime.InteropServices;

namespace Jalmetor.NovaScope.Win32Helpers;

/// <summary>
/// Calls into Windows for the monitor and printer settings that .NET does not reach.
/// Each returns 0 on success, otherwise a Windows error code.
/// </summary>
public static class Win32Helpers
{
    private const int HorzSize = 4;
    private const int VertSize = 6;
    private const int PrinterInfoUserDevMode = 9;

    /// <summary>
    /// The physical size of the primary monitor in millimetres.
    /// </summary>
    public static int GetMonitorSizeInMm(out int widthMm, out int heightMm)
    {
        widthMm = 0;
        heightMm = 0;
        var screen = GetDC(IntPtr.Zero);
        if (screen == IntPtr.Zero)
        {
            return Marshal.GetLastWin32Error();
        }

        try
        {
            widthMm = GetDeviceCaps(screen, HorzSize);
            heightMm = GetDeviceCaps(screen, VertSize);
            return widthMm > 0 && heightMm > 0 ? 0 : -1;
        }
        finally
        {
            _ = ReleaseDC(IntPtr.Zero, screen);
        }
    }

    /// <summary>
    /// Makes the DEVMODE the user's printing preferences of the printer.
    /// </summary>
    public static int SetPrinterPreferences(string printerName, IntPtr devMode)
    {
        if (!OpenPrinter(printerName, out IntPtr printer, IntPtr.Zero))
        {
            return Marshal.GetLastWin32Error();
        }

        try
        {
            // PRINTER_INFO_9 holds only the pointer to the DEVMODE.
            return SetPrinter(printer, PrinterInfoUserDevMode, ref devMode, 0) ? 0 : Marshal.GetLastWin32Error();
        }
        finally
        {
            _ = ClosePrinter(printer);
        }
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern IntPtr GetDC(IntPtr window);

    [DllImport("user32.dll")]
    private static extern int ReleaseDC(IntPtr window, IntPtr deviceContext);

    [DllImport("gdi32.dll")]
    private static extern int GetDeviceCaps(IntPtr deviceContext, int index);

    [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool OpenPrinter(string printerName, out IntPtr printer, IntPtr defaults);

    [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool SetPrinter(IntPtr printer, int level, ref IntPtr printerInfo, int command);

    [DllImport("winspool.drv", SetLastError = true)]
    private static extern bool ClosePrinter(IntPtr printer);
}
