using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Quatevia.ePOP3.Tools;
using System.Runtime.CompilerServices;

namespace Quatevia.ePOP3.Network
{
	/// <summary>
	/// Connexion TCP/IP standard avec un client.
	/// Si le client est authentifié ou non, il est possible de lui sousmettre des demandes.
	/// </summary>
	public class NetworkConnection : IDisposable
	{
		#region Constructeurs / Destructeurs

		[MethodImpl(MethodImplOptions.NoInlining)]
		public NetworkConnection(int _id, Socket _socket)
		{
			//-----
			// Mise en place des valeurs par défaut des variables
			receptionBuffer = new Byte[BufferSize];
			transmissionBuffer = new Byte[BufferSize];
			id = _id;
			socket = _socket;
			// The connection starts receiving at once, so handlers should be attached right after
			// construction or early data may go unhandled.
			IPEndPoint ipEndPoint = (IPEndPoint)_socket.RemoteEndPoint;
			// Kept as "address;port".
			remoteIPAdress = ipEndPoint.Address.ToString() + ";" + ipEndPoint.Port.ToString();
			//-----
			// Lancement de la procédure de reception asynchrone
			Socket.BeginReceive(ReceptionBuffer, 0, BufferSize, SocketFlags.None, new AsyncCallback(ReadCallback), this);
			//-----
		}

		/// <summary>
		/// Builds a connection that failed before it had a socket: it is never connected, and
		/// AbortException holds the reason.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public NetworkConnection(int _id, string _address, Exception _exception)
		{
			//-----
			id = _id;
			socket = null;
			remoteIPAdress = string.Empty;
			abortException = _exception;
			remoteIPAdress = _address;
			//-----
		}
		#endregion

		#region Variables

		/// <summary>
		/// Taille des buffers de reception et de transmission.
		/// </summary>
		private const int BufferSize = 262144;
		/// <summary>
		/// Identifiant de la connexion réseau
		/// </summary>
		private Int32 id;
		/// <summary>
		/// Socket TCP/IP de la connexion.
		/// </summary>
		private Socket socket;
		/// <summary>
		/// Adresse IP distante
		/// </summary>
		private string remoteIPAdress = string.Empty;
		/// <summary>
		/// Buffer de reception.
		/// </summary>
		private Byte[] receptionBuffer;
		/// <summary>
		/// Buffer de transmission
		/// </summary>
		private Byte[] transmissionBuffer;
		/// <summary>
		/// File d'attente pour les données à envoyer qui n'ont pas pu être envoyées.
		/// </summary>
		protected List<ISerializable> unsendedQueue = new List<ISerializable> ();
		/// <summary>
		/// File d'attente pour les données envoyées.
		/// </summary>
		protected List<ISerializable> sendedQueue = new List<ISerializable> ();
		/// <summary>
		/// Etat de la connexion réseau.
		/// </summary>
		protected NetworkConnectionState state = NetworkConnectionState.Listening;
		/// <summary>
		/// File d'attente des données à envoyer.
		/// </summary>
		protected List<ISerializable> sendQueue = new List<ISerializable> ();
		/// <summary>
		/// File d'attente pour les données reçues.
		/// </summary>
		protected List<object> receptionQueue = new List<object> ();
		/// <summary>
		/// File des données reçues.
		/// </summary>
		protected List<object> receivedQueue = new List<object> ();
		/// <summary>
		/// Indique que la connexion est en phase de fermeture.
		/// </summary>
		protected bool closing = false;
		/// <summary>
		/// Indique que la connexion est autorisée.
		/// </summary>
		protected bool autorized = false;
		/// <summary>
		/// Set by Abort or by the failure constructor; null after a plain Close.
		/// </summary>
		protected Exception abortException = null;
		/// <summary>
		/// Indique qu'un envoi a déjà démarré.
		/// </summary>
		protected bool sending = false;
		/// <summary>
		/// Indique qu'un envoi de fichier est en cours.
		/// </summary>
		protected bool sendingFile = false;
		protected bool waitingAsyncSendEnd = false;
		/// <summary>
		/// Identifiant du dernier paquet accusé de réception.
		/// </summary>
		private Int32 lastAcknowledgmentId = 0;
		/// <summary>
		/// Ecriture d'un fichier reçu
		/// </summary>
		private bool receiveFile = false;
		/// <summary>
		/// Indique que les données reçus sont placées dans un objet Value de type NetworkMessageValue
		/// </summary>
		private bool dataReceivedAsMessage = false;
		/// <summary>
		/// Nom du fichier source de l'envoi
		/// </summary>
		private string sourceFilePath = string.Empty;
		/// <summary>
		/// Nom du fichier temporaire en cours de reception
		/// </summary>
		private string temporaryFilePath = string.Empty;
		private FileStream temporaryFileStream;
		/// <summary>
		/// Every temporary file this connection created; entries are never removed here.
		/// </summary>
		private List<string> uploadedFiles = new List<string>();
		// Bytes received that don't make a whole frame yet.
		private readonly MemoryStream pendingReception = new MemoryStream();

		/// <summary>
		/// Shared by every connection; it is used only for the first step of the key exchange.
		/// </summary>
		internal static RSA rsaPublicKey = new RSA("<RSAKeyValue><Modulus>xzJZsfDidh7W450f8k3SgHRJcnkRegJzo2pFgL0ymW8iun1LO52R3BRA1kwn8R11rbfpTMiAM7UfN7oeOnWGURqZUtvPzQGukbTTERZiWwreZ09uc30HaMQr0O+aqJCwionqyWKCYta9bFarQg5DnY+yix4HJ0bIhljmmYqSDp33SrPfkW9M/9Wwu7rrieHXH5sx84qrutHwneXUEZV63SeL62cGC7cdZJclM8Ud8LudZj/dOCqx353+vfyRfUsrR6SzJSs8v3eYlFZEh6hr9IlP3TQbKLs3PwKb6PhBUR3ygSsxcybHMOZmYHZ5Fjt8yt3siJ3i4NG2d/gKnIxW9Q==</Modulus><Exponent>AQAB</Exponent><P>7B1SXozawvW/3dIVueP31e7V/HAMKmB/xfquHM8eAkwonbu7WQftXMsAU3TTyipFuuszQuh2UhcfqHZLuSGTHbP66wQwKEWf6dS0+y7CFNKUoeRzcpm4mjQM7LWJDGtv9VPPGaRmu4yMj5Ojs0NmxjDuCOhZ2N3ca+cxgw1M/E8=</P><Q>1/kSbeQQJ02si78v6n7gsshV0QpXzvJbJdBvCQkFPUthP8iDerY15kzUcoU7dYPIDMns2CndWPL26h996lJ+DHVkxnVrbSUEpBY6b+0SA9heK/WzXe1JwIFLoqeyu3bZpK5KglYm2PPh+RH1LJVihJI1mHYjCZssO0MpfwlG03s=</Q><DP>FN0WbTJnFjke5hvtPYrOWIINOIwyFwCF6dmXzwXiMfPG1wFCscBIkh2B/t3g5QlNNhIYan4eDmzqqDkjwc0csdA4iNHK65QTaFcaUuOz1KEy7wc/yE2bCU02Iyh7XrSTpQrtzuc/CK2Hshwqp+l5yGOEdRcK8WXRV1uLfXgMaHM=</DP><DQ>FgAVVIRq8NYEwaeUJfsOwKePtl+rWjVt+4gkB3OXyQqouWqfmhx9mRwyeAgCapImCsd3DP4Wwjzd0jOrC/ejR3md7ml/q/qdYmmxQj2QHDwqO6gnwWWuoaGKJuOWXWpZ+WCXzncgNfGCD3E43HXLN139f65pG01nUBIjZAF56Yk=</DQ><InverseQ>WGRDq3S4LIgihPGBYLwwKjRR4VWN5+U0/7o7MEv5bIpqUpNK8m18pbTudxAcEf4aaq0bztunu2wJh/5pWCFD43QcZVXak4v3LDKlL1b8qBejC9X7Fw/HiWq4GVGhqOaA1srLiSDuibWTTsPsn+TMdGP1ikO9S5cwDoLPPpnRPHY=</InverseQ><D>EpVN7N3OIrrpzT5BVreP5c/zcix9Ruanpx0o8sOzzsCheshpllwy2VdCXTuplkLrUZOQvksOOsSw7t/8JfQE3dgfaa18C2IWyR0Xe8ac0mWHLhgo87k8UbfLZqiTwxoMfkAzmSoJg/MIpOzI+VafVDmtrHDWtgFSf8YXbUeSLK7B0CV4YVY4Z99idkGOq8Ogfvm1Y+AKUMyotIloR4+ym+ID/Tewya/7c6HGhHnFDG9vOiD+Wc1fo9gIbQ+jSVUR+aLybvDt6Wnu2rLvobGjO4BBDMvWpJO8b1Nf7EFfCsngn6oiSafxJKlqFB7MRwE6TaJBlOKTSRtmxBTcULNI2Q==</D></RSAKeyValue>");

		/// <summary>
		/// RSA : clef publique.
		/// </summary>
		private RSA rsaOtherPublicKey;
		/// <summary>
		/// RSA : clef de chiffrement des échanges.
		/// </summary>
		private RSA rsaPrivateKey;

		#endregion

		#region Evènements

		NetworkReceptionEventHandler DataReceivedEventhandler;
		NetworkEmissionEventHandler DataSendedEventhandler;
		NetworkConnectionClosedEventHandler ConnectionClosedEventhandler;
		NetworkConnectionStateChangedEventHandler ConnectionStateChangedEventhandler;
		#endregion

		#region Méthodes connexes aux lectures et écritures sur le réseau

		/// <summary>
		/// Méthode appelée en cas d'envoi de données.
		/// Elle est employée pour envoyer des messages standard.
		/// Les données sont sérialisées et transmise.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected ISerializable GetDataToSend(ISerializable _dataToSend)
		{
			//-----
			ISerializable dataToSend = null;

			// With no argument the head of sendQueue is used but not removed from it, and an empty
			// queue gives null, which sends nothing.
			if(_dataToSend == null)
			{
				//-----
				// On teste si il y a des choses à envoyer dans la file
				if(sendQueue.Count > 0)
				{
					//-----
					// On récupère le premier élément de la file d'envoi
					dataToSend = sendQueue[0];
				}
			}
			else
			{
				// On envoie directement
				dataToSend = _dataToSend;
			}
			return dataToSend;
		}

		/// <summary>
		/// Envoi des données sérialisées.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void InternalSend(ISerializable _dataToSend)
		{
			// An acknowledgment is sent from the socket's callback, which a send waiting for its own
			// acknowledgment needs: it neither waits for that send nor marks the connection.
			bool acknowledgment = _dataToSend is NetworkPacketAcknowledgment;
			// Attendre la fin du précédent envoi
			while (!acknowledgment && !sendingFile && !BeginSending() && Connected)
			{
				DoEvents();
			}

			if(!sendingFile && !acknowledgment)
			{
				sending = true;
			}

			//-----
			// Récupèration des données à envoyer si elles ne sont pas définies
			try
			{
				_dataToSend = GetDataToSend(_dataToSend);

				//-----
				// Si notre donnée à envoyer a bien été déterminée
				if(_dataToSend != null)
				{
					//-----
					// L'envoi des données n'est possible que si la connexion est établie
					if(Connected == true)
					{
						//-----
						// On stocke le statut de la connexion
						NetworkConnectionState oldStateBuffer = State;
						// The finally puts the previous state back even when the send throws.
						try
						{
							//-----
							// On change la statut de la connexion
							ConnectionStateChange(NetworkConnectionState.Sending);

							//-----
							// Informer que les données vont être envoyées
							if(ConnectionDataSended(_dataToSend))
							{
								//-----
								// Est-ce un fichier qui doit être transmis
								FileInfo fileSource = null;
								bool asMessage = false;

								if(_dataToSend is FileInfo)
								{
									fileSource = _dataToSend as FileInfo;
								}
								else if(_dataToSend is NetworkMessageValue && (_dataToSend as NetworkMessageValue).Value is FileInfo)
								{
									fileSource = (_dataToSend as NetworkMessageValue).Value as FileInfo;
									asMessage = true;
								}

								if(fileSource != null)
								{
									//-----
									// Ouverture du fichier source
									FileStream fileSourceStream = File.OpenRead(fileSource.FullName);

									// Set before the nested sends so they skip the wait and leave
									// the flag alone; the finally clears it even if reading the
									// file fails.
									sendingFile = true;
									try
									{
										// Each part carries at most this many bytes and the last
										// part may be shorter. An empty file sends only the begin
										// and end messages.
										byte[] fileBuffer = new byte[128450];
										int readedBuffer = 0;

										// Début d'envoi d'un fichier
										InternalSend(new NetworkPacket(new NetworkMessageFileSendBegin(fileSource.FullName, asMessage)));

										//-----
										// Envoi du fichier
										while((readedBuffer = fileSourceStream.Read(fileBuffer, 0, fileBuffer.Length)) > 0)
										{
											InternalSend(new NetworkPacket(new NetworkMessageFileSend(fileBuffer, readedBuffer)));
										}

										// Fin d'envoi d'un fichier
										InternalSend(new NetworkPacket(new NetworkMessageFileSendEnd()));
									}
									finally
									{
										sendingFile = false;
										fileSourceStream.Close();
									}
								}
								else
								{
									// Only a NetworkPacket with a positive id asks the peer for an
									// acknowledgment; anything else is sent without waiting.
									int id = _dataToSend is NetworkPacket ? ((NetworkPacket)_dataToSend).Id : 0;

									//-----
									// Envoi des données
									MemoryStream memoryStream = new MemoryStream();
									BinaryFormatter binaryFormatter = new BinaryFormatter();
									//-----
									// Sérialisation des données
									binaryFormatter.Serialize(memoryStream, _dataToSend);
									//-----
									// Copie des données
									Byte[] sendBuffer = memoryStream.ToArray();
									//-----
									// On ferme le flux
									memoryStream.Close();
									//-----
									// On envoie les données sérialisées
									if(rsaPrivateKey == null)
									{
										SendFrame(sendBuffer, sendBuffer.Length);
									}
									else
									{
										Byte[] encryptedBuffer = new Byte[sendBuffer.Length + 64];
										int bufferLength = rsaPrivateKey.Encrypt(sendBuffer, 0, sendBuffer.Length, encryptedBuffer);

										// The frame holds the length returned by Encrypt, not the
										// size of the buffer.
										SendFrame(encryptedBuffer, bufferLength);
									}
									if(id > 0)
									{
										// The acknowledgment arrives on the socket's callback,
										// which sets lastAcknowledgmentId. Until then this loop
										// also delivers queued received data, so handlers may run
										// inside a send. The wait ends early if the connection
										// drops.
										while(Connected && lastAcknowledgmentId < id)
										{
											DoEvents();
											InternalReceive();
										}
									}
								}
								//-----
								// On ajoute la donnée vers la queue des données d'envoi
								sendedQueue.Add(_dataToSend);
							}
							else
							{
								//-----
								// On ajoute la donnée vers la queue des données d'envoi non traitées
								unsendedQueue.Add(_dataToSend);
							}
						}
						finally
						{
							//-----
							// On restaure l'état de la connexion
							ConnectionStateChange(oldStateBuffer);
						}
					}
					else
					{
						//-----
						// On ajoute la donnée vers la queue des données d'envoi non traitées
						unsendedQueue.Add(_dataToSend);
					}
				}
				//-----
			}
			catch
			{
				//-----
				// On ajoute la donnée vers la queue des données d'envoi non traitées
				unsendedQueue.Add(_dataToSend);
			}
			finally
			{
				// Only the outermost call releases the flag: nested file parts see sendingFile
				// set, and acknowledgments never took it.
				if(!sendingFile && !acknowledgment)
				{
					sending = false;
				}
			}
		}

		/// <summary>
		/// Marks the connection as sending unless it already is: one thread at a time passes.
		/// </summary>
		private bool BeginSending()
		{
			lock(sendedQueue)
			{
				if(sending)
				{
					return false;
				}
				sending = true;
				return true;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void ReadCallback(IAsyncResult ar)
		{
			//-----
			// Test si la connexion est toujours établie
			if(Connected == true)
			{
				try
				{
					object receptionObject = null;
					Int32 byteRead;
					//-----
					// On teste si on peut lire le nombre de bytes attendu dans la stream sérialisée
					try
					{
						//-----
						// Récupération du nombre d'octets reçus
						byteRead = socket.EndReceive(ar);
						// A read of zero bytes means the peer closed its side.
						if(byteRead == 0) //le socket à été fermé
						{
							Close ();
							return;
						}
					}
					catch(Exception ex)
					{
						//-----
						// Une exception a été levée lors de la lecture des données : the socket is
						// broken, so the connection ends with its error.
						byteRead = 0;
						// Errors raised while this side is closing do not overwrite the close with
						// an abort.
						if(!closing)
						{
							Abort(ex);
						}
					}

					//-----
					// On procède à l'enregistrement des données seulement si on a obtenu un nombre d'octets cohérents
					// The bytes join those not yet read, and each complete frame is one message,
					// whatever the socket's reads cut.
					foreach(Byte[] frame in ReceivedFrames(byteRead))
					{
						// Reset for each frame so nothing from the previous frame is handled
						// twice.
						receptionObject = null;
						if(receptionObject == null)
						{
							//-----
							// Lock sur le buffer
							lock(receptionBuffer)
							{
								Byte[] receptionBufferTmp = null;

								//-----
								// Récupération des données
								if(rsaPrivateKey == null)
								{
									receptionBufferTmp = frame;
									byteRead = frame.Length;
								}
								else
								{
									// Decrypted bytes go into transmissionBuffer, which is shared;
									// the lock on receptionBuffer keeps two callbacks from using
									// it at once.
									receptionBufferTmp = transmissionBuffer;
									byteRead = rsaPrivateKey.Decrypt(frame, 0, frame.Length, transmissionBuffer);
								}
								MemoryStream memoryStream = new MemoryStream(receptionBufferTmp, 0, byteRead, false);
								BinaryFormatter binaryFormatter = new BinaryFormatter();
								// Only the types that the messages carry are read.
								binaryFormatter.Binder = new ReceivedTypesBinder();

								//-----
								// Désérialisation des données reçues
								try
								{
									receptionObject = binaryFormatter.Deserialize(memoryStream);
								}
								catch(Exception ex)
								{
									Send(new NetworkMessageValue(new NetworkException(
										byteRead.ToString() +
										StringTable.Get(11636) +
										string.Format(StringTable.Get(11668),
										ex.Message), ex)));
									// Returning leaves the later frames of this read unhandled;
									// the outer finally still starts the next read.
									return;
								}
								finally
								{
									//-----
									// On libère l'objet stream
									memoryStream.Close();
								}
							}
						}

						// Acknowledgments only move lastAcknowledgmentId forward; they never reach
						// the reception queue.
						if(receptionObject is NetworkPacketAcknowledgment)
						{
							//-----
							// On note l'identifiant du dernier paquet accusé de reception
							lastAcknowledgmentId = (receptionObject as NetworkPacketAcknowledgment).Id;
						}
						else
						{
							//-----
							// Initialisation de la valeur de retour.
							Int32 id = 0;
							RSA newPrivateKey = null;
							//-----
							// Extraction du contenu d'un paquet
							if(receptionObject is NetworkPacket)
							{
								NetworkPacket networkPacket = receptionObject as NetworkPacket;
								
								id = networkPacket.Id;
								receptionObject = networkPacket.Content;
							}
							try
							{
								//-----
								// On teste de quel type est la requête de reception de connexion 
								if(receptionObject is NetworkMessageConnectionAutorization)
								{
									//-----
									// La connexion a été acceptée par le serveur 
									autorized = true;
								}
								else if(receptionObject is NetworkMessageCryptographyFirstKey)
								{
									// The first key is read with the static key. A new key pair is
									// then made, and its public part goes back encrypted with the
									// peer's key.
									string otherKey = rsaPublicKey.Decrypt((receptionObject as NetworkMessageCryptographyFirstKey).CryptographyKey);

									rsaOtherPublicKey = new RSA(otherKey);

									newPrivateKey = new RSA();

									// This reply is still sent with the old key or in clear: the
									// new private key only takes effect in the finally below,
									// after the reply is out.
									InternalSend(new NetworkMessageCryptographySecondKey(rsaOtherPublicKey.Encrypt(newPrivateKey.PublicKey)));
								}
								else if(receptionObject is NetworkMessageCryptographySecondKey)
								{
									// A second key is used only if this side started the exchange,
									// since only EncryptTransmission sets rsaOtherPublicKey before
									// it.
									if(rsaOtherPublicKey != null)
									{
										newPrivateKey = new RSA(rsaOtherPublicKey.Decrypt((receptionObject as NetworkMessageCryptographySecondKey).CryptographyKey));
									}
								}
								else if(receptionObject is NetworkMessageFileSendBegin)
								{
									//-----
									// Initialisation de la reception d'un fichier 
									BeginReceiveFile((receptionObject as NetworkMessageFileSendBegin).SourceFilePath, (receptionObject as NetworkMessageFileSendBegin).IsMessage);
								}
								else if(receptionObject is NetworkMessageFileSendEnd)
								{
									//-----
									// En cas de reception de fin de réception d'un fichier envoyé par le client. 
									FileInfo file = new FileInfo(EndReceiveFile());

									// The shape the sender used, a bare file or a file in a
									// NetworkMessageValue, is rebuilt here so handlers get the
									// same type that was sent.
									if(dataReceivedAsMessage)
									{
										AssigneReceivedData(new NetworkMessageValue(file));
									}
									else
									{
										AssigneReceivedData(file);
									}
								}
								else if(receptionObject is NetworkMessageFileSend)
								{
									//-----
									// En cas de reception de données d'un fichier
									ReceiveFile((receptionObject as NetworkMessageFileSend).Buffer, (receptionObject as NetworkMessageFileSend).BufferLength);
								}
								else
								{
									//-----
									// Réception du message personnel
									AssigneReceivedData(receptionObject);
								}
							}
							finally
							{
								// The acknowledgment is sent after handling, even when handling
								// threw, so the sender's wait ends. Acknowledgments themselves are
								// never acknowledged.
								if(id > 0)
								{
									Send(new NetworkPacketAcknowledgment(id));
								}
								if(newPrivateKey != null)
								{
									// The key changes only after the whole message is handled, so
									// the message that set it is never read with the new key.
									rsaPrivateKey = newPrivateKey;
								}
							}
						}
					}
				}
				catch(Exception ex)
				{
					// A message that can't be handled (a file part with no file begun, a file that
					// can't be written) ends the connection with its error instead of leaving the
					// socket's thread.
					Abort(ex);
				}
				finally
				{
					//-----
					// On continue la lecture
					if(Connected == true)
					{
						// Failing to restart the read is ignored; the connection then simply
						// receives nothing more.
						try
						{
							Socket.BeginReceive(ReceptionBuffer, 0, BufferSize, SocketFlags.None, new AsyncCallback(ReadCallback), this);
						}
						catch
						{
						}
					}
				}
			}
		}

		/// <summary>
		/// Sends one message as a frame: its length on 4 bytes, then its bytes. Frames from two
		/// threads are not mixed.
		/// </summary>
		private void SendFrame(Byte[] _buffer, int _length)
		{
			Byte[] frame = new Byte[4 + _length];
			// The length is written with BitConverter in the machine's byte order, and
			// ReceivedFrames reads it the same way, so both ends must share that order. A 5-byte
			// message gives a 9-byte frame.
			Buffer.BlockCopy(BitConverter.GetBytes(_length), 0, frame, 0, 4);
			Buffer.BlockCopy(_buffer, 0, frame, 4, _length);
			// A frame is written in one locked Send, so a message sent from the socket's callback
			// (an acknowledgment or key reply) cannot land inside another thread's frame.
			lock(pendingReception)
			{
				Socket.Send(frame, frame.Length, SocketFlags.None);
			}
		}

		/// <summary>
		/// Adds the bytes just read to those pending and returns the frames now complete, in
		/// order; what is left of a frame waits for the next read.
		/// </summary>
		private List<Byte[]> ReceivedFrames(int _byteRead)
		{
			List<Byte[]> frames = new List<Byte[]>();
			// Zero or a negative count (a closed or failed read) adds nothing and leaves any
			// partial frame pending.
			if(_byteRead <= 0)
			{
				return frames;
			}
			pendingReception.Write(receptionBuffer, 0, _byteRead);
			Byte[] pending = pendingReception.ToArray();
			int offset = 0;
			// A frame is taken only when its 4-byte length and all its bytes are pending. For
			// example, with 10 bytes pending whose first 4 give 3, one frame of 3 bytes is taken,
			// the offset moves to 7, and the 3 bytes left wait for the next read.
			while(pending.Length - offset >= 4 && pending.Length - offset - 4 >= BitConverter.ToInt32(pending, offset))
			{
				Byte[] frame = new Byte[BitConverter.ToInt32(pending, offset)];
				Buffer.BlockCopy(pending, offset + 4, frame, 0, frame.Length);
				frames.Add(frame);
				offset += 4 + frame.Length;
			}
			// The stream is emptied and refilled with the unread tail only, so a frame split
			// across reads is joined on the next call.
			pendingReception.SetLength(0);
			pendingReception.Write(pending, offset, pending.Length - offset);
			return frames;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void AssigneReceivedData(object _data)
		{
			// The socket's callback adds, the listening thread takes: both hold the queue.
			lock(receptionQueue)
			{
				receptionQueue.Add(_data);
			}
		}

		/// <summary>
		/// Cette méthode est appelée en cas de lecture de données envoyées par le client.
		/// Elle est employée par les message standard reçus.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void InternalReceive()
		{
			//-----
			// On teste qu'il y ai des données dans la file de réception
			object receivedData = null;
			// One item per call. The handler runs outside the lock so the socket's callback can
			// keep adding while it runs.
			lock(receptionQueue)
			{
				if(receptionQueue.Count > 0)
				{
					receivedData = receptionQueue[0];

					receptionQueue.RemoveAt(0);
				}
			}
			if(receivedData != null)
			{
				ConnectionDataReceived(receivedData);
				// Every delivered item is kept here, and this history is never trimmed in this
				// class.
				receivedQueue.Add(receivedData);	//History
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void InternalListen()
		{
			//-----
			// Si la connexion est toujours établie
			if(closing == false && Connected == true)
			{
				//-----
				// On notifie le changement d'état de l'objet
				ConnectionStateChange(NetworkConnectionState.Listening);
				//-----
				// On attend les données à envoyer ou à recevoir
				InternalReceive();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected string BeginReceiveFile(string _sourceFilePath, bool _isMessage)
		{
			receiveFile = true;
			dataReceivedAsMessage = _isMessage;
			sourceFilePath = _sourceFilePath;
			//-----
			// Création d'un fichier temporaire
			string file = Path.GetTempFileName();
			File.Delete(file);
			Directory.CreateDirectory(file);
			
			// Only the file name of the sender's path is kept, not its directories.
			temporaryFilePath = file + StringTable.Get(0) + Path.GetFileName(_sourceFilePath);
			return temporaryFilePath;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void ReceiveFile(byte[] _buffer, int _length)
		{
			//-----
			// Enregistrement des données reçu dans le fichier temporaire
			if(receiveFile == true)
			{
				try
				{
					// The file is created on the first part, and each created path is kept in
					// uploadedFiles.
					if(temporaryFileStream == null)
					{
						temporaryFileStream = File.Create(temporaryFilePath);
						uploadedFiles.Add(temporaryFilePath);
					}

					temporaryFileStream.Write(_buffer, 0, _length);
					// Each part is flushed so the file on disk grows as parts arrive.
					temporaryFileStream.Flush();
				}
				catch(Exception ex)
				{
					//-----
					// Levée d'une exception
					throw new NetworkException(string.Format(StringTable.Get(11838), Path.GetFileName(sourceFilePath), ex.Message), ex);
				}
			}
			else
			{
				//Levée d'une exception
				throw new NetworkException(StringTable.Get(11970));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected string EndReceiveFile()
		{
			//-----
			// Arrêt de la réception de données d'un fichier
			if(receiveFile == true)
			{
				try
				{
					// An empty file has no part: its file is made here.
					if(temporaryFileStream == null)
					{
						// A file that arrived with no parts is created empty here, so the end
						// message always yields a file.
						ReceiveFile(new byte[0], 0);
					}
					//-----
					// On ferme l'accès
					if(temporaryFileStream != null)
					{
						try
						{
							temporaryFileStream.Close();
							temporaryFileStream = null;

							return temporaryFilePath;
						}
						catch(Exception ex)
						{
							//-----
							// Levée d'une exception
							throw new NetworkException(string.Format(StringTable.Get(11838), Path.GetFileName(sourceFilePath), ex.Message), ex);
						}
					}
					else
					{
						// Levée d'une exception
						throw new NetworkException(string.Format(StringTable.Get(12206), Path.GetFileName(sourceFilePath)));
					}
				}
				finally
				{
					// The receiving flag is cleared even on failure, so a later file part without
					// a new begin is refused.
					receiveFile = false;
				}
			}
			else
			{
				//Levée d'une exception
				throw new NetworkException(StringTable.Get(11970));
			}
		}
		#endregion

		#region Méthodes connexes aux évènements de la classe

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void ConnectionStateChange(NetworkConnectionState _state)
		{
			//-----
			// Notification de changement de l'état.
			DoConnectionStateChange(_state);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void DoConnectionStateChange(NetworkConnectionState _state)
		{
			//-----
			// Si le statut a changé, on le mémorise, on l'envoi à tout le monde.
			if(_state != state)
			{
				state = _state;
				//-----
				// On teste si l'évènement est bien affecté
				if(ConnectionStateChangedEventhandler != null)
				{
					//-----
					// On prévient les écouteurs du changement de statut
					ConnectionStateChangedEventhandler(this, new NetworkConnectionEventArgs(this));
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual bool ConnectionDataReceived(object receivedData)
		{
			//-----
			// On informe les subscribers d'une reception de donnée.
			bool received = DoDataReceived(receivedData);

			// Abort and shutdown messages act after the handlers have seen them.
			if(receivedData is NetworkMessageConnectionAbort)
			{
				Abort(((NetworkMessageConnectionAbort)receivedData).Exception);
			}
			else if(receivedData is NetworkMessageConnectionShutdown)
			{
				//-----
				// Fermer à la demande du client
				Close();
			}
			else if(!received)
			{
				//-----
				// On informe le client que les données reçus n'ont pas pu être traitées
				if(receivedData is NetworkMessageValue && (receivedData as NetworkMessageValue).Value is Exception)
				{
					Abort(((NetworkMessageValue)receivedData).Value as Exception);
				}
				else
				{
					// Data no handler marked as handled ends the connection. An exception carried
					// in a NetworkMessageValue is used as the abort reason itself.
					Abort(new NetworkException(string.Format(StringTable.Get(12266), receivedData.GetType().Name, Id)));
				}
			}
			return received;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual bool DoDataReceived(object receivedData)
		{
			//-----
			// Appel de l'evenement de reception de données
			if(DataReceivedEventhandler != null)
			{
				//-----
				// On envoit des arguments d'évènement
				NetworkDataReceivedEventArgs args = new NetworkDataReceivedEventArgs(this, receivedData);
				//-----
				// on appelle l'evenement
				DataReceivedEventhandler(this, args);

				return args.Handled;
			}
			// With no handler attached, nothing counts as handled, which aborts the connection in
			// ConnectionDataReceived.
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual bool ConnectionDataSended(object sendedData)
		{
			return DoDataSended(sendedData);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual bool DoDataSended(object sendedData)
		{
			if(DataSendedEventhandler != null)
			{
				//-----
				// On envoit des arguments d'évènement
				NetworkDataSendedEventArgs args = new NetworkDataSendedEventArgs(this, sendedData);
				//-----
				// on appelle l'evenement
				DataSendedEventhandler(this, args);

				return args.Allow;
			}
			// With no handler attached, every send is allowed.
			return true;
		}
		#endregion

		#region Accesseurs

		/// <summary>
		/// Socket de connexion.
		/// </summary>
		public Socket Socket
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return socket; }
		}

		/// <summary>
		/// Identifiant de la connexion.
		/// </summary>
		public int Id
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return id; }
		}

		/// <summary>
		/// Buffer de reception.
		/// </summary>
		public Byte[] ReceptionBuffer
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return receptionBuffer; }
		}

		/// <summary>
		/// Adresse IP distante.
		/// </summary>
		public String RemoteIPAdress
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return remoteIPAdress; }
		}

		/// <summary>
		/// Etat de la connexion réseau.
		/// </summary>
		public NetworkConnectionState State
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return state; }
		}

		/// <summary>
		/// Indique si la connexion est autorisée.
		/// </summary>
		public bool Autorized
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return autorized; }
		}

		/// <summary>
		/// Indique si la connexion est établie.
		/// </summary>
		public bool Connected
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// A connection built from the failure constructor, or one whose socket was shut
				// down, has a null socket and is never connected.
				return State != NetworkConnectionState.Closed &&
					socket != null &&
					socket.Connected;
			}
		}

		public Exception AbortException
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return abortException; }
		}

		public List<string> UploadedFiles
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return uploadedFiles; }
		}

		public bool EncryptTransmission
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return rsaPrivateKey != null; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if(value)
				{
					RSA rsaPrivateKeyBuffer = rsaPrivateKey;

					rsaOtherPublicKey = new RSA();

					// The first key goes out before encryption is on. The loop then waits up to 5
					// seconds for the peer's second key to replace rsaPrivateKey.
					InternalSend(new NetworkMessageCryptographyFirstKey(rsaPublicKey.Encrypt(rsaOtherPublicKey.PublicKey)));

					DateTime startTime = DateTime.Now;

					while(rsaPrivateKey == rsaPrivateKeyBuffer && Connected)
					{
						if(DateTime.Now.Subtract(startTime).TotalSeconds >= 5)
						{
							// On timeout the setter returns without error, so only the getter
							// shows whether encryption took effect.
							break;
						}
						//-----
						// On attend les données à envoyer ou à recevoir
						InternalReceive();

						DoEvents();
					}
				}
				else
				{
					if(rsaPrivateKey != null)
					{
						// Encryption cannot be turned off once on; turning it off while it is off
						// does nothing.
						throw new NetworkException(StringTable.Get(12562));
					}
				}
			}
		}

		public event NetworkReceptionEventHandler DataReceived
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			add
			{
				NetworkReceptionEventHandler current=DataReceivedEventhandler;

				NetworkReceptionEventHandler assumed;
				// Lock-free add: the combined delegate is stored only if no other thread changed
				// the field meanwhile; otherwise it is rebuilt from the new value. The other
				// accessors below work the same way.
				do
				{
					assumed=current;
					NetworkReceptionEventHandler desired=(NetworkReceptionEventHandler) Delegate.Combine(assumed,value);
					current=System.Threading.Interlocked.CompareExchange(ref DataReceivedEventhandler,desired,assumed);
				}
							while(current!=assumed);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			remove
			{
				NetworkReceptionEventHandler current=DataReceivedEventhandler;

				NetworkReceptionEventHandler assumed;
				do
				{
					assumed=current;
					NetworkReceptionEventHandler desired=(NetworkReceptionEventHandler) Delegate.Remove(assumed,value);
					current=System.Threading.Interlocked.CompareExchange(ref DataReceivedEventhandler,desired,assumed);
				}
							while(current!=assumed);
			}
		}

		public event NetworkEmissionEventHandler DataSended
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			add
			{
				NetworkEmissionEventHandler current=DataSendedEventhandler;

				NetworkEmissionEventHandler assumed;
				do
				{
					assumed=current;
					NetworkEmissionEventHandler desired=(NetworkEmissionEventHandler) Delegate.Combine(assumed,value);
					current=System.Threading.Interlocked.CompareExchange(ref DataSendedEventhandler,desired,assumed);
				}
							while(current!=assumed);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			remove
			{
				NetworkEmissionEventHandler current=DataSendedEventhandler;

				NetworkEmissionEventHandler assumed;
				do
				{
					assumed=current;
					NetworkEmissionEventHandler desired=(NetworkEmissionEventHandler) Delegate.Remove(assumed,value);
					current=System.Threading.Interlocked.CompareExchange(ref DataSendedEventhandler,desired,assumed);
				}
							while(current!=assumed);
			}
		}

		public event NetworkConnectionClosedEventHandler Closed
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			add
			{
				NetworkConnectionClosedEventHandler current=ConnectionClosedEventhandler;

				NetworkConnectionClosedEventHandler assumed;
				do
				{
					assumed=current;
					NetworkConnectionClosedEventHandler desired=(NetworkConnectionClosedEventHandler) Delegate.Combine(assumed,value);
					current=System.Threading.Interlocked.CompareExchange(ref ConnectionClosedEventhandler,desired,assumed);
				}
							while(current!=assumed);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			remove
			{
				NetworkConnectionClosedEventHandler current=ConnectionClosedEventhandler;

				NetworkConnectionClosedEventHandler assumed;
				do
				{
					assumed=current;
					NetworkConnectionClosedEventHandler desired=(NetworkConnectionClosedEventHandler) Delegate.Remove(assumed,value);
					current=System.Threading.Interlocked.CompareExchange(ref ConnectionClosedEventhandler,desired,assumed);
				}
							while(current!=assumed);
			}
		}

		public event NetworkConnectionStateChangedEventHandler StateChanged
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			add
			{
				NetworkConnectionStateChangedEventHandler current=ConnectionStateChangedEventhandler;

				NetworkConnectionStateChangedEventHandler assumed;
				do
				{
					assumed=current;
					NetworkConnectionStateChangedEventHandler desired=(NetworkConnectionStateChangedEventHandler) Delegate.Combine(assumed,value);
					current=System.Threading.Interlocked.CompareExchange(ref ConnectionStateChangedEventhandler,desired,assumed);
				}
							while(current!=assumed);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			remove
			{
				NetworkConnectionStateChangedEventHandler current=ConnectionStateChangedEventhandler;

				NetworkConnectionStateChangedEventHandler assumed;
				do
				{
					assumed=current;
					NetworkConnectionStateChangedEventHandler desired=(NetworkConnectionStateChangedEventHandler) Delegate.Remove(assumed,value);
					current=System.Threading.Interlocked.CompareExchange(ref ConnectionStateChangedEventhandler,desired,assumed);
				}
							while(current!=assumed);
			}
		}
		#endregion

		#region Méthodes publiques

		/// <summary>
		/// Lancement de l'écoute pour l'envoi ou la réception de données.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual void Listen()
		{
			InternalListen();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SocketShutDown()
		{	
			//-----
			// Fermeture de la socket
			if(socket != null && socket.Connected == true)
			{
				if(Quatevia.ePOP3.Tools.Library.GetSystemVersion() == WindowsVersion.WindowsXP)
				{
					socket.Disconnect(false);
				}

				socket.Shutdown(SocketShutdown.Both);

				socket.Close();

				// The buffers are released only when the socket was connected. The socket is
				// always cleared, so Connected is false afterwards.
				receptionBuffer = null;
				transmissionBuffer = null;
			}
			socket = null;
		}

		/// <summary>
		/// Fermeture de la connexion.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual void Close()
		{
			// Close runs once. The closing flag also stops the errors of the socket shutdown from
			// turning into an abort.
			if(State != NetworkConnectionState.Closed && closing == false)
			{
				//-----
				// La connexion est en cours de fermeture.
				closing = true;
				//-----
				// On déclenche l'évènement de fermeture ici car le SocketShutDown
				// ici va créer une exception et ce déroutement dans le try/catch
				// va supprimer le déclanchement
				if(ConnectionClosedEventhandler != null)
				{
					ConnectionClosedEventhandler(this, new NetworkConnectionEventArgs(this));
				}
				//-----
				// Server/Client : fermeture de la socket
				SocketShutDown();
				// A file cut by the close is released.
				if(temporaryFileStream != null)
				{
					temporaryFileStream.Close();
					temporaryFileStream = null;
				}
				//-----
				// On change le statut de la connexion
				ConnectionStateChange(NetworkConnectionState.Closed);
			}
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual void Abort(Exception ex)
		{
			// Recorded before Close so that Closed handlers can already read AbortException.
			abortException = ex;
			Close();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual void Send(ISerializable _dataToSend)
		{
			//-----
			// On teste si la donnée envoyée n'est pas nulle
			if(_dataToSend != null)
			{
				// A null message is ignored, but a message on a closed connection throws instead
				// of being queued.
				if(Connected == false)
				{
					throw new NetworkException(string.Format(StringTable.Get(12408), id));
				}

				InternalSend(_dataToSend);
			}
		}

		/// <summary>
		/// Déclenche la reception des paquets non reçus.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual void Flush()
		{
			// Drains the queue item by item until it is empty or the connection drops; items added
			// meanwhile are drained too.
			while(Connected && receptionQueue.Count > 0)
			{
				InternalReceive();
			}
		}

		/// <summary>
		/// Equivalent de Application.DoEvents.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void DoEvents()
		{
			// Sleeping 1 ms yields the thread so polling loops don't spin.
			System.Threading.Thread.Sleep(1);
		}

		#endregion

		#region IDisposable Members

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Dispose()
		{
			Close();
		}

		#endregion

		/// <summary>
		/// Reads from a peer only this library's types and, from the framework, values, arrays of
		/// them, files, types and exceptions: any other type in a message refuses the message.
		/// </summary>
		private sealed class ReceivedTypesBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				// Passing false makes an unknown type return null, which is refused below like any
				// type not listed.
				Type type = Type.GetType(typeName + ", " + assemblyName, false);
				if(type == null || !Received(type))
				{
					throw new SerializationException(typeName);
				}
				return type;
			}

			private static bool Received(Type _type)
			{
				if(_type.IsArray)
				{
					// An array is read only if its element type would be; nested arrays are
					// checked down to their innermost type.
					return Received(_type.GetElementType());
				}
				return _type.Assembly == typeof(NetworkConnection).Assembly || _type.IsPrimitive || _type == typeof(string)
					|| _type == typeof(decimal) || _type == typeof(DateTime) || _type == typeof(FileInfo)
					|| (typeof(Exception).IsAssignableFrom(_type) && (_type.Assembly == typeof(object).Assembly || _type.Assembly == typeof(Uri).Assembly))
					|| _type == typeof(Type) || _type.FullName == "System.UnitySerializationHolder";
			}
		}
	}
}
