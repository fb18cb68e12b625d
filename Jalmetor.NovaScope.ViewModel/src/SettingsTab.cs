/*
 * Describes one tab of the settings user interface: a label, the XAML path of its page and the
 * view model behind it. It also carries a selection flag that raises PropertyChanged, so bound
 * controls follow it.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Jalmetor.NovaScope.ViewModel
{
	/// <summary>
	/// This class is used by the Settings userinterface to bind on
	/// </summary>
	public class SettingsTab : INotifyPropertyChanged
	{
		#region Public members

		/// <summary>
		/// Constructor
		/// </summary>
		public SettingsTab(string label, string filePath, object viewModel) : base()
		{
			Label = label;
			FilePath = filePath;
			ViewModel = viewModel;

			isSelected = false;
		}

		public string Label { get; }
		public string FilePath { get; }
		public object ViewModel { get; private set; }

		public bool IsSelected
		{
			get => isSelected;
			set
			{
				// Notifies only on an actual change, so setting the same value twice raises
				// nothing.
				if (isSelected != value)
				{
					isSelected = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
				}
			}
		}

		#endregion Public members

		#region PROTECTED AND INTERNAL MEMBERS

		public event PropertyChangedEventHandler PropertyChanged = delegate { };

		#endregion PROTECTED AND INTERNAL MEMBERS

		#region PRIVATE METHODS

		#endregion PRIVATE METHODS

		#region Private members

		private bool isSelected;

		#endregion Private members

		#region Overridden methods

		/// <summary>
		/// Example: label "Regional" and path "Pages/SystemSettingsRegional.xaml" give "Regional :
		/// Pages/SystemSettingsRegional.xaml".
		/// </summary>
		public override string ToString()
		{
			return String.Format(CultureInfo.InvariantCulture, "{0} : {1}", Label, FilePath);
		}

		#endregion Overridden methods
	}
}
