using System;
using System.IO;
using System.Threading;
using Quatevia.ePOP3;
using Quatevia.ePOP3.Network;

namespace ePOP3Server
{
    /// <summary>
    /// Starts the relay server from its configuration file: the address and port it listens on,
    /// the clients it lets in, and the ePMSI URL and proxy its BasketTransmitter posts to.
    /// </summary>
    public static class Program
    {
        /// <summary>Creates the dispatcher of the configuration, listening; the journal goes to _logPath.</summary>
        public static NetworkServerDispatcher Start(EPOPServerConfiguration _configuration, string _logPath)
        {
            BasketTransmitter.DefaultUrl = _configuration.EpmsiURL;
            BasketTransmitter.DefaultUseProxy = _configuration.UseProxy;
            BasketTransmitter.DefaultProxyHost = _configuration.ProxyHost;
            BasketTransmitter.DefaultProxyPort = _configuration.ProxyPort;
            BasketTransmitter.DefaultUseProxyAutentification = _configuration.UseProxyAutentification;
            BasketTransmitter.DefaultProxyUser = _configuration.ProxyUser;
            BasketTransmitter.DefaultProxyPassword = _configuration.ProxyPassword;

            NetworkServerDispatcher server = new NetworkServerDispatcher();
            server.InstanciableType.Add(typeof(BasketTransmitter));
            server.AllowAllClients = _configuration.AllowAllClients;
            _configuration.AllowedClients.ForEach(server.AddAllowedClient);
            server.Listener.EventLog = new NetworkEventLog(_logPath);
            server.Listen(_configuration.UsedIPAddress, _configuration.UsedPort);
            return server;
        }

        /// <summary>ePOP3Server.exe [configuration file]: listens until Enter is pressed or the process ends.</summary>
        private static int Main(string[] args)
        {
            string file = Path.GetFullPath(args.Length > 0 ? args[0] : "ePOP3Server.xml");
            EPOPServerConfiguration configuration = new EPOPServerConfiguration(file);
            configuration.LoadFromFile();
            NetworkServerDispatcher server = Start(configuration, Path.ChangeExtension(file, ".log"));
            Console.WriteLine("ePOP3 relay on " + server.Listener.EndPoint + ", posting to " + configuration.EpmsiURL);
            bool stop = false;
            new Thread(() => { stop = Console.In.ReadLine() != null; }) { IsBackground = true }.Start();
            while (!stop)
            {
                Thread.Sleep(1000);
                server.Listener.EventLog.Flush();
            }
            server.Close();
            server.Listener.EventLog.Flush();
            return 0;
        }
    }
}
