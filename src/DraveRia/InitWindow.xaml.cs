/*
 * Starts the application. It parses command-line switches, keeps to a single running instance
 * through a named mutex unless /m is given, and loads settings. It then shows a startup splash
 * whose text tracks the dongle and access-point steps, and works out the host name. Next it reads
 * switches from Functions.ini and values from the registry. When license checking is on, a stored
 * encrypted serial is decrypted, checked against a local adapter address and validated; if that
 * fails, this window is shown so a serial can be typed in, checked, encrypted and saved. StartAP
 * then branches by mode to build the screen mirror, panels and setup or pairing windows. These are
 * kept in static fields that later static calls depend on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices; 

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;

using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Net;
using System.Management;
using Microsoft.Win32;
using TalviVel;
using IxroVo;
using com.talvivel.licensekey;

namespace DraveRia
{
    public partial class InitWindow : System.Windows.Window
    {
        #region Public Attribute
        /// <summary>
        /// Default skin folder beside the executable. The constructor replaces it with the registry
        /// UIFolder value, but only after GetSwitches and ResetLanguage have already read
        /// Functions.ini from this default.
        /// </summary>
        public static String UiFolder = System.Windows.Forms.Application.StartupPath + "\\UI\\Default\\";
        public static String BackgroundSkin = UiFolder + "\\Background.png";
        public static String FunctionPanelSkin = UiFolder + "\\FunctionPanel.png";
        /// <summary>
        /// Per-user folder under roaming application data. The constructor creates it if missing,
        /// and the PMPlayer.log path is built inside it.
        /// </summary>
        public static String SettingFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + "\\Renmelio\\nScreenShare\\";
        public static String StartFolder = System.IO.Directory.GetCurrentDirectory() + "\\";
        /// <summary>
        /// Set by ShowAdminControlPanel to MainPanel or m_AdmControlPanel, depending on the
        /// configured control-panel scheme. HideAdminControlPanel hides whichever was chosen last.
        /// </summary>
        public static System.Windows.Window AdminPanel = null;

        public static PanelForm MainPanel;
        public static int FormWidth = 450;
        public static int FormHeight = 253;

        public static SetupWindow SetupWindowSF = null;
        public static PairingWindow PairingWin = null;
        public static Startup StartupWindow = null;
        public static String HostName = System.Net.Dns.GetHostName();
        public static int SetupWidth = 569;
        public static int SetupHeight = 600;
        public static String TimeZoneOffset = "0:00";
        /// <summary>
        /// Replaced by the registry value or the text box entry before validation. During the
        /// registry check it briefly holds the whole decrypted string, then only its last 20
        /// characters.
        /// </summary>
        public static String SerialNo = "allpass";
        /// <summary>
        /// Set to true only by CheckSerialNo when the key is accepted. Callers test it right after
        /// CheckSerialNo to decide whether to call StartAP.
        /// </summary>
        public static bool isAccept = false;

        public static String DontShowAgain = "YES";
        public static bool m_bClosing = false;

        #endregion
        #region Private Attribute
        /// <summary>
        /// Static so that the static ShowAdminControlPanel can read the control-panel scheme. It is
        /// filled in the constructor before anything else uses it.
        /// </summary>
        private static AppSetting m_Setting = null;
        /// <summary>
        /// Filled by GetSwitches from Functions.ini. While it is false, the constructor skips every
        /// serial check and calls StartAP directly.
        /// </summary>
        private bool bLicenseKeyCheck = false;
        private string strCompany = null;
        private string strProduct = null;
        /// <summary>
        /// Also filled by GetSwitches. When true, StartAP_Normal takes the diagnostics confirmation
        /// path instead of opening the setup window directly.
        /// </summary>
        private bool bSelfTestSelection = false;

        private NSSModel.NSSScreenMirror m_ScreenMirror = null;
        public static SetAdmPwd SetPwdWindow = null;
        public static AdminControlPanel m_AdmControlPanel = null;
        public static System.Threading.AutoResetEvent waitEvent;
        public static string sDefaultLoginPwd = "<DEFAULT_LOGIN_PASSWORD>";
        /// <summary>
        /// Default discovery wait. GetSwitches overwrites it with WaitingDiscoveryTime from
        /// Functions.ini when that file exists.
        /// </summary>
        public static int m_WaitingTime = 20;

        /// <summary>
        /// Holds the named mutex this instance created, keeping it referenced for the life of the
        /// window.
        /// </summary>
        private Mutex m;
        private RegistryKey m_RegistrySetting;
        /// <summary>
        /// True only when /m was on the command line. It bypasses the single-instance mutex and is
        /// copied into the settings.
        /// </summary>
        private bool m_bMultiInstance;
        #endregion

        /// <summary>
        /// The message strings below are filled by ResetLanguage. They stay null if Functions.ini
        /// is missing or an exception occurs before their assignment.
        /// </summary>
        public string MessageBox_MacAdress_Warning;
        public string MessageBox_MacAdress_Compatible_Warning;
        public string MessageBox_SerialNumber_Warning;
        public string MessageBox_Key_Invalid_Warning;
        public string MessageBox_StartApp_Warning;
        public string MessageBox_Warning;
        

        #region GetTimeZoneInformation
        /// <summary>
        /// Win32 call that fills a TIME_ZONE_INFORMATION structure. The declaration marshals it
        /// through the struct below.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern Int32 GetTimeZoneInformation(out TimeZoneInformation lpTimeZoneInformation);

        /// <summary>
        /// Sequential Unicode layout mirroring the Win32 structure: biases in minutes and two fixed
        /// 32-character name buffers, each followed by its SYSTEMTIME transition date.
        /// </summary>
        [StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public struct TimeZoneInformation
        {
            public int bias;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 32)]
            public string standardName;
            SYSTEMTIME standardDate;
            public int standardBias;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 32)]
            public string daylightName;
            SYSTEMTIME daylightDate;
            public int daylightBias;
        }

        /// <summary>
        /// Eight 16-bit fields in the Win32 SYSTEMTIME order, so the enclosing structure's layout
        /// matches the native one.
        /// </summary>
        public struct SYSTEMTIME
        {
            public short wYear;
            public short wMonth;
            public short wDayOfWeek;
            public short wDay;
            public short wHour;
            public short wMinute;
            public short wSecond;
            public short wMilliseconds;
        }
        #endregion

        public InitWindow()
        {
            Boolean bNoMultiInstance = false;
            String[] argv = System.Environment.GetCommandLineArgs();
            Dictionary<string, string> cmdArgs = new Dictionary<string, string>();
            // Starts at 1 because element 0 of GetCommandLineArgs is the executable path. Each
            // switch except /m takes the next token as its value. For example, "/x 5 /m" gives
            // {"/x":"5", "/m":""}. A repeated switch makes Dictionary.Add throw.
            int i = 1;
            while (i < argv.Length)
            {
                Utility.OutputDebugMessage("Parse args - arg:{0}", argv[i]);
                if (argv[i] == "/m")
                {
                    // same as win7 cmd line /m
                    cmdArgs.Add(argv[i], "");
                    ++i;
                }
                else
                { 
                    // A trailing switch with no following token gets an empty value.
                    cmdArgs.Add(argv[i], (i + 1 < argv.Length) ? argv[i + 1] : "");
                    i += 2; 
                }
            }
            if (cmdArgs.ContainsKey("/m"))
                m_bMultiInstance = true;
            if (!m_bMultiInstance)
            {
                try
                {
                    // OpenExisting succeeds only if another process already owns the name, and
                    // that leads to the Kill in the else branch. WaitHandleCannotBeOpenedException
                    // means no instance exists. Any other exception also ends this process.
                    m = Mutex.OpenExisting("DraveRia_MUX");
                }
                catch (WaitHandleCannotBeOpenedException)
                {
                    bNoMultiInstance = true;
                }
                catch
                {
                    Process.GetCurrentProcess().Kill();
                }
                if (bNoMultiInstance)
                {
                    MutexSecurity mSec = new MutexSecurity();
                    // Another instance may have made it since the look above.
                    m = new Mutex(true, "DraveRia_MUX", out bNoMultiInstance);
                    if (!bNoMultiInstance)
                        Process.GetCurrentProcess().Kill();
                }
                else
                {
                    Process.GetCurrentProcess().Kill();
                }
            }
            m_Setting = AppSetting.GetDefaultSetting();
            AppSetting.LoadSetting(m_Setting);
            // Assigned after LoadSetting so that, at this point, the setting reflects the command
            // line rather than any stored value.
            m_Setting.m_bMultiInstance = m_bMultiInstance;

            string strPMLogFile = SettingFolder + "PMPlayer.log";
            // Reuses an existing default PMSystem, or constructs one that logs to PMPlayer.log in
            // the settings folder.
            NSSModel.PMSystem pmSystem = NSSModel.PMSystem.GetDefaultPMSystem();
            //  init PMSystem
            if (pmSystem == null)
                pmSystem = new NSSModel.PMSystem(strPMLogFile);

            NSSModel.PMSystem.OutputDebugMessage_F("In");
            
            // Constructed before the first GetDefaultGuiService call below, which supplies every
            // localized splash message.
            GuiService gui = new GuiService();

            StartupWindow = new Startup();
            StartupWindow.ResetLanguage();
            StartupWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            StartupWindow.tbkMsg.Text = GuiService.GetDefaultGuiService().GetLanguageString("IDS_INITIAL_SYSTEM", "WarningWindow", "Initial system...");
            StartupWindow.Show();
            System.Windows.Input.Mouse.OverrideCursor = null;
            StartupWindow.tbkMsg.Text = GuiService.GetDefaultGuiService().GetLanguageString("IDS_SEARCH_DONGLE", "WarningWindow", "Searching dongle...");
            // RedrawUi follows each message change, so the new text is set before the dongle calls
            // that come after it.
            Utility.RedrawUi();

            // Init runs before GetDongleData, and both run before the mode checks that decide on
            // the access-point scan and the role.
            DongleControl.Init();

            StartupWindow.tbkMsg.Text = GuiService.GetDefaultGuiService().GetLanguageString("IDS_INITIAL_SYSTEM_SETTING", "WarningWindow", "Initial system setting...");
            Utility.RedrawUi();
            DongleControl.GetDongleData();

            // The access-point scan always runs in GoShare and Normal_MultiSaved modes. In
            // GoShare_MultiSaved and ViewShare it runs only when no pairing records exist. After
            // the scan the splash is hidden.
            if (
                   m_Setting.m_essmMode == Utility.eScreenShareMode.GoShare ||                   // dongle mode
                   m_Setting.m_essmMode == Utility.eScreenShareMode.Normal_MultiSaved ||         // stand alone mode
                   (
                       (
                           m_Setting.m_essmMode == Utility.eScreenShareMode.GoShare_MultiSaved ||
                           m_Setting.m_essmMode == Utility.eScreenShareMode.ViewShare
                       ) &&
                       m_Setting.m_psSetting.listPairingRecords.Count == 0                       // no paired record
                   ))
            {
                // scan AP on begin
                StartupWindow.tbkMsg.Text = GuiService.GetDefaultGuiService().GetLanguageString("SEARCH_AP", "Startup", "Searching AP list...");
                Utility.RedrawUi();
                DongleControl.TestConnect();
                StartupWindow.Visibility = System.Windows.Visibility.Hidden;
            }

            if (m_Setting.m_essmMode == Utility.eScreenShareMode.ViewShare)
            {
                // get role
                m_Setting.m_erRole = DongleControl.GetRole();
                // ViewShare names combine the role with the DNS host name. For example, role R on
                // machine PC1 gives "ViewShare_R_PC1".
                HostName = "ViewShare_" + m_Setting.m_erRole.ToString() + "_";
                HostName += System.Net.Dns.GetHostName();
            }

            // HostName must be final here, because it is passed both to PMSystem and into the
            // settings as JoinerID.
            pmSystem.SetHostName(HostName);
            m_Setting.JoinerID = HostName;
            NSSModel.PMSystem.OutputDebugMessage_F("Mode: {0}, HostName: {1}", m_Setting.m_essmMode, HostName);

            // Must run before ResetLanguage, which writes to lbSerialNumber, btnOK and btnExit.
            this.InitializeComponent();

            this.Closed += new EventHandler(OnWindowClosed);
            this.ResetLanguage();
            AppSetting.LoadSetting(m_Setting);
            // The serial window stays hidden unless a check below fails and calls Show.
            this.Hide();
            // Company and product strings come from Info.ini beside the executable. They stay null
            // when that file is absent.
            if (File.Exists(System.Windows.Forms.Application.StartupPath + "\\Info.ini"))
            {
                GetIniFile ini = new GetIniFile(System.Windows.Forms.Application.StartupPath + "\\Info.ini");
                strCompany = ini.GetStrValue("Information", "Company", "");
                strProduct = ini.GetStrValue("Information", "Product", "");
                ini.Dispose();
            }
            // Must run before the registry block, because it sets bLicenseKeyCheck, which decides
            // whether the stored serial is checked.
            GetSwitches();

            // Opened writable. When the key is absent, the serial check, the time-zone reading and
            // the skin selection are all skipped.
            m_RegistrySetting = Registry.CurrentUser.OpenSubKey(m_Setting.RegistryKey, true);
            if (m_RegistrySetting != null)
            {
                TimeZoneOffset = Convert.ToString(m_RegistrySetting.GetValue("TimeZone", ""));
                if (bLicenseKeyCheck == true)
                {
                    // SetRegistryKey stores this value as an encrypted adapter address followed by
                    // the key. After decryption, everything except the last 20 characters is the
                    // address. For example, 32 characters split into a 12-character address and a
                    // 20-character key.
                    SerialNo = Convert.ToString(m_RegistrySetting.GetValue("SerialNumber", ""));
                    try
                    {
                        if (SerialNo != "")
                        {
                            KW_CryptoIni_AES aesIni = new KW_CryptoIni_AES();
                            SerialNo = aesIni.Decrypt(SerialNo);
                            string MacAddress = SerialNo.Substring(0, SerialNo.Length - 20);
                            bool bFind = false;
                            // Any Ethernet or Wi-Fi adapter may match, not just the first one. The
                            // address is compared as the uppercase hex string from
                            // PhysicalAddress.ToString.
                            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                            {
                                if (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet || nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                                {
                                    if (MacAddress == nic.GetPhysicalAddress().ToString())
                                    {
                                        bFind = true;
                                        break;
                                    }
                                }
                            }
                            if (!bFind)
                            {
                                System.Windows.MessageBox.Show(MessageBox_MacAdress_Compatible_Warning, MessageBox_Warning);
                                this.Show();
                            }
                            else
                            {
                                // Only the trailing 20 characters are validated. When the key is
                                // rejected, CheckSerialNo has already shown this window for manual
                                // entry.
                                SerialNo = SerialNo.Substring(SerialNo.Length - 20, 20);
                                CheckSerialNo(SerialNo);
                                if (isAccept == true)
                                {
                                    StartAP();
                                }
                            }
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(MessageBox_SerialNumber_Warning, MessageBox_Warning);
                            this.Show();
                        }
                    }
                    catch
                    {
                        System.Windows.MessageBox.Show(MessageBox_Key_Invalid_Warning, MessageBox_Warning);
                        this.Show();
                    }
                }
                
                {
                    // A stored "+08:00" becomes "08:00". A negative offset such as "-05:00" keeps
                    // its sign.
                    if(TimeZoneOffset.Contains("+"))
                    {
                        string[] operators = TimeZoneOffset.Split('+');
                        TimeZoneOffset = operators[1];
                    }
                    if(TimeZoneOffset == string.Empty)
                    {
                        GetTimeZoneOffset();                        
                    }
                    //**************** get ui folder and skin setting ****************
                    UiFolder = Convert.ToString(m_RegistrySetting.GetValue("UIFolder", System.Windows.Forms.Application.StartupPath + "\\UI\\Default\\"));
                    BackgroundSkin = UiFolder + "\\" + Convert.ToString(m_RegistrySetting.GetValue("BackgroundSkin", "Background.png"));
                    FunctionPanelSkin = UiFolder + "\\" + Convert.ToString(m_RegistrySetting.GetValue("FunctionPanelSkin", "FunctionPanel.png"));
                    // If the folder does not exist, all three paths revert to the default folder.
                    if (!Directory.Exists(UiFolder))
                    {
                        UiFolder = System.Windows.Forms.Application.StartupPath + "\\UI\\Default\\";
                        BackgroundSkin = UiFolder + "\\Background.png";
                        FunctionPanelSkin = UiFolder + "\\FunctionPanel.png";
                    }
                    // Only the background file's existence is checked. When it is missing, both
                    // image names reset to their defaults inside the chosen folder.
                    if (!File.Exists(BackgroundSkin))
                    {
                        BackgroundSkin = UiFolder + "\\Background.png";
                        FunctionPanelSkin = UiFolder + "\\FunctionPanel.png";
                    }
                    //****************************************************************
                }
            }

            if (!System.IO.Directory.Exists(SettingFolder))
            {
                System.IO.Directory.CreateDirectory(SettingFolder);
            }
            // With license checking off, the application starts immediately. Otherwise StartAP
            // runs only after a key has been accepted.
            if (bLicenseKeyCheck == false)
            {
                StartAP(); 
            }
        }

        /// <summary>
        /// Formats the current local offset with "zzz". For example, "+08:00" is stored as "08:00"
        /// and "-05:00" stays as is. Any exception leaves TimeZoneOffset unchanged.
        /// </summary>
        private void GetTimeZoneOffset()
        {
            TimeZoneInformation tz;
            GetTimeZoneInformation(out tz);
            try
            {
                string offset = string.Format("{0:zzz}", DateTime.Now);
                if (offset.Contains("+"))
                {
                    string[] operators = offset.Split('+');
                    offset = operators[1];
                }
                TimeZoneOffset = offset;
            }
            catch {}
        }

        /// <summary>
        /// Closing this window ends the whole application, including when the user closes the
        /// serial entry dialog.
        /// </summary>
        private void OnWindowClosed(object sender, EventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// The window is hidden first; CheckSerialNo shows it again on rejection. The key is saved
        /// to the registry and the application started only after acceptance.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            SerialNo = tbSerialNumber.Text.ToString();
            CheckSerialNo(SerialNo);
            if (isAccept == true)
            {
                SetRegistryKey(SerialNo);
                StartAP();
            }
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// An empty key after character cleanup just shows the window again, with no message.
        /// Otherwise the customer, product and serial parts are extracted, and any null part is
        /// rejected.
        /// </summary>
        private void CheckSerialNo(String key)
        {
            key = com.talvivel.licensekey.KeyTransform.RemoveUnusedChar(key);
            if (key != "")
            {
                try
                {
                    String home_id = "";
                    String product_id = "";
                    String classLevel = "";
                    String hash_result = "";

                    //get customer id
                    String customer_id = KeyTransform.GetCustomerID(key, 4);

                    //get product id
                    product_id = KeyTransform.GetProductID(key, 4, 3);

                    //get serial number
                    classLevel = KeyTransform.GetSerialNumber(key, 4, 3);

                    if (customer_id == null || product_id == null || classLevel == null)
                    {
                        System.Windows.MessageBox.Show(MessageBox_Key_Invalid_Warning, MessageBox_Warning);
                        this.Show();
                        return;
                    }

                    // The first two characters of the serial part decide acceptance: only "03" or
                    // "05" pass. A serial part shorter than two characters throws and is reported
                    // as invalid.
                    hash_result = classLevel.Substring(0, 2);
                    classLevel = customer_id + classLevel.Substring(2, classLevel.Length - 2);

                    if (hash_result == "03" || hash_result == "05")
                    {
                        isAccept = true;
                    }
                    else
                    {
                        System.Windows.MessageBox.Show(MessageBox_Key_Invalid_Warning, MessageBox_Warning);
                        this.Show();
                        return;
                    }
                }
                catch
                {
                    System.Windows.MessageBox.Show(MessageBox_Key_Invalid_Warning, MessageBox_Warning);
                    this.Show();
                }
            }
            else
            {
                this.Show();
            }
        }
        /// <summary>
        /// Prepends the first Ethernet or Wi-Fi adapter address to the cleaned key, encrypts the
        /// result and stores it as SerialNumber. The constructor later treats the final 20
        /// characters as the key, so the round trip relies on the cleaned key being exactly 20
        /// characters long.
        /// </summary>
        private void SetRegistryKey(String key)
        {
            key = com.talvivel.licensekey.KeyTransform.RemoveUnusedChar(key);
            RegistryKey m_RegistrySetting = Registry.CurrentUser.OpenSubKey(m_Setting.RegistryKey, true);
            if (m_RegistrySetting != null)
            {
                KW_CryptoIni_AES aesIni = new KW_CryptoIni_AES();
                string MacAddress = GetMACAddress();
                // An empty address means GetMACAddress found no adapter and has already shown its
                // message. Shutdown is requested instead of saving.
                if (MacAddress == "")
                {
                    System.Windows.Application.Current.Shutdown();
                    return;
                }
                string combine = MacAddress + key;
                string value = aesIni.Encrypt(combine);
                m_RegistrySetting.SetValue("SerialNumber", value);
            }
        }

        /// <summary>
        /// Requires StartAP to have created MainPanel and m_AdmControlPanel. If it has not, the
        /// chosen panel is null and Show throws.
        /// </summary>
        public static void ShowAdminControlPanel()
        {
            if (m_Setting.m_AdmControlPanelScheme == (int)EnumControlPanelScheme.BasicControlPanel)
                AdminPanel = MainPanel;
            else
                AdminPanel = m_AdmControlPanel;
            AdminPanel.Show();
        }
        /// <summary>
        /// Hides the panel picked by the last ShowAdminControlPanel call. Calling it before any
        /// such call throws, because AdminPanel is still null.
        /// </summary>
        public static void HideAdminControlPanel()
        {
            AdminPanel.Hide();
        }
        /// <summary>
        /// Makes sure the PMSystem and the default NSSServer exist, and creates the password and
        /// pairing windows. It then creates the screen mirror and both panels around that single
        /// mirror.
        /// </summary>
        private void StartAP_MultiSaved()
        {
            string strPMLogFile = SettingFolder + "PMPlayer.log";
            NSSModel.PMSystem pmSystem = NSSModel.PMSystem.GetDefaultPMSystem();
            //  init PMSystem
            if (pmSystem == null)
                pmSystem = new NSSModel.PMSystem(strPMLogFile);
            
            // Called only for its side effect; the returned server is not kept.
            NSSModel.NSSServer.GetDefaultNSSServer();
            
            SetPwdWindow = new SetAdmPwd();
            PairingWin = new PairingWindow();
            
            if (m_Setting.m_essmMode == Utility.eScreenShareMode.GoShare_MultiSaved ||
                m_Setting.m_essmMode == Utility.eScreenShareMode.ViewShare)
            {
                StartupWindow.Visibility = System.Windows.Visibility.Visible;

                PairingWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

                // Showing minimized and hiding at once creates the window without leaving it on
                // screen, while the splash stays visible.
                PairingWin.WindowState = WindowState.Minimized;
                PairingWin.Show();
                PairingWin.Hide();
            }
            else if (m_Setting.m_essmMode == Utility.eScreenShareMode.Normal_MultiSaved)
            {
                // Normal_MultiSaved hides the splash and instead shows the pairing window at its
                // small width, centred and activated.
                StartupWindow.Visibility = System.Windows.Visibility.Hidden;
                BitmapImage bpm = new BitmapImage(new System.Uri(UiFolder + "PairingWindow\\WifiPairing_2_bg_small.png"));
                PairingWin.Width = PairingWin.Background_Small_Width;
                PairingWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                PairingWin.WindowState = WindowState.Normal;
                PairingWin.Show();
                PairingWin.Activate();
            }         


            m_ScreenMirror = new NSSModel.NSSScreenMirror();
            // The handler forwards display changes to m_ScreenMirror, so the mirror is assigned
            // before this subscription.
            SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);

            MainPanel = new PanelForm(m_ScreenMirror);
            m_AdmControlPanel = new AdminControlPanel(m_ScreenMirror);

        }

        /// <summary>
        /// Builds the same server, mirror and panels as the multi-saved path, but with no pairing
        /// window. It then either goes through the diagnostics confirmation or opens the setup
        /// window.
        /// </summary>
        private void StartAP_Normal()
        {
            string strPMLogFile = SettingFolder + "PMPlayer.log";
            NSSModel.PMSystem pmSystem = NSSModel.PMSystem.GetDefaultPMSystem();
            //  init PMSystem
            if (pmSystem == null)
                pmSystem = new NSSModel.PMSystem(strPMLogFile);
            NSSModel.NSSServer.GetDefaultNSSServer();

            SetPwdWindow = new SetAdmPwd();

            m_ScreenMirror = new NSSModel.NSSScreenMirror();
            SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);

            MainPanel = new PanelForm(m_ScreenMirror);
            m_AdmControlPanel = new AdminControlPanel(m_ScreenMirror);

            if (bSelfTestSelection == true)
            {
                // When the diagnostics tool is already running, the setup window is created hidden
                // and a warning is shown. Otherwise SelfTestConfirmation decides what to display.
                bool exist = CheckProcessExist();
                if (exist == false)
                {
                    SelfTestConfirmation();
                }
                else
                {
                        SetupWindowSF = new SetupWindow();
                        SetupWindowSF.Hide();
                    
                        System.Windows.MessageBox.Show(MessageBox_StartApp_Warning);
                }
                return;
            }
            else
            {
                SetupWindowSF = new SetupWindow();
                    
                // In every mode other than Normal, the setup window is created without being left
                // visible. Belongings scanning starts and the splash shows the auto-login message.
                // Normal mode shows the setup window directly.
                if (m_Setting.m_essmMode != Utility.eScreenShareMode.Normal)
                {
                    StartupWindow.Show();

                    SetupWindowSF.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    SetupWindowSF.WindowState = WindowState.Minimized;
                    SetupWindowSF.Show();
                    SetupWindowSF.Hide();
                    NSSModel.NSSServer.GetDefaultNSSServer().GetPMSystem().StartScanBelongings();
                    StartupWindow.Visibility = System.Windows.Visibility.Visible;        
                    StartupWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    StartupWindow.tbkMsg.Text = GuiService.GetDefaultGuiService().GetLanguageString("AUTO_LOGIN", "Startup", "Auto login...");
                    Utility.RedrawUi();
                }
                else
                {
                    SetupWindowSF.Show();
                    SetupWindowSF.Activate();
                }
            }

        }
        /// <summary>
        /// ViewShare and both multi-saved modes use the pairing-window path. Every other mode, such
        /// as Normal or GoShare, uses StartAP_Normal.
        /// </summary>
        private void StartAP()
        {
            if (m_Setting.m_essmMode == Utility.eScreenShareMode.ViewShare
                || m_Setting.m_essmMode == Utility.eScreenShareMode.Normal_MultiSaved
                || m_Setting.m_essmMode == Utility.eScreenShareMode.GoShare_MultiSaved
                )
            {
                StartAP_MultiSaved();
            }
            else
            {
                StartAP_Normal();
            }
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            m_ScreenMirror.OnScreenChanged();
        }



        /// <summary>
        /// Created once by GetSelfTester and shown only on that first call. Later calls return the
        /// same instance without showing it again. It needs MainPanel and m_AdmControlPanel to be
        /// set already.
        /// </summary>
        private static SelfTestWindow m_SelfTestWin = null;
        public static SelfTestWindow GetSelfTester()
        {
            if (m_SelfTestWin != null)
                return m_SelfTestWin;
            m_SelfTestWin = new SelfTestWindow();
            
            m_SelfTestWin.SetPanel(MainPanel, m_AdmControlPanel);
            m_SelfTestWin.Show();
            return m_SelfTestWin;
        }

        /// <summary>
        /// GetProcessesByName matches the process name without its ".exe" extension. The method
        /// returns true if at least one such process exists.
        /// </summary>
        private bool CheckProcessExist()
        {
            Process[] runningProcessNames = Process.GetProcessesByName("ScreenShare Diagnostics");
            if (runningProcessNames.Length == 0)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Reads DontShowAgain from the registry. An empty or missing value is first stored as "NO"
        /// and then the dialog is shown. "NO" shows the dialog. Any other value opens the setup
        /// window directly. If the registry key is absent, nothing is shown.
        /// </summary>
        private void SelfTestConfirmation()
        {
            RegistryKey m_RegistrySetting = Registry.CurrentUser.OpenSubKey(m_Setting.RegistryKey, true);
            if (m_RegistrySetting != null)
            {
                DontShowAgain = Convert.ToString(m_RegistrySetting.GetValue("DontShowAgain", ""));
                if (DontShowAgain == "")
                {
                    m_RegistrySetting.SetValue("DontShowAgain", "NO");
                    DiagConfirmation diagConfirmation = new DiagConfirmation();

                    // ShowDialog blocks until the dialog closes, so the registry key is closed
                    // only afterwards.
                    diagConfirmation.ShowDialog();
                }
                else
                {
                    if (DontShowAgain == "NO")
                    {
                        DiagConfirmation diagConfirmation = new DiagConfirmation();
                        diagConfirmation.ShowDialog();
                    }
                    else
                    {
                        SetupWindowSF = new SetupWindow();
                        SetupWindowSF.Show();
                    }
                }
                m_RegistrySetting.Close();
            }
        }

        /// <summary>
        /// Returns the address of the first Ethernet or Wi-Fi adapter in enumeration order,
        /// whatever its status. When none exists, it returns an empty string after a message.
        /// </summary>
        private String GetMACAddress()
        {
            string macAddresses = string.Empty;
            bool bFindAdapter = false;


            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet || nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    macAddresses = nic.GetPhysicalAddress().ToString();
                    bFindAdapter = true;
                    break;
                }
            }
            if (!bFindAdapter)
            {
                System.Windows.MessageBox.Show(MessageBox_MacAdress_Warning);
            }
            return macAddresses;
        }
        //********************************************************************************################
        public void GetSwitches()
        {
            // Without Functions.ini, every switch keeps its default, which leaves license checking
            // off. The file is read from UiFolder as it stands when this method is called.
            if (!File.Exists(UiFolder + "\\Functions.ini")) return;
            GetIniFile iniFile = new GetIniFile(UiFolder + "\\Functions.ini");            
            try
            {
                // GetIntValue falls back to 0, and Convert.ToBoolean treats any nonzero integer as
                // true.
                bLicenseKeyCheck = Convert.ToBoolean(iniFile.GetIntValue("LicenseKeyCheck", "Enable", 0));
                bSelfTestSelection = Convert.ToBoolean(iniFile.GetIntValue("SelfTestDialog", "Enable", 0));

                m_WaitingTime = Convert.ToInt32(iniFile.GetIntValue("Functions", "WaitingDiscoveryTime", 20));

                // The advertising protocol number is not stored here. It is posted as a
                // notification with the value under the "VALUE" key.
                int nProtocol = iniFile.GetIntValue("Functions", "LanAdvProtocol", 0);
                IxroVo.NotificationManagerManaged notiMger = IxroVo.NotificationManagerManaged.defaultNotificationManager();
                Dictionary<string, object> infos = new Dictionary<string, object>();
                infos.Add("VALUE", nProtocol);

                notiMger.PostNotification("PM_LanDomain_Config_AdvProtocol", infos);
            }
            catch { }
            iniFile.Dispose();
        }

        /// <summary>
        /// For each text, the ini file names a string id, with a default when the entry is missing.
        /// That id is looked up in the InitWindow section, with built-in English as the final
        /// fallback. Without the ini file, the controls keep their XAML content and the message
        /// strings stay null.
        /// </summary>
        public void ResetLanguage()
        {
            string szSection = "InitWindow";
            if (!File.Exists(UiFolder + "\\Functions.ini")) return;
            GetIniFile iniFile = new GetIniFile(UiFolder + "\\Functions.ini");
            try
            {
                this.Title = GuiService.GetDefaultGuiService().GetLanguageString(iniFile.GetStrValue(szSection, "WINDOW_TITLE", "TITLE"), szSection, CustomerInfo.m_NssProductionName);
                lbSerialNumber.Content = GuiService.GetDefaultGuiService().GetLanguageString(iniFile.GetStrValue(szSection, "TEXTBOX_SERIALNUMBER", "SERIALNUMBER"),szSection, "Serial Number");
                btnOK.Content = GuiService.GetDefaultGuiService().GetLanguageString(iniFile.GetStrValue(szSection, "BUTTTON_OK", "OK"), szSection, "OK");
                btnExit.Content = GuiService.GetDefaultGuiService().GetLanguageString(iniFile.GetStrValue(szSection, "BUTTTON_EXIT", "EXIT"), szSection, "EXIT");
                MessageBox_MacAdress_Warning = GuiService.GetDefaultGuiService().GetLanguageString(iniFile.GetStrValue(szSection, "MESSAGEBOX_MACADDRESS_WARNING", "MACADDRESS_WARNING"), szSection, "Can't find available MAC address, ScreenShare is not able to store product serial number.\nPlease check your network settings");
                MessageBox_MacAdress_Compatible_Warning = GuiService.GetDefaultGuiService().GetLanguageString(iniFile.GetStrValue(szSection, "MESSAGEBOX_MACADDRESS_COMPATIBLE_WARNING", "MACADDRESS_COMPATIBLE_WARNING"), szSection, "Key is invalid!!\nCan't find compatible MAC address in this system, please check your network settings or re-enter product serial number.");
                MessageBox_SerialNumber_Warning = GuiService.GetDefaultGuiService().GetLanguageString(iniFile.GetStrValue(szSection, "MESSAGEBOX_SERIALNUMBER_WARNING", "SERIALNUMBER_WARNING"), szSection, "Please Enter Serial Number.");
                MessageBox_Key_Invalid_Warning = GuiService.GetDefaultGuiService().GetLanguageString(iniFile.GetStrValue(szSection, "MESSAGEBOX_KEY_INVALID_WARNING", "KEY_INVALID_WARNING"), szSection, "Key is invalid!!");
                MessageBox_StartApp_Warning = GuiService.GetDefaultGuiService().GetLanguageString(iniFile.GetStrValue(szSection, "MESSAGEBOX_STARTAPP_WARNING", "STARTAPP_WARNING"), szSection, "Launch ScreenShare in background since Diagnostic tool is running!");
                MessageBox_Warning = GuiService.GetDefaultGuiService().GetLanguageString(iniFile.GetStrValue(szSection, "WARNING", "WARNING"), szSection, "Warning");
            }
            catch { }
            iniFile.Dispose();
        }


    }
}
