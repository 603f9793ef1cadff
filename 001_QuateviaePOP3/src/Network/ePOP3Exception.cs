using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
 
namespace Quatevia.ePOP3.Network
{
    /// <summary>
    /// Exception levée par le réseau, localisée côté client ou serveur
    /// </summary>
    [Serializable]
    public class UserException :  System.Exception
    {
        #region Variable interne
 
        /// <summary>
        /// Indique où est levée l'exception
        /// </summary>
        private UserExceptionLocation m_location;
 
        #endregion
 
        #region Constructeur
 
        /// <summary>
        /// Initialise
        /// </summary>
        /// <param name="info">les informations concernant la sérialisation de l'objet</param>
        /// <param name="context">le contexte de sérialisation de l'objet</param>
        public UserException (SerializationInfo info, StreamingContext context) : base (info, context)
        {
            // The key and its int form must match GetObjectData. The location is read back, not
            // searched again, so it keeps the side where the exception was first built.
            this.m_location = (UserExceptionLocation)info.GetInt32("Location");
        }

        /// <summary>
        /// Ecrit l'exception avec sa localisation
        /// </summary>
        public override void GetObjectData (SerializationInfo info, StreamingContext context)
        {
            // The Exception fields are written first, then the location this class adds.
            base.GetObjectData(info, context);
            info.AddValue("Location", (int)this.m_location);
        }
 
        /// <summary>
        /// initialise un nouvelle instance de l'objet UserException
        /// </summary>
        /// <param name="_message">Message de l'erreur</param>
        public UserException (string _message)
            : base (_message)
        {
            // Unknown stays when no frame on the stack belongs to a type named NetworkServer... or
            // NetworkClient....
            this.m_location = UserExceptionLocation.Unknown;
            this.findLocation();
        }
 
        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="_message">Message d'erreur</param>
        /// <param name="_innerException">Exception d'origine</param>
        public UserException (string _message, Exception _innerException)
            : base (_message, _innerException)
        {
            this.m_location = UserExceptionLocation.Unknown;
            this.findLocation();
        }
 
        /// <summary>
        /// Recherche la localisation de l'exception dans la pile des appels
        /// </summary>
        private void findLocation ()
        {
            // Walks the frames from this constructor outward. The first type whose name starts
            // with NetworkServer or NetworkClient, in any case, decides. Exception types such as
            // NetworkException or DispatcherException match neither prefix, so their own
            // constructor frames are passed over.
            System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
            // Tableau des cadres de la pile
            System.Diagnostics.StackFrame[] frames = stackTrace.GetFrames();
            foreach (System.Diagnostics.StackFrame item in frames)
            {
                System.Reflection.MethodBase method = item.GetMethod();
                if (method.DeclaringType.Name.ToLower().StartsWith("networkserver"))
                {
                    this.m_location = UserExceptionLocation.Server;
                    return;
                }
                else if (method.DeclaringType.Name.ToLower().StartsWith("networkclient"))
                {
                    this.m_location = UserExceptionLocation.Client;
                    return;
                }
            }
        }
        /// <summary>
        /// Retourne la localisation de l'erreur
        /// </summary>
        public UserExceptionLocation Location
        {
            get
            {
                return this.m_location;
            }
        }
        #endregion
    }
 
    /// <summary>
    /// Erreur réseau
    /// </summary>
    [Serializable]
    public class NetworkException : UserException
    {
        #region Constructeurs
        public NetworkException (SerializationInfo info, StreamingContext context) : base (info, context)
        {
        }
        public NetworkException(string _message)
            : base(_message)
        {
        }
 
        public NetworkException(string _message, Exception _innerException)
            : base(_message, _innerException)
        {
        }
        #endregion
    }
 
    /// <summary>
    /// Erreur dans le dispatcher
    /// </summary>
    [Serializable]
    public class DispatcherException : UserException
    {
        public DispatcherException (SerializationInfo info, StreamingContext context) : base (info, context)
        {
        }
        public DispatcherException(string _message)
            : base(_message)
        {
        }
 
        public DispatcherException(string _message, Exception _innerException)
            : base(_message, _innerException)
        {
        }
    }
 
    /// <summary>
    /// Erreur dans le Basket
    /// </summary>
    [Serializable]
    public class BasketException : UserException
    {
        public BasketException (SerializationInfo info, StreamingContext context) : base (info, context)
        {
        }
        public BasketException(string _message)
            : base(_message)
        {
        }
 
        public BasketException(string _message, Exception _innerException)
            : base(_message, _innerException)
        {
        }
    }
}
