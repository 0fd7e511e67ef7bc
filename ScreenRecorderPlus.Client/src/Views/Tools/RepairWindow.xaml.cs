using System.ComponentModel;
using System.Windows;
using ScreenRecorderPlus.Client.ViewModels;

namespace ScreenRecorderPlus.Client.Views.Tools
{
    /// <summary>
    /// Repairs the broken recording FileItemViewModel.RepairVideoPath names, with a good recording
    /// chosen from the library as reference; closes when its view model sets DialogResult.
    /// </summary>
    public partial class RepairWindow : Window
    {
        public RepairWindow()
        {
            InitializeComponent();
            var viewModel = App.Locator.RepairWindowViewModel;
            viewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(RepairWindowViewModel.DialogResult))
                    DialogResult = viewModel.DialogResult;
            };
            DataContext = viewModel;
        }
    }
}
