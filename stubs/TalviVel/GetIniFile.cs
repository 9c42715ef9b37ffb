// Replacement for the maker's TalviVel library, which cannot be had: reads one INI file, its
// sections and keys without regard to case, as Windows reads them. Parsing is handed to the
// ini-parser-netstandard package. A missing file answers the defaults.
using System;
using System.IO;
using IniParser;
using IniParser.Model;

namespace TalviVel
{
    public class GetIniFile : IDisposable
    {
        private IniData m_Data = null;

        public GetIniFile(string Path)
        {
            if (!File.Exists(Path))
                return;
            FileIniDataParser parser = new FileIniDataParser();
            parser.Parser.Configuration.CaseInsensitive = true;
            m_Data = parser.ReadFile(Path);
        }

        public string GetStrValue(string Section, string Key, string Default)
        {
            if (m_Data == null || !m_Data.Sections.ContainsSection(Section) || !m_Data[Section].ContainsKey(Key))
                return Default;
            return m_Data[Section][Key];
        }

        public int GetIntValue(string Section, string Key, int Default)
        {
            int value;
            if (!int.TryParse(GetStrValue(Section, Key, null), out value))
                return Default;
            return value;
        }

        public void Dispose()
        {
            m_Data = null;
        }
    }
}
