using Jalmetor.NovaScope.General.Enums;

namespace Jalmetor.NovaScope.ViewModel.StateMachine
{
    /// <summary>
    /// Class describing the finite state machine (FSM) base class.
    /// </summary>
    internal abstract class State : IState
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="State"/> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="stateMachine">The state machine.</param>
        protected State(EApplicationState id, StateMachine stateMachine)
        {
            this.Id = id;
            // Each state keeps the machine that created it and calls SetState on it to move on.
            this.StateMachine = stateMachine;
        }

        /// <summary>
        /// Gets the state machine of this instance.
        /// </summary>
        protected StateMachine StateMachine { get; private set; }

        /// <summary>
        /// Gets the identifier of this instance.
        /// </summary>
        public EApplicationState Id { get; }

        /// <summary>
        /// Called when this instance enters this state.
        /// </summary>
        public abstract void OnEntry();

        /// <summary>
        /// Called when this instance exits this state.
        /// </summary>
        public abstract void OnExit();

        /// <summary>
        /// Called at high priority when this instance is the active state.
        /// </summary>
        public abstract void OnDuringHigh();

        /// <summary>
        /// Called at medium priority when this instance is the active state.
        /// </summary>
        public abstract void OnDuringMedium();

        /// <summary>
        /// Called at low priority when this instance is the active state.
        /// </summary>
        public abstract void OnDuringLow();
    }
}
