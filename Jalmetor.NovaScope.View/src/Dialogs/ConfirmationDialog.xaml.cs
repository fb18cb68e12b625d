/*
 * Resizes the confirmation dialog to fit its message. When a ConfirmationDialogVM becomes the data
 * context, the window subscribes to its PropertyChanged and shows its Message at once; later
 * Message changes go through the same ChangeMessage path. The replaced view model is unsubscribed
 * so it stops resizing this window.
 */
using System.ComponentModel;
using System.Windows;

namespace Jalmetor.NovaScope.View.Dialogs
{
    /// <summary>
    /// Interaction logic for ConfirmationDialog.xaml
    /// </summary>
    public partial class ConfirmationDialog
    {
        private const int BaseSize = 300;
        private const int MessageWidth = 495;

        public ConfirmationDialog()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is ViewModel.Dialogs.ConfirmationDialogVM newVM)
            {
                newVM.PropertyChanged += OnDataContextPropertyChanged;
                ChangeMessage(newVM.Message);
            }
            if (e.OldValue is ViewModel.Dialogs.ConfirmationDialogVM oldVM)
            {
                oldVM.PropertyChanged -= OnDataContextPropertyChanged;
            }
        }

        private void OnDataContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is ViewModel.Dialogs.ConfirmationDialogVM senderVM)
            {
                if (e.PropertyName == nameof(ViewModel.Dialogs.ConfirmationDialogVM.Message))
                {
                    ChangeMessage(senderVM.Message);
                }
            }
        }

        private void ChangeMessage(string newMessage)
        {
            MessageTextBox.Text = newMessage;
            // Fixing the width and leaving the height unbounded makes DesiredSize report the full
            // height of the wrapped text.
            MessageTextBox.Measure(new Size(MessageWidth, double.PositiveInfinity));
            // For example, a message measuring 120 high at width 495 gives a window height of 300
            // + 120 = 420.
            Height = BaseSize + MessageTextBox.DesiredSize.Height;
            UpdateLayout();
        }
    }
}
