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
            btnCancel_Click(sender, e);
        }

        /// <summary>
        /// Back to the moderator's panel while this client is the moderator, else to the main panel.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            pbPassword.Clear();
            Hide();
            if (NSSServer.GetDefaultNSSServer().isAdm)
                InitWindow.ShowAdminControlPanel();
            else
                InitWindow.MainPanel.Show();
        }

        /// <summary>
        /// The window is kept for the next time: closing it while it is shown is Cancel.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!IsVisible)
                return;
            e.Cancel = true;
            btnCancel_Click(sender, null);
        }
    }
}
