/*
 * Connects this client to a conference service through the default PMSystem player and tracks the
 * session, raising events whenever the connection status, control mode, feature state or joiner
 * set changes. The public methods send commands and jobs through the playback controller returned
 * by Connect. Replies and notifications arrive as callbacks from that controller or from the
 * command manager, and most are passed to the WPF dispatcher so that the exec* methods update
 * state on the GUI thread. Login has to succeed before features, admin control or Logout can do
 * anything. EnableConferenceControl has to succeed before the joiner table is filled or joiner
 * features can be driven.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IxroVo;

namespace NSSModel
{
    public class NSSServer : IPMPBCGUIDelegate
    {
        public delegate void ConnectStatusChangedEventHandler(object Sender, int oldValue, int newValue);
        private ConnectStatusChangedEventHandler m_ConnectStatusChanged;
        /// <summary>
        /// 连线状况有变化时刻
        /// </summary>
        public event ConnectStatusChangedEventHandler ConnectStatusChanged
        {
            // Each event accessor in this class locks on the instance so that concurrent subscribe
            // and unsubscribe calls are serialized. The property setters read the backing field
            // and invoke it without taking that lock.
            add
            {
                lock (this)
                {
                    m_ConnectStatusChanged += value;
                }
            }
            remove
            {
                lock (this)
                {
                    m_ConnectStatusChanged -= value;
                }
            }
        }

        /// <summary>
        /// Raised from the FeatureStatus setter with the old and new values, only when the value
        /// actually changes.
        /// </summary>
        private FeatureStatusChangedEventHandler m_FeatureStatusChanged;
        /// <summary>
        /// Feature 運作状况有变化时刻
        /// </summary>
        public event FeatureStatusChangedEventHandler FeatureStatusChanged
        {
            add
            {
                lock (this)
                {
                    m_FeatureStatusChanged += value;
                }
            }
            remove
            {
                lock (this)
                {
                    m_FeatureStatusChanged -= value;
                }
            }
        }

        public delegate void ControlModeChangedEventHandler(object Sender, int oldValue, int newValue);
        private ControlModeChangedEventHandler m_ControlModeChanged;
        /// <summary>
        /// 控制模式变加刻
        /// </summary>
        public event ControlModeChangedEventHandler ControlModeChanged
        {
            add
            {
                lock (this)
                {
                    m_ControlModeChanged += value;
                }
            }
            remove
            {
                lock (this)
                {
                    m_ControlModeChanged -= value;
                }
            }
        }


        /// <summary>
        /// State is 0 when OnAddJoiner reports new joiners and 1 when OnRemoveJoiner reports
        /// departed ones. changeList maps each affected joiner id to its NSSJoiner.
        /// </summary>
        public delegate void JoinersChangedEventHandler(object Sender, int State, Dictionary<string, object> changeList);
        private JoinersChangedEventHandler m_JoinersChanged;
        /// <summary>
        /// 进入联席会议者异动时刻
        /// </summary>
        public event JoinersChangedEventHandler JoinersChanged
        {
            add
            {
                lock (this)
                {
                    m_JoinersChanged += value;
                }
            }
            remove
            {
                lock (this)
                {
                    m_JoinersChanged -= value;
                }
            }
        }

        /// <summary>
        /// Raised only when a feature reports Running while no CurrentFeature is set. A subscriber
        /// may assign the ref argument to supply the NSSFeature to bind; otherwise a new one is
        /// created.
        /// </summary>
        private FeatureIncomingEventHandler m_FeatureIncoming;
        /// <summary>
        /// 客户端有功能到达时刻
        /// </summary>
        public event FeatureIncomingEventHandler FeatureIncoming
        {
            add
            {
                lock (this)
                {
                    m_FeatureIncoming += value;
                }
            }
            remove
            {
                lock (this)
                {
                    m_FeatureIncoming -= value;
                }
            }
        }

        /// <summary>
        /// Relayed from every joiner's FeatureIncoming event through OnJoinersFeatureIncoming, with
        /// the joiner as Sender.
        /// </summary>
        private FeatureIncomingEventHandler m_JoinerFeatureIncoming;
        /// <summary>
        /// 联席会议者端有功能到达时刻
        /// </summary>
        public event FeatureIncomingEventHandler JoinerFeatureIncoming
        {
            add
            {
                lock (this)
                {
                    m_JoinerFeatureIncoming += value;
                }
            }
            remove
            {
                lock (this)
                {
                    m_JoinerFeatureIncoming -= value;
                }
            }
        }

        /// <summary>
        /// Raised on the GUI thread through BeginInvoke when an NS_CMD_Replay command arrives.
        /// FeatureID is 0 if the command carried none.
        /// </summary>
        public delegate void StartFeatureRequestEventHandler(object Sender, UInt32 FeatureID);
        private StartFeatureRequestEventHandler m_StartFeatureRequest;
        /// <summary>
        /// 遥控方有功能撥放请求时刻
        /// </summary>
        public event StartFeatureRequestEventHandler StartFeatureRequest
        {
            add
            {
                lock (this)
                {
                    m_StartFeatureRequest += value;
                }
            }
            remove
            {
                lock (this)
                {
                    m_StartFeatureRequest -= value;
                }
            }
        }

        /// <summary>
        /// 必须传入的参数    
        /// </summary>
        public NSSServer(string logPath)
        {
            // Reuses an existing default PMSystem. Only when none exists does it create one, and
            // m_bOwnPMS records that so ReleaseDefaultNSSServer knows to release it.
            PMSystem pms = PMSystem.GetDefaultPMSystem();
            if (pms == null)
            {
                pms = new PMSystem(logPath);
                m_bOwnPMS = true;
            }
            // Every construction replaces the process-wide instance returned by
            // GetDefaultNSSServer.
            g_NSSServer = this;
            // Kept in a field so the same delegate is attached to joiners in OnReturnGetJoinerList
            // and OnAddJoiner and detached in OnRemoveJoiner.
            m_JoinerFeatureIncomingEventHandler = new FeatureIncomingEventHandler(OnJoinersFeatureIncoming);
        }

        /// <summary>
        /// Looks up the process-wide default each time rather than holding a reference from the
        /// constructor.
        /// </summary>
        public PMSystem GetPMSystem()
        {
            return PMSystem.GetDefaultPMSystem();
        }

        static private NSSServer g_NSSServer;

        /**
         取得全域唯一物件
         */
        static public NSSServer GetDefaultNSSServer()
        {
            // Lazily creates the shared instance with a null log path on first use; later calls
            // return the same object until ReleaseDefaultNSSServer clears it.
            if (g_NSSServer != null)
                return g_NSSServer;

            g_NSSServer = new NSSServer(null);
            return g_NSSServer;
        }
        /**
         释放全域唯一物件
         */
        static public void ReleaseDefaultNSSServer()
        {
            // The default PMSystem is released only if the shared server created it; otherwise the
            // server reference is simply dropped, leaving its connection and handlers untouched.
            if ((g_NSSServer != null) && g_NSSServer.m_bOwnPMS)
            {
                PMSystem.ReleaseDefaultPMSystem();
            }
            g_NSSServer = null;
        }

        /// <summary>
        /// Values as the code uses them: 1 before login and after disconnect, 2 while Login waits
        /// on Connect, 0 once Login has finished, and 3 while Logout waits for the controller to
        /// stop.
        /// </summary>
        private int m_ConnectStatus = 1;
        public int ConnectStatus
        {
            get { return m_ConnectStatus; }
            set
            {
                // Setting the current value is a no-op, so handlers fire only on a real
                // transition; for example, assigning 1 while already 1 raises nothing. Handlers
                // run synchronously on the thread that assigns the value.
                if (m_ConnectStatus == value)
                    return;

                int oldVal = m_ConnectStatus;
                m_ConnectStatus = value;
                if (m_ConnectStatusChanged != null)
                    m_ConnectStatusChanged(this, oldVal, value);
            }
        }
        
        /// <summary>
        /// Lifecycle driven by this class: None, then Preparing in StartFeatureSelf, then Running
        /// on the GUI-thread Running notification, then Suspend on Paused or Stopping in
        /// StopFeatureSelf, and back to None on Stopped.
        /// </summary>
        private int m_FeatureStatus = (int)FeatureState.kNSSServer_FeatureState_None;
        public int FeatureStatus
        {
            get { return m_FeatureStatus; }
            set
            {
                if (m_FeatureStatus == value)
                    return;

                int oldVal = m_FeatureStatus;
                m_FeatureStatus = value;
                if (m_FeatureStatusChanged != null)
                    m_FeatureStatusChanged(this, oldVal, value);
            }
        }

        /// <summary>
        /// Becomes 1 when Login finds an admin already present or EnableConferenceControl succeeds;
        /// it is 0 otherwise. OnChangeToConfCtrl and OnChangeToNormal also switch it at the
        /// server's request.
        /// </summary>
        private int m_CurrentControlMode = 0;
        public int CurrentControlMode
        {
            get
            {
                return m_CurrentControlMode;
            }
            set
            {
                if (m_CurrentControlMode == value)
                    return;

                int oldMode = m_CurrentControlMode;
                m_CurrentControlMode = value;
                if (m_ControlModeChanged != null)
                    m_ControlModeChanged(this, oldMode, value);
            }
        }

        private bool m_isAdm;
        public bool isAdm
        {
            get { return m_isAdm; }
            set { m_isAdm = value; }
        }

        /// <summary>
        /// Read-only to callers. Login sets it from the controller's IsConferenceControlDisable
        /// property for record versions from 1.2 on, and EnableConferenceControl refuses to run
        /// while it is true.
        /// </summary>
        private bool m_isConferenceControlDisable = false;
        public bool isConferenceControlDisable
        {
            get { return m_isConferenceControlDisable; }
        }

        /// <summary>
        /// The setter discards its value. The getter reports the flag filled during Login or by
        /// OnCheckAdminExistReturn.
        /// </summary>
        public bool isAdminExist
        {
            set { }
            get { return m_bWorkingAdmExist; }
        }

        private NSSFeature m_CurrentFeature;
        public NSSFeature CurrentFeature
        {
            get { return m_CurrentFeature; }
            set { m_CurrentFeature = value; }
        }

        /// <summary>
        /// Receives the job created by each IssueJobTo call; it is cleared before every new issue,
        /// so it holds only the latest job.
        /// </summary>
        private PMJobManaged m_pWorkingJob = null;
        /// <summary>
        /// Preset to -1 before each Set_Attributes command and overwritten by OnSetAttrReturn,
        /// which then signals m_CMDReturnEvent so the waiting caller can read it.
        /// </summary>
        private int m_WorkingCallError = 0;
        private bool m_bOwnPMS = false;
        private BelongingsRecordManaged m_CurrentLoginRecord = null;
        /// <summary>
        /// Survives Logout so Relogin can reconnect with the same record.
        /// </summary>
        private BelongingsRecordManaged m_LastLoginRecord = null;
        /// <summary>
        /// Signalled by OnPBCStatusChanged when the controller stops while ConnectStatus is 3;
        /// Logout blocks on it.
        /// </summary>
        private AutoResetEvent m_LogoutCompleteEvent = new AutoResetEvent(false);
        private AutoResetEvent m_CMDReturnEvent = new AutoResetEvent(false);

        /// <summary>
        /// Maps joiner id strings to NSSJoiner objects. It is filled only while this client holds
        /// admin control and is cleared on leaving that mode or disconnecting.
        /// </summary>
        private Dictionary<string, Object> m_Joiners = new Dictionary<string, Object>();
        private bool m_bWorkingAdmExist = false;
        /// <summary>
        /// The joiner whose id equals the local host name, so that admin UI updates about this
        /// machine itself are ignored.
        /// </summary>
        private NSSJoiner m_Self = null;

        private FeatureIncomingEventHandler m_JoinerFeatureIncomingEventHandler;

        private PBCCommandAssistant m_CommandAssistant = new PBCCommandAssistant();

        public Dictionary<string, Object> Joiners
        {
            get { return m_Joiners; }
        }

        private int m_OperationError = 0;
        /// <summary>
        /// While StartJoinerFeature or StopJoinerFeature is running, the cancel goes to that
        /// joiner. Otherwise the code is stored in m_OperationError, which StartFeatureSelf and
        /// StopFeatureSelf check right after raising FeatureStatusChanged and after the feature's
        /// start or stop hook. A handler can therefore abort a start by calling this with a nonzero
        /// code.
        /// </summary>
        public void CancelOperation(int errorCode)
        {
            if (m_WorkingJoiner != null)
                m_WorkingJoiner.CancelOperation(errorCode);
            else
                m_OperationError = errorCode;
        }

        /// <summary>
        /// Accepts every feature name; the argument is not consulted.
        /// </summary>
        public bool CanFeatureStart(string FeatureName)
        {
            return true;
        }

        public PMPBCManaged PlaybackController
        {
            get { return m_CSPBC; }
        }

        /// <summary>
        /// m_CSPBC is the controller from Connect. m_hCSPBC is its handle, used to filter
        /// controller notifications. m_hFeatureDT is the handle of the feature recorded as running.
        /// </summary>
        private PMPBCManaged m_CSPBC = null;
        private Object m_hCSPBC = null;
        private Object m_hFeatureDT = null;

        /// <summary>
        /// Tokens returned by AddCommandHandler, needed later to detach each handler. Null means
        /// the handler is not registered.
        /// </summary>
        private Object cmdHandleChangeToConfCtrl = null;
        private Object cmdHandleChangeToNormal = null;
        private Object cmdHandleAddJoiner = null;
        private Object cmdHandleRemoveJoiner = null;
        private Object cmdHandleUpdateAdmUIPlay = null;
        private Object cmdHandleUpdateAdmUIStop = null;
        private Object cmdHandleStartFeatureRequest = null;

        /// <summary>
        /// Called by the controller, possibly off the GUI thread. Each accepted state is passed
        /// synchronously through Dispatcher.Invoke, and nothing happens without a WPF Application.
        /// Running is accepted for any handle so that a feature started elsewhere can be adopted;
        /// the mismatch check happens on the GUI thread.
        /// </summary>
        public void OnFeatureStatusChanged(string FeatureName, object FeatureHandle, int State, Dictionary<string, object> Info)
        {
            if (State == (int)PMState.kState_Running)
            {
                if (System.Windows.Application.Current == null)
                    return;

                System.Windows.Application.Current.Dispatcher.Invoke(
                            new SetFeatureRunningContextInGUIThread(execSetScreenMirroringContextInGUIThread),
                            FeatureName, FeatureHandle
                    );
            }
            else
            {
                // Stopped and Paused are honoured only for the feature whose handle was recorded
                // when it reported Running.
                if (m_hFeatureDT == null)
                    return;
                if (!m_hFeatureDT.Equals(FeatureHandle))
                    return;

                if (State == (int)PMState.kState_Stopped)
                {
                    if (System.Windows.Application.Current == null)
                        return; 
                    System.Windows.Application.Current.Dispatcher.Invoke(
                                new SetFeatureStoppedContextInGUIThread(execSetScreenMirrorStoppedContextInGUIThread),
                                FeatureName, FeatureHandle
                        );
                }
                else if (State == (int)PMState.kState_Paused)
                {
                    if (System.Windows.Application.Current == null)
                        return; 
                    System.Windows.Application.Current.Dispatcher.Invoke(
                                new SetFeatureSuspendContextInGUIThread(execSetScreenSuspendContextInGUIThread),
                                FeatureName, FeatureHandle
                        );
                }
            }
        }

        /// <summary>
        /// Only the Stopped state of this session's own controller is handled. During Logout
        /// (status 3) it just wakes the waiting Logout, which runs the cleanup itself. Any other
        /// stop means the connection ended without Logout, so the cleanup is run on the GUI thread
        /// instead.
        /// </summary>
        public void OnPBCStatusChanged(Object PBCHandle, int State, Dictionary<string, object> Info)
        {
            if (m_hCSPBC == null)
                return;

            //fire on PBCHandle event only
            if (!m_hCSPBC.Equals(PBCHandle))
                return;

            switch (State)
            {
                case (int)PMState.kState_Stopped:
                    if (m_ConnectStatus == 3)
                    {
                        m_LogoutCompleteEvent.Set();
                    }
                    else
                    {
                        if (System.Windows.Application.Current == null)
                            return;
                        System.Windows.Application.Current.Dispatcher.Invoke(
                                    new SetOutContextInGUIThread(execSetOutContextInGUIThread)
                            );
                    }
                    break;
            }
        }

        /// <summary>
        /// Allowed only when disconnected (status 1); otherwise it returns CANNOT_CONNECT without
        /// side effects.
        /// </summary>
        public PMPlayerError Login(BelongingsRecordManaged record)
        {
            if (m_ConnectStatus != 1)
                return PMPlayerError.CANNOT_CONNECT;
            PMPlayerManaged player = PMSystem.GetDefaultPMSystem().m_PMPlayer;

            // Overwrites fields on the caller's record before connecting, so the same object later
            // stored for Relogin carries these values.
            record.m_bValid = true;
            record.m_Port = 6618;
            record.m_WantedFeature = (uint)PMFeatureType.kFeatureTypeConferenceInfoFlag;

            // Moves to status 2 and resets the mode and admin flag before Connect; each setter may
            // raise its event here.
            ConnectStatus = 2;
            CurrentControlMode = 0;
            isAdm = false;
            PMPBCManaged CSPBC = null;

            PMPlayerError err = player.Connect(record, "PBC_ConferenceService", ref CSPBC);
            // NON_BLOCK is the only result treated as success. Any other result restores status 1
            // and is returned unchanged to the caller.
            if (err != PMPlayerError.NON_BLOCK)
            {
                ConnectStatus = 1;
                return err;
            }

            m_CSPBC = CSPBC;
            // Registers this object as the controller's GUI delegate so that OnPBCStatusChanged
            // and OnFeatureStatusChanged are delivered here. The handle is captured for filtering
            // those notifications.
            m_CSPBC.SetGUIDelegate(this);
            m_hCSPBC = m_CSPBC.GetHandle();

            m_CurrentLoginRecord = record;
            m_LastLoginRecord = record;
            Dictionary<string, Object> InData = new Dictionary<string, Object>();

            m_bWorkingAdmExist = false;
            m_isConferenceControlDisable = false;
            //For Admin exist or not
            CommandManagerManaged cm = player.GetCommandManager();
            // The admin check depends on the record's version. From 1.2 both properties are read;
            // from 1.0 only IsAdminExist is read; older peers get a CheckAdminExist command whose
            // reply sets the flag in OnCheckAdminExistReturn. For example, a 1.1 record takes the
            // middle branch and leaves conference control enabled.
            if (record.IsVersionGreaterThan_EqualTo(1u, 2u))
            {
                // The boxed false is what the (bool) cast sees if the property call does not
                // replace it.
                object isConferenceControlDisable = false;
                m_CSPBC.GetProperty("IsConferenceControlDisable", ref isConferenceControlDisable);
                if ((bool)isConferenceControlDisable == true)
                {
                    m_isConferenceControlDisable = true;
                }

                object aExist = false;
                m_CSPBC.GetProperty("IsAdminExist", ref aExist);
                if ((bool)aExist == true)
                {
                    m_bWorkingAdmExist = true;
                }
            }
            else if (record.IsVersionGreaterThan_EqualTo(1u, 0u))
            {
               
                object aExist = false;
                m_CSPBC.GetProperty("IsAdminExist", ref aExist);
                if ((bool)aExist == true)
                {
                    m_bWorkingAdmExist = true;
                }
            }
            else
            {
                int checkErr = m_CommandAssistant.IssueTo(m_CSPBC, "CheckAdminExist", InData, OnCheckAdminExistReturn, 0, true, false);
                if (checkErr != 0)
                {
                    Console.WriteLine("issue command check admin exist failed!!!");
                }
            }

            // Mode 1 only signals that an admin exists. isAdm stays false either way, because only
            // EnableConferenceControl sets it true.
            if (m_bWorkingAdmExist == true)
            {
                CurrentControlMode = 1;
                isAdm = false;
            }
            else
            {
                CurrentControlMode = 0;
                isAdm = false;
            }
            // These handlers stay registered for the whole session and are removed in
            // execSetOutContextInGUIThread.
            cmdHandleChangeToConfCtrl = cm.AddCommandHandler("ChangeToConfCtrl", OnChangeToConfCtrl);
            cmdHandleChangeToNormal = cm.AddCommandHandler("ChangeToNormal", OnChangeToNormal);
            cmdHandleStartFeatureRequest = cm.AddCommandHandler("NS_CMD_Replay", OnStartFeatureRequest);

            FeatureStatus = (int)FeatureState.kNSSServer_FeatureState_None;


            // Status 0 is set last, after handlers are registered and feature state is reset, so
            // ConnectStatusChanged subscribers see a complete session.
            ConnectStatus = 0;
            return PMPlayerError.kPMSError_NoError;
        }

        /// <summary>
        /// Returns INVALID_RECORD if no login was ever attempted; otherwise it repeats Login with
        /// the last record, including Login's status-1 precondition.
        /// </summary>
        public PMPlayerError Relogin()
        {
            if (m_LastLoginRecord == null)
                return PMPlayerError.INVALID_RECORD;
            return Login(m_LastLoginRecord);
        }

        /// <summary>
        /// Returns silently unless connected (status 0) with no feature in any state.
        /// </summary>
        public void Logout()
        {
            if (m_ConnectStatus != 0)
                return;

            if (m_FeatureStatus != (int)FeatureState.kNSSServer_FeatureState_None)
                return;

            // Status 3 makes OnPBCStatusChanged signal m_LogoutCompleteEvent instead of
            // dispatching the cleanup to the GUI thread. Without it, the wait below would not be
            // released by the stop notification.
            ConnectStatus = 3;

            PMPlayerManaged player = PMSystem.GetDefaultPMSystem().m_PMPlayer;
            player.Disconnect(m_CSPBC);

            // Blocks without timeout until the controller reports Stopped, then runs the
            // disconnect cleanup on this thread.
            m_LogoutCompleteEvent.WaitOne();
            execSetOutContextInGUIThread();

            // Keeps the record for Relogin and clears the current login.
            m_LastLoginRecord = m_CurrentLoginRecord;
            m_CurrentLoginRecord = null;
        }

        public BelongingsRecordManaged GetCurrentLoginRecord()
        {
            return m_CurrentLoginRecord;
        }

        #region For CSS
        /// <summary>
        /// 提升为主控端
        /// </summary>
        public int EnableConferenceControl(String UserName, String Pwd)
        {
            if (m_isConferenceControlDisable == true)
                return -1;

            if (m_CurrentControlMode != 0)
            {
                if (isAdm == true)
                    return 0;
                else
                    return -1;
            }

            Dictionary<string, Object> InData = new Dictionary<string, Object>();

            InData.Add("RoleType", 2);
            InData.Add("UserName", UserName);
            InData.Add("Password", Pwd);

            m_WorkingCallError = -1;
            m_CSPBC.Command("PM_PBC_CMD_Set_Attributes", InData, OnSetAttrReturn);
            NSSModelUtils.Wait(m_CMDReturnEvent, NSSModelUtils.InfiniteTimeout);
            if (m_WorkingCallError < 0)
                return m_WorkingCallError;

            CommandManagerManaged cm = PMSystem.GetDefaultPMSystem().m_PMPlayer.GetCommandManager();
            // Admin-only handlers are registered before the joiner list is requested. They are
            // detached again if that request fails, in DisableConferenceControl, or on disconnect.
            cmdHandleAddJoiner = cm.AddCommandHandler("AddJoiner", OnAddJoiner);
            cmdHandleRemoveJoiner = cm.AddCommandHandler("RemoveJoiner", OnRemoveJoiner);
            cmdHandleUpdateAdmUIPlay = cm.AddCommandHandler("UpdateAdmUIPlay", OnUpdateAdmUIPlay);
            cmdHandleUpdateAdmUIStop = cm.AddCommandHandler("UpdateAdmUIStop", OnUpdateAdmUIStop);

            isAdm = true; //It's safe to change to here

            // Empties the table so OnReturnGetJoinerList rebuilds it from the server's list.
            m_Joiners.Clear();
            m_Self = null;
            Dictionary<string, Object> InData1 = new Dictionary<string, Object>();
            int err = m_CommandAssistant.IssueTo(m_CSPBC, "GetJoinerList", InData1, OnReturnGetJoinerList, 0, true, false);
            // Rollback: asks to return to RoleType 1, detaches the admin handlers, clears the
            // joiners and resets isAdm, then returns -1. If the rollback command itself fails, its
            // negative error is returned instead and the handlers stay attached.
            if (err != 0)
            {
                Console.WriteLine("issue command failed!!!");
                InData = new Dictionary<string, Object>();

                InData.Add("RoleType", 1);
                m_CSPBC.Command("PM_PBC_CMD_Set_Attributes", InData, OnSetAttrReturn);
                NSSModelUtils.Wait(m_CMDReturnEvent, NSSModelUtils.InfiniteTimeout);
                if (m_WorkingCallError < 0)
                    return m_WorkingCallError;

                cm = PMSystem.GetDefaultPMSystem().m_PMPlayer.GetCommandManager();
                if (cmdHandleAddJoiner != null)
                {
                    cm.RemoveCommandHandler("AddJoiner", cmdHandleAddJoiner);
                    cmdHandleAddJoiner = null;
                }
                if (cmdHandleRemoveJoiner != null)
                {
                    cm.RemoveCommandHandler("RemoveJoiner", cmdHandleRemoveJoiner);
                    cmdHandleRemoveJoiner = null;
                }
                if (cmdHandleUpdateAdmUIPlay != null)
                {
                    cm.RemoveCommandHandler("UpdateAdmUIPlay", cmdHandleUpdateAdmUIPlay);
                    cmdHandleUpdateAdmUIPlay = null;
                }
                if (cmdHandleUpdateAdmUIStop != null)
                {
                    cm.RemoveCommandHandler("UpdateAdmUIStop", cmdHandleUpdateAdmUIStop);
                    cmdHandleUpdateAdmUIStop = null;
                }

                m_Joiners.Clear();
                m_Self = null;

                isAdm = false;
                return -1;
            }

            // The mode switches to 1 only after role change and joiner request both succeeded.
            CurrentControlMode = 1;
            return m_WorkingCallError;
        }

        /// <summary>
        /// Works only in mode 1 and drops the role to RoleType 1. If that command fails, it returns
        /// the negative error with admin handlers and joiners left in place. Otherwise it tears
        /// down the admin state and returns the callback's non-negative value.
        /// </summary>
        public int DisableConferenceControl()
        {
            if (m_CurrentControlMode != 1)
                return -1;

            Dictionary<string, Object> InData = new Dictionary<string, Object>();

            InData.Add("RoleType", 1);
            m_CSPBC.Command("PM_PBC_CMD_Set_Attributes", InData, OnSetAttrReturn);
            NSSModelUtils.Wait(m_CMDReturnEvent, NSSModelUtils.InfiniteTimeout);
            if (m_WorkingCallError < 0)
                return m_WorkingCallError;

            CommandManagerManaged cm = PMSystem.GetDefaultPMSystem().m_PMPlayer.GetCommandManager();
            if (cmdHandleAddJoiner != null)
            {
                cm.RemoveCommandHandler("AddJoiner", cmdHandleAddJoiner);
                cmdHandleAddJoiner = null;
            }
            if (cmdHandleRemoveJoiner != null)
            {
                cm.RemoveCommandHandler("RemoveJoiner", cmdHandleRemoveJoiner);
                cmdHandleRemoveJoiner = null;
            }
            if (cmdHandleUpdateAdmUIPlay != null)
            {
                cm.RemoveCommandHandler("UpdateAdmUIPlay", cmdHandleUpdateAdmUIPlay);
                cmdHandleUpdateAdmUIPlay = null;
            }
            if (cmdHandleUpdateAdmUIStop != null)
            {
                cm.RemoveCommandHandler("UpdateAdmUIStop", cmdHandleUpdateAdmUIStop);
                cmdHandleUpdateAdmUIStop = null;
            }
            m_Joiners.Clear();
            m_Self = null;

            isAdm = false;
            CurrentControlMode = 0;

            return m_WorkingCallError;
        }

        /// <summary>
        /// Sends only the new password in SetAdminPassword. Any nonzero result from IssueTo becomes
        /// -1.
        /// </summary>
        public int ChangeAdminPassword(String oldPassword, String newPassword)
        {
            Dictionary<string, Object> InData = new Dictionary<string, Object>();
            InData.Add("Password", newPassword);

            int err = m_CommandAssistant.IssueTo(m_CSPBC, "SetAdminPassword", InData, 0, false, false);
            if (err != 0)
                return -1;
            else
                return 0;
        }

        /// <summary>
        /// Sends an empty ResetAdminPassword command. Any nonzero result from IssueTo becomes -1.
        /// </summary>
        public int ResetAdminPassword()
        {
            Dictionary<string, Object> InData = new Dictionary<string, Object>();

            int err = m_CommandAssistant.IssueTo(m_CSPBC, "ResetAdminPassword", InData, 0, false, false);
            if (err != 0)
                return -1;
            else
                return 0;
        }

        /// <summary>
        /// Same as the options overload with no extra options.
        /// </summary>
        public int StartFeature(NSSFeature Feature)
        {
            return StartFeature(Feature, null);
        }

        /// <summary>
        /// Fails with -1 before login. Whatever the control mode or admin flag, the call reaches
        /// StartFeatureSelf, which enforces the None-state precondition.
        /// </summary>
        public int StartFeature(NSSFeature Feature, Dictionary<string, object> Options)
        {
            if (m_CSPBC == null)
                return -1;

            if (m_CurrentControlMode == 0)
                return StartFeatureSelf(Feature, Options);
            else
            {
                if (m_isAdm == true)
                    return StartFeatureSelf(Feature, Options);
                else
                    return StartFeatureSelf(Feature, Options);
            }
        }

        /// <summary>
        /// Reports success (0) when not logged in or when the feature is neither Running nor
        /// Suspend, so a redundant stop is harmless.
        /// </summary>
        public int StopFeature(NSSFeature Feature)
        {
            if (m_CSPBC == null)
                return 0;
            if ((m_FeatureStatus != (int)FeatureState.kNSSServer_FeatureState_Running) && (m_FeatureStatus != (int)FeatureState.kNSSServer_FeatureState_Suspend))
                return 0;

            if (m_CurrentControlMode == 0)
                return StopFeatureSelf(Feature);
            else
            {
                if (m_isAdm == true)
                    return StopFeatureSelf(Feature);
                else
                    return StopFeatureSelf(Feature);
            }
        }

        /// <summary>
        /// Returns -1 for a feature other than CurrentFeature, 0 if it is already suspended, and -1
        /// unless it is running. The Suspend state itself is set only when the controller later
        /// reports Paused.
        /// </summary>
        public int SuspendFeature(NSSFeature Feature)
        {
            if (m_CSPBC == null)
                return 0;
            if (CurrentFeature != Feature)
                return -1;

            if (m_FeatureStatus == (int)FeatureState.kNSSServer_FeatureState_Suspend)
                return 0;

            if (m_FeatureStatus != (int)FeatureState.kNSSServer_FeatureState_Running)
                return -1;

            if (m_CurrentControlMode == 0)
                return SuspendFeatureSelf(Feature);
            else
            {
                if (m_isAdm == true)
                    return SuspendFeatureSelf(Feature);
                else
                    return SuspendFeatureSelf(Feature);
            }
        }

        /// <summary>
        /// Mirrors SuspendFeature: 0 if already running, -1 unless suspended. Running is restored
        /// when the next Running notification for the same handle reaches
        /// execSetScreenMirroringContextInGUIThread.
        /// </summary>
        public int ResumeFeature(NSSFeature Feature)
        {
            if (m_CSPBC == null)
                return 0;
            if (CurrentFeature != Feature)
                return -1;

            if (m_FeatureStatus == (int)FeatureState.kNSSServer_FeatureState_Running)
                return 0;

            if (m_FeatureStatus != (int)FeatureState.kNSSServer_FeatureState_Suspend)
                return -1;

            if (m_CurrentControlMode == 0)
                return ResumeFeatureSelf(Feature);
            else
            {
                if (m_isAdm == true)
                    return ResumeFeatureSelf(Feature);
                else
                    return ResumeFeatureSelf(Feature);
            }
        }

        /// <summary>
        /// Calls the feature's restart hook before sending the command. The result only reports
        /// whether Command accepted the request, because OnSetModeReturn ignores the reply.
        /// </summary>
        public int ChangeStreamMode(NSSFeature Feature, PMStream_AttributeSet mode)
        {
            if (m_CSPBC == null)
                return 0;
            if (CurrentFeature != Feature)
                return -1;

            if (m_FeatureStatus != (int)FeatureState.kNSSServer_FeatureState_Running)
                return -1;
            CurrentFeature.OnFeatureRestart();
            Dictionary<string, object> InData = new Dictionary<string, object>();
            InData.Add("Mode", (int)mode);
            InData.Add("FeatureID", NSSFeature.TranslateFeatureID(Feature.m_FeatureID));
            Boolean b_ok = m_CSPBC.Command("PM_PBC_CMD_Set_StreamMode", InData, OnSetModeReturn);
            if (b_ok)
                return 0;
            return -1;
        }

        /// <summary>
        /// Uses the same stream-mode command with the VideoDimension mode plus Width and Height,
        /// under the same Running and current-feature checks as ChangeStreamMode.
        /// </summary>
        public int ChangeVideoDimension(NSSFeature Feature, int Width, int Height)
        {
            if (m_CSPBC == null)
                return 0;
            if (CurrentFeature != Feature)
                return -1;

            if (m_FeatureStatus != (int)FeatureState.kNSSServer_FeatureState_Running)
                return -1;

            CurrentFeature.OnFeatureRestart();
            Dictionary<string, object> InData = new Dictionary<string, object>();
            InData.Add("Mode", (int)PMStream_AttributeSet.kStreamAS_VideoDimension);
            InData.Add("FeatureID", NSSFeature.TranslateFeatureID(Feature.m_FeatureID));
            InData.Add("Width", Width);
            InData.Add("Height", Height);
            Boolean b_ok = m_CSPBC.Command("PM_PBC_CMD_Set_StreamMode", InData, OnSetModeReturn);
            if (b_ok)
                return 0;
            return -1;
        }


        public int StartJoinerFeature(NSSJoiner Joiner, NSSFeature Feature)
        {
            return StartJoinerFeature(Joiner, Feature, null);
        }

        /// <summary>
        /// Allowed only to the admin in mode 1. The joiner is looked up by id in m_Joiners, so only
        /// joiners received while in admin mode can be addressed. m_WorkingJoiner is set for the
        /// duration of the call so CancelOperation reaches that joiner, and it is cleared
        /// afterwards.
        /// </summary>
        public int StartJoinerFeature(NSSJoiner Joiner, NSSFeature Feature, Dictionary<string, object> Options)
        {
            if (m_CSPBC == null)
                return -1;
            if (m_CurrentControlMode != 1)
                return -1;
            if (!m_isAdm)
                return -1;

            m_WorkingJoiner = (NSSJoiner)m_Joiners[Joiner.JoinerID];
            if (m_WorkingJoiner == null)
                return -1;

            int result = m_WorkingJoiner.StartFeature(Feature, Options);
            m_WorkingJoiner = null;
            return result;
        }

        /// <summary>
        /// Same guards and m_WorkingJoiner handling as StartJoinerFeature, delegating the stop to
        /// the joiner.
        /// </summary>
        public int StopJoinerFeature(NSSJoiner Joiner, NSSFeature Feature)
        {
            if (m_CSPBC == null)
                return -1;
            if (m_CurrentControlMode != 1)
                return -1;
            if (!m_isAdm)
                return -1;

            m_WorkingJoiner = (NSSJoiner)m_Joiners[Joiner.JoinerID];
            if (m_WorkingJoiner == null)
                return -1;

            int result = m_WorkingJoiner.StopFeature(Feature);
            m_WorkingJoiner = null;
            return result;
        }

        #endregion

        #region Internal Functions
        /// <summary>
        /// Requires FeatureStatus None, else returns -1. The Options keys are added after JobName,
        /// NextName and FeatureID, so an option with one of those keys makes Dictionary.Add throw
        /// ArgumentException before any state changes.
        /// </summary>
        private int StartFeatureSelf(NSSFeature Feature, Dictionary<string, object> Options)
        {
            Console.WriteLine("StartFeatureSelf enter!!!");
            if (m_FeatureStatus != (int)FeatureState.kNSSServer_FeatureState_None)
                return -1;

            int err;
            Dictionary<string, object> InData = new Dictionary<string, object>();
            InData.Add("JobName", "NS_CMD_Transfer");
            // Needs an active login, since NextName comes from the current login record.
            InData.Add("NextName", m_CurrentLoginRecord.m_OwnerID);
            InData.Add("FeatureID", NSSFeature.TranslateFeatureID(Feature.m_FeatureID));
            if (Options != null)
            {
                foreach (KeyValuePair<string, object> pair in Options) InData.Add(pair.Key, pair.Value);
            }

            m_OperationError = 0;
            // Preparing is raised before anything else so FeatureStatusChanged handlers can veto
            // the start through CancelOperation; the check just below catches that.
            FeatureStatus = (int)FeatureState.kNSSServer_FeatureState_Preparing;

            if (m_OperationError != 0)
            {
                err = m_OperationError;
            }
            else
            {
                CurrentFeature = Feature;
                // The handle is cleared so the coming Running notification records this feature's
                // handle and calls OnFeatureDidStart.
                m_hFeatureDT = null;

                m_OperationError = 0;
                CurrentFeature.m_nSSServer = this;
                // OnFeatureStart is the second point where CancelOperation can abort the start.
                CurrentFeature.OnFeatureStart();
                if (m_OperationError != 0)
                {
                    err = m_OperationError;
                }
                else
                {
                    if (m_pWorkingJob != null)
                    {
                        m_pWorkingJob = null;
                    }
                    // On success the status stays Preparing until the controller reports Running.
                    err = m_CommandAssistant.IssueJobTo(m_CSPBC, "NS_CMD_Transfer", InData, ref m_pWorkingJob, true, false, 20);
                }
            }
            // Any failure detaches the feature and returns to None, so a vetoed or failed start
            // leaves no current feature.
            if (err != 0)
            {
                if (CurrentFeature != null)
                    CurrentFeature.m_nSSServer = null;
                CurrentFeature = null;
                FeatureStatus = (int)FeatureState.kNSSServer_FeatureState_None;
            }

            return err;
        }

        /// <summary>
        /// Saves the prior state so a failure restores it. For example, if the state was Running
        /// and the job returns 5, the status goes back to Running and 5 is returned. On success the
        /// status stays Stopping until the Stopped notification sets None.
        /// </summary>
        private int StopFeatureSelf(NSSFeature Feature)
        {
            int err = 0;
            int lastState = m_FeatureStatus;

            Dictionary<string, object> InData = new Dictionary<string, object>();
            InData.Add("JobName", "NSS_CMD_StopFeature");
            InData.Add("JoinerID", m_CurrentLoginRecord.m_OwnerID);
            InData.Add("Requester", m_CurrentLoginRecord.m_OwnerID);
            InData.Add("FeatureID", NSSFeature.TranslateFeatureID(Feature.m_FeatureID));

            m_OperationError = 0;
            FeatureStatus = (int)FeatureState.kNSSServer_FeatureState_Stopping;
            // The stop hook runs on m_CurrentFeature; the Feature argument supplies only the ID
            // sent to the controller.
            m_CurrentFeature.OnFeatureStop();
            if (m_OperationError != 0)
            {
                err = m_OperationError;
            }
            else
            {
                if (m_pWorkingJob != null)
                {
                    m_pWorkingJob = null;
                }
                err = m_CommandAssistant.IssueJobTo(m_CSPBC, "NSS_CMD_StopFeature", InData, ref m_pWorkingJob, true, false, 20);
            }

            if (err != 0)
            {
                FeatureStatus = lastState;
            }

            return err;
        }

        /// <summary>
        /// Issues the suspend job without changing FeatureStatus or checking m_OperationError; the
        /// new state comes from the Paused notification.
        /// </summary>
        private int SuspendFeatureSelf(NSSFeature Feature)
        {
            Dictionary<string, object> InData = new Dictionary<string, object>();
            InData.Add("JobName", "NSS_CMD_SuspendFeature");
            InData.Add("JoinerID", m_CurrentLoginRecord.m_OwnerID);
            InData.Add("Requester", m_CurrentLoginRecord.m_OwnerID);
            InData.Add("FeatureID", NSSFeature.TranslateFeatureID(Feature.m_FeatureID));

            if (m_pWorkingJob != null)
            {
                m_pWorkingJob = null;
            }
            int err = m_CommandAssistant.IssueJobTo(m_CSPBC, "NSS_CMD_SuspendFeature", InData, ref m_pWorkingJob, true, false);

            return err;
        }

        /// <summary>
        /// Issues the resume job the same way as SuspendFeatureSelf; Running is set on the
        /// following Running notification.
        /// </summary>
        private int ResumeFeatureSelf(NSSFeature Feature)
        {
            Dictionary<string, object> InData = new Dictionary<string, object>();
            InData.Add("JobName", "NSS_CMD_ResumeFeature");
            InData.Add("JoinerID", m_CurrentLoginRecord.m_OwnerID);
            InData.Add("Requester", m_CurrentLoginRecord.m_OwnerID);
            InData.Add("FeatureID", NSSFeature.TranslateFeatureID(Feature.m_FeatureID));

            if (m_pWorkingJob != null)
            {
                m_pWorkingJob = null;
            }
            int err = m_CommandAssistant.IssueJobTo(m_CSPBC, "NSS_CMD_ResumeFeature", InData, ref m_pWorkingJob, true, false);

            return err;
        }

        /// <summary>
        /// Reply to the CheckAdminExist command sent by Login for pre-1.0 records; it unboxes the
        /// AdminExist entry.
        /// </summary>
        private void OnCheckAdminExistReturn(Dictionary<string, Object> InData,
                                             Dictionary<string, Object> OutData)
        {
            Console.WriteLine("Check Admin Exist return");
            m_bWorkingAdmExist = (bool)InData["AdminExist"];
        }

        /// <summary>
        /// Server instruction to enter conference-control mode. It sets mode 1 with isAdm false
        /// synchronously on the GUI thread and is dropped without a WPF Application.
        /// </summary>
        private void OnChangeToConfCtrl(Dictionary<string, Object> InData,
                                               Dictionary<string, Object> OutData)
        {
            if (System.Windows.Application.Current == null)
                return;

            System.Windows.Application.Current.Dispatcher.Invoke(
                        new SetModeContextInGUIThread(execSetModeContextInGUIThread), 1, false
                );
        }

        /// <summary>
        /// Server instruction to return to mode 0 with isAdm false. It passes the same arguments as
        /// an explicit array, which Invoke treats the same way as separate arguments.
        /// </summary>
        private void OnChangeToNormal(Dictionary<string, Object> InData,
                                               Dictionary<string, Object> OutData)
        {
            if (System.Windows.Application.Current == null)
                return;

            System.Windows.Application.Current.Dispatcher.Invoke(
                        new SetModeContextInGUIThread(execSetModeContextInGUIThread), new object[] { 0, false }
                );
        }

        /// <summary>
        /// Signatures used to pass work to the GUI thread through Dispatcher.Invoke and
        /// BeginInvoke.
        /// </summary>
        private delegate void SetModeContextInGUIThread(int controlMode, bool bAdm);
        private delegate void SetOutContextInGUIThread();
        private delegate void SetFeatureRunningContextInGUIThread(string FeatureName, Object hFeature);
        private delegate void SetFeatureStoppedContextInGUIThread(string FeatureName, Object hFeature);
        private delegate void SetFeatureSuspendContextInGUIThread(string FeatureName, Object hFeature);

        private delegate void StartFeatureRequestInGUIThread(UInt32 FeatureID);


        private void execStartFeatureRequestInGUIThread(UInt32 FeatureID)
        {
            if (m_StartFeatureRequest != null)
                m_StartFeatureRequest.Invoke(this, FeatureID);
        }

        /// <summary>
        /// A missing FeatureID is passed on as 0. BeginInvoke queues the event without waiting, so
        /// this command callback returns before StartFeatureRequest handlers run.
        /// </summary>
        private void OnStartFeatureRequest(Dictionary<string /*Key*/, Object /*value*/> InData,
                                           Dictionary<string /*Key*/, Object /*Value*/> OutData)
        {
            if (System.Windows.Application.Current == null)
                return;

            UInt32 FeatureID = 0;
            if (InData.ContainsKey("FeatureID"))
                FeatureID = Convert.ToUInt32(InData["FeatureID"]);
            
             System.Windows.Application.Current.Dispatcher.BeginInvoke(
                          new StartFeatureRequestInGUIThread(execStartFeatureRequestInGUIThread), FeatureID
                  );
          
        }

        /// <summary>
        /// Runs on the GUI thread so ControlModeChanged handlers fire there.
        /// </summary>
        private void execSetModeContextInGUIThread(int controlMode, bool bAdm)
        {
            CurrentControlMode = controlMode;
            isAdm = bAdm;
        }

        /// <summary>
        /// Cancels pending command waits first, so threads blocked in m_CommandAssistant are
        /// released before the controller is dropped. It then reports status 1, detaches every
        /// command handler that has a token, and clears the controller and joiner table.
        /// </summary>
        private void execSetOutContextInGUIThread()
        {
            m_CommandAssistant.CancelWait();

            ConnectStatus = 1;

            CommandManagerManaged cm = PMSystem.GetDefaultPMSystem().m_PMPlayer.GetCommandManager();
            if (cmdHandleChangeToConfCtrl != null)
            {
                cm.RemoveCommandHandler("ChangeToConfCtrl", cmdHandleChangeToConfCtrl);
                cmdHandleChangeToConfCtrl = null;
            }
            if (cmdHandleChangeToNormal != null)
            {
                cm.RemoveCommandHandler("ChangeToNormal", cmdHandleChangeToNormal);
                cmdHandleChangeToNormal = null;
            }
            if (cmdHandleAddJoiner != null)
            {
                cm.RemoveCommandHandler("AddJoiner", cmdHandleAddJoiner);
                cmdHandleAddJoiner = null;
            }
            if (cmdHandleRemoveJoiner != null)
            {
                cm.RemoveCommandHandler("RemoveJoiner", cmdHandleRemoveJoiner);
                cmdHandleRemoveJoiner = null;
            }
            if (cmdHandleUpdateAdmUIPlay != null)
            {
                cm.RemoveCommandHandler("UpdateAdmUIPlay", cmdHandleUpdateAdmUIPlay);
                cmdHandleUpdateAdmUIPlay = null;
            }
            if (cmdHandleUpdateAdmUIStop != null)
            {
                cm.RemoveCommandHandler("UpdateAdmUIStop", cmdHandleUpdateAdmUIStop);
                cmdHandleUpdateAdmUIStop = null;
            }
            if (cmdHandleStartFeatureRequest != null)
            {
                cm.RemoveCommandHandler("NS_CMD_Replay", cmdHandleStartFeatureRequest);
                cmdHandleStartFeatureRequest = null;
            }
            if (m_CSPBC != null)
            {
                m_CSPBC = null;
                m_hCSPBC = null;
            }
            m_Joiners.Clear();
        }

        //==============================================================
        // Feature event handler
        //==============================================================

        private void execSetScreenMirroringContextInGUIThread(string FeatureName, Object hFeature)
        {
            // A Running report for a handle other than the recorded one is logged and ignored. The
            // first Running report records the handle and fires OnFeatureDidStart once. If no
            // feature was started locally, FeatureIncoming subscribers may bind one; otherwise a
            // new NSSFeature is built from the translated name. Later Running reports, such as
            // after a resume, only set the status.
            if ((m_hFeatureDT != null) && (!m_hFeatureDT.Equals(hFeature)))
            {
                PMSystem.OutputDebugMessage("Logic error, new running feautre is not the same as the current feature. running feature:{0}, new feature:{1}", m_hFeatureDT, hFeature);
                return;
            }
            if (m_hFeatureDT == null)
            {
                if (m_CurrentFeature == null)
                {
                    NSSFeature bindingFeature = null;
                    if (m_FeatureIncoming != null)
                    {
                        m_FeatureIncoming(this, NSSFeature.TranslateFeatureName(FeatureName), ref bindingFeature);
                    }
                    if (bindingFeature == null)
                    {
                        m_CurrentFeature = new NSSFeature(NSSFeature.TranslateFeatureName(FeatureName));
                        m_CurrentFeature.m_nSSServer = this;
                    }
                    else
                    {
                        m_CurrentFeature = bindingFeature;
                        m_CurrentFeature.m_nSSServer = this;
                    }
                }

                m_hFeatureDT = hFeature;
                m_CurrentFeature.OnFeatureDidStart();
                PMSystem.OutputDebugMessage("Mirroring start, feature handle:0x{0}", m_hFeatureDT);
            }
            FeatureStatus = (int)FeatureState.kNSSServer_FeatureState_Running;
        }

        /// <summary>
        /// The status drops to None before CurrentFeature is cleared, so FeatureStatusChanged
        /// handlers can still read the stopped feature.
        /// </summary>
        private void execSetScreenMirrorStoppedContextInGUIThread(string FeatureName, Object hFeature)
        {
            PMSystem.OutputDebugMessage("Mirroring stop, feature handle:0x{0}", m_hFeatureDT);
            if (m_CurrentFeature != null)
                m_CurrentFeature.OnFeatureDidStop();
            m_hFeatureDT = null;
            FeatureStatus = (int)FeatureState.kNSSServer_FeatureState_None;

            CurrentFeature.m_nSSServer = null;
            CurrentFeature = null;
        }

        /// <summary>
        /// Maps the controller's Paused state to Suspend.
        /// </summary>
        private void execSetScreenSuspendContextInGUIThread(string FeatureName, Object hFeature)
        {
            FeatureStatus = (int)FeatureState.kNSSServer_FeatureState_Suspend;
        }

        /// <summary>
        /// ErrorCode becomes the result unless FirstAuth is true, which forces 1. The event is set
        /// last so the waiting thread reads the final value.
        /// </summary>
        private void OnSetAttrReturn(Dictionary<string, Object> InData,
                                       Dictionary<string, Object> OutData)
        {
            Console.WriteLine("Set Attribute return");
            m_WorkingCallError = (int)InData["ErrorCode"];
            if (InData.ContainsKey("FirstAuth") && (Boolean)InData["FirstAuth"] == true)
            {
                m_WorkingCallError = 1;
            }
            m_CMDReturnEvent.Set();
        }

        /// <summary>
        /// Each value, not key, is a joiner id. Ids already present are skipped, and the NSSJoiner
        /// built for them is discarded. An empty reply leaves the table empty. No JoinersChanged
        /// event is raised for this initial list.
        /// </summary>
        private void OnReturnGetJoinerList(Dictionary<string, Object> InData,
                                             Dictionary<string, Object> OutData)
        {
            if (InData.Count <= 0)
            {
                return;
            }

            foreach (KeyValuePair<String, Object> pair in InData)
            {
                Console.WriteLine("Key = {0}, Value = {1}", pair.Key, pair.Value);
                String id = pair.Value.ToString();
                NSSJoiner joiner = new NSSJoiner(id, m_CSPBC, this);
                if (m_Joiners.ContainsKey(id))
                    continue;
                m_Joiners.Add(id, joiner);
                if (id == System.Net.Dns.GetHostName())
                    m_Self = joiner;

                joiner.FeatureIncoming += m_JoinerFeatureIncomingEventHandler;
            }
        }

        /// <summary>
        /// Only the JoinerID entry is used. Since dictionary keys are unique, at most one joiner is
        /// added per call. Known ids are ignored, and the event fires with state 0 only if
        /// something was added.
        /// </summary>
        private void OnAddJoiner(Dictionary<string, Object> InData,
                                     Dictionary<string, Object> OutData)
        {
            Dictionary<string, Object> changedJoiners = new Dictionary<string, Object>();
            foreach (KeyValuePair<String, Object> pair in InData)
            {
                if (pair.Key != "JoinerID") continue;

                String id = pair.Value.ToString();
                if (m_Joiners.ContainsKey(id)) continue;
                NSSJoiner joiner = new NSSJoiner(id, m_CSPBC, this);

                m_Joiners.Add(id, joiner);
                joiner.FeatureIncoming += m_JoinerFeatureIncomingEventHandler;

                changedJoiners.Add(id, joiner);
            }
            if ((changedJoiners.Count > 0) && (m_JoinersChanged != null))
                m_JoinersChanged(this, 0, changedJoiners);
        }

        /// <summary>
        /// The same single JoinerID entry is handled. Unknown ids are ignored, and a removed joiner
        /// is unsubscribed before leaving the table. The event fires with state 1.
        /// </summary>
        private void OnRemoveJoiner(Dictionary<string, Object> InData,
                                     Dictionary<string, Object> OutData)
        {
            Dictionary<string, Object> changedJoiners = new Dictionary<string, Object>();
            foreach (KeyValuePair<String, Object> pair in InData)
            {
                if (pair.Key != "JoinerID") continue;

                String id = pair.Value.ToString();
                if (!m_Joiners.ContainsKey(id)) continue;
                NSSJoiner joiner = (NSSJoiner)m_Joiners[id];

                changedJoiners.Add(id, joiner);
                joiner.FeatureIncoming -= m_JoinerFeatureIncomingEventHandler;
                m_Joiners.Remove(id);
            }
            if ((changedJoiners.Count > 0) && (m_JoinersChanged != null))
                m_JoinersChanged(this, 1, changedJoiners);
        }

        /// <summary>
        /// Reports that the presenter joiner is now Running the named feature. Unknown presenters
        /// and this machine's own joiner are ignored, and a missing feature name becomes an empty
        /// string.
        /// </summary>
        private void OnUpdateAdmUIPlay(Dictionary<string, Object> InData,
                                     Dictionary<string, Object> OutData)
        {
            Object objPresenter = InData["Presenter"];
            if (objPresenter == null)
                return;

            String id = objPresenter.ToString();
            if (!m_Joiners.ContainsKey(id))
                return;
            NSSJoiner joiner = (NSSJoiner)m_Joiners[id];
            if (joiner == null)
                return;
            if (joiner == m_Self)
                return;

            Object objFeatureName = InData["FeatureName"];
            String FeatureName = "";
            if (objFeatureName != null)
                FeatureName = objFeatureName.ToString();

            joiner.OnFeatureStatusChanged(
                  FeatureName,
                  (int)FeatureState.kNSSServer_FeatureState_Running
                );
        }

        /// <summary>
        /// Counterpart to OnUpdateAdmUIPlay that sets the presenter's feature state to None.
        /// </summary>
        private void OnUpdateAdmUIStop(Dictionary<string, Object> InData,
                                     Dictionary<string, Object> OutData)
        {
            Object objPresenter = InData["Presenter"];
            if (objPresenter == null)
                return;

            String id = objPresenter.ToString();
            if (!m_Joiners.ContainsKey(id))
                return;
            NSSJoiner joiner = (NSSJoiner)m_Joiners[id];
            if (joiner == m_Self)
                return;

            Object objFeatureName = InData["FeatureName"];
            String FeatureName = "";
            if (objFeatureName != null)
                FeatureName = objFeatureName.ToString();

            joiner.OnFeatureStatusChanged(
                  FeatureName,
                  (int)FeatureState.kNSSServer_FeatureState_None
                );
        }
        /// <summary>
        /// The stream-mode reply is deliberately not processed, so the stream-mode methods report
        /// only whether the command was sent.
        /// </summary>
        private void OnSetModeReturn(Dictionary<string, Object> InData,
                                           Dictionary<string, Object> OutData)
        {

        }

        //--------------------------------------------------------------
        #region Joiner Callbacks
        private NSSJoiner m_WorkingJoiner;

        /// <summary>
        /// Relays a joiner's incoming feature to JoinerFeatureIncoming subscribers, keeping the
        /// joiner as Sender and letting them bind a feature through the ref argument.
        /// </summary>
        private void OnJoinersFeatureIncoming(object Sender, NSSFeature.FeatureID id, ref NSSFeature bindingFeature)
        {
            if (m_JoinerFeatureIncoming != null)
                m_JoinerFeatureIncoming(Sender, id, ref bindingFeature);
        }
        #endregion
        #endregion
    }
}
