/*
 * Forwards method calls made on a derived proxy class either to a server-side object through a
 * NetworkClientDispatcher or to a local object. One constructor wraps a known object id. Another
 * creates a remote object of a named type through DoRemoteInstanciation, which checks the
 * arguments and takes the dispatcher's int result as the object id. The third wraps a local object
 * and sets both ids to 0. A derived method, such as those in BasketTransmitterProxy, passes its
 * arguments to CallCurrentMethod and gives the result to HandleMethodCallResult. Because the
 * target method is found from the call stack, every method is marked NoInlining: an inlined proxy
 * method would leave no frame of its own. The constructor's type and value arrays must both be
 * null, or both be non-null with equal lengths. The property helpers and CallMethod(Type, string)
 * do nothing and return null.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Services;
using System.Net.Sockets;
namespace Quatevia.ePOP3.Network{public class NetworkClientProxy
{private int connectionId;private int objectId;private NetworkClientDispatcher dispatcher;private object localObject;[System.
Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public NetworkClientProxy(NetworkClientDispatcher
_dispatcher,int _connectionId,int _objectId){connectionId=_connectionId;dispatcher=_dispatcher;objectId=_objectId;localObject
=null;}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public NetworkClientProxy(NetworkClientDispatcher
_dispatcher,int _connectionId,string _remoteTypeName,Type[]_argsType,object[]_argsValues){connectionId=_connectionId;dispatcher=_dispatcher
;localObject=null;objectId=DoRemoteInstanciation(_remoteTypeName,_argsType,_argsValues);}[System.Runtime.CompilerServices.MethodImpl
(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public NetworkClientProxy(object _localObject){connectionId
=0;objectId=0;dispatcher=null;localObject=_localObject;}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
protected int DoRemoteInstanciation(string _typeName,Type[]_argsType,object[]_argsValues){if(dispatcher==null||connectionId<=0||_typeName==null||string.Empty.
Equals(_typeName)||((_argsType== null)&&(_argsValues!=null))||((_argsType!=null)&&(_argsValues==null))||((_argsType!=null)&&(_argsValues!=null)&&(_argsType.Length
!=_argsValues.Length))){throw new DispatcherException(string.Format("Cannot instanciate remote class {0}",_typeName));
}return(int)HandleMethodCallResult(dispatcher.InstanciateServerObject(connectionId,_typeName,_argsType,_argsValues),typeof(int));
}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]protected object CallCurrentMethod(object[]_parametersValues)=>CallMethod(1,_parametersValues);[System.Runtime.CompilerServices.MethodImpl
(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]protected object CallMethod(int _callStackLevel,object[]_parametersValues){StackTrace
stackTrace=new StackTrace();StackFrame[]frames=stackTrace.GetFrames();_callStackLevel++;object result;if(_callStackLevel>=0&&_callStackLevel<frames.Length){StackFrame
frame=frames[_callStackLevel];MethodBase caller=frame.GetMethod();MethodInfo method=caller as  MethodInfo;if(dispatcher==null||connectionId<=0||objectId<=0){
// Frame 0 is CallMethod itself, which is why the level is raised by one. CallCurrentMethod passes
// 1, so index 2 is the proxy method that called it, such as TransmitData, and that method's
// MethodInfo is what the dispatcher receives. Remote mode needs a dispatcher and positive
// connection and object ids. If any of these is missing, a set local object is used instead, and
// with neither the call throws. HandleMethodCallResult passes a result through unchanged when it
// is null or no type is expected. Otherwise the result must be assignable to the expected type, so
// expecting a string and getting an int throws.
if(localObject==null){throw new  DispatcherException(string.Format("Cannot call remote method {0} because object is not initialized.",method.Name));}}
// Exceptions from the remote or local call are returned rather than thrown, so callers must pass
// the result through HandleMethodCallResult, which rethrows them. Local calls look the method up
// by its name and the calling method's parameter types, so an overload such as Add is chosen.
if(dispatcher!=null&&connectionId>0&&objectId>0){try{result=dispatcher.CallServerMethod(connectionId,objectId,method,_parametersValues);
}catch(Exception ex){result=ex;}}else{method=localObject.GetType().GetMethod(caller.Name,Array.ConvertAll(caller.GetParameters(),p=>p.ParameterType));if(method==null){throw new  DispatcherException(string.Format("Cannot call local method {0} because of invalid member for type {1}",caller.Name,localObject.GetType().Name));
}try{result=method.Invoke(localObject,_parametersValues);}catch(Exception ex){result=ex;}}}else{throw new  DispatcherException(string.Format("Cannot determine remote method name because index {0} is out of callstack range",_callStackLevel));
}return result;}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]protected
object CallMethod(Type _type,string _methodName)=>null;[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
protected void SetCurrentProperty(object _value){}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
protected void SetProperty(Type _type,string _propertyName,object _value){}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
protected object GetCurrentProperty()=>null;[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
protected object GetProperty(Type _type,string _propertyName)=>null;[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
protected object HandleMethodCallResult(object _callResult,Type _expectedType){if(_callResult is Exception){throw _callResult as Exception;
}if((_expectedType==null)||(_callResult==null)){return _callResult;}Type resultType=_callResult.GetType();if(_expectedType.IsAssignableFrom(resultType)){return
_callResult;}throw new Exception(string.Format("Returned Object Type [{0}] is not valid for expected return type [{1}]",resultType.Name,_expectedType.Name));
}public int ConnectionId{[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get{return connectionId;}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
set{connectionId=value;}}public int ObjectId{[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get{return objectId;}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
set{objectId=value;}}public NetworkClientDispatcher Dispatcher{[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get{return dispatcher;}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
set{dispatcher=value;}}public object LocalObject{[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get{return localObject;}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
set{localObject=value;}}}}
