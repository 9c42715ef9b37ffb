/*
 * Holds shared string keys in static fields of an internal class, so NSSModel code can refer to
 * one spelling for each key: names of status-change and scan-status notifications, live domain
 * identifiers, and a player log-file setting.
 */
using System;

namespace NSSModel
{
    class PMSystemDefines
    {
        public static String PM_NOTIFICATION_DOMAIN_STATUS_CHANGE = "PM_Notification_Domain_Status_Changed";
        public static String PM_LIVEDOMAIN_LAN = "LiveDomain_Lan";
        public static String PM_NOTIFICATION_JINGLEDOMAIN_STATUS_CHANGE = "PM_Notification_JingleDomain_Status_Changed";
        public static String PM_LIVEDOMAIN_JINGLE = "LiveDomain_Jingle";
        public static String PM_NOTIFICATION_BELONGINGS_SCAN_STATUS = "PM_Notification_Belongings_Scan_Status";
        public static String PM_PLAYER_CONFIG_LOGFILE = "PM_Player_Config_LogFile";
    }
}
