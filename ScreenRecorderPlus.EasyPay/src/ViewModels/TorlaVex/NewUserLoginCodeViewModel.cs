/*
 * Drives a WeChat QR-code login dialog. Loading fetches a login QR code and shows it as an image,
 * then polls the code's scan state once a second on a thread-pool task until the user confirms or
 * the dialog is closed. The UUID returned with the code is stored in QRcodeStatue and sent with
 * every poll, so it is set before polling starts. IsClose is the flag shared between the polling
 * task and the UI thread, and setting it ends the loop. Every UI-bound change made by the loop
 * goes through the application dispatcher.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Configs;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ScreenRecorderPlus.EasyPay.ViewModels.TorlaVex
{
    public class NewUserLoginCodeViewModel : ViewModelBase
    {
        /// <summary>
        /// Filled only after a confirmed or successful scan, so it stays null when the dialog
        /// closes without one.
        /// </summary>
        private QueryWxLoginQrcodeStateResult qrCodeStateResult;
        public QueryWxLoginQrcodeStateResult QRCodeStateResult
        {
            get { return qrCodeStateResult; }
            set { qrCodeStateResult = value; }
        }
        /// <summary>
        /// Set by the window itself so that the view model can close it, including from the polling
        /// task.
        /// </summary>
        private Window thiswindow;
        private bool isClose;
        public Window ThisWindow
        {
            get { return thiswindow; }
            set { thiswindow = value; }
        }
        public bool IsClose
        {
            get { return isClose; }
            set { isClose = value; }
        }
        private BitmapImage qRCode;
        public BitmapImage QRCode
        {
            get => qRCode;
            set => Set(nameof(QRCode), ref qRCode, value);
        }
        private bool isScan;
        public bool IsScan
        {
            get => isScan;
            set => Set(nameof(IsScan), ref isScan, value);
        }
        private QueryWxLoginQrcodeStateParams qrcodeStatue;
        public QueryWxLoginQrcodeStateParams QRcodeStatue
        {
            get => qrcodeStatue;
            set => Set(nameof(QRcodeStatue), ref qrcodeStatue, value);
        }
        public RelayCommand LoadCommand { get; set; }
        public RelayCommand CloseCommand { get; set; }
        public NewUserLoginCodeViewModel()
        {
            LoadCommand = new RelayCommand(OnLoaded);
            CloseCommand = new RelayCommand(OnClose);
        }
        /// <summary>
        /// Starts the fetch without awaiting it, so the command returns while the QR request is
        /// still in flight.
        /// </summary>
        public async void OnLoaded()
        {
            GetQRCodeAsync();
        }
        public async void GetQRCodeAsync()
        {
            var res = await WXNestHelp.GetLoginQrcodeAsync(new WxLoginQrcodeParams() { AppId = PaymentConfig.WECHATAPPID, RedirectUri = "https://www.recorderapps.example" });
            // The UUID ties every later state query to this particular QR code.
            QRcodeStatue = new QueryWxLoginQrcodeStateParams() { UUID = res.UUID };
            QRCode = QRCodeHelper.Code(res.Qrcode);

            QueryLoginTradeStatus();
        }
        public void OnClose()
        {
            ThisWindow?.Close();
        }
        /// <summary>
        /// IsClose is checked at the top of each pass, before the one-second delay. After the flag
        /// is set, the loop therefore ends on its next pass, which can be up to about a second plus
        /// one query later. States other than the three handled below just lead to another poll.
        /// </summary>
        private void QueryLoginTradeStatus()
        {
            Task.Run(async () => {
                QueryWxLoginQrcodeStateResult ret;
                while (true)
                {
                    if (IsClose)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            ThisWindow?.Close();
                        });
                        break;
                    }
                    await Task.Delay(1000);
                    ret = await WXNestHelp.QueryLoginQrcodeStateAsync(QRcodeStatue);
                    // The result and the flag are set on the UI thread before OnClose, so the
                    // result is already stored when the window starts closing.
                    if (ret.State == QrcodeState.ScannedConfirmed || ret.State == QrcodeState.ScannedSuccess)
                    {
                        //成功
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            QRCodeStateResult = ret;
                            IsClose = true;
                            this.OnClose();
                        });
                        break;
                    }
                    else if(ret.State == QrcodeState.ScannedWait){
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // Only switches IsScan on; nothing in the loop turns it off again.
                            IsScan = true;
                        });
                    }
                }
            });
        }
    }
}
