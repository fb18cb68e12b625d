namespace Jalmetor.NovaScope.General
{
    /// <summary>
    /// This enum defines how the measurement hardware device is connected to the PC.
    /// </summary>
    public enum EDeviceInterface
    {
        /// <summary>
        /// (Only for get) The connection interface has not been determined.
        /// </summary>
        Other = 1,

        /// <summary>
        /// (Only for get) The connection controller does not know how the mouse is connected to the PC.
        /// </summary>
        Unknown,

        /// <summary>
        /// (Only for get) The Hardware is connected to a serial port of the computer.
        /// </summary>
        Serial,

        /// <summary>
        /// (Only for get) The Hardware's connection device uses the defacto PS/2 standard.
        /// </summary>
        PS2,

        /// <summary>
        /// (Only for get) The Hardware is connected to an infrared port.
        /// </summary>
        Infrared,

        /// <summary>
        /// (Only for get) The Hardware is connected to the Human Interface Device port of the computer.
        /// </summary>
        HPHIL,

        /// <summary>
        /// (Only for set) The Hardware is connected to the Bus mouse port using a DB-9 connector.
        /// </summary>
        BusMouse,

        /// <summary>
        /// (Only for set) The Hardware is connected to an Apple Desktop Bus port.
        /// </summary>
        ADB,

        /// <summary>
        /// (Only for set) The Hardware is connected to the Bus mouse port using a DB-9 connector.
        /// </summary>
        BusMouseDB9 = 160,

        /// <summary>
        /// (Only for set) The Hardware is connected to the Bus mouse port using a
        /// circular 8-pin DIN connector.
        /// </summary>
        BusMouseMicroDIN,

        /// <summary>
        /// (Only for get) The Hardware is connected to a USB port of the computer.
        /// </summary>
        USB
    }
}
