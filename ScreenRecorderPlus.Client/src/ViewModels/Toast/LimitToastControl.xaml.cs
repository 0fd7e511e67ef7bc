/*
 * Code-behind for a user control that does nothing beyond loading its XAML layout when
 * constructed.
 */
using ScreenRecorderPlus.Client.Classes;
using System.Windows.Controls;

namespace ScreenRecorderPlus.Client.ViewModels.Toast
{
    /// <summary>
    /// LimitToastControl.xaml 的交互逻辑
    /// </summary>
    public partial class LimitToastControl : UserControl
    {
        public LimitToastControl()
        {
            InitializeComponent();
        }
    }
}
