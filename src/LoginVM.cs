using System;
using System.IO;
using GalaSoft.MvvmLight.Command;
using DalviTra.Manager;
using DalviTra.Start;

namespace DalviTra
{
    public enum LoginPages { Login, SCAN_LOGIN, REGISTER, FORGET, TEACHER_AUTH }

    public static class LoginEvents
    {
        public const string OnKeyTab = "LoginEvents.OnKeyTab";
        public const string MESSAGE_LOGIN_SUCCESS = "LoginEvents.MESSAGE_LOGIN_SUCCESS";
    }

    /// <summary>
    /// The login module's view model: the login form, the page shown, and the other pages' models.
    /// </summary>
    public class LoginVM : BaseVM
    {
        /// <summary>
        /// The single instance that the other pages' BackCommand and the dialog work through.
        /// </summary>
        public static LoginVM Instance { get; } = new LoginVM();

        /// <summary>
        /// Two lines, account then password, under the user's application data folder.
        /// </summary>
        static readonly string RememberFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DalviTra", "login.txt");

        public LoginVM()
        {
            LoginCommand = new RelayCommand(LoginEvent);
            ForgetCommand = new RelayCommand(() =>
            {
                // Emptied before switching, so the page never shows a previous attempt.
                ForgetPage.Cleanup();
                CurrentLoginPage = LoginPages.FORGET;
            });
            RegisterCommand = new RelayCommand(RegisterClickEvent);
            ScanCommand = new RelayCommand(() =>
            {
                // The poll of the scan page stops when the page is not SCAN_LOGIN, so the page
                // is set first.
                CurrentLoginPage = LoginPages.SCAN_LOGIN;
                ScanPage.ResetCodeImage();
            });
            BackCommand = new RelayCommand(() => CurrentLoginPage = LoginPages.Login);
        }

        public ScanPageVM ScanPage { get; } = new ScanPageVM();
        public RegisterVM RegisterPage { get; } = new RegisterVM();
        public ForgetVM ForgetPage { get; } = new ForgetVM();
        public AuthVM AuthPage { get; } = new AuthVM();
        public CoverLoginDialogVM CoverLoginDialog { get; } = new CoverLoginDialogVM();

        LoginPages currentLoginPage;
        public LoginPages CurrentLoginPage
        {
            get => currentLoginPage;
            set
            {
                currentLoginPage = value;
                RaisePropertyChanged("CurrentLoginPage");
            }
        }

        public TextHintModel Account { get; } = new TextHintModel();
        public TextHintModel Password { get; } = new TextHintModel();

        bool isRemember;
        public bool IsRemember
        {
            get => isRemember;
            set
            {
                isRemember = value;
                RaisePropertyChanged("IsRemember");
            }
        }
        bool isLoading;
        /// <summary>
        /// 登录中
        /// </summary>
        public bool IsLoading
        {
            get => isLoading;
            set
            {
                isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        public RelayCommand LoginCommand { get; }
        public RelayCommand ForgetCommand { get; }
        public RelayCommand RegisterCommand { get; }
        public RelayCommand ScanCommand { get; }
        public RelayCommand BackCommand { get; }

        /// <summary>
        /// Back to the login form, its fields reset and the remembered account filled in.
        /// </summary>
        public void InitData()
        {
            CurrentLoginPage = LoginPages.Login;
            IsLoading = false;
            // Only a file of exactly two lines counts as remembered; any other length leaves both
            // fields empty. Setting Text also clears their alerts.
            var saved = File.Exists(RememberFile) ? File.ReadAllLines(RememberFile) : new string[0];
            IsRemember = saved.Length == 2;
            Account.Text = IsRemember ? saved[0] : "";
            Password.Text = IsRemember ? saved[1] : "";
        }

        public void RegisterClickEvent()
        {
            RegisterPage.Cleanup();
            CurrentLoginPage = LoginPages.REGISTER;
        }

        private void LoginEvent()
        {
            // The account is checked first, so only one alert shows at a time.
            if (string.IsNullOrEmpty(Account.Text))
            {
                Account.Alert = "账号不能为空";
                return;
            }
            if (string.IsNullOrEmpty(Password.Text))
            {
                Password.Alert = "密码不能为空";
                return;
            }
            // Stays true until the user info arrives or either call fails through LoginFail.
            IsLoading = true;
            HttpHelper.Post(HttpParam.Login(Account.Text, Password.Text), (res, resp) =>
            {
                // Stored first, because HttpParam.GetUserInfo reads UserInfo.Token.
                UserInfo.Token = resp.GetData<TokenModel>();
                GetUserInfo((user, isDone) =>
                {
                    IsLoading = false;
                    // Written only after both calls succeed, so a failed login leaves the file as
                    // it was.
                    RememberAccount();
                    // Sent on every successful login, certified or not, before the next page is
                    // chosen.
                    MessengerHelper.Send(LoginEvents.MESSAGE_LOGIN_SUCCESS);
                    // An uncertified teacher goes to the auth page even inside the dialog, which
                    // stays open. Otherwise the dialog closes with true, or else the host moves to
                    // the main page.
                    if (!isDone)
                        CurrentLoginPage = LoginPages.TEACHER_AUTH;
                    else if (CoverLoginDialog.IsShowView)
                        CoverLoginDialog.LoginSuccess();
                    else
                        PageManager.Instance.CurrentPage = PageType.MAIN;
                    // Skipped when SensorsHelp is null.
                    SensorsInfoManager.SensorsHelp?.SendEvent(SensorsInfoManager.GetLoginInfo("密码", isDone, isDone ? "" : "未认证"));
                }, LoginFail);
            }, LoginFail);
        }

        private void LoginFail(string msg)
        {
            IsLoading = false;
            // Every failure, from login or user info and from the network or the server, is shown
            // under the password.
            Password.Alert = msg;
            SensorsInfoManager.SensorsHelp?.SendEvent(SensorsInfoManager.GetLoginInfo("密码", false, msg));
        }

        /// <summary>
        /// The remember box checked, the account and password are kept for InitData; else dropped.
        /// </summary>
        private void RememberAccount()
        {
            if (IsRemember)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(RememberFile));
                // Overwrites the whole file.
                File.WriteAllLines(RememberFile, new[] { Account.Text, Password.Text });
            }
            else if (File.Exists(RememberFile))
            {
                File.Delete(RememberFile);
            }
        }

        /// <summary>
        /// Fetches the logged-in user with UserInfo.Token; the bool tells whether the teacher's
        /// certification is done.
        /// </summary>
        public static void GetUserInfo(Action<UserModel, bool> ok, Action<string> fail)
        {
            HttpHelper.Post(HttpParam.GetUserInfo(), (res, resp) =>
            {
                var user = resp.GetData<UserModel>();
                ok(user, user.certified);
            }, fail);
        }
    }

    /// <summary>
    /// The login dialog that other modules open over the main window.
    /// </summary>
    public class CoverLoginDialogVM : BaseVM
    {
        Action<bool> finish;

        bool isShowView;
        public bool IsShowView
        {
            get => isShowView;
            set
            {
                isShowView = value;
                RaisePropertyChanged("IsShowView");
            }
        }

        public void Show(LoginPages page, Action<bool> finish)
        {
            // A second Show before Finish replaces the callback, and the earlier one is then never
            // called.
            this.finish = finish;
            // InitData sets the page to Login; the next line then chooses the requested page.
            LoginVM.Instance.InitData();
            LoginVM.Instance.CurrentLoginPage = page;
            IsShowView = true;
        }

        public void LoginSuccess() => Finish(true);

        public void Close() => Finish(false);

        private void Finish(bool success)
        {
            IsShowView = false;
            // Cleared before the call, so a second Close does not call it again. A callback that
            // calls Show keeps its new finish.
            var done = finish;
            finish = null;
            done?.Invoke(success);
        }
    }

    /// <summary>
    /// The page shown after a login whose teacher certification is still pending.
    /// </summary>
    public class AuthVM : BaseVM
    {
        public RelayCommand BackCommand => LoginVM.Instance.BackCommand;
    }
}
