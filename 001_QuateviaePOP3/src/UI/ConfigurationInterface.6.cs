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
        /// <summary>
        /// This container stays null unless the designer adds non-visual components. Dispose checks
        /// it for null before disposing.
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
        /// <summary>
        /// Both radio buttons sit in panelConnexion, so Windows Forms keeps them mutually
        /// exclusive. Both are wired to the same CheckedChanged handler, so the panel layout
        /// refreshes on either change.
        /// </summary>
        private System.Windows.Forms.RadioButton rbWebService;
        private System.Windows.Forms.RadioButton rbDirect;
        private System.Windows.Forms.Button btnHote;
        private System.Windows.Forms.CheckBox cbCryptTransmission;
        /// <summary>
        /// The button is shown only in web-service mode, as set by GetUpdateEnabled.
        /// </summary>
        private System.Windows.Forms.Button btnDetectProxy;
        private System.Windows.Forms.GroupBox groupBoxConnexion;
    }
}
