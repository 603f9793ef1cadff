/*
 * Holds the shared vocabulary of the network layer: state and kind enums, the delegates and event
 * arguments its events pass, the network journal and the French message texts. Several event
 * arguments carry settable flags that handlers change to steer what the raiser does next: Handled,
 * Allow, AcceptConnection and the instantiation choices. NetworkEventLog buffers formatted events
 * in memory under a lock and appends them to its file on Flush. The server's Main calls Flush once
 * a second and once more after closing.
 */
using System;
using System.IO;
using System.Text;

namespace Quatevia.ePOP3.Network
{
    public enum NetworkConnectionState { Listening, Sending, Closed, Disconnected }

    public enum NetworkListenerState { Closed, Connecting, Listening, Closing }

    /// <summary>
    /// Begun is the only state in which a dialog reacts to Receive, End or Abort; Ended and Aborted
    /// are final.
    /// </summary>
    public enum NetworkDialogState { Created, Begun, Ended, Aborted }

    /// <summary>The kinds of dialog a client opens on the server; NetworkMessageDialogBegin carries it as an int.</summary>
    public enum NetworkMessageType { MethodCall, ObjectInstanciate, ObjectRelease, PropertyGet, PropertySet }

    /// <summary>
    /// Printed by name in each journal line, so renaming a member changes the journal's text.
    /// </summary>
    public enum NetworkEventType
    {
        Misc, Exception, DataSent, DataReceived, ListenerOpened, ListenerClosed,
        ConnectionOpened, ConnectionClosed, ConnectionRejected,
        ObjectInstanciated, ObjectInstanciationRejected, ObjectReleased
    }

    public enum UserExceptionLocation { Unknown, Server, Client }

    public delegate void NetworkReceptionEventHandler(object sender, NetworkDataReceivedEventArgs e);
    public delegate void NetworkEmissionEventHandler(object sender, NetworkDataSendedEventArgs e);
    public delegate void NetworkConnectionClosedEventHandler(object sender, NetworkConnectionEventArgs e);
    public delegate void NetworkConnectionStateChangedEventHandler(object sender, NetworkConnectionEventArgs e);
    public delegate void NetworkListenerStateChangedEventHandler(object sender, NetworkListenerEventArgs e);
    public delegate void NetworkConnectionOpenedEventHandler(object sender, NetworkConnectionOpenedEventArgs e);
    public delegate void NetworkObjectInstanciationEventHandler(object sender, NetworkObjectInstantiationEventArgs e);
    public delegate void NetworkObjectReleaseEventHandler(object sender, NetworkObjectReleaseEventArgs e);

    public class NetworkConnectionEventArgs : EventArgs
    {
        public NetworkConnectionEventArgs(NetworkConnection _connection) { Connection = _connection; }
        public NetworkConnection Connection { get; private set; }
    }

    /// <summary>Data received on a connection; a handler that consumes it sets Handled.</summary>
    public class NetworkDataReceivedEventArgs : NetworkConnectionEventArgs
    {
        public NetworkDataReceivedEventArgs(NetworkConnection _connection, object _receivedData) : base(_connection) { ReceivedData = _receivedData; }
        public object ReceivedData { get; private set; }
        /// <summary>
        /// Starts false; a handler that consumes the data sets it to true.
        /// </summary>
        public bool Handled { get; set; }
    }

    /// <summary>Data about to be sent on a connection; a handler may refuse it with Allow.</summary>
    public class NetworkDataSendedEventArgs : NetworkConnectionEventArgs
    {
        /// <summary>
        /// Allow starts true, so the data is sent unless a handler sets it to false.
        /// </summary>
        public NetworkDataSendedEventArgs(NetworkConnection _connection, object _sendedData) : base(_connection) { SendedData = _sendedData; Allow = true; }
        public object SendedData { get; private set; }
        public bool Allow { get; set; }
    }

    public class NetworkConnectionOpenedEventArgs : NetworkConnectionEventArgs
    {
        public NetworkConnectionOpenedEventArgs(NetworkConnection _connection, bool _acceptConnection) : base(_connection) { AcceptConnection = _acceptConnection; }
        public bool AcceptConnection { get; set; }
    }

    public class NetworkListenerEventArgs : EventArgs
    {
        public NetworkListenerEventArgs(NetworkListener _listener) { Listener = _listener; }
        public NetworkListener Listener { get; private set; }
    }

    /// <summary>
    /// A client asks the server for an object of a type: a handler may refuse (Allow), hand in
    /// its own instance (InstanciatedObject) or another type (ObjectType).
    /// </summary>
    public class NetworkObjectInstantiationEventArgs : NetworkConnectionEventArgs
    {
        public NetworkObjectInstantiationEventArgs(NetworkConnection _connection, string _typeName, Type _objectType) : base(_connection)
        {
            TypeName = _typeName;
            ObjectType = _objectType;
            // Allowed unless a handler sets Allow to false; a handler may also replace ObjectType
            // or supply InstanciatedObject before the raiser acts.
            Allow = true;
        }
        public string TypeName { get; private set; }
        public Type ObjectType { get; set; }
        public object InstanciatedObject { get; set; }
        public bool Allow { get; set; }
    }

    public class NetworkObjectReleaseEventArgs : NetworkConnectionEventArgs
    {
        public NetworkObjectReleaseEventArgs(NetworkConnection _connection, object _releasedObject) : base(_connection) { ReleasedObject = _releasedObject; }
        public object ReleasedObject { get; private set; }
    }

    /// <summary>One entry of the network journal.</summary>
    public class NetworkEvent
    {
        public NetworkEvent(NetworkEventType _type, string _address, object _data, string _details)
        {
            // Local time at creation, so entries carry the clock and time zone of the machine
            // writing them.
            Date = DateTime.Now;
            Type = _type;
            Address = _address;
            Data = _data;
            Details = _details;
        }
        public DateTime Date { get; private set; }
        public NetworkEventType Type { get; private set; }
        public string Address { get; private set; }
        public object Data { get; private set; }
        public string Details { get; private set; }

        public override string ToString()
        {
            // Writes one tab-separated line with the date, type, address, data and details. A null
            // Data or Details prints as an empty field, and a Details holding a newline splits the
            // entry over several lines.
            return string.Format("{0:yyyy-MM-dd HH:mm:ss}\t{1}\t{2}\t{3}\t{4}", Date, Type, Address, Data, Details);
        }
    }

    /// <summary>The network journal: events are kept in memory and appended to the file on Flush.</summary>
    public class NetworkEventLog
    {
        private readonly string path;
        private readonly StringBuilder pending = new StringBuilder();

        /// <summary>The journal's file; a path written with '\\' as on Windows is taken with this system's separator.</summary>
        public NetworkEventLog(string _path)
        {
            // On Windows the separator is already '\\', so the path is unchanged; elsewhere
            // "logs\\relay.log" becomes "logs/relay.log".
            path = _path.Replace('\\', System.IO.Path.DirectorySeparatorChar);
        }

        public void AddEvent(NetworkEvent _event)
        {
            // AddEvent and Flush lock the same builder, so concurrent events never interleave
            // within a line and none is lost while Flush clears the buffer.
            lock (pending)
            {
                pending.AppendLine(_event.ToString());
            }
        }

        public void Flush()
        {
            lock (pending)
            {
                // Creates the journal's folder first if needed; AppendAllText creates the file
                // itself.
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
                File.AppendAllText(path, pending.ToString(), Encoding.UTF8);
                // Cleared only after the append succeeds, so if the write throws, the pending
                // events stay and go out with the next Flush. The write happens inside the lock,
                // so AddEvent waits for it.
                pending.Length = 0;
            }
        }
    }

    /// <summary>The messages of the relay server's dispatcher and journal.</summary>
    public static class NetworkMsg
    {
        /// <summary>
        /// Format strings for string.Format: a call must supply an argument for each {n} in the
        /// text, or a FormatException is thrown.
        /// </summary>
        public const string DISPATCHER_cannotCreateNetworkDialogOfType_dialogType = "Impossible de créer un dialogue de type {0}.";
        public const string DISPATCHER_cannotFindMethod_methodName_onObjectId = "Méthode {0} introuvable sur l'objet {1}.";
        /// <summary>
        /// The text uses four placeholders, {0} to {3}; string.Format ignores any argument passed
        /// beyond those.
        /// </summary>
        public const string DISPATCHER_parameter_id_paramType_doesNotHaveTheCorrectType_hasType_methodName_onObjectId = "Le paramètre {0} ({1}) n'a pas le type attendu par la méthode {2} de l'objet {3}.";
        public const string DISPATCHER_cannotFindProperty_propertyName_onObjectId = "Propriété {0} introuvable sur l'objet {1}.";
        public const string DISPATCHER_propertyName_isNotReadable = "La propriété {0} de l'objet {1} n'est pas lisible.";
        public const string DISPATCHER_propertyName_isNotWritable = "La propriété {0} de l'objet {1} n'est pas modifiable.";
        public const string DISPATCHER_cannotSetValue_valueType_to_propertyName_onObjectId = "Impossible d'affecter la valeur {0} à la propriété {1} de l'objet {2}.";
        public const string DISPATCHER_cannotInstanciateObject_doesNotExsit = "Impossible d'instancier un objet {0} : ce type n'est pas disponible.";
        public const string DISPATCHER_accesDenied_toInstanciedObject_id = "Accès refusé à l'objet {0}.";
        public const string DISPATCHER_doesNotExists_instanciedObject_id = "L'objet {0} n'existe pas.";
        public const string EVENT_serverRejectsObjectInstanciation = "Instanciation refusée : ";
        public const string EVENT_objectInstanciated = "Objet instancié : ";
        public const string EVENT_objectReleased = "Objet libéré : ";
    }
}
