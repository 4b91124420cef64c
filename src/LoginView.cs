using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using System.Windows.Controls;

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
    }
}
