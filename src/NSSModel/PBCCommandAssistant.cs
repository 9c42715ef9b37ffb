using System;
using System.Collections.Generic;
using System.Threading;
using IxroVo;

namespace NSSModel
{
    /// <summary>
    /// Sends commands and jobs to the box, and waits for their answers when asked to. A wait ends
    /// with the answer, with the timeout (seconds, 0 for none), or with CancelWait.
    /// </summary>
    public class PBCCommandAssistant
    {
        private ManualResetEvent m_CancelEvent = new ManualResetEvent(false);

        /// <summary>
        /// Answers 0 when the command went out and, with bWait, its answer came back and OnReturn
        /// ran; -1 otherwise. bLog writes the answer to the debug log.
        /// </summary>
        public int IssueTo(PMPBCManaged PBC, String Command, Dictionary<string, object> InData, PMCommandHandler OnReturn, int Timeout, bool bWait, bool bLog)
        {
            ManualResetEvent returned = new ManualResetEvent(false);
            m_CancelEvent.Reset();
            bool bSent = PBC.Command(Command, InData, delegate (Dictionary<string, object> ReturnData, Dictionary<string, object> OutData)
            {
                if (bLog)
                    PMSystem.OutputDebugMessage("{0} returned {1} values", Command, ReturnData.Count);
                if (OnReturn != null)
                    OnReturn(ReturnData, OutData);
                returned.Set();
            });
            if (!bSent)
                return -1;
            if (bWait && !WaitReturn(returned, Timeout))
                return -1;
            return 0;
        }

        public int IssueTo(PMPBCManaged PBC, String Command, Dictionary<string, object> InData, int Timeout, bool bWait, bool bLog)
        {
            return IssueTo(PBC, Command, InData, null, Timeout, bWait, bLog);
        }

        /// <summary>
        /// Answers 0 when the job went out and, with bWait, the box accepted it; the box's error
        /// code when it refused; -1 when it could not go out or no answer came.
        /// </summary>
        public int IssueJobTo(PMPBCManaged PBC, String JobName, Dictionary<string, object> InData, ref PMJobManaged Job, bool bWait, bool bLog, int Timeout = 0)
        {
            ManualResetEvent returned = new ManualResetEvent(false);
            int err = 0;
            m_CancelEvent.Reset();
            Job = PBC.IssueJob(JobName, InData, delegate (Dictionary<string, object> ReturnData, Dictionary<string, object> OutData)
            {
                if (bLog)
                    PMSystem.OutputDebugMessage("{0} returned {1} values", JobName, ReturnData.Count);
                if (ReturnData.ContainsKey("ErrorCode"))
                    err = (int)ReturnData["ErrorCode"];
                returned.Set();
            });
            if (Job == null)
                return -1;
            if (!bWait)
                return 0;
            if (!WaitReturn(returned, Timeout))
                return -1;
            return err;
        }

        /// <summary>
        /// Releases every wait in progress, which then answers -1.
        /// </summary>
        public void CancelWait()
        {
            m_CancelEvent.Set();
        }

        private bool WaitReturn(WaitHandle Returned, int Timeout)
        {
            int ms = (Timeout > 0) ? Timeout * 1000 : NSSModelUtils.InfiniteTimeout;
            return WaitHandle.WaitAny(new WaitHandle[] { Returned, m_CancelEvent }, ms) == 0;
        }
    }
}
