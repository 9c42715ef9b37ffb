using System;
using System.Windows;
using NSSModel;

namespace DraveRia
{
    /// <summary>
    /// Logs in as the receiver's moderator: the moderator panel opens, or on the first
    /// authentication a new moderator password is asked for.
    /// </summary>
    public partial class AdmAuthWinInSettings : Window
    {
        public NSSServer m_Server;

        public AdmAuthWinInSettings()
        {
            InitializeComponent();
        }

        private int Authenticate(String UserName, String Password)
        {
            int result = m_Server.EnableConferenceControl(UserName, Password);
            if (result < 0)
            {
                System.Windows.MessageBox.Show("Moderator login failed", CustomerInfo.m_NssProductionName);
                return result;
            }
            Hide();
            Close();
            if (result == 1)
            {
                InitWindow.SetPwdWindow.Left = SystemParameters.PrimaryScreenWidth / 2 - InitWindow.SetPwdWindow.Width / 2;
                InitWindow.SetPwdWindow.Top = SystemParameters.PrimaryScreenHeight / 2 - InitWindow.SetPwdWindow.Height / 2;
                InitWindow.SetPwdWindow.Show();
                InitWindow.SetPwdWindow.pbPassword.Focus();
            }
            else
            {
                InitWindow.ShowAdminControlPanel();
            }
            return result;
        }

        /// <summary>
        /// The ViewShare host becomes the moderator with the password this client knows, behind
        /// the startup window; a refusal shows the main panel again.
        /// </summary>
        public void AutoLogin()
        {
            InitWindow.StartupWindow.Hide();
            if (Authenticate("admin", AppSetting.GetDefaultSetting().strAdmPwd) < 0)
                btnCancel_Click(this, null);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Authenticate(tbUserName.Text, pbPassword.Password);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            Close();
            InitWindow.MainPanel.Show();
        }

        /// <summary>
        /// The panel makes a new one on each click: closing it while it is shown is Cancel.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (IsVisible)
                InitWindow.MainPanel.Show();
        }
    }
}
