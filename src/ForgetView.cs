/*
 * Gives the ForgetView page Tab navigation, with LoginVM.Instance.ForgetPage as its DataContext.
 * On each LoginEvents.OnKeyTab message, the registered handler scans the seven listed controls in
 * order for the focused one and focuses its successor, wrapping from the last back to btnBack.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DalviTra
{
    public partial class ForgetView : UserControl
    {
        List<ContentControl> TabElementList;
        public ForgetView()
        {
            InitializeComponent();
            DataContext = LoginVM.Instance.ForgetPage;
            // Order matters: with pwd2 (index 5) focused, Tab goes to btnSubmit (6). From
            // btnSubmit, 6 equals Count - 1, so focus wraps to btnBack (0).
            InitElementList(btnBack, txtPhoneNumber, txtPhoneCode, btnPhoneCode, pwd1, pwd2, btnSubmit);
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
                // -1 covers focus resting outside the list, for example on a control not in it, so
                // Tab then starts at btnBack.
                if (focused == -1 || focused == TabElementList.Count - 1)
                    ElementFocus(TabElementList[0]);
                else
                    ElementFocus(TabElementList[focused + 1]);
            });

        }

        /// <summary>
        /// There is no CheckBox case here, so any unmatched control, a CheckBox included, reports
        /// false.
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
            }
            return res;
        }

        /// <summary>
        /// An unmatched type is skipped silently and focus does not move.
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
            }
        }

    }
}
