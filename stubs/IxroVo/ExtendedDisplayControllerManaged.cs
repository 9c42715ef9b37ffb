// Stand-in for the native engine's extended display controller (IxroVo), which adds a virtual
// display to Windows. It simulates that one display: attaching gives its device name and target
// id, detaching forgets it.
namespace IxroVo
{
    public class ExtendedDisplayControllerManaged
    {
        private static ExtendedDisplayControllerManaged g_Controller = new ExtendedDisplayControllerManaged();
        private static string g_AttachedDeviceName = "";
        private static uint g_AttachedTargetID = 0;

        public static ExtendedDisplayControllerManaged defaultExtendedDisplayController()
        {
            return g_Controller;
        }

        public static void DeattachExtendedDisplay(string DeviceName, uint TargetID)
        {
            if (DeviceName == g_AttachedDeviceName && TargetID == g_AttachedTargetID)
            {
                g_AttachedDeviceName = "";
                g_AttachedTargetID = 0;
            }
        }

        public bool AttachExtendedDisplay()
        {
            g_AttachedDeviceName = "\\\\.\\DISPLAY_VIRTUAL1";
            g_AttachedTargetID = 1;
            return true;
        }

        public string AttachedDeviceName
        {
            get { return g_AttachedDeviceName; }
        }

        public uint AttachedTargetID
        {
            get { return g_AttachedTargetID; }
        }
    }
}
