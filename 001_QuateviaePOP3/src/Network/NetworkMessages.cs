/*
 * Defines the messages that peers exchange and how each turns into and back from a
 * SerializationInfo. NetworkMessage's two serialization members use reflection to walk every
 * serializable instance field of the concrete type and its base types. They store each field under
 * the key DeclaringTypeName.FieldName, so a subclass needs only its serialization constructor.
 * Dialog messages frame an exchange, connection and cryptography messages concern the link itself,
 * and file messages carry a file in pieces. NetworkPacket wraps content with an Id that
 * NetworkPacketAcknowledgment echoes back.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;

namespace Quatevia.ePOP3.Network
{
    /// <summary>
    /// Base of the messages that NetworkConnection sends with its BinaryFormatter. Each message
    /// writes and reads its own fields, so a subclass only declares them and the serialization
    /// constructor.
    /// </summary>
    [Serializable]
    public abstract class NetworkMessage : ISerializable
    {
        protected NetworkMessage()
        {
        }

        /// <summary>
        /// The formatter calls this through each subclass's protected (SerializationInfo,
        /// StreamingContext) constructor, so a subclass without that constructor cannot be read
        /// back.
        /// </summary>
        protected NetworkMessage(SerializationInfo info, StreamingContext context)
        {
            // Lists the instance fields of this type and its bases that are not marked
            // NonSerialized, so static fields such as NetworkPacket.lastId are never sent.
            MemberInfo[] members = FormatterServices.GetSerializableMembers(GetType(), context);
            object[] values = new object[members.Length];
            for (int i = 0; i < members.Length; i++)
            {
                // GetValue throws SerializationException when a key is missing. Both peers must
                // therefore have the same fields under the same field and declaring-class names;
                // renaming either breaks the exchange.
                values[i] = info.GetValue(Key(members[i]), ((FieldInfo)members[i]).FieldType);
            }
            // Writes the fields directly without running the subclass's public constructor. For
            // example, NetworkMessageFileSend does not copy again on receipt, and NetworkPacket
            // keeps the sender's Id instead of drawing a new one.
            FormatterServices.PopulateObjectMembers(this, members, values);
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            MemberInfo[] members = FormatterServices.GetSerializableMembers(GetType(), context);
            // Values come back in the order of members, so values[i] belongs to members[i].
            object[] values = FormatterServices.GetObjectData(this, members);
            for (int i = 0; i < members.Length; i++)
            {
                // Stored under the field's declared type, which is the type the constructor above
                // asks GetValue for.
                info.AddValue(Key(members[i]), values[i], ((FieldInfo)members[i]).FieldType);
            }
        }

        private static string Key(MemberInfo member)
        {
            // Putting the declaring type in the key keeps a base-class field and a subclass field
            // of the same name apart. For example, NetworkMessageValue's field is stored as
            // "NetworkMessageValue.value".
            return member.DeclaringType.Name + "." + member.Name;
        }
    }

    /// <summary>A value: a call's result or argument, a reply, or an exception the peer reports.</summary>
    [Serializable]
    public class NetworkMessageValue : NetworkMessage
    {
        /// <summary>
        /// Whatever is placed here must itself be serializable by the formatter, or sending the
        /// message fails.
        /// </summary>
        private object value;
        public NetworkMessageValue(object _value) { value = _value; }
        protected NetworkMessageValue(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public object Value { get { return value; } }
    }

    [Serializable]
    public class NetworkMessageDialogBegin : NetworkMessage
    {
        private int dialogType;
        /// <summary>
        /// The int value of a NetworkMessageType member.
        /// </summary>
        public NetworkMessageDialogBegin(int _dialogType) { dialogType = _dialogType; }
        protected NetworkMessageDialogBegin(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public int DialogType { get { return dialogType; } }
    }

    [Serializable]
    public class NetworkMessageDialogEnd : NetworkMessage
    {
        private object dialogResult;
        public NetworkMessageDialogEnd(object _dialogResult) { dialogResult = _dialogResult; }
        protected NetworkMessageDialogEnd(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public object DialogResult { get { return dialogResult; } }
    }

    [Serializable]
    public class NetworkMessageDialogAbort : NetworkMessage
    {
        /// <summary>
        /// The exception object is serialized with the message, so the peer receives a copy
        /// carrying its type and text.
        /// </summary>
        private Exception dialogException;
        public NetworkMessageDialogAbort(Exception _dialogException) { dialogException = _dialogException; }
        protected NetworkMessageDialogAbort(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public Exception DialogException { get { return dialogException; } }
    }

    [Serializable]
    public class NetworkMessageConnectionAutorization : NetworkMessage
    {
        public NetworkMessageConnectionAutorization() { }
        protected NetworkMessageConnectionAutorization(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class NetworkMessageConnectionAbort : NetworkMessage
    {
        private Exception exception;
        public NetworkMessageConnectionAbort(Exception _exception) { exception = _exception; }
        protected NetworkMessageConnectionAbort(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public Exception Exception { get { return exception; } }
    }

    [Serializable]
    public class NetworkMessageConnectionShutdown : NetworkMessage
    {
        public NetworkMessageConnectionShutdown() { }
        protected NetworkMessageConnectionShutdown(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class NetworkMessageCryptographyFirstKey : NetworkMessage
    {
        private string cryptographyKey;
        public NetworkMessageCryptographyFirstKey(string _cryptographyKey) { cryptographyKey = _cryptographyKey; }
        protected NetworkMessageCryptographyFirstKey(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public string CryptographyKey { get { return cryptographyKey; } }
    }

    [Serializable]
    public class NetworkMessageCryptographySecondKey : NetworkMessage
    {
        private string cryptographyKey;
        public NetworkMessageCryptographySecondKey(string _cryptographyKey) { cryptographyKey = _cryptographyKey; }
        protected NetworkMessageCryptographySecondKey(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public string CryptographyKey { get { return cryptographyKey; } }
    }

    [Serializable]
    public class NetworkMessageFileSendBegin : NetworkMessage
    {
        private string sourceFilePath;
        private bool isMessage;
        public NetworkMessageFileSendBegin(string _sourceFilePath, bool _isMessage) { sourceFilePath = _sourceFilePath; isMessage = _isMessage; }
        protected NetworkMessageFileSendBegin(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public string SourceFilePath { get { return sourceFilePath; } }
        public bool IsMessage { get { return isMessage; } }
    }

    /// <summary>A piece of a file: the first BufferLength bytes of Buffer.</summary>
    [Serializable]
    public class NetworkMessageFileSend : NetworkMessage
    {
        private byte[] buffer;
        private int bufferLength;
        public NetworkMessageFileSend(byte[] _buffer, int _bufferLength)
        {
            // Copies only the first _bufferLength bytes into an array of exactly that size, so a
            // reused read buffer can be passed in. For example, a 4096-byte buffer with 1000 bytes
            // read yields a 1000-byte Buffer. Array.Copy throws if _bufferLength exceeds _buffer's
            // length.
            buffer = new byte[_bufferLength];
            Array.Copy(_buffer, buffer, _bufferLength);
            bufferLength = _bufferLength;
        }
        protected NetworkMessageFileSend(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public byte[] Buffer { get { return buffer; } }
        public int BufferLength { get { return bufferLength; } }
    }

    [Serializable]
    public class NetworkMessageFileSendEnd : NetworkMessage
    {
        public NetworkMessageFileSendEnd() { }
        protected NetworkMessageFileSendEnd(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>The types of a call's parameters, in order.</summary>
    [Serializable]
    public class NetworkMessageParametersTypes
    {
        /// <summary>
        /// This class is not a NetworkMessage, so the formatter serializes these fields its default
        /// way as part of the enclosing header.
        /// </summary>
        private Type[] types;
        /// <summary>
        /// A null array becomes an empty one, so ParametersCount is 0 and the receiving dialog
        /// waits for no values.
        /// </summary>
        public NetworkMessageParametersTypes(Type[] _types) { types = _types ?? new Type[0]; }
        public int ParametersCount { get { return types.Length; } }
        public Type ParameterType(int _index) { return types[_index]; }
    }

    /// <summary>A method call on an object of the server: the values of its parameters follow.</summary>
    [Serializable]
    public class NetworkMessageMethodHeader : NetworkMessage
    {
        private int objectId;
        private string methodName;
        private Type returnedType;
        private NetworkMessageParametersTypes parametersTypes;
        public NetworkMessageMethodHeader(int _objectId, string _methodName, Type _returnedType, Type[] _parametersTypes)
        {
            objectId = _objectId;
            methodName = _methodName;
            returnedType = _returnedType;
            // The types are wrapped so the receiver can count the values that follow this header.
            parametersTypes = new NetworkMessageParametersTypes(_parametersTypes);
        }
        protected NetworkMessageMethodHeader(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public int ObjectId { get { return objectId; } }
        public string MethodName { get { return methodName; } }
        public Type ReturnedType { get { return returnedType; } }
        public NetworkMessageParametersTypes ParametersTypes { get { return parametersTypes; } }
    }

    /// <summary>An object to create on the server: the values of its constructor's parameters follow.</summary>
    [Serializable]
    public class NetworkMessageObjectInstanciation : NetworkMessage
    {
        private string typeName;
        private NetworkMessageParametersTypes constructorParametersTypes;
        public NetworkMessageObjectInstanciation(string _typeName, Type[] _constructorParametersTypes)
        {
            typeName = _typeName;
            constructorParametersTypes = new NetworkMessageParametersTypes(_constructorParametersTypes);
        }
        protected NetworkMessageObjectInstanciation(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public string TypeName { get { return typeName; } }
        public NetworkMessageParametersTypes ConstructorParametersTypes { get { return constructorParametersTypes; } }
    }

    [Serializable]
    public class NetworkMessagePropertyHeader : NetworkMessage
    {
        private int objectId;
        private string propertyName;
        private Type propertyType;
        public NetworkMessagePropertyHeader(int _objectId, string _propertyName, Type _propertyType)
        {
            objectId = _objectId;
            propertyName = _propertyName;
            propertyType = _propertyType;
        }
        protected NetworkMessagePropertyHeader(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public int ObjectId { get { return objectId; } }
        public string PropertyName { get { return propertyName; } }
        public Type PropertyType { get { return propertyType; } }
    }

    [Serializable]
    public class NetworkMessageObjectRelease : NetworkMessage
    {
        private int objectId;
        public NetworkMessageObjectRelease(int _objectId) { objectId = _objectId; }
        protected NetworkMessageObjectRelease(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public int ObjectId { get { return objectId; } }
    }

    /// <summary>A message whose receipt the peer acknowledges with a NetworkPacketAcknowledgment of the same Id.</summary>
    [Serializable]
    public class NetworkPacket : NetworkMessage
    {
        /// <summary>
        /// Shared by every NetworkPacket in the process and never serialized; the first packet
        /// created gets Id 1.
        /// </summary>
        private static int lastId;
        private int id;
        private ISerializable content;
        public NetworkPacket(ISerializable _content)
        {
            // Interlocked.Increment gives concurrently created packets distinct Ids; after
            // int.MaxValue the counter wraps to int.MinValue.
            id = Interlocked.Increment(ref lastId);
            content = _content;
        }
        protected NetworkPacket(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public int Id { get { return id; } }
        public ISerializable Content { get { return content; } }
    }

    [Serializable]
    public class NetworkPacketAcknowledgment : NetworkMessage
    {
        private int id;
        /// <summary>
        /// Carries the Id of the NetworkPacket being acknowledged, exactly as it was received.
        /// </summary>
        public NetworkPacketAcknowledgment(int _id) { id = _id; }
        protected NetworkPacketAcknowledgment(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public int Id { get { return id; } }
    }
}
