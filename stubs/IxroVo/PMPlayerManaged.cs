// Stand-in for the native streaming engine's player (IxroVo), which cannot be had here. It reaches
// one simulated receiver box (ReceiverBox) and calls back from its own thread, as the engine does.
using System;
using System.Collections.Generic;

namespace IxroVo
{
    public class PMPlayerManaged
    {
        private static WorkerThread g_EngineThread = new WorkerThread("IxroVo engine");

        private CommandManagerManaged m_CommandManager = new CommandManagerManaged();
        private ReceiverBox m_Box;
        private string m_HostName = Environment.MachineName;

        public PMPlayerManaged()
        {
            m_Box = new ReceiverBox(m_CommandManager);
        }

        /// <summary>
        /// The simulated receiver box on the LAN.
        /// </summary>
        public ReceiverBox Receiver
        {
            get { return m_Box; }
        }

        /// <summary>
        /// Runs the work on the engine's thread, in the order posted.
        /// </summary>
        internal static void Post(Action Work)
        {
            g_EngineThread.Post(Work);
        }

        public void SetHostName(string HostName)
        {
            m_HostName = HostName;
        }

        /// <summary>
        /// Posts each receiver found in the live domain under "PM_Notification_Belongings_Scan_Status",
        /// the record under "RECORD". The simulated box stands in the LAN domain.
        /// </summary>
        public void StartScanBelongings(string LiveDomain)
        {
            if (LiveDomain != "LiveDomain_Lan")
                return;
            string ownerID = m_HostName;
            Post(delegate ()
            {
                Dictionary<string, object> info = new Dictionary<string, object>();
                info["RECORD"] = m_Box.MakeRecord(ownerID);
                NotificationManagerManaged.defaultNotificationManager().PostNotification("PM_Notification_Belongings_Scan_Status", info);
            });
        }

        /// <summary>
        /// Answers NON_BLOCK and hands out the session's controller when the record names the box's
        /// address and, where the box has a login code, carries it; the box then counts the
        /// record's owner among its joiners.
        /// </summary>
        public PMPlayerError Connect(BelongingsRecordManaged Record, string ServiceName, ref PMPBCManaged PBC)
        {
            if (Record.m_Address != m_Box.Address)
                return PMPlayerError.kPMSError_PeerUnreachable;
            if (m_Box.LoginCode != null && Record.m_Password != m_Box.LoginCode)
                return PMPlayerError.kPMSError_AuthenticationFailed;
            PBC = new PMPBCManaged(m_Box, Record.m_OwnerID);
            m_Box.Join(PBC);
            return PMPlayerError.NON_BLOCK;
        }

        /// <summary>
        /// Ends the session: the controller reports 1004 once the box has let it go.
        /// </summary>
        public void Disconnect(PMPBCManaged PBC)
        {
            m_Box.Leave(PBC);
        }

        public CommandManagerManaged GetCommandManager()
        {
            return m_CommandManager;
        }
    }
}
