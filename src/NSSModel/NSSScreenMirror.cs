using System;
using System.Collections.Generic;
using IxroVo;

namespace NSSModel
{
    /// <summary>
    /// This PC's screen as a feature: the main or second display mirrored, or a virtual extended
    /// display.
    /// </summary>
    public class NSSScreenMirror : NSSFeature
    {
        public enum MirrorMode
        {
            kSM_MirrorMode,
            kSM_ExtendedMode
        }

        public enum DisplayID
        {
            kSM_MainDisplay,
            kSM_SecondDisplay
        }

        public delegate void ScreenChangedEventHandler(object Sender);
        public event ScreenChangedEventHandler ScreenChanged;

        public MirrorMode CurrentMode = MirrorMode.kSM_MirrorMode;
        public DisplayID CurrentDisplayID = DisplayID.kSM_MainDisplay;
        public String ExtendedDisplayName = "";

        public NSSScreenMirror()
            : base(FeatureID.kNSSFeature_ScreenMirror)
        {
        }

        /// <summary>
        /// The engine captures the display chosen here.
        /// </summary>
        public override void OnFeatureStart()
        {
            Dictionary<string, object> info = new Dictionary<string, object>();
            info["MODE"] = (int)CurrentMode;
            info["DISPLAY"] = (int)CurrentDisplayID;
            info["DEVICE"] = ExtendedDisplayName;
            NotificationManagerManaged.defaultNotificationManager().PostNotification("PM_Desktop_Config_Display", info);
        }

        /// <summary>
        /// The displays of this PC changed.
        /// </summary>
        public void OnScreenChanged()
        {
            if (ScreenChanged != null)
                ScreenChanged(this);
        }
    }
}
