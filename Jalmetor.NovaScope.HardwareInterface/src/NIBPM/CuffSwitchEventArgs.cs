namespace Jalmetor.NovaScope.HardwareInterface.NIBPM
{
    using System;
    using Jalmetor.NovaScope.General.Enums;

    /// <summary>
    /// contains the current cuff switch state and the not precessed current cuff for which the switch is executed
    /// </summary>
    [Serializable]
    public class CuffSwitchEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CuffSwitchEventArgs"/> class.
        /// </summary>
        /// <param name="cuff">Thhe cuff for which the switch event take place.</param>
        public CuffSwitchEventArgs(ECuff cuff)
        {
            // This is the cuff for which the switch is executed, as given by the raiser. Handlers
            // may overwrite it because the setter is public.
            this.CurrentCuff = cuff;
        }

        /// <summary>
        /// Gets or sets the current cuff
        /// </summary>
        public ECuff CurrentCuff { get; set; }
    }
}
