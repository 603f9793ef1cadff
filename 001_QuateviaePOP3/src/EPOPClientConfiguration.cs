/*
 * Holds an ePOP3 client's settings and keeps them in a flat XML file. The settings cover the
 * server address and port, proxy use and its credentials, the Epmsi user, password and URL, a temp
 * path and a transmission flag. A constructor fixes the file path, either given or under the
 * user's application-data folder, and loads the file at once if it exists; otherwise the fields
 * keep their defaults. LoadFromFile walks the XML element by element, and SaveToFile writes the
 * same element names back, so the two lists must change together. Both passwords pass through one
 * RSA helper built from the embedded key: Decrypt on load, Encrypt on save.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Windows.Forms;
using Quatevia.ePOP3.Tools;

namespace Quatevia.ePOP3 {
    /// <summary>
    /// Every property is a plain get/set over its field with no validation, so values such as a
    /// port outside 0–65535 are stored as given and only show up when saved or used.
    /// </summary>
    public class EPOPClientConfiguration {

        private bool _directConnect;
        private int _epopServerPort;
        private string _epopServerIP;
        private bool _useProxy;
        private string _proxyHost;
        private Int32 _proxyPort;
        private bool _useProxyAutentification;
        private string _proxyUser;
        private string _proxyPassword;
        private string _epmsiUser;
        private string _epmsiPassword;
        private string _epmsiURL;
        private string _tempPath;
        private string _fileName;
        private bool _encryptTransmission;
        /// <summary>
        /// Created in each constructor from PasswordCryptographyKey and used in both directions, so
        /// a file saved by one instance is read by another because they share that key.
        /// </summary>
        private RSA _rsa;
        // The key that encrypts the passwords in the file, generated for this program.
        private const string PasswordCryptographyKey = "<RSAKeyValue><Modulus>ukewyiDXw1hte3rbAjM8PcfALrkDxwAfMUXsMuDtHL+W24VJxiYjZviS0mLSJhmxtRl3yNYq/5J1Wzo+TBnWo7HtwS7QsnwmYj/l/fIJ/CAldm2qdlApZUW2ZmGVfNNiFxOuZY/vlvxz+Pu78DfWlCZdt43YBO19jrdyu+rWlScZ/tsDb7+ijPKOLDYnmDgEidZlNQ40Xaqem7IiO6Gmp6y8yWc9UXPVQU97tLuUfN/CnwexEfZ7Xj3CbLoizxxsJ2mOtm4H/marIE6ZHkDHZZekwglp1/14PzAQwzXuFZ7iheh34EvN7J7tS7cYoh4FYnWxaFQiYcvwMltZEUwFTQ==</Modulus><Exponent>AQAB</Exponent><P>5/ARr+B/MonoJq1+kfouThBx8excvtUpUjTz05W6vI68pNrG8dykJVoXijYXnwDL8VvqeInCcCeMYNutdLFUs6J6Fd/W9iWVDWZxC+v2qjFKIMBgG23yObL8poSYyukuoDgsnLxVhxBjIAStwuTavcPCmwZEiIfJb9TbZvskJcM=</P><Q>zZsEtwh97Ap2+P3t8T5m41/F8e6Bu+q8ECnJM5sLrg7eIUNR9A1tZUJGI1YTVL9IDIVjNHmL+4uq/VSzn6dmqEPV+jeumx81GSadpAEEj+eDWs0EekLE53Ga2jWIJ6/rg/9WN/hEVOl5u7rrMZDJwuqN/M9O6eNXXLuXbqH8p68=</Q><DP>goxF6FDcR34IBX0x+Mhwt8/Z0unPajpg/7x+YWGtseRFmiTqRciDO+LxzQGVWhIAuOGboC0qHCamhP4hK8WEf3e8cAOF4xZURy6aArPWKwWDS9v8PHQuGvv76V5JAi0t6VC1C6OWIGfA44y+oSxfUuCU8N0eRhrn7uJIfDZvqjE=</DP><DQ>vzsOgJqyXAdDrsSnObk7gwGCH0ohekGSV0o2K/xqOaL0cWWm5OJUPFkO2TDm2+zpO1QY+CaQzw6Ro/vS8YyGi7xEWezORtMY1OK4vmB/+MRwxNRo9LoDX+ynBYvCrn8OA4BKldYg4AUjxzrMJBaxwcvc8iVzFVDw4XxNFYYuc1s=</DQ><InverseQ>G1cLuBq0KIQXld3SacMit/TdUxFTcnQEA83LDid0c8p6HMw2ltp0LSEC8T+fwDurYmCuyYGRmP1+lmkkMeh4E3u0+YcBz/f4Nb3UoX6x64cYTo59ElZpgA7KrMekpzrcF17VGpxKZAfqYJk4ltshfStHvnkhsPhHBBAtk4jZZsg=</InverseQ><D>AonJieeKqRnCXCVfaJdEId9f6gMRXxvMUQKP5l2UPYkKyDD3wWBxqQyIC5/XFzfQaRRQwobQjSz0tmqDwMu1VgOtpq05oMT6TOpr+tracfoKKKPz56rN9ZhOlPSNceb7di8JeE7Ox/LmraTYebx5Cwm+yyp+oAqQZGpxgMgBZoTc6orqSxfJbpCrt8uHltoEIFw9jPoLgG/Yk0gPt0Une0elYc4ueLUpKTg2Q+08k3X/V0p6layKkh0DLqNUBB7sdsafKBEo1Pyh/dOoHMjC1SIID7STQ3m85BriE42ao6a3ZSATahwBnPox/QPIIGcDfOTohUxk2WqZkLI3YFTabQ==</D></RSAKeyValue>";

        /// <summary>
        /// The parameter shadows the field of the same name, which is why the field is written as
        /// this._fileName here. The proxy flag, proxy port, authentication flag and transmission
        /// flag are not set here. They keep the language defaults of false and 0, which match
        /// LoadDefault.
        /// </summary>
        public EPOPClientConfiguration(string _fileName) {
            _directConnect = true;
            _epopServerPort = 3358;
            _epopServerIP = String.Empty;
            _proxyHost = String.Empty;
            _proxyUser = String.Empty;
            _proxyPassword = String.Empty;
            _epmsiUser = String.Empty;
            _epmsiPassword = String.Empty;
            this._fileName = String.Empty;
            _epmsiURL = String.Empty;
            _tempPath = String.Empty;
            _rsa = new RSA(PasswordCryptographyKey);
            
            this._fileName = _fileName;
            // A missing path skips loading, so the object opens with defaults and a later
            // SaveToFile creates the file. An unreadable file makes LoadFromFile throw out of the
            // constructor.
            if (File.Exists(this._fileName)) {
                LoadFromFile();
            }
        }

        /// <summary>
        /// Same defaults as the constructor above, but the path is fixed to a file ending in
        /// ePOP3\Config.xml under the per-user application-data folder.
        /// </summary>
        public EPOPClientConfiguration() {
            _directConnect = true;
            _epopServerPort = 3358;
            _epopServerIP = String.Empty;
            _proxyHost = String.Empty;
            _proxyUser = String.Empty;
            _proxyPassword = String.Empty;
            _epmsiUser = String.Empty;
            _epmsiPassword = String.Empty;
            _fileName = String.Empty;
            _epmsiURL = String.Empty;
            _tempPath = String.Empty;
            _rsa = new RSA(PasswordCryptographyKey);

            // Joined with the system's separator, so SaveToFile finds the ePOP3 folder to create.
            _fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ePOP3", "Config.xml");
            if (File.Exists(_fileName)) {
                LoadFromFile();
            }
        }
        /// <summary>
        /// Resets every setting field to its initial value but leaves _fileName and _rsa untouched,
        /// so the object can still save to the same path afterwards. LoadFromFile calls it both for
        /// a missing file and after a failed read.
        /// </summary>
        public void LoadDefault() {
            _epopServerIP = String.Empty;
            _epopServerPort = 3358;
            _directConnect = true;
            _useProxy = false;
            _proxyHost = String.Empty;
            _proxyPort = 0;
            _useProxyAutentification = false;
            _proxyUser = String.Empty;
            _proxyPassword = String.Empty;
            _epmsiUser = String.Empty;
            _epmsiPassword = String.Empty;
            _epmsiURL = String.Empty;
            _tempPath = String.Empty;
            _encryptTransmission = false;
        }
        /// <summary>
        /// Only elements that match a case assign a field. A setting absent from an existing file
        /// keeps whatever value it held before the call, while a missing file resets everything
        /// through LoadDefault.
        /// </summary>
        public void LoadFromFile() {
            if (File.Exists(_fileName)) {
                XmlTextReader reader = null;
                try {
                    if (!Directory.Exists(Path.GetDirectoryName(_fileName))) {
                        Directory.CreateDirectory(Path.GetDirectoryName(_fileName));
                    }
                    reader = new XmlTextReader(_fileName);
                    // With no resolver, the reader does not fetch external DTDs or entities named
                    // in the file.
                    reader.XmlResolver = null;

                    if (reader.Read()) {
                        // Each ReadElementContentAs call consumes the whole element, end tag
                        // included, and leaves the reader on the next node, so matched cases loop
                        // back without calling Read. Text, whitespace and end-tag nodes advance
                        // through the else-if branch, and a failed Read there at end of input ends
                        // the loop.
                        while (true) {
                            if (reader.NodeType == XmlNodeType.Element) {
                                // The match is on the element name alone, case-sensitive and at
                                // any depth, so a nested element with one of these names would
                                // also be read.
                                switch (reader.Name) {
                                    case "DirectConnect" : {
                                        // Accepts the XML Schema boolean forms true, false, 1 and
                                        // 0; any other text throws and sends the load into the
                                        // catch below.
                                        _directConnect = reader.ReadElementContentAsBoolean();
                                        break;
                                    }
                                    case "EpopServerIP" : {
                                        _epopServerIP = reader.ReadElementContentAsString();
                                        break;
                                    }
                                    case "EpopServerPort" : {
                                        // Non-integer text such as "abc", or a number beyond
                                        // Int32, throws here and ends the load through the catch.
                                        this._epopServerPort = reader.ReadElementContentAsInt();
                                        break;
                                    }
                                    case "UseProxy" : {
                                        this._useProxy = reader.ReadElementContentAsBoolean();
                                        break;
                                    }
                                    case "ProxyHost" : {
                                        this._proxyHost = reader.ReadElementContentAsString();
                                        break;
                                    }
                                    case "ProxyPort" : {
                                        this._proxyPort = reader.ReadElementContentAsInt();
                                        break;
                                    }
                                    case "UseProxyAutentification" : {
                                        this._useProxyAutentification = reader.ReadElementContentAsBoolean();
                                        break;
                                    }
                                    case "ProxyUser" : {
                                        this._proxyUser = reader.ReadElementContentAsString();
                                        break;
                                    }
                                    case "ProxyPassword" : {
                                        // The stored text is whatever _rsa.Encrypt produced in
                                        // SaveToFile. If Decrypt throws on it, the whole load is
                                        // abandoned through the catch.
                                        this._proxyPassword = _rsa.Decrypt(reader.ReadElementContentAsString());
                                        break;
                                    }
                                    case "EpmsiUser" : {
                                        this._epmsiUser = reader.ReadElementContentAsString();
                                        break;
                                    }
                                    case "EpmsiPassword" : {
                                        this._epmsiPassword = _rsa.Decrypt(reader.ReadElementContentAsString());
                                        break;
                                    }
                                    case "EpmsiURL" : {
                                        this._epmsiURL  = reader.ReadElementContentAsString();
                                        break;
                                    }
                                    case "TempPath" : {
                                        this._tempPath = reader.ReadElementContentAsString();
                                        break;
                                    }
                                    case "EncryptTransmission" : {
                                        this._encryptTransmission = reader.ReadElementContentAsBoolean();
                                        break;
                                    }

                                    // Reached for the root EPOPClientConfiguration element and any
                                    // unknown element, which are skipped one node at a time.
                                    // continue restarts the while loop after one Read. The break
                                    // in the else only leaves the switch, and the next pass finds
                                    // the reader at end of input, where the else-if branch's
                                    // failed Read ends the loop.
                                    default : {
                                        if (reader.Read()) {
                                            continue;
                                        }
                                        else {
                                            break;
                                        }
                                    }
                                }
                            }
                            else if (!reader.Read()) {
                                break;
                            }
                        }
                    }
                    reader.Close();
                }
                catch(Exception saveException) {
                    // The reader is closed on a failure too.
                    if (reader != null) {
                        reader.Close();
                    }
                    // Values already read are replaced by defaults before the exception goes back
                    // to the caller. A caller that catches it holds a defaults-only object that
                    // still points at the same file.
                    LoadDefault();
                    throw saveException;
                }
            }
            else {
                LoadDefault();
            }
        }

        /// <summary>
        /// Creates the parent folder when needed, such as the ePOP3 folder on first run, then
        /// replaces the whole file with the current values.
        /// </summary>
        public void SaveToFile() {
            if (!Directory.Exists(Path.GetDirectoryName(_fileName))) {
                Directory.CreateDirectory(Path.GetDirectoryName(_fileName));
            }
            // Encoding.Default is the process's default encoding. The XML declaration names it,
            // which lets XmlTextReader decode the file on load.
            XmlTextWriter writer = new XmlTextWriter(_fileName, System.Text.Encoding.Default);

            try {

                // The argument true writes standalone="yes" into the XML declaration.
                writer.WriteStartDocument (true);
                // Every setting is a direct child of this root. Each element name must match a
                // case label in LoadFromFile, or that value is skipped on load and keeps its
                // previous value.
                writer.WriteStartElement("EPOPClientConfiguration");
                writer.WriteStartElement("DirectConnect");
                    // WriteValue on a bool writes true or false, the form
                    // ReadElementContentAsBoolean reads back.
                    writer.WriteValue(_directConnect);
                    writer.WriteEndElement();
                    writer.WriteStartElement("EpopServerIP");
                    writer.WriteValue(_epopServerIP);
                    writer.WriteEndElement();
                    writer.WriteStartElement("EpopServerPort");
                    writer.WriteValue(_epopServerPort);
                writer.WriteEndElement();
                writer.WriteStartElement("UseProxy");
                writer.WriteValue(_useProxy);
                writer.WriteEndElement();
                writer.WriteStartElement("ProxyHost");
                writer.WriteValue(_proxyHost);
                writer.WriteEndElement();
                writer.WriteStartElement("ProxyPort");
                writer.WriteValue(_proxyPort);
                writer.WriteEndElement();
                writer.WriteStartElement("UseProxyAutentification");
                writer.WriteValue(_useProxyAutentification);
                writer.WriteEndElement();
                writer.WriteStartElement("ProxyUser");
                writer.WriteValue(_proxyUser);
                writer.WriteEndElement();
                writer.WriteStartElement("ProxyPassword");
                // Only the two passwords are encrypted; user names, hosts, the URL and the temp
                // path are stored as plain text.
                writer.WriteValue(_rsa.Encrypt(_proxyPassword));
                writer.WriteEndElement();
                writer.WriteStartElement("EpmsiUser");
                writer.WriteValue(_epmsiUser);
                writer.WriteEndElement();
                writer.WriteStartElement("EpmsiPassword");
                writer.WriteValue(_rsa.Encrypt(_epmsiPassword));
                writer.WriteEndElement();
                writer.WriteStartElement("EpmsiURL");
                writer.WriteValue(_epmsiURL);
                writer.WriteEndElement();
                writer.WriteStartElement("TempPath");
                writer.WriteValue(_tempPath);
                writer.WriteEndElement();
                writer.WriteStartElement("EncryptTransmission");
                writer.WriteValue(_encryptTransmission);
                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            finally {
                // Runs even when a write throws, so the file handle is released. A failure midway
                // leaves a truncated file, which makes the next LoadFromFile throw and fall back
                // to defaults.
                writer.Flush();
                writer.Close();
            }
        }
        // Accesseurs de EPOPClientConfiguration
        public Boolean DirectConnect {
            get {
                return _directConnect;
            }
            set {
                _directConnect = value;
            }
        }
        /// <summary>
        /// Any Int32 is kept and written as is; nothing limits it to a valid port range.
        /// </summary>
        public Int32 EpopServerPort {
            get {
                return _epopServerPort;
            }
            set {
                _epopServerPort = value;
            }
        }
        public string EpopServerIP {
            get {
                return _epopServerIP;
            }
            set {
                _epopServerIP = value;
            }
        }
        public Boolean UseProxy {
            get {
                return _useProxy;
            }
            set {
                _useProxy = value;
            }
        }
        public String ProxyHost {
            get {
                return _proxyHost;
            }
            set {
                _proxyHost = value;
            }
        }
        /// <summary>
        /// Stays 0 unless the file or a caller sets it, including while UseProxy is false.
        /// </summary>
        public Int32 ProxyPort {
            get {
                return _proxyPort;
            }
            set {
                _proxyPort = value;
            }
        }
        public Boolean UseProxyAutentification {
            get {
                return _useProxyAutentification;
            }
            set {
                _useProxyAutentification = value;
            }
        }
        public String ProxyUser {
            get {
                return _proxyUser;
            }
            set {
                _proxyUser = value;
            }
        }
        /// <summary>
        /// Holds the plain-text password; the encrypted form exists only in the saved file.
        /// </summary>
        public String ProxyPassword {
            get {
                return _proxyPassword;
            }
            set {
                _proxyPassword = value;
            }
        }
        public String EpmsiUser {
            get {
                return _epmsiUser;
            }
            set {
                _epmsiUser = value;
            }
        }
        /// <summary>
        /// Same handling as ProxyPassword: plain text in memory, passed through _rsa.Encrypt only
        /// when written to the file.
        /// </summary>
        public String EpmsiPassword {
            get {
                return _epmsiPassword;
            }
            set {
                _epmsiPassword = value;
            }
        }
        public String EpmsiURL {
            get {
                return _epmsiURL;
            }
            set {
                _epmsiURL = value;
            }
        }
        /// <summary>
        /// Stored as a string only; nothing here checks that the folder exists or creates it.
        /// </summary>
        public String TempPath {
            get {
                return _tempPath;
            }
            set {
                _tempPath = value;
            }
        }
        public Boolean EncryptTransmission {
            get {
                return _encryptTransmission;
            }
            set {
                _encryptTransmission = value;
            }
        }
        /// <summary>
        /// Changing FileName redirects later LoadFromFile and SaveToFile calls but does not load or
        /// save anything by itself.
        /// </summary>
        public String FileName {
            get {
                return _fileName;
            }
            set {
                _fileName = value;
            }
        }
    }
}
