using Jalmetor.Algorithms.AT.Model;

namespace Jalmetor.Algorithms.AT
{
    /// <summary>
    /// Keeps the beats whose time lies within the window length of the newest beat's time
    /// </summary>
    public sealed class MovingWindow
    {
        private readonly TimeSpan window;
        private readonly Queue<KeyValuePair<TimeSpan, Beat>> beats = new();

        public MovingWindow(TimeSpan window)
        {
            this.window = window;
        }

        /// <summary>
        /// The beats in the window, oldest first
        /// </summary>
        public List<Beat> Values => beats.Select(b => b.Value).ToList();

        public void Add(TimeSpan time, Beat beat)
        {
            beats.Enqueue(new KeyValuePair<TimeSpan, Beat>(time, beat));

            while (beats.Count > 0 && time - beats.Peek().Key > window)
            {
                beats.Dequeue();
            }
        }
    }
}
