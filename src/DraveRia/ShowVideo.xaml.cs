/*
 * Window that, once its XAML is built, subscribes a static handler to the
 * "Notification_CheckPoints" notification of the default notification manager.
 */
using System.Collections.Generic;
using System.Windows;
using IxroVo;

namespace DraveRia
{
    /// <summary>
    /// Interaction logic for ShowVideo.xaml
    /// </summary>
    public partial class ShowVideo : Window
    {
        public ShowVideo()
        {
            InitializeComponent();
            NotificationManagerManaged theNotificationManager = NotificationManagerManaged.defaultNotificationManager();

            theNotificationManager.AddNotification("Notification_CheckPoints", new NotificationHandler(ConnectShowVideo));
        }
        private static void ConnectShowVideo(Dictionary<string, object> theData)
        {
            // The dictionary indexer throws KeyNotFoundException when the data has no "CHECKPOINT"
            // entry, and the cast throws when that value is not a PMCheckPointType.
            PMCheckPointType theCheckType = (PMCheckPointType)theData["CHECKPOINT"];
        }
    }
}
