// Stand-in for the native engine's command manager (IxroVo): the handlers of the commands that the
// receiver box sends to this client, called on the engine's thread.
using System.Collections.Generic;

namespace IxroVo
{
    public class CommandManagerManaged
    {
        private Dictionary<string, List<PMCommandHandler>> m_Handlers = new Dictionary<string, List<PMCommandHandler>>();

        /// <summary>
        /// Answers the handle that removes the handler again.
        /// </summary>
        public object AddCommandHandler(string Name, PMCommandHandler Handler)
        {
            lock (m_Handlers)
            {
                if (!m_Handlers.ContainsKey(Name))
                    m_Handlers.Add(Name, new List<PMCommandHandler>());
                m_Handlers[Name].Add(Handler);
            }
            return Handler;
        }

        public void RemoveCommandHandler(string Name, object Handle)
        {
            lock (m_Handlers)
            {
                if (m_Handlers.ContainsKey(Name))
                    m_Handlers[Name].Remove((PMCommandHandler)Handle);
            }
        }

        internal void Dispatch(string Name, Dictionary<string, object> InData)
        {
            PMCommandHandler[] handlers;
            lock (m_Handlers)
            {
                if (!m_Handlers.ContainsKey(Name))
                    return;
                handlers = m_Handlers[Name].ToArray();
            }
            foreach (PMCommandHandler handler in handlers)
                handler(InData, new Dictionary<string, object>());
        }
    }
}
