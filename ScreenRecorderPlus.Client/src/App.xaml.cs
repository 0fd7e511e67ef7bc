using System;
using System.Windows;
using BradaRio;
using GalaSoft.MvvmLight.Threading;
using ScreenRecorderPlus.Client.Classes;
using ScreenRecorderPlus.Client.ViewModels;
using ScreenRecorderPlus.Core.Classes;
using ScreenRecorderPlus.Core.Configs;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;

namespace ScreenRecorderPlus.Client
{
    /// <summary>
    /// The program's start: sets what the main window and the payment library read, then opens
    /// MainWindow (StartupUri), whose DataContext is Locator.MainWindowViewModel.
    /// </summary>
    public partial class App : Application
    {
        public static ViewModelLocator Locator { get; } = new ViewModelLocator();

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            DispatcherHelper.Initialize();
            PaymentConfig.ServicesPlatform = PayServicesPlatform.ScreenPlus;
            LanguageService.Instance.Language = SettingConfigSingletonProvider.GetInstance.Language;
            ViewSingletonProvider.GetInstance.GroupName = ABTestHelper.GetTimeLimitedGroup(new Random().Next(100));
        }
    }
}
