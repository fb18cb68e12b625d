/*
 * Keeps a bounded, time-stamped history in two parallel lists and drops the oldest entries when
 * MaxLength is reached. Lookups by time return a fixed number of values just before or after a
 * timestamp, or the timestamp nearest to one. These lookups treat Timestamps as ascending, which
 * holds while entries are added in time order.
 */
using System;
using System.Collections.Generic;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.Model.CRT
{
    public class ResultData<T>
    {
        public const int MaxLength = 1000;

        public ResultData()
        {
            Timestamps = new List<double>();
            Values = new List<T>();
        }

        public List<double> Timestamps { get; }
        public List<T> Values { get; }

        public void Add(double timestamp, T value)
        {
            if (Timestamps.Count >= MaxLength)
            {
                Timestamps.RemoveAt(0);
                Values.RemoveAt(0);
            }

            Timestamps.Add(timestamp);
            Values.Add(value);
        }

        public void AddRange(ResultData<T> data)
        {
            int numberOfValuesToAdd = data.Timestamps.Count;
            // Removes as many front entries as are being added, capped at the existing count: 900
            // existing plus 200 new removes 200, which leaves 900.
            if (Timestamps.Count + numberOfValuesToAdd >= MaxLength)
            {
                int numberOfValuesToRemove = Math.Min(numberOfValuesToAdd, Timestamps.Count);
                Timestamps.RemoveRange(0, numberOfValuesToRemove);
                Values.RemoveRange(0, numberOfValuesToRemove);
            }

            Timestamps.AddRange(data.Timestamps);
            Values.AddRange(data.Values);
        }

        public List<T> GetValuesBeforeTimestamp(double timestamp, int nrOfValues)
        {
            if (Timestamps.Count == 0)
            {
                Logger.Info("GetValuesBeforeTimestamp: no values to return");
                return new List<T>();
            }

            // Returns the nrOfValues values ending at the last timestamp strictly before the
            // argument. With timestamps 10, 20, 30, 40, timestamp 35 and 2 values, lastIndex is 2
            // and the values at 20 and 30 are returned.
            int lastIndex = Timestamps.FindLastIndex(ts => ts < timestamp);

            // Fewer earlier values than requested gives an empty list, never a partial one.
            if (lastIndex < 0 || lastIndex - nrOfValues + 1 < 0)
            {
                Logger.Info("GetValuesBeforeTimestamp: not enough values to return");
                return new List<T>();
            }

            return Values.GetRange(lastIndex - nrOfValues + 1, nrOfValues);
        }

        public List<T> GetValuesAfterTimestamp(double timestamp, int nrOfValues)
        {
            if (Timestamps.Count == 0)
            {
                Logger.Info("GetValuesAfterTimestamp: no values to return");
                return new List<T>();
            }

            int firstIndex = Timestamps.FindIndex(ts => ts > timestamp);

            // With the same timestamps, 35 and 2 values start at index 3 and would run past the
            // end, so the list is empty.
            if (firstIndex < 0 || firstIndex + nrOfValues > Timestamps.Count)
            {
                Logger.Info("GetValuesAfterTimestamp: not enough values to return");
                return new List<T>();
            }

            return Values.GetRange(firstIndex, nrOfValues);
        }

        public double GetClosestTimeStamp(double timestamp, int sampleOffset)
        {
            // sampleOffset steps away from the nearest sample, e.g. -1 for the one before it. The
            // result is NaN when the step leaves the list or the list is empty.
            int closestIndex = GetClosestSampleIndex(timestamp) + sampleOffset;

            if (closestIndex >= 0 && closestIndex < Timestamps.Count)
            {
                return Timestamps[closestIndex];
            }

            return double.NaN;
        }

        public void Clear()
        {
            Values.Clear();
            Timestamps.Clear();
        }

        private int GetClosestSampleIndex(double timestamp)
        {
            int index = -1; // closest sample in list
            if (Timestamps.Count > 0)
            {
                if (timestamp <= Timestamps[0])
                {
                    index = 0;
                }
                else if (timestamp >= Timestamps[Timestamps.Count - 1])
                {
                    index = Timestamps.Count - 1;
                }
                else
                {
                    // Compares the first timestamp at or above the target with the one before it,
                    // and a tie keeps the later one. With 10, 20, 30, target 14 gives index 0 and
                    // target 15 gives index 1.
                    index = Timestamps.FindIndex(ts => ts >= timestamp);
                    double dist1 = Math.Abs(Timestamps[index - 1] - timestamp);
                    double dist2 = Math.Abs(Timestamps[index] - timestamp);
                    if (dist1 < dist2)
                    {
                        --index;
                    }
                }
            }

            return index;
        }
    }
}
