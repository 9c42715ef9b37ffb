using System;
using System.Collections.Generic;
using IxroVo;

namespace NSSModel
{
    /// <summary>
    /// A client in the box's conference, as the moderator sees it: the feature it presents, and the
    /// start and stop of that feature at the moderator's request.
    /// </summary>
    public class NSSJoiner
    {
        private String m_JoinerID;
        private PMPBCManaged m_PBC;
        private NSSServer m_Server;
        private PBCCommandAssistant m_CommandAssistant = new PBCCommandAssistant();
        private PMJobManaged m_pWorkingJob = null;
        private int m_OperationError = 0;

        /// <summary>
        /// The joiner presents a feature the moderator did not start: a handler may bind its own.
        /// </summary>
        public event FeatureIncomingEventHandler FeatureIncoming;
        public event FeatureStatusChangedEventHandler FeatureStatusChanged;

        public NSSJoiner(String JoinerID, PMPBCManaged PBC, NSSServer Server)
        {
            m_JoinerID = JoinerID;
            m_PBC = PBC;
            m_Server = Server;
        }

        public String JoinerID
        {
            get { return m_JoinerID; }
        }

        private NSSFeature m_CurrentFeature = null;
        public NSSFeature CurrentFeature
        {
            get { return m_CurrentFeature; }
        }

        private int m_FeatureStatus = (int)FeatureState.kNSSServer_FeatureState_None;
        /// <summary>
        /// The values of FeatureState: 1 while a start is asked for, 2 while presenting, 5 when not.
        /// </summary>
        public int FeatureStatus
        {
            get { return m_FeatureStatus; }
            private set
            {
                if (m_FeatureStatus == value)
                    return;
                int oldVal = m_FeatureStatus;
                m_FeatureStatus = value;
                if (FeatureStatusChanged != null)
                    FeatureStatusChanged(this, oldVal, value);
            }
        }

        public void CancelOperation(int errorCode)
        {
            m_OperationError = errorCode;
        }

        /// <summary>
        /// Asks the box to have this joiner present the feature. Handlers of the change to 1 may
        /// cancel; a cancel or a refusal puts the status back to 5.
        /// </summary>
        public int StartFeature(NSSFeature Feature, Dictionary<string, object> Options)
        {
            if (m_FeatureStatus != (int)FeatureState.kNSSServer_FeatureState_None)
                return -1;

            Dictionary<string, object> InData = JobData("NSS_CMD_StartFeature", Feature);
            if (Options != null)
            {
                foreach (KeyValuePair<string, object> pair in Options) InData.Add(pair.Key, pair.Value);
            }

            m_OperationError = 0;
            FeatureStatus = (int)FeatureState.kNSSServer_FeatureState_Preparing;
            int err = m_OperationError;
            if (err == 0)
            {
                m_CurrentFeature = Feature;
                err = m_CommandAssistant.IssueJobTo(m_PBC, "NSS_CMD_StartFeature", InData, ref m_pWorkingJob, true, false, 20);
            }
            if (err != 0)
            {
                m_CurrentFeature = null;
                FeatureStatus = (int)FeatureState.kNSSServer_FeatureState_None;
            }
            return err;
        }

        /// <summary>
        /// Asks the box to stop the feature this joiner presents; the status changes when the box
        /// reports the stop.
        /// </summary>
        public int StopFeature(NSSFeature Feature)
        {
            if (m_FeatureStatus != (int)FeatureState.kNSSServer_FeatureState_Running)
                return 0;
            return m_CommandAssistant.IssueJobTo(m_PBC, "NSS_CMD_StopFeature", JobData("NSS_CMD_StopFeature", Feature), ref m_pWorkingJob, true, false, 20);
        }

        /// <summary>
        /// The box reports the joiner's feature running (2) or stopped (5).
        /// </summary>
        public void OnFeatureStatusChanged(String FeatureName, int State)
        {
            if (State == (int)FeatureState.kNSSServer_FeatureState_Running)
            {
                if (m_CurrentFeature == null)
                {
                    NSSFeature bindingFeature = null;
                    if (FeatureIncoming != null)
                        FeatureIncoming(this, NSSFeature.TranslateFeatureName(FeatureName), ref bindingFeature);
                    m_CurrentFeature = bindingFeature ?? new NSSFeature(NSSFeature.TranslateFeatureName(FeatureName));
                }
                m_CurrentFeature.OnFeatureDidStart();
            }
            else if (m_CurrentFeature != null)
            {
                m_CurrentFeature.OnFeatureDidStop();
                m_CurrentFeature = null;
            }
            FeatureStatus = State;
        }

        private Dictionary<string, object> JobData(String JobName, NSSFeature Feature)
        {
            Dictionary<string, object> InData = new Dictionary<string, object>();
            InData.Add("JobName", JobName);
            InData.Add("JoinerID", m_JoinerID);
            InData.Add("Requester", m_Server.GetCurrentLoginRecord().m_OwnerID);
            InData.Add("FeatureID", NSSFeature.TranslateFeatureID(Feature.m_FeatureID));
            return InData;
        }
    }
}
