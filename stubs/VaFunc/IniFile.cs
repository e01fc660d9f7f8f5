// Stands in for the outside VaFunc library: reads an INI file through ini-parser-netstandard.
using IniParser;
using IniParser.Model;

namespace VaFunc.Ini
{
    public class IniFile
    {
        private readonly IniData data;

        public IniFile(string path)
        {
            data = new FileIniDataParser().ReadFile(path);
        }

        /// <summary>
        /// Liefert den Wert des Schlüssels, string.Empty wenn Abschnitt oder Schlüssel fehlen
        /// </summary>
        public string IniRead(string section, string key)
        {
            return data[section]?[key] ?? string.Empty;
        }
    }
}
