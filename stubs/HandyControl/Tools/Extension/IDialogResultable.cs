// Stand-in for HandyControl: a dialog view model that hands a result back and closes its dialog.
using System;

namespace HandyControl.Tools.Extension
{
    public interface IDialogResultable<T>
    {
        T Result { get; set; }

        Action CloseAction { get; set; }
    }
}
