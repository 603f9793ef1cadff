using System;
using System.Globalization;
using System.Net;
using System.Text;

namespace Quatevia.ePOP3.Tools
{
    public enum WindowsVersion { Other, Windows2000, WindowsXP, WindowsVista, Windows7, Windows8, Windows10 }

    public static class Library
    {
        /// <summary>The proxy of a request: none when _useProxy is off, with credentials when _useAutentification is on.</summary>
        public static IWebProxy CreateProxy(bool _useProxy, string _host, int _port, bool _useAutentification, string _user, string _password)
        {
            if (!_useProxy)
            {
                // The caller receives null when no proxy is wanted.
                return null;
            }
            WebProxy proxy = new WebProxy(_host, _port);
            if (_useAutentification)
            {
                proxy.Credentials = new NetworkCredential(_user, _password);
            }
            return proxy;
        }

        /// <summary>The text in capitals, its accents removed: "Fiché à l'été" gives "FICHE A L'ETE".</summary>
        public static string UpperAndFilterEmphasis(string _text)
        {
            if (_text == null)
            {
                return null;
            }
            StringBuilder result = new StringBuilder();
            // FormD splits an accented letter into its base and a combining mark, e.g. 'é' into
            // 'e' and U+0301, and dropping the marks keeps 'e'. Letters without a decomposition,
            // such as 'ø', stay as they are.
            foreach (char c in _text.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                {
                    result.Append(c);
                }
            }
            // FormC joins what remains again, and the invariant culture keeps the capitals the
            // same on every system.
            return result.ToString().Normalize(NormalizationForm.FormC).ToUpperInvariant();
        }

        /// <summary>The Windows version the program runs on; Other elsewhere.</summary>
        public static WindowsVersion GetSystemVersion()
        {
            OperatingSystem os = Environment.OSVersion;
            if (os.Platform != PlatformID.Win32NT)
            {
                return WindowsVersion.Other;
            }
            Version v = os.Version;
            // 5.0 is Windows 2000; 5.1 and 5.2 are XP.
            if (v.Major == 5) { return v.Minor == 0 ? WindowsVersion.Windows2000 : WindowsVersion.WindowsXP; }
            // Every 6.x from 6.2 up, 6.3 included, counts as Windows 8.
            if (v.Major == 6) { return v.Minor == 0 ? WindowsVersion.WindowsVista : (v.Minor == 1 ? WindowsVersion.Windows7 : WindowsVersion.Windows8); }
            // Majors below 5 give Other.
            return v.Major >= 10 ? WindowsVersion.Windows10 : WindowsVersion.Other;
        }
    }
}
