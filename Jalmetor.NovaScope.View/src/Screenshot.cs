/*
 * Renders the application's main window into a bitmap at the window's own DPI and saves it as JPEG
 * under the given folder and file name.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Jalmetor.NovaScope.View
{
    /// <summary>
    /// Saves the main window as a JPEG picture. Listeners of <see cref="TakingScreenshotEvent"/>
    /// (the main window's view model) let the screen flash.
    /// </summary>
    public static class Screenshot
    {
        public static event EventHandler TakingScreenshotEvent = (sender, e) => { };

        public static void TakeScreenshot(string path, string filename)
        {
            var window = Application.Current?.MainWindow;
            // A missing main window, or one smaller than one pixel, produces no file.
            if (window == null || window.ActualWidth < 1 || window.ActualHeight < 1)
            {
                return;
            }

            // The event is raised before rendering. Its empty default handler means the call never
            // meets a null delegate.
            TakingScreenshotEvent(null, EventArgs.Empty);

            var dpi = VisualTreeHelper.GetDpi(window);
            // The bitmap size is in physical pixels: a 1000 × 600 window at 150 % scaling gives
            // 1500 × 900 pixels at 144 DPI.
            var bitmap = new RenderTargetBitmap(
                (int)(window.ActualWidth * dpi.DpiScaleX),
                (int)(window.ActualHeight * dpi.DpiScaleY),
                dpi.PixelsPerInchX,
                dpi.PixelsPerInchY,
                PixelFormats.Pbgra32);
            bitmap.Render(window);

            var encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));

            // CreateDirectory creates missing folders, and File.Create replaces an existing file
            // of that name.
            Directory.CreateDirectory(path);
            using var stream = File.Create(Path.Combine(path, filename));
            encoder.Save(stream);
        }
    }
}
