/*
 * Cycles keyboard focus through a fixed list of controls on the AuthView page, whose DataContext
 * is LoginVM.Instance.AuthPage. LoginView sends LoginEvents.OnKeyTab on each Tab press and marks
 * the key handled. The handler registered here then finds which listed control holds focus and
 * focuses the next one, wrapping to the first. IsElementFocused and ElementFocus match the same
 * control types, so the lookup and the move agree on which controls they can handle.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DalviTra
{
    public partial class AuthView : UserControl
    {
        /// <summary>
        /// Tab order for this page, filled once by InitElementList. It must hold at least one
        /// control, because the handler reads index 0.
        /// </summary>
        List<ContentControl> TabElementList;

        public AuthView()
        {
            InitializeComponent();
            DataContext = LoginVM.Instance.AuthPage;
            // With btnBack as the only entry, every Tab lands on btnBack. Nothing focused gives
            // -1, and btnBack focused gives index 0, which equals Count - 1.
            InitElementList(btnBack);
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
                // Focus outside the list (-1) and focus on the last control both restart at index
                // 0.
                if (focused == -1 || focused == TabElementList.Count - 1)
                    ElementFocus(TabElementList[0]);
                else
                    ElementFocus(TabElementList[focused + 1]);
            });
        }

        /// <summary>
        /// Controls whose type matches no case report false and so count as unfocused.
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
        /// Controls whose type matches no case get no Focus call, so Tab leaves focus where it was.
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
