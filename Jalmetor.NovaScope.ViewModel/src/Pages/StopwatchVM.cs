namespace Jalmetor.NovaScope.ViewModel.Pages
{
    using System.Diagnostics;
    using System.Globalization;

    /// <summary>
    /// The viewmodel for the stopwatch.
    /// </summary>
    public class StopwatchVM : ViewModelBase
    {
        private readonly Stopwatch stopwatch = new Stopwatch();

        /// <summary>
        /// Initializes a new instance of the <see cref="StopwatchVM"/> class.
        /// </summary>
        /// <param name="viewManager">The view manager.</param>
        public StopwatchVM(IViewManager viewManager)
            : base(string.Empty, viewManager)
        {
        }

        /// <summary>
        /// Gets the elapsed time as text.
        /// </summary>
        public string Text
        {
            get
            {
                // The elapsed time is added to the zero DateTime so it can be formatted. HH wraps
                // after 24 hours, so 25 hours displays as "01:00:00".
                System.DateTime dateTime = new System.DateTime();
                dateTime = dateTime.Add(this.stopwatch.Elapsed);

                return dateTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the stopwatch is running.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return this.stopwatch.IsRunning;
            }

            set
            {
                if (value)
                {
                    this.stopwatch.Start();
                }
                else
                {
                    this.stopwatch.Stop();
                }

                // Both values are raised on every set, even when the state does not change.
                this.OnPropertyChanged("Text");
                this.OnPropertyChanged("IsRunning");
            }
        }

        /// <summary>
        /// Resets the stopwatch.
        /// </summary>
        public void Reset()
        {
            this.stopwatch.Reset();
            this.OnPropertyChanged("Text");
            this.OnPropertyChanged("IsRunning");
        }

        /// <summary>
        /// Resets just the time.
        /// </summary>
        public void ResetTime()
        {
            // Restart keeps a running stopwatch going from zero, while Reset on a stopped one
            // leaves it stopped.
            if (this.stopwatch.IsRunning)
            {
                this.stopwatch.Restart();
            }
            else
            {
                this.stopwatch.Reset();
            }

            this.OnPropertyChanged("Text");
            this.OnPropertyChanged("IsRunning");
        }

        /// <summary>
        /// Updates the time on the UI.
        /// </summary>
        protected internal override void UpdateUI()
        {
            // Only Text is raised here. This is presumably called on a periodic refresh so the
            // running time updates.
            this.OnPropertyChanged("Text");
        }
    }
}
