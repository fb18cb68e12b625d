using System.Collections.Generic;
using System.Linq;

namespace Jalmetor.NovaScope.Model.Algorithms
{
    /// <summary>
    /// This poor man's walking average can be used to smooth a list of doubles. 
    /// It is done by adding up a configurable amount of values within a queue and
    /// then averaging over it.
    /// </summary>
    public class WalkingAverage
    {
        /// <summary>
        /// Size -1 means no limit, because the count never equals -1.
        /// </summary>
        private readonly int maximumQueueSize;
        /// <summary>
        /// Creates a new poor man's walking average class.
        /// The walking average calculation size (runningAverageSize) 
        /// defines how many values are included in the average.
        /// </summary>
        /// <param name="size">
        /// runningAverageSize
        /// </param>
        public WalkingAverage(int size)
        {
            this.values = new Queue<double>(size);
            this.maximumQueueSize = size;
        }

        /// <summary>
        /// Creates a new walking average class with infinte queue size.
        /// </summary>
        public WalkingAverage()
        {
            this.values = new Queue<double>();
            this.maximumQueueSize = -1;
        }

        protected double Average
        {
            // Calling this while the queue is empty throws, because Enumerable.Average needs at
            // least one element.
            get { return this.values.Average(); }
        }

        private readonly Queue<double> values;

        /// <summary>
        /// Adds a sample to the queue and calculates the new walking average.
        /// <return>
        /// The average of the values within the queue
        /// </return>
        /// <param name="sample">
        /// The sample who should be included in the new calculated average
        /// </param>
        public double Add(double sample)
        {
            // Once full, the oldest value is removed, so the queue holds the most recent 'size'
            // values. With size 3, adding 1, 2, 3, 4 gives the average of 2, 3, 4, which is 3.
            if (values.Count == maximumQueueSize)
            {
                values.Dequeue();
            }
            values.Enqueue(sample);

            return Average;
        }
    }
}
