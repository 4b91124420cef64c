using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;

namespace DalviTra
{
    /// <summary>
    /// What the host imports from the login module under the contract name "IloginManager".
    /// </summary>
    public interface IloginManager
    {
        UserControl GetLoginPage();
        UserControl GetSubPage(string subKey);
        void LoginDialog(Action<bool> finish);
    }

    public enum PageType { Login, MAIN }

    /// <summary>
    /// The host shows the page that CurrentPage names.
    /// </summary>
    public class PageManager : ObservableObject
    {
        public static PageManager Instance { get; } = new PageManager();
        PageType currentPage;
        public PageType CurrentPage
        {
            get => currentPage;
            set
            {
                currentPage = value;
                RaisePropertyChanged("CurrentPage");
            }
        }
    }

    public static class ToolsGlobalParams
    {
        /// <summary>
        /// The host window's content panel; dialogs are laid over it.
        /// </summary>
        public static FrameworkElement MainWindowContent { get; set; }
    }

    public static class PrepareGlobalParams
    {
        /// <summary>
        /// The host window moves on a mouse press while this is set.
        /// </summary>
        public static bool IsEnableWindowPressMove { get; set; }
    }

    public class WindowStateManager
    {
        public static WindowStateManager Instance { get; } = new WindowStateManager();

        public Size GetLoginSize()
        {
            var content = ToolsGlobalParams.MainWindowContent;
            return new Size(content.ActualWidth, content.ActualHeight);
        }
    }

    /// <summary>
    /// Counts the checked views that are visible, so that a host's embedded browser, which draws
    /// above WPF, can hide while any of them is shown.
    /// </summary>
    public static class AlertViewCheckManager
    {
        static readonly HashSet<UIElement> shown = new HashSet<UIElement>();
        public static bool IsAlertShow => shown.Count > 0;
        public static event Action<bool> AlertShowChanged;

        public static void CheckWithCefHide(UIElement view)
        {
            view.IsVisibleChanged += (s, e) =>
            {
                if ((bool)e.NewValue)
                    shown.Add(view);
                else
                    shown.Remove(view);
                AlertShowChanged?.Invoke(IsAlertShow);
            };
        }
    }

    public class DalviTraTypeParams
    {
        public static DalviTraTypeParams Instance { get; } = new DalviTraTypeParams();
        public string Title { get; set; } = "DalviTra教师端";
    }

    public class MsgBase
    {
        /// <summary>
        /// What the receiver calls with its result, if anything.
        /// </summary>
        public object callBack { get; set; }
    }

    public static class CommonEvents
    {
        public const string Login = "CommonEvents.Login";
    }

    public static class MessengerHelper
    {
        public static void Register(object recipient, string token, Action<MsgBase> action)
        {
            Messenger.Default.Register(recipient, token, action);
        }

        public static void Send(string token, MsgBase msg = null)
        {
            Messenger.Default.Send(msg ?? new MsgBase(), token);
        }
    }
}
