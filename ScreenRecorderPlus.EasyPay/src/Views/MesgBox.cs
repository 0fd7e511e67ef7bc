using System.Windows;

namespace ScreenRecorderPlus.EasyPay.Views
{
    /// <summary>The library's message box, shown over the given window.</summary>
    public static class MesgBox
    {
        public static bool? ShowDialog(string message, Window owner)
        {
            return (owner != null ? MessageBox.Show(owner, message) : MessageBox.Show(message)) == MessageBoxResult.OK;
        }
    }
}
