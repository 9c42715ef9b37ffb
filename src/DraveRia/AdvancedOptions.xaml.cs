/*
 * Loads the shared settings into the controls when the window is built. OK copies each control
 * back, keeps the old number when a numeric box holds no whole number, saves the settings and asks
 * the main panel to apply them. Cancel and the window's close button leave the settings object as
 * it was. The pin code and root path are stored exactly as typed.
 */
using System.Windows;

namespace DraveRia
{
    /// <summary>
    /// The encoder and file-sharing options: OK stores them and hands them to the engine.
    /// </summary>
    public partial class AdvancedOptions : Window
    {
        /// <summary>
        /// The controls are filled from this object, and only OK writes back into it, so Cancel
        /// discards every edit.
        /// </summary>
        private AppSetting m_Setting = AppSetting.GetDefaultSetting();

        public AdvancedOptions()
        {
            InitializeComponent();
            cbDisableAero.IsChecked = m_Setting.m_bDisableAero;
            tbFPSConstraint.Text = m_Setting.m_iFPSConstraint.ToString();
            cbEnableHWEncoder.IsChecked = m_Setting.m_bEnableHWEncoder;
            cbHWEncIdx.SelectedIndex = m_Setting.m_iHWEncIdx;
            cbEOProfile.SelectedIndex = m_Setting.m_iEO_ProfileIdx;
            tbEOBitRate.Text = m_Setting.m_iEO_BitRate.ToString();
            cbDisableOverlayBlending.IsChecked = m_Setting.m_bDisableOverlayBlending;
            cbFileShareEnable.IsChecked = m_Setting.m_bFileShareEnable;
            tbFileSharePinCode.Text = m_Setting.m_FileSharePinCode;
            tbFileShareRootPath.Text = m_Setting.m_FileShareRootPath;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Comparing with true turns both an unchecked box and the indeterminate null into
            // false.
            m_Setting.m_bDisableAero = cbDisableAero.IsChecked == true;
            int value;
            // Text such as "30fps" or an empty box fails the parse and keeps the stored value.
            // "25" stores 25.
            if (int.TryParse(tbFPSConstraint.Text, out value))
                m_Setting.m_iFPSConstraint = value;
            m_Setting.m_bEnableHWEncoder = cbEnableHWEncoder.IsChecked == true;
            // The combo's index is stored as it is, including -1 when nothing is selected.
            m_Setting.m_iHWEncIdx = cbHWEncIdx.SelectedIndex;
            m_Setting.m_iEO_ProfileIdx = cbEOProfile.SelectedIndex;
            if (int.TryParse(tbEOBitRate.Text, out value))
                m_Setting.m_iEO_BitRate = value;
            m_Setting.m_bDisableOverlayBlending = cbDisableOverlayBlending.IsChecked == true;
            m_Setting.m_bFileShareEnable = cbFileShareEnable.IsChecked == true;
            m_Setting.m_FileSharePinCode = tbFileSharePinCode.Text;
            m_Setting.m_FileShareRootPath = tbFileShareRootPath.Text;

            // The settings are saved before the main panel is asked to apply them.
            AppSetting.SaveSetting(m_Setting);
            InitWindow.MainPanel.RestoreSetting();
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
