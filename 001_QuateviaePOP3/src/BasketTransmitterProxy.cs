using System.Xml.Serialization;
using System.Web;
using System.IO;
using Quatevia.ePOP3.Network;
using Quatevia.ePOP3;
namespace Quatevia.ePOP3{public class BasketTransmitterProxy:
NetworkClientProxy,IBasketTransmitterInterface{public BasketTransmitterProxy(NetworkClientDispatcher _dispatcher,int _connectionId):base(_dispatcher,_connectionId,typeof(BasketTransmitter).FullName,new System.Type[0],new object[0]){}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
public string HelloWorld(string _message)=>HandleMethodCallResult(CallCurrentMethod(new object[]{_message}),typeof(string)) 
as string;[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public void
Clear()=>HandleMethodCallResult(CallCurrentMethod(null),null);[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
public void Add(string name,string value)=>HandleMethodCallResult(CallCurrentMethod(new object[]{name,value}),null);[System.Runtime.CompilerServices.MethodImpl
(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public void Add(string name,FileInfo fileinfo)=>HandleMethodCallResult
(CallCurrentMethod(new object[]{name,fileinfo}),null);[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
public string TransmitData(bool _testLogin)=>HandleMethodCallResult(CallCurrentMethod(new object[]{_testLogin}),typeof(string)) 
as string;[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public void
TestURL()=>HandleMethodCallResult(CallCurrentMethod(null),null);}}
