using System.IO;

namespace Quatevia.ePOP3
{
    public enum BasketProgressionType { Information, Warning, Error, Done }

    public delegate void BasketProgressionEventHandler(object sender, BasketProgressionEventArgs args);

    /// <summary>
    /// What sends a basket's parts to ePMSI: BasketTransmitter over HTTP, or BasketTransmitterProxy
    /// through the relay server, which runs a BasketTransmitter there.
    /// </summary>
    public interface IBasketTransmitterInterface
    {
        string HelloWorld(string _message);
        void Clear();
        void Add(string name, string value);
        void Add(string name, FileInfo fileinfo);
        string TransmitData(bool _testLogin);
        void TestURL();
    }

    /// <summary>The period codes of an ePMSI file.</summary>
    public static class EpmsiTypePeriode
    {
        public const string Annuelle = "0";
    }

    /// <summary>The messages of a transmission that the client windows show.</summary>
    public static class ePOPMessages
    {
        public const string NoFileToTransmit = "Le panier ne contient aucun fichier à transmettre.";
        public const string Error = "Erreur : ";
        public const string Warning = "Avertissement : ";
    }

    public partial class Constants
    {
        /// <summary>The element names of the server's configuration file.</summary>
        public static readonly ConfigurationTags Configuration = new ConfigurationTags();
    }

    public class ConfigurationTags
    {
        public readonly string Configuration = "Configuration";
        public readonly string runatstartTagKey = "RunAtStart";
        public readonly string silenttrayTagKey = "SilentTray";
        public readonly string usedipaddressTagKey = "UsedIPAddress";
        public readonly string usedportTagKey = "UsedPort";
        public readonly string useproxyTagKey = "UseProxy";
        public readonly string proxyhostTagKey = "ProxyHost";
        public readonly string proxyportTagKey = "ProxyPort";
        public readonly string proxyloginneededTagKey = "ProxyLoginNeeded";
        public readonly string proxyuserTagKey = "ProxyUser";
        public readonly string proxypasswordTagKey = "ProxyPassword";
        public readonly string epmsiurlTagKey = "EpmsiURL";
        public readonly string runastrayiconTagKey = "RunAsTrayIcon";
        public readonly string allowallclientTagKey = "AllowAllClient";
        public readonly string listclientIPTagKey = "ClientIPList";
        public readonly string clientIPTagKey = "ClientIP";
    }
}
