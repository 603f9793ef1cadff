/*
 * Collects named text and file fields, posts them in one HTTP POST and returns the server's reply
 * as text. Proxy and URL settings are copied from the static defaults when an instance is built,
 * and the instance properties can change them later. Add appends fields to paramList. TransmitData
 * picks a URL-encoded body when no file was added and a multipart body otherwise, then passes each
 * field through AddValueToBoundary to SendString or SendFileInfo. Those methods share refWriter,
 * the boundary strings, HasAFile and IsFirstField, which are only set while TransmitData runs.
 * Clear empties the list, and TestURL only checks that a POST stream to the base URL can be
 * opened.
 */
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
/// HasAFile is set by the file overload of Add and reset only by Clear. It fixes the body format
/// for the whole request, so once a file is added every text field is also sent as a multipart
/// part. IsFirstField is set to true at the start of each TransmitData and cleared after the first
/// URL-encoded field, so only later fields get the "&amp;" prefix. In that form only values are
/// URL-encoded, and names are written as given.
/// </summary>
private string BoundaryFinString;private bool HasAFile=false;private bool IsFirstField=false;private bool useProxy;private bool useProxyAutentification
;private string proxyHost;private int proxyPort;private string proxyUser;private string proxyPassword;private string url;public HttpWebRequest Request;public CookieContainer Cookies;[System.
Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public BasketTransmitter()
{useProxy=DefaultUseProxy;useProxyAutentification=DefaultUseProxyAutentification;proxyHost=DefaultProxyHost;proxyPort=
DefaultProxyPort ;proxyUser=DefaultProxyUser;proxyPassword=DefaultProxyPassword;url=DefaultUrl;Cookies=new CookieContainer();InitParamList();}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
private void InitParamList(){paramList=
new System.Collections.ArrayList();}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
private void InitBoundaryString(){Boundary=DateTime.Now.Ticks.ToString("X");BoundaryString="--"+Boundary;BoundaryFinString=BoundaryString+"--";}[
System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
public void Add(string name,string value)=>paramList.Add(new BasketTransmitterValue(name,value));[System.Runtime.CompilerServices.MethodImpl
(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public void Add(string name,FileInfo fileinfo){HasAFile=true;paramList.Add(new BasketTransmitterValue(name,fileinfo));
}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private void AddValueToBoundary(BasketTransmitterValue value)
{if(value.Value is FileInfo){SendFileInfo(value.Name,(FileInfo)value.Value);}else if(value.Value is string){SendString(value.Name,(string)value.Value);}else{throw new  Exception("Unexpected C# Object Type");}
}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private void SendString(string
name,string value){string text;if(HasAFile){text=string.Format("{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n"
,BoundaryString,name,value);}else if(IsFirstField){text=string.Format("{0}={1}",name,HttpUtility.UrlEncode(value));IsFirstField=false;}else{text=string.Format(
"&{0}={1}",name,HttpUtility.UrlEncode(value));}refWriter.Write(text);}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private void SendFileInfo(string
name,FileInfo file){if(HasAFile){string header=string.Format("{0}\r\nContent-Disposition: form-data;name=\"{1}\";filename=\"{2}\"\r\nContent-Type: application/octet-stream\r\n\r\n"
,BoundaryString,name,file.Name);refWriter.Write(header);refWriter.Flush();Stream output=refWriter.BaseStream;byte[]buffer=new byte[4096];
// The file bytes go straight to the writer's base stream in 4096-byte chunks, so the header text
// must be flushed first or it would land after the data. An empty file writes no bytes but still
// gets its part header and trailing CRLF. The file is closed even when the upload fails.
FileStream input=file.OpenRead();try{int read;while((read=input.Read(buffer,0,buffer.Length))>0){output.Write(buffer,0,read);}}finally{input.Close();}refWriter.Write("\r\n");}else{throw 
new Exception("Invalid value Type");}}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
public void Clear(){paramList.Clear();HasAFile=false;}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
public string TransmitData(bool _testLogin){Uri uri=new Uri(url+(url.EndsWith("/")?"":"/")+(_testLogin?"testlogin.aspx":"ePop3Server.aspx"));
Request=(HttpWebRequest)HttpWebRequest.Create(uri);Request.CookieContainer=new CookieContainer();Request.Timeout=-1;try{Request.
Proxy=Quatevia.ePOP3.Tools.Library.CreateProxy(useProxy,proxyHost,proxyPort,useProxyAutentification,proxyUser,proxyPassword);}catch(Exception ex){throw  new
Quatevia.ePOP3.Network.NetworkException("Proxy Error:"+ex.Message,ex);}Request.Method="POST";Request.Headers["Accept-Encoding"]="gzip, deflate";
// A reply compressed as asked is decompressed before it is read.
Request.AutomaticDecompression=DecompressionMethods.GZip|DecompressionMethods.Deflate;
// The boundary is the current tick count in hex and is made only when a file is present. The
// Content-Type header carries it without dashes, while each part starts with "--" plus the
// boundary. If Boundary were "ABC", each part would start with "--ABC" and the body would end with
// "--ABC--".
Request.UserAgent="";if(HasAFile){InitBoundaryString();Request.ContentType="multipart/form-data; boundary="+Boundary;}else{
// GetRequestStream opens the connection, so the proxy, method and headers must all be set before
// this call. The StreamWriter uses its default UTF-8 encoding for text fields and part headers,
// while file bytes bypass it. paramList is not emptied after sending, so a second TransmitData
// sends the same fields again unless Clear is called first.
Request.ContentType="application/x-www-form-urlencoded";}refWriter=new StreamWriter(Request.GetRequestStream());IsFirstField=true;
// A field that can't be written (a file gone) aborts the request, which releases its connection.
try{foreach(BasketTransmitterValue value in paramList){AddValueToBoundary(value);}}catch{refWriter=null;Request.Abort();throw;}
// The closing line is the delimiter with two dashes appended. The writer must be closed before
// GetResponse, since the request stream has to be finished first.
if(HasAFile){refWriter.Write(BoundaryFinString+"\r\n");}refWriter.Flush();refWriter.Close();refWriter=null;HttpWebResponse
response=(HttpWebResponse)Request.GetResponse();try{foreach(Cookie cookie in response.Cookies){Cookies.Add(cookie);}{Stream responseStream
 =response.GetResponseStream();{byte[]buffer=new byte[512];System.Text.Decoder decoder=System.Text.Encoding.Default.GetDecoder();char[]chars=new char[System.Text.Encoding.Default.GetMaxCharCount(buffer.Length)];{int read=responseStream.Read(buffer,0,buffer.Length);{string reply=string.Empty;while(read>0){reply+=new string(chars,0,decoder.GetChars(buffer,0,read,chars,0));read=responseStream.Read(buffer,0,buffer.Length);}
// Every CR and LF is removed from the reply, so a multi-line answer comes back as one joined line.
// The reply is decoded with the system default encoding by one decoder, which keeps a multi-byte
// character cut by a chunk edge whole; a failed read still releases the response.
responseStream.Close();response.Close();Request.Abort();Request=null;return reply.Replace("\n",string.Empty).Replace(
"\r",string.Empty);}}}}}finally{response.Close();}}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public void TestURL(){HttpWebRequest request=(HttpWebRequest)HttpWebRequest.Create(url);request.Timeout=-1;try{request.Proxy=Quatevia.ePOP3.Tools.Library.CreateProxy(useProxy,proxyHost,proxyPort,useProxyAutentification,proxyUser,proxyPassword);
}catch(Exception ex){throw new Quatevia.ePOP3.Network.NetworkException("Proxy Error:"+ex.Message,ex);}request.
Method="POST";request.ContentType="application/x-www-form-urlencoded";try{try{StreamWriter writer=new StreamWriter(request.GetRequestStream());writer.
Close();}finally{request.Abort();}}catch(Exception ex){throw new Quatevia.ePOP3.Network.NetworkException("URL Error:"+ex.Message,ex);}
}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public string HelloWorld(string _message){return "Hello World";}public bool UseProxy{[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get{return useProxy;}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
set{useProxy=value;}}public bool UseProxyAutentification{[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get{return useProxyAutentification;}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
set{useProxyAutentification=value;}}public string ProxyHost{[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get{return proxyHost;}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]set{
// These setters change only this instance's fields. The fields are read when TransmitData or
// TestURL builds its request, so a change takes effect on the next call. Changing a static Default
// value later does not affect instances that already exist.
proxyHost=value;}}public int ProxyPort{[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get{return proxyPort;}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
set{proxyPort=value;}}public string ProxyUser{[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get{return proxyUser;}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
set{proxyUser=value;}}public string ProxyPassword{[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get{return proxyPassword;}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]set{
// TestURL posts to Url exactly as given, while TransmitData appends a page name to it. The static
// constructor sets the defaults that new instances copy: no proxy, no proxy login, empty host,
// user and password, port 0, and a fixed base URL. BasketTransmitterValue pairs a name with a
// string or FileInfo value, and AddValueToBoundary throws for any other value type.
proxyPassword=value;}}public string Url{[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get{return url;}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]set{url
=value;}}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]static BasketTransmitter()
{DefaultUseProxy=false;DefaultUseProxyAutentification=false;DefaultProxyHost=string.Empty;DefaultProxyPort=0;DefaultProxyUser=
string.Empty;DefaultProxyPassword=string.Empty;DefaultUrl="http://www.server.example/ePOP3Server";}private class BasketTransmitterValue
{private string paramName;private object paramValue;[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
public BasketTransmitterValue(string name,object value){Name=name;Value=value;}public string Name{[System.Runtime.CompilerServices.MethodImpl
(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get{return paramName;}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
set{paramName=value;}}public object Value{[System.Runtime.CompilerServices.MethodImpl
(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get{return paramValue;}[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
set{paramValue=value;}}}}}
