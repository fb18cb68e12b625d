using System.Globalization;

namespace Jalmetor.NovaScope.HardwareInterface.ExpansionBoard
{
    /// <summary>
    /// Class representing the systeminfo.
    /// </summary>
    public class SystemInfo
    {
        /// <summary>
        /// Maximum size of serial number field for SN8 command, including terminating zero.
        /// </summary>
        public const int SerialNumberSize = 16;

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemInfo"/> class.
        /// </summary>
        /// <param name="message">Raw SN8 message.</param>
        public SystemInfo(byte[] message)
        : this(false)
        {
            // The chained constructor first sets the non-stub defaults, and Parse then overwrites
            // what the message supplies.
            this.Parse(message);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemInfo"/> class.
        /// </summary>
        /// <param name="isStub">True if this represents a system info object when not connected to hardware.</param>
        public SystemInfo(bool isStub)
        {
            if (isStub)
            {
                this.IsStub = true;
                this.FirmwareVersion = "<stub>";
                this.InterfaceVersion = EmbeddedVersion.None;
                this.IsBootLoader = false;
                // These are fixed placeholder values, because no SN8 message is available without
                // hardware.
                this.ReferenceNumber = new ReferenceNumber("S01", 507);
                this.SerialNumber = "<serial nr>";
            }
            else
            {
                this.IsStub = false;
                this.FirmwareVersion = string.Empty;
                this.InterfaceVersion = EmbeddedVersion.None;
                this.IsBootLoader = false;
                this.ReferenceNumber = default;
                this.SerialNumber = string.Empty;
            }
        }

        /// <summary>
        /// Gets firmware version.
        /// </summary>
        public string FirmwareVersion { get; private set; }

        /// <summary>
        /// Gets interface version.
        /// </summary>
        public EmbeddedVersion InterfaceVersion { get; private set; }

        /// <summary>
        /// Gets reference number.
        /// </summary>
        public ReferenceNumber ReferenceNumber { get; private set; }

        /// <summary>
        /// Gets serial number.
        /// </summary>
        public string SerialNumber { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the board is currently running the BootLoader.
        /// </summary>
        public bool IsBootLoader { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this represents a system info object when not connected to hardware,
        /// since the SN8 command can not be issued in stub mode.
        /// </summary>
        public bool IsStub { get; }

        /// <inheritdoc/>
        public override bool Equals(object? obj)
        {
            if (obj is not SystemInfo info)
            {
                return false;
            }

            // IsStub and IsBootLoader are not compared.
            return this.FirmwareVersion == info.FirmwareVersion &&
                this.InterfaceVersion == info.InterfaceVersion &&
                this.ReferenceNumber == info.ReferenceNumber &&
                this.SerialNumber == info.SerialNumber;
        }

        /// <inheritdoc/>
        public override int GetHashCode() => this.ToString().GetHashCode();

        /// <inheritdoc/>
        public override string ToString()
        {
            if (!this.IsStub)
            {
                return string.Format(CultureInfo.InvariantCulture, "fw: {0}, itf: {1}, ref: {2}, sn: '{3}' (active: {4})", this.FirmwareVersion, this.InterfaceVersion, this.ReferenceNumber, this.SerialNumber, this.IsBootLoader ? "bootloader" : "firmware");
            }

            // Every stub formats as "Stub", so all stubs share a hash code.
            return "Stub";
        }

        private void Parse(byte[] msg)
        {
            // Messages shorter than 3 bytes keep InterfaceVersion as None.
            if (msg.Length >= 3)
            {
                this.InterfaceVersion = new EmbeddedVersion
                {
                    Major = msg[0],
                    Minor = msg[1],
                    Revision = msg[2]
                };
            }

            if (msg.Length > 3)
            {
                // Each byte maps directly to one char. Any terminating zero bytes stay in
                // FirmwareVersion.
                char[] ascii = new char[msg.Length - 3];
                int pos = 0;
                for (int i = 3; i < msg.Length; i++)
                {
                    ascii[pos] = (char)msg[i];
                    pos++;
                }

                this.FirmwareVersion = new string(ascii);
            }

            // The reference number and serial number are not read from the message. They are
            // always reset to these values.
            this.ReferenceNumber = default;
            this.SerialNumber = "serial number";
            this.IsBootLoader = false;
        }
    }
}
