using System.Windows.Controls;
using System.Windows.Media;

namespace BradaLin
{
    /// <summary>
    /// One key of the keyboard: the button that shows it and what it types, as AssignKeys sets
    /// them from the layout's KeyAssignment.
    /// </summary>
    public class KeyViewModel
    {
        private readonly KeyboardViewModel _keyboard;

        //--------------------------------------------------
        public KeyViewModel(KeyboardViewModel keyboard)
        {
            _keyboard = keyboard;
        }

        public Button Button { get; set; }
        public bool IsLetter { get; set; }
        public char UnshiftedCodePoint { get; set; }
        public char ShiftedCodePoint { get; set; }
        /// <summary>
        /// The key face text when it shows both glyphs, else null.
        /// </summary>
        public string Text { get; set; }
        public string UnshiftedToolTip { get; set; }
        public string ShiftedToolTip { get; set; }
        /// <summary>
        /// Null for the default font.
        /// </summary>
        public FontFamily FontFamily { get; set; }

        //--------------------------------------------------
        /// <summary>
        /// The character the key types now: the shifted one under shift lock, and for a letter
        /// also under caps lock (shift and caps lock together give the unshifted letter).
        /// </summary>
        public char CodePoint
        {
            get
            {
                bool isShifted = _keyboard.IsShiftLock;
                if (IsLetter && _keyboard.IsCapsLock)
                {
                    isShifted = !isShifted;
                }
                return isShifted ? ShiftedCodePoint : UnshiftedCodePoint;
            }
        }
    }
}
