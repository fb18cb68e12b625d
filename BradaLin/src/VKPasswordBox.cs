using System.Windows.Controls;

namespace BradaLin
{
    /// <summary>
    /// Password box that a keyboard can write to. PasswordBox is sealed, so this control holds one
    /// and passes its password on; a keyboard hands it the whole edited password when it closes.
    /// </summary>
    public class VKPasswordBox : UserControl, IInjectableControl
    {
        private readonly PasswordBox _passwordBox = new PasswordBox();

        //--------------------------------------------------
        public VKPasswordBox()
        {
            Content = _passwordBox;
        }

        public string Password
        {
            get { return _passwordBox.Password; }
            set { _passwordBox.Password = value; }
        }

        #region "IInjectableControl"
        //--------------------------------------------------
        public string Text
        {
            get { return Password; }
        }

        /// <summary>
        /// A PasswordBox does not tell its caret, so the end of the password is given.
        /// </summary>
        public int GetCurrentCaretPosition()
        {
            return Password.Length;
        }

        /// <summary>
        /// The keyboard hands over the whole password, edited from Text, so it replaces the old one.
        /// </summary>
        public void InsertText(string text)
        {
            Password = text;
        }
        #endregion
    }
}
