using System.Windows;

namespace DraveRia
{
    /// <summary>
    /// The first window in Normal mode: the receivers found and the login code. In the other modes
    /// InitWindow keeps it hidden and starts the scan, and it logs in by itself.
    /// </summary>
    public partial class SetupWindow : Window
    {
        private ReceiverLogin m_Login;

        public SetupWindow()
        {
            InitializeComponent();
            bool bNormal = AppSetting.GetDefaultSetting().m_essmMode == Utility.eScreenShareMode.Normal;
            m_Login = new ReceiverLogin(this, lbReceivers, !bNormal, bNormal);
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            m_Login.LogInSelected(tbLoginCode.Text);
        }
    }
}
