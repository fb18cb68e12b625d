/*
 * Merges several export signals into one timeline. SetNextSignal chooses, among the signals not
 * yet Done, the one whose current sample has the lowest timestamp, and stores it in Signal for the
 * caller to read and advance. HasNext and Done combine the per-signal flags and skip null entries,
 * and Reset rewinds every signal and clears the choice.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Jalmetor.NovaScope.Model
{
    internal class ExportSignalList
    {
        public ExportSignalList()
        {
            SignalList = new List<ExportSignal?>();
            Reset();
        }

        /// <summary>
        /// Last processed signal
        /// </summary>
        public ExportSignal? Signal { get; private set; }

        public List<ExportSignal?> SignalList { get; }

        /// <summary>
        /// True if at least one signal has more samples to process
        /// </summary>
        public bool HasNext
        {
            get
            {
                bool nextSample = false;
                foreach (ExportSignal? signal in SignalList)
                {
                    if (signal != null)
                    {
                        nextSample = nextSample || signal.HasNext;
                    }
                }

                return nextSample;
            }
        }

        /// <summary>
        /// True if all samples of all signals are processed
        /// </summary>
        public bool Done
        {
            get
            {
                // Starting from true means an empty list, or one holding only nulls, counts as
                // Done.
                bool done = true;
                foreach (ExportSignal? signal in SignalList)
                {
                    if (signal != null)
                    {
                        done = done && signal.Done;
                    }
                }

                return done;
            }
        }

        public void SetNextSignal()
        {
            // With a single entry, element 0 is chosen once and kept, with no timestamp
            // comparison.
            if (SignalList.Count == 1)
            {
                Signal ??= SignalList[0];
                return;
            }

            // First time or the last sample of all signals was done
            if (Signal == null)
            {
                // This scan stops at the first non-null signal that is not Done. If there is none,
                // or the list is empty, the index runs past the end and throws, so callers must
                // check HasNext or Done first.
                int i = 0;
                while (SignalList[i] == null || (SignalList[i]?.Done ?? false))
                {
                    i++;
                }

                Signal = SignalList[i];
            }

            // Find the signal with the sample with the lowest timestamp
            foreach (ExportSignal? signal in SignalList)
            {
                if (signal != null)
                {
                    if (!signal.Done)
                    {
                        // A signal already chosen in an earlier call that is now Done reports 0.0,
                        // so it is swapped for the first live signal, and lower timestamps then
                        // win. For example, A at 0.5 and B at 0.2 picks B, and on a tie the
                        // earlier choice stays.
                        if ((signal.TimeStamp < Signal?.TimeStamp) ||
                            (Signal?.TimeStamp == 0.0))
                        {
                            Signal = signal;
                        }
                    }
                }
            }
        }

        public void Reset()
        {
            Signal = null;

            foreach (ExportSignal? signal in SignalList)
            {
                signal?.Reset();
            }
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture,
            "ExportSignalList: currentsignal: {0}", Signal?.ToString());
    }
}
