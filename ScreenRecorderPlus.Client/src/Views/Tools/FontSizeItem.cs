/*
 * Holds one font size and raises a change notification on every set, so bound views refresh.
 */
using GalaSoft.MvvmLight;

namespace ScreenRecorderPlus.Client.Views.Tools
{
    public class FontSizeItem : ViewModelBase
    {
        private int fontSize;
        public int FontSize
        {
            get => fontSize;
            set
            {
                fontSize = value;
                RaisePropertyChanged(() => FontSize);
            }
        }
    }
}
