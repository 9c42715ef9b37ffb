using System.Windows;

namespace DraveRia
{
    /// <summary>
    /// The first window of the saved-pairing modes: the receivers found and the login code. It
    /// starts the scan; in GoShare_MultiSaved and ViewShare, InitWindow keeps it hidden and it logs
    /// in by itself.
    /// </summary>
    public partial class PairingWindow : Window
    {
        private ReceiverLogin m_Login;

        public PairingWindow()
        {
            InitializeComponent();
            bool bShown = AppSetting.GetDefaultSetting().m_essmMode == Utility.eScreenShareMode.Normal_MultiSaved;
            m_Login = new ReceiverLogin(this, lbReceivers, !bShown, true);
        }

        /// <summary>
        /// The width of the small background image.
        /// </summary>
        public double Background_Small_Width
        {
            get { return imBackground.Width; }
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            m_Login.LogInSelected(tbLoginCode.Text);
        }
    }
}
