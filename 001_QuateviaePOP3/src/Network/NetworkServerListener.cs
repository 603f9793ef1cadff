using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;

namespace Quatevia.ePOP3.Network
{
    /// <summary>
    /// Classe prenant en charge l'écoute serveur
    /// </summary>
    public class NetworkServerListener : NetworkListener
    {
        // Liste des adresses IP autorisées
        private List<String> allowedAdresses = new List<String>();
        // Autoriser l'accès à tous les clients
        private Boolean allowAllClients;
        /// <summary>
        /// Méthode de construction des ressources
        /// </summary>
        override protected void Activate()
        {
            // Création de l'EndPoint de connexion initial
            IPEndPoint iPEndPoint = (this.endPoint == null) ? new IPEndPoint(IPAddress.Any, 3358) : new IPEndPoint(this.endPoint.Address, this.endPoint.Port);

            // Création du Socket et liaison à l'EndPoint
            this.listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // With no endpoint set, the socket binds to every IPv4 interface on port 3358.
            // Otherwise it uses a copy of the endpoint that was set.
            this.listener.Bind(iPEndPoint);
        }

        /// <summary>
        /// Méthode destinée à démarrer l'écoute au niveau du thread
        /// </summary>
        override protected void InternalListen()
        {
            // A crash left from an earlier run is cleared, so Listen only reacts to a failure in
            // this run.
            this.crashException = null;
            try
            {
                try
                {
                    // Démarrage de la connexion
                    this.ListenerStateChange(NetworkListenerState.Connecting);
                    this.Activate();

                    // Démarrage de l'écoute
                    this.ListenerStateChange(NetworkListenerState.Listening);
                    // The state becomes Listening before listen and the first accept.
                    // AcceptCallback needs that state to keep accepting.
                    this.listener.Listen(100);
                    this.listener.BeginAccept(new AsyncCallback(this.AcceptCallback), this.listener);

                    // Attente de la clôture
                    this.WorkConnections();
                    this.DoEvents();
                }
                finally
                {
                    // Whatever happens, the socket and connections are released and the state
                    // reaches Closed. Clearing closingNeeded also ends the wait in Close.
                    this.DeActivate();
                    this.closingNeeded = false;
                    this.ListenerStateChange(NetworkListenerState.Closed);
                }
            }
            catch (Exception exc)
            {
                // Exceptions from setup or from the finally block are stored for Listen to rethrow
                // instead of ending the thread.
                this.crashException = exc;
                this.DoEvents();
            }
        }

        /// <summary>
        /// Méthode appelée en cas d'ouverture d'une connexion
        /// Cette méthode est appelée en premier et gère la classe de base
        /// </summary>
        /// <param name="_connection">Connexion à l'origine de l'ouverture</param>
        override protected Boolean ListenerConnectionOpened(NetworkConnection _connection)
        {
            // The permitted list holds address strings without the port, compared exactly.
            // AllowAllClients skips the check.
            Boolean accept = (AllowAllClients) || (allowedAdresses.IndexOf(((IPEndPoint)_connection.Socket.RemoteEndPoint).Address.ToString()) >= 0);
            DoListenerConnectionOpened(_connection, ref accept);
            return accept;
        }

        /// <summary>
        /// Constructeur de la classe
        /// </summary>
        public NetworkServerListener()
        {
            this.connectionCounter = 1;
        }

        /// <summary>
        /// Propriété de manipulation des adresses IP autorisées
        /// </summary>
        public List<String> AllowedClients { get => allowedAdresses; }

        /// <summary>
        /// Propriété déterminant si tous les clients sont autorisés
        /// </summary>
        public Boolean AllowAllClients { get => allowAllClients; set => allowAllClients = value; }
    }
}
