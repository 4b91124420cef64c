using GalaSoft.MvvmLight.Messaging;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace DalviTra
{
    public partial class LoginView : UserControl
    {
        public LoginView()
        {
            InitializeComponent();
            // Binds to the shared LoginVM instance, so a rebuilt view shows the same state.
            DataContext = LoginVM.Instance;
        }

        private void LoginView_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Each page moves focus along its own Tab list on this message.
            if (e.Key != Key.Tab) { return; }
            MessengerHelper.Send(LoginEvents.OnKeyTab);
            e.Handled = true;
        }

        private void Close_OnClick(object sender, RoutedEventArgs e)
        {
            // In the dialog, closing cancels the login; on the login page it closes the window.
            if (LoginVM.Instance.CoverLoginDialog.IsShowView)
                LoginVM.Instance.CoverLoginDialog.Close();
            else
                Window.GetWindow(this)?.Close();
        }
    }

    /// <summary>
    /// Visible while LoginVM.CurrentLoginPage is the page that the parameter names.
    /// </summary>
    public class LoginPageVisibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value?.ToString() == (string)parameter ? Visibility.Visible : Visibility.Collapsed;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
