/*
 * Start parses the cycle count and runs the test on a background thread. In each cycle, the thread
 * clicks play through Dispatcher.Invoke on the moderator panel while isAdm is set, or on the main
 * panel otherwise. It then polls FeatureStatus until Running, clicks stop, and polls until None. A
 * cycle passes only when both states arrive in time. SetPanel must be called before Start.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using NSSModel;
using ThreadMessaging.Messages;

namespace DraveRia
{
    /// <summary>
    /// Plays and stops the mirror on the panel a given number of times, from a worker thread that
    /// waits for each state the receiver reports.
    /// </summary>
    public partial class SelfTestWindow : Window
    {
        /// <summary>
        /// Each wait polls every 100 ms, so one cycle can wait up to 20 s for Running and 20 s more
        /// for None.
        /// </summary>
        private const int kStateTimeoutSeconds = 20;
        private PanelForm m_Panel;
        private AdminControlPanel m_AdmPanel;

        public SelfTestWindow()
        {
            InitializeComponent();
        }

        public void SetPanel(PanelForm Panel, AdminControlPanel AdmPanel)
        {
            m_Panel = Panel;
            m_AdmPanel = AdmPanel;
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            int count;
            // A count that is not a number, or is zero or negative, does nothing and leaves Start
            // enabled.
            if (!int.TryParse(tbLoopCount.Text, out count) || count <= 0)
                return;
            btnStart.IsEnabled = false;
            Thread worker = new Thread(RunPlayStopTest);
            // A background thread does not keep the process alive when the program exits mid-test.
            worker.IsBackground = true;
            worker.Start(new MSG_PlayStopTest(count));
        }

        private void RunPlayStopTest(object Message)
        {
            MSG_PlayStopTest test = (MSG_PlayStopTest)Message;
            int passed = 0;
            for (int i = 0; i < test.LoopCount; i++)
            {
                Dispatcher.Invoke(new Action(delegate ()
                {
                    // isAdm is read on every click, so each cycle goes to whichever panel matches
                    // the role at that moment.
                    if (NSSServer.GetDefaultNSSServer().isAdm)
                        m_AdmPanel.imPlay_MouseLeftButtonDown(null, null);
                    else
                        m_Panel.imPlay_MouseLeftButtonDown(null, null);
                }));
                bool bPlayed = WaitForFeatureStatus(FeatureState.kNSSServer_FeatureState_Running);
                Dispatcher.Invoke(new Action(delegate ()
                {
                    if (NSSServer.GetDefaultNSSServer().isAdm)
                        m_AdmPanel.imStop_MouseLeftButtonDown(null, null);
                    else
                        m_Panel.imStop_MouseLeftButtonDown(null, null);
                }));
                // Stop is clicked even when Running never came. The None wait is then skipped and
                // the cycle fails.
                if (bPlayed && WaitForFeatureStatus(FeatureState.kNSSServer_FeatureState_None))
                    passed++;
                int done = i + 1;
                // For example, after the third of ten cycles with one failure this shows "3 of 10
                // cycles, 2 passed".
                Dispatcher.Invoke(new Action(delegate () { tbkResult.Text = String.Format("{0} of {1} cycles, {2} passed", done, test.LoopCount, passed); }));
            }
            Dispatcher.Invoke(new Action(delegate () { btnStart.IsEnabled = true; }));
        }

        private bool WaitForFeatureStatus(FeatureState State)
        {
            Stopwatch waited = Stopwatch.StartNew();
            while (NSSServer.GetDefaultNSSServer().FeatureStatus != (int)State)
            {
                if (waited.Elapsed.TotalSeconds > kStateTimeoutSeconds)
                    return false;
                Thread.Sleep(100);
            }
            return true;
        }
    }
}
