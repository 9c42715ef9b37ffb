// Stand-in for the USB dongle (its HID device, LEDs and the access point it pairs with), a device
// that cannot be had here. It reports that no dongle is plugged in: there is no dongle data, no
// role, no LED to set and no access point to test, so the screen-share mode stays Normal.
namespace DraveRia
{
    public static class DongleControl
    {
        public static void Init()
        {
        }

        public static void GetDongleData()
        {
        }

        public static void TestConnect()
        {
        }

        public static Utility.eRole GetRole()
        {
            return Utility.eRole.None;
        }

        public static void SetDongleLed(Utility.eRole Role, Utility.eLedAction Action)
        {
        }
    }
}
