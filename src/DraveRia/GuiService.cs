using System;
using System.IO;
using TalviVel;

namespace DraveRia
{
    /// <summary>
    /// The texts of the current language: UI\Default\Language\&lt;language code&gt;.ini beside
    /// the program, one section a window, "id=text" in each.
    /// </summary>
    public class GuiService
    {
        private static GuiService g_GuiService = null;
        private String m_LanCode = null;
        private GetIniFile m_LanguageFile = null;

        public GuiService()
        {
            g_GuiService = this;
        }

        public static GuiService GetDefaultGuiService()
        {
            return g_GuiService;
        }

        /// <summary>
        /// The text for id in the section, or the default when the language has none.
        /// </summary>
        public String GetLanguageString(String id, String section, String defaultString)
        {
            String lanCode = AppSetting.GetDefaultSetting().m_LanCode;
            if (lanCode != m_LanCode)
            {
                m_LanCode = lanCode;
                m_LanguageFile = new GetIniFile(Path.Combine(InitWindow.UiFolder, "Language", lanCode + ".ini"));
            }
            return m_LanguageFile.GetStrValue(section, id, defaultString);
        }
    }
}
