using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using IxroVo;
using NSSModel;

namespace DraveRia
{
    /// <summary>
    /// Lists in a window's list the receivers that PMSystem's scan reports, and logs in to one of
    /// them: the window hides and the main panel plays, or WarningWindow tells of the failure.
    /// With auto login, the first receiver reported within InitWindow.m_WaitingTime seconds is
    /// logged in to with the default login code. Closing the window before a login ends the
    /// program.
    /// </summary>
    public class ReceiverLogin
    {
        private Window m_Window;
        private ListBox m_Receivers;
        private DispatcherTimer m_AutoLoginTimer = null;

        public ReceiverLogin(Window LoginWindow, ListBox Receivers, bool bAutoLogin, bool bStartScan)
        {
            m_Window = LoginWindow;
            m_Receivers = Receivers;
            m_Window.Closed += delegate (object sender, EventArgs e) { Application.Current.Shutdown(); };
            NotificationManagerManaged.defaultNotificationManager().AddNotification("PM_Notification_Belongings_Scan_Status", OnReceiverFound);
            if (bAutoLogin)
            {
                m_AutoLoginTimer = new DispatcherTimer();
                m_AutoLoginTimer.Interval = TimeSpan.FromSeconds(InitWindow.m_WaitingTime);
                m_AutoLoginTimer.Tick += delegate (object sender, EventArgs e)
                {
                    m_AutoLoginTimer.Stop();
                    new WarningWindow().Show();
                };
                m_AutoLoginTimer.Start();
            }
            if (bStartScan)
                NSSServer.GetDefaultNSSServer().GetPMSystem().StartScanBelongings();
        }

        /// <summary>
        /// Comes on the engine's thread.
        /// </summary>
        private void OnReceiverFound(Dictionary<string, object> Info)
        {
            BelongingsRecordManaged record = (BelongingsRecordManaged)Info["RECORD"];
            m_Window.Dispatcher.BeginInvoke(new Action(delegate ()
            {
                ListBoxItem item = new ListBoxItem();
                item.Content = record.m_Name + "  (" + record.m_Address + ")";
                item.Tag = record;
                m_Receivers.Items.Add(item);
                if (m_AutoLoginTimer != null && m_AutoLoginTimer.IsEnabled)
                {
                    m_AutoLoginTimer.Stop();
                    LogIn(record, InitWindow.sDefaultLoginPwd);
                }
            }));
        }

        /// <summary>
        /// Logs in to the receiver selected in the list; nothing while none is.
        /// </summary>
        public void LogInSelected(String LoginCode)
        {
            ListBoxItem item = m_Receivers.SelectedItem as ListBoxItem;
            if (item != null)
                LogIn((BelongingsRecordManaged)item.Tag, LoginCode);
        }

        private void LogIn(BelongingsRecordManaged Record, String LoginCode)
        {
            Record.m_Password = LoginCode;
            PMPlayerError err = NSSServer.GetDefaultNSSServer().Login(Record);
            if (err != PMPlayerError.kPMSError_NoError)
            {
                PMSystem.OutputDebugMessage_F("Login to {0} failed: {1}", Record.m_Address, err);
                new WarningWindow().Show();
                return;
            }
            m_Window.Hide();
            InitWindow.MainPanel.AutoPlay();
        }
    }
}
