// Stand-in for the ePMSI web service (not available): a small HTTP server on 127.0.0.1 that
// takes ePOP3's posts. testlogin.aspx checks the login fields; ePop3Server.aspx checks them too
// and stores the posted file with its fields. Each answer is "OK", or an error text built from
// the request, gzipped when the client asks for it, as a web server does. The forms are parsed by System.Net.Http.Formatting (Microsoft.AspNet.WebApi.Client).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;

namespace EpmsiServer
{
    public class Server : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string user;
        private readonly string password;
        private readonly string folder;
        private int received;

        public Server(int _port, string _user, string _password, string _folder)
        {
            user = _user;
            password = _password;
            folder = _folder;
            Directory.CreateDirectory(folder);
            listener.Prefixes.Add("http://127.0.0.1:" + _port + "/");
        }

        public void Start()
        {
            listener.Start();
            new Thread(Loop) { IsBackground = true, Name = "ePMSI stand-in" }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(delegate { Answer(context); });
            }
        }

        private void Answer(HttpListenerContext _context)
        {
            string answer;
            int status = 200;
            try
            {
                answer = Handle(_context.Request, ref status);
            }
            catch (Exception ex)
            {
                status = 400;
                answer = "ERREUR : requête illisible (" + ex.Message + ")";
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            try
            {
                if ((_context.Request.Headers["Accept-Encoding"] ?? string.Empty).Contains("gzip"))
                {
                    MemoryStream compressed = new MemoryStream();
                    using (GZipStream gzip = new GZipStream(compressed, CompressionMode.Compress))
                    {
                        gzip.Write(bytes, 0, bytes.Length);
                    }
                    bytes = compressed.ToArray();
                    _context.Response.AddHeader("Content-Encoding", "gzip");
                }
                _context.Response.StatusCode = status;
                _context.Response.ContentType = "text/plain; charset=utf-8";
                _context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                _context.Response.Close();
            }
            catch (Exception)
            {
                // The client may have gone: ePOP3's URL test writes its post and leaves.
            }
        }

        private string Handle(HttpListenerRequest _request, ref int _status)
        {
            string page = _request.Url.AbsolutePath.TrimEnd('/');
            page = page.Substring(page.LastIndexOf('/') + 1).ToLowerInvariant();
            NameValueCollection fields = new NameValueCollection();
            List<Tuple<string, string, byte[]>> files = new List<Tuple<string, string, byte[]>>();
            Read(_request, fields, files);

            if (page != "testlogin.aspx" && page != "epop3server.aspx")
            {
                _status = 404;
                return "ERREUR : page " + _request.Url.AbsolutePath + " inconnue";
            }
            if (fields["EpmsiLogin"] != user || fields["EpmsiPassword"] != password)
            {
                return "ERREUR : identifiant ou mot de passe refusé pour l'utilisateur " + fields["EpmsiLogin"];
            }
            if (page == "testlogin.aspx")
            {
                return "OK";
            }
            if (files.Count == 0)
            {
                return "ERREUR : aucun fichier dans l'envoi de " + fields["EpmsiLogin"];
            }
            foreach (Tuple<string, string, byte[]> file in files)
            {
                string name = Interlocked.Increment(ref received).ToString("D3") + "_" + Path.GetFileName(file.Item2);
                File.WriteAllBytes(Path.Combine(folder, name), file.Item3);
                File.WriteAllLines(Path.Combine(folder, name + ".fields.txt"),
                    fields.AllKeys.Select(k => k + "=" + fields[k]).Concat(new[] { file.Item1 + "=" + file.Item2 }));
            }
            return "OK";
        }

        /// <summary>Parses a url-encoded or multipart form: fields by name, files as (field, file name, bytes).</summary>
        private static void Read(HttpListenerRequest _request, NameValueCollection _fields, List<Tuple<string, string, byte[]>> _files)
        {
            if (!_request.HasEntityBody)
            {
                return;
            }
            StreamContent content = new StreamContent(_request.InputStream);
            content.Headers.ContentType = MediaTypeHeaderValue.Parse(_request.ContentType);
            if (content.IsMimeMultipartContent())
            {
                foreach (HttpContent part in content.ReadAsMultipartAsync().Result.Contents)
                {
                    string name = part.Headers.ContentDisposition.Name.Trim('"');
                    string fileName = part.Headers.ContentDisposition.FileName;
                    if (fileName == null)
                    {
                        _fields.Add(name, part.ReadAsStringAsync().Result);
                    }
                    else
                    {
                        _files.Add(Tuple.Create(name, fileName.Trim('"'), part.ReadAsByteArrayAsync().Result));
                    }
                }
            }
            else if (content.IsFormData())
            {
                _fields.Add(content.ReadAsFormDataAsync().Result);
            }
        }
    }

    internal static class Program
    {
        /// <summary>EpmsiServer.exe port user password folder: serves until Enter is pressed or the process ends.</summary>
        private static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: EpmsiServer.exe <port> <user> <password> <folder>");
                return 2;
            }
            using (Server server = new Server(int.Parse(args[0]), args[1], args[2], args[3]))
            {
                server.Start();
                Console.WriteLine("ePMSI stand-in on http://127.0.0.1:" + args[0] + "/, files in " + Path.GetFullPath(args[3]));
                if (Console.In.ReadLine() == null)
                {
                    Thread.Sleep(Timeout.Infinite);
                }
            }
            return 0;
        }
    }
}
