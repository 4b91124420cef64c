/*
 * Provides the login page and the modal login dialog, exported through MEF under the contract
 * "IloginManager". Both views are cached through WeakReference, so a live instance is reused and a
 * collected one is rebuilt. A CommonEvents.Login message opens the dialog and passes the bool
 * result to the sender's callback.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;

namespace DalviTra
{
    [Export("IloginManager", typeof(IloginManager))]
    public class LoginManager : IloginManager
    {
        WeakReference weakView;
        WeakReference weakDialogView;
        public LoginManager()
        {
            // msg.callBack is cast to Action<object>, so the bool result reaches it boxed; a null
            // callback is skipped.
            MessengerHelper.Register(this, CommonEvents.Login, (msg) =>
            {                
                LoginDialog((succ) => {
                    ((Action<object>)msg.callBack)?.Invoke(succ);
                });
            });
        }
        public UserControl GetLoginPage()
        {
            if(PageManager.Instance.CurrentPage == PageType.Login)
            {
                // This runs before the cache check, so even a reused view gets freshly initialised
                // data whenever the current page is Login.
                LoginVM.Instance.InitData();
            }
            if (weakView != null && weakView.Target is UserControl cur)
                return cur;
            var view = new LoginView();
            weakView = new WeakReference(view);
            return view;
        }
        public UserControl GetSubPage(string subKey)
        {
            // Returns null for every key.
            return null;
        }

        public void LoginDialog(Action<bool> finish)
        {
            UserControl dialog = null;
            if (weakDialogView != null && weakDialogView.Target is UserControl cur)
                dialog = cur;
            else
            {
                dialog = new CoverLoginDialog();
                weakDialogView = new WeakReference(dialog);
                //隐藏的时候 删除 dialog
                dialog.IsVisibleChanged += (s, e) =>
                {
                    // The handler is attached only when a new dialog is built, so reused dialogs
                    // never stack duplicate handlers. It removes the dialog only once hidden,
                    // loaded and hosted in a Panel.
                    if (dialog.Visibility != Visibility.Visible && dialog.IsLoaded && dialog.Parent is Panel p)
                    {
                        p.Children.Remove(dialog);
                    }
                };
            }

            if (ToolsGlobalParams.MainWindowContent is Panel panel)
            {
                // Removing and re-adding places the dialog last in Children, which draws it above
                // its siblings.
                if (panel.Children.Contains(dialog))
                {
                    panel.Children.Remove(dialog);
                }
                panel.Children.Add(dialog);
            }

            // Show runs even when MainWindowContent is not a Panel and the dialog was never added.
            LoginVM.Instance.CoverLoginDialog.Show(LoginPages.Login, (success) =>
            {
                finish?.Invoke(success);
            });
        }
    }

}
