using System;
using System.Xml.Serialization;
using System.Web;
using System.Net;
using System.IO;
[assembly:System.Reflection.AssemblyVersionAttribute("3.0.3.18363")]namespace Quatevia.ePOP3{public class BasketTransmitter:IBasketTransmitterInterface{public static
bool DefaultUseProxy;public static bool DefaultUseProxyAutentification;public static string DefaultProxyHost;public static int DefaultProxyPort
;public static string DefaultProxyUser;public static string DefaultProxyPassword;public static string DefaultUrl;private StreamWriter
refWriter=null;private System.Collections.ArrayList paramList;private string Boundary;private string BoundaryString;
/// <summary>
/// Boundary strings are rebuilt from the clock only when a request carries a file, so they are
/// stale or null until TransmitData sets them; SendString and SendFileInfo read them only in
/// multipart mode.
/// </summary>
private string BoundaryFinString;private bool HasAFile=false;private bool IsFirstField=false;private bool useProxy;private bool useProxyAutentification
;private string proxyHost;private int proxyPort;private string proxyUser;private string proxyPassword;private string url;public HttpWebRequest Request;public CookieContainer Cookies;[System.
Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public BasketTransmitter()
{useProxy=DefaultUseProxy;useProxyAutentification=BasketTransmitter.DefaultUseProxyAutentification;proxyHost=BasketTransmitter.DefaultProxyHost;proxyPort=
DefaultProxyPort ;proxyUser=BasketTransmitter.DefaultProxyUser;proxyPassword=DefaultProxyPassword;url=DefaultUrl;Cookies=new CookieContainer();InitParamList();}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
private void InitParamList(){(paramList)=
new System.Collections.ArrayList();}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
private void InitBoundaryString(){Boundary=DateTime.Now.Ticks.ToString("X");BoundaryString="--"+Boundary;BoundaryFinString=BoundaryString+"--";}[
System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
public void Add(string name,string value)=>paramList.Add(new BasketTransmitterValue(name,value));[System.Runtime.CompilerServices.MethodImpl
(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public void Add(string name,FileInfo fileinfo){HasAFile=true;paramList.Add(new BasketTransmitterValue(name,fileinfo));
}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private void AddValueToBoundary(BasketTransmitterValue c)
{if(c.Value is FileInfo){SendFileInfo(c.Name,(FileInfo)c.Value);}else if(c.Value is string){SendString(c.Name,(string)c.Value);}else{throw new  Exception("Unexpected C# Object Type");}
}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private void SendString(string
c,string d){string e;if(HasAFile){e=string.Format("{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n"
,BoundaryString,c,d);}else if(IsFirstField){e=string.Format("{0}={1}",c,HttpUtility.UrlEncode(d));IsFirstField=false;}else{e=string.Format(
"&{0}={1}",c,HttpUtility.UrlEncode(d));}refWriter.Write(e);}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private void SendFileInfo(string
c,FileInfo d){if(HasAFile){string e=string.Format("{0}\r\nContent-Disposition: form-data;name=\"{1}\";filename=\"{2}\"\r\nContent-Type: application/octet-stream\r\n\r\n"
,BoundaryString,c,d.Name);refWriter.Write(e);refWriter.Flush();Stream o=refWriter.BaseStream;byte[]t=new byte[4096];
// The file bytes go straight to the writer's base stream in 4096-byte chunks, so the header text
// must be flushed first or it would land after the data. An empty file writes no bytes but still
// gets its part header and trailing CRLF. The file is closed even when the upload fails.
FileStream ar=d.OpenRead();try{int @as;while((@as=ar.Read(t,0,4096))>0){o.Write(t,0,@as);}}finally{ar.Close();}refWriter.Write("\r\n");}else{throw 
new Exception("Invalid value Type");}}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
public void Clear(){(paramList).Clear();HasAFile=false;}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
public string TransmitData(bool _testLogin){Uri c=new Uri(url+(url.EndsWith("/")?"":"/")+(_testLogin?"testlogin.aspx":"ePop3Server.aspx"));
// Each request gets a fresh cookie container, so cookies collected in Cookies are never sent back;
// replies only add to Cookies. A timeout of -1 means the request waits with no limit.
Request=(HttpWebRequest)(HttpWebRequest.Create(c));Request.CookieContainer=new CookieContainer();Request.Timeout=-1;try{Request.
Proxy=Quatevia.ePOP3.Tools.Library.CreateProxy(useProxy,proxyHost,proxyPort,useProxyAutentification,proxyUser,proxyPassword);}catch(Exception d){throw  new
Quatevia.ePOP3.Network.NetworkException("Proxy Error:"+d.Message,d);}Request.Method="POST";Request.Headers["Accept-Encoding"]="gzip, deflate";
// A reply compressed as asked is decompressed before it is read.
Request.AutomaticDecompression=DecompressionMethods.GZip|DecompressionMethods.Deflate;
// One file among the fields switches the whole body to multipart, so string fields are then
// written as parts too. Clear resets this flag; nothing else does.
Request.UserAgent="";if(HasAFile){InitBoundaryString();Request.ContentType="multipart/form-data; boundary="+Boundary;}else{
// IsFirstField must be true before the loop so the first url-encoded pair has no leading
// ampersand, e.g. a=1 then &b=2 gives "a=1&b=2". In multipart mode it is never read. Field names
// are written without encoding in both modes.
Request.ContentType="application/x-www-form-urlencoded";}refWriter=new StreamWriter(Request.GetRequestStream());IsFirstField=true;int
e;BasketTransmitterValue o;
// A field that can't be written (a file gone) aborts the request, which releases its connection.
try{for(e=0;e<(paramList).Count;e++){o=(BasketTransmitterValue) (paramList)[e];AddValueToBoundary(o);}}catch{refWriter=null;Request.Abort();throw;}
// The closing line is the delimiter with two dashes appended. The writer must be closed before
// GetResponse, since the request stream has to be finished first.
if(HasAFile){refWriter.Write(BoundaryFinString+"\r\n");}refWriter.Flush();refWriter.Close();refWriter=null;HttpWebResponse
t=(HttpWebResponse)(Request.GetResponse());try{foreach(Cookie ar in t.Cookies){Cookies.Add(ar);}{HttpWebResponse @as=t;{Stream bo
 =@as.GetResponseStream();{byte[]bp=new byte[512];System.Text.Decoder dc=System.Text.Encoding.Default.GetDecoder();char[]ch=new char[System.Text.Encoding.Default.GetMaxCharCount(512)];{int bq=bo.Read(bp,0,512);{string br=string.Empty;while(bq>0){br+=new string(ch,0,dc.GetChars(bp,0,bq,ch,0));bq=bo.Read(bp,0,512);}
// Every CR and LF is removed from the reply, so a multi-line answer comes back as one joined line.
// The reply is decoded with the system default encoding by one decoder, which keeps a multi-byte
// character cut by a chunk edge whole; a failed read still releases the response.
bo.Close();@as.Close();Request.Abort();Request=null;bo=null;@as=null;return br.Replace(""+char.ConvertFromUtf32(10)+"",string.Empty).Replace(""+
char.ConvertFromUtf32(13)+"",string.Empty);}}}}}}finally{t.Close();}}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public void TestURL(){HttpWebRequest c=(HttpWebRequest)(HttpWebRequest.Create(url));c.Timeout=-1;try{c.Proxy=Quatevia.ePOP3.Tools.Library.CreateProxy(useProxy,proxyHost,proxyPort,useProxyAutentification,proxyUser,proxyPassword);
}catch(Exception d){throw new Quatevia.ePOP3.Network.NetworkException("Proxy Error:"+d.Message,d);}c.
Method="POST";c.ContentType="application/x-www-form-urlencoded";try{try{StreamWriter e=new StreamWriter(c.GetRequestStream());e.
Close();}finally{c.Abort();}}catch(Exception o){throw new Quatevia.ePOP3.Network.NetworkException("URL Error:"+o.Message,o);}
}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public string HelloWorld(string _message){return "Hello World";}public bool UseProxy{[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get{return useProxy;}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
set{useProxy=value;}}public bool UseProxyAutentification{[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get{return useProxyAutentification;}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
set{useProxyAutentification=value;}}public string ProxyHost{[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get{return proxyHost;}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]set{
// None of these setters checks its value; a null or empty proxy host or url is only met when the
// next request is built.
proxyHost=value;}}public int ProxyPort{[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get{return proxyPort;}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
set{proxyPort=value;}}public string ProxyUser{[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get{return proxyUser;}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
set{proxyUser=value;}}public string ProxyPassword{[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get{return proxyPassword;}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]set{
proxyPassword=value;}}public string Url{[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get{return url;}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]set{url
=value;}}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]static BasketTransmitter()
{DefaultUseProxy=false;DefaultUseProxyAutentification=false;DefaultProxyHost=string.Empty;DefaultProxyPort=0;DefaultProxyUser=
string.Empty;DefaultProxyPassword=string.Empty;DefaultUrl="http://www.server.example/ePOP3Server";}private class BasketTransmitterValue
{private string paramName;private object paramValue;[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
public BasketTransmitterValue(string c,object d){Name=c;Value=d;}public string Name{[System.Runtime.CompilerServices.MethodImpl
(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get{return paramName;}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
set{paramName=value;}}public object Value{[System.Runtime.CompilerServices.MethodImpl
(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get{return paramValue;}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
set{paramValue=value;}}}}}
