/*
 * Holds a queue of Point samples, with X as the timestamp and Y as the value, guarded by a monitor
 * on the queue's SyncRoot that waits at most FactorySettings.LockTimeout. GetNewDataInFromModel
 * fills it from a model signal's LargeList by moving a read index forward from firstSampleIndex,
 * and calculations can fill it through EnqueueSample or EnqueueSamples. TryDequeueSample and
 * DequeueSample drain it, and WriteNewDataOutToModel drains it back into the signal's LargeList. A
 * lock timeout is logged, and then a read acts as if the queue were empty and a write is dropped.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Threading;
using System.Windows;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Model.LargeList;

namespace Jalmetor.NovaScope.Model.Algorithms
{
    public sealed class SafeDataBuffer : IDisposable
    {
        /// <summary>
        /// Source index where reading starts; Clear rewinds the read index to it.
        /// </summary>
        private readonly int firstSampleIndex;
        /// <summary>
        /// Next source index that GetNewDataInFromModel will read; between Clears it only moves
        /// forward.
        /// </summary>
        private int lastSampleIndex;
        public SafeDataBuffer(Signal signal) : this(signal, 0)
        {
        }

        public SafeDataBuffer(Signal signal, DateTime absoluteTime) : this(signal, GetSampleIndex(signal, absoluteTime))
        {
        }

        /// <summary>
        /// Non-generic queue of boxed Points, so every read checks the item's type.
        /// </summary>
        private readonly Queue data = new Queue();

        /// <summary>
        /// The absolute time indicating the time where reading input should start.
        /// </summary>
        public SafeDataBuffer(Signal signal, int firstSampleIndex)
        {
            this.ModelSignal = signal;
            // Stays NaN until the first enqueue and goes back to NaN on Clear.
            this.LastTimestamp = Double.NaN;
            this.firstSampleIndex = firstSampleIndex;
            this.lastSampleIndex = this.firstSampleIndex;
        }

        public int BufferSize
        {
            get { return this.data.Count; }
        }

        public Signal ModelSignal { get; private set; } // Buffer output used as input for a calculation

        public double LastTimestamp { get; private set; }

        public void Dispose()
        {
            this.Clear();
            this.ModelSignal = null;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns false both when the queue is empty and when the lock times out; either way
        /// sample is set to (NaN, NaN).
        /// </summary>
        public bool TryDequeueSample(out Point sample)
        {
            var result = false;
            if (Monitor.TryEnter(this.data.SyncRoot, FactorySettings.LockTimeout))
            {
                try
                {
                    // An item that is not a Point is still removed and is reported as no sample.
                    if (this.data.Count == 0 || (this.data.Dequeue() is not Point point)){
                        sample = new Point(Double.NaN, Double.NaN);
                        return false; // No points in buffer
                    }
                    sample = point;

                    result = true;
                }
                finally
                {
                    Monitor.Exit(this.data.SyncRoot);
                }
            }
            else
            {
                sample = new Point(Double.NaN, Double.NaN);
                Logger.Error(CultureInfo.InvariantCulture, "SafeDataBuffer: TryDequeueSample() failed to obtain lock!");
            }

            return result;
        }

        /// <summary>
        /// Unlike TryDequeueSample, this gives callers no flag: an empty queue, a non-Point item
        /// and a lock timeout all return (NaN, NaN).
        /// </summary>
        public Point DequeueSample()
        {
            var result = new Point(Double.NaN, Double.NaN);
            if (Monitor.TryEnter(this.data.SyncRoot, FactorySettings.LockTimeout))
            {
                try
                {
                    if (this.data.Count == 0)
                        return new Point(Double.NaN, Double.NaN); // No points in buffer
                    if (this.data.Dequeue() is not Point point)
                        return result;
                    result = point;
                }
                finally
                {
                    Monitor.Exit(this.data.SyncRoot);
                }
            }
            else
            {
                Logger.Error(CultureInfo.InvariantCulture, "SafeDataBuffer: DequeueSample() failed to obtain lock!");
            }

            return result;
        }

        /// <summary>
        /// Reads the head's X without removing it; returns NaN when empty, when the head is not a
        /// Point, or on lock timeout.
        /// </summary>
        public double PeekTimeStamp()
        {
            var result = Double.NaN;
            if (Monitor.TryEnter(this.data.SyncRoot, FactorySettings.LockTimeout))
            {
                try
                {
                    if (this.data.Count == 0)
                        return Double.NaN; // No points in buffer
                    if (this.data.Peek() is not Point)
                        return result;
                    result = ((Point)this.data.Peek()).X;
                }
                finally
                {
                    Monitor.Exit(this.data.SyncRoot);
                }
            }
            else
            {
                Logger.Error(CultureInfo.InvariantCulture, "SafeDataBuffer: PeekTimeStamp() failed to obtain lock!");
            }

            return result;
        }

        public void Clear()
        {
            if (Monitor.TryEnter(this.data.SyncRoot, FactorySettings.LockTimeout))
            {
                try
                {
                    this.LastTimestamp = Double.NaN;
                    this.data.Clear();
                }
                finally
                {
                    Monitor.Exit(this.data.SyncRoot);
                }
            }
            else
            {
                Logger.Error(CultureInfo.InvariantCulture, "SafeDataBuffer: Clear() failed to obtain lock!");
            }

            // The read index is rewound outside the lock, even when the queue could not be
            // cleared, so the next fill reads from firstSampleIndex again.
            this.lastSampleIndex = this.firstSampleIndex;
        }

        public void EnqueueSample(Point sampleOut)
        {
            if (Monitor.TryEnter(this.data.SyncRoot, FactorySettings.LockTimeout))
            {
                try
                {
                    this.data.Enqueue(sampleOut);
                    // LastTimestamp follows the newest enqueued sample, not the last one dequeued.
                    this.LastTimestamp = sampleOut.X;
                }
                finally
                {
                    Monitor.Exit(this.data.SyncRoot);
                }
            }
            else
            {
                Logger.Error(CultureInfo.InvariantCulture, "SafeDataBuffer: EnqueueSample() failed to obtain lock!");
            }
        }

        /// <summary>
        /// The whole list goes in under one lock. LastTimestamp ends as the last item's X, and an
        /// empty list leaves it unchanged.
        /// </summary>
        public void EnqueueSamples(System.Collections.Generic.List<Point> samplesOut)
        {
            if (Monitor.TryEnter(this.data.SyncRoot, FactorySettings.LockTimeout))
            {
                try
                {
                    foreach (var sampleOut in samplesOut)
                    {
                        this.data.Enqueue(sampleOut);
                        this.LastTimestamp = sampleOut.X;
                    }
                }
                finally
                {
                    Monitor.Exit(this.data.SyncRoot);
                }
            }
            else
            {
                Logger.Error(CultureInfo.InvariantCulture, "SafeDataBuffer: EnqueueSamples() failed to obtain lock!");
            }
        }

        /// <summary>
        /// Stops at the first failed dequeue and returns true if at least one sample reached the
        /// LargeList.
        /// </summary>
        public bool WriteNewDataOutToModel()
        {
            if (this.ModelSignal == null)
                return false;

            var result = false;
            while (this.TryDequeueSample(out Point sample))
            {
                Point point = sample;
                result = true;
                this.ModelSignal.LargeList.AddSourceSample(point.X, point.Y);
            }

            return result;
        }

        public void GetNewDataInFromModel(int maxNumberOfSamples)
        {
            this.GetNewDataInFromModel(maxNumberOfSamples, 0);
        }

        private void GetNewDataInFromModel(int maxNumberOfSamples, int numberOfSamplesRemain)
        {
            if (this.ModelSignal?.LargeList.XAxis == null)
                return;
            if (numberOfSamplesRemain < 0)
                numberOfSamplesRemain = 0;
            // Reads only indices below both SourceDataCount and LastValidSourceIndex, less
            // numberOfSamplesRemain, and stops once maxNumberOfSamples samples are queued. Samples
            // that are queued but not yet dequeued count toward that limit. Example: index 10,
            // SourceDataCount 50, LastValidSourceIndex 30, empty buffer and a limit of 400 give
            // indices 10 to 29, 20 samples, and the index ends at 30.
            while (this.lastSampleIndex < this.ModelSignal.LargeList.XAxis.SourceDataCount - numberOfSamplesRemain &&
                   this.lastSampleIndex < this.ModelSignal.LargeList.LastValidSourceIndex - numberOfSamplesRemain &&
                   this.BufferSize < maxNumberOfSamples)
            {
                double xValue = this.ModelSignal.LargeList.XAxis.GetSourceValue(this.lastSampleIndex);
                double yValue = (double)this.ModelSignal.LargeList.GetSourceValue(this.lastSampleIndex);
                this.EnqueueSample(new Point(xValue, yValue));
                this.lastSampleIndex++;
            }
        }

        private static int GetSampleIndex(Signal signal, DateTime absoluteTime)
        {
            // Only an X axis of type LargeListSortAbsoluteTime32 is searched; any other axis makes
            // reading start at index 0.
            return (signal.LargeList.XAxis as LargeListSortAbsoluteTime32)?.FindSourceIndex(TimeConverter.DateTimeToAbsoluteTime(absoluteTime), true) ?? 0;
        }
    }
}
