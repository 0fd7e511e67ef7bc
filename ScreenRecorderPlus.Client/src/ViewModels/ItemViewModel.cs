using GalaSoft.MvvmLight;
using System.ComponentModel;
using System.Windows.Media;

namespace ScreenRecorderPlus.Client.ViewModels
{
    /// <summary>
    /// 小工具选择列表Item ViewModel
    /// </summary>
    public class ItemViewModel : ViewModelBase
    {
        /// <summary>
        /// 显示的图标
        /// </summary>
        public ImageSource DisplayIcon
        {
            // Each set raises change notification even when the value is unchanged.
            get { return displayIcon; }
            set { displayIcon = value; RaisePropertyChanged(() => DisplayIcon); }
        }

        ImageSource displayIcon;

        /// <summary>
        /// 显示的名称
        /// </summary>
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; RaisePropertyChanged(() => DisplayName); }
        }

        string displayName;

        /// <summary>
        /// 选项值
        /// </summary>
        public int Option { get; set; }

        /// <summary>
        /// Whether the item shows in its list (MP3 only in the audio-only mode).
        /// </summary>
        public bool Visible
        {
            get { return visible; }
            set { visible = value; RaisePropertyChanged(() => Visible); }
        }

        bool visible = true;
    }
}
