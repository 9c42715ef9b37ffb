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
        /// <summary>
        /// Closing it without a choice ends the program.
        /// </summary>
        public DiagConfirmation()
        {
            InitializeComponent();
            Closed += delegate (object sender, System.EventArgs e)
            {
                if (DialogResult != true)
                    Application.Current.Shutdown();
            };
        }

        private void KeepChoice()
        {
            if (cbDontShowAgain.IsChecked != true)
                return;
            RegistryKey settingKey = Registry.CurrentUser.OpenSubKey(AppSetting.GetDefaultSetting().RegistryKey, true);
            if (settingKey != null)
            {
                settingKey.SetValue("DontShowAgain", "YES");
                settingKey.Close();
            }
        }

        /// <summary>
        /// The self test plays through the panel, so the receiver list is shown as for Continue.
        /// </summary>
        private void btnSelfTest_Click(object sender, RoutedEventArgs e)
        {
            btnContinue_Click(sender, e);
            InitWindow.GetSelfTester();
        }

        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            KeepChoice();
            DialogResult = true;
            InitWindow.SetupWindowSF = new SetupWindow();
            InitWindow.SetupWindowSF.Show();
        }
    }
}
