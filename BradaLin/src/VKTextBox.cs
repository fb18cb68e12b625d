using System.Windows.Controls;

namespace BradaLin
{
    /// <summary>
    /// Text box for free text. This library has only the numeric keypad, which cannot type free
    /// text, so the field is typed on the real keyboard.
    /// </summary>
    public class VKTextBox : TextBox
    {
    }
}
