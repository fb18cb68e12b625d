/*
 * Follows its DataContext: when that is a GraphPanelReviewVM, the window subscribes to its play,
 * pause and sync events. It removes the handlers from the previous view model on every change and
 * when the window closes. Play and pause drive the media player and then resynchronise.
 * Resynchronising moves the video only when it has drifted more than MaxDrift from the
 * measurement's length.
 */
using System;
using System.Windows;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.Model;
using Jalmetor.NovaScope.ViewModel.Pages;

namespace Jalmetor.NovaScope.View
{
    /// <summary>
    /// Plays the video recorded with a measurement, kept at the playback position of the review.
    /// </summary>
    public partial class VideoWindow : Window
    {
        /// <summary>
        /// A larger difference between video and playback position makes the video jump.
        /// </summary>
        private static readonly TimeSpan MaxDrift = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// The view model whose events are subscribed; it is null while the DataContext is anything
        /// else.
        /// </summary>
        private GraphPanelReviewVM? viewModel;

        public VideoWindow()
        {
            InitializeComponent();
            DataContextChanged += VideoWindow_DataContextChanged;
            // Detaching on close removes the window's handlers from the view model's events.
            Closed += (_, _) => Attach(null);
        }

        public Uri? CurrentVideoSource => Player.Source;

        private void VideoWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Attach(e.NewValue as GraphPanelReviewVM);
        }

        /// <summary>
        /// Unsubscribing first keeps a repeated DataContext change from adding the same handlers
        /// twice.
        /// </summary>
        private void Attach(GraphPanelReviewVM? newViewModel)
        {
            if (viewModel != null)
            {
                viewModel.PlayMeasurementEvent -= ViewModel_PlayMeasurementEvent;
                viewModel.PauseMeasurementEvent -= ViewModel_PauseMeasurementEvent;
                viewModel.SyncVideoEvent -= ViewModel_SyncVideoEvent;
            }

            viewModel = newViewModel;

            if (viewModel != null)
            {
                viewModel.PlayMeasurementEvent += ViewModel_PlayMeasurementEvent;
                viewModel.PauseMeasurementEvent += ViewModel_PauseMeasurementEvent;
                viewModel.SyncVideoEvent += ViewModel_SyncVideoEvent;
            }
        }

        /// <summary>
        /// An empty path keeps the video already loaded.
        /// </summary>
        private void ViewModel_PlayMeasurementEvent(object? sender, EventArgs<string> e)
        {
            if (!string.IsNullOrWhiteSpace(e.Value))
            {
                // The path must be absolute; UriKind.Absolute rejects a relative path with an
                // exception.
                Player.Source = new Uri(e.Value, UriKind.Absolute);
            }

            Player.Play();
            SyncPosition();
        }

        private void ViewModel_PauseMeasurementEvent(object? sender, EventArgs e)
        {
            Player.Pause();
            SyncPosition();
        }

        private void ViewModel_SyncVideoEvent(object? sender, EventArgs e)
        {
            SyncPosition();
        }

        /// <summary>
        /// While a measurement plays back, its end is the playback position.
        /// </summary>
        private void SyncPosition()
        {
            var measurement = viewModel?.ViewMeasurement.ActiveMeasurement;
            // Without an active measurement or a loaded video there is no position to match.
            if (measurement == null || Player.Source == null)
            {
                return;
            }

            var position = TimeConverter.RelativeTimeToTimeSpan(measurement.MeasurementEnd - measurement.MeasurementBegin);
            // Worked example: with the player at 10.2 s and a target of 10.9 s, the drift of 0.7 s
            // exceeds 0.5 s and the video jumps. At 10.6 s the drift of 0.3 s leaves it playing.
            if ((Player.Position - position).Duration() > MaxDrift)
            {
                Player.Position = position;
            }
        }
    }
}
