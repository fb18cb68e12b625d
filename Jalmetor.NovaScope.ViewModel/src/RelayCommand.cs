/*
 * Adapts two delegates to WPF's ICommand: CanExecute and Execute call them with the binding
 * parameter. Subscribers hear about availability changes either from CommandManager's global
 * requery or when the owner calls OnCanExecuteChanged after its own state changes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

namespace Jalmetor.NovaScope.ViewModel
{
	public class RelayCommand : ICommand
	{
		private readonly Predicate<object> canExecute;
		private readonly Action<object> execute;

		public RelayCommand(Predicate<object> canExecute, Action<object> execute)
		{
			this.canExecute = canExecute;
			this.execute = execute;
		}

		/// <summary>
		/// Starts with an empty delegate so OnCanExecuteChanged can raise the event without a null
		/// check.
		/// </summary>
		private event EventHandler PrivateCanExecuteChanged = delegate { };

		public event EventHandler CanExecuteChanged
		{
			add
			{
				PrivateCanExecuteChanged += value;
				CommandManager.RequerySuggested += value;
			}
			remove
			{
				PrivateCanExecuteChanged -= value;
				CommandManager.RequerySuggested -= value;
			}
		}

		public virtual void Execute(object? parameter)
		{
			execute(parameter);
		}

		public virtual bool CanExecute(object? parameter)
		{
			return canExecute(parameter);
		}

		public void OnCanExecuteChanged()
		{
			PrivateCanExecuteChanged(this, EventArgs.Empty);
		}
	}
}
