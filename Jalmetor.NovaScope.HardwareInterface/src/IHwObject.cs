namespace Jalmetor.NovaScope.HardwareInterface
{
    /// <summary>
    /// Interface representing an object used by the HwFramework.
    /// </summary>
    public interface IHwObject
    {
        /// <summary>
        /// Gets object type identifier.
        /// This is needed when serialization to a binary form is required since other types can have the same object size.
        /// </summary>
        int ObjectTypeId { get; }

        /// <summary>
        /// Gets size in bytes of the object (used for serialization).
        /// </summary>
        int ObjectSize { get; }

        /// <summary>
        /// convert this object to raw data.
        /// </summary>
        /// <returns>raw data</returns>
        byte[] ConvertToDiskValue();
    }
}
