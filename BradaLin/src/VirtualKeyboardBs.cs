using System.Globalization;

namespace BradaLin
{
    /// <summary>
    /// Settings shared by the virtual keyboards. The culture is handed on to the numeric keypad,
    /// the keyboard of this library.
    /// </summary>
    public static class VirtualKeyboardBs
    {
        //--------------------------------------------------
        public static CultureInfo Culture
        {
            get { return VirtualKeyboardBsNumeric.Culture; }
            set { VirtualKeyboardBsNumeric.Culture = value; }
        }
    }
}
