namespace Jalmetor.NovaScope.HardwareInterface
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// Interface representing a stream of signals, in and out.
    /// </summary>
    public interface IHwStreamSignals
    {
        /// <summary>
        /// Gets the name of the data stream.
        /// </summary>
        /// <value>
        /// The name of the data stream.
        /// </value>
        string Name { get; }

        /// <summary>
        /// Gets a collection of all the signals in this data stream.
        /// </summary>
        /// <value>
        /// A collection of all the signals
        /// </value>
        ReadOnlyCollection<IHwSignal> Signals { get; }
    }
}
