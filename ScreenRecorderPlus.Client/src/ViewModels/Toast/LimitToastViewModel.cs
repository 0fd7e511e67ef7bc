/*
 * Drives one limit dialog that serves three cases chosen by LimitType: a login prompt before
 * recording, a prompt about an unsaved recording file, and by default a VIP limit on saving a
 * finished video. ChanageLimitToastStyle fills the bound Title, DetailText and button texts for
 * the case and sends an analytics event. OpenCommand and IknowCommand run OpenVipAction and
 * InkonwAction, which set Result and then call CloseAction so the dialog's owner can read the
 * outcome. A messenger message can also close the dialog from outside. The constructor applies the
 * style before any caller can set LimitType, so a caller that sets it afterwards must call
 * ChanageLimitToastStyle again.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using HandyControl.Tools.Extension;
using ScreenRecorderPlus.Client.Classes.ABTest;
using ScreenRecorderPlus.Client.Classes.NetPowHelp;
using ScreenRecorderPlus.EasyPay;
using ScreenRecorderPlus.EasyPay.Configs;
using System;

namespace ScreenRecorderPlus.Client.ViewModels.Toast
{
    public class LimitToastViewModel : ViewModelBase, IDialogResultable<bool>
    {
        /// <summary>
        /// Plain public field, not a notifying property, so assigning it updates no binding by
        /// itself; both command handlers read it on every click, so the branch taken follows its
        /// value at click time.
        /// </summary>
        public LimitToastType LimitType;
        /// <summary>
        /// Read by the dialog's owner after CloseAction; every close path in this class assigns it
        /// before calling CloseAction.
        /// </summary>
        public bool Result { get; set; }
        /// <summary>
        /// Must be assigned before any command runs or the close message arrives, since every close
        /// path invokes it without a null check.
        /// </summary>
        public Action CloseAction { get; set; }

        public RelayCommand OpenCommand { get; set; }

        public RelayCommand IknowCommand { get; set; }

        public RelayCommand ItemLoaded { get; private set; }
    
        private string title;
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
                RaisePropertyChanged(() => Title);
            }
        }
        private string leftBtnStr;
        public string LeftBtnStr
        {
            get
            {
                return leftBtnStr;
            }
            set
            {
                leftBtnStr = value;
                RaisePropertyChanged(() => LeftBtnStr);
            }
        }
        private string rightBtnStr;
        public string RightBtnStr
        {
            get
            {
                return rightBtnStr;
            }
            set
            {
                rightBtnStr = value;
                RaisePropertyChanged(() => RightBtnStr);
            }
        }

        private string detailText;
        public string DetailText
        {
            get
            {
                return detailText;
            }
            set
            {
                detailText = value;
                RaisePropertyChanged(() => DetailText);
            }
        }

        // 标记是否点击过『保存』按钮
        private bool isClickSave = false;
        /// <summary>
        /// Read only by InkonwAction's default branch: false means the next "not save" click only
        /// swaps in the confirmation texts, and true means that click closes the dialog.
        /// </summary>
        public bool IsClickSave
        {
            get
            {
                return isClickSave;
            }
            set
            {
                isClickSave = value;
            }
        }

        /// <summary>
        /// Sets the default-case texts, subscribes to the close message, then applies the style for
        /// LimitType's current value, which at this point is still the field's default.
        /// </summary>
        public LimitToastViewModel()
        {
            this.OpenCommand = new RelayCommand(OpenVipAction);
            this.IknowCommand = new RelayCommand(InkonwAction);
            this.ItemLoaded = new RelayCommand(Load);
            Title = "开通VIP可畅享所有功能";
            DetailText = "非VIP无法保存2分钟以上视频";
            LeftBtnStr = "不保存";
            RightBtnStr = "保存视频";
            IsClickSave = false;
            // The token acts as a filter, so only string messages sent with this exact token reach
            // CloseSaveVideoLimitAction; the registration is tied to this instance as recipient.
            Messenger.Default.Register<string>(this, "CloseSaveVideoLimit", CloseSaveVideoLimitAction);
            ChanageLimitToastStyle();
        }
        // 修改弹窗的样式
        public void ChanageLimitToastStyle()
        {
            // Each call sends one analytics event as well as setting the texts, so calling it
            // again for a new LimitType also logs that case's popup event; only the default branch
            // resets IsClickSave, which restarts the two-click confirmation.
            if (LimitType == LimitToastType.LimitStart) {
                NetPowAnalysisHelp.SendCusctomTorlaVex("RecordToUnLogin", "录制前登录提示");
                Title = "温馨提示";
                DetailText = "未登陆只能录制1分钟视频，如需录制更长时长的视频，请登陆。";
                LeftBtnStr = "仅录制1分钟";
                RightBtnStr = "登陆";
            }
            else if (LimitType == LimitToastType.limitHaseFile) {
                NetPowAnalysisHelp.SendCusctomTorlaVex("RecordHasTempFile", "检测到有临时文件");
                Title = "温馨提示";
                DetailText = "检测到有未保存的录制文件，是否保存？";
                LeftBtnStr = "丢弃";
                RightBtnStr = "保存";
            }
            else {
                NetPowAnalysisHelp.SendCusctomTorlaVex("RecordCompletLimit", "付费限制-弹起");
                Title = "开通VIP可畅享所有功能";
                DetailText = "非VIP无法保存2分钟以上视频";
                LeftBtnStr = "不保存";
                RightBtnStr = "保存视频";
                IsClickSave = false;
            }
        }



        /// <summary>
        /// Dispatcher.Invoke waits for the UI thread, so CloseAction and the bound properties are
        /// touched there even when the message is sent from another thread. A VIP user's dialog
        /// ignores the message and stays open; otherwise it closes with Result true. The message
        /// text itself is not used.
        /// </summary>
        private void CloseSaveVideoLimitAction(string msg)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() => {
                if (!EasyPayHelper.IsVip)
                {
                    Result = true;
                    this.CloseAction();
                }
            });
        }
        public void Load()
        {
            Console.Write("");
        }

        /// <summary>
        /// 开通vip
        /// </summary>
        public void OpenVipAction()
        {
            // 登录提示窗口
            if (LimitType == LimitToastType.LimitStart)
            {
                // 打开个人中心
                try {
                    // After the personal center returns, a non-null PaymentConfig.NPUser counts as
                    // a completed login; any exception in this block lands in the catch, which
                    // closes with Result false.
                    EasyPayHelper.ShowPersonalCenterWindow(true, System.Windows.Application.Current.MainWindow);
                    if (PaymentConfig.NPUser != null) {
                        NetPowAnalysisHelp.SendCusctomTorlaVex("RecordToUnLogin", "登录成功");
                        // 可以录制视频
                        Result = true;
                        this.CloseAction();
                    }
                    else {
                        NetPowAnalysisHelp.SendCusctomTorlaVex("RecordToUnLogin", "未登录");
                        // 不可以录制视频
                        Result = false;
                        this.CloseAction();
                    }
                }
                catch (Exception) {
                    Result = false;
                    this.CloseAction();
                }
                return;
            }
            if (LimitType == LimitToastType.limitHaseFile)
            {
                // 非VIP方式
                if (!EasyPayHelper.IsVip && PathUtils.GetFunctionOnces() <= 0) {
                    // Reached only when the user is not VIP and GetFunctionOnces returns zero or
                    // less; a VIP user or a positive count takes the else branch and closes with
                    // true at once.
                    NetPowAnalysisHelp.SendCusctomTorlaVex("RecordHasTempFile", "付费限制-保存视频(非VIP)");
                    EasyPayHelper.ShowVipWindow();

                    // IsVip is read again after ShowVipWindow returns, so a purchase made in that
                    // window turns the result to true.
                    if (EasyPayHelper.IsVip)
                    {
                        Result = true;
                        this.CloseAction();
                    }
                    else
                    {
                        Result = false;
                        this.CloseAction();
                    }
                }
                else
                {
                    Result = true;
                    this.CloseAction();
                }
                return;
            }
            // Default case: a non-VIP user gets the limit texts restored and IsClickSave cleared,
            // so a later "not save" click asks for confirmation again. If ShowVipWindow returns
            // without the user becoming VIP, the dialog stays open with Result false.
            if (!EasyPayHelper.IsVip)
            {
                IsClickSave = false;
                Result = false;
                //录制时非vip页面
                Title = "开通VIP可畅享所有功能";
                DetailText = "非VIP无法保存2分钟以上视频";
                LeftBtnStr = "不保存";
                EasyPayHelper.ShowVipWindow();
                NetPowAnalysisHelp.SendCusctomTorlaVex("RecordCompletLimit", "付费限制-保存视频(非VIP)");
                if (EasyPayHelper.IsVip)
                {
                    Result = true;
                    this.CloseAction();
                }
            }
            else {
                NetPowAnalysisHelp.SendCusctomTorlaVex("RecordCompletLimit", "付费限制-保存视频(是VIP)");
                // 可以保存  
                Result = true;
                this.CloseAction();
            }

        }
        /// <summary>
        /// 确认了解
        /// </summary>
        public void InkonwAction()
        {
            // Both prompt cases close on the first click with Result false; only the default case
            // asks for confirmation.
            if (LimitType == LimitToastType.LimitStart)
            {
                NetPowAnalysisHelp.SendCusctomTorlaVex("RecordToUnLogin", "未登录");
                Result = false;
                this.CloseAction();
            }
            else if (LimitType == LimitToastType.limitHaseFile)
            {
                NetPowAnalysisHelp.SendCusctomTorlaVex("RecordHasTempFile", "不保存");
                Result = false;
                this.CloseAction();
            }
            else {
                // Two-click confirmation, for example: the first click with IsClickSave false
                // swaps in the "are you sure" texts, logs the "not save" event and leaves the
                // dialog open; the second click finds IsClickSave true, logs the confirm event and
                // closes with Result false. RightBtnStr is left unchanged, so the other button
                // still runs OpenVipAction.
                Result = false;
                Title = "确定不保存文件吗？";
                DetailText = "未保存的视频将不可修复";
                LeftBtnStr = "确定";
                if (IsClickSave)
                {
                    NetPowAnalysisHelp.SendCusctomTorlaVex("RecordCompletLimit", "付费限制-确定不保存");
                    this.CloseAction();
                }
                else {
                    NetPowAnalysisHelp.SendCusctomTorlaVex("RecordCompletLimit", "付费限制-不保存");
                }
                // Set after the check, so the first click in this branch never closes the dialog.
                IsClickSave = true;
            }
        }

    }
}
