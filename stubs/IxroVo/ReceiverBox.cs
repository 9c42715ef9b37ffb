// Stand-in for the presentation receiver box on the LAN, which cannot be had here. It keeps the
// state a box keeps (its joiners, the moderator and the moderator account, each session's feature)
// and answers the engine stand-in's commands and jobs from that state, on the engine's thread.
// Its address is the setting IXROVO_RECEIVER_ADDRESS (environment), 127.0.0.1 when unset; its
// login code is IXROVO_RECEIVER_LOGIN_CODE, none asked for when unset.
// A joiner's screen preview is a blank image of the size asked for.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace IxroVo
{
    public class ReceiverBox
    {
        private const string kModeratorUserName = "admin";

        private CommandManagerManaged m_CommandManager;
        private List<string> m_Joiners = new List<string>();
        private List<PMPBCManaged> m_Sessions = new List<PMPBCManaged>();
        private HashSet<string> m_PresentingJoiners = new HashSet<string>();
        private string m_ModeratorPassword = "";
        private bool m_bModeratorPasswordSet = false;
        private uint m_LastFeatureHandle = 0;
        private uint m_LastExchangeID = 0;
        private HashSet<uint> m_MsgExchanges = new HashSet<uint>();
        private static readonly string[,] g_SettingCommands = {
            { "GetOutputType", "Type" }, { "GetAudioMute", "Mute" }, { "GetAudioVolume", "Volume" },
            { "GetRadioBand", "RadioBand" }, { "GetResolution", "Res" },
            { "SetAudioMute", "Mute" }, { "SetAudioVolume", "Volume" }, { "SetResolution", "Res" }, { "SetAspectRatio", "Ratio" } };
        // The receiver's settings: output type (0 analog, 1 digital), mute, volume, radio band
        // (GHz), resolution index 1..15 and aspect ratio code.
        private Dictionary<string, int> m_Settings = new Dictionary<string, int> {
            { "Type", 1 }, { "Mute", 0 }, { "Volume", 5 }, { "RadioBand", 2 }, { "Res", 10 }, { "Ratio", 4 } };

        /// <summary>
        /// The joiner id of the client that moderates, null while none does.
        /// </summary>
        public string ModeratorID = null;
        public bool ConferenceControlDisabled = false;

        internal ReceiverBox(CommandManagerManaged CommandManager)
        {
            m_CommandManager = CommandManager;
        }

        public string Address
        {
            get { return Environment.GetEnvironmentVariable("IXROVO_RECEIVER_ADDRESS") ?? "127.0.0.1"; }
        }

        /// <summary>
        /// The code a login must carry, null while the box asks for none.
        /// </summary>
        public string LoginCode
        {
            get { return Environment.GetEnvironmentVariable("IXROVO_RECEIVER_LOGIN_CODE"); }
        }

        internal BelongingsRecordManaged MakeRecord(string OwnerID)
        {
            BelongingsRecordManaged record = new BelongingsRecordManaged();
            record.m_Name = "Receiver";
            record.m_Address = Address;
            record.m_OwnerID = OwnerID;
            record.m_MajorVersion = 1;
            record.m_MinorVersion = 3;
            return record;
        }

        #region Joiners
        /// <summary>
        /// Another client joins the box.
        /// </summary>
        public void Join(string JoinerID)
        {
            PMPlayerManaged.Post(delegate () { AddJoiner(JoinerID); });
        }

        /// <summary>
        /// Another client leaves the box.
        /// </summary>
        public void Leave(string JoinerID)
        {
            PMPlayerManaged.Post(delegate () { RemoveJoiner(JoinerID); });
        }

        /// <summary>
        /// Another client takes moderator control, refused while a moderator exists; the box's
        /// clients are told with ChangeToConfCtrl.
        /// </summary>
        public void TakeModeratorControl(string JoinerID)
        {
            PMPlayerManaged.Post(delegate ()
            {
                if (ModeratorID != null)
                    return;
                ModeratorID = JoinerID;
                m_CommandManager.Dispatch("ChangeToConfCtrl", new Dictionary<string, object>());
            });
        }

        /// <summary>
        /// The moderating client gives moderator control back; the box's clients are told with
        /// ChangeToNormal.
        /// </summary>
        public void GiveBackModeratorControl(string JoinerID)
        {
            PMPlayerManaged.Post(delegate ()
            {
                if (ModeratorID != JoinerID)
                    return;
                ModeratorID = null;
                m_CommandManager.Dispatch("ChangeToNormal", new Dictionary<string, object>());
            });
        }

        /// <summary>
        /// The box's remote control pauses what is presented.
        /// </summary>
        public void PauseFromRemoteControl()
        {
            PMPlayerManaged.Post(delegate () { m_CommandManager.Dispatch("NS_CMD_Pause", new Dictionary<string, object>()); });
        }

        /// <summary>
        /// The box's remote control stops what is presented.
        /// </summary>
        public void StopFromRemoteControl()
        {
            PMPlayerManaged.Post(delegate () { m_CommandManager.Dispatch("NS_CMD_Stop", new Dictionary<string, object>()); });
        }

        internal void Join(PMPBCManaged Session)
        {
            PMPlayerManaged.Post(delegate ()
            {
                m_Sessions.Add(Session);
                AddJoiner(Session.m_OwnerID);
            });
        }

        /// <summary>
        /// The session ends: its client leaves and the session reports 1004.
        /// </summary>
        internal void Leave(PMPBCManaged Session)
        {
            Session.m_bConnected = false;
            PMPlayerManaged.Post(delegate ()
            {
                m_Sessions.Remove(Session);
                RemoveJoiner(Session.m_OwnerID);
                Session.ReportSessionState((int)PMState.kState_Stopped);
            });
        }

        private void AddJoiner(string JoinerID)
        {
            if (m_Joiners.Contains(JoinerID))
                return;
            m_Joiners.Add(JoinerID);
            Dictionary<string, object> info = new Dictionary<string, object>();
            info["JoinerID"] = JoinerID;
            m_CommandManager.Dispatch("AddJoiner", info);
        }

        private void RemoveJoiner(string JoinerID)
        {
            if (!m_Joiners.Remove(JoinerID))
                return;
            if (ModeratorID == JoinerID)
                ModeratorID = null;
            m_PresentingJoiners.Remove(JoinerID);
            Dictionary<string, object> info = new Dictionary<string, object>();
            info["JoinerID"] = JoinerID;
            m_CommandManager.Dispatch("RemoveJoiner", info);
        }

        private PMPBCManaged FindSession(object JoinerID)
        {
            return m_Sessions.Find(delegate (PMPBCManaged s) { return s.m_OwnerID == (string)JoinerID; });
        }
        #endregion

        #region Answers
        internal bool GetProperty(string Name, ref object Value)
        {
            if (Name == "IsAdminExist")
                Value = (ModeratorID != null);
            else if (Name == "IsConferenceControlDisable")
                Value = ConferenceControlDisabled;
            else
                return false;
            return true;
        }

        private static Dictionary<string, object> Reply(PMPlayerError Error)
        {
            Dictionary<string, object> reply = new Dictionary<string, object>();
            reply["ErrorCode"] = -(int)Error;
            return reply;
        }

        internal Dictionary<string, object> Answer(PMPBCManaged From, string Command, Dictionary<string, object> InData)
        {
            Dictionary<string, object> reply;
            switch (Command)
            {
                case "PM_PBC_CMD_Set_Attributes":
                    return SetRole(From, Convert.ToInt32(InData["RoleType"]), InData);
                case "CheckAdminExist":
                    reply = new Dictionary<string, object>();
                    reply["AdminExist"] = (ModeratorID != null);
                    return reply;
                case "GetJoinerList":
                    reply = new Dictionary<string, object>();
                    for (int i = 0; i < m_Joiners.Count; i++)
                        reply["JoinerID_" + i] = m_Joiners[i];
                    return reply;
                case "SetAdminPassword":
                    m_ModeratorPassword = (string)InData["Password"];
                    m_bModeratorPasswordSet = true;
                    return Reply(PMPlayerError.kPMSError_NoError);
                case "ResetAdminPassword":
                    m_ModeratorPassword = "";
                    m_bModeratorPasswordSet = false;
                    return Reply(PMPlayerError.kPMSError_NoError);
                case "GetPlayerAttributes":
                    reply = new Dictionary<string, object>();
                    foreach (KeyValuePair<string, int> setting in m_Settings)
                        reply[setting.Key] = setting.Value;
                    return reply;
                case "PM_PBC_CMD_OpenMsgDataExchange":
                    if (!m_Joiners.Contains((string)InData["JoinerID_0"]))
                        return Reply(PMPlayerError.kPMSError_PeerUnreachable);
                    reply = Reply(PMPlayerError.kPMSError_NoError);
                    reply["MsgExchangeID"] = ++m_LastExchangeID;
                    reply["DataExchangeID"] = ++m_LastExchangeID;
                    m_MsgExchanges.Add((uint)reply["MsgExchangeID"]);
                    return reply;
            }
            for (int i = 0; i < g_SettingCommands.GetLength(0); i++)
            {
                if (g_SettingCommands[i, 0] != Command)
                    continue;
                string key = g_SettingCommands[i, 1];
                if (Command.StartsWith("Set"))
                {
                    m_Settings[key] = Convert.ToInt32(InData[key]);
                    return Reply(PMPlayerError.kPMSError_NoError);
                }
                reply = new Dictionary<string, object>();
                reply[key] = m_Settings[key];
                return reply;
            }
            return Reply(PMPlayerError.kPMSError_Command_HandlerNotFound);
        }

        /// <summary>
        /// A preview of the peer's screen goes, after the answer, to the data receiver that the
        /// request names.
        /// </summary>
        internal Dictionary<string, object> AnswerPeer(PMPBCManaged From, string Command, Dictionary<string, object> InData, uint MsgExchangeID)
        {
            if (Command != "PM_DTS_CMD_GetPreview2")
                return Reply(PMPlayerError.kPMSError_Command_HandlerNotFound);
            uint ticket = Convert.ToUInt32(InData["RxTicket"]);
            if (!m_MsgExchanges.Contains(MsgExchangeID) || !From.m_DataService.IsReceiver(ticket))
                return Reply(PMPlayerError.kPMSError_Channel_Block);

            byte[] frame;
            using (Bitmap screen = new Bitmap(Convert.ToInt32(InData["Width"]), Convert.ToInt32(InData["Height"])))
            using (MemoryStream png = new MemoryStream())
            {
                using (Graphics canvas = Graphics.FromImage(screen))
                    canvas.Clear(Color.DimGray);
                screen.Save(png, ImageFormat.Png);
                frame = png.ToArray();
            }
            PMPlayerManaged.Post(delegate () { From.m_DataService.Deliver(ticket, frame); });
            return Reply(PMPlayerError.kPMSError_NoError);
        }

        /// <summary>
        /// Role 2 makes the client the moderator when no other client is and the account matches;
        /// FirstAuth asks for a new password while none was ever set. Role 1 gives the role back.
        /// </summary>
        private Dictionary<string, object> SetRole(PMPBCManaged From, int RoleType, Dictionary<string, object> InData)
        {
            if (RoleType == 2)
            {
                if (ModeratorID != null && ModeratorID != From.m_OwnerID)
                    return Reply(PMPlayerError.kPMSError_PeerNotAccept);
                if ((string)InData["UserName"] != kModeratorUserName || (string)InData["Password"] != m_ModeratorPassword)
                    return Reply(PMPlayerError.kPMSError_AuthenticationFailed);
                ModeratorID = From.m_OwnerID;
                Dictionary<string, object> reply = Reply(PMPlayerError.kPMSError_NoError);
                if (!m_bModeratorPasswordSet)
                    reply["FirstAuth"] = true;
                return reply;
            }
            if (ModeratorID != From.m_OwnerID)
                return Reply(PMPlayerError.kPMSError_PeerNotAccept);
            ModeratorID = null;
            return Reply(PMPlayerError.kPMSError_NoError);
        }

        /// <summary>
        /// A job on a session's feature is reported to that session (1002 running, 1004 stopped,
        /// 1005 suspended) after its answer; one on another client's feature goes to the moderator
        /// as UpdateAdmUIPlay/UpdateAdmUIStop.
        /// </summary>
        internal Dictionary<string, object> RunJob(PMPBCManaged From, string JobName, Dictionary<string, object> InData)
        {
            string featureName = ((PMFeatureType)Convert.ToUInt32(InData["FeatureID"])).ToString();
            PMPBCManaged session = (JobName == "NS_CMD_Transfer") ? From : FindSession(InData["JoinerID"]);
            if (session == null)
                return RunOtherJoinerJob(JobName, (string)InData["JoinerID"], featureName);

            int state;
            switch (JobName)
            {
                case "NS_CMD_Transfer":
                    // Another client's presentation is replaced only when the start asks to overwrite.
                    if (m_PresentingJoiners.Count > 0 && !(InData.ContainsKey("Overwrite") && (bool)InData["Overwrite"]))
                        return Reply(PMPlayerError.kPMSError_PeerNotAccept_FeatureExist);
                    foreach (string presenter in new List<string>(m_PresentingJoiners))
                        RunOtherJoinerJob("NSS_CMD_StopFeature", presenter, featureName);
                    session.m_FeatureHandle = ++m_LastFeatureHandle;
                    state = (int)PMState.kState_Running;
                    break;
                case "NSS_CMD_ResumeFeature":
                    state = (int)PMState.kState_Running;
                    break;
                case "NSS_CMD_SuspendFeature":
                    state = (int)PMState.kState_Paused;
                    break;
                case "NSS_CMD_StopFeature":
                    state = (int)PMState.kState_Stopped;
                    break;
                case "NSS_CMD_StartFeature":
                    // The box asks that client to play.
                    Dictionary<string, object> request = new Dictionary<string, object>();
                    request["FeatureID"] = InData["FeatureID"];
                    PMPlayerManaged.Post(delegate () { m_CommandManager.Dispatch("NS_CMD_Replay", request); });
                    return Reply(PMPlayerError.kPMSError_NoError);
                default:
                    return Reply(PMPlayerError.kPMSError_Command_HandlerNotFound);
            }
            if (session.m_FeatureHandle == null)
                return Reply(PMPlayerError.kPMSError_FeatureNotSupport);
            object handle = session.m_FeatureHandle;
            if (state == (int)PMState.kState_Stopped)
                session.m_FeatureHandle = null;
            PMPlayerManaged.Post(delegate () { session.ReportFeatureState(featureName, handle, state); });
            return Reply(PMPlayerError.kPMSError_NoError);
        }

        private Dictionary<string, object> RunOtherJoinerJob(string JobName, string JoinerID, string FeatureName)
        {
            if (!m_Joiners.Contains(JoinerID))
                return Reply(PMPlayerError.kPMSError_PeerUnreachable);
            string update;
            if (JobName == "NSS_CMD_StartFeature")
            {
                m_PresentingJoiners.Add(JoinerID);
                update = "UpdateAdmUIPlay";
            }
            else if (JobName == "NSS_CMD_StopFeature" && m_PresentingJoiners.Remove(JoinerID))
                update = "UpdateAdmUIStop";
            else
                return Reply(PMPlayerError.kPMSError_FeatureNotSupport);

            Dictionary<string, object> info = new Dictionary<string, object>();
            info["Presenter"] = JoinerID;
            info["FeatureName"] = FeatureName;
            PMPlayerManaged.Post(delegate () { m_CommandManager.Dispatch(update, info); });
            return Reply(PMPlayerError.kPMSError_NoError);
        }
        #endregion
    }
}
