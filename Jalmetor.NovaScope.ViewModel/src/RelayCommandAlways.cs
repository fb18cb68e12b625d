/*
 * An ICommand whose CanExecute is always true and which only forwards Execute to the given
 * delegate.
 */
using System;
using System.Windows.Input;

namespace Jalmetor.NovaScope.ViewModel
{
	public class RelayCommandAlways : ICommand
	{
		private readonly Action<object> execute;

		public RelayCommandAlways(Action<object> execute)
		{
			this.execute = execute;
		}

		/// <summary>
		/// Subscriptions are discarded because availability never changes.
		/// </summary>
		public event EventHandler CanExecuteChanged
		{
			add { }
			remove { }
		}

		public virtual void Execute(object? parameter)
		{
			execute(parameter);
		}

		public virtual bool CanExecute(object? parameter)
		{
			return true;
		}
	}
}
