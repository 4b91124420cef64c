/*
 * Drives the login form, bound directly to LoginVM.Instance. Tab presses, arriving as
 * LoginEvents.OnKeyTab, cycle focus through the account field, the password field and the login
 * button. Once loaded, the control shows DalviTraTypeParams.Instance.Title with a space between
 * every character. The GotFocus and LostFocus handlers toggle
 * PrepareGlobalParams.IsEnableWindowPressMove, so the flag is true only while the control raising
 * those events has focus.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DalviTra
{
    public partial class LoginInputView : UserControl
    {
        List<ContentControl> TabElementList;
        public LoginInputView()
        {
            InitializeComponent();
            DataContext = LoginVM.Instance;
            // The cycle runs txtAccount → txtPassword → btnLogin → txtAccount. Tab with nothing
            // listed focused starts at txtAccount.
            InitElementList(txtAccount, txtPassword, btnLogin);
            AnimationHelper.SetRotateAnim(loadingIco, 1);
            Loaded += (sender, e) =>
            {
                var s = DalviTraTypeParams.Instance.Title;
                // The loop walks backwards so that inserting a space never shifts the characters
                // not yet visited. For "ABC": i=2 gives "AB C", then i=1 gives "A B C". It stops
                // before index 0, so no leading space is added, and a title of zero or one
                // character is left unchanged.
                for (int i = s.Length - 1; i > 0; i--)
                { 
                    s = s.Insert(i, " ");
                } 
                TitleText.Text = s;
            };
        }

        void InitElementList(params ContentControl[] obj)
        {
            TabElementList = new List<ContentControl>(obj);          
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
                // Index Count - 1 (btnLogin) and -1 both send focus back to txtAccount.
                if (focused == -1 || focused == TabElementList.Count - 1)
                    ElementFocus(TabElementList[0]);
                else
                    ElementFocus(TabElementList[focused + 1]);
            });
        }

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

        private void Txt_GotFocus(object sender, RoutedEventArgs e)
        {
            // Set true here and reset in Txt_LostFocus; the two handlers must stay paired or the
            // flag stays on.
            PrepareGlobalParams.IsEnableWindowPressMove = true;
        }

        private void Txt_LostFocus(object sender, RoutedEventArgs e)
        {
            PrepareGlobalParams.IsEnableWindowPressMove = false;
        }
    }
}
