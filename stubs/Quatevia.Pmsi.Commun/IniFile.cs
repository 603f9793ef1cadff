// Stand-in for the maker's Quatevia.Pmsi.Commun library (not available): reads and writes a real
// .ini file, "[section]" headers and "key=value" lines, names compared without case.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Quatevia.Pmsi.Commun.Ini
{
    public class IniFile
    {
        private readonly string _path;

        public IniFile(string path)
        {
            _path = path;
        }

        /// <summary>Value of key in section, or "" when the file, the section or the key is missing.</summary>
        public string Lit(string section, string key)
        {
            if (!File.Exists(_path))
            {
                return string.Empty;
            }
            string current = null;
            foreach (string raw in File.ReadAllLines(_path, Encoding.Default))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq > 0 && Same(current, section) && Same(line.Substring(0, eq).Trim(), key))
                {
                    return line.Substring(eq + 1).Trim();
                }
            }
            return string.Empty;
        }

        /// <summary>Sets key in section, adding the section or the key where missing.</summary>
        public void Ecrit(string section, string key, string value)
        {
            List<string> lines = File.Exists(_path)
                ? new List<string>(File.ReadAllLines(_path, Encoding.Default))
                : new List<string>();
            string entry = key + "=" + value;
            string current = null;
            int sectionEnd = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                    if (Same(current, section))
                    {
                        sectionEnd = i + 1;
                    }
                    continue;
                }
                if (!Same(current, section))
                {
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq > 0 && Same(line.Substring(0, eq).Trim(), key))
                {
                    lines[i] = entry;
                    File.WriteAllLines(_path, lines, Encoding.Default);
                    return;
                }
                if (line.Length > 0)
                {
                    sectionEnd = i + 1;
                }
            }
            if (sectionEnd < 0)
            {
                lines.Add("[" + section + "]");
                lines.Add(entry);
            }
            else
            {
                lines.Insert(sectionEnd, entry);
            }
            File.WriteAllLines(_path, lines, Encoding.Default);
        }

        private static bool Same(string a, string b)
        {
            return a != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>Reads a key from any .ini file named by its path.</summary>
    public static class GestionIni
    {
        public static class Appli
        {
            public static string Lit(string fichier, string section, string key)
            {
                return new IniFile(fichier).Lit(section, key);
            }
        }
    }
}
