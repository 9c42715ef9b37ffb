using System;
using System.Diagnostics;
using System.IO;
using IxroVo;

namespace NSSModel
{
    /// <summary>
    /// The engine's player for the whole program, and its debug log. The most recently built
    /// instance is the default.
    /// </summary>
    public class PMSystem
    {
        static private PMSystem g_PMSystem;
        private static Object g_LogLock = new Object();

        public PMPlayerManaged m_PMPlayer;
        private String m_LogPath;

        public PMSystem(String logPath)
        {
            m_LogPath = logPath;
            // The log lies in the settings folder, which may not exist yet.
            if (!String.IsNullOrEmpty(logPath))
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(logPath)));
            m_PMPlayer = new PMPlayerManaged();
            g_PMSystem = this;
        }

        static public PMSystem GetDefaultPMSystem()
        {
            return g_PMSystem;
        }

        static public void ReleaseDefaultPMSystem()
        {
            g_PMSystem = null;
        }

        /// <summary>
        /// The name this client has on the receivers it logs in to.
        /// </summary>
        public void SetHostName(String HostName)
        {
            m_PMPlayer.SetHostName(HostName);
        }

        /// <summary>
        /// Each receiver found in the LAN domain is posted under
        /// PM_NOTIFICATION_BELONGINGS_SCAN_STATUS, its BelongingsRecordManaged under "RECORD".
        /// </summary>
        public void StartScanBelongings()
        {
            m_PMPlayer.StartScanBelongings(PMSystemDefines.PM_LIVEDOMAIN_LAN);
        }

        /// <summary>
        /// Writes one line to the debug output and to the default PMSystem's log file.
        /// </summary>
        static public void OutputDebugMessage(String format, params Object[] args)
        {
            String line = String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}", DateTime.Now, String.Format(format, args));
            Debug.WriteLine(line);
            PMSystem pms = g_PMSystem;
            if (pms == null || String.IsNullOrEmpty(pms.m_LogPath))
                return;
            lock (g_LogLock)
            {
                File.AppendAllText(pms.m_LogPath, line + Environment.NewLine);
            }
        }

        /// <summary>
        /// As OutputDebugMessage, prefixed with the calling method.
        /// </summary>
        static public void OutputDebugMessage_F(String format, params Object[] args)
        {
            System.Reflection.MethodBase caller = new StackFrame(1).GetMethod();
            OutputDebugMessage(caller.DeclaringType.Name + "." + caller.Name + ": " + format, args);
        }
    }
}
