using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using NSSModel;

namespace DraveRia
{
    /// <summary>
    /// The moderator panel: this PC's mirror (played and stopped as the main panel does), the
    /// joiners of the receiver, the start and stop of the selected joiner's feature, and its
    /// screen's preview.
    /// </summary>
    public partial class AdminControlPanel : Window
    {
        private NSSServer m_Server;
        private NSSScreenMirror m_ScreenMirror;
        private JoinerPreviewer m_Previewer = null;

        public AdminControlPanel(NSSScreenMirror ScreenMirror)
        {
            InitializeComponent();
            m_Server = NSSServer.GetDefaultNSSServer();
            m_ScreenMirror = ScreenMirror;
            // The box's changes come on the engine's thread, which must not wait for the GUI thread.
            m_Server.JoinersChanged += delegate (object Sender, int State, Dictionary<string, object> changeList)
            {
                List<String> joinerIDs = new List<String>(m_Server.Joiners.Keys);
                Dispatcher.BeginInvoke(new Action(delegate () { ListJoiners(joinerIDs); }));
            };
            m_Server.FeatureStatusChanged += delegate (object Sender, int oldValue, int newValue)
            {
                String image = (newValue == (int)FeatureState.kNSSServer_FeatureState_Running) ? "Pause" : "Play";
                imPlay.Source = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\UI\\Default\\Playback\\" + image + ".png", UriKind.Absolute));
            };
        }

        public void imPlay_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            InitWindow.MainPanel.imPlay_MouseLeftButtonDown(sender, e);
        }

        public void imStop_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            InitWindow.MainPanel.imStop_MouseLeftButtonDown(sender, e);
        }

        private void ListJoiners(List<String> JoinerIDs)
        {
            lbJoiners.Items.Clear();
            foreach (String joinerID in JoinerIDs)
                lbJoiners.Items.Add(joinerID);
        }

        private NSSJoiner SelectedJoiner()
        {
            String joinerID = lbJoiners.SelectedItem as String;
            if (joinerID == null || !m_Server.Joiners.ContainsKey(joinerID))
                return null;
            return (NSSJoiner)m_Server.Joiners[joinerID];
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
                ListJoiners(new List<String>(m_Server.Joiners.Keys));
            else
                StopPreview();
        }

        private void StopPreview()
        {
            if (m_Previewer != null)
                m_Previewer.StopPreview();
            m_Previewer = null;
        }

        /// <summary>
        /// Shows the selected joiner's screen, refreshed each second.
        /// </summary>
        private void lbJoiners_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            StopPreview();
            NSSJoiner joiner = SelectedJoiner();
            if (joiner == null)
                return;
            JoinerPreviewer previewer = new JoinerPreviewer(joiner.JoinerID, m_Server.GetPMSystem().m_PMPlayer, m_Server.PlaybackController);
            if (previewer.Init() && previewer.StartPreview(icPreview, 0))
                m_Previewer = previewer;
        }

        /// <summary>
        /// This PC's own entry, whose status the box does not report to its joiner entry.
        /// </summary>
        private static bool IsThisPC(NSSJoiner Joiner)
        {
            return Joiner.JoinerID == AppSetting.GetDefaultSetting().JoinerID;
        }

        /// <summary>
        /// This PC's own entry starts the mirror through the panel, only while it is not running.
        /// </summary>
        private void btnStartJoiner_Click(object sender, RoutedEventArgs e)
        {
            NSSJoiner joiner = SelectedJoiner();
            if (joiner == null)
                return;
            if (!IsThisPC(joiner))
                m_Server.StartJoinerFeature(joiner, new NSSFeature(m_ScreenMirror.m_FeatureID));
            else if (m_Server.FeatureStatus == (int)FeatureState.kNSSServer_FeatureState_None)
                imPlay_MouseLeftButtonDown(sender, null);
        }

        private void btnStopJoiner_Click(object sender, RoutedEventArgs e)
        {
            NSSJoiner joiner = SelectedJoiner();
            if (joiner != null && IsThisPC(joiner))
                imStop_MouseLeftButtonDown(sender, null);
            else if (joiner != null && joiner.CurrentFeature != null)
                m_Server.StopJoinerFeature(joiner, joiner.CurrentFeature);
        }

        private void btnLeave_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            InitWindow.MainPanel.ConfCtrl_Click(sender, e);
        }

        /// <summary>
        /// The window is kept for the next time: closing it while it is shown is leaving moderator
        /// control.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!IsVisible)
                return;
            e.Cancel = true;
            btnLeave_Click(sender, null);
        }
    }
}
