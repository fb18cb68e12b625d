/*
 * Exposes an icon image, the icon's width and height, a caption text and a caption brush as
 * dependency properties, so that XAML can bind or style them. Each property is registered with its
 * own static change callback. That callback casts the new value and writes it onto the named icon
 * or caption element created by InitializeComponent. The CLR wrappers only read and write through
 * the dependency property system and add no logic of their own, except the Caption getter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Jalmetor.NovaScope.View
{
    public partial class WindowBackground : UserControl
    {
        public WindowBackground()
        {
            // The change callbacks write to the icon and caption fields that this call assigns.
            InitializeComponent();
        }

        /// <summary>
        /// Each property change is copied straight onto the named icon or caption element by its
        /// callback. The callbacks fire only on a change, so the XAML has to supply its own
        /// starting values.
        /// </summary>
        public static readonly DependencyProperty IconSourceProperty = DependencyProperty.Register(
            nameof(IconSource),
            typeof(ImageSource),
            typeof(WindowBackground),
            new FrameworkPropertyMetadata(new BitmapImage(), OnIconSourcePropertyChanged)
        );

        public ImageSource IconSource
        {
            get => (ImageSource)GetValue(IconSourceProperty);
            set => SetValue(IconSourceProperty, value);
        }

        /// <summary>
        /// Width and height each default to 40 and are copied to the icon separately, so setting
        /// only one of them leaves the other dimension as the XAML set it.
        /// </summary>
        public static readonly DependencyProperty IconWidthProperty = DependencyProperty.Register(
            nameof(IconWidth),
            typeof(double),
            typeof(WindowBackground),
            new FrameworkPropertyMetadata(40d, OnIconWidthPropertyChanged)
        );

        public double IconWidth
        {
            get => (double)GetValue(IconWidthProperty);
            set => SetValue(IconWidthProperty, value);
        }

        public static readonly DependencyProperty IconHeightProperty = DependencyProperty.Register(
            nameof(IconHeight),
            typeof(double),
            typeof(WindowBackground),
            new FrameworkPropertyMetadata(40d, OnIconHeightPropertyChanged)
        );

        public double IconHeight
        {
            get => (double)GetValue(IconHeightProperty);
            set => SetValue(IconHeightProperty, value);
        }

        /// <summary>
        /// The default is an empty string, but the getter still maps a null set from code back to
        /// an empty string.
        /// </summary>
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register(
            "Caption",
            typeof(string),
            typeof(WindowBackground),
            new FrameworkPropertyMetadata(string.Empty, OnCaptionPropertyChanged)
        );

        public string Caption
        {
            get => (string)GetValue(CaptionProperty) ?? string.Empty;
            set => SetValue(CaptionProperty, value);
        }

        /// <summary>
        /// The default brush is created once, in the metadata, and every instance without its own
        /// value shares it as its default.
        /// </summary>
        public static readonly DependencyProperty CaptionForegroundProperty = DependencyProperty.Register(
            "CaptionForeground",
            typeof(Brush),
            typeof(WindowBackground),
            new FrameworkPropertyMetadata(
                new SolidColorBrush(Color.FromArgb(0xFF, 0x84, 0xAE, 0xCE)),
                OnCaptionForegroundPropertyChanged
            )
        );

        public Brush CaptionForeground
        {
            get => (Brush)GetValue(CaptionForegroundProperty);
            set => SetValue(CaptionForegroundProperty, value);
        }

        /// <summary>
        /// The type check keeps the callback a no-op if it is ever raised for another owner type.
        /// </summary>
        private static void OnIconSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is WindowBackground instance)
            {
                // Casting a null value gives null, so clearing IconSource also clears the icon's
                // image.
                instance.icon.Source = (ImageSource)e.NewValue;
            }
        }

        private static void OnIconWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is WindowBackground instance)
            {
                // The value is passed to the icon unchanged, with no range check or coercion here.
                instance.icon.Width = (double)e.NewValue;
            }
        }

        private static void OnIconHeightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is WindowBackground instance)
            {
                instance.icon.Height = (double)e.NewValue;
            }
        }

        private static void OnCaptionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is WindowBackground instance)
            {
                // e.NewValue is written directly, so a null set from code reaches the text element
                // as null, even though the Caption getter reports an empty string.
                instance.caption.Text = (string)e.NewValue;
            }
        }

        private static void OnCaptionForegroundPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is WindowBackground instance)
            {
                // A brush set here replaces the foreground on the caption element itself,
                // overriding any foreground the caption has from its XAML.
                instance.caption.Foreground = (Brush)e.NewValue;
            }
        }
    }
}
