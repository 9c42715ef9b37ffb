/*
 * Shows a warning window whose layout, images and texts come from Position.ini and Functions.ini
 * in InitWindow.UiFolder. The constructor applies colours and logo placement first, then images
 * and message styling, then localized strings; each of these steps does nothing when its ini file
 * is absent. Cancel and Alt+F4 kill the current process at once, and Help opens a troubleshooting
 * PDF beside the executable. Try Again posts a message to another window found by title and then
 * kills the process. The window can be dragged with the left mouse button, and the first left
 * press turns resizing off.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Media.Effects;
using System.Timers;
using TalviVel;
using System.Diagnostics;
using System.Windows.Media.Animation;
using System.Security;
using System.Runtime.InteropServices;
using NSSModel;

namespace DraveRia
{
    public partial class WarningWindow : Window
    {
        private HwndSource hwndSource = null;
        private HwndSourceHook hshHwndSourceHook;
        /// <summary>
        /// Because the command is static, every instance adds its Alt+F4 gesture to the same shared
        /// command; the binding routes that gesture to closeWindows.
        /// </summary>
        public static RoutedCommand scClosedCommand = new RoutedCommand();
        public WarningWindow()
        {
            InitializeComponent();
            // ChangeLocation runs before LoadImage because an enabled background then makes the
            // border and grid transparent, replacing the colour that ChangeLocation set.
            ChangeLocation();
            LoadImage();
            ResetLanguage();
            scClosedCommand.InputGestures.Add(new KeyGesture(Key.F4, ModifierKeys.Alt));
            CommandBindings.Add(new CommandBinding(scClosedCommand, closeWindows));
        }

        /// <summary>
        /// 載入成功
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The window handle exists only once the window has loaded, so the hook is attached
            // here and not in the constructor.
            hwndSource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            if (hwndSource != null)
            {
                hshHwndSourceHook = new System.Windows.Interop.HwndSourceHook(WndProc);
                hwndSource.AddHook(hshHwndSourceHook);
            }
        }

        /// <summary>
        /// Returns zero and leaves handled false for every message, so each message still gets its
        /// normal processing.
        /// </summary>
        public virtual IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            switch (msg)
            {
                default:
                    break;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// 載入圖片
        /// </summary>
        public void LoadImage()
        {
            if (File.Exists(InitWindow.UiFolder + "\\Position.ini") == false)
            {
                return;
            }
            Uri _uri;
            ImageSource _image;
            GetIniFile gii = new GetIniFile(InitWindow.UiFolder + "\\Position.ini");
            Boolean _bEnable = false;

            #region "LOGO"
            // Flags are stored as integers, and any nonzero value counts as enabled. The logo is
            // read from the UI\Default folder under the startup path, not from UiFolder.
            _bEnable = Convert.ToBoolean(gii.GetIntValue("Startup", "Logo", 0));
            if (_bEnable == true)
            {
                _uri = new Uri(System.Windows.Forms.Application.StartupPath + "\\UI\\Default\\Company_logo_name.png", UriKind.Absolute);
                _image = new BitmapImage(_uri);
                imCompanyLogo.Source = _image;
            }
            #endregion

            #region "背景"
            _bEnable = Convert.ToBoolean(gii.GetIntValue("Startup", "Background", 0));
            if (_bEnable == true)
            {
                _uri = new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\UI\\Default\\Startup_bg.png", UriKind.Absolute);
                _image = new BitmapImage(_uri);
                imBackground.Source = _image;
                // The window takes the background image's size, and the border and grid are made
                // fully transparent (alpha 00) so only the image shows.
                this.Width = _image.Width;
                this.Height = _image.Height;
                var bc = new BrushConverter();
                brBase.BorderBrush = (Brush)bc.ConvertFrom("#00FFFFFF");
                brBase.Background = (Brush)bc.ConvertFrom("#00FFFFFF");
                grBase.Background = (Brush)bc.ConvertFrom("#00FFFFFF");
            }
            #endregion

            #region "標題"
            // The default is 1, so the product name stays visible unless the ini sets Title to 0.
            _bEnable = Convert.ToBoolean(gii.GetIntValue("Startup", "Title", 1));
            if(_bEnable == false)
            {
                lbProductName.Visibility = Visibility.Hidden;
            }
            #endregion

            #region "MSG"
            _bEnable = Convert.ToBoolean(gii.GetIntValue("Startup", "Message", 0));
            if (_bEnable == true)
            {
                var bc = new BrushConverter();
                // Colour, size and margin fall back to #FFFFFFFF, 12 and "0,60,0,0" when their
                // keys are missing.
                tbkMsg.Foreground = (Brush)bc.ConvertFrom(gii.GetStrValue("Startup", "MsgFontColor", "#FFFFFFFF"));
                tbkMsg.FontSize = gii.GetIntValue("Startup", "MsgFontSize", 12);
                tbkMsg.Margin = Utility.String2Thickness(gii.GetStrValue("Startup", "MsgMargin", "0,60,0,0"));
            }
            #endregion
            gii.Dispose();
        }

        /// <summary>
        /// 變更公司LOGO位置
        /// </summary>
        public void ChangeLocation()
        {
            if (File.Exists(InitWindow.UiFolder + "\\Position.ini") == false)
            {
                return;
            }
            GetIniFile gii = new GetIniFile(InitWindow.UiFolder + "\\Position.ini");

            // Any failure while converting colours or reading values is swallowed, leaving
            // whatever was already set; the ini is disposed either way.
            try
            {
                var bc = new BrushConverter();
                string colorStr = gii.GetStrValue("Company", "Color", "#FFF0F0F0");
                brBase.Background = (Brush)bc.ConvertFrom(colorStr);
                grBase.Background = (Brush)bc.ConvertFrom(colorStr);
                if (Convert.ToBoolean(gii.GetIntValue("Company", "Visible", 0)) == true)
                {
                    imCompanyLogo.Visibility = Visibility.Visible;
                }
                else
                {
                    imCompanyLogo.Visibility = Visibility.Collapsed;
                }
                imCompanyLogo.Height = gii.GetIntValue("Company", "Height", 30);
                imCompanyLogo.Width = gii.GetIntValue("Company", "Width", 113);
                // Left and top come from the ini; the right and bottom margins stay 0.
                imCompanyLogo.Margin = new Thickness(gii.GetIntValue("Company", "Left", 10), gii.GetIntValue("Company", "Top", 4), 0, 0);
            }
            catch { }
            gii.Dispose();
        }

        /// <summary>
        /// 取消執行
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Ends the process immediately, without closing windows or running shutdown code.
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// 說明文件開啟
        /// </summary>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            String pdfpath = System.Windows.Forms.Application.StartupPath + "\\TroubleShooting.pdf";
            // Nothing happens when the PDF is missing.
            if (File.Exists(pdfpath))
            {
                Process process = new Process();
                process.StartInfo.FileName = pdfpath;
                process.Start();
            }
        }
        private void btnTry_Click(object sender, RoutedEventArgs e)
        {
            PMSystem.OutputDebugMessage_F("In");
            // Looks up a top-level window by exact title, and only a positive handle gets the
            // message. The process is killed afterwards whether or not that window was found.
            int handle = Utility.FindWindow(null, "GoShareMonitor#");
            if(handle > 0)
            {
                Utility.PostMessage(handle, 8193u, 0, 0);
                PMSystem.OutputDebugMessage_F("Send recall nScreenShare command!");
            }
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// 變更語系
        /// </summary>
        public void ResetLanguage()
        {
            string _sSSsection = "WarningWindow";

            if (File.Exists(InitWindow.UiFolder + "\\Functions.ini") == false)
                return;

            // Each ini value is the key of a localized string, and GetLanguageString is given the
            // section and a fallback text. A failure is swallowed, so any control not yet reached
            // keeps its earlier text.
            GetIniFile gii = new GetIniFile(InitWindow.UiFolder + "\\Functions.ini");
            try
            {
                Title = GuiService.GetDefaultGuiService().GetLanguageString(
                    gii.GetStrValue(_sSSsection, "WINDOW_TITLE", "TITLE"),
                    _sSSsection,
                    CustomerInfo.m_NssProductionName
                    );
                lbProductName.Content = GuiService.GetDefaultGuiService().GetLanguageString(
                    gii.GetStrValue(_sSSsection, "LABEL_PRODUCT_NAME", "PRODUCT_NAME"),
                    _sSSsection,
                    "ScreenShare"
                    );
                tbkMsg.Text = GuiService.GetDefaultGuiService().GetLanguageString(
                    gii.GetStrValue(_sSSsection, "LABEL_CONNECT_MESSAGE", "CONNECT_MESSAGE"),
                    _sSSsection,
                    "Connection Failed"
                    );
                btnHelp.Content = GuiService.GetDefaultGuiService().GetLanguageString(
                    gii.GetStrValue(_sSSsection, "BUTTON_HELP", "HELP"),
                    _sSSsection,
                    "Help"
                    );
                btnCancel.Content = GuiService.GetDefaultGuiService().GetLanguageString(
                    gii.GetStrValue(_sSSsection, "BUTTON_CANCEL", "CANCEL"),
                    _sSSsection,
                    "Cancel"
                    );
                btnTry.Content = GuiService.GetDefaultGuiService().GetLanguageString(
                    gii.GetStrValue(_sSSsection, "BUTTTON_TRY", "TRY"),
                    _sSSsection,
                    "Try Again"
                    );
            }
            catch { }
            gii.Dispose();
        }
        private void brBase_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove is called only while the left button is down, which DragMove requires.
            base.OnMouseMove(e);

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void brBase_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // On the first left press, resizing is switched off and the layout is refreshed; later
            // presses skip this.
            if(e.LeftButton == MouseButtonState.Pressed && ResizeMode != System.Windows.ResizeMode.NoResize)
            {
                ResizeMode = System.Windows.ResizeMode.NoResize;
                UpdateLayout();
            }
        }
        private void closeWindows(object sender, ExecutedRoutedEventArgs e)
        {
            // Alt+F4 therefore ends the process the same way Cancel does.
            this.btnCancel_Click(this, null);
        }
    }
}
