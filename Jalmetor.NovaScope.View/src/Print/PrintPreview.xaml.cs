/*
 * A preview window shows a paginated document in its Viewer and offers print, publish and close
 * commands. The print and publish handlers hand the work to the attached PrintWindowVM, if one is
 * set, and then close the window. CanPrint and CanPublish decide whether those two commands are
 * enabled.
 */
using System.Windows;
using System.Windows.Markup;
using System.Windows.Documents;
using System.Windows.Input;
using Jalmetor.NovaScope.Settings.LanguageStore;

namespace Jalmetor.NovaScope.View.Print
{
	public sealed partial class PrintPreview
	{
		public PrintPreview()
		{
			InitializeComponent();

			// apply language
			Language = XmlLanguage.GetLanguage(LanguageStore.Instance.CurrentCulture.IetfLanguageTag);
		}
		public bool CanPrint { get; set; }
		public bool CanPublish { get; set; }

		/// <summary>
		/// Forwards straight to the Viewer control, so the window keeps no copy of the document.
		/// </summary>
		public IDocumentPaginatorSource Document
		{
			get { return Viewer.Document; }
			set { Viewer.Document = value; }
		}

		public PrintWindowVM PrintWindowData { get; set; } = null;
		private void ExecutedPrint(object sender, ExecutedRoutedEventArgs e)
		{
			// With no view model attached, nothing is printed, but the window still closes.
			PrintWindowData?.DoPrintDocument();
			Close();
		}
		private void ExecutedPublish(object sender, ExecutedRoutedEventArgs e)
		{
			PrintWindowData?.DoPrintPublishDocument();
			Close();
		}
		private void ExecutedClose(object sender, ExecutedRoutedEventArgs e)
		{
			Close();
		}

		private void CommandBinding_OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// The flag is read on every CanExecute query, so a later change takes effect at the
			// next command requery.
			e.CanExecute = CanPrint;
		}
		private void CommandBinding_OnCanExecute_Publish(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = CanPublish;
		}
	}
}
