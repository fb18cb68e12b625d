namespace Jalmetor.NovaScope.ViewModel.Views
{
	/// <summary>
	/// Abstract base class for all views, it provides some basic interfacing to call the updating method for each
	/// view. It also expose a reference to the viewmodelmanager. And finally view model base provides the standard
	/// INotifyPropertyChanged interface.
	/// </summary>
	public abstract class ViewBase : NotifyPropertyChanged
	{
		#region Constructor

		protected ViewBase(ViewModelManager viewModelManager)
		{
			ViewModelManager = viewModelManager;
		}

		#endregion

		#region Properties

		protected ViewModelManager ViewModelManager { get; private set; }

		#endregion

		#region Methods

		/// <summary>
		/// Called on every UI timer tick on the dispatcher thread.
		/// </summary>
		protected internal abstract void UpdateUi();

		/// <summary>
		/// Called through ViewModelManager.ExecuteCommands; the default does nothing.
		/// </summary>
		protected internal virtual void ExecuteCommands()
		{
		}
		#endregion
	}
}
