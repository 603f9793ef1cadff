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
    }
}
