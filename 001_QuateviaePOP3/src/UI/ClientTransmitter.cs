using System;
using System.Windows.Forms;
using System.Threading;

using Quatevia.ePOP3;

namespace Quatevia.ePOP3.UI
{
	/// <summary>
	/// Fonctions et variables utilitaires pour la transmission d'un paquet vers le SI de la MSI
	/// </summary>
	public static class ClientTransmitter
	{
		#region Méthodes Publiques
		
		/// <summary>
		/// Transmet un paquet vers le SI MSI en affichant une fenêtre d'information
		/// et en demandant aux utilisateurs leurs login et mot de passe EPMSI.
		/// </summary>
		/// <param name="_basket">Paquet à transmettre</param>
		/// <param name="_configuration">Configuration du client ou PDA</param>
		/// <returns>Vrai si la transmission a réussie</returns>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public static bool TransmitBasket( Basket _basket, EPOPClientConfiguration _configuration )
		{
			string epmsiUser, epmsiPassword;
			BasketProgressionEventHandler basketProgressionEventHandler;
			ClientProgressionForm progressionForm;
			
			bool _successfull = false;
			Exception transmissionException = null;

			// Vérification des paramètres d'entrée
			if( _basket.FilesCount == 0 )
			{
				// An empty basket is rejected before any prompt or connection.
				throw new Exception( ePOPMessages.NoFileToTransmit );
			}

			// Attribution par défaut des login et mot de passe
			// Avec d'abord la configuration
			epmsiUser = "";
			epmsiPassword = "";
			// Puis avec le paquet, si le login/mot_de_passe de la configuration est vide
			if( _configuration.EpmsiUser == null || _configuration.EpmsiUser.Equals( String.Empty ) )
			{
				if( _basket.EpmsiLogin == null || _basket.EpmsiLogin.Equals( String.Empty ) )
				{
					// Si ils sont vides faire comme d'habitude (demander à l'utilisateur)
					if( !EPMSILoginForm.Identify(ref epmsiUser, ref epmsiPassword) )
					{
						// The user cancelled the login prompt. No window is shown and no handler
						// is attached yet.
						return false;
					}
				}
				else
				{
					epmsiUser = _basket.EpmsiLogin;
					epmsiPassword = _basket.EpmsiPassword;
				}
			}
			else
			{
				// Credentials from the configuration take precedence. The basket's are used only
				// when the configuration user is empty. The prompt appears only when both are
				// empty.
				epmsiUser = _configuration.EpmsiUser;
				epmsiPassword = _configuration.EpmsiPassword;
			}

			// Affichage de la fenêtre de status
			progressionForm = new ClientProgressionForm();
			progressionForm.Show();

			// Création de l'évenement de progression du paquet et son lié à la fonction
			// qui met à jour l'interface du client
			basketProgressionEventHandler = delegate( object Sender, BasketProgressionEventArgs e )
			{
				// The handler is also unsubscribed before the form is released, so this guard
				// covers late events.
				if( progressionForm != null )
				{
					progressionForm.ShowMessage(
						e.MessageType,
						( e.MessageType == BasketProgressionType.Error ? ePOPMessages.Error : ( e.MessageType == BasketProgressionType.Warning ? ePOPMessages.Warning : "" ) ) + e.Message,
						e.Description
					);
				}
			};
			// This must be detached in the finally block, otherwise the basket keeps a reference
			// to the form.
			_basket.Progression += basketProgressionEventHandler;

			// Process Transmission
			try
			{
				// Connection au serveur EPOP et authentification
				try
				{
					// Connection au serveur EPOP
					if( _configuration.DirectConnect )
					{
						_basket.Connect(
							_configuration.EpmsiURL,
							epmsiUser,
							epmsiPassword,
							_configuration.UseProxy,
							_configuration.ProxyHost,
							_configuration.ProxyPort,
							_configuration.UseProxyAutentification,
							_configuration.ProxyUser,
							_configuration.ProxyPassword
						);
					}
					else
					{
						_basket.Connect(
							_configuration.EpopServerIP,
							_configuration.EpopServerPort,
							epmsiUser,
							epmsiPassword,
							_configuration.EncryptTransmission
						);
					}
		
					// Création d'un thread pour la transmission du paquet
					ThreadStart ts = delegate {
						try {
							// The worker writes this flag, and it is read only after the thread
							// has ended.
							_successfull = _basket.Transmit();
						} catch( Exception e ) {
							_successfull = false;
							transmissionException = e;
						}
					};
					Thread th = new Thread( ts );
					th.Name = "Transmission paquet avec l'EPOP";
					th.Priority = ThreadPriority.AboveNormal;
					// As a background thread, it does not keep the process alive if the
					// application exits.
					th.IsBackground = true;
					th.Start();
					// Pump UI messages while the worker runs so the progress window repaints and
					// its cancel button can be clicked; a cancel request is copied into the basket
					// only once.
					while( th.IsAlive )
					{
						Application.DoEvents();
						// Appui sur le bouton d'annulation
						if( progressionForm != null &&
						    progressionForm.CancelNeeded &&
						    ! _basket.CancelNeeded
						  )
						{
							_basket.CancelNeeded = true;
						}
					}
				}
				finally
				{
					// Always disconnect, even when connecting or transmitting throws.
					_basket.Disconnect();
				}

				// Transmit exceptions are caught on the worker thread, so this rethrows them on
				// the calling thread, where the catch below shows them in the progress window.
				if( transmissionException != null )
				{
					throw transmissionException;
				}

				progressionForm.Terminated = true;
			}
			catch( Exception e )
			{
				progressionForm.ShowMessage(
					BasketProgressionType.Error,
					e.Message,
					e.ToString()
				);
				progressionForm.Terminated = true;
			}
			finally
			{
				// Tant que la fenêtre n'a pas été fermée elle doit gérer les événéments
				while( progressionForm.Visible )
				{
					Application.DoEvents();
				};

				// Liberation de l'affectation de l'evenement
				_basket.Progression -= basketProgressionEventHandler;
				
				// This is reached only after the user has closed the window.
				progressionForm.Close();
				progressionForm = null;
			}

			return _successfull;
		}

		#endregion

	}
}
