/*
 * Password-recovery dialog that shows a QR code built from the base password of the given login
 * type. The constructor asks the LoginManager for that password, appends it to a URL and encodes
 * the URL as a QR code with a logo in the centre. BitmapToImageSource then turns the
 * System.Drawing result into a WPF BitmapImage for the Image control. OK logs the action and
 * closes the dialog with a true result.
 */
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.ViewModel;
using QRCoder;
using Image = System.Drawing.Image;
using Jalmetor.NovaScope.Model;

namespace Jalmetor.NovaScope.View.Dialogs;

public partial class LoginPasswordForgotDialog
{
    
    private readonly IViewManager viewManager;
    /// <summary>
    /// Manifest resource name, read from the ViewModel assembly via typeof(ViewModelBase).
    /// </summary>
    private readonly string fmsLogoPath = "Jalmetor.NovaScope.ViewModel.Resources.LogoFMS.png";

    public LoginPasswordForgotDialog(ViewModelManager viewModelManager, IViewManager viewManager, ELoginUserType loginType)
    {
        this.viewManager = viewManager;
        var loginManager = viewModelManager.LoginManager;

        InitializeComponent();

        var imgStream = typeof(ViewModelBase).Assembly.GetManifestResourceStream(fmsLogoPath);
        // If the resource is missing, a blank 200×120 bitmap is used as the icon instead, so QR
        // generation still gets an image.
        var bitmap = imgStream == null ? new System.Drawing.Bitmap(200, 120) : new System.Drawing.Bitmap(imgStream);

        var password = loginManager.GetBasePassword(loginType);

        // The QR payload is this URL with the base password appended as the query value.
        var url = "https://dencode.com/en/hash?v=" + password;
        var qrGenerator = new QRCodeGenerator();
        // ECC level Q lets the code stay readable with part of its area covered by the centre
        // logo.
        var qrCodeData = qrGenerator.CreateQrCode(url, QRCodeGenerator.ECCLevel.Q);
        var qrCode = new QRCode(qrCodeData);
        // 20 pixels per module; modules are drawn in light grey (199) on a dark grey (56)
        // background, with the logo sized to 15 percent.
        var qrCodeImage = qrCode.GetGraphic(20, System.Drawing.Color.FromArgb(255, 199, 199, 199), System.Drawing.Color.FromArgb(255, 56, 56, 56), bitmap, iconSizePercent: 15);
        TheQrCodeImage.Source = BitmapToImageSource(qrCodeImage);
    }

    private void OkButton_OnClick(object sender, RoutedEventArgs e)
    {
        Logger.Info("User close password forgot window");
        viewManager.CloseDialog(true);
    }

    private static BitmapImage BitmapToImageSource(Image bitmap)
    {
        using var memory = new MemoryStream();
        bitmap.Save(memory, ImageFormat.Bmp);
        memory.Position = 0;
        var bitmapImage = new BitmapImage();
        bitmapImage.BeginInit();
        bitmapImage.StreamSource = memory;
        // OnLoad decodes the whole image during EndInit, so the BitmapImage stays usable after the
        // using block disposes the stream.
        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
        bitmapImage.EndInit();

        return bitmapImage;
    }
}
