/*
 * Client side of the dispatcher: it owns a NetworkClientListener, opens outgoing connections and
 * runs remote requests as dialogs. CallServerMethod and InstanciateServerObject each build a
 * dialog, open it through the base OpenDialog, then block the calling thread until the dialog
 * leaves the Begun state, and return its Result. Dialog requests arriving from the peer get no
 * dialog here, because CreateDialog yields null, so the base handler replies false to them.
 */
using System;
using System.Reflection;

namespace Quatevia.ePOP3.Network
{
	public class NetworkClientDispatcher : NetworkDispatcher
    {
        public NetworkClientListener ClientListener
        {
            get { return listener as NetworkClientListener; }
        }

        protected override NetworkDialog CreateDialog(int _connectionId,int _dialogType)
        {
            return null;
        }

        /// <summary>
        /// The listener is created here and each of its events is routed into the base class
        /// handlers; the base members that read listener, such as State, Listen and Send, depend on
        /// this having run.
        /// </summary>
        public NetworkClientDispatcher()
        {
            listener= new NetworkClientListener();
            listener.DataReceived += listener_DataReceived;
            listener.ConnectionOpened += listener_ConnectionOpened;
            listener.ConnectionClosed += listener_ConnectionClosed;
            listener.ListenerStateChanged += listener_ListenerStateChanged;
			listener.ConnectionStateChanged += listener_ConnectionStateChanged;
			listener.DataSended += listener_DataSended;
        }

        public int Connect(string _ipAddress, int _port)
        {
            NetworkConnection conn=ClientListener.Connect(_ipAddress, _port);
            return conn.Id;
        }

        public object CallServerMethod(int _connectionId, int _objectId, MethodInfo _methodInfo, object[] _parametersValues)
        {
            NetworkClientMethodCallDialog d = new NetworkClientMethodCallDialog(this, _connectionId, _objectId, _methodInfo, _parametersValues);
            OpenDialog(d);

            // The loop pumps listener.DoEvents on the calling thread so that replies handled there
            // can move the dialog out of Begun; the call does not return until that happens.
            while (d.State == Quatevia.ePOP3.Network.NetworkDialogState.Begun)
                listener.DoEvents();

            return d.Result;
        }

        public object InstanciateServerObject(int _connectionId, string _typeName, Type[] _argsType, object[] _argsValues)
        {
            NetworkClientObjectInstanciationDialog d = new NetworkClientObjectInstanciationDialog(this, _connectionId, _typeName, _argsType, _argsValues);
            OpenDialog(d);

            while (d.State == Quatevia.ePOP3.Network.NetworkDialogState.Begun)
                listener.DoEvents();

            return d.Result;        
        }

        public void SetServerProperty(int _connectionId, int _objectId, NetworkMessagePropertyHeader _propertyHeader)
        {
            
        }

        public object GetServerProperty(int _connectionId, int _objectId, NetworkMessagePropertyHeader _propertyHeader)
        {
            return null;
        }
    }   
}
