/*
 * Code-behind for a review panel that plays the measurement's video in a separate window. The
 * constructor hides either the play and pause buttons or the screenshot control, depending on a
 * factory setting. Once the panel is loaded, it hooks the host window's Closing event so that an
 * open video window closes along with it. A play click takes the video path from the view model,
 * or falls back to a file dialog filtered on the expected file name. It then shows a single reused
 * VideoWindow that shares the panel's DataContext, and asks the view model to play.
 * VideoWindow_Closed clears the field, so the next click builds a new window.
 */
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.ViewModel.Pages;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using UserControl = System.Windows.Controls.UserControl;

namespace Jalmetor.NovaScope.View.Pages
{
    public partial class GraphPanelReview : UserControl
    {
        /// <summary>
        /// The one video window that Play clicks reuse; null while none is open, and reset by
        /// VideoWindow_Closed.
        /// </summary>
        private VideoWindow videoWindow;

        public GraphPanelReview()
        {
            InitializeComponent();

            // The Closing hookup waits for Loaded because Window.GetWindow can only find the host
            // window once the control sits in its visual tree.
            Loaded += GraphPanelReview_Loaded;

            // Exactly one of the two controls is hidden: play/pause for this application type, the
            // screenshot control otherwise.
            if (FactorySettings.Instance.IsNovaScopeApplication)
            {
                PlayButton.Visibility = Visibility.Collapsed;
                PauseButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                Screenshot.Visibility = Visibility.Collapsed;
            }
        }

        private void GraphPanelReview_Loaded(object sender, RoutedEventArgs e)
        {
            // Ties the video window's lifetime to the host window, so closing the panel's window
            // also closes any open video.
            Window.GetWindow(this).Closing += GraphPanelReview_Closing;
        }

        private void GraphPanelReview_Closing(object sender, CancelEventArgs e)
        {
            if (videoWindow != null)
            {
                videoWindow.Close();
            }
        }

        private void Play_Button_Click(object sender, RoutedEventArgs e)
        {
            // If the DataContext is not a GraphPanelReviewVM, the click does nothing.
            GraphPanelReviewVM viewModel = DataContext as GraphPanelReviewVM;

            if (viewModel != null)
            {
                // Stays empty when no file is found or the dialog is cancelled, and even then is
                // still passed to DoPlayMeasurement.
                string videoFile = string.Empty;

                if (File.Exists(viewModel.MeasurementVideoPath))
                {
                    #region Found video, no need to open a file explorer

                    Logger.Info("Found video to play: " + viewModel.MeasurementVideoPath);

                    videoFile = viewModel.MeasurementVideoPath;

                    #endregion
                }
                else
                {
                    Logger.Info("Video to play not found: " + viewModel.MeasurementVideoPath + "; opening file dialog.");

                    #region Video not found, enable User to select a similar file

                    // If an open video window's current source still exists on disk, no dialog is
                    // shown; videoFile stays empty, so that window is not reshown.
                    Uri uri = videoWindow?.CurrentVideoSource;

                    if (uri == null || !File.Exists(uri.LocalPath))
                    {
                        using (System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog())
                        {
                            string fileName = Path.GetFileName(viewModel.MeasurementVideoPath);
                            // The filter pattern is the exact expected file name, so the dialog
                            // lists only files with that name; for "C:\data\run1.mp4" the filter
                            // is "video|run1.mp4".
                            openFileDialog.Filter = "video|" + fileName;
                            openFileDialog.FileName = fileName;

                            System.Windows.Forms.DialogResult result = openFileDialog.ShowDialog();

                            if (result == System.Windows.Forms.DialogResult.OK)
                            {
                                if (File.Exists(openFileDialog.FileName))
                                {
                                    videoFile = openFileDialog.FileName;
                                }
                            }
                        }
                    }

                    #endregion
                }

                if (!string.IsNullOrWhiteSpace(videoFile))
                {
                    #region We got a video to play, display it in a new window
                    // Reuses the existing window, and wires the Closed handler only once, when the
                    // window is created.
                    if (videoWindow == null)
                    {
                        videoWindow = new VideoWindow();
                        videoWindow.Closed += VideoWindow_Closed;
                    }

                    videoWindow.DataContext = DataContext;

                    videoWindow.Show();
                    #endregion
                }

                // Called whenever the view model exists, including with an empty path when no
                // video was found.
                viewModel.DoPlayMeasurement(videoFile);
            }
        }

        private void VideoWindow_Closed(object sender, EventArgs e)
        {
            // Dropping the reference makes the next click create a new window, because a WPF
            // window cannot be shown again after it is closed.
            videoWindow = null;
        }
    }
}
