 
namespace Quatevia.ePOP3.Network
{
    /// <summary>
    /// Dialogue pour la récupération d'une propriété sur le serveur de l' ePOP3Network
    /// </summary>
    public class NetworkServerPropertyGetDialog : NetworkServerDialog
    {
        #region Constructeurs
 
        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="_dispatcher">Dispatcher</param>
        /// <param name="_connexionId">Objet connexion</param>
        public NetworkServerPropertyGetDialog(NetworkServerDispatcher _dispatcher, int _connexionId)
            : base(_dispatcher, _connexionId)
        {
        }
 
        #endregion

        /// <summary>
        /// The header names the property; the dialog ends with its value.
        /// </summary>
        protected override void OnReceive(NetworkMessage _message)
        {
            NetworkMessagePropertyHeader header = _message as NetworkMessagePropertyHeader;
            if (header == null)
            {
                base.OnReceive(_message);
            }
            // CallPropertyGet throws a DispatcherException when the object or a readable property
            // is not found, so the dialog only ends here with a value that was actually read.
            End(ServerDispatcher.CallPropertyGet(ConnectionId, header.ObjectId, header).Value, true);
        }
    }
}
