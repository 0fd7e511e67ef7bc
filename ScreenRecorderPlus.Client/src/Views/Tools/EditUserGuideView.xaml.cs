using System;
using System.Windows;
using CommonServiceLocator;
using ScreenRecorderPlus.Client.ViewModels.VideoEditing;

namespace ScreenRecorderPlus.Client.Views.Tools
{
    /// <summary>
    /// How to edit; closing it clears the flag that opened it.
    /// </summary>
    public partial class EditUserGuideView : Window
    {
        public EditUserGuideView()
        {
            InitializeComponent();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            ServiceLocator.Current.GetInstance<VideoEditViewModel>().IsOpenUserGuideView = false;
        }
    }
}
