using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Threading;
using System.IO;

namespace Quatevia.ePOP3.Network
{
    /// <summary>
    /// Classe abstraite représentant le réseau du côté réception
    /// </summary>
    public abstract class NetworkListener : IDisposable
    {
        // Compteur d'identifiants de connexion à attribuer
        protected Int32 connectionCounter;
        // Liste des connexions disponible ou disponibles
        protected List<NetworkConnection> connections;
        // Socket en écoute
        protected Socket listener;
        // Endpoint pour l'écoute et la réception des connexions
        protected IPEndPoint endPoint;
        // Etat courant de l'écoute
        protected NetworkListenerState state;
        // Indique si la fermete est demandée
        protected Boolean closingNeeded;
        // Détermine si les fichiers sont effacés une fois la connexion fermée
        private Boolean deleteUploadedFiles = true;

        // Thread contenant le code d'écoute
        protected Thread listeningThread;
        // Journal d'événements (peut être nul)
        private NetworkEventLog eventLog;
        /// <summary>
        /// Ids of connections whose close has already been handled, so the closing work runs at
        /// most once per id and CloseConnection skips them.
        /// </summary>
        private List<Int32> connectionsClosed = new List<Int32>();
        // Contient la dernière exception survenue dans le thread
        protected Exception crashException;

        // Evénement déclenché à la réception de données
        private NetworkReceptionEventHandler dataReceived;
        // Evénement déclenché à l'envoi de données
        private NetworkEmissionEventHandler dataSended;
        // Evénement déclenché en cas de changement d'état d'une connexion
        private NetworkConnectionStateChangedEventHandler connectionStateChanged;
        // Evénement déclenché en cas de changement d'état de l'écouteur
        private NetworkListenerStateChangedEventHandler listenerStateChanged;
        // Evénement déclenché en cas d'ouverture d'une connexion
        private NetworkConnectionOpenedEventHandler connectionOpened;
        // Evénement déclenché en cas de fermeture d'une connexion
        private NetworkConnectionClosedEventHandler connectionClosed;

        /// <summary>
        /// Méthode de destruction des ressources utilisées par la classe.
        /// Cette méthode ferme toutes les connexions ouvertes puis ferme l'écouteur si nécessaire.
        /// </summary>
        virtual protected void DeActivate()
        {
            if (State != NetworkListenerState.Closed)
            {
                if (Connections.Count > 0)
                {
                    // This works on a copy so that close handlers that change Connections do not
                    // break the walk.
                    List<NetworkConnection> list = Connections.GetRange(0, Connections.Count);
                    Int32 i = 0;
                    while (list.Count > i)
                    {
                        try
                        {
                            // On success the item is removed and i stays the same. On failure i
                            // moves past that item, so each connection is tried once and the loop
                            // always ends.
                            CloseConnection(list[i]);
                            list.RemoveAt(i);
                        }
                        catch
                        {
                            i++;
                        }
                    }
                    list.Clear();
                    // The list is emptied even when some closes threw, so no connection outlives
                    // DeActivate.
                    Connections.Clear();
                }
                // The socket is closed only if the state is not Closed. Calling DeActivate again
                // after the finally block in InternalListen does nothing.
                if (listener != null)
                {
                    listener.Close();
                    listener = null;
                }
            }
        }

        /// <summary>
        /// Méthode de création des ressources (non implémentée, implémentation dans les classes dérivées)
        /// </summary>
        virtual protected void Activate()
        {
        }

        /// <summary>
        /// Méthode invoquée pour démarrer l'écoute au niveau du thread (non implémentée, implémentation dans les classes dérivées)
        /// </summary>
        virtual protected void InternalListen()
        {
        }

        /// <summary>
        /// Méthode invoquée pour déconnecter des connexions une fois fermé (non implémentée, implémentation dans les classes dérivées)
        /// </summary>
        virtual protected void InternalDisconnect()
        {
        }

        /// <summary>
        /// The listening thread's work until Close asks it to stop: each connection in turn
        /// handles what it received.
        /// </summary>
        protected void WorkConnections()
        {
            while (!this.closingNeeded)
            {
                // This works on a snapshot, because AcceptCallback adds connections from
                // other threads during the loop.
                NetworkConnection[] connectionList;
                lock (Connections)
                {
                    connectionList = Connections.ToArray();
                }
                // Boucle permettant de faire travailler toutes les connexions
                foreach (NetworkConnection connection in connectionList)
                {
                    if (connection != null)
                    {
                        connection.Listen();
                    }
                }

                // Déconnexion de la classe de base
                this.InternalDisconnect();

                // Boucle à vide
                this.DoEvents();
            }
        }

        /// <summary>
        /// Méthode de rappel pour la connexion d'un client
        /// </summary>
        /// <param name="ar">Données</param>
        protected void AcceptCallback(IAsyncResult ar)
        {
            // Accepts that complete after the state leaves Listening are not ended, and no new
            // accept is posted. That stops the accept chain.
            if (State == NetworkListenerState.Listening)
            {
                Socket socket = (Socket)ar.AsyncState;
                // A client that drops at once makes the accept or the greeting throw: that is
                // logged, and the next accept is posted all the same.
                try
                {
                    Socket opened = socket.EndAccept(ar);
                    // Ajoute une connexion si elle n'existe pas déjà
                    NetworkConnection connection = FindOrAddConnection(opened);
                    // Test de l'acceptation de la nouvelle connexion
                    if (ListenerConnectionOpened(connection))
                    {
                        connection.Send(new NetworkMessageConnectionAutorization());
                    }
                    else
                    {
                        // The rejection message reaches the client before the close, so it can tell a
                        // refusal from a network drop.
                        connection.Send(
                            new NetworkPacket(
                            new NetworkMessageConnectionAbort(
                            new NetworkException(String.Format("Connexion rejetée à partir de {0}", connection.RemoteIPAdress)))));
                        CloseConnection(connection);
                        // This removes the rejected connection from the list. Connections are normally
                        // kept after they close, so that ConnectionById still finds them.
                        Connections.Remove(connection);
                    }
                }
                catch (Exception ex)
                {
                    AddEventToLog(new NetworkEvent(NetworkEventType.Exception, "", ex, ""));
                }
                // Each accept posts the next one, so clients are accepted one after another and
                // none are missed while this one is handled.
                socket.BeginAccept(new AsyncCallback(AcceptCallback), socket);
            }
        }

        /// <summary>
        /// Méthode utilisée lors de la connexion (réception) d'un client afin de créer une instance de <see cref="NetworkConnection"/> correspondant
        /// </summary>
        /// <param name="cnxSocket">Socket correspondant au client</param>
        protected NetworkConnection FindOrAddConnection(Socket cnxSocket)
        {
            foreach (NetworkConnection connection in Connections)
            {
                // Sockets are compared by reference, so the same socket object is never wrapped
                // twice.
                if (connection.Socket == cnxSocket)
                {
                    return connection;
                }
            }
            // 1024 * 256 = 262,144 bytes of receive buffer for each client socket.
            cnxSocket.ReceiveBufferSize = 1024 * 256;
			// Ids start at 1 and grow by one. They are never reused within one listener, even
			// after a connection is removed.
			NetworkConnection conn = new NetworkConnection(connectionCounter++, cnxSocket);
			// Accepts add connections while the listening thread goes through them.
			lock(Connections)
			{
				Connections.Add(conn);
			}
			conn.DataReceived += new NetworkReceptionEventHandler(connection_DataReceived);
			conn.DataSended += new NetworkEmissionEventHandler(connection_DataSended);
			conn.StateChanged += new NetworkConnectionStateChangedEventHandler(connection_ConnectionStateChanged);
			conn.Closed += new NetworkConnectionClosedEventHandler(connection_ConnectionClosed);
			return conn;
        }

        /// <summary>
        /// Méthode de rappel pour la gestion du changement d'état d'une connexion
        /// </summary>
        /// <param name="sender">L'instance qui déclenche l'événement</param>
        /// <param name="args">Données d'appel</param>
        private void connection_ConnectionStateChanged(Object sender, NetworkConnectionEventArgs args)
        {
            if (connectionStateChanged != null)
            {
                connectionStateChanged(this, args);
            }
        }

        /// <summary>
        /// Méthode de rappel pour la gestion de l'envoi des données
        /// </summary>
        /// <param name="sender">L'instance qui déclenche l'événement</param>
        /// <param name="args">Données d'appel</param>
        private void connection_DataSended(Object sender, NetworkDataSendedEventArgs args)
        {
            AddEventToLog(new NetworkEvent(NetworkEventType.DataSent, args.Connection.RemoteIPAdress, args.SendedData, ""));
            if (dataSended != null)
            {
                dataSended(this, args);
            }
        }

        private void connection_ConnectionClosed(Object sender, NetworkConnectionEventArgs args)
        {
            // A connection can raise Closed more than once; recording its id first means later
            // raises skip the file deletion and the notification.
            if (connectionsClosed.IndexOf(args.Connection.Id) < 0)
            {
                connectionsClosed.Add(args.Connection.Id);

                if (deleteUploadedFiles)
                {
                    foreach (String fileName in args.Connection.UploadedFiles)
                    {
                        try
                        {
                            if (File.Exists(fileName))
                            {
                                File.Delete(fileName);
                                // Directory.Delete removes only an empty folder, so it throws when
                                // the upload folder still holds other files; the empty catch
                                // swallows that and the loop moves on to the next file.
                                Directory.Delete(Path.GetDirectoryName(fileName));
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                // Only connections still in the list notify subscribers. A connection rejected in
                // AcceptCallback is removed from the list, so its close is not reported as a
                // closed client.
                if (Connections.IndexOf(args.Connection) >= 0)
                {
                    ListenerConnectionClosed(args.Connection);
                }
            }
        }

        /// <summary>
        /// Méthode de rappel pour la gestion de la réception des données
        /// </summary>
        /// <param name="sender">L'instance qui déclenche l'événement</param>
        /// <param name="args">Données d'appel</param>
        private void connection_DataReceived(Object sender, NetworkDataReceivedEventArgs args)
        {
            AddEventToLog(new NetworkEvent(NetworkEventType.DataReceived, args.Connection.RemoteIPAdress, args.ReceivedData, ""));
            if (dataReceived != null)
            {
                dataReceived(this, args);
            }
        }

        /// <summary>
        /// Méthode utilisée pour indiquer qu'une tentative de connexion a été faite
        /// </summary>
        /// <param name="_address">Adresse IP indiquant la source de la connexion</param>
        /// <param name="_exception">Exception résultant de la tentative de connexion</param>
        protected NetworkConnection AddFailedConnection(string _address, Exception _exception)
        {
            // A failed attempt takes an id and a list entry like a real connection. It has no
            // socket, so its events are not wired up.
            NetworkConnection connection = new NetworkConnection(connectionCounter++, _address, _exception);
            Connections.Add(connection);
            return connection;
        }

        /// <summary>
        /// Méthode appelée en cas de changement d'état de l'écouteur
        /// Cette méthode est appelée en premier et gère la classe de base (ajout dans le journal d'évènement)
        /// </summary>
        /// <param name="_state">Nouvel état de l'écouteur</param>
        virtual protected void ListenerStateChange(NetworkListenerState _state)
        {
            DoListenerStateChange(_state);
        }

        /// <summary>
        /// Méthode appelée en cas de changement d'état de l'écouteur
        /// Cette méthode est appelée après la classe de base
        /// </summary>
        /// <param name="_state">Nouvel état de l'écouteur</param>
        virtual protected void DoListenerStateChange(NetworkListenerState _state)
        {
            // Setting the state it already has does nothing: no log entry and no event.
            if (state != _state)
            {
                try
                {
                    if (_state == NetworkListenerState.Listening)
                    {
                        // Only the Listening and Closed transitions are logged. Errors from the
                        // log are ignored so that the state still changes.
                        AddEventToLog(new NetworkEvent(NetworkEventType.ListenerOpened, "", EndPoint == null ? "" : "Endpoint=" + EndPoint.ToString(), ""));
                    }
                    else if (_state == NetworkListenerState.Closed)
                    {
                        AddEventToLog(new NetworkEvent(NetworkEventType.ListenerClosed, "", "", ""));
                    }
                }
                catch
                {
                }
                // The state is stored before subscribers are told, so handlers that read State see
                // the new value.
                state = _state;

                if (listenerStateChanged != null)
                {
                    listenerStateChanged(this, new NetworkListenerEventArgs(this));
                }
            }
        }

        /// <summary>
        /// Méthode appelée en cas de déconnexion d'un client
        /// Cette méthode est appelée en premier et gère la classe de base (ajout dans le journal d'évènement)
        /// </summary>
        /// <param name="_connection">Connexion à l'origine de la déconnexion</param>
        virtual protected void ListenerConnectionClosed(NetworkConnection _connection)
        {
            DoListenerConnectionClosed(_connection);
        }

        /// <summary>
        /// Méthode appelée en cas de déconnexion d'un client
        /// Cette méthode est appelée après la classe de base
        /// </summary>
        /// <param name="_connection">Connexion à l'origine de la déconnexion</param>
        virtual protected void DoListenerConnectionClosed(NetworkConnection _connection)
        {
            if (connectionClosed != null)
            {
                connectionClosed(this, new NetworkConnectionEventArgs(_connection));
            }
            AddEventToLog(new NetworkEvent(NetworkEventType.ConnectionClosed, _connection.RemoteIPAdress, "Id=" + _connection.Id.ToString(), ""));
        }

        /// <summary>
        /// Méthode appelée en cas d'ouverture d'une connexion
        /// Cette méthode est appelée en premier et gère la classe de base
        /// </summary>
        /// <param name="_connection">Connexion à l'origine de l'ouverture</param>
        virtual protected Boolean ListenerConnectionOpened(NetworkConnection _connection)
        {
            // By default the base class accepts every connection. Subscribers to ConnectionOpened
            // can still turn that around.
            Boolean accept = true;
            DoListenerConnectionOpened(_connection, ref accept);
            return accept;
        }

        /// <summary>
        /// Méthode appelée en cas d'ouverture d'une connexion
        /// Cette méthode est appelée après la classe de base
        /// </summary>
        /// <param name="_connection">Connexion à l'origine de l'ouverture</param>
        /// <param name="_acceptConnection">Indique si la connexion est acceptée ou non</param>
        virtual protected void DoListenerConnectionOpened(NetworkConnection _connection, ref Boolean _acceptConnection)
        {
            if (connectionOpened != null)
            {
                NetworkConnectionOpenedEventArgs args = new NetworkConnectionOpenedEventArgs(_connection, _acceptConnection);
                connectionOpened(this, args);
                // The last handler's decision wins, because every handler shares the same args
                // object.
                _acceptConnection = args.AcceptConnection;
            }
            if (_acceptConnection)
            {
                AddEventToLog(new NetworkEvent(NetworkEventType.ConnectionOpened, _connection.RemoteIPAdress, "Id=" + _connection.Id.ToString(), ""));
            }
            else
            {
                AddEventToLog(new NetworkEvent(NetworkEventType.ConnectionRejected, _connection.RemoteIPAdress, _connection.RemoteIPAdress + " refusée", ""));
            }
        }

        /// <summary>
        /// Méthode démarrant le thread d'écoute.
        /// Le démarrage de l'écoute renvoie également le décompte du temps d'attente pour le démarrage effectif de l'activité de l'écouteur
        /// </summary>
        public void Listen()
        {
            // Calling Listen again while a thread exists does nothing. Close clears the field so
            // that listening can start again.
            if (listeningThread == null)
            {
                closingNeeded = false;
                listeningThread = new Thread(new ThreadStart(InternalListen));
                listeningThread.Name = "Network";
                listeningThread.Priority = ThreadPriority.Normal;
                // This is a foreground thread, so it keeps the process alive until Close ends it.
                listeningThread.IsBackground = false;
                listeningThread.Start();
                Boolean timeOut = false;
                // 100,000,000 ticks of 100 ns each is 10 seconds to wait for the listening thread
                // to reach the Listening state.
                Int64 tickTimeOut = 100000000;
                DateTime start = DateTime.Now;
                // This loop busy-waits without sleeping. It ends on Listening, on a crash stored
                // by the thread, or after 10 seconds.
                do
                {
                    if (State == NetworkListenerState.Listening)
                    {
                        break;
                    }
                    timeOut = (DateTime.Now.Ticks - start.Ticks) > tickTimeOut;
                }
                while (!timeOut && (CrashException == null));
                // This short pause lets the thread store CrashException before it is checked
                // below.
                DoEvents();
                if (CrashException != null)
                {
                    // This rethrows the exception caught on the listening thread on the caller's
                    // thread, so Listen fails the same way the thread did.
                    throw CrashException;
                }
                if (timeOut)
                {
                    // Close stops the thread that never reached Listening, so a later Listen can
                    // start a new one, because Close clears listeningThread.
                    Close();
                    throw new NetworkException("Temps d'attente dépassé pour l'ouverture de l'écouteur");
                }
            }
        }

        /// <summary>
        /// Méthode d'envoi des données vers une connexion depuis son identifiant
        /// </summary>
        /// <param name="_connectionId">Identifiant de la connexion à utiliser</param>
        /// <param name="_dataToSend">Données à envoyer</param>
        virtual public void Send(Int32 _connectionId, ISerializable _dataToSend)
        {
            // Sending is refused only in the Closed state. Connecting, Listening and Closing still
            // allow sends to connections that exist.
            if (state == NetworkListenerState.Closed)
            {
                throw new NetworkException("Pas de connexion disponible pour l'envoi des données.");
            }
            NetworkConnection connection = ConnectionById(_connectionId);
            if (connection == null)
            {
                throw new NetworkException(String.Format("Pas de connexion d'identifiant {0}.", _connectionId.ToString()));
            }
            connection.Send(_dataToSend);
        }

        /// <summary>
        /// Méthode de fermeture de l'écoute et des connexions de l'écouteur
        /// </summary>
        virtual public Boolean Close()
        {
            // Closing an already closed listener returns at once, so Dispose can be called more
            // than once.
            if (State == NetworkListenerState.Closed)
            {
                return true;
            }
            ListenerStateChange(NetworkListenerState.Closing);

            // This enumerates the live list. A handler that adds or removes connections during a
            // close would make the enumeration throw.
            foreach (NetworkConnection connection in Connections)
            {
                if (connection.State != NetworkConnectionState.Closed)
                {
                    CloseConnection(connection);
                }
            }

            // 500 rounds of about 10 ms each give the listening thread roughly 5 seconds to see
            // closingNeeded and leave its loop.
            Int32 wait = 500;
            // Setting the flag here, after the connections are closed, ends the loop in
            // InternalListen. The thread's finally block clears the flag again, and that ends this
            // wait early.
            closingNeeded = true;
            while (closingNeeded && wait > 0)
            {
                Thread.Sleep(10);
                Thread.SpinWait(10);
                wait--;
            }
            closingNeeded = false;
            if (listeningThread != null)
            {
                if (listeningThread.IsAlive)
                {
                    // If the thread is still running after the wait, it is aborted. Its finally
                    // block still runs DeActivate and moves the state to Closed.
                    listeningThread.Abort();
                }
            }
            listeningThread = null;
            return true;
        }

        /// <summary>
        /// Méthode permettant d'ajouter un élément dans le journal d'événements
        /// </summary>
        /// <param name="_event">L'événement à ajouter</param>
        public void AddEventToLog(NetworkEvent _event)
        {
            if ((eventLog != null) && (_event != null))
            {
                eventLog.AddEvent(_event);
            }
        }

        /// <summary>
        /// Méthode de fermeture d'une connexion depuis son identifiant
        /// </summary>
        /// <param name="_connectionId">Identifiant de la connexion à utiliser</param>
        public void CloseConnection(Int32 _connectionId)
        {
            NetworkConnection conn = ConnectionById(_connectionId);
            if (conn != null)
            {
                CloseConnection(conn);
            }
        }

        /// <summary>
        /// Méthode de fermeture d'une connexion depuis son objet correspondant
        /// </summary>
        /// <param name="_connection">La connexion à fermer</param>
        public void CloseConnection(NetworkConnection _connection)
        {
            // Connections whose close has already been handled are skipped, so Close is not called
            // on them again.
            if ((_connection != null) && (connectionsClosed.IndexOf(_connection.Id) < 0))
            {
                _connection.Close();
            }
        }

        /// <summary>
        /// Méthode de temporisation permettienant l'actualisation du thread
        /// </summary>
        public void DoEvents()
        {
            Thread.Sleep(1);
        }

        /// <summary>
        /// Méthode renvoyant une connexion depuis son identifiant
        /// </summary>
        /// <param name="_connectionId">Identifiant de la connexion souhaitée</param>
        /// <returns>La connexion souhaitée si elle existe, null sinon</returns>
        public NetworkConnection ConnectionById(Int32 _connectionId)
        {
            // This returns the first entry with that id, or null if there is none.
            return Connections.Find(delegate(NetworkConnection item)
                {
                    return item.Id.Equals(_connectionId);
                }
            );
        }

        /// <summary>
        /// Méthode renvoyant une connexion depuis l'adresse IP correspondante
        /// </summary>
        /// <param name="_address">Adresse IP souhaitée</param>
        /// <returns>La connexion souhaitée si elle existe, null sinon</returns>
        public NetworkConnection ConnectionByAddress(String _address)
        {
            return Connections.Find(delegate(NetworkConnection item)
                {
                    // This compares the text exactly, so the address must be written the same way
                    // as RemoteIPAdress.
                    return item.RemoteIPAdress.Equals(_address);
                }
            );
        }

        /// <summary>
        /// Etat du réseau côté réception
        /// </summary>
        public NetworkListenerState State { get => state; }

        /// <summary>
        /// Point d'écoute (sa modification libère les ressources en cours)
        /// </summary>
        public IPEndPoint EndPoint
        {
            get => endPoint;
            set
            {
                // Changing the endpoint first closes the connections and the socket, and drops
                // them. The new value is used by the next Activate.
                DeActivate();
                endPoint = value;
            }
        }

        /// <summary>
        /// Liste des connexion coté réception
        /// </summary>
        public List<NetworkConnection> Connections { get => connections; }

        /// <summary>
        /// Détermine si les fichiers envoyés sont supprimés lors la déconnexion du client
        /// </summary>
        public Boolean DeleteUploadedFiles { get => deleteUploadedFiles; set => deleteUploadedFiles = value; }

        /// <summary>
        /// Propriété contenant le fichier de log (peut être nulle)
        /// </summary>
        public NetworkEventLog EventLog { get => eventLog; set => eventLog = value; }

        /// <summary>
        /// Propriété utilisée pour stocker les exceptions du thread
        /// </summary>
        public Exception CrashException { get => crashException; }

        /// <summary>
        /// Propriété de détermination de l'existence d'une ou plusieurs connexions
        /// </summary>
        public Boolean HasOpenedConnections { get => Connections.Find(delegate(NetworkConnection item) { return item.State != NetworkConnectionState.Closed; }) != null; }

        /// <summary>
        /// Evenement déclenché lors de la réception de données
        /// </summary>
        public event NetworkReceptionEventHandler DataReceived
        {
            add
            {
                // Adding and removing handlers uses compare-and-swap. If another thread changes
                // the delegate between reading and writing, the loop tries again, so no
                // subscription is lost without a lock.
                NetworkReceptionEventHandler handler = dataReceived;
                NetworkReceptionEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    NetworkReceptionEventHandler newHandler = (NetworkReceptionEventHandler)Delegate.Combine(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref dataReceived, newHandler, prevHandler);
                }
                while (handler != prevHandler);
            }
            remove
            {
                // This uses the same compare-and-swap retry as add. Removing a handler that is not
                // present leaves the delegate unchanged.
                NetworkReceptionEventHandler handler = dataReceived;
                NetworkReceptionEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    NetworkReceptionEventHandler newHandler = (NetworkReceptionEventHandler)Delegate.Remove(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref dataReceived, newHandler, prevHandler);
                }
                while (handler != prevHandler);
            }
        }

        /// <summary>
        /// Evenement déclenché lors de l'envoi de données
        /// </summary>
        public event NetworkEmissionEventHandler DataSended
        {
            add
            {
                NetworkEmissionEventHandler handler = dataSended;
                NetworkEmissionEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    NetworkEmissionEventHandler newHandler = (NetworkEmissionEventHandler)Delegate.Combine(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref dataSended, newHandler, prevHandler);
                }
                while (handler != prevHandler);
            }
            remove
            {
                NetworkEmissionEventHandler handler = dataSended;
                NetworkEmissionEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    NetworkEmissionEventHandler newHandler = (NetworkEmissionEventHandler)Delegate.Remove(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref dataSended, newHandler, prevHandler);
                }
                while (handler != prevHandler);
            }
        }

        /// <summary>
        /// Evenement déclenché lors du changement d'état d'une connexion
        /// </summary>
        public event NetworkConnectionStateChangedEventHandler ConnectionStateChanged
        {
            add
            {
                NetworkConnectionStateChangedEventHandler handler = connectionStateChanged;
                NetworkConnectionStateChangedEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    NetworkConnectionStateChangedEventHandler newHandler = (NetworkConnectionStateChangedEventHandler)Delegate.Combine(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref connectionStateChanged, newHandler, prevHandler);
                }
                while (handler != prevHandler);
            }
            remove
            {
                NetworkConnectionStateChangedEventHandler handler = connectionStateChanged;
                NetworkConnectionStateChangedEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    NetworkConnectionStateChangedEventHandler newHandler = (NetworkConnectionStateChangedEventHandler)Delegate.Remove(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref connectionStateChanged, newHandler, prevHandler);
                }
                while (handler != prevHandler);
            }
        }

        /// <summary>
        /// Evenement déclenché lors du changement d'état de l'écouteur
        /// </summary>
        public event NetworkListenerStateChangedEventHandler ListenerStateChanged
        {
            add
            {
                NetworkListenerStateChangedEventHandler handler = listenerStateChanged;
                NetworkListenerStateChangedEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    NetworkListenerStateChangedEventHandler newHandler = (NetworkListenerStateChangedEventHandler)Delegate.Combine(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref listenerStateChanged, newHandler, prevHandler);
                }
                while (handler != prevHandler);
            }
            remove
            {
                NetworkListenerStateChangedEventHandler handler = listenerStateChanged;
                NetworkListenerStateChangedEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    NetworkListenerStateChangedEventHandler newHandler = (NetworkListenerStateChangedEventHandler)Delegate.Remove(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref listenerStateChanged, newHandler, prevHandler);
                }
                while (handler != prevHandler);
            }
        }

        /// <summary>
        /// Evenement déclenché lors de l'ouverture d'une connexion
        /// </summary>
        public event NetworkConnectionOpenedEventHandler ConnectionOpened
        {
            add
            {
                NetworkConnectionOpenedEventHandler handler = connectionOpened;
                NetworkConnectionOpenedEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    NetworkConnectionOpenedEventHandler newHandler = (NetworkConnectionOpenedEventHandler)Delegate.Combine(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref connectionOpened, newHandler, prevHandler);
                }
                while (handler != prevHandler);
            }
            remove
            {
                NetworkConnectionOpenedEventHandler handler = connectionOpened;
                NetworkConnectionOpenedEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    NetworkConnectionOpenedEventHandler newHandler = (NetworkConnectionOpenedEventHandler)Delegate.Remove(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref connectionOpened, newHandler, prevHandler);
                }
                while (handler != prevHandler);
            }
        }

        /// <summary>
        /// Evenement déclenché lors de la fermeture d'une connexion
        /// </summary>
        public event NetworkConnectionClosedEventHandler ConnectionClosed
        {
            add
            {
                NetworkConnectionClosedEventHandler handler = connectionClosed;
                NetworkConnectionClosedEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    NetworkConnectionClosedEventHandler newHandler = (NetworkConnectionClosedEventHandler)Delegate.Combine(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref connectionClosed, newHandler, prevHandler);
                }
                while (handler != prevHandler);
            }
            remove
            {
                NetworkConnectionClosedEventHandler handler = connectionClosed;
                NetworkConnectionClosedEventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    NetworkConnectionClosedEventHandler newHandler = (NetworkConnectionClosedEventHandler)Delegate.Remove(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref connectionClosed, newHandler, prevHandler);
                }
                while (handler != prevHandler);
            }
        }

        /// <summary>
        /// Méthode publique déclenchant une fermeture de connexion
        /// </summary>
        public void Dispose()
        {
            this.Close();
        }

        /// <summary>
        /// Constructeur de la classe
        /// </summary>
        protected NetworkListener()
        {
            // Ids start at 1.
            connectionCounter = 1;
            connections = new List<NetworkConnection>();
        }
    }
}
