/*
 * Runs the message exchanges of one connection as a small state machine: Begin moves a dialog from
 * Created to Begun, and Receive, End and Abort act only while it is Begun, so a late message or a
 * second End or Abort is ignored. On the client side, a NetworkClientDialog sends
 * NetworkMessageDialogBegin and waits for the server's true reply. It then sends a header and one
 * NetworkMessageValue per parameter. On the server side, a NetworkServerHeaderDialog collects that
 * header and those values and hands them to the NetworkServerDispatcher, then ends with the
 * outcome. An exception thrown while beginning or receiving aborts the dialog and is reported to
 * the peer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Quatevia.ePOP3.Network
{
    /// <summary>
    /// An exchange of messages on one connection, opened by the dispatcher. It ends with a result
    /// or aborts with an exception; with _notifyPeer the other side is told
    /// (NetworkMessageDialogEnd / NetworkMessageDialogAbort).
    /// </summary>
    public abstract class NetworkDialog
    {
        /// <summary>
        /// Each Send goes through this dispatcher with connectionId, so a dialog only ever talks on
        /// the connection it was opened for.
        /// </summary>
        private readonly NetworkDispatcher dispatcher;
        private readonly int connectionId;
        private NetworkDialogState state = NetworkDialogState.Created;
        /// <summary>
        /// Set by End to the result, or by Abort to the exception. A dialog that ended with null
        /// looks the same here as one still running, so read State as well.
        /// </summary>
        private object result;

        protected NetworkDialog(NetworkDispatcher _dispatcher, int _connectionId)
        {
            dispatcher = _dispatcher;
            connectionId = _connectionId;
        }

        public int ConnectionId { get { return connectionId; } }
        public NetworkDialogState State { get { return state; } }
        /// <summary>The dialog's result once ended, or the exception that aborted it.</summary>
        public object Result { get { return result; } }
        protected NetworkDispatcher Dispatcher { get { return dispatcher; } }

        public void Begin()
        {
            // The state is set before OnBegin runs, so an Abort raised from inside OnBegin finds
            // the dialog Begun and takes effect.
            state = NetworkDialogState.Begun;
            try
            {
                OnBegin();
            }
            catch (Exception ex)
            {
                Abort(ex, true);
            }
        }

        public void End(object _result, bool _notifyPeer)
        {
            if (state != NetworkDialogState.Begun)
            {
                return;
            }
            // The state changes to Ended only after the send. If sending the end message throws
            // inside Receive, the dialog is still Begun, so Receive's catch can still abort it and
            // report the failure.
            result = _result;
            if (_notifyPeer)
            {
                Send(new NetworkMessageDialogEnd(_result));
            }
            state = NetworkDialogState.Ended;
        }

        public void Abort(Exception _exception, bool _notifyPeer)
        {
            if (state != NetworkDialogState.Begun)
            {
                return;
            }
            result = _exception;
            // The state becomes Aborted before the peer is told, so anything received and any End
            // attempted from here on is ignored.
            state = NetworkDialogState.Aborted;
            if (_notifyPeer)
            {
                try
                {
                    Send(new NetworkMessageDialogAbort(_exception));
                }
                catch
                {
                    // The peer may be gone already; the dialog is aborted all the same.
                }
            }
        }

        public void Receive(NetworkMessage _message)
        {
            if (state != NetworkDialogState.Begun)
            {
                return;
            }
            try
            {
                OnReceive(_message);
            }
            catch (Exception ex)
            {
                // A TargetInvocationException, as reflection's Invoke throws, is replaced by its
                // inner exception, so the peer is sent the failure of the invoked code itself.
                Abort(ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex, true);
            }
        }

        protected void Send(NetworkMessage _message)
        {
            dispatcher.Send(connectionId, _message);
        }

        /// <summary>
        /// Does nothing by default, so a server dialog just waits for the client's messages; the
        /// client dialog overrides it to send the begin message.
        /// </summary>
        protected virtual void OnBegin()
        {
        }

        /// <summary>
        /// Called only while Begun. Throwing here aborts the dialog and notifies the peer, which is
        /// how subclasses refuse an unexpected message.
        /// </summary>
        protected abstract void OnReceive(NetworkMessage _message);
    }

    #region Côté serveur

    /// <summary>A dialog the server opens when a client begins one.</summary>
    public abstract class NetworkServerDialog : NetworkDialog
    {
        protected NetworkServerDialog(NetworkServerDispatcher _dispatcher, int _connexionId)
            : base(_dispatcher, _connexionId)
        {
        }

        protected NetworkServerDispatcher ServerDispatcher { get { return (NetworkServerDispatcher)Dispatcher; } }

        protected override void OnReceive(NetworkMessage _message)
        {
            // Receive catches this, so an unexpected message aborts the dialog and the client is
            // sent a NetworkMessageDialogAbort.
            throw new DispatcherException(string.Format("Message {0} inattendu dans le dialogue {1}.", _message.GetType().Name, GetType().Name));
        }
    }

    /// <summary>
    /// Receives a header and then the values of its parameters, one NetworkMessageValue each;
    /// with the last one, Complete runs and the dialog ends with what it returns.
    /// </summary>
    public abstract class NetworkServerHeaderDialog<THeader> : NetworkServerDialog where THeader : NetworkMessage
    {
        /// <summary>
        /// Null until the first message. The first message must be a THeader; a second THeader
        /// later falls through to the refusal.
        /// </summary>
        private THeader header;
        /// <summary>
        /// Kept in arrival order, so the n-th NetworkMessageValue received stands for the n-th
        /// parameter.
        /// </summary>
        private readonly List<NetworkMessageValue> values = new List<NetworkMessageValue>();

        protected NetworkServerHeaderDialog(NetworkServerDispatcher _dispatcher, int _connexionId)
            : base(_dispatcher, _connexionId)
        {
        }

        /// <summary>
        /// The number of values expected after this header; 0 ends the dialog on the header alone.
        /// </summary>
        protected abstract int ValuesCount(THeader _header);

        protected abstract object Complete(THeader _header, List<NetworkMessageValue> _values);

        protected override void OnReceive(NetworkMessage _message)
        {
            if (header == null && _message is THeader)
            {
                header = (THeader)_message;
            }
            else if (header != null && _message is NetworkMessageValue)
            {
                values.Add((NetworkMessageValue)_message);
            }
            else
            {
                base.OnReceive(_message);
            }
            // Checked after each accepted message, so the dialog ends as soon as the count is
            // reached. For a method with two parameters it ends on the second value; for a release
            // (count 0) it ends on the header itself. Values arriving later are ignored because
            // the dialog is no longer Begun.
            if (header != null && values.Count == ValuesCount(header))
            {
                // What Complete returns becomes Result and is sent in NetworkMessageDialogEnd. If
                // Complete throws, Receive aborts the dialog instead.
                End(Complete(header, values), true);
            }
        }
    }

    public class NetworkServerMethodCallDialog : NetworkServerHeaderDialog<NetworkMessageMethodHeader>
    {
        public NetworkServerMethodCallDialog(NetworkServerDispatcher _dispatcher, int _connexionId) : base(_dispatcher, _connexionId) { }

        protected override int ValuesCount(NetworkMessageMethodHeader _header) { return _header.ParametersTypes.ParametersCount; }

        protected override object Complete(NetworkMessageMethodHeader _header, List<NetworkMessageValue> _values)
        {
            return ServerDispatcher.CallMethod(ConnectionId, _header, _values);
        }
    }

    public class NetworkServerObjectInstanciationDialog : NetworkServerHeaderDialog<NetworkMessageObjectInstanciation>
    {
        public NetworkServerObjectInstanciationDialog(NetworkServerDispatcher _dispatcher, int _connexionId) : base(_dispatcher, _connexionId) { }

        protected override int ValuesCount(NetworkMessageObjectInstanciation _header) { return _header.ConstructorParametersTypes.ParametersCount; }

        protected override object Complete(NetworkMessageObjectInstanciation _header, List<NetworkMessageValue> _values)
        {
            // Unwraps each NetworkMessageValue to its raw value, in parameter order, for the
            // constructor. The method call receives the messages themselves instead.
            return ServerDispatcher.InstanciateObject(ConnectionId, _header, _values.ConvertAll(v => v.Value).ToArray());
        }
    }

    public class NetworkServerObjectReleaseDialog : NetworkServerHeaderDialog<NetworkMessageObjectRelease>
    {
        public NetworkServerObjectReleaseDialog(NetworkServerDispatcher _dispatcher, int _connexionId) : base(_dispatcher, _connexionId) { }

        protected override int ValuesCount(NetworkMessageObjectRelease _header) { return 0; }

        protected override object Complete(NetworkMessageObjectRelease _header, List<NetworkMessageValue> _values)
        {
            ServerDispatcher.ReleaseObject(ConnectionId, _header);
            return null;
        }
    }

    public class NetworkServerPropertySetDialog : NetworkServerHeaderDialog<NetworkMessagePropertyHeader>
    {
        public NetworkServerPropertySetDialog(NetworkServerDispatcher _dispatcher, int _connexionId) : base(_dispatcher, _connexionId) { }

        /// <summary>
        /// Exactly one value, the property's new value, which is why Complete reads _values[0].
        /// </summary>
        protected override int ValuesCount(NetworkMessagePropertyHeader _header) { return 1; }

        protected override object Complete(NetworkMessagePropertyHeader _header, List<NetworkMessageValue> _values)
        {
            ServerDispatcher.CallPropertySet(ConnectionId, _header.ObjectId, _header, _values[0]);
            return null;
        }
    }

    #endregion

    #region Côté client

    /// <summary>
    /// Begins a dialog of a type on the server; once the server has opened it, sends the header
    /// and the values, and waits for the server's end or abort.
    /// </summary>
    public abstract class NetworkClientDialog : NetworkDialog
    {
        /// <summary>
        /// Sent as its int value in NetworkMessageDialogBegin, so both peers must share the same
        /// NetworkMessageType order.
        /// </summary>
        private readonly NetworkMessageType dialogType;
        private bool accepted;

        protected NetworkClientDialog(NetworkClientDispatcher _dispatcher, int _connectionId, NetworkMessageType _dialogType)
            : base(_dispatcher, _connectionId)
        {
            dialogType = _dialogType;
        }

        protected abstract NetworkMessage Header();

        protected abstract object[] Values();

        protected override void OnBegin()
        {
            Send(new NetworkMessageDialogBegin((int)dialogType));
        }

        protected override void OnReceive(NetworkMessage _message)
        {
            NetworkMessageValue reply = _message as NetworkMessageValue;
            // Only a NetworkMessageValue holding the boxed bool true counts as acceptance. False,
            // null, any other value or any other message falls to the throw and aborts the dialog.
            if (!accepted && reply != null && true.Equals(reply.Value))
            {
                accepted = true;
                Send(Header());
                // A null Values() sends nothing, which matches a header declaring zero parameters.
                foreach (object value in Values() ?? new object[0])
                {
                    Send(new NetworkMessageValue(value));
                }
            }
            else
            {
                // Also reached for every message after acceptance, so from then on any message
                // passed to Receive aborts the dialog.
                throw new DispatcherException(string.Format("Réponse {0} inattendue du serveur.", _message.GetType().Name));
            }
        }
    }

    public class NetworkClientMethodCallDialog : NetworkClientDialog
    {
        private readonly int objectId;
        private readonly MethodInfo method;
        private readonly object[] parametersValues;

        public NetworkClientMethodCallDialog(NetworkClientDispatcher _dispatcher, int _connectionId, int _objectId, MethodInfo _method, object[] _parametersValues)
            : base(_dispatcher, _connectionId, NetworkMessageType.MethodCall)
        {
            objectId = _objectId;
            method = _method;
            parametersValues = _parametersValues;
        }

        protected override NetworkMessage Header()
        {
            // The server waits for as many values as this header lists parameter types.
            // parametersValues must therefore hold exactly one entry per parameter of method, in
            // declaration order.
            return new NetworkMessageMethodHeader(objectId, method.Name, method.ReturnType,
                Array.ConvertAll(method.GetParameters(), p => p.ParameterType));
        }

        protected override object[] Values() { return parametersValues; }
    }

    public class NetworkClientObjectInstanciationDialog : NetworkClientDialog
    {
        private readonly string typeName;
        private readonly Type[] argsType;
        private readonly object[] argsValues;

        public NetworkClientObjectInstanciationDialog(NetworkClientDispatcher _dispatcher, int _connectionId, string _typeName, Type[] _argsType, object[] _argsValues)
            : base(_dispatcher, _connectionId, NetworkMessageType.ObjectInstanciate)
        {
            typeName = _typeName;
            argsType = _argsType;
            argsValues = _argsValues;
        }

        /// <summary>
        /// argsType and argsValues must match in length and order, because the number of types
        /// tells the server how many values follow.
        /// </summary>
        protected override NetworkMessage Header() { return new NetworkMessageObjectInstanciation(typeName, argsType); }

        protected override object[] Values() { return argsValues; }
    }

    #endregion
}
