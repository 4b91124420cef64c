/*
 * Shows the login dialog over the main window, bound to LoginVM.Instance.CoverLoginDialog.
 */
using System.Windows;
using System.Windows.Controls;

namespace DalviTra
{
    public partial class CoverLoginDialog : UserControl
    {
        public CoverLoginDialog()
        {
            InitializeComponent();
            AlertViewCheckManager.CheckWithCefHide(this);
            DataContext = LoginVM.Instance.CoverLoginDialog;
        }

        private void CoverLoginDialog_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        { 
            // Only on becoming visible is the inner view resized to the current login size, so
            // each showing picks up the latest size.
            if(e.NewValue is bool b && b)
            { 
                var size = WindowStateManager.Instance.GetLoginSize();
                view.Width = size.Width;
                view.Height = size.Height;
            }
        }
    }
}
