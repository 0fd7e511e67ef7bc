/*
 * Dialog view model offering two choices reported through Result: OpenCommand closes with true and
 * IknowCommand closes with false. Both hand closing to the host through CloseAction.
 */
using GalaSoft.MvvmLight.Command;

using HandyControl.Tools.Extension;

using ScreenRecorderPlus.Client.Classes;
using ScreenRecorderPlus.Client.Classes.NetPowHelp;

using System;
using System.Windows;


namespace ScreenRecorderPlus.Client.ViewModels.Toast
{
    public class ConfigRecordLimitViweModel : GalaSoft.MvvmLight.ViewModelBase, IDialogResultable<bool>
    {
        public bool Result { get; set; }

        /// <summary>
        /// Invoked without a null check, so the host must assign it before either command can run.
        /// </summary>
        public Action CloseAction { get; set; }


        public RelayCommand OpenCommand { get; set; }
        public RelayCommand IknowCommand { get; set; }


        public ConfigRecordLimitViweModel()
        {
            OpenCommand = new RelayCommand(OpenVipAction);
            IknowCommand = new RelayCommand(InkonwAction);
        }


        public void OpenVipAction()
        {
            Result = true;
            CloseAction();
        }
        public void InkonwAction()
        {
            Result = false;
            CloseAction();
        }


    }
}
