using System.Collections.Generic;

namespace IxroVo
{
    public delegate void NotificationHandler(Dictionary<string, object> Info);

    /// <summary>
    /// Named notifications between the client and the engine: every handler added under a name is
    /// called, on the posting thread, for each post under that name.
    /// </summary>
    public class NotificationManagerManaged
    {
        private static NotificationManagerManaged g_NotificationManager = new NotificationManagerManaged();
        private Dictionary<string, List<NotificationHandler>> m_Handlers = new Dictionary<string, List<NotificationHandler>>();

        public static NotificationManagerManaged defaultNotificationManager()
        {
            return g_NotificationManager;
        }

        public void AddNotification(string Name, NotificationHandler Handler)
        {
            lock (m_Handlers)
            {
                if (!m_Handlers.ContainsKey(Name))
                    m_Handlers.Add(Name, new List<NotificationHandler>());
                m_Handlers[Name].Add(Handler);
            }
        }

        public void PostNotification(string Name, Dictionary<string, object> Info)
        {
            NotificationHandler[] handlers;
            lock (m_Handlers)
            {
                if (!m_Handlers.ContainsKey(Name))
                    return;
                handlers = m_Handlers[Name].ToArray();
            }
            foreach (NotificationHandler handler in handlers)
                handler(Info);
        }
    }
}
