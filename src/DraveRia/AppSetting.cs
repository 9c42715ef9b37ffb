/*
 * Holds one client's display, streaming, encoder, file-share and pairing options, and moves a
 * subset of them between these fields, an INI preset file and a per-user registry key. LoadSetting
 * applies the INI presets first, then registry values, and sets the registry path that SaveSetting
 * and the attached-display helpers later open. GetDefaultSetting creates a shared instance on
 * first use. The int and bool properties raise a changed event with the old and new values, but
 * only when the value actually differs. Plain field writes raise no event. When AutoSave is on,
 * SaveSetting writes the options, and when it is off, SaveSetting deletes them; LoadSetting reads
 * them back the same way on the next start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using TalviVel;

namespace DraveRia
{
    /// <summary>
    /// 클라이언트의 설정값 보관 클래스.
    /// 한 개의 App에는 한 개만 생성되어야 한다.
    /// 저장 설정값을 읽거나 쓰는 경우를 제외하고 필드값 수정 시 이벤트가 발생하며 각 클라이언트 Setting 객체에 반영된다.
    /// </summary>
    public class AppSetting
    {
        /// <summary>
        /// Each changed event passes the sender and then the previous and new values; the first six
        /// delegates carry integers and the last three carry booleans.
        /// </summary>
        public delegate void MirrorModeChangedEventHandler(object Sender, Int32 oldValue, Int32 newValue);
        public delegate void MirrorDisplayChangedEventHandler(object Sender, Int32 oldValue, Int32 newValue);
        public delegate void StreamingModeChangedEventHandler(object Sender, Int32 oldValue, Int32 newValue);
        public delegate void ResolutionIndexChangedEventHandler(object Sender, Int32 oldValue, Int32 newValue);
        public delegate void ResolutionTypeChangedEventHandler(object Sender, Int32 oldValue, Int32 newValue);
        public delegate void AspectRatioChangedEventHandler(object Sender, Int32 oldValue, Int32 newValue);
        public delegate void AutoRatioChangedEventHandler(object Sender, Boolean oldValue, Boolean newValue);
        public delegate void AutoAdjChangedEventHandler(object Sender, Boolean oldValue, Boolean newValue);
        public delegate void AutoSaveChangedEventHandler(object Sender, Boolean oldValue, Boolean newValue);


        /// <summary>
        /// ResolutionType is stored as a plain int, so these values have to be cast when assigned
        /// to it or compared with it.
        /// </summary>
        public enum kResolutionType
        {
            kAppSetting_ResolutionHDMI = 0,
            kAppSetting_ResolutionVGA = 1
        };

        /// <summary>
        /// Shared instance returned by GetDefaultSetting; it is null until the first call and again
        /// after ReleaseDefaultSetting.
        /// </summary>
        private static AppSetting g_DefaultSetting = null;
        /// <summary>
        /// Subkey path under HKEY_CURRENT_USER; it is null for the default instance until
        /// LoadSetting or the RegistryKey property sets it.
        /// </summary>
        private String m_RegKey;

        public event MirrorModeChangedEventHandler MirrorModeChanged;
        public event MirrorDisplayChangedEventHandler MirrorDisplayChanged;
        public event StreamingModeChangedEventHandler StreamingModeChanged;
        public event ResolutionIndexChangedEventHandler ResolutionIndexChanged;
        public event ResolutionTypeChangedEventHandler ResolutionTypeChanged;
        public event AspectRatioChangedEventHandler AspectRatioChanged;
        public event AutoRatioChangedEventHandler AutoRatioChanged;
        public event AutoAdjChangedEventHandler AutoAdjChanged;
        public event AutoSaveChangedEventHandler AutoSaveChanged;
        /// <summary>
        /// Backing field of AutoSave. It decides whether SaveSetting writes or deletes the stored
        /// options and whether LoadSetting restores them.
        /// </summary>
        private Boolean m_bAutoSave;

        // Registry Keys
        private Int32 m_MirrorMode;                   // ExtendMode
        /// <summary>
        /// A value of 0 maps to MirrorMain true in the registry and any other value to false; on
        /// load, MirrorMain true gives 0 and false gives 1.
        /// </summary>
        private Int32 m_MirrorDisplay;                // MirrorMain
        /// <summary>
        /// StreamingMode, ResolutionIndex and ResolutionType are not read or written by LoadSetting
        /// or SaveSetting, so they last only as long as the object.
        /// </summary>
        private Int32 m_StreamingMode;
        private Int32 m_ResolutionIndex;
        private Int32 m_ResolutionType;
        /// <summary>
        /// Saved as an integer; when AutoSave is on, a missing entry loads as 0.
        /// </summary>
        private Int32 m_AspectRatio = 0;             // AspectRatio
        private Boolean m_bAutoAdj = false;           // AutoAdj
        /// <summary>
        /// Public fields like this one are read and written directly, so changing them raises no
        /// event.
        /// </summary>
        public Boolean m_bDisableAero = false;          // DisableAero

        public int m_iHWEncIdx = 0;                    // HWEncIdx
        public Boolean m_bEnableHWEncoder = false;      // EnableHWEncoder
        /// <summary>
        /// Reset2Default restores 35 as well.
        /// </summary>
        public Int32 m_iFPSConstraint = 35;           // FPSConstraint

        public Int32 m_iEO_ProfileIdx = 0;          // EO_Profile
        /// <summary>
        /// Reset2Default also restores -1, and the value is saved and loaded under the name
        /// EO_BitRate.
        /// </summary>
        public Int32 m_iEO_BitRate = -1;

        public Boolean m_bDisableOverlayBlending;       // DisableOverlayBlending
        /// <summary>
        /// Stored under the registry name USBBackChannel rather than the field's name; the INI
        /// preset stays in effect when the registry has no entry.
        /// </summary>
        public Boolean m_bUSBBackChannelEnable;
        /// <summary>
        /// Stored under the registry name RemoteCursor; as with USBBackChannel, a missing registry
        /// entry keeps the INI preset.
        /// </summary>
        public Boolean m_bRemoteCursorEnable;

        /// <summary>
        /// Seeded from the INI EncoderMode, then replaced by a stored registry value when AutoSave
        /// is on and the value exists.
        /// </summary>
        public Boolean m_bPowerPointPresentationMode;   // PowerPointPresentationMode
        public Boolean m_bFileShareEnable;          // FileShareEnable
        public Boolean m_bAutoScaleDown;            // AutoScaleDown

        /// <summary>
        /// Reset2Default restores the same default; the load and save code here do not store this
        /// field.
        /// </summary>
        public string m_RadioBand = "2.4 GHz";
        public string strAdmPwd = "";
        /// <summary>
        /// Saved and loaded as a registry string; with AutoSave on, a missing value loads as an
        /// empty string because Convert.ToString turns null into an empty string.
        /// </summary>
        public string m_FileSharePinCode = "";          // FileSharePinCode
        public string m_FileShareRootPath = "";         // FileShareRootPath
        /// <summary>
        /// Created once here; Reset2Default leaves the list and its contents alone.
        /// </summary>
        public List<Utility.DrivesPool> m_listDrivesPool = new List<Utility.DrivesPool>();
        /// <summary>
        /// Read from DebugLogPath on every load, before the AutoSave checks, so it is restored even
        /// when AutoSave is off.
        /// </summary>
        public String m_sLogPath = String.Empty;        // DebugLogPath

        // Client 만의 설정 값
        public int m_iProfileIdx = 0;
        public int m_iPresetIdx = 0;
        public int m_iTuneIdx = 0;
        public int m_iModeIdx = 0;
        /// <summary>
        /// The client encoder values here and below reset to 0 or -1 in Reset2Default, and none of
        /// them are written to the registry by this class.
        /// </summary>
        public int m_iBitRate = -1;
        public int m_iQP = -1;
        public float m_fIpratio = -1;
        public float m_fPbratio = -1;
        public int m_iVBVMaxRate = -1;
        public int m_iVBVBufferSize = -1;
        public float m_fCRF = -1;
        public int m_iIntraRefresh = -1;
        public int m_iDeblocking = -1;
        public int m_iThreadNum = -1;
        public int m_iUseSlicedThreadIdx = 0;
        public int m_AdmControlPanelScheme = 0;

        /// <summary>
        /// Role, pairing setting and pairing record keep their values through Reset2Default.
        /// </summary>
        public Utility.eRole m_erRole = Utility.eRole.None;
        /// <summary>
        /// bAutoPlay is the only member of this object that LoadSetting and SaveSetting touch.
        /// </summary>
        public Utility.PairingSetting m_psSetting = new Utility.PairingSetting();
        public Utility.PairingRecord m_prRecord = new Utility.PairingRecord();

        public String m_strUpdateUrl = String.Empty;

        /// <summary>
        /// Static, so every AppSetting shares the value read by the most recent LoadSetting; the
        /// initializer's 2 matches the INI fallback.
        /// </summary>
        public static int m_EncoderMode = 2;                // EncoderMode
        public Utility.eScreenShareMode m_essmMode = Utility.eScreenShareMode.Normal;

        public Utility.ProfileData m_pdProfile;

        public Boolean m_bPairingWizard;
        public Boolean m_bUse5g;

        // Debug Log
        public Boolean m_bDebug;
        /// <summary>
        /// Set to true by LoadSetting when the LogFile registry value equals a fixed number;
        /// nothing in this class sets it back to false, Reset2Default included.
        /// </summary>
        public Boolean m_bLogFile;

        /// <summary>
        /// Static and overwritten by each LoadSetting from the INI, which falls back to 1.
        /// </summary>
        public static int m_RemoteCursorMode = 1; //RemoteCursorMode
        /// <summary>
        /// Restored from the Language registry value on every return path of LoadSetting, including
        /// first run and AutoSave off; it keeps this default when the value is absent.
        /// </summary>
        public String m_LanCode = "0409"; //Language

        //for Multi Instance
        public Boolean m_bMultiInstance;
        /// <summary>
        /// Exposed through JoinerID with no event and no persistence.
        /// </summary>
        private String m_JoinerID;

        /// <summary>
        /// The key passed here is only a starting point, because LoadSetting replaces it with a
        /// fixed path. Reset2Default runs before anyone can subscribe, so its property writes raise
        /// no events here.
        /// </summary>
        public AppSetting(String RegKey)
        {
            this.m_RegKey = RegKey;
            Reset2Default(this);
        }

        /// <summary>
        /// The first call creates the shared instance with a null registry key, and later calls
        /// return that same object.
        /// </summary>
        public static AppSetting GetDefaultSetting()
        {
            if (g_DefaultSetting != null)
                return g_DefaultSetting;
            g_DefaultSetting = new AppSetting(null);
            return g_DefaultSetting;
        }

        /// <summary>
        /// Only drops the reference; the next GetDefaultSetting builds a fresh instance with
        /// defaults and a null key, so anything loaded into the old one is not carried over.
        /// </summary>
        public static void ReleaseDefaultSetting()
        {
            if (g_DefaultSetting != null)
                g_DefaultSetting = null;
        }

        /// <summary>
        /// 레지스트리에 저장된 값을 읽어 현재 설정 객체에 반영한다
        /// </summary>
        /// <returns></returns>
        public static Boolean LoadSetting(AppSetting Setting)
        {
            // The INI presets are applied first so that registry values read later in this method
            // override them; a missing INI entry falls back to the default passed to each
            // GetIntValue call.
            GetIniFile GetIniFileInfo = new GetIniFile(InitWindow.UiFolder + @"\Functions.ini");

            // Example: EncoderMode=1 in the INI gives m_EncoderMode 1 and presentation mode on. A
            // missing entry gives 2 and turns it off, and a value of 3 leaves it unchanged.
            AppSetting.m_EncoderMode = GetIniFileInfo.GetIntValue("CustomerPreSet", "EncoderMode", 2);
            // Only encoder modes 1 and 2 set PowerPointPresentationMode here; any other value
            // leaves the field as it was.
            if (AppSetting.m_EncoderMode == 1)
            {
                Setting.m_bPowerPointPresentationMode = true;
            }
            else if (AppSetting.m_EncoderMode == 2)
            {
                Setting.m_bPowerPointPresentationMode = false;
            }

            AppSetting.m_RemoteCursorMode = GetIniFileInfo.GetIntValue("CustomerPreSet", "RemoteCursorMode", 1);
            // Each flag is an integer in the INI, and Convert.ToBoolean maps 0 to false and any
            // nonzero value to true, so a value of 2 also enables it.
            Setting.m_bUSBBackChannelEnable = Convert.ToBoolean(GetIniFileInfo.GetIntValue("CustomerPreSet", "USBBackChannelEnable", 0));
            Setting.m_bRemoteCursorEnable = Convert.ToBoolean(GetIniFileInfo.GetIntValue("CustomerPreSet", "RemoteCursorEnable", 0));
            // Assigning through the AutoSave and AutoAdj properties raises their changed events,
            // unlike the plain field assignments around them.
            Setting.AutoSave = Convert.ToBoolean(GetIniFileInfo.GetIntValue("CustomerPreSet", "AutoSaveEnable", 0));
            Setting.AutoAdj = Convert.ToBoolean(GetIniFileInfo.GetIntValue("CustomerPreSet", "AutoAdjEnable", 0));
            Setting.m_bAutoScaleDown = Convert.ToBoolean(GetIniFileInfo.GetIntValue("CustomerPreSet", "AutoScaleDownEnable", 0));
            // AutoPlayEnable only seeds bAutoPlay; when AutoSave is on, the code below replaces it
            // with the registry value, or with true when that value is absent.
            Setting.m_psSetting.bAutoPlay = Convert.ToBoolean(GetIniFileInfo.GetIntValue("CustomerPreSet", "AutoPlayEnable", 0));
            // The INI reader is disposed before the registry is opened; no INI value is read after
            // this point.
            GetIniFileInfo.Dispose();

            RegistryKey rk_Standard;
            // This overwrites whatever key was passed to the constructor, so after loading,
            // SaveSetting and the display helpers use this path.
            Setting.m_RegKey = @"Software\Renmelio\nScreenShare";
            // The key is created when absent, so the code below can assume rk_Standard is not
            // null.
            rk_Standard = Registry.CurrentUser.OpenSubKey(Setting.m_RegKey, true);
            if (rk_Standard == null)
            {
                rk_Standard = Registry.CurrentUser.CreateSubKey(Setting.m_RegKey);
            }


            //Debug Logging Check
            if (Convert.ToInt32(rk_Standard.GetValue("DebugMode", 0)) == 703710)
            {
                // DebugMode has to equal this fixed number exactly. Any other value, including a
                // missing one read as 0, leaves m_bDebug as it was.
                Setting.m_bDebug = true;
            }

            //Debug Logging To File Check
            if (Convert.ToInt32(rk_Standard.GetValue("LogFile", 0)) == 703710)
            {
                // LogFile is checked against the same fixed number and, like DebugMode, only ever
                // turns the flag on.
                Setting.m_bLogFile = true;
            }

            //Debug Log Path
            Setting.m_sLogPath = (rk_Standard.GetValue("DebugLogPath", "")).ToString();

            if (rk_Standard == null)
            {
                rk_Standard = Registry.CurrentUser.CreateSubKey(Setting.m_RegKey);
            }
            // A missing AutoSave value is treated as a first run: the INI-derived AutoSave is
            // written back and every other saved option is skipped.
            Object value = rk_Standard.GetValue("AutoSave");
            if (value == null)
            {
                // A bool passed to SetValue is stored as its string form, which Convert.ToBoolean
                // parses back on the next load, so that load takes the else branch.
                rk_Standard.SetValue("AutoSave", Setting.m_bAutoSave);
                if (rk_Standard.GetValue("Language") != null)
                    Setting.m_LanCode = Convert.ToString(rk_Standard.GetValue("Language"));
                rk_Standard.Close();
                return true;
            }
            else
            {
                // Assigned through the property, so AutoSaveChanged fires when the stored value
                // differs from the INI preset.
                Setting.AutoSave = Convert.ToBoolean(rk_Standard.GetValue("AutoSave"));
            }
            // With AutoSave off, only the language is restored and the INI presets stay in effect
            // for everything else.
            if (!Setting.AutoSave)
            {
                Setting.m_LanCode = Convert.ToString(rk_Standard.GetValue("Language", Setting.m_LanCode));
                rk_Standard.Close();
                return true;
            }

            // MirrorDisplay is restored only in mirror mode, matching SaveSetting, which writes
            // MirrorMain only when ExtendMode is false.
            if (Convert.ToBoolean(rk_Standard.GetValue("ExtendMode")))
                Setting.MirrorMode = 1;
            else
            {
                // Example: ExtendMode False with MirrorMain True gives MirrorMode 0 and
                // MirrorDisplay 0, while ExtendMode True gives MirrorMode 1 and leaves
                // MirrorDisplay unchanged.
                Setting.MirrorMode = 0;
                if( Convert.ToBoolean(rk_Standard.GetValue("MirrorMain")))
                    Setting.MirrorDisplay = 0;
                else
                    Setting.MirrorDisplay = 1;
            }
            // Absent values convert to 0 or false here, so these fields are reset even when their
            // keys are missing.
            Setting.AspectRatio = Convert.ToInt32(rk_Standard.GetValue("AspectRatio"));
            // A missing AutoRatio loads as false, even though the field and Reset2Default start it
            // at true.
            Setting.AutoRatio = Convert.ToBoolean(rk_Standard.GetValue("AutoRatio"));
            // The values checked for null keep their INI preset when the registry has no entry for
            // them.
            if (rk_Standard.GetValue("AutoAdj") != null)
            {
                Setting.AutoAdj = Convert.ToBoolean(rk_Standard.GetValue("AutoAdj"));
            }

            Setting.m_LanCode = Convert.ToString(rk_Standard.GetValue("Language", Setting.m_LanCode));

            // These reads have no null check, so with AutoSave on, missing entries load as 0 or
            // false rather than the field initializers; for example, FPSConstraint becomes 0
            // instead of 35.
            Setting.m_bDisableAero = Convert.ToBoolean(rk_Standard.GetValue("DisableAero"));
            Setting.m_bEnableHWEncoder = Convert.ToBoolean(rk_Standard.GetValue("EnableHWEncoder"));
            Setting.m_iHWEncIdx = Convert.ToInt32(rk_Standard.GetValue("HWEncIdx"));
            Setting.m_iFPSConstraint = Convert.ToInt32(rk_Standard.GetValue("FPSConstraint"));
            Setting.m_iEO_BitRate = Convert.ToInt32(rk_Standard.GetValue("EO_BitRate"));
            Setting.m_iEO_ProfileIdx = Convert.ToInt32(rk_Standard.GetValue("EO_Profile"));
            Setting.m_bDisableOverlayBlending = Convert.ToBoolean(rk_Standard.GetValue("DisableOverlayBlending"));

            if (rk_Standard.GetValue("USBBackChannel") != null)
            {
                Setting.m_bUSBBackChannelEnable = Convert.ToBoolean(rk_Standard.GetValue("USBBackChannel"));
            }
            if (rk_Standard.GetValue("RemoteCursor") != null)
            {
                Setting.m_bRemoteCursorEnable = Convert.ToBoolean(rk_Standard.GetValue("RemoteCursor"));
            }
            // A missing FileShareEnable loads as false, and a missing pin code or root path loads
            // as an empty string.
            Setting.m_bFileShareEnable = Convert.ToBoolean(rk_Standard.GetValue("FileShareEnable"));
            Setting.m_FileSharePinCode = Convert.ToString(rk_Standard.GetValue("FileSharePinCode"));
            Setting.m_FileShareRootPath = Convert.ToString(rk_Standard.GetValue("FileShareRootPath"));
            if (rk_Standard.GetValue("AutoScaleDown") != null)
            {
                Setting.m_bAutoScaleDown = Convert.ToBoolean(rk_Standard.GetValue("AutoScaleDown"));
            }
            if (rk_Standard.GetValue("AutoPlay") != null)
            {
                Setting.m_psSetting.bAutoPlay = Convert.ToBoolean(rk_Standard.GetValue("AutoPlay"));
            }
            else // default true if AutoPlay key not exist
            {
                Setting.m_psSetting.bAutoPlay = true;
            }

            // When present, the stored value wins over the preset derived from EncoderMode at the
            // top of this method.
            if (rk_Standard.GetValue("PowerPointPresentationMode") != null)
            {
                Setting.m_bPowerPointPresentationMode = Convert.ToBoolean(rk_Standard.GetValue("PowerPointPresentationMode"));
            }
            rk_Standard.Close();
            return true;
        }

        /// <summary>
        /// 현재 설정을 레지스트리에 저장한다
        /// </summary>
        /// <returns></returns>
        public static Boolean SaveSetting(AppSetting Setting)
        {
            // Opens the key that LoadSetting set. When the key does not exist, the method returns
            // false without creating it, unlike LoadSetting.
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(Setting.m_RegKey, true);
            if (rk == null) return false;

            // Every value written here has a matching read in LoadSetting, so a name changed on
            // one side must change on the other.
            if (Setting.AutoSave)
            {
                // MirrorMain is written only in mirror mode; in extend mode an older MirrorMain
                // value stays in the registry untouched.
                if (Setting.MirrorMode == 1)
                    rk.SetValue("ExtendMode", true);
                else
                {
                    rk.SetValue("ExtendMode", false);
                    if (Setting.MirrorDisplay == 0)
                        rk.SetValue("MirrorMain", true);
                    else
                        rk.SetValue("MirrorMain", false);
                }
                // An int passed to SetValue is stored as a DWORD, while bools and strings are
                // stored as strings.
                rk.SetValue("AspectRatio", Setting.AspectRatio);
                rk.SetValue("AutoRatio", Setting.AutoRatio);
                rk.SetValue("AutoAdj", Setting.AutoAdj);
                rk.SetValue("DisableAero", Setting.m_bDisableAero);
                rk.SetValue("EnableHWEncoder", Setting.m_bEnableHWEncoder);
                rk.SetValue("HWEncIdx", Setting.m_iHWEncIdx);
                rk.SetValue("FPSConstraint", Setting.m_iFPSConstraint);
                rk.SetValue("EO_BitRate", Setting.m_iEO_BitRate);
                rk.SetValue("EO_Profile", Setting.m_iEO_ProfileIdx);
                rk.SetValue("DisableOverlayBlending", Setting.m_bDisableOverlayBlending);

                rk.SetValue("USBBackChannel", Setting.m_bUSBBackChannelEnable);
                rk.SetValue("RemoteCursor", Setting.m_bRemoteCursorEnable);
                rk.SetValue("FileShareEnable", Setting.m_bFileShareEnable);
                rk.SetValue("FileSharePinCode", Setting.m_FileSharePinCode);
                rk.SetValue("FileShareRootPath", Setting.m_FileShareRootPath);
                rk.SetValue("AutoScaleDown", Setting.m_bAutoScaleDown);
                rk.SetValue("PowerPointPresentationMode", Setting.m_bPowerPointPresentationMode);
                rk.SetValue("AutoPlay", Setting.m_psSetting.bAutoPlay);
                rk.SetValue("Language", Setting.m_LanCode);
            }
            else
            {
                // Each value is checked before DeleteValue because deleting an absent value
                // throws. Removing them makes the null-checked options fall back to their INI
                // presets on a later load with AutoSave on.
                if (rk.GetValueNames().Contains("ExtendMode"))
                    rk.DeleteValue("ExtendMode");
                if (rk.GetValueNames().Contains("MirrorMain"))
                    rk.DeleteValue("MirrorMain");
                if (rk.GetValueNames().Contains("AutoAdj"))
                    rk.DeleteValue("AutoAdj");
                if (rk.GetValueNames().Contains("DisableAero"))
                    rk.DeleteValue("DisableAero");
                if (rk.GetValueNames().Contains("EnableHWEncoder"))
                    rk.DeleteValue("EnableHWEncoder");
                if (rk.GetValueNames().Contains("HWEncIdx"))
                    rk.DeleteValue("HWEncIdx");
                if (rk.GetValueNames().Contains("FPSConstraint"))
                    rk.DeleteValue("FPSConstraint");
                if (rk.GetValueNames().Contains("EO_BitRate"))
                    rk.DeleteValue("EO_BitRate");
                if (rk.GetValueNames().Contains("EO_Profile"))
                    rk.DeleteValue("EO_Profile");
                if (rk.GetValueNames().Contains("DisableOverlayBlending"))
                    rk.DeleteValue("DisableOverlayBlending");
                if (rk.GetValueNames().Contains("AspectRatio"))
                    rk.DeleteValue("AspectRatio");
                if (rk.GetValueNames().Contains("AutoRatio"))
                    rk.DeleteValue("AutoRatio");

                if (rk.GetValueNames().Contains("USBBackChannel"))
                    rk.DeleteValue("USBBackChannel");
                if (rk.GetValueNames().Contains("RemoteCursor"))
                    rk.DeleteValue("RemoteCursor");
                if (rk.GetValueNames().Contains("FileShareEnable"))
                    rk.DeleteValue("FileShareEnable");
                if (rk.GetValueNames().Contains("FileSharePinCode"))
                    rk.DeleteValue("FileSharePinCode");
                if (rk.GetValueNames().Contains("FileShareRootPath"))
                    rk.DeleteValue("FileShareRootPath");
                if (rk.GetValueNames().Contains("PowerPointPresentationMode"))
                    rk.DeleteValue("PowerPointPresentationMode");
                if (rk.GetValueNames().Contains("AutoPlay"))
                    rk.DeleteValue("AutoPlay");
                // Language is deleted too, so the next load keeps the default language code unless
                // the value is written again.
                if (rk.GetValueNames().Contains("Language"))
                    rk.DeleteValue("Language");
            }
            
            // Written in both branches so LoadSetting can tell a saved "off" from a first run.
            rk.SetValue("AutoSave", Setting.AutoSave);
            rk.Close();
            return true; 
        }

        /// <summary>
        /// Fields such as the registry key, language, role, pairing data and log-file flag are not
        /// touched here.
        /// </summary>
        public static void Reset2Default(AppSetting Setting)
        {
            // MirrorMode, MirrorDisplay, StreamingMode, AutoRatio and AspectRatio go through their
            // properties. Everything else, including AutoSave and AutoAdj, is written to its field
            // directly and raises no event.
            Setting.MirrorMode = 0;
            Setting.MirrorDisplay = 0;
            Setting.StreamingMode = 0;
            // Assigning through properties raises changed events for any value that differs from
            // the current one.
            Setting.AutoRatio = true;
            Setting.AspectRatio = 0;
            Setting.m_bAutoSave = false;
            Setting.m_bAutoAdj = false;
            Setting.m_bDisableAero = false;
            Setting.m_iHWEncIdx = 0;
            Setting.m_bEnableHWEncoder = false;
            // These defaults repeat the field initializers, so a changed default has to be made in
            // both places to stay consistent.
            Setting.m_iFPSConstraint = 35;
            Setting.m_iEO_ProfileIdx = 0;
            Setting.m_iEO_BitRate = -1;
            Setting.m_bDisableOverlayBlending = false;
            Setting.m_bUSBBackChannelEnable = false;
            Setting.m_bRemoteCursorEnable = false;
            Setting.m_bFileShareEnable = false;
            Setting.m_FileSharePinCode = "";
            Setting.m_FileShareRootPath = "";
            Setting.m_bPowerPointPresentationMode = false;
            Setting.m_bAutoScaleDown = false;
            Setting.m_iProfileIdx = 0;
            Setting.m_iPresetIdx = 0;
            Setting.m_iTuneIdx = 0;
            Setting.m_iModeIdx = 0;
            Setting.m_iBitRate = -1;
            Setting.m_iQP = -1;
            Setting.m_fIpratio = -1;
            Setting.m_fPbratio = -1;
            Setting.m_iVBVMaxRate = -1;
            Setting.m_iVBVBufferSize = -1;
            Setting.m_fCRF = -1;
            Setting.m_iIntraRefresh = -1;
            Setting.m_iDeblocking = -1;
            Setting.m_iThreadNum = -1;
            Setting.m_iUseSlicedThreadIdx = 0;
            Setting.m_RadioBand = "2.4 GHz";
            Setting.strAdmPwd = "";
            Setting.m_AdmControlPanelScheme = 0;     
            Setting.m_essmMode = Utility.eScreenShareMode.Normal;
            Setting.m_bPairingWizard = false;
            Setting.m_bUse5g = false;
            Setting.m_bDebug = false;
            Setting.m_sLogPath = String.Empty;
            Setting.m_strUpdateUrl = String.Empty;
        }

        /// <summary>
        /// Uses the default setting's registry key, not that of any other AppSetting instance.
        /// </summary>
        public static Boolean LoadLastAttachedDisplay(ref string DeviceName, ref uint TargetID)
        {
            // GetDefaultSetting builds the shared instance with a null key, so that key has to be
            // set by LoadSetting or the RegistryKey property before the registry is opened here.
            AppSetting gSetting = AppSetting.GetDefaultSetting();

            // Returns false when the key is missing; the key is not created here.
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(gSetting.m_RegKey, true);
            if (rk == null)
                return false;
            DeviceName = rk.GetValue("AttachedDisplay_DeviceName", "").ToString();
            // An empty stored device name counts as nothing saved, and TargetID is left unchanged.
            if (DeviceName == "")
            {
                rk.Close();
                return false;
            }
            // A stored device name with no TargetID value gives a TargetID of 0.
            TargetID = Convert.ToUInt32(rk.GetValue("AttachedDisplay_TargetID", 0));
            rk.Close();
            return true;
        }

        /// <summary>
        /// Uses the same default-setting key as LoadLastAttachedDisplay, so a name saved here is
        /// what the next load returns.
        /// </summary>
        public static Boolean SaveAttachedDisplay(string DeviceName, uint TargetID)
        {
            AppSetting gSetting = AppSetting.GetDefaultSetting();
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(gSetting.m_RegKey, true);
            if (rk == null) return false;
            // An empty device name clears both stored values instead of saving an empty entry.
            if (DeviceName == "")
            {
                // Checked before each delete because DeleteValue throws for a value that is
                // absent.
                if (rk.GetValueNames().Contains("AttachedDisplay_DeviceName"))
                    rk.DeleteValue("AttachedDisplay_DeviceName");
                if (rk.GetValueNames().Contains("AttachedDisplay_TargetID"))
                    rk.DeleteValue("AttachedDisplay_TargetID");
                rk.Close();
                return true;
            }
            rk.SetValue("AttachedDisplay_DeviceName", DeviceName);
            rk.SetValue("AttachedDisplay_TargetID", TargetID);
            rk.Close();
            return true;
        }

        /// <summary>
        /// LoadSetting and SaveSetting treat 1 as extend mode and any other value as mirror mode.
        /// </summary>
        public int MirrorMode
        {
            get
            {
                return m_MirrorMode;
            }
            set
            {
                // Setting an equal value raises no event; the same rule holds for every property
                // below.
                if (m_MirrorMode == value) return;
                Int32 oldValue = m_MirrorMode;
                m_MirrorMode = value;

                // Handlers run synchronously inside the setter and after the field is updated, so
                // reading the property from a handler returns the new value.
                if (MirrorModeChanged != null)
                    MirrorModeChanged(this, oldValue, value);
            }
        }

        /// <summary>
        /// Meaningful only when MirrorMode is not 1, since that is the only case in which
        /// SaveSetting stores it.
        /// </summary>
        public int MirrorDisplay
        {
            get
            {
                return m_MirrorDisplay;
            }
            set
            {
                if (m_MirrorDisplay == value) return;
                Int32 oldValue = m_MirrorDisplay;
                m_MirrorDisplay = value;

                if (MirrorDisplayChanged != null)
                    MirrorDisplayChanged(this, oldValue, value);
            }
        }

        /// <summary>
        /// Reset to 0 by Reset2Default but never loaded or saved here.
        /// </summary>
        public int StreamingMode
        {
            get
            {
                return m_StreamingMode;
            }
            set
            {
                if (m_StreamingMode == value) return;
                Int32 oldValue = m_StreamingMode;
                m_StreamingMode = value;

                if (StreamingModeChanged != null)
                    StreamingModeChanged(this, oldValue, value);
            }
        }

        /// <summary>
        /// Not touched by Reset2Default, LoadSetting or SaveSetting, so it stays at 0 until a
        /// caller assigns it.
        /// </summary>
        public int ResolutionIndex
        {
            get 
            { 
                return m_ResolutionIndex; 
            }
            set 
            {
                if (m_ResolutionIndex == value) return;
                Int32 oldValue = m_ResolutionIndex;
                m_ResolutionIndex = value;

                if (ResolutionIndexChanged != null)
                    ResolutionIndexChanged(this, oldValue, value);
            }
        }

        /// <summary>
        /// Holds a kResolutionType value as an int and, like ResolutionIndex, is neither reset nor
        /// persisted here.
        /// </summary>
        public int ResolutionType
        {
            get 
            { 
                return m_ResolutionType; 
            }
            set 
            {
                if (m_ResolutionType == value) return;
                Int32 oldValue = m_ResolutionType;
                m_ResolutionType = value;

                if (ResolutionTypeChanged != null)
                    ResolutionTypeChanged(this, oldValue, value);
            }
        }

        public int AspectRatio
        {
            get 
            {
                return m_AspectRatio; 
            }
            set 
            {
                if (m_AspectRatio == value) return;
                Int32 oldValue = m_AspectRatio;
                m_AspectRatio = value;

                if (AspectRatioChanged != null)
                    AspectRatioChanged(this, oldValue, value);
            }
        }

        /// <summary>
        /// Starts at true, and Reset2Default also assigns true, so a new instance begins with
        /// automatic ratio on.
        /// </summary>
        private Boolean m_bAutoRatio = true;
        public Boolean AutoRatio
        {
            get
            {
                return m_bAutoRatio;
            }
            set
            {
                if (m_bAutoRatio == value) return;
                Boolean oldValue = m_bAutoRatio;
                m_bAutoRatio = value;

                if (AutoRatioChanged != null)
                    AutoRatioChanged(this, oldValue, value);
            }
        }

        /// <summary>
        /// LoadSetting may set this twice, first from the INI and then from the registry when
        /// present, so AutoAdjChanged can fire twice during one load.
        /// </summary>
        public Boolean AutoAdj
        {
            get
            {
                return m_bAutoAdj;
            }
            set
            {
                if (m_bAutoAdj == value) return;
                Boolean oldValue = m_bAutoAdj;
                m_bAutoAdj = value;

                if (AutoAdjChanged != null)
                    AutoAdjChanged(this, oldValue, value);
            }
        }

        /// <summary>
        /// Changing this does not touch the registry by itself; SaveSetting has to run for the new
        /// state to be stored or for the saved options to be deleted.
        /// </summary>
        public Boolean AutoSave
        {
            get
            {
                return m_bAutoSave;
            }
            set
            {
                if (m_bAutoSave == value) return;
                Boolean oldValue = m_bAutoSave;
                m_bAutoSave = value;

                if (AutoSaveChanged != null)
                    AutoSaveChanged(this, oldValue, value);
            }
        }

        /// <summary>
        /// A plain accessor with no changed event, unlike the properties above.
        /// </summary>
        public string JoinerID
        {
            get
            {
                return this.m_JoinerID;
            }
            set
            {
                m_JoinerID = value;
            }
        }

        /// <summary>
        /// Setting this changes where SaveSetting writes and, for the default instance, where the
        /// attached-display helpers read and write. LoadSetting still overwrites it with its fixed
        /// path.
        /// </summary>
        public string RegistryKey
        {
            get
            {
                return m_RegKey;
            }
            set
            {
                m_RegKey = value;
            }
        }
    }
}
