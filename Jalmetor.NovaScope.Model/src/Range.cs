/*
 * Mutable numeric interval whose Start and End raise PropertyChanged on every assignment, with an
 * IsUpdating flag that is only stored and announced here.
 */
using System.ComponentModel;

namespace Jalmetor.NovaScope.Model
{
    public class Range
    {
        private double end;
        private bool isUpdating;

        private double start;

        public Range()
            : this(0, 0)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged = (_, _) => { };

        public Range(double start, double end)
        {
            this.start = start;
            this.end = end;
        }

        public bool IsUpdating
        {
            get => isUpdating;
            set
            {
                // The event is raised even when the value is unchanged, and the same holds for
                // Start and End.
                isUpdating = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsUpdating)));
            }
        }


        public double Start
        {
            get => start;
            set
            {
                start = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Start)));
            }
        }


        public double End
        {
            get => end;
            set
            {
                end = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(End)));
            }
        }

        /// <summary>
        /// Width is End minus Start and is negative when End is below Start; for example, Start 5
        /// and End 2 give -3.
        /// </summary>
        public double Width => end - start;
    }
}
