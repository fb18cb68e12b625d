/*
 * Pairs a LargeListContainer with the read-only set of signals stored in it, so they can be
 * flushed together and described by ToString.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using Jalmetor.NovaScope.Model.LargeList;

namespace Jalmetor.NovaScope.Model
{
    public class SignalContainer
    {
        public SignalContainer(LargeListContainer llc, ReadOnlyCollection<Signal> modelSignals)
        {
            LargeListContainer = llc;
            ModelSignals = modelSignals;
        }


        public LargeListContainer LargeListContainer { get; }


        public ReadOnlyCollection<Signal> ModelSignals { get; }


        public override string ToString()
        {
            // Shows the container Id and the signal count, for example "llc: 3; signals: 12".
            return
                string.Format(CultureInfo.InvariantCulture, "llc: {0}; signals: {1}", LargeListContainer.Id, ModelSignals.Count);
        }

        /// <summary>
        /// Each signal's list is flushed first, skipping signals without one, and then the
        /// container's shared X data.
        /// </summary>
        internal void Flush(bool writeToDisk)
        {
            foreach (var signal in ModelSignals)
            {
                signal.LargeList?.Flush(writeToDisk);
            }

            LargeListContainer.XData.Flush(writeToDisk);
        }
    }
}
