/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace ScreenRecorderPlus.Client.ViewModels.Toast
{
    /// <summary>
    /// BuyOnceControl.xaml 的交互逻辑
    /// </summary>
    public partial class BuyOnceControl : UserControl
    {
        public BuyOnceControl()
        {
            InitializeComponent();
        }     
    }
}
