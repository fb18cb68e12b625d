/*
 * User control that displays a caption. Caption is a dependency property that defaults to an empty
 * string. Its change callback copies each new value into the named caption text element.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalmetor.NovaScope.View.Print
{
    public partial class WindowBackground : UserControl
    {
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register
            (
                "Caption",
                typeof(string),
                typeof(WindowBackground),
                new FrameworkPropertyMetadata(string.Empty, OnCaptionPropertyChanged)
            );

        public WindowBackground()
        {
            InitializeComponent();
        }

        public string Caption
        {
            // A null stored value is read back as an empty string.
            get => (string)GetValue(CaptionProperty) ?? string.Empty;
            set => SetValue(CaptionProperty, value);
        }

        private static void OnCaptionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is WindowBackground windowBackground)
            {
                // Takes the value directly from the change arguments, so a null set here passes
                // null to the text.
                windowBackground.caption.Text = (string)e.NewValue;
            }
        }
    }
}
