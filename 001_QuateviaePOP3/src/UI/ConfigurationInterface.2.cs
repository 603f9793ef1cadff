using System.Windows.Forms;
using Quatevia.ePOP3.Api.Common;
using Quatevia.ePOP3.Api;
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
    }
}
