// Stand-in for the native engine's data service (IxroVo), which carries data such as a joiner's
// screen preview from the receiver to this client. It delivers to the registered receivers, on
// its data channel's own thread, as data events of at most 32768 bytes.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace IxroVo
{
    public class DataServiceManaged
    {
        private const int kMaxEventData = 32768;
        private List<PMDataEventHandler> m_Receivers = new List<PMDataEventHandler>();
        private WorkerThread m_DataChannel = new WorkerThread("IxroVo data channel");

        /// <summary>
        /// Answers the receiver's ticket, from 1 up.
        /// </summary>
        public uint RegisterDataReceiver(uint DataType, PMDataEventHandler Receiver)
        {
            lock (m_Receivers)
            {
                m_Receivers.Add(Receiver);
                return (uint)m_Receivers.Count;
            }
        }

        internal bool IsReceiver(uint Ticket)
        {
            lock (m_Receivers)
                return Ticket >= 1 && Ticket <= m_Receivers.Count;
        }

        /// <summary>
        /// Delivers the data as sent by a peer: its 8-byte length in network order, then the data.
        /// </summary>
        internal void Deliver(uint Ticket, byte[] Data)
        {
            PMDataEventHandler receiver;
            lock (m_Receivers)
                receiver = m_Receivers[(int)Ticket - 1];
            m_DataChannel.Post(delegate ()
            {
                DeliverEvent(receiver, Ticket, BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder((long)Data.Length)), 0, 8);
                for (int offset = 0; offset < Data.Length; offset += kMaxEventData)
                    DeliverEvent(receiver, Ticket, Data, offset, Math.Min(kMaxEventData, Data.Length - offset));
            });
        }

        private static void DeliverEvent(PMDataEventHandler Receiver, uint Ticket, byte[] Data, int Offset, int Length)
        {
            IntPtr buffer = Marshal.AllocHGlobal(Length);
            try
            {
                Marshal.Copy(Data, Offset, buffer, Length);
                Dictionary<string, object> info = new Dictionary<string, object>();
                info["Ticket"] = Ticket;
                info["Event"] = (uint)0x0002;
                info["DataLen"] = (uint)Length;
                info["Data"] = buffer;
                Receiver(info);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
