using System;
using System.Windows;
using System.Windows.Input;

using Jalmetor.NovaScope.ViewModel;

namespace Jalmetor.NovaScope.View
{
    /// <summary>
    /// The main window: shows the active page and hands the function keys to the page's view
    /// model, which the view manager subscribes to <see cref="FunctionKeyPressed"/>.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        public static event EventHandler<FunctionKeyEventArgs>? FunctionKeyPressed;

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // F10 arrives as a system key.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (key >= Key.F1 && key <= Key.F24)
            {
                FunctionKeyPressed?.Invoke(
                    this,
                    new FunctionKeyEventArgs((System.Windows.Forms.Keys)KeyInterop.VirtualKeyFromKey(key)));
            }
        }
    }
}
