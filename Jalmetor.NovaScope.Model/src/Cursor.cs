/*
 * Models a cursor as an X position and a text label. Each assignment through the X or Label
 * property raises PropertyChanged with that property's name.
 */
using System.ComponentModel;
using System.Globalization;

using Jalmetor.NovaScope.Model.Exceptions;

namespace Jalmetor.NovaScope.Model
{
    public class Cursor : INotifyPropertyChanged
    {
        private string label;
        private double x;

        public Cursor() : this(0, string.Empty) { }

        public Cursor(double x, string label)
        {
            // Zero is accepted and any negative position is rejected, so new Cursor(-1.5, "A")
            // throws ModelException with the value in the message. Only this constructor performs
            // the check.
            if (x >= 0)
            {
                this.x = x;
            }
            else
            {
                throw new ModelException(string.Format(NumberFormatInfo.InvariantInfo,
                    "Value: {0} is an invalid cursor value. (value is negative)", x));
            }

            this.label = label;
        }

        public double X
        {
            get => x;
            set
            {
                x = value;
                OnPropertyChanged(nameof(X));
            }
        }

        public string Label
        {
            get => label;
            // Only code in the same assembly can rename a cursor, but every assignment still
            // notifies listeners.
            internal set
            {
                label = value;
                OnPropertyChanged(nameof(Label));
            }
        }

        /// <summary>
        /// Starting with an empty handler means the event has at least one target when it is
        /// raised, even with no subscribers.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged = delegate { };

        private void OnPropertyChanged(string propertyName)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
