using System;
using System.ComponentModel;
using System.Windows;
using CommonServiceLocator;
using ScreenRecorderPlus.Client.ViewModels;
using ScreenRecorderPlus.Client.ViewModels.VideoEditing;

namespace ScreenRecorderPlus.Client.Views
{
    /// <summary>
    /// The video editor: plays the recording, and cuts, deletes and exports parts of it on the
    /// timeline (SliderBar). bdMask darkens it while a dialog it opened is up.
    /// </summary>
    public partial class VideoEditingWindow : Window
    {
        public VideoEditingWindow(string videoPath)
        {
            // Each editing starts with a new view model (and player) and undo history, without the last
            // video's edits.
            ViewModelLocator.ReRegisterVideoEditViewModel();
            TransactionManager.Instance = new TransactionManager();
            var viewModel = ServiceLocator.Current.GetInstance<VideoEditViewModel>();
            DataContext = viewModel;
            InitializeComponent();
            viewModel.ViewEditWindow = this;
            viewModel.InPutPath = videoPath;
            viewModel.MySource = new Uri(videoPath);
            PreviewKeyDown += (s, e) => viewModel.PreviewKeyDownCommandToEditVideo.Execute(e);
            // The timeline follows the playback, and a position picked on it seeks the player.
            DependencyPropertyDescriptor.FromProperty(OverrideMediaElement.CurrentTimeProperty, typeof(OverrideMediaElement))
                .AddValueChanged(mediaElement, (s, e) => SliderBar.Value = mediaElement.CurrentTime.TotalMilliseconds);
            DependencyPropertyDescriptor.FromProperty(OverrideSlider.ValueSetterProperty, typeof(OverrideSlider))
                .AddValueChanged(SliderBar, (s, e) => mediaElement.CurrentTimeSetter = TimeSpan.FromMilliseconds(SliderBar.ValueSetter));
        }

        private void SliderBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            (DataContext as VideoEditViewModel)?.ReCalculatePointXPositionCommand.Execute(null);
        }
    }
}
