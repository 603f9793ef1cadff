using System;
using System.Collections.Generic;
using System.Reflection;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Data.SqlTypes;
 
namespace Quatevia.ePOP3.Network
{
    /// <summary>
    /// Permet d'accueillir les instance d'objet créés clientes du Dispatcher et de les retrouver
    /// à partir de leur id
    /// </summary>
    public class NetworkServerInstanciatedObject
    {
        #region Variables internes
 
        /// <summary>
        /// Id de la connexion
        /// </summary>
        private int m_connectionId;
 
        /// <summary>
        /// Id de l'objet instancié (créé par le client)
        /// </summary>
        private int m_objectId;
 
        /// <summary>
        /// Objet instancié
        /// </summary>
        private object m_instanciatedObject;
 
        #endregion
 
        #region Constructeurs
 
        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="_connectionId">Id de la connexion</param>
        /// <param name="_objectId">Id de l'objet instancié</param>
        /// <param name="_instanciatedObject">Objet instancié</param>
        public NetworkServerInstanciatedObject(int _connectionId, int _objectId,
            object _instanciatedObject)
        {
            // Ownership is fixed at creation. Connection id 0 lets InstanciatedObjetById hand the
            // object to every connection; any other value only to that connection.
            this.m_connectionId = _connectionId;
            this.m_objectId = _objectId;
            this.m_instanciatedObject = _instanciatedObject;
        }
 
        #endregion
 
        /// <summary>
        /// Id de la connexion
        /// </summary>
        public int ConnectionId
        {
            get { return this.m_connectionId; }
        }
 
        /// <summary>
        /// Id de l'objet instancié
        /// </summary>
        public int ObjectId
        {
            get { return this.m_objectId; }
        }
 
        /// <summary>
        /// Objet instancié
        /// </summary>
        public object InstanciatedObject
        {
            get { return this.m_instanciatedObject; }
        }
    }
 
    #region NetworkServerDispatcher
 
    /// <summary>
    /// Cette classe gère le dispatching des messages received en fonction
    /// de leur message type
    /// </summary>
    public class NetworkServerDispatcher : NetworkDispatcher
    {
        #region Variables internes
 
        /// <summary>
        /// List des objets instanciés via le Dispatcher
        /// </summary>
        private List<NetworkServerInstanciatedObject> m_instanciatedObjects;
 
        /// <summary>
        /// Id de dernier objet instancié
        /// </summary>
        private int m_instanciatedObjectId;
 
		/// <summary>
        /// Liste des types instanciables par le dispatcher
        /// </summary>
        private List<Type> m_instanciableTypes;
 
        /// <summary>
        /// These back the custom event accessors below and are read directly when raising. A null
        /// field means there is no subscriber.
        /// </summary>
        private NetworkObjectInstanciationEventHandler m_objectInstanciated;
        private NetworkObjectReleaseEventHandler m_objectReleased;
        #endregion
 
        #region Evènements
 
        /// <summary>
        /// Evènement lévé losrque une demande d'instanciation d'objet est reçue par le serveur
        /// Cet événement permet de contrôler les instanciaitons demandées
        /// </summary>
        public event NetworkObjectInstanciationEventHandler ObjectInstanciated
        {
            add
            {
                // Lock-free subscribe: the combined delegate is published only if the field still
                // holds the one it was built from. Otherwise another thread changed it, and the
                // loop retries with the newer value.
                NetworkObjectInstanciationEventHandler currentHandler;
                NetworkObjectInstanciationEventHandler previousHandler;
                currentHandler = m_objectInstanciated;
                do
                {
                    previousHandler = currentHandler;
                    NetworkObjectInstanciationEventHandler newHandler = (NetworkObjectInstanciationEventHandler)System.Delegate.Combine(previousHandler, value);
                    currentHandler = 
						System.Threading.Interlocked.CompareExchange
						<NetworkObjectInstanciationEventHandler>(ref m_objectInstanciated, newHandler, previousHandler);
                }
				while (currentHandler != previousHandler);
            }
            remove
            {
				// Same retry loop for unsubscribing. Delegate.Remove yields null once the last
				// handler is gone, which InstanciateObject reads as no subscriber.
				NetworkObjectInstanciationEventHandler currentHandler;
                NetworkObjectInstanciationEventHandler previousHandler;
                currentHandler = m_objectInstanciated;
                do
                {
                    previousHandler = currentHandler;
                    NetworkObjectInstanciationEventHandler newHandler = (NetworkObjectInstanciationEventHandler)System.Delegate.Remove(previousHandler, value);
                    currentHandler = 
						System.Threading.Interlocked.CompareExchange
						<NetworkObjectInstanciationEventHandler>(ref m_objectInstanciated, newHandler, previousHandler);
                }
				while (currentHandler != previousHandler);
            }
        }
 
        /// <summary>
        /// Evènement lévé losrque une demande de destruction d'objet est reçue par le serveur
        /// Cet événement permet de contrôler les destructions d'objets demandées
        /// </summary>
        public event NetworkObjectReleaseEventHandler ObjectReleased
        {
            add
            {
                // Same compare-and-swap loop as ObjectInstanciated, so concurrent subscriptions
                // are not lost.
                NetworkObjectReleaseEventHandler currentHandler;
                NetworkObjectReleaseEventHandler previousHandler;
                currentHandler = m_objectReleased;
                do
                {
                    previousHandler = currentHandler;
                    NetworkObjectReleaseEventHandler newHandler = (NetworkObjectReleaseEventHandler)System.Delegate.Combine(previousHandler, value);
                    currentHandler = 
						System.Threading.Interlocked.CompareExchange
						<NetworkObjectReleaseEventHandler>(ref m_objectReleased, newHandler, previousHandler);
                }
                while (currentHandler != previousHandler);
            }
            remove
            {
                // Same retry loop as above for unsubscribing.
                NetworkObjectReleaseEventHandler currentHandler;
                NetworkObjectReleaseEventHandler previousHandler;
                currentHandler = m_objectReleased;
                do
                {
                    previousHandler = currentHandler;
                    NetworkObjectReleaseEventHandler newHandler = (NetworkObjectReleaseEventHandler)System.Delegate.Remove(previousHandler, value);
                    currentHandler = 
						System.Threading.Interlocked.CompareExchange
						<NetworkObjectReleaseEventHandler>(ref m_objectReleased, newHandler, previousHandler);
                }
                while (currentHandler != previousHandler);
            }
        }
 
        #endregion
 
        #region Constructeurs
 
        /// <summary>
        /// Constructeur
        /// </summary>
        public NetworkServerDispatcher ()
            : base ()
        {
            // Both lists start empty. Until types are registered, FindInstanciableType returns
            // null for every name.
            this.m_instanciatedObjects = new List<NetworkServerInstanciatedObject>();
            this.m_instanciableTypes = new List<Type>();
            this.listener = new NetworkServerListener();
            this.listener.ListenerStateChanged +=
                new NetworkListenerStateChangedEventHandler(listener_ListenerStateChanged);
            this.listener.ConnectionStateChanged +=
                new NetworkConnectionStateChangedEventHandler(listener_ConnectionStateChanged);
            this.listener.ConnectionOpened +=
                new NetworkConnectionOpenedEventHandler(listener_ConnectionOpened);
            this.listener.ConnectionClosed +=
                new NetworkConnectionClosedEventHandler(listener_ConnectionClosed);
            this.listener.DataReceived +=
                new NetworkReceptionEventHandler(listener_DataReceived);
            this.listener.DataSended +=
                new NetworkEmissionEventHandler(listener_DataSended);
        }
 
        #endregion
 
        #region Gestion des dialogues
 
        /// <summary>
        /// Instancie le NetworkDialog correspondant au type passé
        /// </summary>
        /// <param name="_connectionId">Objet NetworkConnexion</param>
        /// <param name="_dialogType">Type du Dialog</param>
        /// <returns>Le NetworkDialog instancié</returns>
        protected override NetworkDialog CreateDialog (int _connectionId, int _dialogType)
        {
            NetworkDialog dialog;
            // Maps the message type of an opening message to its server-side dialog. Any other
            // value throws a DispatcherException instead of returning null.
            switch ((NetworkMessageType)_dialogType)
            {
                case NetworkMessageType.MethodCall:
                    dialog = new NetworkServerMethodCallDialog (this, _connectionId);
                    break;
                case NetworkMessageType.ObjectInstanciate:
                    dialog = new NetworkServerObjectInstanciationDialog(this, _connectionId);
                    break;
                case NetworkMessageType.ObjectRelease:
                    dialog = new NetworkServerObjectReleaseDialog (this, _connectionId);
                    break;
                case NetworkMessageType.PropertyGet:
                    dialog = new NetworkServerPropertyGetDialog(this, _connectionId);
                    break;
                case NetworkMessageType.PropertySet:
                    dialog = new NetworkServerPropertySetDialog (this, _connectionId);
                    break;
                default:
                    throw new DispatcherException(string.Format(NetworkMsg.DISPATCHER_cannotCreateNetworkDialogOfType_dialogType,
                        _dialogType));
            }
            return dialog;
        }
 
        #endregion
 
        #region Event Handlers
 
        /// <summary>
        /// Méthode appellée lors de la fermetures de la connexion client-serveur
        /// sur le serveur
        /// </summary>
        /// <param name="sender">Objet envoyant l'événement</param>
        /// <param name="e">Argument de l'événement</param>
        protected override void listener_ConnectionClosed (object sender, NetworkConnectionEventArgs e)
        {
            // On appelle l'evénement de fermeture de connexion normal
            base.listener_ConnectionClosed (sender, e);
 
            // puis on supprime tous les objets qui étaient liés à cette connexion
            List<NetworkServerInstanciatedObject> connectionObjects;
            // FindAll builds a separate list, so ReleaseObject can remove entries from
            // m_instanciatedObjects while this loop runs. Only objects whose owner id equals the
            // closed connection's id are released.
            connectionObjects = this.m_instanciatedObjects.FindAll(delegate(NetworkServerInstanciatedObject o)
            {
                return o.ConnectionId == e.Connection.Id;
            });
            foreach (NetworkServerInstanciatedObject item in connectionObjects)
            {
                // The object's own connection id passes the ownership check in
                // InstanciatedObjetById, and the release event still fires for each object.
                this.ReleaseObject (item.ConnectionId, item.ObjectId);
            }
        }
 
        #endregion
 
        #region Méthodes publiques
 
        /// <summary>
        /// Ajoute une adrese IP à la liste des clients autorisés.
        /// </summary>
        /// <param name="_clientIPAdress">IP du poste client</param>
        public void AddAllowedClient(string _clientIPAdress)
        {
            this.ServerListener.AllowedClients.Add(_clientIPAdress);
        }
        #endregion
 
        #region Méthodes sur les instances des objets
 
        /// <summary>
        /// Recherche la méthode la plus compatible avec la description de la méthode passée
        /// </summary>
        /// <param name="_connectionId">Id de la connexion</param>
        /// <param name="_methodHeader">Descriptif de la méthode</param>
        /// <returns>MethodInfo</returns>
        public MethodInfo FindMethod (int _connectionId, NetworkMessageMethodHeader _methodHeader)
        {
            // On récupère l'objet instancié par le client afin d'en sortir
            // le type réel qui hébergera la méthode
            object instance =
                this.InstanciatedObjetById(_connectionId, _methodHeader.ObjectId).InstanciatedObject;
            // InstanciatedObjetById throws for an unknown or foreign object id. The search runs on
            // the runtime type, so public methods declared by a derived class are found.
            Type instanceType = instance.GetType();
            // On recherche les méthode de la classe courante qui répondent
            // aux critères suivant
            // -elles ont le même nom que celle que l'on recherche
            // -elles ont autant de paramètres
            // -elles ont le même type de retour que cele que l'on recherche
            MemberInfo[] members =
                instanceType.FindMembers(MemberTypes.Method, BindingFlags.Instance | BindingFlags.Public,
                    delegate(MemberInfo o, object criteria)
                    {
                        // The name match ignores case: a request for "getname" finds GetName
                        // together with all its overloads.
                        return o.Name.ToString().ToUpper().Equals(criteria.ToString().ToUpper());
                    }, _methodHeader.MethodName);
            if (members != null)
            {
                if (members.Length > 0)
                {
                    foreach (MemberInfo item in members)
                    {
                        // on ne considère que les membres de type méthode
                        // et dont le type de retour correspond à ce qui est demandé
                        MethodInfo method = item as MethodInfo;
                        // The return type must equal the requested one exactly; a method returning
                        // a derived type is not accepted.
                        if (method != null && method.ReturnType.Equals(_methodHeader.ReturnedType))
                        {
                            // on récupère les paramètres de la méthode
                            ParameterInfo[] parameters = method.GetParameters();
                            // Si il y a autant de paramètres dans les 2 descriptions
                            if (parameters.Length == _methodHeader.ParametersTypes.ParametersCount)
                            {
                                // Si aucun paramètre, on a trouvé le bon
                                if (parameters.Length == 0)
                                {
                                    return method;
                                }
                                else
                                {
                                    // Pour chaque paramètre de la méthode possédée par
                                    // l'objet instancié
                                    int parameterIndex = 0;
                                    bool ok = true;
                                    // Each declared parameter must accept the type the client
                                    // announced; for example, a declared object parameter accepts
                                    // an announced string. The first overload that passes wins, in
                                    // the order reflection returns members, not the closest fit.
                                    foreach (ParameterInfo parameter in parameters)
                                    {
                                        // on vérifie que le paramètre est assignable au type du paramètre
                                        // de la description
                                        if (!parameter.ParameterType.IsAssignableFrom(_methodHeader.ParametersTypes.ParameterType(parameterIndex)))
                                        {
                                            // si ça ne fonctionne pas, on passe à une autre méthode
                                            ok = false;
                                            break;
                                        }
                                        parameterIndex++;
                                    }
                                    if (ok)
                                    {
                                        // J'ai la méthode que je dois appeler
                                        return method;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Null when no public instance method matches. CallMethod turns this into a
            // DispatcherException.
            return null;
        }
 
        /// <summary>
        /// Recherche le type correspondant à la classe demandée   
        /// </summary>
        /// <param name="_typeName">Nom de la classe</param>
        /// <returns>Type de la classe</returns>
        public Type FindInstanciableType(string _typeName)
        {
            // An empty registry returns null at once.
            if (this.m_instanciableTypes.Count > 0)
            {
                // The trimmed name is compared ignoring case, against full names first.
                string typeName = _typeName.Trim().ToUpper();
                Type foundType;
                foundType =
                    this.m_instanciableTypes.Find(delegate(Type t) { return t.FullName.ToUpper().Equals(typeName); });
                if (foundType == null)
                {
                    // Fallback on the simple name: "ns.sub.Foo" becomes "FOO" and matches the
                    // first registered type named Foo, in list order, whatever its namespace. A
                    // name without a dot gets no fallback, so it matches only a type whose full
                    // name has no namespace.
                    int lastDotIndex = typeName.LastIndexOf('.');
                    if (lastDotIndex >= 0)
                    {
                        typeName = typeName.Substring(lastDotIndex + 1);
 
                        foundType = this.m_instanciableTypes.Find(delegate(Type t) { return t.Name.ToUpper().Equals(typeName); });
                    }
                }
                return foundType;
 
            }
            return null;
        }
 
        /// <summary>
        /// Recherche le constructeur correspondant à la description envoyé par le client  
        /// </summary>
        /// <param name="_objectDesc">Description de l'objet à instancier</param>
        /// <returns>Le constructeur à utilisabl'instanciation</returns>
        public ConstructorInfo FindConstructor(NetworkMessageObjectInstanciation _objectDesc)
        {
            // Only registered types are considered; an unregistered name yields null here.
            Type type = this.FindInstanciableType(_objectDesc.TypeName);
            if (type != null)
            {
                // GetConstructors returns only public instance constructors. The first whose
                // parameters accept the announced types, in reflection order, is returned, the
                // same rule as in FindMethod.
                ConstructorInfo[] constructors = type.GetConstructors();
                if (constructors != null)
                {
                    if (constructors.Length > 0)
                    {
                        foreach (ConstructorInfo constructor in constructors)
                        {
                            ParameterInfo[] parameters = constructor.GetParameters();
                            if (parameters.Length == _objectDesc.ConstructorParametersTypes.ParametersCount)
                            {
                                if (parameters.Length == 0)
                                {
                                    return constructor;
                                }
                                else
                                {
                                    int parameterCount = 0;
                                    bool ok = true;
                                    foreach (ParameterInfo parameter in parameters)
                                    {
                                        if (!parameter.ParameterType.IsAssignableFrom
                                            (_objectDesc.ConstructorParametersTypes.ParameterType(parameterCount)))
                                        {
                                            ok = false;
                                            break;
                                        }
                                        parameterCount++;
                                    }
                                    if (ok)
                                    {
                                        // J'ai le constructeur que je dois utiliser
                                        return constructor;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }
 
        /// <summary>
        /// Recherche la propriété correspondant à la description envoyé par le client  
        /// </summary>
        /// <param name="_connectionId">Id de la connexion</param>
        /// <param name="_objectId">Id de l'objet hébergeant la propriété</param>
        /// <param name="_propertyHeader">Description de la propriété</param>
        /// <returns>La propriété à utiliser pour l'accès</returns>
        public PropertyInfo FindProperty(int _connectionId, int _objectId, NetworkMessagePropertyHeader _propertyHeader)
        {
            // InstanciatedObjetById throws here for an unknown object or one owned by another
            // connection.
            object instance = this.InstanciatedObjetById(_connectionId, _objectId).InstanciatedObject;
            Type type = instance.GetType();
            // On recherche les propriétés de la classe courante qui répondent
            // aux critères suivant
            // -elles ont le même nom que celle que l'on recherche
            // -elles ont le même type que celle que l'on recherche
            MemberInfo[] members =
                type.FindMembers(MemberTypes.Property, BindingFlags.Instance | BindingFlags.Public,
                delegate(MemberInfo o, object criteria)
                {
                    return o.Name.ToString().ToUpper().Equals(criteria.ToString().ToUpper());
                },
                _propertyHeader.PropertyName);
            if (members != null)
            {
                if (members.Length > 0)
                {
                    foreach (MemberInfo item in members)
                    {
                        PropertyInfo property = item as PropertyInfo;
                        // The property type must equal the announced type exactly, while the name
                        // match above ignores case.
                        if (property != null && property.PropertyType.Equals(_propertyHeader.PropertyType))
                        {
                            // on a trouvé, on sort
                            return property;
                        }
                    }
                }
            }
            return null;
        }
 
        /// <summary>
        /// Appelle une méthode
        /// </summary>
        /// <param name="_connectionId">Id de la connexion</param>
        /// <param name="_methodHeader">Entête de la méthode</param>
        /// <param name="_parametersValues">Liste des paramètres à transmettre avec leur valeur</param>
        /// <returns>Résultat de la méthode (NULL si rien)</returns>
        public object CallMethod(int _connectionId, NetworkMessageMethodHeader _methodHeader, List<NetworkMessageValue> _parametersValues)
        {
            // récupération de l'objet 
            NetworkServerInstanciatedObject serverObject =
                this.InstanciatedObjetById(_connectionId, _methodHeader.ObjectId);
            object instance = serverObject.InstanciatedObject;
            // Recherche de la fonction du type instancié par l'objet avec les paramètres corrects
            MethodInfo method = this.FindMethod(_connectionId, _methodHeader);
            if (method == null)
            {
                throw new DispatcherException(
                    string.Format(NetworkMsg.DISPATCHER_cannotFindMethod_methodName_onObjectId, _methodHeader.MethodName, _methodHeader.ObjectId));
            }
            else
            {
                // FindMethod matched only the announced types. The value list must hold exactly
                // one value per announced parameter, and a null list is rejected the same way.
                if (_parametersValues == null ||
                    _parametersValues.Count != _methodHeader.ParametersTypes.ParametersCount)
                {
                    throw new DispatcherException(
                        string.Format(NetworkMsg.DISPATCHER_cannotFindMethod_methodName_onObjectId, _methodHeader.MethodName, _methodHeader.ObjectId));
                }
                object[] arguments = new object[_parametersValues.Count];
                ParameterInfo[] parameters = method.GetParameters();
                for (int paramIndex = 0; paramIndex < _methodHeader.ParametersTypes.ParametersCount; paramIndex++)
                {
                    if (!parameters[paramIndex].ParameterType.IsAssignableFrom(_methodHeader.ParametersTypes.ParameterType(paramIndex)))
                    {
                        throw new
                            DispatcherException(string.Format(NetworkMsg.DISPATCHER_parameter_id_paramType_doesNotHaveTheCorrectType_hasType_methodName_onObjectId,
                            paramIndex, parameters[paramIndex].Name, _methodHeader.MethodName, _methodHeader.ObjectId));
                    }
                    // Values are passed as they arrived, with no conversion. MethodInfo.Invoke
                    // throws ArgumentException if a value's runtime type does not fit, and it
                    // wraps exceptions from the called method in TargetInvocationException.
                    arguments[paramIndex] = _parametersValues[paramIndex].Value;
                }
                // utilisation de reflection pour exécuter la méthode demandée
                return method.Invoke(instance, arguments);
            }
        }
 
        /// <summary>
        /// Appelle le MethodInfo d'une propriété
        /// </summary>
        /// <param name="_connectionId">Id de la connexion</param>
        /// <param name="_objectId">Id de l'objet</param>
        /// <param name="_propertyHeader">entête de la propriété à récupérer</param>
        /// <returns>la valeur de la propriété</returns>
        public NetworkMessageValue CallPropertyGet(int _connectionId, int _objectId, NetworkMessagePropertyHeader _propertyHeader)
        {
            // récupération de l'objet 
            object instance =
                this.InstanciatedObjetById(_connectionId, _objectId).InstanciatedObject;
            // Recherche de la fonction du type instancié par l'objet avec les paramètres corrects
            PropertyInfo property = this.FindProperty(_connectionId, _objectId, _propertyHeader);
            if (property == null)
            {
                throw new DispatcherException(
                    string.Format(NetworkMsg.DISPATCHER_cannotFindProperty_propertyName_onObjectId, _propertyHeader.PropertyName, _objectId,
                    instance.GetType().Name));
            }
            else
            {
                // A write-only property throws rather than giving back a null value. A readable
                // property whose value is null is wrapped as it is.
                if (property.CanRead)
                {
                    return new NetworkMessageValue(property.GetValue(instance, null));
                }
                else
                {
                    throw new DispatcherException(string.Format(NetworkMsg.DISPATCHER_propertyName_isNotReadable, _propertyHeader.PropertyName, _objectId));
                }
            }
        }
 
        /// <summary>
        /// Appelle le MethodInfo d'une propriété
        /// </summary>
        /// <param name="_connectionId">l'id de la connexion</param>
        /// <param name="_objectId">l'id de l'objet hébergeant la propriété</param>
        /// <param name="_propertyHeader">description de la propriété</param>
        /// <param name="_propertyValue">valeur de la propriété</param>
        public void CallPropertySet(int _connectionId, int _objectId, NetworkMessagePropertyHeader _propertyHeader, NetworkMessageValue _propertyValue)
        {
            // récupération de l'objet 
            object instance =
                this.InstanciatedObjetById(_connectionId, _objectId).InstanciatedObject;
            // Recherche de la fonction du type instancié par l'objet avec les paramètres corrects
            PropertyInfo property = this.FindProperty(_connectionId, _objectId, _propertyHeader);
            if (property == null)
            {
                throw new DispatcherException(
                    string.Format(NetworkMsg.DISPATCHER_cannotFindProperty_propertyName_onObjectId,
                                   _propertyHeader.PropertyName, _objectId, instance.GetType().Name));
            }
            else
            {
                // Compatibilité de la donnée à donner à cette propriété : null suits any type that can hold it
                if (_propertyValue.Value == null ? !property.PropertyType.IsValueType || Nullable.GetUnderlyingType(property.PropertyType) != null
                    : property.PropertyType.IsAssignableFrom(_propertyValue.Value.GetType()))
                {
                    // The type check runs before the writability check, so a value of the wrong
                    // type is reported as such even on a read-only property. For example, null is
                    // accepted into an int? property but rejected for int, and a string passes
                    // into an object property.
                    if (property.CanWrite)
                    {
                        property.SetValue(instance, _propertyValue.Value, null);
                    }
                    else
                    {
                        throw new DispatcherException(string.Format(NetworkMsg.DISPATCHER_propertyName_isNotWritable, _propertyHeader.PropertyName, _objectId));
                    }
                }
                else
                {
                    throw new DispatcherException
                        (string.Format(NetworkMsg.DISPATCHER_cannotSetValue_valueType_to_propertyName_onObjectId,
                                        Convert.ToString(_propertyValue.Value), _propertyHeader.PropertyName, _objectId));
                }
            }
        }
 
        /// <summary>
        /// Instancie l'objet décrit
        /// </summary>
        /// <param name="_connectionId">Id de la connexion</param>
        /// <param name="_objectInstanciation">Description de l'objet à instancier</param>
        /// <param name="_constructorArgs">Arguments du constructeur</param>
        /// <returns>l'id de l'objet instancié</returns>
        public int InstanciateObject(int _connectionId, NetworkMessageObjectInstanciation _objectInstanciation,
            object[] _constructorArgs)
        {
            // On recherche le type demandé pour l'instanciation
            Type objectType = this.FindInstanciableType(_objectInstanciation.TypeName);
            // The instance stays null unless the handler supplies one. objectType is null when the
            // name is not registered.
            object instance = null;
            // on appelle le handler pour implémenter des mécanismes de sécurité par exemple
            if (m_objectInstanciated != null)
            {
                NetworkObjectInstantiationEventArgs e;
                e =
                    new NetworkObjectInstantiationEventArgs(this.listener.ConnectionById(_connectionId),
                        _objectInstanciation.TypeName, objectType);
                m_objectInstanciated(this, e);
                // With a handler, the handler decides. A refusal clears the type. An approval
                // without an instance replaces the found type by e.ObjectType, so a handler can
                // redirect to another type or admit an unregistered one. An instance from the
                // handler is used as it is, and no constructor runs.
                if (e.Allow)
                {
                    if (e.InstanciatedObject == null)
                    {
                        objectType = e.ObjectType;
                    }
                    else
                    {
                        instance = e.InstanciatedObject;
                    }
                }
                else
                {
                    // A refusal leaves no type to create, so the instanciation is rejected below.
                    objectType = null;
                }
            }
 
            // Reached when the handler refused, or when nothing supplied a type or an instance.
            // The rejection is logged before the throw.
            if (instance == null && objectType == null)
            {
                // log l'evènement
                this.listener.AddEventToLog(new NetworkEvent(NetworkEventType.ObjectInstanciationRejected,
                    this.listener.ConnectionById(_connectionId).RemoteIPAdress,
                    NetworkMsg.EVENT_serverRejectsObjectInstanciation + _objectInstanciation.TypeName, string.Empty));
                // Past this point, a missing instance is created from its type's assembly file,
                // with the type name matched ignoring case and the default binder choosing the
                // constructor that fits _constructorArgs.
                throw new DispatcherException
                    (string.Format(NetworkMsg.DISPATCHER_cannotInstanciateObject_doesNotExsit, _objectInstanciation.TypeName));
            }
 
            // Si l'application serveur n'a pas instanciée l'objet elle même
            // dans l'evènement, on le crée car c'est le serveur qui doit instancier les objets et
            // non les clients
            if (instance == null)
            {
                // on crée l'objet
                instance =
                    AppDomain.CurrentDomain.CreateInstanceFromAndUnwrap(Assembly.GetAssembly(objectType).Location,
                        objectType.FullName, true, BindingFlags.CreateInstance, null, _constructorArgs, null, null, null);
            }
            // on augmente l'id du dernier objet instancié
            this.m_instanciatedObjectId++;
            // Création de l'objet serveur
            NetworkServerInstanciatedObject serverObject =
                new NetworkServerInstanciatedObject(_connectionId, this.m_instanciatedObjectId, instance);
            // Ajout de l'objet serveur à la collection des objets
            this.InstanciatedObjects.Add(serverObject);
            // log l'evènement
            this.listener.AddEventToLog(new NetworkEvent(NetworkEventType.ObjectInstanciated,
                this.listener.ConnectionById(_connectionId).RemoteIPAdress,
                NetworkMsg.EVENT_objectInstanciated + instance.GetType().Name, string.Empty));
            // One counter serves all connections. It starts at 1 and only grows, so until it
            // overflows an id is never handed out twice and lookups by id alone stay unambiguous.
            return serverObject.ObjectId;
        }
 
        /// <summary>
        /// Detruit l'objet identifié par l'id donné
        /// </summary>
        /// <param name="_connectionId">Id de la connexion</param>
        /// <param name="_objectRelease">Description de la libération de l'objet</param>
        public void ReleaseObject(int _connectionId, NetworkMessageObjectRelease _objectRelease)
        {
            this.ReleaseObject(_connectionId, _objectRelease.ObjectId);
        }
 
        /// <summary>
        /// Detruit l'objet identifié par l'id donné
        /// </summary>
        /// <param name="_connectionId">Id de la connexion</param>
        /// <param name="_objectId">Id l'objet à détruire</param>
        public void ReleaseObject(int _connectionId, int _objectId)
        {
            // InstanciatedObjetById throws for an unknown id or an object owned by another
            // connection, so a release never removes another connection's object.
            NetworkServerInstanciatedObject serverObject;
            serverObject = this.InstanciatedObjetById(_connectionId, _objectId);
            if (serverObject != null)
            {
                // log l'evènement
                if (m_objectReleased != null)
                {
                    NetworkObjectReleaseEventArgs e;
                    e =
                        new NetworkObjectReleaseEventArgs(this.listener.ConnectionById(_connectionId),
                            serverObject.InstanciatedObject);
                    // The handler runs while the object is still registered, and its event
                    // arguments are not read afterwards. An exception from the handler leaves the
                    // object in the list.
                    this.m_objectReleased(this, e);
                }
 
                // The log line after removal still reaches the object's type name through
                // serverObject.
                this.InstanciatedObjects.Remove(serverObject);
                this.listener.AddEventToLog(new NetworkEvent(NetworkEventType.ObjectReleased,
                    this.listener.ConnectionById(_connectionId).RemoteIPAdress,
                    NetworkMsg.EVENT_objectReleased + serverObject.InstanciatedObject.GetType().Name, string.Empty));
            }
        }
 
        /// <summary>
        /// Retourne l'objet instancié à partir de son représentant 
        /// </summary>
        /// <param name="_connectionId">Id de la connexion</param>
        /// <param name="_objectId">ObjectId</param>
        /// <returns>Object</returns>
        public NetworkServerInstanciatedObject InstanciatedObjetById(int _connectionId, int _objectId)
        {
            NetworkServerInstanciatedObject serverObject;
            serverObject =
                this.InstanciatedObjects.Find(delegate(NetworkServerInstanciatedObject o)
                {
                    // The lookup uses the object id alone, which is unique across connections
                    // because of the shared counter.
                    return o.ObjectId == _objectId;
                });
            if (serverObject != null)
            {
                // Connection id 0 marks an object shared with every connection; any other owner
                // must match the caller. This method returns an entry or throws, never null.
                if (serverObject.ConnectionId != 0 && serverObject.ConnectionId != _connectionId)
                {
                    throw new DispatcherException(string.Format(NetworkMsg.DISPATCHER_accesDenied_toInstanciedObject_id, _objectId));
                }
                else
                {
                    return serverObject;
                }
            }
            else
            {
                throw new DispatcherException(string.Format(NetworkMsg.DISPATCHER_doesNotExists_instanciedObject_id, _objectId));
            }
        }
 
        #endregion
 
        #region Properties
 
        /// <summary>
        /// Liste des objets instanciés par le Dispatcher
        /// </summary>
        public List<NetworkServerInstanciatedObject> InstanciatedObjects
        {
            get
            {
                // This is the live list, not a copy, so changes made through it affect lookups and
                // releases directly.
                return this.m_instanciatedObjects;
            }
        }
 
        /// <summary>
        /// Liste des types pouvant être instanciés pendant une session serveur
        /// </summary>
        public List<Type> InstanciableType
        {
            get
            {
                // This is the live list: a type must be added here before clients can create it by
                // name, unless the instanciation handler supplies the type or the instance.
                return this.m_instanciableTypes;
            }
        }
 
        /// <summary>
        /// Listener du serveur
        /// </summary>
        public NetworkServerListener ServerListener
        {
            get
            {
                // The constructor installs a NetworkServerListener as listener, which this cast
                // exposes.
                return this.listener as NetworkServerListener;
            }
        }
 
        /// <summary>
        /// Permet ou non l'accès à tous les clients sans vérification
        /// </summary>
        public bool AllowAllClients
        {
            get
            {
                return this.ServerListener.AllowAllClients;
            }
            set
            {
                this.ServerListener.AllowAllClients = value;
            }
        }
 
 
        #endregion
    }
 
    #endregion
}
