/*
 * Changes PanelForm's button images when the form calls its *_Scene methods from mouse handlers,
 * and when feature status arrives through ChangeScene. Engage must run before hover and press
 * images change; TakeRest stops them again. m_PlayImage is shared between ChangeScene and the play
 * button's hover and press looks, so while the mirror runs they show Pause.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using NSSModel;

namespace DraveRia
{
    /// <summary>
    /// The look of PanelForm's buttons: each shows its normal, hover (_O) or pressed (_P) image
    /// from UI\Default\Playback, and play shows pause while the mirror runs. In the
    /// conference-joiner scene play and stop stay inactive. A resting scene ignores the mouse.
    /// </summary>
    public class PanelSceneController
    {
        private PanelForm m_Panel;
        private bool m_bConferenceJoiner;
        /// <summary>
        /// Starts resting, so mouse events change no image until Engage is called.
        /// </summary>
        private bool m_bResting = true;
        /// <summary>
        /// ChangeScene sets this, and the play hover and press looks read it: while the mirror is
        /// Running they load Pause_O or Pause_P.
        /// </summary>
        private String m_PlayImage = "Play";

        public PanelSceneController(PanelForm Panel, bool bConferenceJoiner)
        {
            m_Panel = Panel;
            m_bConferenceJoiner = bConferenceJoiner;
        }

        private static void Show(Image Button, String Name, String Look)
        {
            // For example, Name "Setup" and Look "_O" load UI\Default\Playback\Setup_O.png under
            // the program's base directory.
            Button.Source = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\UI\\Default\\Playback\\" + Name + Look + ".png", UriKind.Absolute));
        }

        private void ShowAll()
        {
            Show(m_Panel.imPlay, m_PlayImage, "");
            Show(m_Panel.imStop, "Stop", "");
            Show(m_Panel.imSetup, "Setup", "");
            Show(m_Panel.imAnnotator, "Annotator", "");
            Show(m_Panel.imConference, "Conference", "");
        }

        private void Hover(Image Button, String Name, String Look)
        {
            // A disabled button keeps its image, so in the conference-joiner scene play and stop
            // stay dimmed at their normal look.
            if (!m_bResting && Button.IsEnabled)
                Show(Button, Name, Look);
        }

        public void TakeRest()
        {
            m_bResting = true;
        }

        public void Engage()
        {
            m_bResting = false;
            // Runs on each Engage, so play and stop are enabled or disabled again every time the
            // scene is engaged.
            m_Panel.imPlay.IsEnabled = !m_bConferenceJoiner;
            m_Panel.imStop.IsEnabled = !m_bConferenceJoiner;
            m_Panel.imPlay.Opacity = m_bConferenceJoiner ? 0.4 : 1.0;
            m_Panel.imStop.Opacity = m_bConferenceJoiner ? 0.4 : 1.0;
            ShowAll();
        }

        /// <summary>
        /// featureStatus takes the values of FeatureState.
        /// </summary>
        public void ChangeScene(int featureStatus)
        {
            m_PlayImage = (featureStatus == (int)FeatureState.kNSSServer_FeatureState_Running) ? "Pause" : "Play";
            // This runs even while resting. Preparing shows the pressed "Play_P" look, because
            // only Running switches the name to Pause.
            if (featureStatus == (int)FeatureState.kNSSServer_FeatureState_Preparing)
                Show(m_Panel.imPlay, m_PlayImage, "_P");
            else
                Show(m_Panel.imPlay, m_PlayImage, "");
        }

        public void brBase_MouseLeave_Scene()
        {
            // Puts every button back to its normal look, clearing any hover or pressed image left
            // when the mouse leaves the panel.
            if (!m_bResting)
                ShowAll();
        }

        public void imPlay_MouseLeftButtonDown_Scene(FeatureState stateBeforeClick)
        {
            Hover(m_Panel.imPlay, m_PlayImage, "_P");
        }

        public void imPlay_MouseEnter_Scene()
        {
            Hover(m_Panel.imPlay, m_PlayImage, "_O");
        }

        public void imPlay_MouseLeave_Scene()
        {
            Hover(m_Panel.imPlay, m_PlayImage, "");
        }

        public void imStop_MouseEnter_Scene()
        {
            Hover(m_Panel.imStop, "Stop", "_O");
        }

        public void imStop_MouseLeave_Scene()
        {
            Hover(m_Panel.imStop, "Stop", "");
        }

        public void imSetup_MouseLeftButtonDown_Scene()
        {
            Hover(m_Panel.imSetup, "Setup", "_P");
        }

        /// <summary>
        /// A right click gives the same pressed look as a left click.
        /// </summary>
        public void imSetup_MouseRightButtonDown_Scene()
        {
            Hover(m_Panel.imSetup, "Setup", "_P");
        }

        public void imSetup_MouseEnter_Scene()
        {
            Hover(m_Panel.imSetup, "Setup", "_O");
        }

        public void imSetup_MouseLeave_Scene()
        {
            Hover(m_Panel.imSetup, "Setup", "");
        }

        public void imAnnotator_MouseLeftButtonDown_Scene()
        {
            Hover(m_Panel.imAnnotator, "Annotator", "_P");
        }

        public void imAnnotator_MouseEnter_Scene()
        {
            Hover(m_Panel.imAnnotator, "Annotator", "_O");
        }

        public void imAnnotator_MouseLeave_Scene()
        {
            Hover(m_Panel.imAnnotator, "Annotator", "");
        }

        public void imConference_MouseEnter_Scene()
        {
            Hover(m_Panel.imConference, "Conference", "_O");
        }

        public void imConference_MouseLeave_Scene()
        {
            Hover(m_Panel.imConference, "Conference", "");
        }
    }
}
