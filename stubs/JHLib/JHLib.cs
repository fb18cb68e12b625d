// Stand-in for the JHLib UI helper library, which is not served here. It holds only the two
// extension methods that the virtual keypad (BradaLin) calls, written from that caller:
// TextBox.InsertText types text at the caret, and Window.AlignToParent places a window beside
// its owner.

using System.Windows;
using System.Windows.Controls;

namespace JHLib
{
    public static class TextBoxExtensions
    {
        /// <summary>
        /// Inserts the text at the caret, replacing the selection, and leaves the caret after it.
        /// </summary>
        public static void InsertText(this TextBox textBox, string text)
        {
            int start = textBox.SelectionStart;
            textBox.SelectedText = text;
            textBox.Select(start + text.Length, 0);
        }
    }

    public static class WindowExtensions
    {
        /// <summary>
        /// Puts the window beside the right edge of its owner, top edges level. With keepInWorkArea
        /// the window is moved back inside the screen's work area where it would stick out.
        /// </summary>
        public static void AlignToParent(this Window window, bool keepInWorkArea)
        {
            Window owner = window.Owner;
            if (owner == null)
            {
                return;
            }
            double left = owner.Left + owner.ActualWidth;
            double top = owner.Top;
            if (keepInWorkArea)
            {
                Rect area = SystemParameters.WorkArea;
                if (left + window.ActualWidth > area.Right)
                {
                    left = Math.Max(area.Left, owner.Left - window.ActualWidth);
                }
                top = Math.Max(area.Top, Math.Min(top, area.Bottom - window.ActualHeight));
            }
            window.Left = left;
            window.Top = top;
        }
    }
}
