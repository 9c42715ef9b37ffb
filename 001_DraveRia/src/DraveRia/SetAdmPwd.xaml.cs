using System.Windows;
using NSSModel;

namespace DraveRia
{
    /// <summary>
    /// Sets the receiver's moderator password.
    /// </summary>
    public partial class SetAdmPwd : Window
    {
        public SetAdmPwd()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            AppSetting setting = AppSetting.GetDefaultSetting();
            if (NSSServer.GetDefaultNSSServer().ChangeAdminPassword(setting.strAdmPwd, pbPassword.Password) == 0)
                setting.strAdmPwd = pbPassword.Password;
            pbPassword.Clear();
            Hide();
            InitWindow.MainPanel.Show();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            pbPassword.Clear();
            Hide();
            InitWindow.MainPanel.Show();
        }

        /// <summary>
        /// The window is kept for the next time: closing it is Cancel.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            btnCancel_Click(sender, null);
        }
    }
}
