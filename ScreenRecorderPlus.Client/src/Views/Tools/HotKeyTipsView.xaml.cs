using System;
using System.Windows;
using CommonServiceLocator;
using ScreenRecorderPlus.Client.ViewModels.VideoEditing;

namespace ScreenRecorderPlus.Client.Views.Tools
{
    /// <summary>
    /// The editor's hotkeys; closing it clears the flag that opened it.
    /// </summary>
    public partial class HotKeyTipsView : Window
    {
        public HotKeyTipsView()
        {
            InitializeComponent();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            ServiceLocator.Current.GetInstance<VideoEditViewModel>().IsOpenHotKeyView = false;
        }
    }
}
