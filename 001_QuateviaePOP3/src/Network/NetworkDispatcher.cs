/*
 * Shared base for dispatchers: it wraps a NetworkListener, keeps a list of dialogs and routes each
 * received message to the dialog begun on that message's connection. Listener events enter through
 * the protected handlers, which first act on dialogs (aborting on peer errors or closed
 * connections, ending them, feeding them messages) and then re-raise the dispatcher's own events.
 * A subclass must assign listener and hook these handlers before Listen, Send or the state
 * properties are used, and it supplies dialogs through CreateDialog. Close aborts begun dialogs
 * and empties the list.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Quatevia.ePOP3.Network
{
    public abstract class NetworkDispatcher : IDisposable
    {
        public const int AllConnections=0;

        protected NetworkListener listener;

        /// <summary>
        /// Holds every dialog opened, in any state; entries leave only when Close clears the whole
        /// list.
        /// </summary>
        List<NetworkDialog> dialogs;
        public List<NetworkDialog> Dialogs
        {
            get { return dialogs; }
        }
                
        bool freeClosedDialogs=false;
        public bool FreeClosedDialogs
        {
            get { return freeClosedDialogs; }
            set { freeClosedDialogs = value; }
        }

        public NetworkListenerState State
        {
            get { return listener.State; }
        }

        public Exception CrashException
        {
            get { return listener.CrashException; }
        }

        public NetworkListener Listener
        {
            get { return listener; }
        }

        public NetworkDispatcher()
        {
            dialogs = new List<NetworkDialog>();
        }

        public void Listen()
        {
            Listen(null, 0);
        }

        /// <summary>
        /// Any open listener is closed first, which also aborts begun dialogs. A port of 0 falls
        /// back to 3358 only when an address is given, so Listen("localhost", 0) resolves the name
        /// and listens on its first IPv4 address at port 3358.
        /// </summary>
        public void Listen(string _ipAddress, int _port)
        {
            if (listener.State != NetworkListenerState.Closed)
                Close();
            
            // With a null or empty address and no port the listener keeps whatever EndPoint it
            // already has.
            if (_ipAddress != null && _ipAddress.Length > 0)
            {
                IPHostEntry ipHostInfo = Dns.GetHostEntry(_ipAddress);
                // The first IPv4 address the lookup returns is used, since the listener's socket
                // is IPv4.
                IPAddress ipAddress = Array.Find(ipHostInfo.AddressList, a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);

                listener.EndPoint = new IPEndPoint(ipAddress, (_port == 0 ? 3358 : _port));
            }
            else if (_port != 0)
            {
                // Without an address, the port is listened on on every interface.
                listener.EndPoint = new IPEndPoint(IPAddress.Any, _port);
            }
            
            listener.Listen();
        }

        /// <summary>
        /// Messages sent while the listener is Closed are dropped without error.
        /// </summary>
        public void Send(int _connexionId, NetworkMessage _message)
        {
            if(listener.State!=NetworkListenerState.Closed)
				listener.Send(_connexionId, _message);
        }

        /// <summary>
        /// Throws DispatcherException unless the connection exists and is not Disconnected. A
        /// dialog already begun on that connection is aborted first, so the new one becomes the one
        /// OpenedDialogByConnectionId finds. The subclass's CreateDialog picks the dialog from
        /// _dialogType and may return null.
        /// </summary>
        public NetworkDialog OpenDialog(int _connectionId,int _dialogType)
        {
            NetworkConnection connection = listener.ConnectionById(_connectionId);

            if (connection == null)
                throw new DispatcherException(string.Format("Connexion #{0} : la connexion n'existe pas.",_connectionId));

            if (connection.State == NetworkConnectionState.Disconnected)
                throw new DispatcherException(string.Format("Connexion #{0} : la connexion est fermée.", _connectionId));

            NetworkDialog existingDialog = dialogs.Find(d => (d.ConnectionId.Equals(_connectionId)) && (d.State == NetworkDialogState.Begun));

            if (existingDialog != null)
                existingDialog.Abort(new DispatcherException(string.Format("Connexion n°{0} : un dialogue déjà existant a été annulé",existingDialog.ConnectionId)), true);

            return OpenDialog(CreateDialog(_connectionId,_dialogType));
        }

        protected abstract NetworkDialog CreateDialog(int _connectionId, int _dialogType);

		/// <summary>
		/// The dialog is added before Begin, so it is already in the list, and found by connection,
		/// while Begin runs.
		/// </summary>
		public NetworkDialog OpenDialog(NetworkDialog _dialog)
		{
			// A dispatcher that creates no dialog of the asked type opens none, and the peer is
			// told so.
			if (_dialog == null)
			{
				return null;
			}
			dialogs.Add(_dialog);
			_dialog.Begin();

			return _dialog;
		}

        /// <summary>
        /// Only the begun dialog is aborted; the connection is not touched here.
        /// </summary>
        public void CloseDialog(int _connectionId)
        {
            NetworkDialog existingDialog = dialogs.Find(d => d.ConnectionId.Equals(_connectionId) && (d.State == NetworkDialogState.Begun));

            if (existingDialog != null)
                existingDialog.Abort(new DispatcherException("Fermeture forcée du dialogue"), true);
        }

        /// <summary>
        /// The listener is closed before the dialogs are aborted; afterwards all entries, whatever
        /// their state, are dropped.
        /// </summary>
        public virtual void Close()
        {
            listener.Close();
                        
            foreach (NetworkDialog dialog in dialogs)
            {
                if (dialog.State == NetworkDialogState.Begun)
                    dialog.Abort(new DispatcherException("Fermeture forcée du dialogue"), true);
            }
 
            dialogs.Clear();
        }

        /// <summary>
        /// Returns the first begun dialog on the connection in list order, or null; ended and
        /// aborted dialogs are skipped.
        /// </summary>
        public NetworkDialog OpenedDialogByConnectionId(int _connectionId)
        {
            return dialogs.Find(d => (d.ConnectionId.Equals(_connectionId)) && (d.State == NetworkDialogState.Begun));            
        }

        public void DoEvents()
        {
            listener.DoEvents();
        }

        public event NetworkReceptionEventHandler DataReceived;

        /// <summary>
        /// DataReceived subscribers see the data first and can claim it by setting Handled, which
        /// stops all dispatcher handling. Otherwise the data is marked handled, and reset to
        /// unhandled only where the dispatcher cannot place it: a peer error or an end or abort
        /// with no begun dialog, data that is not a NetworkMessage, or a failure with no dialog.
        /// </summary>
        protected virtual void listener_DataReceived(object sender, NetworkDataReceivedEventArgs e)
        {
            if (DataReceived != null)
            {
                DataReceived(sender, e);

                if (e.Handled)
                    return;
            }

            NetworkDialog dialog = OpenedDialogByConnectionId(e.Connection.Id);
            e.Handled = true;

            try
            {
                // A value carrying an Exception is an error report, so it aborts the current
                // dialog with that exception.
                if ((e.ReceivedData is NetworkMessageValue) && (e.ReceivedData as NetworkMessageValue).Value is Exception)
                {
                    if (dialog != null)
                    {
                        NetworkMessageValue valueMessage = (e.ReceivedData as NetworkMessageValue);
                        dialog.Abort((Exception)valueMessage.Value, true);
                    }
                    else
                        e.Handled = false;
                }
                else
                {
                    if (e.ReceivedData is NetworkMessageDialogBegin)
                    {
                        // The peer asked to begin a dialog; the reply is a boolean value telling
                        // it whether this side created one.
                        NetworkDialog newDialog = OpenDialog(e.Connection.Id, (e.ReceivedData as NetworkMessageDialogBegin).DialogType);

                        listener.Send(e.Connection.Id, new NetworkMessageValue(newDialog != null));
                    }
                    else
                    {
                        if (dialog == null)
                        {
                            // An end or abort with no begun dialog gets no error reply.
                            if ((e.ReceivedData is NetworkMessageDialogEnd) || (e.ReceivedData is NetworkMessageDialogAbort))
                            {
                                e.Handled = false;
                                return;
                            }
                        }

                        if (dialog == null)
                        {
                            // Any other message with no begun dialog is answered with an error
                            // value instead of being dropped.
                            Send(e.Connection.Id, new NetworkMessageValue(new DispatcherException(string.Format("Connexion n°{0} : aucun dialogue en cours",e.Connection.Id))));
                        }
                        else
                        {
                            if ((e.ReceivedData is NetworkMessageDialogEnd))
                            {
                                // End and Abort here pass false, where the dispatcher's own aborts
                                // pass true; these come from the peer's message.
                                dialog.End((e.ReceivedData as NetworkMessageDialogEnd).DialogResult,false);
                            }
                            else
                            {
                                if ((e.ReceivedData is NetworkMessageDialogAbort))
                                {
                                    dialog.Abort((e.ReceivedData as NetworkMessageDialogAbort).DialogException,false);
                                }
                                else
                                {
                                    if(e.ReceivedData is NetworkMessage)
                                    {
                                        dialog.Receive(e.ReceivedData as NetworkMessage);
                                    }
                                    else
                                    {
                                        // The error reply names both the received type and
                                        // NetworkMessage.
                                        Send(e.Connection.Id, new NetworkMessageValue(
                                            new DispatcherException(string.Format("Le type {0} n'est pas compatible avec le type {1}",e.ReceivedData.GetType().FullName,typeof(NetworkMessage).FullName))));
                                        e.Handled = false;
                                    }
                                }
                            }                                
                        }
                    }
                }
            }
            catch (Exception x)
            {
                // The wrapped exception, prefixed with the dispatcher's type name, goes to the
                // dialog; with no dialog, the original exception is logged against the remote
                // address instead.
                DispatcherException y = new DispatcherException(String.Format("{0} : {1}", this.GetType().Name, x.Message), x);

                if (dialog == null)
                {
                    listener.AddEventToLog(new NetworkEvent(NetworkEventType.Exception, e.Connection.RemoteIPAdress, x, ""));
                    e.Handled = false;
                }
                else
                {
                    dialog.Abort(y, true);
                }
            }
        }

        public event NetworkListenerStateChangedEventHandler ListenerStateChanged;

        protected virtual void listener_ListenerStateChanged(object sender, NetworkListenerEventArgs e)
        {
            // Raised with the dispatcher as sender, whereas DataReceived passes the listener's
            // sender on.
            if(ListenerStateChanged!=null)
                ListenerStateChanged(this, e);
        }

        public event NetworkConnectionOpenedEventHandler ConnectionOpened;

        protected virtual void listener_ConnectionOpened(object sender, NetworkConnectionOpenedEventArgs e)
        {
            if (ConnectionOpened != null)
            {
                ConnectionOpened(this, e);
            }
        }

        public event NetworkConnectionClosedEventHandler ConnectionClosed;

        protected virtual void listener_ConnectionClosed(object sender, NetworkConnectionEventArgs e)
        {
            // close dialog

            NetworkDialog dialog = OpenedDialogByConnectionId(e.Connection.Id);
            // The dialog is aborted before ConnectionClosed is raised, so subscribers already see
            // it aborted.
            if (dialog != null)
                dialog.Abort(new DispatcherException(string.Format("La connexion {0} est fermée",e.Connection.Id)), true);

            if (ConnectionClosed != null)
                ConnectionClosed(this, e);
        }

        public event NetworkEmissionEventHandler DataSended;

        protected virtual void listener_DataSended(object sender, NetworkDataSendedEventArgs e)
        {
            if (DataSended != null)
                DataSended(this, e);
        }

        public event NetworkConnectionStateChangedEventHandler ConnectionStateChanged;

        protected virtual void listener_ConnectionStateChanged(object sender, NetworkConnectionEventArgs e)
        {
            if (ConnectionStateChanged != null)
                ConnectionStateChanged(this, e);
        }

        /// <summary>
        /// Disposing only calls Close.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }    
}
