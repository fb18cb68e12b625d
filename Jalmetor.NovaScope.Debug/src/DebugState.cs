/*
 * Holds current-state and pending-transition text plus a reset flag for binding, and raises
 * PropertyChanged per property. CurrentState and PendingTransition notify only when the string
 * actually changes. ResetState notifies on every assignment, so setting it true again, as the
 * debug window's reset button does, still reaches listeners.
 */
using System.ComponentModel;

namespace Jalmetor.NovaScope.Debug
{
    public class DebugState : INotifyPropertyChanged
    {
        private string currentState = string.Empty;
        private string pendingTransition = string.Empty;
        private bool resetState = false;

        public string CurrentState 
        { 
            get { return currentState; }
            set { if (this.currentState != value) { this.currentState = value; OnPropertyChanged(nameof(this.CurrentState)); } }
        }

        public string PendingTransition
        {
            get { return this.pendingTransition; }
            set { if (this.pendingTransition != value) { this.pendingTransition = value; OnPropertyChanged(nameof(this.PendingTransition)); } }
        }

        public bool ResetState
        {
            get { return this.resetState; }
            set { this.resetState = value; OnPropertyChanged(nameof(this.ResetState)); }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
