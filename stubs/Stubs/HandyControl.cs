// Stand-in for HandyControl, a WPF control library that no registry here serves: a Dialog that
// shows a view in a window owned by the main window, and the task that tells when it closes.
using System.Threading.Tasks;
using System.Windows;

namespace HandyControl.Controls
{
    public class Dialog : Window
    {
        /// <summary>
        /// Shows a new T in a dialog owned by the main window, without waiting for it.
        /// </summary>
        public static Dialog Show<T>() where T : new()
        {
            var dialog = new Dialog
            {
                Content = new T(),
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                SizeToContent = SizeToContent.WidthAndHeight,
                ShowInTaskbar = false
            };
            dialog.Show();
            return dialog;
        }
    }
}

namespace HandyControl.Tools.Extension
{
    using HandyControl.Controls;

    public static class DialogExtension
    {
        /// <summary>
        /// Completes when the dialog closes; the views shown here give no result.
        /// </summary>
        public static Task<T> GetResultAsync<T>(this Dialog dialog)
        {
            var result = new TaskCompletionSource<T>();
            dialog.Closed += (sender, e) => result.TrySetResult(default(T));
            return result.Task;
        }
    }
}
