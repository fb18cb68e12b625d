using System;
using System.Windows.Forms;

namespace Jalmetor.NovaScope.ViewModel
{
    /// <summary>Provides the arguments for a function key event</summary>
    public class FunctionKeyEventArgs : EventArgs
    {
        /// <summary>Initializes a new instance of the <see cref="FunctionKeyEventArgs"/> class</summary>
        /// <param name="key">The function key pressed</param>
        public FunctionKeyEventArgs(Keys key)
        {
            // Holds whichever key the caller passes in; this class does not check that it is a
            // function key.
            this.Key = key;
        }

        /// <summary>Gets the function key pressed by the user</summary>
        public Keys Key { get; private set; }
    }
}
