/*
 * Runs the control panel window for one screen-mirror session. The constructor reads two switches
 * from Functions.ini, builds two scene controllers, applies the saved settings to the mirror and
 * the engine, and subscribes to server events. Server events for feature status, control mode,
 * joiners and start requests update m_CurrentFeatureState and swap or drive the current scene
 * controller, which handles button visuals. Mouse and menu handlers pass hover and clicks to that
 * controller and ask the server to start, suspend, resume or stop the mirror. Settings live in one
 * shared AppSetting object, are pushed to the engine as notifications, and are saved when the
 * window closes.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.Security.Cryptography;
using System.IO;

using IxroVo;
using NSSModel;


using System.Management;


namespace DraveRia
{
    /// <summary>
    /// Interaction logic for PanelForm.xaml
    /// </summary>
    /// 
    public partial class PanelForm : Window
    {
        #region Construction
        /// <summary>
        /// The process-wide default server; every start, suspend, resume and stop request and every
        /// subscription below goes through it.
        /// </summary>
        private NSSServer m_Server;
        /// <summary>
        /// The shared settings object: menu handlers change it, RestoreSetting reads it, and the
        /// Closed handler writes it back through AppSetting.SaveSetting.
        /// </summary>
        private AppSetting m_Setting;
        /// <summary>
        /// Set only by ControlFeature, so it is null until then; the constructor calls
        /// ControlFeature before RestoreSetting, which writes the mirror's mode and display.
        /// </summary>
        private NSSScreenMirror m_ScreenMirror;
        /// <summary>
        /// Local copy of the server's feature status, written only in
        /// m_Server_FeatureStatusChanged; play, stop and conference handlers decide what to do from
        /// it.
        /// </summary>
        private FeatureState m_CurrentFeatureState = FeatureState.kNSSServer_FeatureState_None;
        /// <summary>
        /// The controller that currently drives button visuals; m_Server_ControlModeChanged
        /// replaces it and every hover handler forwards to whichever one is current.
        /// </summary>
        private PanelSceneController m_CurrentSceneController;
        /// <summary>
        /// Created once with the joiner flag set and reused; the conference handlers compare it by
        /// reference to tell whether another client moderates.
        /// </summary>
        private PanelSceneController m_ConferenceJoinerSceneController;

        /// <summary>
        /// Cleared in PanelForm_IsVisibleChanged when the server reports conference control
        /// disabled; nothing in this class sets it back to true.
        /// </summary>
        private bool isAllowConfCtrl = true;
        /// <summary>
        /// Cleared by RestoreSetting when no extended display controller exists; MenuDisplay_Click
        /// and RestoreSetting then skip the virtual display.
        /// </summary>
        private bool isAllowExtendMode = true;
        /// <summary>
        /// From Functions.ini; picks the setup page over the admin page in
        /// webConfiguration_MouseLeftButtonDown.
        /// </summary>
        private bool isDefaultWebPage = false;
        private bool isNewUI = false;
        /// <summary>
        /// Tracks which mute icon is shown; VolumeSlider_MouseUp reads and flips it.
        /// </summary>
        private bool isMute = false;
        /// <summary>
        /// Last volume sent to the receiver; imVolumeDown_MouseLeftButtonDown steps it down but
        /// never below 1.
        /// </summary>
        private int Volume_num = 0;
        private int ControlPanel = (int)EnumControlPanel.BasicControlPanel;

        // Start options: replace what another client presents, and broadcast to other receivers.
        private bool m_bOverwrite = false;
        private bool m_bBroadcast = false;

        /// <summary>
        /// The About and Advanced Options windows are kept one at a time; opening either again
        /// closes the old instance and shows a new one.
        /// </summary>
        private AboutForm af = null;
        private AdvancedOptions formAdvOpt = null;
        /// <summary>
        /// Replaced with a new instance on each ConfCtrl_Click that asks for admin login.
        /// </summary>
        private AdmAuthWinInSettings AuthWin = null;
        private Process AnnotatorProcess = null;

        /// <summary>
        /// The main panel of a session with the mirror it controls. The switches NewUI and
        /// DefaultWebPage come from Functions.ini; the settings are saved when it closes, and
        /// closing it ends the program.
        /// </summary>
        public PanelForm(NSSScreenMirror ScreenMirror)
        {
            // Must come first, because ControlFeature below reaches MirrorExtendDisplay and
            // RestoreSetting reaches the display menu items.
            InitializeComponent();
            m_Server = NSSServer.GetDefaultNSSServer();
            m_Setting = AppSetting.GetDefaultSetting();

            // A missing key yields the default 0, and Convert.ToBoolean turns any nonzero integer
            // into true, so both switches stay off unless set.
            TalviVel.GetIniFile iniFile = new TalviVel.GetIniFile(InitWindow.UiFolder + "\\Functions.ini");
            isNewUI = Convert.ToBoolean(iniFile.GetIntValue("PanelForm", "NewUI", 0));
            isDefaultWebPage = Convert.ToBoolean(iniFile.GetIntValue("PanelForm", "DefaultWebPage", 0));
            iniFile.Dispose();

            // Two controllers: a normal one, and one with the joiner flag used while another
            // client moderates.
            m_CurrentSceneController = new PanelSceneController(this, false);
            m_ConferenceJoinerSceneController = new PanelSceneController(this, true);

            // The mirror must be stored before RestoreSetting runs, since RestoreSetting sets its
            // mode, display and extended display name.
            ControlFeature(ScreenMirror);
            RestoreSetting();
            MenuConfPanelSwitch();

            // Subscriptions come after both controllers and the mirror exist, because each handler
            // uses them.
            m_Server.FeatureStatusChanged += new FeatureStatusChangedEventHandler(m_Server_FeatureStatusChanged);
            m_Server.ControlModeChanged += new NSSServer.ControlModeChangedEventHandler(m_Server_ControlModeChanged);
            m_Server.JoinersChanged += new NSSServer.JoinersChangedEventHandler(m_Server_JoinersChanged);
            m_Server.StartFeatureRequest += new NSSServer.StartFeatureRequestEventHandler(m_Server_StartFeatureRequest);

            // Command names from the player's command manager are bound to handlers in this class.
            CommandManagerManaged commandManager = m_Server.GetPMSystem().m_PMPlayer.GetCommandManager();
            commandManager.AddCommandHandler("NS_CMD_Pause", OnSuspendFromRC);
            commandManager.AddCommandHandler("NS_CMD_Stop", OnStopFromRC);

            // On close the settings are written first, then the application shuts down, so closing
            // this panel ends the program.
            this.Closed += delegate (object sender, EventArgs e)
            {
                SaveSetting();
                System.Windows.Application.Current.Shutdown();
            };
        }

        /// <summary>
        /// The Win+P hook stands while the mirror runs, so the display switcher cannot pull the
        /// screen away from the receiver.
        /// </summary>
        private void m_Server_FeatureStatusChanged(object Sender, int oldValue, int newValue)
        {
            // The server passes the status as an int, which is cast to FeatureState before the
            // scene changes.
            m_CurrentFeatureState = (FeatureState)newValue;
            m_CurrentSceneController.ChangeScene(newValue);
            // Only Running and None move the hook; Suspend and Preparing leave it as it was, so a
            // paused mirror keeps the hook on.
            if (m_CurrentFeatureState == FeatureState.kNSSServer_FeatureState_Running)
                KeyHook(true);
            else if (m_CurrentFeatureState == FeatureState.kNSSServer_FeatureState_None)
                KeyHook(false);
        }

        /// <summary>
        /// While another client moderates, the conference-joiner scene keeps play and stop inactive.
        /// </summary>
        private void m_Server_ControlModeChanged(object Sender, int oldValue, int newValue)
        {
            // The outgoing controller rests before it is replaced, so it no longer shapes the
            // buttons.
            m_CurrentSceneController.TakeRest();
            // Mode 1 for a client that is not admin selects the joiner controller; in all other
            // cases a fresh normal controller is built, and the previous normal instance is
            // dropped.
            if (newValue == 1 && !m_Server.isAdm)
                m_CurrentSceneController = m_ConferenceJoinerSceneController;
            else
                m_CurrentSceneController = new PanelSceneController(this, false);
            // While hidden, the new controller is only stored; PanelForm_IsVisibleChanged engages
            // it when the window is shown.
            if (IsVisible)
            {
                m_CurrentSceneController.Engage();
                m_CurrentSceneController.ChangeScene(m_Server.FeatureStatus);
            }
            // The joiner list is rebuilt with an empty change list, because the handler ignores
            // its arguments and reads m_Server.Joiners directly.
            m_Server_JoinersChanged(Sender, 0, null);
        }

        /// <summary>
        /// Lists the joiners while this client moderates. The box's changes come on the engine's
        /// thread, which must not wait for the GUI thread.
        /// </summary>
        private void m_Server_JoinersChanged(object Sender, int State, Dictionary<string, object> changeList)
        {
            // The keys are copied on the calling thread, so the queued update fills the list as it
            // was at the time of the event, even if Joiners changes later.
            List<string> joinerIDs = new List<string>(m_Server.Joiners.Keys);
            // The whole list is cleared and refilled rather than patched from changeList.
            Dispatcher.BeginInvoke(new Action(delegate ()
            {
                AttendeeList.Items.Clear();
                foreach (string joinerID in joinerIDs)
                    AttendeeList.Items.Add(joinerID);
            }));
        }

        /// <summary>
        /// The box asks for the mirror to play.
        /// </summary>
        private void m_Server_StartFeatureRequest(object Sender, UInt32 FeatureID)
        {
            // A request that arrives while running is ignored, because ExecutePlay would suspend a
            // running mirror. m_bOverwrite keeps whatever an earlier click set.
            if (m_CurrentFeatureState != FeatureState.kNSSServer_FeatureState_Running)
                ExecutePlay();
        }

        private void PanelForm_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding rests the controller and skips all refreshing.
            if (IsVisible == false)
            {
                m_CurrentSceneController.TakeRest();
                return;
            }

            BelongingsRecordManaged currentRecordForVersion = m_Server.GetCurrentLoginRecord();

            // From receiver version 1.3 on, a minimized window also rests. For example, version
            // 1.3 minimized returns here, while version 1.2 minimized goes on to refresh the
            // labels.
            if (currentRecordForVersion.IsVersionGreaterThan_EqualTo(1, 3) && WindowState == WindowState.Minimized)
            {
                m_CurrentSceneController.TakeRest();
                return;
            }

            BelongingsRecordManaged currentRecord = m_Server.GetCurrentLoginRecord();
            lbServerName.Content = currentRecord.m_Name;
            lbAddress.Content = currentRecord.m_Address;

            // A password equal to the default login password is shown masked; any other password
            // is shown as it is.
            if (currentRecord.m_Password.CompareTo(InitWindow.sDefaultLoginPwd) == 0)
            {
                lbLoginCode.Content = "* * * *";
            }
            else
            {
                lbLoginCode.Content = currentRecord.m_Password;
            }

            // Version 1.0 and later read all player attributes in one call; older versions query
            // mute, volume and radio band one by one at index 0, then initialise the ratio.
            if (currentRecordForVersion.IsVersionGreaterThan_EqualTo(1, 0))
            {
                getPlayerAttributes();
            }
            else
            {
                getAudioMute(0);
                getAudioVolume(0);
                getRadioBand(0);
                initRatio();
            }
        
            ShowDisplayMarks();

            // Once the server reports conference control disabled, the flag stays false for the
            // rest of this window's life.
            if (m_Server.isConferenceControlDisable)
            {
                isAllowConfCtrl = false;
            }
            
            // Engaging, then applying the server's current status, makes the buttons match a
            // mirror that may have changed state while hidden.
            m_CurrentSceneController.Engage();
            m_CurrentSceneController.ChangeScene(m_Server.FeatureStatus);
        }
        #endregion

        /// <summary>
        /// Marks the active display choice in red and the others in black, from MirrorMode and
        /// MirrorDisplay.
        /// </summary>
        private void ShowDisplayMarks()
        {
            // MirrorMode 1 is extend: Extend is red, and the second-display item is hidden so only
            // main-display mirroring stays beside it.
            if (m_Setting.MirrorMode == 1)
            { 
		        MenuExtend.Foreground = new SolidColorBrush(Colors.Red);
		        MenuMirror.Foreground = new SolidColorBrush(Colors.Black);
                MirrorMainDisplay.Foreground = new SolidColorBrush(Colors.Black);
                MirrorExtendDisplay.Foreground = new SolidColorBrush(Colors.Black);
	            // Hide "Mirror Displays", Force "Extend" Mode
                MirrorExtendDisplay.Visibility = Visibility.Collapsed;
            }
            else 
            {
                MirrorExtendDisplay.Visibility = Visibility.Visible;
                MenuExtend.Foreground = new SolidColorBrush(Colors.Black);
		        MenuMirror.Foreground = new SolidColorBrush(Colors.Red);

                // With mirroring, MirrorDisplay 0 marks the main display; any other value marks
                // the second display.
                if (m_Setting.MirrorDisplay == 0)
                { 
                    MirrorMainDisplay.Foreground = new SolidColorBrush(Colors.Red);
                    MirrorExtendDisplay.Foreground = new SolidColorBrush(Colors.Black);
                }
                else
                { 
                    MirrorMainDisplay.Foreground = new SolidColorBrush(Colors.Black);
                    MirrorExtendDisplay.Foreground = new SolidColorBrush(Colors.Red);
                }
            }
        }

        #region Scene Transform Implementations
        //control Mirror Window Moving
        private void brBase_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so it only runs while the button is
            // pressed.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void brBase_MouseLeave(object sender, MouseEventArgs e)
        {
            m_CurrentSceneController.brBase_MouseLeave_Scene();
        }
        #endregion

        #region Restore/Save Setting Private Method

        /// <summary>
        /// Checks extend support, then, only when AutoSave is on, pushes the saved engine options
        /// and applies the saved display mode to the mirror.
        /// </summary>
        public void RestoreSetting()
        {
            // A null controller means no virtual display can be made, so extend mode is turned off
            // for the session.
            if (isAllowExtendMode)
            {
                ExtendedDisplayControllerManaged extendController = ExtendedDisplayControllerManaged.defaultExtendedDisplayController();
                if (extendController == null)
                {
                    isAllowExtendMode = false;
                }
            }

            // With AutoSave off, none of the notifications below are posted and the mirror's mode
            // is left as it is.
            if (m_Setting.AutoSave == true)
            {

                NotificationManagerManaged nc = NotificationManagerManaged.defaultNotificationManager();
                Dictionary<string, object> userInfoDictionary = new Dictionary<string, object>();

                // File sharing on or off is always posted; the pin, root path and desktop-disable
                // notices follow only when sharing is on.
                userInfoDictionary["VALUE"] = m_Setting.m_bFileShareEnable;
                nc.PostNotification("PM_FT_Enable", userInfoDictionary);

                if (m_Setting.m_bFileShareEnable == true)
                {

                    userInfoDictionary = new Dictionary<string, object>();
                    userInfoDictionary["VALUE"] = m_Setting.m_FileSharePinCode;
                    nc.PostNotification("PM_Desktop_Password", userInfoDictionary);

                    // An empty root path is not posted, leaving the engine's own root in place.
                    if (m_Setting.m_FileShareRootPath != "")
                    {
                        userInfoDictionary = new Dictionary<string, object>();
                        userInfoDictionary["root"] = m_Setting.m_FileShareRootPath;
                        nc.PostNotification("PM_FT_RootPaths", userInfoDictionary);
                    }

                    userInfoDictionary = new Dictionary<string, object>();
                    userInfoDictionary["VALUE"] = false;
                    nc.PostNotification("PM_Desktop_Enable", userInfoDictionary);
                }

                userInfoDictionary = new Dictionary<string, object>();
                userInfoDictionary["VALUE"] = m_Setting.m_bDisableAero;
                nc.PostNotification("Desktop_Win_Options_DisableAero", userInfoDictionary);

                userInfoDictionary = new Dictionary<string, object>();
                userInfoDictionary["VALUE"] = m_Setting.m_iFPSConstraint;
                nc.PostNotification("PM_Feature_Video_FPS", userInfoDictionary);

                // Both names stay Default unless the hardware encoder is on and its index is 1;
                // any other index keeps the defaults.
                String strFilter = "Default";
                String strEncoder = "Default";
                if (m_Setting.m_bEnableHWEncoder == true)
                {
                    if (m_Setting.m_iHWEncIdx == 1)
                    {
                        strFilter = "VSP_Filter_IPPNV12";
                        strEncoder = "VideoStream_Encoder_Video_MFX264";
                    }
                }

                userInfoDictionary = new Dictionary<string, object>();
                userInfoDictionary["VALUE"] = strEncoder;
                nc.PostNotification("PM_VSP_VSVideoEncoder_Name", userInfoDictionary);

                userInfoDictionary = new Dictionary<string, object>();
                userInfoDictionary["VALUE"] = strFilter;
                nc.PostNotification("PM_VSP_VSPFilter_Name", userInfoDictionary);

                // uiFlag marks which encoder options in this dictionary are meaningful: one flag for
                // profile, one for bit rate. For example, profile 2 with bit rate 4000 gives both
                // flags and both keys; profile 0 with bit rate 0 gives flags 0 and no option keys.
                UInt32 uiFlag = 0;
                userInfoDictionary = new Dictionary<string, object>();
                // Profile indices 1 to 4 are sent as the same number under the profile key.
                if (m_Setting.m_iEO_ProfileIdx != 0)
                {
                    uiFlag |= (uint)PMEncoderConfigFlag.kVEConfig_ProfileType;
                    if (m_Setting.m_iEO_ProfileIdx == 1)
                    {
                        userInfoDictionary.Add("PM_VS_VideoEncoder_Option_Profile", 1);
                    }
                    else if (m_Setting.m_iEO_ProfileIdx == 2)
                    {
                        userInfoDictionary.Add("PM_VS_VideoEncoder_Option_Profile", 2);
                    }
                    else if (m_Setting.m_iEO_ProfileIdx == 3)
                    {
                        userInfoDictionary.Add("PM_VS_VideoEncoder_Option_Profile", 3);
                    }
                    else if (m_Setting.m_iEO_ProfileIdx == 4)
                    {
                        userInfoDictionary.Add("PM_VS_VideoEncoder_Option_Profile", 4);
                    }
                }
                if (m_Setting.m_iEO_BitRate != 0)
                {
                    uiFlag |= (uint)PMEncoderConfigFlag.kVEConfig_bitrate;
                    userInfoDictionary.Add("PM_VS_VideoEncoder_Option_BitRate", m_Setting.m_iEO_BitRate);
                }

                // The flags key is added even when it is 0, so the engine always gets a flags
                // value with this option set.
                userInfoDictionary.Add("PM_VS_VideoEncoder_Option_Flags", uiFlag);
                nc.PostNotification("PM_VS_VideoEncoder_OptionSet_OEM", userInfoDictionary);

                userInfoDictionary = new Dictionary<string, object>();
                // The saved option disables blending, so the posted value is its inverse: true in
                // the setting posts false.
                if (m_Setting.m_bDisableOverlayBlending == true)
                {
                    userInfoDictionary["VALUE"] = false;
                }
                else
                {
                    userInfoDictionary["VALUE"] = true;
                }
                nc.PostNotification("PM_Desktop_Config_Overlay_Blending", userInfoDictionary);

                //For checking Forcelly Detach Virtual Display
                String lastDeviceName = "";
                UInt32 lastTargetID = 0;
                // A non-empty name means a virtual display from an earlier run is still recorded;
                // it is detached and the record cleared before a new one may be attached.
                AppSetting.LoadLastAttachedDisplay(ref lastDeviceName, ref lastTargetID);
                if (lastDeviceName != "")
                {
                    ExtendedDisplayControllerManaged.DeattachExtendedDisplay(lastDeviceName, lastTargetID);
                    AppSetting.SaveAttachedDisplay("",0);
                }

                // MirrorMode 1 asks for extend. Without extend support it falls back to mirroring
                // the main display and sets MirrorDisplay to 0, though MirrorMode stays 1.
                if (m_Setting.MirrorMode == 1)
                {
                    if (isAllowExtendMode == false)
                    {
                        m_Setting.MirrorDisplay = 0;
                        m_ScreenMirror.CurrentMode = NSSScreenMirror.MirrorMode.kSM_MirrorMode;
                        m_ScreenMirror.CurrentDisplayID = NSSScreenMirror.DisplayID.kSM_MainDisplay;
                    }
                    else
                    {
                        ExtendedDisplayControllerManaged extendController = ExtendedDisplayControllerManaged.defaultExtendedDisplayController();
                        if (extendController != null)
                        {
                            // On failure a message appears and the mirror's mode is not changed
                            // here; on success the device and target are recorded so a later start
                            // or display change can detach them.
                            bool BResult = extendController.AttachExtendedDisplay();
                            if (BResult == false)
                            {
                                System.Windows.MessageBox.Show("Create virtual display failed", "Error");
                            }
                            else
                            {
                                lastDeviceName = extendController.AttachedDeviceName;
                                lastTargetID = extendController.AttachedTargetID;
                                AppSetting.SaveAttachedDisplay(lastDeviceName, lastTargetID);
                                m_ScreenMirror.CurrentMode = NSSScreenMirror.MirrorMode.kSM_ExtendedMode;
                                m_ScreenMirror.ExtendedDisplayName = lastDeviceName;
                            }
                        }
                    }
                }
                else
                {
                    // Mirror mode: MirrorDisplay 0 selects the main display, any other value the
                    // second display.
                    if (m_Setting.MirrorDisplay == 0)
                    {
                        m_ScreenMirror.CurrentMode = NSSScreenMirror.MirrorMode.kSM_MirrorMode;
                        m_ScreenMirror.CurrentDisplayID = NSSScreenMirror.DisplayID.kSM_MainDisplay;
                    }
                    else
                    {
                        m_ScreenMirror.CurrentMode = NSSScreenMirror.MirrorMode.kSM_MirrorMode;
                        m_ScreenMirror.CurrentDisplayID = NSSScreenMirror.DisplayID.kSM_SecondDisplay;
                    }
                }

                // Automatic resolution adjustment is posted last, from the saved flag.
                Dictionary<string, object> userInfoAA = new Dictionary<string, object>();
                userInfoAA["VALUE"] = m_Setting.AutoAdj;
                nc.PostNotification("PM_Desktop_Auto_Adjust", userInfoAA);
            }
	    }

        private void SaveSetting()
        {
            // Called only from the Closed handler in this class.
            AppSetting.SaveSetting(m_Setting);
        }
        #endregion

        #region Feature Controller
        
        public bool ControlFeature(NSSFeature Feature)
        {
            // Only a screen mirror is taken: it is stored, the second-display item is checked
            // against the current monitors, and screen changes are followed. Any other feature
            // returns false and is left alone.
            if (Feature is NSSScreenMirror)
            {
                m_ScreenMirror = (NSSScreenMirror)Feature;
                CheckMonitors();
                m_ScreenMirror.ScreenChanged += new NSSScreenMirror.ScreenChangedEventHandler(m_ScreenMirror_ScreenChanged);

                return true;
            }

            return false;
        }

        private void m_ScreenMirror_ScreenChanged(object Sender)
        {
            // Re-run on every screen change, so plugging in or removing a monitor turns the
            // second-display item on or off.
            CheckMonitors();
        }

        /// <summary>
        /// Mirroring the second display needs a second screen.
        /// </summary>
        private void CheckMonitors()
        {
            // The check uses the Windows Forms screen list.
            MirrorExtendDisplay.IsEnabled = System.Windows.Forms.Screen.AllScreens.Length > 1;
        }

        private void StartMirror()
        {
            // The options carry the current Overwrite and Broadcast fields.
            Dictionary<string, object> options = new Dictionary<string, object>();
            options["Overwrite"] = m_bOverwrite;
            options["Broadcast"] = m_bBroadcast;
            m_Server.StartFeature(m_ScreenMirror, options);
        }

        private void SuspendMirror()
        {
            m_Server.SuspendFeature(m_ScreenMirror);
        }

        private void ResumeMirror()
        {
            m_Server.ResumeFeature(m_ScreenMirror);
        }

        private void StopMirror()
        {
            m_Server.StopFeature(m_ScreenMirror);
        }

        /// <summary>
        /// The dongle's LED shows whether this PC presents.
        /// </summary>
        private void RefreshLed()
        {
            // Running turns the ring LED on; every other state, including Suspend, turns it off.
            if (m_CurrentFeatureState == FeatureState.kNSSServer_FeatureState_Running)
                DongleControl.SetDongleLed(m_Setting.m_erRole, Utility.eLedAction.LED_RING_ON);
            else
                DongleControl.SetDongleLed(m_Setting.m_erRole, Utility.eLedAction.LED_OFF);
        }


        #endregion

        /// <summary>
        /// One button cycles the mirror: None starts it, Running suspends it, Suspend resumes it,
        /// and Preparing does nothing beyond the scene call.
        /// </summary>
        private void ExecutePlay()
        {
            // The scene sees the state from before the action; m_CurrentFeatureState changes only
            // when the server later raises FeatureStatusChanged.
            m_CurrentSceneController.imPlay_MouseLeftButtonDown_Scene(m_CurrentFeatureState);

            if (m_CurrentFeatureState == FeatureState.kNSSServer_FeatureState_None)
            {
                StartMirror();
            }
            else if (m_CurrentFeatureState == FeatureState.kNSSServer_FeatureState_Running)
            {
                SuspendMirror();
            }
            else if (m_CurrentFeatureState == FeatureState.kNSSServer_FeatureState_Suspend)
            {
                ResumeMirror();
            }


        }

        #region Play/Pause System Operations

        internal void imPlay_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click sets Overwrite, and it stays set for later starts, including those the box
            // requests.
            m_bOverwrite = true;
            ExecutePlay();
        }

        private void imPlay_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            
        }

        private void imPlay_MouseLeave(object sender, MouseEventArgs e)
        {
            // While preparing, hover visuals are frozen so the preparing look is kept.
            if (m_CurrentFeatureState == FeatureState.kNSSServer_FeatureState_Preparing)
            {
                return;
            }
            m_CurrentSceneController.imPlay_MouseLeave_Scene();
        }

        private void imPlay_MouseEnter(object sender, MouseEventArgs e)
        {
            if (m_CurrentFeatureState == FeatureState.kNSSServer_FeatureState_Preparing)
            {
                return;
            }
            m_CurrentSceneController.imPlay_MouseEnter_Scene();
        }

        #endregion

        #region Stop System Operations
        internal void imStop_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Stop acts only on a running or suspended mirror; in None or Preparing the click is
            // ignored.
            if (m_CurrentFeatureState != FeatureState.kNSSServer_FeatureState_Running &&
                m_CurrentFeatureState != FeatureState.kNSSServer_FeatureState_Suspend)
            {
                return;
            }

            StopMirror();
        }

        private void imStop_MouseLeave(object sender, MouseEventArgs e)
        {
            m_CurrentSceneController.imStop_MouseLeave_Scene();
        }

        private void imStop_MouseEnter(object sender, MouseEventArgs e)
        {
            m_CurrentSceneController.imStop_MouseEnter_Scene();
        }
        #endregion

        #region Set Menu
        private void imSetup_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The scene reacts first, and DoEvents then processes pending window messages before
            // the menu is prepared.
            m_CurrentSceneController.imSetup_MouseLeftButtonDown_Scene();
            System.Windows.Forms.Application.DoEvents();
            LeftClickMenu.PlacementTarget = this;

            // StreamingMode 1 posts profile 3; any other mode posts profile 2.
            if (m_Setting.StreamingMode == 1)
            {
                Dictionary<string, object> userInfoDictionary = new Dictionary<string, object>();
                userInfoDictionary["VALUE"] = 3;
                NotificationManagerManaged nc = NotificationManagerManaged.defaultNotificationManager();
                nc.PostNotification("PM_VS_VideoEncoder_Option_Profile", userInfoDictionary);
            }
            else   // BALANCED as default
            {
                Dictionary<string, object> userInfoDictionary_B = new Dictionary<string, object>();
                userInfoDictionary_B["VALUE"] = 2;
                NotificationManagerManaged nc_B = NotificationManagerManaged.defaultNotificationManager();
                nc_B.PostNotification("PM_VS_VideoEncoder_Option_Profile", userInfoDictionary_B);
            }

            getOutputType(1);
            getResolution();
            
            // The menu is made visible only if it is not already.
            if(LeftClickMenu.Visibility != Visibility.Visible)
                LeftClickMenu.Visibility = Visibility.Visible;
        }

        private void imSetup_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_CurrentSceneController.imSetup_MouseRightButtonDown_Scene();
        }

        private void imSetup_MouseLeave(object sender, MouseEventArgs e)
        {
            m_CurrentSceneController.imSetup_MouseLeave_Scene();
        }

        private void imSetup_MouseEnter(object sender, MouseEventArgs e)
        {
            m_CurrentSceneController.imSetup_MouseEnter_Scene();
        }
        #endregion

        #region Annotator
        private void imAnnotator_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The scene reacts first, and DoEvents then processes pending window messages before
            // the process check.
            m_CurrentSceneController.imAnnotator_MouseLeftButtonDown_Scene();

			System.Windows.Forms.Application.DoEvents();
            // Running annotators are found by process name before anything else, so one started
            // outside this panel also counts.
            Process[] processes = Process.GetProcessesByName("PMAnnotator");

            string iniPath = InitWindow.UiFolder + "\\Functions.ini";
            // Without Functions.ini the click does nothing, not even launching the annotator.
            if (!File.Exists(iniPath))
                return;
            TalviVel.GetIniFile iniFile = new TalviVel.GetIniFile(iniPath);

            // Each ini value names the language entry for a message; a missing ini key falls back
            // to the id given as the third argument.
            string WARNING_STRING = GuiService.GetDefaultGuiService().GetLanguageString(iniFile.GetStrValue("PanelForm", "WARNING", "WARNING"), "PanelForm", "Warning");
            string ANNOTATOR_UNAVAILABLE_STRING = GuiService.GetDefaultGuiService().GetLanguageString(iniFile.GetStrValue("PanelForm", "MESSAGEBOX_ANNOTATOR_UNAVAILABLE_WARNING", "ANNOTATOR_UNAVAILABLE_WARNING"), "PanelForm", "Annotator.exe is not available");
            string ANNOTATOR_RUNNING_STRING = GuiService.GetDefaultGuiService().GetLanguageString(iniFile.GetStrValue("PanelForm", "MESSAGEBOX_ANNOTATOR_RUNNING_WARNING", "ANNOTATOR_RUNNING_WARNING"), "PanelForm", "Annotator.exe is running");

            // With none running, the annotator under the startup folder is started if its file
            // exists, otherwise a warning appears; with one running, only a warning appears.
            if (processes.Length == 0)
            {
                ProcessStartInfo AnnotatorStartInfo = new ProcessStartInfo();
                AnnotatorStartInfo.FileName = System.Windows.Forms.Application.StartupPath + "\\Annotator\\PMAnnotator.exe";

                if (File.Exists(AnnotatorStartInfo.FileName))
                {
                    AnnotatorProcess = Process.Start(AnnotatorStartInfo);
                }
                else
                {
                    System.Windows.MessageBox.Show(ANNOTATOR_UNAVAILABLE_STRING, WARNING_STRING);
                }
            }
            else
            {
                System.Windows.MessageBox.Show(ANNOTATOR_RUNNING_STRING, WARNING_STRING);
                
            }
        }

        private void imAnnotator_MouseLeave(object sender, MouseEventArgs e)
        {
            m_CurrentSceneController.imAnnotator_MouseLeave_Scene();
        }

        private void imAnnotator_MouseEnter(object sender, MouseEventArgs e)
        {
            m_CurrentSceneController.imAnnotator_MouseEnter_Scene();
        }
        #endregion

        #region Conference
        private void imConference_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The click is refused when conference control is disabled, when another client
            // moderates, or while the mirror runs or is suspended; the hover handlers use the same
            // test.
            if (isAllowConfCtrl == false)
                return;

            if (m_CurrentSceneController == m_ConferenceJoinerSceneController ||
                m_CurrentFeatureState == FeatureState.kNSSServer_FeatureState_Running ||
                m_CurrentFeatureState == FeatureState.kNSSServer_FeatureState_Suspend)
            {
                return;
            }
            // The admin control scheme is chosen before ConfCtrl_Click opens the login.
            m_Setting.m_AdmControlPanelScheme = (int)EnumControlPanelScheme.AdminControlPanel;
            ConfCtrl_Click(sender, e);
        }

        private void imConference_MouseLeave(object sender, MouseEventArgs e)
        {
            if (isAllowConfCtrl == false)
                return;

            // Same test as the click handler, so hover visuals appear only where a click would
            // act.
            if (m_CurrentSceneController == m_ConferenceJoinerSceneController ||
                m_CurrentFeatureState == FeatureState.kNSSServer_FeatureState_Running ||
                m_CurrentFeatureState == FeatureState.kNSSServer_FeatureState_Suspend)
            {
                return;
            }
            m_CurrentSceneController.imConference_MouseLeave_Scene();
        }

        private void imConference_MouseEnter(object sender, MouseEventArgs e)
        {
            if (isAllowConfCtrl == false)
                return;

            if (m_CurrentSceneController == m_ConferenceJoinerSceneController ||
                m_CurrentFeatureState == FeatureState.kNSSServer_FeatureState_Running ||
                m_CurrentFeatureState == FeatureState.kNSSServer_FeatureState_Suspend)
            {
                return;
            }
            m_CurrentSceneController.imConference_MouseEnter_Scene();
        }
        #endregion

        #region Conference Attendee list

        private void imDrop_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Toggles the attendee list; the icon shows Collapse while the list is open and Drop
            // while it is closed.
            if (AttendeeList.Visibility == Visibility.Collapsed)
            {
                AttendeeList.Visibility = Visibility.Visible;
                Uri AttendeeListUri = new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\UI\\Default\\Collapse.png", UriKind.Absolute);
                ImageSource AttendeeListImage = new BitmapImage(AttendeeListUri);
                imDrop.Source = AttendeeListImage;
            }
            else
            {
                AttendeeList.Visibility = Visibility.Collapsed;
                Uri AttendeeListUri = new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\UI\\Default\\Drop.png", UriKind.Absolute);
                ImageSource AttendeeListImage = new BitmapImage(AttendeeListUri);
                imDrop.Source = AttendeeListImage;
            }
        }

        #endregion

        #region ContextMenu

        private void MenuAutoSave_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // RestoreSetting reads this flag; the change reaches disk when the window closes.
            if (m_Setting.AutoSave == true)
            {
                m_Setting.AutoSave = false;
            }
            else
            {
                m_Setting.AutoSave = true;
            }
        }

        private void MenuUpdate_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // With no update URL, a localized warning is shown, or nothing happens if
            // Functions.ini is missing.
            if (String.IsNullOrEmpty(m_Setting.m_strUpdateUrl))
            {
                string iniPath = InitWindow.UiFolder + "\\Functions.ini";
                if (!File.Exists(iniPath))
                    return;
                TalviVel.GetIniFile iniFile = new TalviVel.GetIniFile(iniPath);

                string WARNING_STRING = GuiService.GetDefaultGuiService().GetLanguageString(iniFile.GetStrValue("PanelForm", "WARNING", "WARNING"), "PanelForm", "Warning");
                string SOFTWARE_UPDATE_STRING = GuiService.GetDefaultGuiService().GetLanguageString(iniFile.GetStrValue("PanelForm", "MESSAGEBOX_SOFTWARE_UPDATE_WARNING", "SOFTWARE_UPDATE_WARNING"), "PanelForm", "No software update setting!");
                iniFile.Dispose();

                System.Windows.MessageBox.Show(SOFTWARE_UPDATE_STRING, WARNING_STRING, MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }

            // The DLL search folder is set to the startup path before the update library is used;
            // the appcast URL is set before init, then a check runs with its own UI.
            Utility.SetDllDirectory(System.Windows.Forms.Application.StartupPath);
            Utility.win_sparkle_set_appcast_url(m_Setting.m_strUpdateUrl);
            Utility.win_sparkle_init();
            Utility.win_sparkle_check_update_with_ui();
        }

        private void MenuInformation_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // A closed WPF window cannot be shown again, so reopening closes the old About window
            // and creates a new one.
            if (af == null)
            {
                af = new AboutForm();
            }
            else
            {
                af.Close();
                af = new AboutForm();
            }

            af.Show();
        }

        private void webConfiguration_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            BelongingsRecordManaged currentRecord = m_Server.GetCurrentLoginRecord();
            // Both pages sit under /remote on the current receiver's address; the ini switch
            // chooses setup.html over admin.html.
            if (isDefaultWebPage == true)
            {
                Process.Start("http://" + currentRecord.m_Address + "/remote/setup.html");
            }
            else
            {
                Process.Start("http://" + currentRecord.m_Address + "/remote/admin.html");
            }
        }

        private void webRemote_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // Opens the receiver's remote page at its current login address.
            BelongingsRecordManaged currentRecord = m_Server.GetCurrentLoginRecord();

            Process.Start("http://" + currentRecord.m_Address + "/remote");
        }

        private void AirView_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            BelongingsRecordManaged currentRecord = m_Server.GetCurrentLoginRecord();
            Process.Start("http://" + currentRecord.m_Address + "/remote/AirView.html");
        }

        /// <summary>
        /// Mirror the main or the second display, or extend to a virtual display; the virtual
        /// display of an earlier choice is detached first.
        /// </summary>
        private void MenuDisplay_Click(object sender, RoutedEventArgs e)
        {
            String lastDeviceName = "";
            UInt32 lastTargetID = 0;
            // Detaching depends on the load call's return value, where RestoreSetting checks the
            // name instead.
            if (AppSetting.LoadLastAttachedDisplay(ref lastDeviceName, ref lastTargetID))
            {
                ExtendedDisplayControllerManaged.DeattachExtendedDisplay(lastDeviceName, lastTargetID);
                AppSetting.SaveAttachedDisplay("", 0);
            }
            // Every choice starts from mirror mode: the second-display item selects display 1 and
            // any other item selects the main display.
            m_ScreenMirror.CurrentMode = NSSScreenMirror.MirrorMode.kSM_MirrorMode;
            m_Setting.MirrorMode = 0;
            m_Setting.MirrorDisplay = (sender == MirrorExtendDisplay) ? 1 : 0;
            m_ScreenMirror.CurrentDisplayID = (sender == MirrorExtendDisplay) ? NSSScreenMirror.DisplayID.kSM_SecondDisplay : NSSScreenMirror.DisplayID.kSM_MainDisplay;

            // Extend is tried only for the Extend item with extend support. If attaching fails,
            // the marks are redrawn for mirroring the main display (MirrorMode 0, MirrorDisplay 0)
            // before the error is shown.
            if (sender == MenuExtend && isAllowExtendMode)
            {
                ExtendedDisplayControllerManaged extendController = ExtendedDisplayControllerManaged.defaultExtendedDisplayController();
                if (extendController.AttachExtendedDisplay() == false)
                {
                    ShowDisplayMarks();
                    System.Windows.MessageBox.Show("Create virtual display failed", "Error");
                    return;
                }
                // The new device and target are recorded so the next display change or start can
                // detach them.
                AppSetting.SaveAttachedDisplay(extendController.AttachedDeviceName, extendController.AttachedTargetID);
                m_Setting.MirrorMode = 1;
                m_ScreenMirror.CurrentMode = NSSScreenMirror.MirrorMode.kSM_ExtendedMode;
                m_ScreenMirror.ExtendedDisplayName = extendController.AttachedDeviceName;
            }
            ShowDisplayMarks();
        }

        /// <summary>
        /// The item's Tag is the receiver's resolution index, 1 to 15.
        /// </summary>
        private void MenuResolution_Click(object sender, RoutedEventArgs e)
        {
            // The Tag is converted to an integer and stored before it is sent.
            m_Setting.ResolutionIndex = Convert.ToInt32(((MenuItem)sender).Tag);
            SendRTD1185Res(m_Setting.ResolutionIndex);
        }

        /// <summary>
        /// The item's Tag is the ratio code; choosing one turns auto ratio off.
        /// </summary>
        private void MenuRatio_Click(object sender, RoutedEventArgs e)
        {
            // Picking a fixed ratio turns auto ratio off, then stores and applies the Tag's code.
            m_Setting.AutoRatio = false;
            m_Setting.AspectRatio = Convert.ToInt32(((MenuItem)sender).Tag);
            setAspectRatio(m_Setting.AspectRatio);
        }
        #endregion

        #region Menu buttons
        private void MenuAdvOptions_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as the About window: any earlier Advanced Options window is closed and
            // a new one shown.
            if (formAdvOpt == null)
            {
                formAdvOpt = new AdvancedOptions();
            }
            else
            {
                formAdvOpt.Close();
                formAdvOpt = new AdvancedOptions();
            }
            formAdvOpt.Show();
        }

        public void ConfCtrl_Click(object sender, RoutedEventArgs e)
        {
            // Control mode 1 means this client moderates: the list is cleared, this panel hides,
            // conference control is turned off, and the main panel returns.
            if (m_Server.CurrentControlMode == 1)
            {
                AttendeeList.Items.Clear();
                Hide();
                m_Server.DisableConferenceControl();

                InitWindow.MainPanel.Show();
            }
            else
            {
                // Otherwise an admin login window is created, given the server, and centred on the
                // primary screen. For example, a 1920-wide screen and a 400-wide window give Left
                // = 960 - 200 = 760.
                AuthWin = new AdmAuthWinInSettings();
                AuthWin.m_Server = m_Server;

                AuthWin.Left = SystemParameters.PrimaryScreenWidth / 2 - AuthWin.Width / 2;
                AuthWin.Top = SystemParameters.PrimaryScreenHeight / 2 - AuthWin.Height / 2;

                AuthWin.tbUserName.Focus();

                AuthWin.Show();
                Hide();

                // In view-share mode as host, the startup window shows a change-mode message while
                // the login window hides and logs in on its own.
                if (m_Setting.m_essmMode == Utility.eScreenShareMode.ViewShare && m_Setting.m_erRole == Utility.eRole.Host)
                {
                    InitWindow.StartupWindow.tbkMsg.Text = GuiService.GetDefaultGuiService().GetLanguageString("CHANGE_MODE", "Startup", "Changing mode.....");
                    InitWindow.StartupWindow.Show();
                    AuthWin.Hide();

                    AuthWin.AutoLogin();

                    //LCD control
                    if (m_Setting.m_erRole != Utility.eRole.None)
                    {
                        if (m_Setting.m_erRole == Utility.eRole.Host)
                            RefreshLed();

                        DongleControl.SetDongleLed(Utility.eRole.Host, Utility.eLedAction.LED_OFF);
                        DongleControl.SetDongleLed(Utility.eRole.Host, Utility.eLedAction.LED_RING_ON);
                    }
                }


            }
        }

        private void ChangePwd_Click(object sender, RoutedEventArgs e)
        {
            // Without Functions.ini the click does nothing.
            string iniPath = InitWindow.UiFolder + "\\Functions.ini";

            if (!File.Exists(iniPath))
                return;

            TalviVel.GetIniFile iniFile = new TalviVel.GetIniFile(iniPath);

            string WARNING_STRING = GuiService.GetDefaultGuiService().GetLanguageString(iniFile.GetStrValue("PanelForm", "WARNING", "WARNING"), "PanelForm", "Warning");
            string CHANGE_ADMIN_PASSWORD_STRING = GuiService.GetDefaultGuiService().GetLanguageString(iniFile.GetStrValue("PanelForm", "MESSAGEBOX_CHANGE_ADMIN_PASSWORD_WARNING", "CHANGE_ADMIN_PASSWORD_WARNING"), "PanelForm", "Do you want to change admin password?");
            iniFile.Dispose();

            MessageBoxResult ret = System.Windows.MessageBox.Show(CHANGE_ADMIN_PASSWORD_STRING, WARNING_STRING, MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (ret == MessageBoxResult.Yes)
            {
                // The password window is kept on InitWindow and created only once, so later clicks
                // reuse the same instance.
                if (InitWindow.SetPwdWindow == null)
                {
                    InitWindow.SetPwdWindow = new SetAdmPwd();
                }

                InitWindow.SetPwdWindow.Left = SystemParameters.PrimaryScreenWidth / 2 - InitWindow.SetPwdWindow.Width / 2;
                InitWindow.SetPwdWindow.Top = SystemParameters.PrimaryScreenHeight / 2 - InitWindow.SetPwdWindow.Height / 2;
                InitWindow.SetPwdWindow.pbPassword.Focus();

                InitWindow.SetPwdWindow.Show();
                Hide();
            }
        }

        private void ResetPwd_Click(object sender, RoutedEventArgs e)
        {
            string iniPath = InitWindow.UiFolder + "\\Functions.ini";

            if (!File.Exists(iniPath))
                return;

            TalviVel.GetIniFile iniFile = new TalviVel.GetIniFile(iniPath);

            string WARNING_STRING = GuiService.GetDefaultGuiService().GetLanguageString(iniFile.GetStrValue("PanelForm", "WARNING", "WARNING"), "PanelForm", "Warning");
            string RESET_ADMIN_PASSWORD_STRING = GuiService.GetDefaultGuiService().GetLanguageString(iniFile.GetStrValue("PanelForm", "MESSAGEBOX_RESET_ADMIN_PASSWORD_WARNING", "RESET_ADMIN_PASSWORD_WARNING"), "PanelForm", "Do you want to reset admin password?");
            iniFile.Dispose();

            MessageBoxResult ret = System.Windows.MessageBox.Show(RESET_ADMIN_PASSWORD_STRING, WARNING_STRING, MessageBoxButton.YesNo, MessageBoxImage.Question);
            // The admin password is reset only after the user answers Yes.
            if (ret == MessageBoxResult.Yes)
            {
                m_Server.ResetAdminPassword();
            }
        }


        private void AutoSaveOn_Click(object sender, RoutedEventArgs e)
        {
            m_Setting.AutoSave = true;
        }

        private void AutoSaveOff_Click(object sender, RoutedEventArgs e)
        {
            m_Setting.AutoSave = false;
        }

        private void AutoAdjResOn_Click(object sender, RoutedEventArgs e)
        {
            // The change is posted to the engine at once; RestoreSetting posts the same
            // notification at start when AutoSave is on.
            m_Setting.AutoAdj = true;

            NotificationManagerManaged nc = NotificationManagerManaged.defaultNotificationManager();
            Dictionary<string, object> userInfoDictionary = new Dictionary<string, object>();

            userInfoDictionary["VALUE"] = m_Setting.AutoAdj;
            nc.PostNotification("PM_Desktop_Auto_Adjust", userInfoDictionary);
        }

        private void AutoAdjResOff_Click(object sender, RoutedEventArgs e)
        {
            // Posted at once, as in AutoAdjResOn_Click.
            m_Setting.AutoAdj = false;

            NotificationManagerManaged nc = NotificationManagerManaged.defaultNotificationManager();
            Dictionary<string, object> userInfoDictionary = new Dictionary<string, object>();

            userInfoDictionary["VALUE"] = m_Setting.AutoAdj;
            nc.PostNotification("PM_Desktop_Auto_Adjust", userInfoDictionary);
        }

        /// <summary>
        /// The aspect ratio is taken from the transmitter. While the mirror runs it is pushed
        /// again after a 2-second wait, which blocks the UI thread for that time.
        /// </summary>
        private void AutoRatio_Click(object sender, RoutedEventArgs e)
        {
            m_Setting.AutoRatio = true;
            // The transmitter's ratio replaces the saved one. When not running, it is only stored;
            // setAspectRatio is called after the wait only while running.
            int currentRatio = GetTxAspectRatio();
            if (currentRatio != m_Setting.AspectRatio)
            {
                m_Setting.AspectRatio = currentRatio;
            }
            if (m_Server.FeatureStatus == (int)FeatureState.kNSSServer_FeatureState_Running)
            {
                System.Threading.Thread.Sleep(2000);
                setAspectRatio(m_Setting.AspectRatio);
            }
        }

        #endregion

        #region Audio Volume controller
        private void VolumeSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The slider value is truncated to an integer; for example, 37.8 sets volume 37.
            Double value = VolumeSlider.Value;
            Console.WriteLine("Slider value = {0}", value);
            Volume_num = (int)value;

            setAudioVolume(Volume_num);

            // Moving the slider while muted unmutes the receiver and restores the volume icon and
            // the Mute tooltip.
            if (isMute)
            {
                setAudioMute(0); //Mute = False

                Uri unmuteUri = new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\UI\\Default\\Playback\\Volume.png", UriKind.Absolute);
                isMute = false;
                imMute.ToolTip = GuiService.GetDefaultGuiService().GetLanguageString("MUTE", "PanelForm", "Mute");

                ImageSource unmuteImage = new BitmapImage(unmuteUri);
                imMute.Source = unmuteImage;
            }
            else
            {
                // When not muted, a value of 1 switches the icon and tooltip to the muted look and
                // sets isMute.
                if (Volume_num == 1)
                {
                    Uri muteUri = new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\UI\\Default\\Playback\\Mute.png", UriKind.Absolute);
                    isMute = true;
                    imMute.ToolTip = GuiService.GetDefaultGuiService().GetLanguageString("UNMUTE", "PanelForm", "Unmute");

                    ImageSource muteImage = new BitmapImage(muteUri);
                    imMute.Source = muteImage;
                }
            }
        }

        private void imVolumeDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The pressed image is shown while the button is down; Leave and Enter restore the
            // normal and hover images.
            Uri VolumeDownUri = new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\UI\\Default\\Playback\\VolumeDown_P.png", UriKind.Absolute);
            ImageSource VolumeDownImage = new BitmapImage(VolumeDownUri);
            imVolumeDown.Source = VolumeDownImage;

            // The step is taken only if the result stays above 0: volume 3 becomes 2, while volume
            // 1 stays 1 and nothing is sent.
            if (Volume_num - 1 > 0)
            {
                Volume_num -= 1;
                setAudioVolume(Volume_num);
            }
            Console.WriteLine("Volume = {0}", Volume_num);
        }

        private void imVolumeDown_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the button restores the normal image, also after a press.
            Uri VolumeDownUri = new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\UI\\Default\\Playback\\VolumeDown.png", UriKind.Absolute);
            ImageSource VolumeDownImage = new BitmapImage(VolumeDownUri);
            imVolumeDown.Source = VolumeDownImage;

        }

        private void imVolumeDown_MouseEnter(object sender, MouseEventArgs e)
        {
            // Entering the button shows the hover image.
            Uri VolumeDownUri = new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\UI\\Default\\Playback\\VolumeDown_O.png", UriKind.Absolute);
            ImageSource VolumeDownImage = new BitmapImage(VolumeDownUri);
            imVolumeDown.Source = VolumeDownImage;
        }
        #endregion
    }
}
