// Stand-in for the native engine's playback controller (IxroVo): one session with the simulated
// receiver box. Commands and jobs are answered, and states reported, on the engine's thread.
using System.Collections.Generic;

namespace IxroVo
{
    public class PMPBCManaged
    {
        private static int g_LastHandle = 0;

        private ReceiverBox m_Box;
        private IPMPBCGUIDelegate m_GUIDelegate = null;
        private object m_Handle;

        internal string m_OwnerID;
        internal object m_FeatureHandle = null;
        internal bool m_bConnected = true;
        internal DataServiceManaged m_DataService = new DataServiceManaged();

        internal PMPBCManaged(ReceiverBox Box, string OwnerID)
        {
            m_Box = Box;
            m_OwnerID = OwnerID;
            m_Handle = (uint)System.Threading.Interlocked.Increment(ref g_LastHandle);
        }

        public void SetGUIDelegate(IPMPBCGUIDelegate GUIDelegate)
        {
            m_GUIDelegate = GUIDelegate;
        }

        public object GetHandle()
        {
            return m_Handle;
        }

        public bool GetProperty(string Name, ref object Value)
        {
            return m_Box.GetProperty(Name, ref Value);
        }

        /// <summary>
        /// Sends a command to the box; OnReturn gets the box's answer. False when the session has
        /// ended.
        /// </summary>
        public bool Command(string Name, Dictionary<string, object> InData, PMCommandHandler OnReturn)
        {
            if (!m_bConnected)
                return false;
            PMPlayerManaged.Post(delegate ()
            {
                Dictionary<string, object> reply = m_Box.Answer(this, Name, InData);
                if (OnReturn != null)
                    OnReturn(reply, new Dictionary<string, object>());
            });
            return true;
        }

        /// <summary>
        /// Sends a job to the box; OnReturn gets its answer (ErrorCode) before the job's feature
        /// state is reported. Null when the session has ended.
        /// </summary>
        public PMJobManaged IssueJob(string JobName, Dictionary<string, object> InData, PMCommandHandler OnReturn)
        {
            if (!m_bConnected)
                return null;
            PMPlayerManaged.Post(delegate ()
            {
                Dictionary<string, object> reply = m_Box.RunJob(this, JobName, InData);
                OnReturn(reply, new Dictionary<string, object>());
            });
            return new PMJobManaged();
        }

        /// <summary>
        /// Sends a command through an opened message exchange to the peer client it names.
        /// </summary>
        public bool IssueCommand2Peer(string Name, Dictionary<string, object> InData, PMCommandHandler OnReturn, uint MsgExchangeID)
        {
            if (!m_bConnected)
                return false;
            PMPlayerManaged.Post(delegate ()
            {
                OnReturn(m_Box.AnswerPeer(this, Name, InData, MsgExchangeID), new Dictionary<string, object>());
            });
            return true;
        }

        public bool GetServiceProvider(string ServiceName, ref object Service)
        {
            if (ServiceName != "PlayerService_DataService")
                return false;
            Service = m_DataService;
            return true;
        }

        internal void ReportFeatureState(string FeatureName, object FeatureHandle, int State)
        {
            if (m_GUIDelegate != null)
                m_GUIDelegate.OnFeatureStatusChanged(FeatureName, FeatureHandle, State, new Dictionary<string, object>());
        }

        internal void ReportSessionState(int State)
        {
            if (m_GUIDelegate != null)
                m_GUIDelegate.OnPBCStatusChanged(m_Handle, State, new Dictionary<string, object>());
        }
    }

    /// <summary>
    /// Stand-in: a job that went out to the box.
    /// </summary>
    public class PMJobManaged
    {
    }
}
