using System.ComponentModel;
using System.Globalization;

namespace Jalmetor.NovaScope.ViewModel
{
    /// <summary>Class which keeps track of an individual AV delay and defines whether it can be selected or not</summary>
    public class AVDelay : INotifyPropertyChanged
    {
        private int delay;
        private bool isReferenceDelay;
        private bool isSelected;

        /// <summary>
        /// Not selected and not the reference delay.
        /// </summary>
        public AVDelay(int delay) : this(delay, false, false)
        {
        }

        /// <summary>Registers events whenever the value of a property has been changed</summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>Initializes a new instance of the <see cref="AVDelay"/> class</summary>
        /// <param name="delay">The AV delay value to be used in ms</param>
        /// <param name="isSelected">OK to be selected?</param>
        /// <param name="isReferenceDelay">Indicates whether this is the reference delay used for calibration</param>
        public AVDelay(int delay, bool isSelected, bool isReferenceDelay)
        {
            // The field starts at 0, so a delay of 0 raises no change notification here.
            this.Delay = delay;
            this.IsSelected = isSelected;
            this.IsReferenceDelay = isReferenceDelay;
        }

        /// <summary>Gets the delay</summary>
        public int Delay
        {
            get
            {
                return this.delay;
            }

            // The delay is fixed after construction.
            private set
            {
                if (this.delay != value)
                {
                    this.delay = value;
                    this.OnPropertyChanged("Delay");
                }
            }
        }
        /// <summary>Gets a value possibly indicating whether the delay is OK to be selected</summary>
        public bool IsSelected
        {
            get
            {
                // The reference delay always reads as not selected, whatever was stored.
                return this.isSelected && !this.IsReferenceDelay;
            }

            // The stored flag is kept while the delay is the reference, and it takes effect again
            // once the reference flag is cleared.
            set
            {
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>Gets a value indicating whether this is the reference delay used for calibration</summary>
        public bool IsReferenceDelay
        {
            get
            {
                return this.isReferenceDelay;
            }

            set
            {
                if (this.isReferenceDelay != value)
                {
                    this.isReferenceDelay = value;
                    this.OnPropertyChanged("IsReferenceDelay");
                    // IsSelected depends on the reference flag, so bindings to it must be
                    // refreshed as well.
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>Returns a textual representation of this <see cref="AVDelay"/> object</summary>
        /// <returns>The delay, selection state and reference state as a string</returns>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Delay={0}; Selected={1}; Reference={2};", this.Delay, this.IsSelected, this.IsReferenceDelay);
        }

        /// <summary>Raises the <see cref="PropertyChanged"/> event</summary>
        /// <param name="propertyName">the property that has a new value</param>
        private void OnPropertyChanged(string propertyName)
        {
            // A local copy guards against the handler being removed between the check and the
            // call.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
