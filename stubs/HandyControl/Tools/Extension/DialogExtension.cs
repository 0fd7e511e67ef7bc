// Stand-in for HandyControl: sets up the view model of a shown Dialog and awaits its result.
using System;
using System.Threading.Tasks;
using System.Windows;
using HandyControl.Controls;

namespace HandyControl.Tools.Extension
{
    public static class DialogExtension
    {
        /// <summary>
        /// Hands the content's view model to configure. A content whose DataContext is not a
        /// TContext gets a new one.
        /// </summary>
        public static Dialog Initialize<TContext>(this Dialog dialog, Action<TContext> configure)
        {
            var element = dialog.Content as FrameworkElement;
            if (element?.DataContext is not TContext context)
            {
                context = Activator.CreateInstance<TContext>();
                if (element != null)
                {
                    element.DataContext = context;
                }
            }
            configure?.Invoke(context);
            return dialog;
        }

        /// <summary>
        /// Completes with the view model's Result when the dialog closes: the view model's
        /// CloseAction closes it.
        /// </summary>
        public static Task<TResult> GetResultAsync<TResult>(this Dialog dialog)
        {
            var tcs = new TaskCompletionSource<TResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            var resultable = (dialog.Content as FrameworkElement)?.DataContext as IDialogResultable<TResult>;
            if (resultable != null)
            {
                resultable.CloseAction = dialog.Close;
            }
            dialog.Closed += (s, e) => tcs.TrySetResult(resultable != null ? resultable.Result : default);
            return tcs.Task;
        }
    }
}
