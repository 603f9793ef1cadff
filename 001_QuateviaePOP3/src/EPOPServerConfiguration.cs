/*
 * Holds the server's settings in memory and stores them as a flat XML file at the path given to
 * the constructor. The constructor and LoadDefault put in starting values. LoadFromFile then
 * overwrites whatever the file names, and SaveToFile writes every setting except the file name
 * back out, so the usual sequence is construct, LoadFromFile, change properties, SaveToFile. The
 * proxy password is the only value that passes through the shared RSA object: it is encrypted on
 * save and decrypted on load, while every other value is stored as plain element text. Reading and
 * writing take their element names from the same Constants.Configuration members, which keeps the
 * two in step.
 */
using Quatevia.ePOP3.Tools;
using System;

namespace Quatevia.ePOP3
{
    /// <summary>
    /// Configuration parameters for the EPOPServer
    /// </summary>
    public class EPOPServerConfiguration
    {
        /// <summary>
        /// Initialise the configuration with default values for the given file
        /// </summary>
        /// <param name="_fileName">Path of the configuration file</param>
        #region public EPOPServerConfiguration(string _fileName)
        public EPOPServerConfiguration(string _fileName)
        {
            // The silent tray, use proxy, proxy port, proxy login and tray icon fields are not set
            // here and keep the runtime defaults of false and 0. Those match what LoadDefault
            // assigns. The port 3358 is repeated in LoadDefault, so change both places together.
            m_IsRunAtStart = true;
            m_UsedAdress = string.Empty;
            m_UsedPort = 3358;
            m_ProxyHost = string.Empty;
            m_ProxyUser = string.Empty;
            m_ProxyPassword = string.Empty;
            m_AllowAllClients = true;
            // The list is created only here. LoadDefault and LoadFromFile clear it rather than
            // replace it, so a reference taken from AllowedClients stays the live list across
            // reloads.
            m_AllowedClients = new System.Collections.Generic.List<string>();
            m_fileName = string.Empty;
            m_EpmsiURL = string.Empty;
            // One RSA object, built from the key text in Constants.Cryptography, serves both
            // SaveToFile (Encrypt) and LoadFromFile (Decrypt) for the proxy password.
            m_RSA = new RSA(Constants.Cryptography.PasswordCryptographyKey);
            m_fileName = _fileName;
        }
        #endregion PUBLIC

        ///<summary>
        ///Retrieve / Set the automatical load at windows start
        ///</summary>
        #region public bool RunAtStart
        public bool RunAtStart
        {
            get { return m_IsRunAtStart; }
            set { m_IsRunAtStart = value; }
        }
        #endregion PUBLIC

        ///<summary>
        ///Retrieve / Set the SilentTray
        ///</summary>
        #region public bool SilentTray
        public bool SilentTray
        {
            get { return m_isSilentTray; }
            set { m_isSilentTray = value; }
        }
        #endregion PUBLIC

        ///<summary>
        ///Retrieve / Set the used port
        ///</summary>
        #region public int UsedPort
        public int UsedPort
        {
            get { return m_UsedPort; }
            set { m_UsedPort = value; }
        }
        #endregion PUBLIC

        ///<summary>
        ///Retrieve / Set the usedadress
        ///</summary>
        #region public string UsedIPAddress
        public string UsedIPAddress
        {
            get { return m_UsedAdress; }
            set { m_UsedAdress = value; }
        }
        #endregion PUBLIC
        #region public bool UseProxy
        ///<summary>
        ///Retrieve / Set the use of a proxy
        ///</summary>
        public bool UseProxy
        {
            get { return m_UseProxy; }
            set { m_UseProxy = value; }
        }
        #endregion PUBLIC

        /// <summary>
        /// Retrieve / Set the use of a tray icon in the taskbar
        /// </summary>
        #region public bool RunAsTrayIcon
        public bool RunAsTrayIcon
        {
            get { return m_RunAsTrayIcon; }
            set { m_RunAsTrayIcon = value; }
        }
        #endregion PUBLIC

        ///<summary>
        ///Retrieve / Set the Proxy Host
        ///</summary>
        #region public string ProxyHost
        public string ProxyHost
        {
            get { return m_ProxyHost; }
            set { m_ProxyHost = value; }
        }
        #endregion PUBLIC

        ///<summary>
        ///Retrieve / Set the Proxy Port
        ///</summary>
        #region public int ProxyPort
        public int ProxyPort
        {
            get { return m_ProxyPort; }
            set { m_ProxyPort = value; }
        }
        #endregion PUBLIC

        #region public bool UseProxyAutentification
        /// <summary>
        /// Retrieve / Set if we need proxy autentification
        /// </summary>
        public bool UseProxyAutentification
        {
            get { return m_UseProxyLogin; }
            set { m_UseProxyLogin = value; }
        }
        #endregion public bool UseProxyAutentification

        ///<summary>
        ///Retrieve / Set the Proxy User
        ///</summary>
        #region public string ProxyUser
        public string ProxyUser
        {
            get { return m_ProxyUser; }
            set { m_ProxyUser = value; }
        }
        #endregion PUBLIC

        ///<summary>
        ///Retrieve / Set the Proxy Password
        ///</summary>
        #region public string ProxyPassword
        public string ProxyPassword
        {
            get { return m_ProxyPassword; }
            set { m_ProxyPassword = value; }
        }
        #endregion PUBLIC

        #region public string EpmsiURL
        /// <summary>
        /// Saved and loaded as plain element text; no check on its form is made in this class.
        /// </summary>
        public string EpmsiURL
        {
            get { return m_EpmsiURL; }
            set { m_EpmsiURL = value; }
        }
        #endregion public string EpmsiURL

        ///<summary>
        ///Retrieve / Set the AllowAllClients
        ///</summary>
        #region public bool AllowAllClients
        public bool AllowAllClients
        {
            get { return m_AllowAllClients; }
            set { m_AllowAllClients = value; }
        }
        #endregion PUBLIC
#region public System.Collections.Generic.List<string> AllowedClients
        /// <summary>
        /// There is no setter: callers add or remove entries on the returned list in place.
        /// SaveToFile then writes each entry as its own client element, in list order.
        /// </summary>
        public System.Collections.Generic.List<string> AllowedClients
        {
            get { return m_AllowedClients; }
        }
        #endregion PUBLIC

        ///<summary>
        ///Retrieve / Set the FileName
        ///</summary>
        #region public string FileName
        public string FileName
        {
            get { return m_fileName; }
            set { m_fileName = value; }
        }
        #endregion PUBLIC

        ///<summary>
        ///Load a default configuration
        ///</summary>
        #region public void LoadDefault()
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void LoadDefault()
        {
            // Resets every setting that SaveToFile writes, but leaves the file name and the RSA
            // object alone, so a later SaveToFile still targets the same path.
            this.m_IsRunAtStart = true;
            m_isSilentTray = false;
            this.m_UsedAdress = string.Empty;
            this.m_UsedPort = 3358;
            this.m_UseProxy = false;
            this.m_ProxyHost = string.Empty;
            this.m_ProxyPort = 0;
            this.m_UseProxyLogin = false;
            this.m_ProxyUser = string.Empty;
            this.m_ProxyPassword = string.Empty;
            this.m_EpmsiURL = string.Empty;
            this.m_AllowAllClients = true;
            // Clear keeps the same list instance, for the reason given in the constructor.
            this.m_AllowedClients.Clear();
            this.m_RunAsTrayIcon = false;
        }
        #endregion PUBLIC

        ///<summary>
        ///Load the file currently stored
        ///</summary>
        #region public void LoadFromFile()
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void LoadFromFile()
        {
            // A missing file is not an error: the else branch below falls back to defaults, and
            // nothing is written to disk.
            if (System.IO.File.Exists(this.m_fileName))
            {
                System.Xml.XmlTextReader reader = null;
                try
                {
                    if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(m_fileName)))
                    {
                        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(m_fileName));
                    }

                    reader = new System.Xml.XmlTextReader(m_fileName);
                    // With no resolver, the reader does not fetch external resources such as DTDs
                    // or external entities named in the file.
                    reader.XmlResolver = null;
                    // The file's list replaces the one of an earlier load.
                    this.m_AllowedClients.Clear();
                    // Settings whose element is absent from the file are not reset, so they keep
                    // whatever the object held before, for example constructor values or those of
                    // an earlier load. Only the client list always starts empty.
                    if (reader.Read())
                    {
                        // Names are compared at any depth. The root element and the client list
                        // wrapper match no tag, so the reader simply steps into them and handles
                        // their children as it reaches them.
                        while (true)
                        {
                            if (reader.NodeType == System.Xml.XmlNodeType.Element)
                            {
                                if (reader.Name == Constants.Configuration.runatstartTagKey)
                                {
                                    // The element text must parse as an XML boolean (true, false,
                                    // 1 or 0). Anything else throws an XmlException, which the
                                    // catch below handles.
                                    this.m_IsRunAtStart = System.Convert.ToBoolean(reader.ReadElementContentAsBoolean());
                                    // ReadElementContentAs consumes the whole element and leaves
                                    // the reader on the node after its end tag. The continue
                                    // examines that node without calling Read again. Since
                                    // SaveToFile writes elements back to back, a Read here would
                                    // skip the sibling that follows, for example the silent tray
                                    // element after the run at start element.
                                    continue;
                                }

                                if (reader.Name == Constants.Configuration.silenttrayTagKey)
                                {
                                    m_isSilentTray = System.Convert.ToBoolean(reader.ReadElementContentAsBoolean());
                                    continue;
                                }

                                if (reader.Name == Constants.Configuration.usedipaddressTagKey)
                                {
                                    this.m_UsedAdress = System.Convert.ToString(reader.ReadElementContentAsString());
                                    continue;
                                }

                                if (reader.Name == Constants.Configuration.usedportTagKey)
                                {
                                    // The text must parse as an XML integer, so a value such as
                                    // "abc" or an empty element ends in the catch. Range is not
                                    // checked, so a port of 0 or 70000 is stored as given.
                                    this.m_UsedPort = System.Convert.ToInt32(reader.ReadElementContentAsInt());
                                    continue;
                                }

                                if (reader.Name == Constants.Configuration.useproxyTagKey)
                                {
                                    this.m_UseProxy = System.Convert.ToBoolean(reader.ReadElementContentAsBoolean());
                                    continue;
                                }

                                if (reader.Name == Constants.Configuration.proxyhostTagKey)
                                {
                                    this.m_ProxyHost = System.Convert.ToString(reader.ReadElementContentAsString());
                                    continue;
                                }

                                if (reader.Name == Constants.Configuration.proxyportTagKey)
                                {
                                    this.m_ProxyPort = System.Convert.ToInt32(reader.ReadElementContentAsInt());
                                    continue;
                                }

                                if (reader.Name == Constants.Configuration.proxyloginneededTagKey)
                                {
                                    this.m_UseProxyLogin = System.Convert.ToBoolean(reader.ReadElementContentAsBoolean());
                                    continue;
                                }

                                if (reader.Name == Constants.Configuration.proxyuserTagKey)
                                {
                                    this.m_ProxyUser = System.Convert.ToString(reader.ReadElementContentAsString());
                                    continue;
                                }

                                if (reader.Name == Constants.Configuration.proxypasswordTagKey)
                                {
                                    // The stored text goes through the RSA object's Decrypt, the
                                    // counterpart of the Encrypt call in SaveToFile. Any exception
                                    // it throws also ends in the catch below, which resets all
                                    // settings.
                                    this.m_ProxyPassword = this.m_RSA.Decrypt(System.Convert.ToString(reader.ReadElementContentAsString()));
                                    continue;
                                }

                                if (reader.Name == Constants.Configuration.epmsiurlTagKey)
                                {
                                    this.m_EpmsiURL = System.Convert.ToString(reader.ReadElementContentAsString());
                                    continue;
                                }

                                if (reader.Name == Constants.Configuration.allowallclientTagKey)
                                {
                                    this.m_AllowAllClients = System.Convert.ToBoolean(reader.ReadElementContentAsBoolean());
                                    continue;
                                }

                                // A client element is matched wherever it appears, not only inside
                                // the list wrapper that SaveToFile writes.
                                if (reader.Name == Constants.Configuration.clientIPTagKey)
                                {
                                    // Each client address element is appended, so the list grows
                                    // by one for every such element in the file.
                                    this.m_AllowedClients.Add(System.Convert.ToString(reader.ReadElementContentAsString()));
                                    continue;
                                }

                                if (reader.Name == Constants.Configuration.runastrayiconTagKey)
                                {
                                    this.m_RunAsTrayIcon = System.Convert.ToBoolean(reader.ReadElementContentAsBoolean());
                                    continue;
                                }
                            }

                            // Only nodes that matched no tag reach this Read, which moves one node
                            // forward. At the end of the document it returns false and the loop
                            // ends.
                            if (!reader.Read())
                            {
                                break;
                            }
                        }
                    }
                    reader.Close();
                }
                catch (Exception ex)
                {
                    // The reader is closed on a failure too.
                    if (reader != null)
                    {
                        reader.Close();
                    }
                    // On any failure the whole object is reset to defaults before the exception
                    // goes back to the caller. The caller therefore never holds a half-loaded mix
                    // of file values and earlier values. The client list also ends empty in this
                    // case.
                    this.LoadDefault();
                    throw ex;
                }
            }
            else
            {
                // No file means plain defaults, the same as a fresh LoadDefault call. The file
                // name is kept, so a later SaveToFile creates the file there.
                this.LoadDefault();
            }
        }
        #endregion PUBLIC

        ///<summary>
        ///Save the current configuration to the file
        ///</summary>
        #region public void SaveToFile()
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SaveToFile()
        {
            // The target folder is created first, because opening the writer in a folder that does
            // not exist would fail.
            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(m_fileName)))
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(m_fileName));
            }
            // Creating the writer opens the file and replaces any earlier content. Text is encoded
            // with Encoding.Default. No indentation is set, so elements are written back to back,
            // which is the layout the read loop in LoadFromFile handles.
            System.Xml.XmlTextWriter XmlWriter = new System.Xml.XmlTextWriter(m_fileName, System.Text.Encoding.Default);
            try
            {
                // The argument true adds standalone="yes" to the XML declaration.
                XmlWriter.WriteStartDocument(true);
                // Every setting is a direct child of one root element. LoadFromFile matches names
                // rather than positions, so the order written here need not match the order of its
                // checks.
                XmlWriter.WriteStartElement(Constants.Configuration.Configuration);

                XmlWriter.WriteStartElement(Constants.Configuration.runatstartTagKey);
                XmlWriter.WriteValue(this.m_IsRunAtStart);
                XmlWriter.WriteEndElement();

                XmlWriter.WriteStartElement(Constants.Configuration.silenttrayTagKey);
                XmlWriter.WriteValue(m_isSilentTray);
                XmlWriter.WriteEndElement();

                XmlWriter.WriteStartElement(Constants.Configuration.usedipaddressTagKey);
                XmlWriter.WriteValue(this.m_UsedAdress);
                XmlWriter.WriteEndElement();

                XmlWriter.WriteStartElement(Constants.Configuration.usedportTagKey);
                XmlWriter.WriteValue(this.m_UsedPort);
                XmlWriter.WriteEndElement();

                XmlWriter.WriteStartElement(Constants.Configuration.useproxyTagKey);
                XmlWriter.WriteValue(this.m_UseProxy);
                XmlWriter.WriteEndElement();

                XmlWriter.WriteStartElement(Constants.Configuration.proxyhostTagKey);
                XmlWriter.WriteValue(this.m_ProxyHost);
                XmlWriter.WriteEndElement();

                XmlWriter.WriteStartElement(Constants.Configuration.proxyportTagKey);
                XmlWriter.WriteValue(this.m_ProxyPort);
                XmlWriter.WriteEndElement();

                XmlWriter.WriteStartElement(Constants.Configuration.proxyloginneededTagKey);
                XmlWriter.WriteValue(this.m_UseProxyLogin);
                XmlWriter.WriteEndElement();

                XmlWriter.WriteStartElement(Constants.Configuration.proxyuserTagKey);
                XmlWriter.WriteValue(this.m_ProxyUser);
                XmlWriter.WriteEndElement();

                XmlWriter.WriteStartElement(Constants.Configuration.proxypasswordTagKey);
                // Only the encrypted form of the password reaches the file. LoadFromFile runs
                // Decrypt on whatever text it finds here.
                XmlWriter.WriteValue(this.m_RSA.Encrypt(this.m_ProxyPassword));
                XmlWriter.WriteEndElement();

                XmlWriter.WriteStartElement(Constants.Configuration.epmsiurlTagKey);
                XmlWriter.WriteValue(this.m_EpmsiURL);
                XmlWriter.WriteEndElement();

                XmlWriter.WriteStartElement(Constants.Configuration.runastrayiconTagKey);
                XmlWriter.WriteValue(this.m_RunAsTrayIcon);
                XmlWriter.WriteEndElement();

                XmlWriter.WriteStartElement(Constants.Configuration.allowallclientTagKey);
                XmlWriter.WriteValue(this.m_AllowAllClients);
                XmlWriter.WriteEndElement();

                // Client addresses are nested inside a wrapper element, with one child per list
                // entry. An empty list writes an empty wrapper, which LoadFromFile reads back as
                // an empty list. For example, two entries give two client elements and a list of
                // count 2 after loading.
                XmlWriter.WriteStartElement(Constants.Configuration.listclientIPTagKey);
                foreach(string alliedClient in this.m_AllowedClients)
                {
                    XmlWriter.WriteStartElement(Constants.Configuration.clientIPTagKey);
                    XmlWriter.WriteValue(alliedClient);
                    XmlWriter.WriteEndElement();
                }
                // Closes the list wrapper. The next WriteEndElement closes the root, and the
                // number of start and end calls must stay balanced for the file to be well formed.
                XmlWriter.WriteEndElement();

                XmlWriter.WriteEndElement();



                XmlWriter.WriteEndDocument();
            }
            finally
            {
                // Flush and Close run on every path, including when a write throws, so the file
                // handle is released either way.
                XmlWriter.Flush();
                XmlWriter.Close();
            }
        }
        #endregion PUBLIC

        #region PRIVATE
        #region PROPERTIES
        /// <summary>
        /// These fields back the public properties one to one. The file name and the RSA object are
        /// not written to the file, and LoadDefault does not reset them.
        /// </summary>
        private bool m_IsRunAtStart;
        private bool m_isSilentTray;
        private string m_UsedAdress;
        private int m_UsedPort;
        private bool m_UseProxy;
        private string m_ProxyHost;
        private int m_ProxyPort;
        private bool m_UseProxyLogin;
        private string m_ProxyUser;
        private string m_ProxyPassword;
        private bool m_AllowAllClients;
        private System.Collections.Generic.List<string> m_AllowedClients;
        private string m_fileName;
        private string m_EpmsiURL;
        private bool m_RunAsTrayIcon;
        /// <summary>
        /// Set once in the constructor and used only for the proxy password.
        /// </summary>
        private RSA m_RSA;
        #endregion PROPERTIES
        #endregion PRIVATE
    }

    /// <summary>
    /// Constants used for internal configuration tags
    /// </summary>
    public partial class Constants
    {
        public Constants()
        {

        }
        /// <summary>
        /// Holds the key text that the configuration constructor passes to the RSA object. Saving
        /// and loading the password both rely on this one value.
        /// </summary>
        public static class Cryptography
        {
            public const string PasswordCryptographyKey = "<RSAKeyValue><Modulus>v1M3wiMCNbwmze53DeQmMaFqo/E7eDPXjp7eQwzIhsg8iajPQZHqTO8Pt8Z1eVclhvN9T6k7dmeHShsZpWEyn/MyvtHvFqIXHfxPQcYVvH16P+vZt+eMblixyyIdZncz5baQZeoXsK3xkeC5JPNKkHZ1xoVFICYY5GTV2iC5yei4pGmARpYLU9ue8gx5xWVtXdT6TvGqbjOV44SNSM7EmcZ/quGSq7+88bdPwu3TTIPFTxJe6Lb+YNjX2eqQ9PjTJcg9tUtLLZVMcOeubXNVNFXq8hFWO/g6SRfuXnRXtvy8MzBkBcAvlfq/Osc8kYJFeWIHo8NKeTLGs55Ie7SE/Q==</Modulus><Exponent>AQAB</Exponent><P>6B5p0NqWZc0X+P1k1mO0/9owwXUyqccdNg8qEqJ6fX6ow+Hii3+U9x9l/eTsrYsvUry8ng7DuTg8L8Xd1IfWCp20zkhWBRRJC+/oMbjXl6iOoET5WvY0dSNVeJSA+/RDoNuYFGsXMOKZZXx/R0iEtlfFqH9dnkNtn1C1k0uw7Q8=</P><Q>0wJfL0tlImcBdf9oPnF0C9ghM0sVQ+ZXQOasshS6ZScNVGv+YFPVykPzLie7hEuoxDzZwBWD7m8qewI1CHpMTuvRwIZwwgj4wtFUvVg2jXAE+7+SrdvZ4uqoVFxZ2SDIlGvkNt3NN7OnswZQcfxvjx0WHqWy771LLKSOIAfsBTM=</Q><DP>eGZeKNFZNdDeYG6/gV0So6u/onlyIBKCGmpfPm887h9m1sQySH2S/WQx+TJnedU6ZMY1aB7scwSyY21VFUqoQbVv9Zgb1mKhSSnV3QSt/6KU6JkeZopSx3fee7878HTRJ30AM4cg7mB7hOLA+m6pOBPrGO2H1/HNyNeKd67JRQ0=</DP><DQ>IZxEGx1wS42Kvwfiy+d4a5aOm0P/bCRZi53yrh79HbWduu/EwgU4jZJLPvPXO5htlmx25tDGhgkxBAzy85m/Y+bOL1N6zH1vWmDLlalibx8DvDHkpErbpvhnvaBEM4C0UmfpHxAvawrz0GFWGQHzpyEj79fG68cEHWVMui9o2d8=</DQ><InverseQ>xCHbpV25+o/KevZmzcCl1GnKQOF+40duORFaSuJK8TohKN7I597sB6E580sF54PHth7GSTMgDstmR+yR0pPhutnRIckvGcnxyWbFvPikqUsgJl5EFq1RKxrBfDbnKPlMtCWN72O9eyFf5CEtPz8YbOLxEneEt3smK5PB1uZffqI=</InverseQ><D>OOUlYq0IfjRKkdjFPLNJDF9FGCWnmrJH+tiRnfzSMQqgvgsePxCGTYSV9v+kdYYN2djUvfjEfwyAdfAjK0QBSwGGaKqDYAapuzgJ1bRzSE9EKHgZkY/g+fuUO6UUeyEdpMUqobQAgYDoooniZPOYi+c+VN/S06Ggq2K1GZ27wifX4em70HZCYhJcMqE8ghhirx9Sar9dKzBqoSGZ0Hqjb/Hk2wpTk2eKOycRlaWVQynfuPocPE4jyxgCARlVIPTYyzfZLCHiJ/y8Fp4/M9m/ebHJyOZoRAPSS+MUZ8RLzZ56cONoq9jrj6aExpZrTDu6E55c1ZCPbYBQqYTEcFy6PQ==</D></RSAKeyValue>";
        }
    }
}
