/*
 * Lists the media library's non-broken videos so the user can pick one as a reference, then runs
 * untrunc.exe on the video path held in FileItemViewModel.RepairVideoPath and reports the result.
 * Choosing SelectedVedio enables RepairCommand, whose handler passes that choice to
 * RunRepairProgram. RunRepairProgram blocks until the tool exits, then looks for a file whose name
 * contains "fixed" next to the broken video. It shows that file in Explorer, or shows a failure
 * message if none is found, and sets DialogResult to true in both cases.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ScreenRecorderPlus.Client.ViewModels.MediaLibrary;
using System.Collections.Generic;
using System.Linq;
using System;
using ScreenRecorderPlus.Core.Helpers;
using System.Windows;
using System.Diagnostics;
using System.IO;
using ScreenRecorderPlus.Client.Views.Tools;

namespace ScreenRecorderPlus.Client.ViewModels
{
    public class RepairWindowViewModel : ViewModelBase
    {
        private List<FileItemViewModel> validVideoItems;
        public List<FileItemViewModel> ValidVideoItems
        {
            get
            {
                return validVideoItems;
            }
            set
            {
                validVideoItems = value;
                this.RaisePropertyChanged(() => ValidVideoItems);
            }
        }

        private bool? dialogResult;
        public bool? DialogResult
        {
            get
            {
                return dialogResult;
            }
            set
            {
                dialogResult = value;
                RaisePropertyChanged("DialogResult");
            }
        }

        private FileItemViewModel selectedVedio;
        public FileItemViewModel SelectedVedio
        {
            get
            {
                return selectedVedio;
            }
            set
            {
                // RaiseCanExecuteChanged below needs RepairCommand to exist, so this setter must
                // not run before the constructor has assigned it.
                selectedVedio = value;
                this.RaisePropertyChanged(() => SelectedVedio);
                RepairCommand.RaiseCanExecuteChanged();
            }
        }

        public RelayCommand RepairCommand { get; set; }
        public RepairWindowViewModel()
        {
            // Where is lazy, so Load and the IsBroken checks run only when ToList materializes the
            // list on the next statement. Items whose file name is set but whose DisplayName is
            // still empty are loaded before IsBroken is read.
            var filterNameEnumrable = App.Locator.MediaLibraryPageViewModel.FilteredMediaFiles.ToList().Where(v =>
              {
                  if (!string.IsNullOrEmpty(v.ThisFile.Name) && string.IsNullOrEmpty(v.DisplayName))
                  {
                      v.Load();
                  }
                  return !v.IsBroken;
              });
            ValidVideoItems = filterNameEnumrable.ToList();
            // RepairCommand can execute only while a video is selected; the SelectedVedio setter
            // makes bound controls query it again.
            RepairCommand = new RelayCommand(RepairVedio, () => SelectedVedio != null, false);
        }

        public void RepairVedio()
        {
            if (SelectedVedio != null)
            {
                // The selected item is the valid reference video; the video to repair comes from
                // the static RepairVideoPath.
                var validVedio = SelectedVedio.ThisFile.FullName;

                RunRepairProgram(FileItemViewModel.RepairVideoPath, validVedio);
        }
          
        }
        private void RunRepairProgram(string brokenVedio, string  validVedio)
        {

            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FFMPEG", "untrunc.exe"));
            info.UseShellExecute = false;
            info.WindowStyle = ProcessWindowStyle.Hidden;
            info.CreateNoWindow = true;
            info.Verb = "runas";
            info.RedirectStandardOutput = true;
            info.RedirectStandardInput = true;
            info.RedirectStandardError = true;
            Process p = new Process();
            p.ErrorDataReceived += new DataReceivedEventHandler(FormatInfo);
            p.OutputDataReceived += new DataReceivedEventHandler(FormatInfo);
            // The valid video comes first and the broken one second, each quoted so paths with
            // spaces survive: C:\a b.mp4 and C:\c.mp4 give "C:\a b.mp4" "C:\c.mp4" with a trailing
            // space.
            info.Arguments = "\"" + validVedio + "\" \"" + brokenVedio + "\" ";
            p.StartInfo = info;
            p.Start();
            // Asynchronous reading of stderr and stdout can only begin after Start; both are drained
            // so a full pipe cannot stall the tool. Each line goes to FormatInfo.
            p.BeginErrorReadLine();
            p.BeginOutputReadLine();
            // This blocks the calling thread until the tool exits, so the output search below only
            // sees finished files.
            p.WaitForExit();
            p.Close();
            p.Dispose();
            var brokenFile = new FileInfo(brokenVedio);
            // The search covers the broken file's folder and all its subfolders, and matches on
            // the broken file's name plus "fixed". For a broken clip.mp4, a file named
            // clip.mp4_fixed.mp4 would match, and the first match wins.
            var fixFileItem = brokenFile.Directory.EnumerateFiles("*fixed.*", SearchOption.AllDirectories).ToList().FirstOrDefault(v=>v.FullName.Contains(brokenFile.Name));
            if (fixFileItem != null)
            {
                Process.Start("Explorer.exe", $" /select, \"{fixFileItem.FullName}\"");
            }
            else
            {
                MesgBox.ShowDialog(LanguageHelper.GetValue("RepairFail") , Application.Current.MainWindow);
            }
            // This is set whether or not a repaired file was found.
            DialogResult = true;
        }

        private void FormatInfo(object sender, DataReceivedEventArgs e)
        {
            // Each output or error line goes to the console. At the end of a stream e.Data is
            // null, which prints an empty line.
            Console.WriteLine(e.Data);
        }
    }
}
