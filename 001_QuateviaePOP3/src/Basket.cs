using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Quatevia.Outils.ZipLib;
using Quatevia.ePOP3.Network;
using Quatevia.ControlIntegrite;
using Quatevia.ePOP3.Tools;

namespace Quatevia.ePOP3
{
	/// <summary>
	/// Classe gérant un panier de transmission
	/// </summary>
	public class Basket
	{
		/// <summary>
		/// Liste des composants à vérifier pour obtenir la signature
		/// </summary>
		private static List<string> CompListeVerifVersion = null;
		/// <summary>
		/// Permet de stocker dans un fichier les informations d'ePOP à envoyer pour la signature
		/// </summary>
		public static string SigneurEpop = string.Empty;

		#region Variables membres
		/// <summary>
		/// Indice en cours des fichiers du panier
		/// </summary>
		private int indiceCourant = 0;
		/// <summary>
		/// Liste des fichiers du panier
		/// </summary>
		private List<BasketFileDesc> _files = new List<BasketFileDesc>();
		/// <summary>
		/// Répertoire temporaire de la classe
		/// </summary>
		private string _tempDir = string.Empty;
		/// <summary>
		/// Chemin du panier courant
		/// </summary>
		private string _currentPath = string.Empty;
		/// <summary>
		/// Identifiant ePmsi
		/// </summary>
		private string _currentEpmsiLogin = string.Empty;
		/// <summary>
		/// Mot de passe ePmsi
		/// </summary>
		private string _currentEpmsiPassword = string.Empty;
		/// <summary>
		/// Commentaires généraux concernant le panier
		/// </summary>
		private string _currentComments = string.Empty;
		/// <summary>
		/// Transmetteur de panier côté proxy .Net
		/// </summary>
		private BasketTransmitterProxy _tpx = null;
		/// <summary>
		/// Transmetteur de panier côté client http
		/// </summary>
		private BasketTransmitter _transmitter = null;
		/// <summary>
		/// Cache définissant une connexion établie avec une application de transmission via proxy .Net
		/// </summary>
		private Quatevia.ePOP3.Network.NetworkClientDispatcher _nd = null;
		/// <summary>
		/// Chemin du répertoire de travail pour transmettre le fichier d'empreintes des fichiers
		/// </summary>
		private string _dirTransmission = string.Empty;
		/// <summary>
		/// Chemin du répertoire de travail pour transmettre les fichiers
		/// </summary>
		private string _dirFichiers = string.Empty;
		/// <summary>
		/// Cache gérant les événements survenus sur un contexte de transmission proxy .Net
		/// </summary>
		private NetworkEventLog _eventLog = null;
		/// <summary>
		/// Booléen permettant l'annulation des opérations de manipulation de panier
		/// </summary>
		private bool _cancel = false;
		#endregion

		/// <summary>
		/// Gestionnaire d'événement de la progression
		/// </summary>
		public event BasketProgressionEventHandler Progression = null;

		#region Constructeurs C#
		/// <summary>
		/// Constructeur par défaut de la classe panier
		/// </summary>
		static Basket()
		{
			// The list is filled once per process; CalculateEpopSigning below reads it, so it must
			// be built before that call.
			CompListeVerifVersion = null;
			CompListeVerifVersion = new List<string>();
			string assemblyPath = Assembly.GetAssembly(typeof(Basket)).Location;
			string assemblyDir = Path.GetDirectoryName(assemblyPath) + "\\";
			// If the assembly location is empty (for example when loaded from a byte array), the
			// list stays empty and the signature is computed over no files.
			if (!assemblyPath.Equals(string.Empty) && Directory.Exists(assemblyDir))
			{
				CompListeVerifVersion.Add(assemblyPath);
				CompListeVerifVersion.Add(assemblyDir + "Quatevia.ControlIntegrite.dll");
				CompListeVerifVersion.Add(assemblyDir + "Quatevia.Outils.ZipLib.dll");
				CompListeVerifVersion.Add(assemblyDir + "Sharp7zip.dll");
				// The network assembly is looked up by its file name next to this assembly, not at
				// its own load location.
				CompListeVerifVersion.Add(assemblyDir + Path.GetFileName(Assembly.GetAssembly(typeof(NetworkListener)).Location));
			}
			// Any missing component makes CalculateEpopSigning throw, which fails the static
			// constructor and leaves the Basket type unusable for the rest of the process.
			SigneurEpop = CalculateEpopSigning();
		}
		/// <summary>
		/// Constructeur par défaut de la classe panier
		/// </summary>
		public Basket()
		{
			_files = new List<BasketFileDesc>();
			_tempDir = string.Empty;
			_currentPath = string.Empty;
			_currentEpmsiLogin = string.Empty;
			_currentEpmsiPassword = string.Empty;
			_currentComments = string.Empty;
			_dirTransmission = string.Empty;
			_dirFichiers = string.Empty;

			// Without a given directory, the working area lives under the user's roaming
			// application data folder.
			_tempDir = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

			if (!_tempDir.EndsWith("\\"))
				_tempDir = _tempDir + "\\";

			// GetTempFileName creates an empty file in the system temp folder; only its unique
			// name is reused here to get a per-instance directory name, and that file is removed.
			string fichierTemporaire = Path.GetTempFileName();
			File.Delete(fichierTemporaire);
			_tempDir = _tempDir + "ePOP3-" + Path.GetFileName(fichierTemporaire);
			// Both working directories sit under _tempDir, so ReleaseTemp deleting _tempDir
			// removes them both.
			_dirTransmission = _tempDir + "\\" + "trans" + "\\";
			_dirFichiers = _tempDir + "\\" + "dirfich" + "\\";
		}
		/// <summary>
		/// Constructeur de Basket avec le choix du répertoire d'opérations temporaires
		/// </summary>
		/// <param name="_temporaryPath">Chemin du répertoire d'opérations temporaires</param>
		public Basket(string _temporaryPath)
		{
			_files = new List<BasketFileDesc>();
			_tempDir = string.Empty;
			_currentPath = string.Empty;
			_currentEpmsiLogin = string.Empty;
			_currentEpmsiPassword = string.Empty;
			_currentComments = string.Empty;
			_dirTransmission = string.Empty;
			_dirFichiers = string.Empty;

			// A null, empty or nonexistent path falls back to the application data folder instead
			// of failing.
			if ((_temporaryPath == null) || (_temporaryPath.Equals(string.Empty)) || (!Directory.Exists(_temporaryPath)))
				_tempDir = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			else
				_tempDir = _temporaryPath;

			if (!_tempDir.EndsWith("\\"))
				_tempDir = _tempDir + "\\";

			string fichierTemporaire = Path.GetTempFileName();
			File.Delete(fichierTemporaire);
			_tempDir = _tempDir + "ePOP3-" + Path.GetFileName(fichierTemporaire);
			_dirTransmission = _tempDir + "\\" + "trans" + "\\";
			_dirFichiers = _tempDir + "\\" + "dirfich" + "\\";
		}
		#endregion
		#region Méthodes privées
		/// <summary>
		/// Méthode interne déclenchant un événement de progression
		/// </summary>
		/// <param name="_type">Type de l'opération</param>
		/// <param name="_information">Information complémentaire</param>
		/// <param name="_details">Détails de l'événement</param>
		private void FireAProgression(BasketProgressionType _type, string _information, string _details)
		{
			// Nothing is written to the event log when no one subscribes to Progression.
			if (Progression != null)
			{
				BasketProgressionEventArgs args = new BasketProgressionEventArgs(_type, _information, _details);
				Progression(this, args);
				if (_eventLog != null)
				{
					_eventLog.AddEvent(new NetworkEvent(NetworkEventType.Misc, "Opération dans le panier", _information, _details));
				}
			}
		}
		#endregion
		#region Méthodes publiques

		#region Méthodes de connexion et de déconnexion

		/// <summary>
		/// Méthode de connexion à une application de transmission de panier en utilisant les remoting .Net
		/// </summary>
		/// <param name="ipAddress">Adresse IP de l'application de transmission</param>
		/// <param name="_port">Port d'écoute de l'application de transmission</param>
		/// <param name="_epmsiUser">Identifiant de connexion ePmsi</param>
		/// <param name="_epmsiPassword">Mot de passe ePmsi</param>
		/// <param name="_encryptTransmission">Indique si la communication entre l'application et le serveur ePmsi doit être chiffrée</param>
		public void Connect(string ipAddress, int _port, string _epmsiUser, string _epmsiPassword, bool _encryptTransmission)
		{
			// Any previous connection of either kind is closed first, so only one transmitter is
			// set at a time.
			Disconnect();

			_currentEpmsiLogin = _epmsiUser;
			_currentEpmsiPassword = _epmsiPassword;

			_nd = new Quatevia.ePOP3.Network.NetworkClientDispatcher();
			_nd.Listener.EventLog = _eventLog;
			_nd.Listen();
			// The returned socket id identifies this connection for the encryption flag and for
			// the proxy transmitter.
			int _remoteSocket = _nd.Connect(ipAddress, _port);
			if (_encryptTransmission)
			{
				_nd.Listener.ConnectionById(_remoteSocket).EncryptTransmission = true;
			}
			_tpx = new BasketTransmitterProxy(_nd, _remoteSocket);
		}

		/// <summary>
		/// Méthode de connexion à une application de transmission de panier en utilisant une connexion http
		/// </summary>
		/// <param name="_epmsiURL">URL de l'application ePmsi</param>
		/// <param name="_epmsiUser">Identifiant de connexion ePmsi</param>
		/// <param name="_epmsiPassword">Mot de passe ePmsi</param>
		/// <param name="_useProxy">Indique si un proxy doit être authentifié</param>
		/// <param name="_proxyHost">Nom ou adresse IP du proxy</param>
		/// <param name="_proxyPort">Port du serveur proxy</param>
		/// <param name="_useProxyAutentification">Indique si une autentification est nécessaire pour accéder au proxy</param>
		/// <param name="_proxyUser">Identifiant d'accès au proxy</param>
		/// <param name="_proxyPassword">Mot de passe d'accès au proxy</param>
		public void Connect(string _epmsiURL, string _epmsiUser, string _epmsiPassword, bool _useProxy, string _proxyHost, Int32 _proxyPort, bool _useProxyAutentification, string _proxyUser, string _proxyPassword)
		{
			// Disconnect clears the relay transmitter, so Transmitter returns this HTTP
			// transmitter afterwards.
			Disconnect();

			_currentEpmsiLogin = _epmsiUser;
			_currentEpmsiPassword = _epmsiPassword;

			_transmitter = new BasketTransmitter();
			// A null or empty URL keeps the transmitter's own default URL.
			if (_epmsiURL != null && !_epmsiURL.Equals(string.Empty))
				_transmitter.Url = _epmsiURL;
			_transmitter.UseProxy = _useProxy;
			_transmitter.ProxyHost = _proxyHost;
			_transmitter.ProxyPort = _proxyPort;
			_transmitter.UseProxyAutentification = _useProxyAutentification;
			_transmitter.ProxyUser = _proxyUser;
			_transmitter.ProxyPassword = _proxyPassword;
		}

		/// <summary>
		/// Méthode déconnectant l'utilisateur du service de transmission
		/// </summary>
		public void Disconnect()
		{
			if (_nd != null)
			{
				if (_nd.State != NetworkListenerState.Closed)
					_nd.Close();
				_nd = null;
			}
			// The event log is flushed even when no relay connection was open.
			if (EventLog != null)
				EventLog.Flush();

			_tpx = null;
			_transmitter = null;
		}
		#endregion
		#region Méthodes de manipulation de la liste de fichiers

		/// <summary>
		/// Méthode permettant de rechercher un fichier par type dans le panier
		/// </summary>
		/// <param name="_type">Type de fichier à récupérer</param>
		/// <returns>Descripteur du fichier à récupérer ou null si le fichier n'a pas été trouvé</returns>
		public BasketFileDesc FindFileByType(string _type)
		{
			// TypeArchive equality is case-sensitive; only the first match is returned.
			return _files.Find(delegate(BasketFileDesc cd) { return cd.TypeArchive.Equals(_type); });
		}

		/// <summary>
		/// Méthode permettant de rechercher un fichier par son identifiant dans le panier
		/// </summary>
		/// <param name="_id">Identifiant du fichier</param>
		/// <returns>Descripteur du fichier à rechercher ou null si le fichier n'a pas été trouvé</returns>
		public BasketFileDesc FindFileById(int _id)
		{
			string id = _id.ToString();
			// IDs are stored as strings, so the integer is converted before comparing.
			return _files.Find(delegate(BasketFileDesc cd) { return cd.ID.Equals(id); });
		}

		/// <summary>
		/// Méthode permettant de rechercher un fichier par son chemin dans le panier
		/// </summary>
		/// <param name="_path">Chemin du fichier à rechercher</param>
		/// <returns>Descripteur du fichier recherché ou null si le fichier n'a pas été trouvé</returns>
		public BasketFileDesc FindFileByPath(string _path)
		{
			// The path comparison is an exact, case-sensitive string match, so the same file named
			// differently can be added twice.
			return _files.Find(delegate(BasketFileDesc cd) { return cd.FilePath.Equals(_path); });
		}

		/// <summary>
		/// Cette méthode permet d'ajouter un fichier à la liste des fichiers du panier
		/// </summary>
		/// <param name="_filePath">Chemin du fichier à ajouter à la liste</param>
		public void AddFile(string _filePath)
		{
			if (FindFileByPath(_filePath) != null)
			{
				throw new BasketException("Le fichier " + _filePath + " est déjà présent dans le panier.");
			}
			ePOPArchive ePmsiFile = new ePOPArchive();

			try
			{
				PrepareTemp();
				ePmsiFile.RepertoireTemporaire = _dirFichiers;
				// Both the archive check and the reading of its information must succeed; they use
				// _dirFichiers, which PrepareTemp has just emptied.
				if (!ePmsiFile.verifieArchive(_filePath) || !ePmsiFile.recupereInfosArchive(_filePath))
				{
					throw new BasketException("Le fichier " + _filePath + ", archive invalide !");
				}
				BasketFileDesc newFile = new BasketFileDesc();
				// IDs keep increasing and are never reused after a removal, so they stay unique
				// within this basket.
				indiceCourant++;
				newFile.ID = indiceCourant.ToString();
				newFile.Finess = ePmsiFile.Finess;
				newFile.Annee = ePmsiFile.Annee;
				newFile.ApplicationGeneratrice = ePmsiFile.ApplicationGeneratrice;
				newFile.SignatureApplicationGeneratrice = ePmsiFile.SignatureApplicationGeneratrice;
				newFile.ChampPMSI = ePmsiFile.ChampPMSI;
				newFile.ApplicationCible = ePmsiFile.ApplicationCible;
				newFile.Periode = ePmsiFile.Periode;
				// Example: year 2023, period "3" gives "2023/03"; an annual period shows
				// "2023/T.A.".
				newFile.PeriodeAffichage = ePmsiFile.Annee + "/" + (ePmsiFile.Periode.Equals(EpmsiTypePeriode.Annuelle) ? "T.A." : ePmsiFile.Periode.PadLeft(2, '0'));
				newFile.TypeArchive = ePmsiFile.TypeArchive;
				newFile.ArchiveID = ePmsiFile.ArchiveID;
				newFile.Statut = ePmsiFile.Statut;
				newFile.FilePath = _filePath;
				// The file hash is kept so Export can refuse a file changed after it was added.
				newFile.SignatureFichier = ControlIntegrite.ControlIntegrite.CalculHashFile(_filePath);
				newFile.Commentaire = ePmsiFile.Commentaire;
				_files.Add(newFile);
				// Changing the content makes any previously exported path out of date.
				_currentPath = string.Empty;
			}
			finally
			{
				ePmsiFile = null;
				// The working directories are removed even when the archive is rejected.
				ReleaseTemp();
			}
		}

		/// <summary>
		/// Méthode permettant d'exporter le panier sous forme de fichier xml résumant les informations du panier
		/// </summary>
		/// <param name="_filePath">Chemin du panier à exporter</param>
		public void GenerateXMLBasket(string _filePath)
		{
			XmlWriter w = null;
			// Encoding.Default is the machine's ANSI code page, so the XML declaration and bytes
			// depend on the system settings.
			w = new XmlTextWriter(_filePath, Encoding.Default);
			w.WriteStartDocument(true);
			w.WriteStartElement("basket");
			foreach (BasketFileDesc file in _files)
			{
				w.WriteStartElement("ePopArchive");
				w.WriteStartElement("Integrateur");
				// CDATA keeps free text such as comments from needing escapes.
				w.WriteCData(file.ApplicationGeneratrice);
				w.WriteEndElement();
				w.WriteStartElement("Finess");
				w.WriteCData(file.Finess);
				w.WriteEndElement();
				w.WriteStartElement("Horodatage");
				w.WriteCData(file.Periode + " du " + file.Annee);
				w.WriteEndElement();
				w.WriteStartElement("Commentaire");
				w.WriteCData(file.Commentaire);
				w.WriteEndElement();
				w.WriteEndElement();
			}
			w.WriteEndDocument();
			w.Flush();
			w.Close();
		}

		/// <summary>
		/// Méthode permettant d'obtenir les informations du panier sous forme de jeu de données
		/// </summary>
		/// <returns>Jeu de données contenant les informations du panier</returns>
		public DataSet ToDataset()
		{
			DataSet dts = new DataSet("basket");
			DataTable dta = new DataTable("fileinfo");
			dta.Columns.Add("FILEID", typeof(string));
			dta.Columns.Add("FILE", typeof(string));
			dta.Columns.Add("Integrateur", typeof(string));
			dta.Columns.Add("Finess", typeof(string));
			dta.Columns.Add("Horodatage", typeof(string));
			dta.Columns.Add("HorodatageAffichage", typeof(string));
			dta.Columns.Add("Commentaire", typeof(string));
			dts.Tables.Add(dta);

			foreach (BasketFileDesc file in _files)
			{
				DataRow dr = dta.NewRow();
				dr["FILEID"] = file.ID;
				dr["FILE"] = file.FilePath;
				dr["Integrateur"] = file.ApplicationGeneratrice;
				dr["Finess"] = file.Finess;
				dr["Horodatage"] = file.Periode;
				dr["HorodatageAffichage"] = file.PeriodeAffichage;
				dr["Commentaire"] = file.Commentaire;
				dta.Rows.Add(dr);
			}

			return dts;
		}

		/// <summary>
		/// Cette méthode permet de supprimer un fichier du panier
		/// </summary>
		/// <param name="_fileIndex">Index du fichier à supprimer</param>
		public void RemoveFileAt(int _fileIndex)
		{
			// An index out of range is ignored silently.
			if (_fileIndex >= 0 && _fileIndex < _files.Count)
			{
				_files.RemoveAt(_fileIndex);
				_currentPath = string.Empty;
			}
		}

		/// <summary>
		/// Cette méthode permet de supprimer un fichier du panier
		/// </summary>
		/// <param name="_fileDesc">Descripteur du fichier à supprimer</param>
		public void RemoveFile(BasketFileDesc _fileDesc)
		{
			if (_fileDesc != null)
			{
				if (_files.IndexOf(_fileDesc) >= 0)
				{
					_files.Remove(_fileDesc);
					_currentPath = string.Empty;
				}
			}
		}
		/// <summary>
		/// Cette méthode permet de supprimer un fichier du panier
		/// </summary>
		/// <param name="_filePath">Chemin du fichier à supprimer</param>
		public void RemoveFile(string _filePath)
		{
			// A null path throws here because Trim is called before any check.
			_filePath = _filePath.Trim();
			BasketFileDesc fileDesc = null;
			if (!_filePath.Equals(string.Empty))
			{
				if ((fileDesc = FindFileByPath(_filePath)) != null)
				{
					RemoveFile(fileDesc);
				}
			}
		}

		/// <summary>
		/// Méthode permettant de vider la liste des fichiers du panier
		/// </summary>
		public void Clear()
		{
			_files.Clear();
			_currentPath = string.Empty;
		}

		/// <summary>
		/// Méthode permettant generer le panier à un chemin déterminé
		/// </summary>
		/// <param name="_basketPath">Chemin du panier à exporter</param>
		public void Export(string _basketPath)
		{
			FileInfo fInfo = null;
			foreach (BasketFileDesc file in _files)
			{
				// Every file is checked before anything is written, so a missing or altered file
				// stops the export with no partial output.
				fInfo = new FileInfo(file.FilePath);
				if (!fInfo.Exists)
					throw new BasketException("Le fichier " + file.FilePath + " car il n'est pas accessible !");
				if (file.SignatureFichier != ControlIntegrite.ControlIntegrite.CalculHashFile(file.FilePath))
					throw new BasketException("Le fichier " + file.FilePath + " car il a été modifié depuis l'ajout au panier !");
			}
			// The check compares against the assembly's directory.
			if (_basketPath.StartsWith(Path.GetDirectoryName(Assembly.GetAssembly(typeof(Basket)).Location)))
				throw new BasketException("Le panier ne peut exporter ses fichiers dans un de ses répertoires de travail !");
			try
			{
				ePOPArchive filePmsi = null;
				foreach (BasketFileDesc file in _files)
				{
					// Example: Finess 123, type A, year 2023, period 3 gives "123.A.2023.3" in the
					// target folder.
					string outputFile = _basketPath + "\\" + file.Finess + "." + file.TypeArchive + "." + file.Annee + "." + file.Periode;
					filePmsi = new ePOPArchive();
					PrepareTemp();
					try
					{
						filePmsi.RepertoireTemporaire = _dirFichiers;
						if (!filePmsi.genereFichierePMSI(file.FilePath, outputFile, SigneurEpop, true, ""))
						{
							throw new BasketException("Le panier ne peut pas exporter le fichier par manque d'espace temporaire sur le disque ou erreur d'accés en creation");
						}
						// After the loop this holds the last exported file only.
						_currentPath = outputFile;
					}
					finally
					{
						filePmsi = null;
						ReleaseTemp();
					}
				}
			}
			catch (Exception ex)
			{
				// Every failure, including the BasketException thrown just above, is rewrapped
				// with the same message, keeping the cause as inner exception.
				throw new BasketException("Le panier ne peut pas exporter le fichier par manque d'espace temporaire sur le disque ou erreur d'accés en creation", ex);
			}
		}

		/// <summary>
		/// Cette méthode permet de transmettre la liste des fichiers du panier
		/// </summary>
		public bool Transmit()
		{
			// A cancel request made before this call is discarded.
			CancelNeeded = false;

			try
			{
				// With no connection, Transmitter is null and this call throws, which is reported
				// as a URL test failure.
				Transmitter.TestURL();
			}
			catch (Exception ex)
			{
				FireAProgression(BasketProgressionType.Error, "Réception d'une exception lors du test de l'URL: " + ex.ToString(), "");

				return false;
			}

			for (int i = 0; i < FilesCount; i++)
			{
				BasketFileDesc bfd = this[i];
				FireAProgression(BasketProgressionType.Information, "Traitement du fichier: " + bfd.FilePath, "");
				// Cancellation is checked between every step so a request takes effect before the
				// next network call.
				if (Testcancel()) return false;
				try
				{
					if (!AddArchiveFields(bfd)) return false;
					//un tour à vide pour dire à ePMSI que les variables sont à jour
					string response = Transmitter.TransmitData(true);
					// The reply is compared after trimming and upper-casing, so "ok " is accepted
					// too.
					if (response.Trim().ToUpper().Equals("OK"))
					{
						// PrepareTemp empties the transmission directory, so only this file's
						// parts are listed below.
						PrepareTemp();
						try
						{
							ePOPArchive filePmsi = new ePOPArchive();
							filePmsi.RepertoireTemporaire = _dirFichiers;
							string outputFile = _dirTransmission + "\\" + bfd.ApplicationGeneratrice + "." + bfd.Annee + "." + bfd.Periode;
							// With false and the transmission directory as target, the archive is
							// split into parts written into that directory.
							if (!filePmsi.genereFichierePMSI(bfd.FilePath, outputFile, SigneurEpop, false, _dirTransmission))
							{
								FireAProgression(BasketProgressionType.Error, "Le panier ne peut pas exporter le fichier par manque d'espace temporaire sur le disque ou erreur d'accés en creation", "");
								return false;
							}
							if (Testcancel()) return false;
							// Every file in the directory is treated as a part to send.
							List<FileInfo> InfoVolet = new List<FileInfo>(new DirectoryInfo(_dirTransmission).GetFiles());
							InfoVolet.Sort(delegate(FileInfo f1, FileInfo f2)
							{
								string[] n1 = Path.GetFileName(f1.Name).Split(new char[] { '.' });
								string[] n2 = Path.GetFileName(f2.Name).Split(new char[] { '.' });
								// The second-to-last dot-separated field of each name is the part
								// number, as genereFichierePMSI names the parts: "APP.2026.3.1.pop"
								// sorts as part 1.
								int v1 = int.Parse(n1[n1.Length - 2]);
								int v2 = int.Parse(n2[n2.Length - 2]);
								return v1.CompareTo(v2);
							});
							// Used only for the "n/total" count in progress messages.
							int curVolet = 0;
							foreach (FileInfo fileToTransmit in InfoVolet)
							{
								if (Testcancel()) return false;
								// Each part's post carries the login and the archive's fields, and
								// none of the previous part's.
								if (!AddArchiveFields(bfd)) return false;
								//on précise le fichier à transmettre pour la transaction en cours
								Transmitter.Add("NomFichier", fileToTransmit);
								if (Testcancel()) return false;
								Transmitter.Add("Commentaire", Tools.Library.UpperAndFilterEmphasis(_currentComments));
								if (Testcancel()) return false;
								Transmitter.Add("EpmsiEmprunte", bfd.SignatureFichier);
								if (Testcancel()) return false;
								Transmitter.Add("EmpruntApplication", bfd.SignatureApplicationGeneratrice);
								if (Testcancel()) return false;
								response = Transmitter.TransmitData(false);
								if (response.Trim().ToUpper().Equals("OK"))
								{
									FireAProgression(BasketProgressionType.Information, "Le fichier envoyé est reçu par ePMSI. (Envoi de " + (curVolet + 1).ToString() + "/" + InfoVolet.Count + "): OK", "");
								}
								else
								{
									FireAProgression(BasketProgressionType.Error, "Le fichier envoyé est reçu par ePMSI. (Envoi de " + (curVolet + 1).ToString() + "/" + InfoVolet.Count + "): Erreur", response);
									// The first part refused stops the whole basket; later files
									// are not sent.
									return false;
								}
								if (Testcancel()) return false;
								curVolet++;
							}
						}
						finally
						{
							// The working directories are removed after each file, also on failure
							// or cancel.
							ReleaseTemp();
						}
					}
					else
					{
						FireAProgression(BasketProgressionType.Error, "Le client n'a pas pu transmettre le fichier à ePMSI, ePMSI a répondu par un code d'erreur.", response);
						return false;
					}
					if (Testcancel()) return false;
				}
				catch (Exception ex)
				{
					// Any exception ends the whole basket, returning false instead of throwing.
					FireAProgression(BasketProgressionType.Error, "Réception d'une exception lors de la transmission !", ex.ToString());
					return false;
				}
				FireAProgression(BasketProgressionType.Information, "Le fichier est envoyé avec succès: " + bfd.FilePath, "");
			}
			FireAProgression(BasketProgressionType.Done, "Traitement du panier terminé !", "");
			return true;
		}

		/// <summary>
		/// Méthode interne testant si l'annulation de l'opération est requise
		/// </summary>
		/// <returns>Vrai si l'opération doit être annulée sinon Faux</returns>
		/// <summary>
		/// Starts a post to ePMSI with the login and the archive's fields; false when a cancel
		/// comes in between.
		/// </summary>
		private bool AddArchiveFields(BasketFileDesc bfd)
		{
			Transmitter.Clear();
			Transmitter.Add("EpmsiLogin", _currentEpmsiLogin);
			if (Testcancel()) return false;
			Transmitter.Add("EpmsiPassword", _currentEpmsiPassword);
			if (Testcancel()) return false;
			Transmitter.Add("IntegratorChampPMSI", bfd.ChampPMSI);
			if (Testcancel()) return false;
			Transmitter.Add("ArchiveYear", bfd.Annee);
			if (Testcancel()) return false;
			Transmitter.Add("ArchivePeriod", bfd.Periode);
			if (Testcancel()) return false;
			Transmitter.Add("exchangeFileType", bfd.ApplicationCible);
			if (Testcancel()) return false;
			Transmitter.Add("ArchiveType", bfd.TypeArchive);
			if (Testcancel()) return false;
			Transmitter.Add("ExchangeFileStatus", bfd.Statut);
			if (Testcancel()) return false;
			Transmitter.Add("ArchivePatientFinessNumber", bfd.Finess);
			if (Testcancel()) return false;
			return true;
		}

		private bool Testcancel()
		{
			if (CancelNeeded)
			{
				FireAProgression(BasketProgressionType.Warning, "Lancement de l'annulation de la transmission...", "");
				// The flag is reset once acted on, so one request cancels one operation.
				CancelNeeded = false;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Méthode interne permettant de préparer les répertoires de travail de la classe
		/// </summary>
		private void PrepareTemp()
		{
			if (Directory.Exists(_dirTransmission))
			{
				try
				{
					// A transmission directory that can't be emptied would send its old parts
					// with the new file's, so that failure stops the send; creation failures are
					// ignored.
					Directory.Delete(_dirTransmission, true);
				}
				catch (Exception ex)
				{
					throw new BasketException("Le répertoire de transmission " + _dirTransmission + " ne peut pas être vidé : " + ex.Message, ex);
				}
			}
			if (!Directory.Exists(_dirTransmission))
			{
				try
				{
					Directory.CreateDirectory(_dirTransmission);
				}
				catch
				{
				}
			}
			if (Directory.Exists(_dirFichiers))
			{
				try
				{
					Directory.Delete(_dirFichiers, true);
				}
				catch
				{
				}
			}
			if (!Directory.Exists(_dirFichiers))
			{
				try
				{
					Directory.CreateDirectory(_dirFichiers);
				}
				catch
				{
				}
			}
		}
		/// <summary>
		/// Méthode interne permettant de supprimer les répertoires de travail de la classe
		/// </summary>
		private void ReleaseTemp()
		{
			// Deleting the parent also removes both working subdirectories.
			if (Directory.Exists(_tempDir))
			{
				try
				{
					Directory.Delete(_tempDir, true);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Méthode interne permettant de calculer signature des assemblees pour eviter leur falsification
		/// </summary>
		public static string CalculateEpopSigning()
		{
			// Files are checked first so a missing component gives a clear message instead of an
			// error inside the hash.
			foreach (string file in CompListeVerifVersion)
			{
				if (!File.Exists(file))
				{
					throw new BasketException("Le fichier " + file + " n'existe pas!");
				}
			}

			string hashvalue = ControlIntegrite.ControlIntegrite.CalculVersion(CompListeVerifVersion.ToArray());

			return hashvalue;
		}
		#endregion

		#region Getters /Setters

		/// <summary>
		/// Identifiant ePmsi
		/// </summary>
		public string EpmsiLogin
		{
			set { _currentEpmsiLogin = value; }
			get { return _currentEpmsiLogin; }
		}

		/// <summary>
		/// Mot de passe ePmsi
		/// </summary>
		public string EpmsiPassword
		{
			set { _currentEpmsiPassword = value; }
			get { return _currentEpmsiPassword; }
		}

		/// <summary>
		/// Commentaires généraux concernant le panier
		/// </summary>
		public string Comments
		{
			set { _currentComments = value; }
			get { return _currentComments; }
		}

		/// <summary>
		/// Nombre de fichiers du panier
		/// </summary>
		public int FilesCount
		{
			get { return _files.Count; }
		}

		/// <summary>
		/// Méthode permettant d'obtenir un descripteur de fichier à un indice donné.
		/// </summary>
		/// <param name="_index">Indice du fichier à obtenir dans la liste</param>
		/// <returns>Descripteur du fichier situé à l'indice donné</returns>
		public BasketFileDesc this[int _index]
		{
			get
			{
				// Out of range returns null instead of throwing.
				if (_index >= 0 && _index < _files.Count)
					return _files[_index];
				return null;
			}
		}

		/// <summary>
		/// Méthode permettant d'obtenir le chemin du panier en cours
		/// </summary>
		public string BasketPath
		{
			get { return _currentPath; }
		}

		/// <summary>
		/// Méthode permettant d'obtenir l'objet implémentant les fonctions de transmission
		/// </summary>
		public IBasketTransmitterInterface Transmitter
		{
			get
			{
				// The HTTP transmitter wins when set; Connect keeps only one of the two set.
				if (_transmitter != null)
					return _transmitter;
				return _tpx;
			}
		}

		/// <summary>
		/// Liste des logs de l'écouteur réseau
		/// </summary>
		public Quatevia.ePOP3.Network.NetworkEventLog EventLog
		{
			get
			{
				return _eventLog;
			}
			set
			{
				_eventLog = value;
			}
		}

		/// <summary>
		/// Indique si l'opération en cours doit être annulée
		/// </summary>
		public bool CancelNeeded
		{
			get { return _cancel; }
			set { _cancel = value; }
		}

		#endregion

		#endregion
	}
}
