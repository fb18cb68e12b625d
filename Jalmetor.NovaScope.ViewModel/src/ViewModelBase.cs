using System;
using System.ComponentModel;
using System.Globalization;

using Jalmetor.NovaScope.General;

namespace Jalmetor.NovaScope.ViewModel
{
	/// <summary>
	/// ViewModelBase is the base class for all pages viewmodels in NovaScope
	/// </summary>
	public abstract class ViewModelBase : INotifyPropertyChanged, IViewModelBase
	{
		public event PropertyChangedEventHandler PropertyChanged = delegate { };

		/// <summary>
		/// Constructor for the base class
		/// </summary>
		/// <param name="pageName">Page name for the lookup list SystemSettingsPcApp. This is used to trigger the language files</param>
		/// <param name="viewManager">The interface object</param>
		protected ViewModelBase(string pageName, IViewManager viewManager)
		{
			PageName = pageName;

			ViewManager = viewManager;
			isActive = false;
		}

		public FactorySettings Settings => FactorySettings.Instance;


		public IViewManager ViewManager { get; }

		/// <summary>
		/// Mark as active, this will allow OnPropertyChanged
		/// IsActive can be overwritten, but base.IsActive should be called as well
		/// </summary>
		public virtual bool IsActive
		{
			get => isActive;
			set
			{
				isActive = value;
			}
		}

		public string PageName { get; }

		/// <summary>
		/// Virtual keyboard connection
		/// </summary>
		public virtual void FunctionKeyPressed(object? sender, FunctionKeyEventArgs functionKeyEventArgs)
		{
			// Main window shall not normally handle the keyboard command
		}

		/// <summary>
		/// Controds argumments that can be sent from the page before shown, example Has no argument / Short / Extended
		/// </summary>
		public virtual object? DialogArguments { get; set; }

		/// <summary>
		/// Convience function to convert a string to double
		/// </summary>
		internal static double ConvertToDouble(object? parameter)
		{
			// Returns 0 for null or unparsable input, so a 0 result does not show whether parsing
			// failed.
			return parameter == null || !double.TryParse(parameter.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var val) ? 0 : val;
		}

		/// <summary>
		/// Update the ui, the default does nothing
		/// This should be overwritten in each viewModel implementation
		/// </summary>
		protected virtual internal void UpdateUI()
		{
		}

		/// <summary>
		/// Convinience function to convert a string into a int
		/// </summary>
		protected bool SetIntProperty(string numberString, out int value)
		{
			// Parses with the current culture. On success, every binding is refreshed through an
			// empty property name.
			var ret = int.TryParse(numberString, out value);
			if (ret)
			{
				OnPropertyChanged(string.Empty);
			}

			return ret;
		}

		protected void OnPropertyChanged(string propertyName)
		{
			// Changes made while inactive are not raised. Activating a page does not replay them.
			if (IsActive)
			{
				// The handler is captured now, so subscribers added before the dispatch runs are
				// not called.
				var handler = PropertyChanged;
				Dispatch(() => handler?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
			}
		}

		/// <summary>
		/// Convinience function to access ViewManager dispatcher in order to update gui
		/// </summary>
		protected void Dispatch(Action action)
		{
			ViewManager.Dispatch(action);
		}

		#region PRIVATE MEMBERS

		private bool isActive;

		#endregion PRIVATE MEMBERS
	}
}
