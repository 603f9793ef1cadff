/*
 * A WinForms user control for editing an EPOPClientConfiguration. On Load it creates a fresh
 * configuration object and tries to fill it from file, ignoring any failure, then copies it into
 * the controls. Two radio buttons choose between a server IP/port panel and a proxy panel;
 * GetUpdateEnabled shows the matching panel and enables the fields that depend on checkboxes.
 * ConfigurationFromScreen validates the controls and copies them back, throwing
 * InputControlException with the offending control. The test button and TestConnection use that
 * object to open and then close a Basket connection; ConfigurationToFile saves only what the last
 * ConfigurationFromScreen stored.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Quatevia.ePOP3.Api;
using Quatevia.ePOP3.Api.Common;
using Quatevia.ePOP3.Langue.Collections;

namespace Quatevia.ePOP3.UI
{
    /// <summary>Contrôle de saisie des paramètres de configuration du protocole eppsource</summary>
    /// <remarks>L'interface est rendue modal avec la surcharge OnParentChanged</remarks>
    public partial class ConfigurationInterface : System.Windows.Forms.UserControl
    {
        /// <summary>Construction du composant de configuration du protocole client EPOP</summary>
        public ConfigurationInterface()
        {
            //Création de l'interface
            InitializeComponent();
        }
    

        /// <summary>
        /// Disposed in Dispose only when not null; InitializeComponent never assigns it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btnTestConnect;
        private System.Windows.Forms.Panel panelConnexion;
        private System.Windows.Forms.Panel panelDefault;
        private System.Windows.Forms.TextBox txProxyPassword;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.TextBox txProxyUser;
        private System.Windows.Forms.Label labelUser;
        private System.Windows.Forms.CheckBox cbProxtAutentification;
        private System.Windows.Forms.CheckBox cbControlProxy;
        private System.Windows.Forms.TextBox txProxyPort;
        private System.Windows.Forms.Label labelProxyPort;
        private System.Windows.Forms.TextBox txProxyAddress;
        private System.Windows.Forms.Label labelUrlServ;
        private System.Windows.Forms.Panel panelXmlConfig;
        private System.Windows.Forms.TextBox tbEpopServerPort;
        private System.Windows.Forms.Label labelEpopServerPort;
        private System.Windows.Forms.TextBox tbEpopServerIP;
        private System.Windows.Forms.Label labelEpopServerIP;
        private System.Windows.Forms.RadioButton rbWebService;
        private System.Windows.Forms.RadioButton rbDirect;
        private System.Windows.Forms.Button btnHote;
        private System.Windows.Forms.CheckBox cbCryptTransmission;
        private System.Windows.Forms.Button btnDetectProxy;
        private System.Windows.Forms.GroupBox groupBoxConnexion;
    

        /// <summary>Création des contrôles de l'interface</summary>
        private void InitializeComponent()
        {
            this.btnTestConnect = new System.Windows.Forms.Button();
            this.panelConnexion = new System.Windows.Forms.Panel();
            this.rbWebService = new System.Windows.Forms.RadioButton();
            this.panelDefault = new System.Windows.Forms.Panel();
            this.txProxyPassword = new System.Windows.Forms.TextBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.txProxyUser = new System.Windows.Forms.TextBox();
            this.labelUser = new System.Windows.Forms.Label();
            this.cbProxtAutentification = new System.Windows.Forms.CheckBox();
            this.cbControlProxy = new System.Windows.Forms.CheckBox();
            this.txProxyPort = new System.Windows.Forms.TextBox();
            this.labelProxyPort = new System.Windows.Forms.Label();
            this.txProxyAddress = new System.Windows.Forms.TextBox();
            this.labelUrlServ = new System.Windows.Forms.Label();
            this.rbDirect = new System.Windows.Forms.RadioButton();
            this.panelXmlConfig = new System.Windows.Forms.Panel();
            this.cbCryptTransmission = new System.Windows.Forms.CheckBox();
            this.btnHote = new System.Windows.Forms.Button();
            this.tbEpopServerPort = new System.Windows.Forms.TextBox();
            this.labelEpopServerPort = new System.Windows.Forms.Label();
            this.tbEpopServerIP = new System.Windows.Forms.TextBox();
            this.labelEpopServerIP = new System.Windows.Forms.Label();
            this.btnDetectProxy = new System.Windows.Forms.Button();
            this.groupBoxConnexion = new System.Windows.Forms.GroupBox();
            this.panelConnexion.SuspendLayout();
            this.panelDefault.SuspendLayout();
            this.panelXmlConfig.SuspendLayout();
            this.groupBoxConnexion.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnTestConnect
            // 
            this.btnTestConnect.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnTestConnect.Location = new System.Drawing.Point(340, 3);
            this.btnTestConnect.Name = "btnTestConnect";
            this.btnTestConnect.Size = new System.Drawing.Size(75, 23);
            this.btnTestConnect.TabIndex = 2;
            this.btnTestConnect.Text = "";
            this.btnTestConnect.UseVisualStyleBackColor = true;
            this.btnTestConnect.Click += new System.EventHandler(this.btnTestConnect_Click);
            // 
            // panelConnexion
            // 
            this.panelConnexion.Controls.Add(this.rbWebService);
            this.panelConnexion.Controls.Add(this.panelDefault);
            this.panelConnexion.Controls.Add(this.rbDirect);
            this.panelConnexion.Controls.Add(this.panelXmlConfig);
            this.panelConnexion.Location = new System.Drawing.Point(8, 16);
            this.panelConnexion.Name = "panelConnexion";
            this.panelConnexion.Size = new System.Drawing.Size(339, 212);
            this.panelConnexion.TabIndex = 0;
            // 
            // rbWebService
            // 
            this.rbWebService.AutoSize = true;
            this.rbWebService.Location = new System.Drawing.Point(8, 8);
            this.rbWebService.Name = "rbWebService";
            this.rbWebService.Size = new System.Drawing.Size(110, 17);
            this.rbWebService.TabIndex = 0;
            this.rbWebService.TabStop = true;
            this.rbWebService.Text = "";
            this.rbWebService.UseVisualStyleBackColor = true;
            this.rbWebService.CheckedChanged += new System.EventHandler(this.rbWebService_CheckedChanged);
            // 
            // panelDefault
            // 
            this.panelDefault.BackColor = System.Drawing.Color.Transparent;
            this.panelDefault.Controls.Add(this.txProxyPassword);
            this.panelDefault.Controls.Add(this.labelPassword);
            this.panelDefault.Controls.Add(this.txProxyUser);
            this.panelDefault.Controls.Add(this.labelUser);
            this.panelDefault.Controls.Add(this.cbProxtAutentification);
            this.panelDefault.Controls.Add(this.cbControlProxy);
            this.panelDefault.Controls.Add(this.txProxyPort);
            this.panelDefault.Controls.Add(this.labelProxyPort);
            this.panelDefault.Controls.Add(this.txProxyAddress);
            this.panelDefault.Controls.Add(this.labelUrlServ);
            this.panelDefault.Location = new System.Drawing.Point(28, 132);
            this.panelDefault.Name = "panelDefault";
            this.panelDefault.Size = new System.Drawing.Size(364, 208);
            this.panelDefault.TabIndex = 3;
            // 
            // txProxyPassword
            // 
            this.txProxyPassword.Location = new System.Drawing.Point(122, 144);
            this.txProxyPassword.Name = "txProxyPassword";
            this.txProxyPassword.PasswordChar = '*';
            this.txProxyPassword.Size = new System.Drawing.Size(124, 20);
            this.txProxyPassword.TabIndex = 5;
            // 
            // labelPassword
            // 
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(35, 147);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(71, 13);
            this.labelPassword.TabIndex = 18;
            this.labelPassword.Text = "";
            // 
            // txProxyUser
            // 
            this.txProxyUser.Location = new System.Drawing.Point(122, 118);
            this.txProxyUser.Name = "txProxyUser";
            this.txProxyUser.Size = new System.Drawing.Size(124, 20);
            this.txProxyUser.TabIndex = 4;
            // 
            // labelUser
            // 
            this.labelUser.AutoSize = true;
            this.labelUser.Location = new System.Drawing.Point(35, 121);
            this.labelUser.Name = "labelUser";
            this.labelUser.Size = new System.Drawing.Size(53, 13);
            this.labelUser.TabIndex = 17;
            this.labelUser.Text = "";
            // 
            // cbProxtAutentification
            // 
            this.cbProxtAutentification.AutoSize = true;
            this.cbProxtAutentification.Location = new System.Drawing.Point(19, 91);
            this.cbProxtAutentification.Name = "cbProxtAutentification";
            this.cbProxtAutentification.Size = new System.Drawing.Size(237, 17);
            this.cbProxtAutentification.TabIndex = 3;
            this.cbProxtAutentification.Text = "";
            this.cbProxtAutentification.UseVisualStyleBackColor = true;
            this.cbProxtAutentification.CheckedChanged += new System.EventHandler(this.cbProxtAutentification_CheckedChanged);
            // 
            // cbControlProxy
            // 
            this.cbControlProxy.AutoSize = true;
            this.cbControlProxy.Location = new System.Drawing.Point(1, 10);
            this.cbControlProxy.Name = "cbControlProxy";
            this.cbControlProxy.Size = new System.Drawing.Size(233, 17);
            this.cbControlProxy.TabIndex = 0;
            this.cbControlProxy.Text = "";
            this.cbControlProxy.UseVisualStyleBackColor = true;
            this.cbControlProxy.CheckedChanged += new System.EventHandler(this.cbControlProxy_CheckedChanged);
            // 
            // txProxyPort
            // 
            this.txProxyPort.Location = new System.Drawing.Point(93, 58);
            this.txProxyPort.Name = "txProxyPort";
            this.txProxyPort.Size = new System.Drawing.Size(64, 20);
            this.txProxyPort.TabIndex = 2;
            this.txProxyPort.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.KeyPressEventPortAccess);
            // 
            // labelProxyPort
            // 
            this.labelProxyPort.AutoSize = true;
            this.labelProxyPort.Location = new System.Drawing.Point(18, 61);
            this.labelProxyPort.Name = "labelProxyPort";
            this.labelProxyPort.Size = new System.Drawing.Size(58, 13);
            this.labelProxyPort.TabIndex = 12;
            this.labelProxyPort.Text = "";
            // 
            // txProxyAddress
            // 
            this.txProxyAddress.Location = new System.Drawing.Point(93, 32);
            this.txProxyAddress.Name = "txProxyAddress";
            this.txProxyAddress.Size = new System.Drawing.Size(218, 20);
            this.txProxyAddress.TabIndex = 1;
            // 
            // labelUrlServ
            // 
            this.labelUrlServ.AutoSize = true;
            this.labelUrlServ.Location = new System.Drawing.Point(18, 35);
            this.labelUrlServ.Name = "labelUrlServ";
            this.labelUrlServ.Size = new System.Drawing.Size(72, 13);
            this.labelUrlServ.TabIndex = 10;
            this.labelUrlServ.Text = "";
            // 
            // rbDirect
            // 
            this.rbDirect.AutoSize = true;
            this.rbDirect.Location = new System.Drawing.Point(132, 8);
            this.rbDirect.Name = "rbDirect";
            this.rbDirect.Size = new System.Drawing.Size(136, 17);
            this.rbDirect.TabIndex = 1;
            this.rbDirect.TabStop = true;
            this.rbDirect.Text = "";
            this.rbDirect.UseVisualStyleBackColor = true;
            this.rbDirect.CheckedChanged += new System.EventHandler(this.rbWebService_CheckedChanged);
            // 
            // panelXmlConfig
            // 
            this.panelXmlConfig.BackColor = System.Drawing.Color.Transparent;
            this.panelXmlConfig.Controls.Add(this.cbCryptTransmission);
            this.panelXmlConfig.Controls.Add(this.btnHote);
            this.panelXmlConfig.Controls.Add(this.tbEpopServerPort);
            this.panelXmlConfig.Controls.Add(this.labelEpopServerPort);
            this.panelXmlConfig.Controls.Add(this.tbEpopServerIP);
            this.panelXmlConfig.Controls.Add(this.labelEpopServerIP);
            this.panelXmlConfig.Location = new System.Drawing.Point(8, 32);
            this.panelXmlConfig.Name = "panelXmlConfig";
            this.panelXmlConfig.Size = new System.Drawing.Size(300, 86);
            this.panelXmlConfig.TabIndex = 2;
            // 
            // cbCryptTransmission
            // 
            this.cbCryptTransmission.AutoSize = true;
            this.cbCryptTransmission.Location = new System.Drawing.Point(2, 64);
            this.cbCryptTransmission.Name = "cbCryptTransmission";
            this.cbCryptTransmission.Size = new System.Drawing.Size(236, 17);
            this.cbCryptTransmission.TabIndex = 5;
            this.cbCryptTransmission.Text = "";
            this.cbCryptTransmission.UseVisualStyleBackColor = true;
            this.cbCryptTransmission.CheckedChanged += new System.EventHandler(this.cbCryptTransmission_CheckedChanged);
            // 
            // btnHote
            // 
            this.btnHote.Location = new System.Drawing.Point(216, 34);
            this.btnHote.Name = "btnHote";
            this.btnHote.Size = new System.Drawing.Size(75, 23);
            this.btnHote.TabIndex = 2;
            this.btnHote.Text = "";
            this.btnHote.UseVisualStyleBackColor = true;
            this.btnHote.Click += new System.EventHandler(this.btnHote_Click);
            // 
            // tbEpopServerPort
            // 
            this.tbEpopServerPort.Location = new System.Drawing.Point(124, 35);
            this.tbEpopServerPort.Name = "tbEpopServerPort";
            this.tbEpopServerPort.Size = new System.Drawing.Size(88, 20);
            this.tbEpopServerPort.TabIndex = 1;
            // 
            // labelEpopServerPort
            // 
            this.labelEpopServerPort.AutoSize = true;
            this.labelEpopServerPort.Location = new System.Drawing.Point(0, 39);
            this.labelEpopServerPort.Name = "labelEpopServerPort";
            this.labelEpopServerPort.Size = new System.Drawing.Size(96, 13);
            this.labelEpopServerPort.TabIndex = 2;
            this.labelEpopServerPort.Text = "";
            // 
            // tbEpopServerIP
            // 
            this.tbEpopServerIP.Location = new System.Drawing.Point(124, 7);
            this.tbEpopServerIP.Name = "tbEpopServerIP";
            this.tbEpopServerIP.Size = new System.Drawing.Size(130, 20);
            this.tbEpopServerIP.TabIndex = 0;
            // 
            // labelEpopServerIP
            // 
            this.labelEpopServerIP.AutoSize = true;
            this.labelEpopServerIP.Location = new System.Drawing.Point(0, 11);
            this.labelEpopServerIP.Name = "labelEpopServerIP";
            this.labelEpopServerIP.Size = new System.Drawing.Size(111, 13);
            this.labelEpopServerIP.TabIndex = 0;
            this.labelEpopServerIP.Text = "";
            // 
            // btnDetectProxy
            // 
            this.btnDetectProxy.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnDetectProxy.Location = new System.Drawing.Point(340, 31);
            this.btnDetectProxy.Name = "btnDetectProxy";
            this.btnDetectProxy.Size = new System.Drawing.Size(75, 56);
            this.btnDetectProxy.TabIndex = 19;
            this.btnDetectProxy.Text = "";
            this.btnDetectProxy.UseVisualStyleBackColor = true;
            this.btnDetectProxy.Click += new System.EventHandler(this.btnDetectProxy_Click);
            // 
            // groupBoxConnexion
            // 
            this.groupBoxConnexion.Controls.Add(this.panelConnexion);
            this.groupBoxConnexion.Location = new System.Drawing.Point(0, -6);
            this.groupBoxConnexion.Name = "groupBoxConnexion";
            this.groupBoxConnexion.Size = new System.Drawing.Size(334, 228);
            this.groupBoxConnexion.TabIndex = 20;
            this.groupBoxConnexion.TabStop = false;
            // 
            // ConfigurationInterface
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.groupBoxConnexion);
            this.Controls.Add(this.btnDetectProxy);
            this.Controls.Add(this.btnTestConnect);
            this.Name = "ConfigurationInterface";
            this.Size = new System.Drawing.Size(428, 349);
            this.Load += new System.EventHandler(this.ConfigurationInterface_Load);
            this.panelConnexion.ResumeLayout(false);
            this.panelConnexion.PerformLayout();
            this.panelDefault.ResumeLayout(false);
            this.panelDefault.PerformLayout();
            this.panelXmlConfig.ResumeLayout(false);
            this.panelXmlConfig.PerformLayout();
            this.groupBoxConnexion.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    

        // Gestion de l'interface de définition de la configuration
        #region Intialisation

        /// <summary>Chargement de la configuration à l'activation de l'interface</summary>
        private void ConfigurationInterface_Load(object sender, EventArgs e)
        {
            // Skips loading and reading the configuration file while the control is hosted in the
            // designer.
            if (!DesignMode)
            {
                // Replaces any object given earlier through the Configuration property, so a value
                // set before Load is lost.
                _epop_configuration = new EPOPClientConfiguration();
                try
                {
                    // Any load failure is swallowed, so the screen shows the defaults of the new
                    // object instead.
                    this.ConfigurationFromFile();
                }
                catch
                { }
                this.ConfigurationToScreen();

                //positionnement du panneau proxy
                panelDefault.Left = panelXmlConfig.Left;
                // Both panels share one position; GetUpdateEnabled keeps only one of them visible
                // at a time.
                panelDefault.Top = panelXmlConfig.Top;
            }
        }

        /// <summary>Chargement du contrôle</summary>
        protected override void OnLoad(EventArgs e)
        {
            // The base call raises the Load event, which is what runs ConfigurationInterface_Load.
            base.OnLoad(e);
        }
        #endregion

        #region "Transfert des données entre objet et variables internes"

        /// <summary>Chargement des propriétés de l'objet interne de configuration dans les contrôles de l'interface</summary>
        public void ConfigurationToScreen()
        {
            // Tells cbCryptTransmission_CheckedChanged that the checkbox is being set by code, so
            // it shows no tooltip; the finally block clears the flag even if a property read
            // throws.
            _loading_config = true;
            try
            {
                // rbDirect is checked when DirectConnect is false and rbWebService when it is
                // true; each assignment raises CheckedChanged and refreshes the panels.
                rbDirect.Checked = !_epop_configuration.DirectConnect;
                rbWebService.Checked = _epop_configuration.DirectConnect;
                //Accès ecopsource
                tbEpopServerIP.Text = _epop_configuration.EpopServerIP;
                // A port of 0 shows as an empty box; 3358 shows as "3358".
                tbEpopServerPort.Text = _epop_configuration.EpopServerPort == 0 ? String.Empty : _epop_configuration.EpopServerPort.ToString();
                //Paramétrage de l'accès internet au travers d'un proxy
                cbControlProxy.Checked = _epop_configuration.UseProxy;
                txProxyAddress.Text = _epop_configuration.ProxyHost;
                // Same rule as the server port: 0 becomes an empty text.
                txProxyPort.Text = _epop_configuration.ProxyPort == 0 ? String.Empty : _epop_configuration.ProxyPort.ToString();
                cbProxtAutentification.Checked = _epop_configuration.UseProxyAutentification;
                txProxyUser.Text = _epop_configuration.ProxyUser;
                txProxyPassword.Text = _epop_configuration.ProxyPassword;
                //Cryptage de la transmission
                cbCryptTransmission.Checked = _epop_configuration.EncryptTransmission;
                //Affichage des éléments
                GetUpdateEnabled();
            }
            finally
            {
                _loading_config = false;
            }
        }

        /// <summary>Chargement des contrôles dans l'objet interne de paramétrage</summary>
        public void ConfigurationFromScreen()
        {
            // Runs without the IP check; TestConnection calls the overload with true.
            ConfigurationFromScreen(false);
        }
        /// <summary>Chargement des contrôles dans l'objet interne de paramétrage</summary>
        public void ConfigurationFromScreen(bool _checkIP)
        {
            //Vérification des champs
            System.Net.IPAddress _ip_address;

            // The IP is checked only when asked for and only in rbDirect mode; text is trimmed
            // first, so "  " counts as empty.
            if (_checkIP && rbDirect.Checked)
            {
                if (tbEpopServerIP.Text.Trim().Equals(String.Empty))
                    throw new InputControlException(IPMessage.I(28), tbEpopServerIP);
                // Only a literal address that IPAddress.TryParse accepts passes; a host name is
                // rejected here.
                if (!System.Net.IPAddress.TryParse(tbEpopServerIP.Text.Trim(), out _ip_address))
                    throw new InputControlException(IPMessage.I(124), tbEpopServerIP);
            }

            int _port = 0;
            // 2^16 = 65536, so the accepted ports are 1 to 65535; "0", "65536" or "" all fail, and
            // the limit is appended to the message.
            int _maxport = (int)Math.Pow(2, 16);
            if (rbDirect.Checked)
            {
                // The server port is required only in rbDirect mode.
                if (!int.TryParse(tbEpopServerPort.Text, out _port) || _port <= 0 || _port >= _maxport)
                    throw new InputControlException(IPMessage.I(348) + _maxport, tbEpopServerPort);
            }

            // Proxy fields are checked only in web-service mode with the proxy box ticked; every
            // check throws before any assignment, so failing input leaves the configuration object
            // unchanged.
            if (rbWebService.Checked && cbControlProxy.Checked)
            {
                if (txProxyAddress.Text.Trim().Equals(String.Empty))
                    throw new InputControlException(IPMessage.I(550), txProxyAddress);
                // Reuses _port; its value is read again below, so nothing depends on it here.
                if (!int.TryParse(txProxyPort.Text, out _port) || _port <= 0 || _port >= _maxport)
                    throw new InputControlException(IPMessage.I(582) + _maxport, txProxyPort);
            }

            // DirectConnect is stored as the web-service radio state, the same mapping
            // ConfigurationToScreen reads.
            _epop_configuration.DirectConnect = rbWebService.Checked;
            //Accès au serveur
            _epop_configuration.EpopServerIP = tbEpopServerIP.Text;
            // Parsed again because the check above is skipped in web-service mode; text that is
            // not a number is saved as 0.
            _epop_configuration.EpopServerPort = int.TryParse(tbEpopServerPort.Text, out _port) ? _port : 0;
            //Accès au WebService de transmission
            _epop_configuration.UseProxy = cbControlProxy.Checked;
            // The host text is kept even when the proxy is off, while the port below is forced to
            // 0 in that case.
            _epop_configuration.ProxyHost = txProxyAddress.Text;
            _epop_configuration.ProxyPort = cbControlProxy.Checked && int.TryParse(txProxyPort.Text, out _port) ? _port : 0;
            _epop_configuration.UseProxyAutentification = cbProxtAutentification.Checked;
            _epop_configuration.ProxyUser = txProxyUser.Text;
            // User and password are copied whether or not authentication is ticked.
            _epop_configuration.ProxyPassword = txProxyPassword.Text;
            //Cryptage de transmission
            _epop_configuration.EncryptTransmission = cbCryptTransmission.Checked;
        }
        #endregion

        #region "Transfert les données de la configuration interne entre interface et fichier de configuration"

        /// <summary>Charge la configuration à partir du fichier de configuration</summary>
        public void ConfigurationFromFile()
        {
            // Fills the current object in place; ConfigurationToScreen must follow to show the
            // values.
            _epop_configuration.LoadFromFile();
        }

        /// <summary>Ecriture du fichier de configuration à partir des objets de paramétrage interne</summary>
        public void ConfigurationToFile()
        {
            // Writes the object as it is, so ConfigurationFromScreen must run first for edits on
            // screen to be saved.
            _epop_configuration.SaveToFile();
        }
        #endregion

        #region "Mise à jour de l'interface"
        /// <summary>Maintient à jours les objets activés de l'interface</summary>
        private void GetUpdateEnabled()
        {
            // The radio buttons pick which panel is shown; the detect button belongs to the proxy
            // panel and follows it.
            panelXmlConfig.Visible = rbDirect.Checked;
            panelDefault.Visible = rbWebService.Checked;
            // Enabled states below are updated even while their panel is hidden, so they are right
            // when it reappears.
            btnDetectProxy.Visible = rbWebService.Checked;

            //Configuration proxy
            bool _b_enabled = cbControlProxy.Checked;
            labelUrlServ.Enabled = _b_enabled;
            txProxyAddress.Enabled = _b_enabled;
            labelProxyPort.Enabled = _b_enabled;
            txProxyPort.Enabled = _b_enabled;
            cbProxtAutentification.Enabled = _b_enabled;

            // User and password need both boxes: proxy on and authentication off enables address,
            // port and the auth box, but not the credentials.
            _b_enabled = _b_enabled && cbProxtAutentification.Checked;
            labelUser.Enabled = _b_enabled;
            txProxyUser.Enabled = _b_enabled;
            labelPassword.Enabled = _b_enabled;
            txProxyPassword.Enabled = _b_enabled;
        }
        #endregion

        #region "Evement de formulaire"

        /// <summary>Gestion de l'événement bouton Test</summary>
        private void btnTestConnect_Click(object sender, EventArgs e)
        {
            // The cursor goes back to Default in the finally block, before either catch shows its
            // message.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.AppStarting;
            try
            {
                try
                {
                    //Contrôle du contenu
                    ConfigurationFromScreen();

                    //Effectue les tests
                    TestConnection();

                    //Si on arrive jusque là c'est ce n'est des exceptions
                    MessageAffiche.MessageInfo(_get_form_text(), IPMessage.I(626));
                }
                finally
                {
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                }
            }
            catch (InputControlException _ice)
            {
                // Focuses the control carried by the exception and shows the message as a tooltip
                // on it.
                _ice.InputControl.Focus();
                MessageAffiche.MesssageToolTip("", _ice.Message, _ice.InputControl);
            }
            catch (Exception ex)
            {
                // Any other failure, including a connection error from TestConnection, is shown
                // with the parent form title.
                MessageAffiche.MessageError(_get_form_text(), ex.Message);
            }
        }

        /// <summary>Positionnement du propriétaire de l'interface en mode modal</summary>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            _parentform = this.ParentForm;
        }
        #endregion

        #region "Méthodes d'accès aux fonctions métiers complémentaires"

        /// <summary>Accesoire pour le test de la connection internet</summary>
        public void TestConnection()
        {
            // Stays null if the Basket constructor throws, so the finally block knows whether to
            // disconnect.
            Basket BskTest = null;
            //Contrôle du contenu
            ConfigurationFromScreen(true);
            try
            {
                //Prépare une tache
                BskTest = new Basket(_epop_configuration.TempPath);

                // DirectConnect true (the web-service radio) connects by URL with the proxy
                // settings; false connects to the server IP and port with the encryption flag.
                if (_epop_configuration.DirectConnect)
                {
                    BskTest.Connect(
                        _epop_configuration.EpmsiURL,
                        _epop_configuration.EpmsiUser,
                        _epop_configuration.EpmsiPassword,
                        _epop_configuration.UseProxy,
                        _epop_configuration.ProxyHost,
                        _epop_configuration.ProxyPort,
                        _epop_configuration.UseProxyAutentification,
                        _epop_configuration.ProxyUser,
                        _epop_configuration.ProxyPassword);
                }
                else
                {
                    BskTest.Connect(
                        _epop_configuration.EpopServerIP,
                        _epop_configuration.EpopServerPort,
                        _epop_configuration.EpmsiUser,
                        _epop_configuration.EpmsiPassword,
                        _epop_configuration.EncryptTransmission);
                }
                // Any exception from the test propagates to the caller after the finally block
                // disconnects.
                BskTest.Transmitter.TestURL();
            }
            finally
            {
                if (BskTest != null) BskTest.Disconnect();
            }
        }
        #endregion

        #region "Déclaration des évènements greffés à l'interface"
        /// <summary>Récupération des objets de configuration</summary>
        public EPOPClientConfiguration Configuration
        {
            get { return _epop_configuration; }
            // Replaces the object without refreshing the controls; call ConfigurationToScreen to
            // show the new values.
            set { _epop_configuration = value; }
        }

        /// <summary>Titre du formulaire parent</summary>
        private string _get_form_text()
        {
            // Returns an empty title when the control is not placed on a form.
            if (this.ParentForm != null)
                return this.ParentForm.Text;
            return String.Empty;
        }

        /// <summary>Gestion des chnagements d'options utilisateur</summary>
        private void rbWebService_CheckedChanged(object sender, EventArgs e)
        {
            // Wired to both radio buttons, so one switch runs it twice, once for each button that
            // changes.
            GetUpdateEnabled();
        }

        private void KeyPressEventPortAccess(object sender, KeyPressEventArgs e)
        {
            // Keeps digits and control keys such as Backspace; any other typed character becomes
            // '\0' and is dropped.
            if (!(Char.IsDigit(e.KeyChar) || Char.IsControl(e.KeyChar)))
                e.KeyChar = '\0';
        }

        /// <summary>Gestion des chnagements d'options utilisateur</summary>
        private void cbControlProxy_CheckedChanged(object sender, EventArgs e)
        {
            GetUpdateEnabled();
        }

        /// <summary>Gestion des chnagements d'options utilisateur</summary>
        private void cbProxtAutentification_CheckedChanged(object sender, EventArgs e)
        {
            GetUpdateEnabled();
        }

        /// <summary>Bouton valeur Hote</summary>
        private void btnHote_Click(object sender, EventArgs e)
        {
            // Puts 3358 in the server port box and leaves the IP as it is.
            tbEpopServerPort.Text = 3358.ToString();
        }

        /// <summary>Gestion des chnagements d'options utilisateur</summary>
        private void cbCryptTransmission_CheckedChanged(object sender, EventArgs e)
        {
            // Shows the tooltip only when the user ticks the box, not while ConfigurationToScreen
            // is loading values.
            if (cbCryptTransmission.Checked && !_loading_config)
                MessageAffiche.MesssageToolTip("", IPMessage.I(666), cbCryptTransmission);
        }

        /// <summary>Gestion de l'événement proxy click</summary>
        private void btnDetectProxy_Click(object sender, EventArgs e)
        {
            // Clears all proxy fields first, so when no system proxy is found the proxy stays off
            // with empty fields.
            cbControlProxy.Checked = false;
            txProxyAddress.Text = String.Empty;
            txProxyPort.Text = String.Empty;
            txProxyUser.Text = String.Empty;
            txProxyPassword.Text = String.Empty;

            // Sets credentials on the process-wide default proxy, which affects every later
            // request that uses it.
            System.Net.WebRequest.DefaultWebProxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
            // Reads the proxy configured in the operating system settings.
            System.Net.IWebProxy _proxy_setting = System.Net.WebRequest.GetSystemWebProxy();
            // Without a system proxy the address is bypassed, and GetProxy would return it.
            if (_proxy_setting != null && !_proxy_setting.IsBypassed(new Uri("http://www.proxycheck.example")))
            {
                Uri _system_proxy = _proxy_setting.GetProxy(new Uri("http://www.proxycheck.example"));

                //check
                cbControlProxy.Checked = true;
                txProxyAddress.Text = _system_proxy.AbsoluteUri.TrimEnd('/').TrimEnd('\\').Replace(":" + _system_proxy.Port.ToString(), "");
                txProxyPort.Text = _system_proxy.Port.ToString();
                // Authentication is reset and is ticked again only if a user name is found below.
                cbProxtAutentification.Checked = false;

                // Try to get system credentials for the specified Uri
                if (System.Net.WebRequest.DefaultWebProxy.Credentials != null)
                {
                    // Asks for Basic credentials for the test address; user and password are
                    // filled only when the user name is not empty.
                    System.Net.NetworkCredential _system_crentials = System.Net.WebRequest.DefaultWebProxy.Credentials.GetCredential(new Uri("http://www.proxycheck.example"), "Basic");
                    if (_system_crentials != null && _system_crentials.UserName != String.Empty)
                    {
                        //chek
                        cbProxtAutentification.Checked = true;
                        txProxyUser.Text = _system_crentials.UserName;
                        txProxyPassword.Text = _system_crentials.Password;
                    }
                }
            }
        }

        /// <summary>Libération des ressources</summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes components only when called from Dispose() and not from a finalizer; the
            // base class then releases the child controls.
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        #endregion

        #region "Champs locaux"

        private System.Windows.Forms.Form _parentform;
        /// <summary>
        /// The one configuration object that the screen, file and test methods all read and write.
        /// </summary>
        private EPOPClientConfiguration _epop_configuration;
        /// <summary>
        /// True only while ConfigurationToScreen is running.
        /// </summary>
        private bool _loading_config;

        #endregion
    
    }
}
