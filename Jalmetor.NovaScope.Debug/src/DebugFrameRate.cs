/*
 * Measures drawing time and frame rate between paired StartDraw and EndDraw calls, and keeps a
 * sliding window of per-frame draw times for MinTime and MaxTime. The first StartDraw after a
 * frame closes claims the frame for its object. Draws by other objects add to the frame's
 * cumulative time, but only the claiming object's EndDraw completes the frame. All three methods
 * carry Conditional("DEBUG"), so calls to them are removed from builds that lack that symbol.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Jalmetor.NovaScope.Debug
{
    public class DebugFrameRate
    {
        public delegate void NewSetPointHandler(int frameRate);
        public event NewSetPointHandler NewSetPoint = _ => { };

        private readonly List<double> drawTimes = new List<double>();

        // Sample counter.
        private int count = 0;

        private readonly Stopwatch timeMeasureDraw = new Stopwatch();

        // Frame rate calculation.
        private readonly Stopwatch timeMeasureFrameRate = new Stopwatch();

        private int setPointHz = 30;

        // Accumulates draw time over multiple StartDraw/EndDraw calls.
        private double cumulativeDrawTimeSec;

        private object? frameRateObjectId;

        public DebugFrameRate()
        {
            this.DrawTimeSec = 0;
            this.MeasuredHz = 30;
        }

        public double MaxTime { get; private set; }

        public double MinTime { get; private set; }

        public double MeasuredHz { get; private set; }

        public int SetPointHz
        {
            get
            {
                return this.setPointHz;
            }

            set
            {
                this.setPointHz = value;
                this.NewSetPoint(this.setPointHz);
            }
        }

        public double DrawTimeSec { get; private set; }

        [Conditional("DEBUG")]
        public void Reset()
        {
            this.frameRateObjectId = null;
            this.DrawTimeSec = 0;
            this.cumulativeDrawTimeSec = 0;
        }

        [Conditional("DEBUG")]
        public void StartDraw(object frameRateObjectId)
        {
            if (this.frameRateObjectId == null)
            {
                this.frameRateObjectId = frameRateObjectId;
            }

            this.timeMeasureDraw.Restart();
        }

        [Conditional("DEBUG")]
        public void EndDraw(object frameRateObjectId)
        {
            this.cumulativeDrawTimeSec += this.timeMeasureDraw.Elapsed.TotalSeconds;
            if (this.frameRateObjectId != null && this.frameRateObjectId == frameRateObjectId)
            {
                this.frameRateObjectId = null;
                // count starts at 0, so the first frame and every SetPointHz-th frame after it
                // refresh MeasuredHz and DrawTimeSec; with 30, frames 0, 30 and 60 do. MeasuredHz
                // comes from the interval of a single frame, so 25 ms gives 1000 / 25 = 40 Hz.
                if (this.count++ % this.setPointHz == 0)
                {
                    this.MeasuredHz = 1000.0 / this.timeMeasureFrameRate.ElapsedMilliseconds;
                    this.DrawTimeSec = this.cumulativeDrawTimeSec;
                }

                // Trims the window to about one second of frames. At 40 Hz it keeps 40 older
                // entries and then adds one, so it holds up to 41.
                while (this.drawTimes.Count > this.MeasuredHz)
                {
                    this.drawTimes.RemoveAt(0);
                }

                this.drawTimes.Add(this.cumulativeDrawTimeSec);
                this.MaxTime = this.drawTimes.Max();
                this.MinTime = this.drawTimes.Min();
                this.timeMeasureFrameRate.Restart();
                this.cumulativeDrawTimeSec = 0;
            }
        }
    }
}
