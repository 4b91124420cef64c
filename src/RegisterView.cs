/*
 * Adds Tab navigation to the RegisterView page, whose DataContext is
 * LoginVM.Instance.RegisterPage. The page listens for LoginEvents.OnKeyTab. It locates the focused
 * control in TabElementList through IsElementFocused, then moves focus to the following entry
 * through ElementFocus, wrapping at the end. The two helpers share the same set of type cases.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DalviTra
{
    /// <summary>
    /// RegisterView.xaml 的交互逻辑
    /// </summary>
    public partial class RegisterView : UserControl
    {
        /// <summary>
        /// Holds the controls in Tab order; index 0 is always read on wrap, so the list cannot be
        /// empty.
        /// </summary>
        List<ContentControl> TabElementList;
        public RegisterView()
        {
            InitializeComponent();
            DataContext = LoginVM.Instance.RegisterPage;
            // Only btnBack is listed, so each Tab focuses btnBack, whether nothing was focused
            // (-1) or btnBack already was (0 = Count - 1).
            InitElementList(btnBack);
        }

        void InitElementList(params ContentControl[] obj)
        {
            TabElementList = new List<ContentControl>(obj);
            // The handler reads TabElementList on each message, so controls added to the list
            // later join the cycle.
            MessengerHelper.Register(this, LoginEvents.OnKeyTab, (msg) =>
            {
                var focused = -1;
                for (int i = 0; i < TabElementList.Count; i++)
                {
                    if (IsElementFocused(TabElementList[i]))
                    {
                        focused = i;
                        break;
                    }
                }
                if (focused == -1 || focused == TabElementList.Count - 1)
                    ElementFocus(TabElementList[0]);
                else
                    ElementFocus(TabElementList[focused + 1]);
            });
        }

        /// <summary>
        /// A control of any other type reports false here and is treated as unfocused.
        /// </summary>
        bool IsElementFocused(UIElement element)
        {
            var res = false;
            switch (element)
            {
                case ComboBoxWithHeader c:
                    res = c.IsFocused;
                    break;
                case TextBoxWithHint t:
                    res = t.IsFocused;
                    break;
                case PasswordBoxWithHint p:
                    res = p.IsFocused;
                    break;
                case Button b:
                    res = b.IsFocused;
                    break;
                case CheckBox c1:
                    res = c1.IsFocused;
                    break;
            }
            return res;
        }

        /// <summary>
        /// A control of any other type receives no Focus call.
        /// </summary>
        void ElementFocus(UIElement element)
        {
            switch (element)
            {
                case ComboBoxWithHeader c:
                    c.Focus();
                    break;
                case TextBoxWithHint t:
                    t.Focus();
                    break;
                case PasswordBoxWithHint p:
                    p.Focus();
                    break;
                case Button b:
                    b.Focus();
                    break;
                case CheckBox c1:
                    c1.Focus();
                    break;
            }
        }

    }
}
