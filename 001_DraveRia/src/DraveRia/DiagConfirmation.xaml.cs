using System.Windows;
using Microsoft.Win32;

namespace DraveRia
{
    /// <summary>
    /// Asks whether to run the self test or go on to the receivers; "don't show again" is kept
    /// under the settings key as DontShowAgain = YES.
    /// </summary>
    public partial class DiagConfirmation : Window
    {
        public DiagConfirmation()
        {
            InitializeComponent();
        }

        private void KeepChoice()
        {
            if (cbDontShowAgain.IsChecked != true)
                return;
            RegistryKey settingKey = Registry.CurrentUser.OpenSubKey(AppSetting.GetDefaultSetting().RegistryKey, true);
            if (settingKey != null)
                settingKey.SetValue("DontShowAgain", "YES");
        }

        private void btnSelfTest_Click(object sender, RoutedEventArgs e)
        {
            KeepChoice();
            Close();
            InitWindow.GetSelfTester();
        }

        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            KeepChoice();
            Close();
            InitWindow.SetupWindowSF = new SetupWindow();
            InitWindow.SetupWindowSF.Show();
        }
    }
}
