/*
 * Drives login by QR code: a code is fetched, drawn from its uuid, then polled every 300 ms until
 * a token arrives, the code expires, an error occurs or the page is left. A 60-second delay under
 * the key "scan-code-login" expires the code, and each method that schedules, ends or restarts the
 * flow cancels that key first. Polling goes on only while ScanChecking is true and the polled uuid
 * equals checkingUuid, so ShowError, ResetCodeImage and ScanSuccess stop it by changing that
 * shared state. Once a token arrives, the user details are fetched and the app moves to the main
 * page, the cover dialog or teacher authentication.
 */
using GalaSoft.MvvmLight.Command;
using DalviTra.Manager;
using DalviTra.Start;

namespace DalviTra
{
    /// <summary>
    /// Reply to the code request: valid_uuid is both the text drawn into the QR image and the id
    /// that is polled.
    /// </summary>
    public class QrCodeModel
    {
        public string valid_uuid { get; set; }
    }
    /// <summary>
    /// Poll reply: a token means login is confirmed, status 2 causes a new code to be fetched, and
    /// qrcode_info names whoever has scanned.
    /// </summary>
    public class ScanResultModel
    {
        public TokenModel token { get; set; }
        public ScanUser qrcode_info { get; set; }
        public int status { get; set; }
    }
    /// <summary>
    /// The scanning user's name and avatar, shown while waiting for confirmation on the phone.
    /// </summary>
    public class ScanUser
    {
        public string name { get; set; }
        public string avatar_url { get; set; }
    }

    public class ScanPageVM : BaseVM
    {
        /// <summary>
        /// True only from the moment a code arrives until an error, a refresh or a success; polls
        /// drop out while it is false.
        /// </summary>
        private bool ScanChecking = false;
        /// <summary>
        /// The code now shown; a poll for an older one ends, so a refresh leaves one loop.
        /// </summary>
        private string checkingUuid;

        /// <summary>
        /// Starts transparent so that nothing shows before the first code arrives.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapImage codeImage = ImageUtils.TransparentBitmapImage;

        /// <summary>
        /// 二维码图片
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage CodeImage
        {
            get => codeImage;
            set
            {
                codeImage = value;
                RaisePropertyChanged("CodeImage");
            }
        }
        private bool ifShowLoading;
        /// <summary>
        /// 是否显示Loading
        /// </summary>
        public bool IfShowLoading
        {
            get => ifShowLoading;
            set
            {
                ifShowLoading = value;
                RaisePropertyChanged("IfShowLoading");
            }
        }
        private bool ifShowCodeRefresh;
        /// <summary>
        /// 是否显示刷新按钮
        /// </summary>
        public bool IfShowCodeRefresh
        {
            get => ifShowCodeRefresh;
            set
            {
                ifShowCodeRefresh = value;
                RaisePropertyChanged("IfShowCodeRefresh");
            }
        }
        string refreshAlertText = "";
        /// <summary>
        /// 刷新提示
        /// </summary>
        public string RefreshAlertText
        {
            get => refreshAlertText;
            set
            {
                refreshAlertText = value;
                RaisePropertyChanged("RefreshAlertText");
            }
        }
        bool ifScanSuccess;
        /// <summary>
        /// 扫码成功
        /// </summary>
        public bool IfScanSuccess
        {
            get => ifScanSuccess;
            set
            {
                ifScanSuccess = value;
                // ScanText is rewritten on every set, so resetting to false also restores the scan
                // prompt.
                if (IfScanSuccess)
                {
                    ScanText = "请在手机上确认登录";
                }
                else
                {
                    ScanText = $"用{GlobalConfig.ProductName}APP，扫一扫即可登录使用";
                }
                RaisePropertyChanged("IfScanSuccess");
            }
        }
        string userName = "";
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName
        {
            get => userName;
            set
            {
                userName = value;
                RaisePropertyChanged("UserName");
            }
        }
        string userHead = "";
        /// <summary>
        /// 用户头像
        /// </summary>
        public string UserHead
        {
            get => userHead;
            set
            {
                userHead = value;
                RaisePropertyChanged("UserHead");
            }
        }
        string scanText = "";
        /// <summary>
        /// 扫描提示
        /// </summary>
        public string ScanText
        {
            get => scanText;
            set
            {
                scanText = value;
                RaisePropertyChanged("ScanText");
            }
        }

        RelayCommand refreshCodeImage;
		public RelayCommand RefreshCodeImage
		{
			get
			{
				return refreshCodeImage ?? (refreshCodeImage = new RelayCommand(RefreshCodeImageEvent));
			}
		}
		private void RefreshCodeImageEvent()
		{
			// The refresh button restarts the whole flow with a new code.
			ResetCodeImage();
        }
        RelayCommand toDownloadApp;
        public RelayCommand ToDownloadApp
        {
            get
            {
                return toDownloadApp ?? (toDownloadApp = new RelayCommand(ToDownloadAppEvent));
            }
        }
        private void ToDownloadAppEvent()
        {
            // Hands off to LoginVM.Instance.RegisterClickEvent.
            LoginVM.Instance.RegisterClickEvent();
        }
        public RelayCommand BackCommand => LoginVM.Instance.BackCommand;
        /// <summary>
        /// 重新刷新二维码
        /// </summary>
        public void ResetCodeImage()
        {
            // ScanChecking goes false first, so a poll reply for the old code that is still in
            // flight is dropped before the new code is requested.
            ScanChecking = false;
            IfShowLoading = false;
            IfScanSuccess = false;
            IfShowCodeRefresh = false;
            RequireCodeImage();
        }
        public void ShowError(string text)
        {
            // Used for a failed fetch, an expired code and a failed user-info request. It cancels
            // the expiry, shows the refresh button with the text, and clearing ScanChecking ends
            // polling at its next check.
            TimerHelper.CancelDelay("scan-code-login");
            RefreshAlertText = text;
            IfShowCodeRefresh = true;
            IfShowLoading = false;
            IfScanSuccess = false;
            ScanChecking = false;
        }
        public void ShowScaned(string name,string head)
        {
            // Polls repeat while waiting, so this guard fills in the name and avatar once per
            // code. ResetCodeImage and ShowError clear IfScanSuccess, so the next code can show
            // them again.
            if (IfScanSuccess) { return; }
            UserName = name;
            UserHead = head;
            IfScanSuccess = true;
            IfShowCodeRefresh = false;
            IfShowLoading = false;
        }
        /// <summary>
        /// 设置二维码失效时间
        /// </summary>
        public void DelayUnable()
        {
            // Cancelling first drops any earlier expiry, so the 60000 ms count starts from the
            // newest code.
            TimerHelper.CancelDelay("scan-code-login");
            TimerHelper.Deley(60000, () =>
            {
                // Does nothing if the user has already left the scan page.
                if (LoginVM.Instance.CurrentLoginPage != LoginPages.SCAN_LOGIN)
                {
                    return;
                }
                ShowError("二维码已过期，重新刷新");
            }, "scan-code-login");
        }
        /// <summary>
        /// 获取二维码图片
        /// </summary>
        private void RequireCodeImage()
        {
            TimerHelper.CancelDelay("scan-code-login");
            IfShowLoading = true;
            // Clears the old image so that an expired code is not shown while the new one loads.
            CodeImage = ImageUtils.TransparentBitmapImage;
            HttpHelper.Post(HttpParam.GetCodeImage(),
                (resStr, res) =>
                {
                    IfShowLoading = false;
                    var data = res.GetData<QrCodeModel>();
                    CodeImage = Utils.QRCoderHelper.Create(data.valid_uuid);
                    DelayUnable();
                    ScanChecking = true;
                    // checkingUuid is set before the first poll, so polls for any earlier code
                    // fail the uuid check and stop.
                    checkingUuid = data.valid_uuid;
                    CheckIfLoginSuccess(data.valid_uuid);
                },
                err => ShowError("获取二维码失败，重新刷新"));
        }
        /// <summary>
        /// 检测是否登录成功
        /// </summary>
        /// <param name="valid_uuid"></param>
        public void CheckIfLoginSuccess(string valid_uuid)
        {
            // Leaving the scan page, or a newer code, ends the poll loop, because no further delay
            // is scheduled.
            if (LoginVM.Instance.CurrentLoginPage != LoginPages.SCAN_LOGIN) { return; }
            // A call whose uuid is no longer current sends nothing and schedules nothing.
            if (ScanChecking && valid_uuid == checkingUuid) //检查是否已经登录
            {
                HttpHelper.Post(HttpParam.CheckIfScan(valid_uuid),
                   (resStr, res) =>
                   {
                       // Checked again on the reply, since a refresh, an error or a success can
                       // happen while the request is out.
                       if (!ScanChecking || valid_uuid != checkingUuid) { return; }
                       var data = res.GetData<ScanResultModel>();
                       // A token takes precedence over status and scan info.
                       if (data.token != null)//已登录
                       {
                           UserInfo.Token = data.token;
                           ScanSuccess();
                           return;
                       }
                       if (data.status == 2)//失效
                       {
                            //刷新二维码
                            ResetCodeImage();
                           return;
                       }
                       if (data.qrcode_info != null)
                       {
                           ShowScaned(data.qrcode_info.name, data.qrcode_info.avatar_url);
                       }
                       // Any other reply, including one that only shows who scanned, polls again
                       // after 300 ms; a failed request retries the same way.
                       TimerHelper.Deley(300, () => CheckIfLoginSuccess(valid_uuid));
                   }, err => TimerHelper.Deley(300, () => CheckIfLoginSuccess(valid_uuid)));
            }
        }
        /// <summary>
        /// 扫码成功
        /// </summary>
        public void ScanSuccess()
        {
            // Polling and expiry stop before the 1000 ms wait, so neither can show an error while
            // login proceeds.
            ScanChecking = false;
            TimerHelper.CancelDelay("scan-code-login");
            this.ScanText = "正在登录中...";
            TimerHelper.Deley(1000, () =>
            {
                LoginVM.GetUserInfo((UserModel user, bool isDone) =>
                {
                    MessengerHelper.Send(LoginEvents.MESSAGE_LOGIN_SUCCESS);
                    //到达提示
                    ScanText = "登陆成功";
                    //是否审核完成
                    if (isDone)
                    {
                        // If the cover login dialog is showing, it is told of the success;
                        // otherwise the app switches to the main page.
                        if (LoginVM.Instance.CoverLoginDialog.IsShowView)
                        {
                            LoginVM.Instance.CoverLoginDialog.LoginSuccess();
                        }
                        else
                        {
                            PageManager.Instance.CurrentPage = PageType.MAIN;
                        }
                        SensorsInfoManager.SensorsHelp?.SendEvent(SensorsInfoManager.GetLoginInfo("扫码", true, ""));
                        return;
                    }
                    //教师认证
                    LoginVM.Instance.CurrentLoginPage = LoginPages.TEACHER_AUTH;
                    SensorsInfoManager.SensorsHelp?.SendEvent(SensorsInfoManager.GetLoginInfo("扫码", false, "未认证"));
                }, (string msg) =>
                {
                    // A failure to fetch user info shows the refresh button; polling has already
                    // stopped.
                    ShowError("获取用户信息出错，重新刷新");
                    SensorsInfoManager.SensorsHelp?.SendEvent(SensorsInfoManager.GetLoginInfo("扫码", false, msg));
                });
            });
        }

    }

}
