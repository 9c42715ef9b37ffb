/*
 * Groups the program's shared enums and setting holders with static helpers. The helpers cover
 * Win32 and WinSparkle calls, trace output, GUI refresh, closing warning windows and parsing
 * margin strings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;

namespace DraveRia
{
    public class Utility
    {
        /// <summary>
        /// SetupWindow and PairingWindow compare the mode with Normal and Normal_MultiSaved to
        /// decide between a shown window and automatic login.
        /// </summary>
        public enum eScreenShareMode
        {
            Normal,
            GoShare,
            Normal_MultiSaved,
            GoShare_MultiSaved,
            ViewShare
        }

        public enum eRole
        {
            None,
            Host
        }

        public enum eLedAction
        {
            LED_OFF,
            LED_RING_ON
        }

        /// <summary>
        /// The saved pairings with receivers, and whether the mirror starts by itself after login.
        /// </summary>
        public class PairingSetting
        {
            public Boolean bAutoPlay;
            public List<PairingRecord> listPairingRecords = new List<PairingRecord>();
        }

        public class PairingRecord
        {
        }

        public class ProfileData
        {
        }

        public class DrivesPool
        {
        }

        #region Win32
        /// <summary>
        /// Adds a folder to the DLL search path used by later loads.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool SetDllDirectory(string lpPathName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern bool PostMessage(int hWnd, uint Msg, int wParam, int lParam);
        #endregion

        #region WinSparkle (updater, WinSparkle.dll beside the program)
        /// <summary>
        /// CharSet.Ansi marshals the URL as an 8-bit string.
        /// </summary>
        [DllImport("WinSparkle.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern void win_sparkle_set_appcast_url(string url);

        /// <summary>
        /// WinSparkle reads the appcast URL at init, so the URL must be set before this call.
        /// </summary>
        [DllImport("WinSparkle.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void win_sparkle_init();

        [DllImport("WinSparkle.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void win_sparkle_check_update_with_ui();
        #endregion

        /// <summary>
        /// A debug trace line; it needs no PMSystem.
        /// </summary>
        public static void OutputDebugMessage(String format, params Object[] args)
        {
            // The arguments go through String.Format, so literal braces in format must be doubled
            // even when no arguments are passed.
            Trace.WriteLine(String.Format(format, args));
        }

        /// <summary>
        /// Lets WPF render what changed so far, before a long step on the GUI thread.
        /// </summary>
        public static void RedrawUi()
        {
            // Invoking an empty delegate at Render priority on the current thread first runs the
            // queued work at that priority or above, including layout and rendering.
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Render, new Action(delegate () { }));
        }

        public static void CloseWarningMessageBox()
        {
            // Closes every open WarningWindow, and does nothing when none is open.
            foreach (Window window in Application.Current.Windows)
            {
                if (window is WarningWindow)
                    window.Close();
            }
        }

        /// <summary>
        /// "left,top,right,bottom" as a margin, for example "0,60,0,0".
        /// </summary>
        public static Thickness String2Thickness(String value)
        {
            // One value, such as "5", sets all four sides. Two values, such as "10,20", set left
            // and right to 10 and top and bottom to 20.
            return (Thickness)new ThicknessConverter().ConvertFromInvariantString(value);
        }
    }
}
