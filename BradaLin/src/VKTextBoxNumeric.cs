/*
 * A text box for numbers that flags itself for the numeric keypad and offers a header text and
 * three key-availability flags as dependency properties. Its navigation members find neighbours by
 * walking the visual tree of the containing window on every call. The walk collects the numeric
 * boxes that are visible, enabled and writable, in tree order, and steps from this box's index.
 * Nothing is cached, so the neighbours reflect the window's state at the moment of the call.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BradaLin
{
    /// <summary>
    /// Text box for numbers: the numeric keypad opens when it gets the focus. The header text and
    /// the key flags are copied to the keypad; Next and Previous on the keypad move to the
    /// neighbouring numeric boxes of the same window.
    /// </summary>
    public class VKTextBoxNumeric : TextBox, IVKNavigation
    {
        public static readonly DependencyProperty KeyboardHeaderTextProperty =
            DependencyProperty.Register("KeyboardHeaderText", typeof(string), typeof(VKTextBoxNumeric), new PropertyMetadata(null));

        /// <summary>
        /// Minus and decimal point default to available (true); the colon defaults to unavailable
        /// (false).
        /// </summary>
        public static readonly DependencyProperty IsMinusAvailableProperty =
            DependencyProperty.Register("IsMinusAvailable", typeof(bool), typeof(VKTextBoxNumeric), new PropertyMetadata(true));

        public static readonly DependencyProperty IsDecimalPointAvailableProperty =
            DependencyProperty.Register("IsDecimalPointAvailable", typeof(bool), typeof(VKTextBoxNumeric), new PropertyMetadata(true));

        public static readonly DependencyProperty IsColonAvailableProperty =
            DependencyProperty.Register("IsColonAvailable", typeof(bool), typeof(VKTextBoxNumeric), new PropertyMetadata(false));

        //--------------------------------------------------
        public VKTextBoxNumeric()
        {
            // Setting the flag in the constructor means every instance carries it without any
            // markup.
            VirtualKeyboardBsNumeric.SetHasVirtualKeyboard(this, true);
        }

        public string KeyboardHeaderText
        {
            get { return (string)GetValue(KeyboardHeaderTextProperty); }
            set { SetValue(KeyboardHeaderTextProperty, value); }
        }

        public bool IsMinusAvailable
        {
            get { return (bool)GetValue(IsMinusAvailableProperty); }
            set { SetValue(IsMinusAvailableProperty, value); }
        }

        public bool IsDecimalPointAvailable
        {
            get { return (bool)GetValue(IsDecimalPointAvailableProperty); }
            set { SetValue(IsDecimalPointAvailableProperty, value); }
        }

        public bool IsColonAvailable
        {
            get { return (bool)GetValue(IsColonAvailableProperty); }
            set { SetValue(IsColonAvailableProperty, value); }
        }

        #region "IVKNavigation"
        //--------------------------------------------------
        public object NextElement
        {
            // This is recomputed on every read and is null for the last box, or when the box is
            // not in a window.
            get { return GetNeighbour(1); }
        }

        public object PreviousElement
        {
            get { return GetNeighbour(-1); }
        }

        public void NavigateToNext()
        {
            // At either end GetNeighbour gives null, so nothing happens and the focus stays here.
            GetNeighbour(1)?.Focus();
        }

        public void NavigateToPrevious()
        {
            GetNeighbour(-1)?.Focus();
        }

        //--------------------------------------------------
        // The numeric box that many steps away in the window's tree order, counting only the boxes
        // that can take input; null at either end.
        private VKTextBoxNumeric GetNeighbour(int step)
        {
            Window window = Window.GetWindow(this);
            // A box that is not yet in a window has no neighbours.
            if (window == null)
            {
                return null;
            }
            List<VKTextBoxNumeric> boxes = new List<VKTextBoxNumeric>();
            CollectInputBoxes(window, boxes);
            // IndexOf gives -1 when this box is hidden, disabled or read-only, because the walk
            // leaves it out; such a box then has no neighbours.
            int index = boxes.IndexOf(this);
            if (index < 0)
            {
                return null;
            }
            // With boxes A, B, C and this being B (index 1), step 1 gives 2, which is C. From A,
            // step -1 gives -1, so the result is null.
            index += step;
            return (index >= 0 && index < boxes.Count) ? boxes[index] : null;
        }

        private static void CollectInputBoxes(DependencyObject parent, List<VKTextBoxNumeric> boxes)
        {
            // The walk is depth-first, so a child and everything under it come before that child's
            // later siblings.
            for (int index = 0; index < VisualTreeHelper.GetChildrenCount(parent); index++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, index);
                // The walk does not descend into a numeric box, so numeric boxes nested inside one
                // are never collected.
                if (child is VKTextBoxNumeric box)
                {
                    if (box.IsVisible && box.IsEnabled && !box.IsReadOnly)
                    {
                        boxes.Add(box);
                    }
                }
                else
                {
                    CollectInputBoxes(child, boxes);
                }
            }
        }
        #endregion
    }
}
