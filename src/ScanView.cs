using System.Windows.Controls;

namespace DalviTra
{
    /// <summary>
    /// The QR-code login page: the code, its loading and refresh states, and who scanned it.
    /// </summary>
    public partial class ScanView : UserControl
    {
        public ScanView()
        {
            InitializeComponent();
            DataContext = LoginVM.Instance.ScanPage;
        }
    }
}
