/*
 * Retitles the splash in the current language. The "Startup" section of Functions.ini names the
 * language ids for the title and the product label, and GuiService looks those ids up. Without
 * Functions.ini the texts set in XAML stay.
 */
using System.IO;
using System.Windows;
using TalviVel;

namespace DraveRia
{
    /// <summary>
    /// The splash shown while the program starts; InitWindow writes each step into tbkMsg.
    /// </summary>
    public partial class Startup : Window
    {
        public Startup()
        {
            InitializeComponent();
        }

        public void ResetLanguage()
        {
            string _sSSsection = "Startup";

            if (File.Exists(InitWindow.UiFolder + "\\Functions.ini") == false)
                return;

            GetIniFile gii = new GetIniFile(InitWindow.UiFolder + "\\Functions.ini");
            // Any exception here, such as no GuiService having been created yet, leaves the texts
            // not yet set unchanged.
            try
            {
                // The id defaults to "TITLE". A language file without the id gives the product
                // name.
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
            }
            catch { }
            // Runs after the try block, whether or not the lookup failed.
            gii.Dispose();
        }
    }
}
