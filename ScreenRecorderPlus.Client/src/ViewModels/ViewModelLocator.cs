/*
 * Registers the application's view models and the OverrideMediaElement control in SimpleIoc's
 * default container. It also installs that container as the CommonServiceLocator provider. The
 * properties resolve their types on read; GetInstance builds an instance on first use and returns
 * that same one afterwards. RepairWindowViewModel is the exception and is built fresh on every
 * read. ReRegisterVideoEditViewModel drops the cached editor and player so the next read builds
 * new ones.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using ScreenRecorderPlus.Client.ViewModels.MediaLibrary;
using ScreenRecorderPlus.Client.ViewModels.Toast;
using ScreenRecorderPlus.Client.ViewModels.VideoEditing;
using ScreenRecorderPlus.Client.ViewModels.Tools.DoubleEleven;
using System;

namespace ScreenRecorderPlus.Client.ViewModels
{
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
            // This must happen before any property below is read, since they resolve through
            // ServiceLocator.Current.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            SimpleIoc.Default.Register<MainWindowViewModel>();
            SimpleIoc.Default.Register<MediaLibraryPageViewModel>();
            // RepairWindowViewModel's constructor reads MediaLibraryPageViewModel through
            // App.Locator, so that registration has to exist when a repair view model is built.
            SimpleIoc.Default.Register<RepairWindowViewModel>();
            SimpleIoc.Default.Register<DoubleElevenViewModel>();
            SimpleIoc.Default.Register<LimitToastViewModel>();
            SimpleIoc.Default.Register<ConfigRecordLimitViweModel>();
            SimpleIoc.Default.Register<BuyOnceViewModel>();      
            SimpleIoc.Default.Register<FileItemViewModel>();
            SimpleIoc.Default.Register<VideoEditViewModel>();
            // As a registered control, OverrideMediaElement is shared: every read of the property
            // returns one element until ReRegisterVideoEditViewModel replaces it.
            SimpleIoc.Default.Register<OverrideMediaElement>();
        }

        /// <summary>
        /// Each of these getters returns the container's cached instance, so the views bound to one
        /// property share a single view model.
        /// </summary>
        public DoubleElevenViewModel DoubleElevenVM => ServiceLocator.Current.GetInstance<DoubleElevenViewModel>();
        public MainWindowViewModel MainWindowViewModel => ServiceLocator.Current.GetInstance<MainWindowViewModel>();

        public FileItemViewModel FileItemViewModel => ServiceLocator.Current.GetInstance<FileItemViewModel>();

        public MediaLibraryPageViewModel MediaLibraryPageViewModel => ServiceLocator.Current.GetInstance<MediaLibraryPageViewModel>();

        public LimitToastViewModel LimitToastViewModel => ServiceLocator.Current.GetInstance<LimitToastViewModel>();

        public ConfigRecordLimitViweModel ConfigRecordLimitViweModel => ServiceLocator.Current.GetInstance<ConfigRecordLimitViweModel>();

        public BuyOnceViewModel BuyOnceViewModel => ServiceLocator.Current.GetInstance<BuyOnceViewModel>();
        /// <summary>
        /// Every read builds a fresh instance that the container does not keep. The video list is
        /// therefore rebuilt from the current library each time.
        /// </summary>
        public  RepairWindowViewModel RepairWindowViewModel => SimpleIoc.Default.GetInstanceWithoutCaching<RepairWindowViewModel>();

        public VideoEditViewModel VideoEditViewModel => ServiceLocator.Current.GetInstance<VideoEditViewModel>();
        public OverrideMediaElement OverrideMediaElement => ServiceLocator.Current.GetInstance<OverrideMediaElement>();

        public static void ReRegisterVideoEditViewModel()
        {
            // Unregistering discards the cached instance, and registering again lets the next read
            // build new editor and player objects. Until then, existing bindings keep the old
            // ones.
            SimpleIoc.Default.Unregister<VideoEditViewModel>();
            SimpleIoc.Default.Register<VideoEditViewModel>();
            SimpleIoc.Default.Unregister<OverrideMediaElement>();
            SimpleIoc.Default.Register<OverrideMediaElement>();
        }

        public static void Cleanup()
        {
        }
    }
}
