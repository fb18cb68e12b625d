using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Threading;
// ReSharper disable ExplicitCallerInfoArgument
// ReSharper disable ConvertNullableToShortForm
// ReSharper disable VirtualMemberCallInConstructor

namespace Jalmetor.NovaScope.ViewModel.Views
{
	/// <summary>
	/// Provides support for the views to expose notifications when something has been changed. It is used by the
	/// Binding of the XAML code to trigger updates of the userinterface. Notifications raised on a background
	/// thread are invoked on the UI dispatcher.
	/// </summary>
	public abstract class NotifyPropertyChanged : INotifyPropertyChanged
	{
		#region Event

		/// <summary>
		/// Starts with an empty handler, so the event is never null until every subscriber is
		/// removed.
		/// </summary>
		public event PropertyChangedEventHandler? PropertyChanged = (_, _) => { };

		#endregion

		/// <summary>
		/// Without a running WPF application there is no dispatcher, and the notification is
		/// dropped.
		/// </summary>
		protected void OnPropertyChanged(string propertyName)
		{
			Dispatcher? dispatcher = Application.Current?.Dispatcher;
			if (dispatcher != null)
			{
				if (dispatcher.CheckAccess())
				{
					DoNotifyPropertyChanged(propertyName);
				}
				else
				{
					// BeginInvoke queues the notification, so from a background thread the
					// handlers run later on the UI thread.
					dispatcher.BeginInvoke(new Action(() => { DoNotifyPropertyChanged(propertyName); }));
				}
			}
		}

		private void DoNotifyPropertyChanged(string propertyName)
		{
			try
			{
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}
			catch (Exception e)
			{
				Logging.Logger.Error(CultureInfo.InvariantCulture, $"ViewBase({GetType().Name}): NotifyPropertyChanged '{propertyName}' triggered an exception -> {e.Message}");
			}
		}
	}
}
