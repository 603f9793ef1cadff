using System;
using System.Net;
using System.Net.Sockets;

namespace Quatevia.ePOP3.Network
{
    /// <summary>
    /// The client side of the relay: Listen starts the thread that works the connections, and
    /// Connect opens a connection to a server and waits for its authorization.
    /// </summary>
    public class NetworkClientListener : NetworkListener
    {
        override protected void InternalListen()
        {
            this.crashException = null;
            try
            {
                try
                {
                    this.ListenerStateChange(NetworkListenerState.Connecting);
                    this.ListenerStateChange(NetworkListenerState.Listening);
                    this.WorkConnections();
                }
                finally
                {
                    this.DeActivate();
                    this.closingNeeded = false;
                    this.ListenerStateChange(NetworkListenerState.Closed);
                }
            }
            catch (Exception exc)
            {
                this.crashException = exc;
            }
        }

        /// <summary>
        /// Opens a connection to the server; returns it once the server has authorized it, and
        /// throws when the server refuses it or does not answer within 10 seconds.
        /// </summary>
        public NetworkConnection Connect(string _ipAddress, int _port)
        {
            if (State != NetworkListenerState.Listening)
            {
                throw new NetworkException("Le client n'est pas à l'écoute.");
            }
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.ReceiveBufferSize = 1024 * 256;
            socket.Connect(new IPEndPoint(IPAddress.Parse(_ipAddress), _port == 0 ? 3358 : _port));
            NetworkConnection connection = FindOrAddConnection(socket);
            if (!ListenerConnectionOpened(connection))
            {
                CloseConnection(connection);
                throw new NetworkException(String.Format("Connexion refusée vers {0}", connection.RemoteIPAdress));
            }
            DateTime start = DateTime.Now;
            while (!connection.Autorized && connection.Connected && (DateTime.Now - start).TotalSeconds < 10)
            {
                DoEvents();
            }
            if (!connection.Autorized)
            {
                Exception refus = connection.AbortException;
                CloseConnection(connection);
                throw refus ?? new NetworkException(String.Format("Le serveur {0} n'a pas autorisé la connexion.", connection.RemoteIPAdress));
            }
            return connection;
        }
    }
}
