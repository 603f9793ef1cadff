/*
 * A WinForms user control that keeps a basket of package files, shows it in a grid, and either
 * exports the basket to a folder or sends it to a server. On load it creates the Basket under the
 * configured temp path, attaches a dated event log and a progress handler, and binds the basket's
 * DataSet to the grid. Every add, remove or clear changes the basket first and then rebinds a
 * fresh DataSet, so the grid always mirrors the basket. The unsent-changes flag is read when the
 * hosting form closes, and the close is cancelled if the user declines. A transmission runs on a
 * worker thread while the UI thread pumps messages and passes on cancel requests.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Data;
using System.IO;

using Quatevia.ePOP3;
using Quatevia.ePOP3.Network;
using Quatevia.ePOP3.Api;


namespace Quatevia.ePOP3.UI
{
	/// <summary>
	/// User control used to build a basket of packages and transmit or export it.
	/// </summary>
	public class ClientInterface : System.Windows.Forms.UserControl
	{
		#region Private variables

			#region Basket

				/// <summary>
				/// Stays null until ClientInterface_Load succeeds. Every handler below uses it
				/// without a null check.
				/// </summary>
				private Basket m_basket = null;

			#endregion // Basket

			#region Inefaces

				private Form m_parentForm = null;
				/// <summary>
				/// The delegate instances are kept so that OnParentChanged can unsubscribe the
				/// exact handlers it attached to the previous parent form.
				/// </summary>
				private FormClosedEventHandler m_parentFormClosed = null;
				private FormClosingEventHandler m_parentFormClosing = null;
				private OpenFileDialog m_addFileDialog = null;
				/// <summary>
				/// Set only by TransmitBasket. Until then, progress events from the basket are
				/// dropped.
				/// </summary>
				private ClientProgressionForm m_progressionForm = null;

			#endregion // Interfaces

			#region Flags

				/// <summary>
				/// True after a file is added and while files remain after a removal. It is cleared
				/// by clearing, exporting, a successful send, or any end of TransmitBasket.
				/// parentForm_Closing reads it to warn before quitting.
				/// </summary>
				private bool m_needToSave = false;

			#endregion // Flags

			#region Interface controls

				private System.Windows.Forms.GroupBox connexionGroupBox;
				private System.ComponentModel.IContainer components;
				private System.Windows.Forms.Label label5;
				private System.Windows.Forms.Button clearBasketButton;
				private System.Windows.Forms.Button saveToFileButton;
				private System.Windows.Forms.Button suppressionButton;
				private System.Windows.Forms.GroupBox groupBox1;
				private System.Windows.Forms.Button browseButton;
				private System.Windows.Forms.Label label2;
				private System.Windows.Forms.RichTextBox commentaireTextBox;
				private System.Windows.Forms.DataGridView basketDataGridVw;
				private System.Windows.Forms.Button sendBasketButton;
				private ConfigurationInterface configurationInterface1;

			#endregion // Interface controls

		#endregion // Private variables

		#region Constructor/Destructor

			public ClientInterface()
			{
				// This call is required by the Windows.Forms Designer.
				InitializeComponent();
			}
			
		#endregion // Constructor / Destructor

		#region Private methods

			//**********************************************************************
			//
			//	Event handling
			//
			//**********************************************************************

				private void ClientInterface_Load(object sender, System.EventArgs e)
				{
					// In the designer the configuration and file system are not available, so no
					// basket, log or dialog is set up there.
					if (!DesignMode)
					{
						try
						{
							m_basket = new Basket(configurationInterface1.Configuration.TempPath);
						}
						catch(Exception ex)
						{
							MessageError(ex);

							// The control stays disabled, so no button can reach the missing
							// basket. The exception is then passed on to the code that loaded the
							// control.
							Enabled = false;

							throw ex;
						}

						m_basket.EventLog = GetEventLog(); 
						// Progress messages reach the progression form only while a transmission
						// shows one; see m_basket_Progression.
						m_basket.Progression += new BasketProgressionEventHandler(m_basket_Progression);

						// Put basket content to DataGridView
						Basket = m_basket.ToDataset();

						m_addFileDialog = new OpenFileDialog();
						m_addFileDialog.CheckFileExists = true;
						m_addFileDialog.DefaultExt = "epop";
						m_addFileDialog.CheckPathExists = true;
						m_addFileDialog.Filter = "Paquet EPMSI client (*.epop)|*.epop|Tous les fichiers (*.*)|*.*";
						m_addFileDialog.InitialDirectory = Path.GetDirectoryName(Application.ExecutablePath);
						m_addFileDialog.Multiselect = false;
						m_addFileDialog.Title = "Sélectionner un paquet EPMSI à ajouter au lot";
					}
				}

				private Quatevia.ePOP3.Network.NetworkEventLog GetEventLog()
				{
					// Log files go under the roaming application-data folder, in EPOP3\Log.
					string homePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\EPOP3";
					string logPath = homePath + @"\Log";
					DateTime now = DateTime.Now;
					
					// Chemin du fichier
					
					StringBuilder sb = new StringBuilder();
					sb.Append(logPath);
					sb.Append(@"\EPOP3_Client");
					sb.Append("_");
					sb.Append(now.Year.ToString());
					sb.Append("-");
					// Each date and time part is left-padded to two digits, so month 3 becomes
					// "03". One log file is created per session, and it sorts by start time.
					sb.Append(now.Month.ToString().PadLeft(2, '0'));
					sb.Append("-");
					sb.Append(now.Day.ToString().PadLeft(2, '0'));
					sb.Append("_");
					sb.Append(now.Hour.ToString().PadLeft(2, '0'));
					sb.Append("h");
					sb.Append(now.Minute.ToString().PadLeft(2, '0'));
					sb.Append("m");
					sb.Append(now.Second.ToString().PadLeft(2, '0'));
					sb.Append("s.log");

					string path = sb.ToString();

					// Housekeeping runs only if the log folder already exists. It does not create
					// the folder.
					if (Directory.Exists(logPath))
					{
						string[] files = Directory.GetFiles(logPath, "EPOP3_Client_*.log");
						foreach(string file in files)
						{
							FileInfo fi = new FileInfo(file);
							// Logs last written more than 7 days before now are deleted. A file
							// that cannot be deleted is skipped silently, so cleanup never blocks
							// startup.
							if (fi.LastWriteTime < now.AddDays(-7))
							{
								try
								{
									File.Delete(file);
								}
								catch
								{
								}
							}
						}
					}

					return new NetworkEventLog(path);
				}

				/// <summary>
				/// Despite the name, passing true enables and false disables. When hosted, the
				/// whole parent form is toggled, so menus and other controls are blocked too.
				/// </summary>
				private void DisableUserInterface(bool _enable)
				{
					if (ParentForm != null)
					{
						ParentForm.Enabled = _enable;
					}
					else
					{
						this.Enabled = _enable;
					}
				}

				private void BrowseButton_Click(object sender, System.EventArgs e)
				{
					if (m_addFileDialog.ShowDialog() == DialogResult.OK)
					{
						try
						{
							AddToBasket(m_addFileDialog.FileName);
						}
						catch (Exception ex)
						{
							MessageError(ex);
						}
					}
				}

				private void suppressionButton_Click(object sender, System.EventArgs e)
				{
					int selectedFileId = SelectedFileId;
					// SelectedFileId returns -1 when no row is bound or selected, and then nothing
					// happens.
					if (selectedFileId >= 0)
					{
						if (MessageAsk("Etes-vous certain de vouloir retirer ce paquet du lot ? Cette action est irréversible."))
						{
							try
							{
								RemoveFromBasket(selectedFileId);
							}
							catch (Exception ex)
							{
								MessageError(ex);
							}
						}
					}
				}

				private void ClearBasketButton_Click(object sender, System.EventArgs e)
				{
					// The confirmation is shown only when the basket holds at least one file, so
					// clearing an empty basket does nothing.
					if (m_basket.FilesCount > 0 && MessageAsk("Vous aller retirer tous les paquets du lot. Cette action est irréversible.\nPour confirmer, cliquez sur OK, sinon cliquez sur Annuler."))
					{
						try
						{
							ClearBasket();
						}
						catch (Exception ex)
						{
							MessageError(ex);
						}
					}
				}

				private void saveToFileButton_Click(object sender, System.EventArgs e)
				{
					if (m_basket.FilesCount == 0)
					{
						MessageWarning("Vous devez ajouter au moins un paquet avant de pouvoir envoyer le lot.");
					}
					else
					{
						FolderBrowserDialog saveDlg = new FolderBrowserDialog();
						saveDlg.Description = "Préciser l'emplacement où le lot généré devra être enregistré.";
						saveDlg.ShowNewFolderButton = true;
						if (saveDlg.ShowDialog() == DialogResult.OK)
						{
							Cursor.Current = Cursors.AppStarting;
							DisableUserInterface(false);

							try
							{
								// The inner finally re-enables the UI and restores the cursor
								// before the outer catch shows the error. This keeps the message
								// box from appearing over a disabled form.
								try
								{
									// After a successful export, GenerateBasket also opens the
									// chosen folder.
									GenerateBasket(saveDlg.SelectedPath);
								}
								finally
								{
									DisableUserInterface(true);
									Cursor.Current = Cursors.Default;
								}
							}
							catch (Exception ex)
							{
								MessageError(ex);
							}
						}
					}
				}

				private void sendBasketButton_Click(object sender, System.EventArgs e)
				{
					try 
					{ 
						Cursor.Current = Cursors.AppStarting;
						DisableUserInterface(false);

						try
						{
							// Adjust configuration
							configurationInterface1.ConfigurationFromScreen();

							m_basket.Comments = commentaireTextBox.Text;

							// This handler sends through ClientTransmitter, not through this
							// class's TransmitBasket. The unsent flag is cleared only when that
							// call returns true.
							if (ClientTransmitter.TransmitBasket(m_basket, configurationInterface1.Configuration))
								m_needToSave = false;
						}
						finally
						{
							DisableUserInterface(true);
							Cursor.Current = Cursors.Default;
							// Focus and z-order are restored because the transmission may have
							// brought other windows to the front.
							Focus();
							BringToFront();							
						}
					}
					catch(Exception ex)
					{
						MessageError(ex);
					}
				}


				private void m_basket_Progression(object sender, BasketProgressionEventArgs args)
				{
					if (m_progressionForm != null)
					{
						// Errors and warnings get a French prefix ("Erreur : " or "Avertissement :
						// "). Other message types are shown unchanged.
						m_progressionForm.ShowMessage(args.MessageType, 
							((args.MessageType == BasketProgressionType.Error) 
							? "Erreur : " 
							: ((args.MessageType == BasketProgressionType.Warning) ? "Avertissement : " : "")) + args.Message,
							args.Description);
					}
				}

				protected override void OnParentChanged(EventArgs e)
				{
					// The handlers are removed from the old parent before the new one is hooked.
					// Without this, re-parenting would leave the control reacting to a form that
					// no longer hosts it.
					if (m_parentForm != null)
					{
						m_parentForm.FormClosed -= m_parentFormClosed;
						m_parentForm.FormClosing -= m_parentFormClosing;
					}

					base.OnParentChanged (e);

					m_parentForm = ParentForm;

					if (m_parentForm != null)
					{
						m_parentFormClosed = new FormClosedEventHandler(parentForm_Closed);
						m_parentForm.FormClosed += m_parentFormClosed;

						m_parentFormClosing = new FormClosingEventHandler(parentForm_Closing);
						m_parentForm.FormClosing += m_parentFormClosing;
					}
				}

				private void parentForm_Closed(object sender, System.Windows.Forms.FormClosedEventArgs e)
				{
					// Disconnect runs outside the try block, so an exception here stops the
					// configuration save and the log flush.
					m_basket.Disconnect();

					try
					{
						// The on-screen settings are saved to file and the log is flushed at
						// close. Any failure is swallowed so the close goes ahead.
						configurationInterface1.ConfigurationFromScreen();
						configurationInterface1.ConfigurationToFile();

						m_basket.EventLog.Flush();
					}
					catch
					{
					}
				}

				private void parentForm_Closing(object sender, System.Windows.Forms.FormClosingEventArgs e)
				{
					if (m_needToSave)
					{
						// The close is cancelled when the user answers no to the unsent-basket
						// warning.
						e.Cancel = !MessageAsk("Attention! Le dernier lot n'a pas été envoyé.\n\nEtes-vous certain de vouloir quitter l'application sans envoyer ce lot?");
					}
				}

			//**********************************************************************
			//
			//	DataGrid property
			//
			//**********************************************************************

				private DataSet Basket
				{
					get
					{
						return basketDataGridVw.DataSource as DataSet;
					}

					set
					{
						// The four columns are built only on the first assignment. Later rebinds
						// reuse them.
						if (basketDataGridVw.Columns.Count == 0)
						{
							DataGridViewTextBoxColumn idField = new DataGridViewTextBoxColumn();
							idField.DataPropertyName = "FILEID";
							idField.HeaderText = "id";
							idField.ReadOnly = true;
							idField.Width = 100;
							basketDataGridVw.Columns.Add(idField);

							DataGridViewTextBoxColumn prefixField = new DataGridViewTextBoxColumn();
							prefixField.DataPropertyName = "Finess";
							prefixField.HeaderText = "prefix";
							prefixField.ReadOnly = true;
							prefixField.Width = 70;
							basketDataGridVw.Columns.Add(prefixField);

							DataGridViewTextBoxColumn contextField = new DataGridViewTextBoxColumn();
							contextField.DataPropertyName = "HorodatageAffichage";
							contextField.HeaderText = "contexte";
							contextField.ReadOnly = true;
							contextField.Width = 45;
							basketDataGridVw.Columns.Add(contextField);

							DataGridViewTextBoxColumn filePathField = new DataGridViewTextBoxColumn();
							filePathField.DataPropertyName = "FILE";
							filePathField.HeaderText = "filePath";
							filePathField.ReadOnly = true;
							filePathField.Width = 165;
							basketDataGridVw.Columns.Add(filePathField);

							// With auto-generation off, the grid shows only these four bound
							// columns, whatever other columns the DataSet table has.
							basketDataGridVw.AutoGenerateColumns = false;
						}

						basketDataGridVw.DataSource = value;
						// The value must be non-null and hold at least one table. The grid binds
						// to the first table.
						basketDataGridVw.DataMember = value.Tables[0].TableName;
					}
				}

				/// <summary>
				/// Reads the "FILEID" of the table row bound to the current grid row, whatever the
				/// grid's sort. Returns -1 when nothing is bound or selected, or the index is out of
				/// range.
				/// </summary>
				private int SelectedFileId
				{
					get 
					{
						DataSet ds = Basket;
						if (ds != null)
						{
							DataTable dt = ds.Tables[0];
							if (dt != null && basketDataGridVw.CurrentRow != null 
								&& basketDataGridVw.CurrentRow.Index >= 0 && basketDataGridVw.CurrentRow.Index < dt.Rows.Count)
							{
								// The ID is read through the bound DataRowView, so sorting the
								// grid does not change which row is removed. It is parsed from its
								// string form.
								return int.Parse(((DataRowView)basketDataGridVw.CurrentRow.DataBoundItem)["FILEID"].ToString());
							}
						}

						return -1;
					}
				}

		#endregion // Private methods

		#region Public Methods

			#region Interface methods

				public void AddToBasket(string _filePath)
				{
					m_basket.AddFile(_filePath);

					m_needToSave = true;

					// Put basket content to DataGridView
					Basket = m_basket.ToDataset();
				}

				public void RemoveFromBasket(int _fileId)
				{
					// The ID is turned back into a basket file through FindFileById before
					// removal.
					m_basket.RemoveFile(m_basket.FindFileById(_fileId));

					// Removing the last file clears the unsent flag, since nothing remains to
					// lose.
					m_needToSave = m_basket.FilesCount > 0;

					// Put basket content to DataGridView
					Basket = m_basket.ToDataset();
				}

				public void ClearBasket()
				{
					m_basket.Clear();

					m_needToSave = false;

					// Put basket content to DataGridView
					Basket = m_basket.ToDataset();
				}

				/// <summary>
				/// Throws BasketException when the basket is empty. Any exception from the worker
				/// is rethrown after cleanup. Otherwise it returns the worker's result.
				/// </summary>
				public bool TransmitBasket()
				{
					if (m_basket.FilesCount == 0)
					{
						throw new BasketException("Vous devez ajouter au moins un paquet avant de pouvoir envoyer le lot.");
					}

					bool successfull = false;
					Exception transmissionException = null;

					// The settings on screen are copied into the configuration before the
					// connection parameters are read below.
					configurationInterface1.ConfigurationFromScreen(true);

					ThreadStart threadDelegate = new ThreadStart(
						delegate() 
					{
						// Exceptions are caught inside the thread and stored in a captured local.
						// The UI thread rethrows it after the wait loop, because an exception left
						// on a worker thread could not reach this method's caller.
						try
						{
							successfull = m_basket.Transmit();
						}
						catch(Exception ex)
						{
							successfull = false;
							transmissionException = ex;
						}
					});

					m_progressionForm = new ClientProgressionForm();
					m_progressionForm.Show();
					try
					{
						m_basket.Comments = commentaireTextBox.Text;

						// DirectConnect selects the URL connection with optional proxy and proxy
						// credentials. Otherwise the basket connects to the configured server IP
						// and port, with optional encryption.
						if (configurationInterface1.Configuration.DirectConnect)
						{
							m_basket.Connect(
								configurationInterface1.Configuration.EpmsiURL,
								configurationInterface1.Configuration.EpmsiUser,
								configurationInterface1.Configuration.EpmsiPassword,
								configurationInterface1.Configuration.UseProxy,
								configurationInterface1.Configuration.ProxyHost,
								configurationInterface1.Configuration.ProxyPort,
								configurationInterface1.Configuration.UseProxyAutentification,
								configurationInterface1.Configuration.ProxyUser,
								configurationInterface1.Configuration.ProxyPassword);
						}
						else
						{
							m_basket.Connect(configurationInterface1.Configuration.EpopServerIP,
								configurationInterface1.Configuration.EpopServerPort,
								configurationInterface1.Configuration.EpmsiUser,
								configurationInterface1.Configuration.EpmsiPassword,
								configurationInterface1.Configuration.EncryptTransmission);
						}

						// Create worker thread
						Thread workerThread = new Thread(threadDelegate);
						workerThread.Name = "ePOP - Client worker thread";
						workerThread.Priority = ThreadPriority.AboveNormal;
						// As a background thread, the worker does not keep the process alive if
						// the application exits mid-transfer.
						workerThread.IsBackground = true;
						workerThread.Start();

						// Wait for terminaison
						while(workerThread.IsAlive)
						{
							// Pumping messages keeps the progression form responsive while this
							// method waits on the UI thread.
							Application.DoEvents();

							// A cancel request from the progression form is copied to the basket
							// once. The worker is expected to notice Basket.CancelNeeded and stop.
							if (m_progressionForm != null && m_progressionForm.CancelNeeded && !m_basket.CancelNeeded)
							{
								m_basket.CancelNeeded = true;
							}
						}
					}
					finally
					{
						// Cleanup runs on success, failure or a connect error: disconnect, clear
						// the unsent flag, and mark the progression form as terminated.
						m_basket.Disconnect();
						m_needToSave = false;
						m_progressionForm.Terminated = true;
					}

					if (transmissionException != null)
					{
						throw transmissionException;
					}

					return successfull;
				}

		
				public bool GenerateBasket(string _basketPath)
				{
					if (m_basket.FilesCount == 0)
					{
						throw new BasketException("Vous devez ajouter au moins un paquet avant de pouvoir envoyer le lot.");
					}

					m_basket.Export(_basketPath);

					// Starting a process on a folder path opens that folder in the shell, so the
					// user sees the exported files.
					System.Diagnostics.Process proc = System.Diagnostics.Process.Start(_basketPath);
					
					m_needToSave = false;

					// The method returns true whenever Export does not throw. Failures reach the
					// caller as exceptions.
					return true;
				}

			#endregion // Interface methods


			#region Message box

				public void MessageInfo(string _message)
				{
					MessageAffiche.MessageInfo(GetTitle(), _message);
				}

				public void MessageWarning(string _message)
				{
					MessageAffiche.MessageWarning(GetTitle(), _message);
				}

				public void MessageError(string _message)
				{
					MessageAffiche.MessageError(GetTitle(), _message);
				}

				public void MessageError(Exception _ex)
				{
					// Only the exception message is shown, not its type or stack.
					MessageAffiche.MessageError(GetTitle(), _ex.Message);
				}

				public bool MessageAsk(string _message)
				{
					return MessageAffiche.MessageAsk(GetTitle(), _message);
				}

			#endregion // Message box

			#region Title

				/// <summary>
				/// Message boxes take the hosting form's caption as their title, or "ePOP3" when
				/// the control has no parent form.
				/// </summary>
				private string GetTitle()
				{
					if (ParentForm != null)
					{
						return ParentForm.Text;
					}

					return "ePOP3";
				}

			#endregion // Title

		#endregion // Public methods

		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed components are disposed only on an explicit Dispose, not during
			// finalization.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Code générées par le Concepteur de composants

		/// <summary> 
		/// Méthode required for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
			Quatevia.ePOP3.EPOPClientConfiguration epopClientConfiguration1 = new Quatevia.ePOP3.EPOPClientConfiguration();
			this.label5 = new System.Windows.Forms.Label();
			this.clearBasketButton = new System.Windows.Forms.Button();
			this.saveToFileButton = new System.Windows.Forms.Button();
			this.suppressionButton = new System.Windows.Forms.Button();
			this.connexionGroupBox = new System.Windows.Forms.GroupBox();
			this.sendBasketButton = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.commentaireTextBox = new System.Windows.Forms.RichTextBox();
			this.browseButton = new System.Windows.Forms.Button();
			this.basketDataGridVw = new System.Windows.Forms.DataGridView();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.configurationInterface1 = new ConfigurationInterface();
			this.connexionGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.basketDataGridVw)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// label5
			// 
			this.label5.BackColor = System.Drawing.Color.DodgerBlue;
			this.label5.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label5.ForeColor = System.Drawing.Color.White;
			this.label5.Location = new System.Drawing.Point(258, 19);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(216, 20);
			this.label5.TabIndex = 30;
			this.label5.Text = "Erreurs de traitement des paquets";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// clearBasketButton
			// 
			this.clearBasketButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.clearBasketButton.Location = new System.Drawing.Point(667, 97);
			this.clearBasketButton.Name = "clearBasketButton";
			this.clearBasketButton.Size = new System.Drawing.Size(75, 23);
			this.clearBasketButton.TabIndex = 4;
			this.clearBasketButton.Text = "Retirer";
			this.clearBasketButton.UseVisualStyleBackColor = true;
			this.clearBasketButton.Click += new System.EventHandler(this.ClearBasketButton_Click);
			// 
			// saveToFileButton
			// 
			this.saveToFileButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.saveToFileButton.Location = new System.Drawing.Point(667, 126);
			this.saveToFileButton.Name = "saveToFileButton";
			this.saveToFileButton.Size = new System.Drawing.Size(75, 23);
			this.saveToFileButton.TabIndex = 5;
			this.saveToFileButton.Text = "Générer";
			this.saveToFileButton.UseVisualStyleBackColor = true;
			this.saveToFileButton.Click += new System.EventHandler(this.saveToFileButton_Click);
			// 
			// suppressionButton
			// 
			this.suppressionButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.suppressionButton.Location = new System.Drawing.Point(667, 68);
			this.suppressionButton.Name = "suppressionButton";
			this.suppressionButton.Size = new System.Drawing.Size(75, 23);
			this.suppressionButton.TabIndex = 3;
			this.suppressionButton.Text = "Retirer";
			this.suppressionButton.UseVisualStyleBackColor = true;
			this.suppressionButton.Click += new System.EventHandler(this.suppressionButton_Click);
			// 
			// connexionGroupBox
			// 
			this.connexionGroupBox.BackColor = System.Drawing.Color.Transparent;
			this.connexionGroupBox.Controls.Add(this.sendBasketButton);
			this.connexionGroupBox.Controls.Add(this.basketDataGridVw);
			this.connexionGroupBox.Controls.Add(this.label2);
			this.connexionGroupBox.Controls.Add(this.commentaireTextBox);
			this.connexionGroupBox.Controls.Add(this.label5);
			this.connexionGroupBox.Controls.Add(this.saveToFileButton);
			this.connexionGroupBox.Controls.Add(this.clearBasketButton);
			this.connexionGroupBox.Controls.Add(this.suppressionButton);
			this.connexionGroupBox.Controls.Add(this.browseButton);
			this.connexionGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.connexionGroupBox.Location = new System.Drawing.Point(6, 6);
			this.connexionGroupBox.Name = "connexionGroupBox";
			this.connexionGroupBox.Size = new System.Drawing.Size(748, 206);
			this.connexionGroupBox.TabIndex = 0;
			this.connexionGroupBox.TabStop = false;
			this.connexionGroupBox.Text = "Lot client";
			// 
			// sendBasketButton
			// 
			this.sendBasketButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.sendBasketButton.Location = new System.Drawing.Point(667, 156);
			this.sendBasketButton.Name = "sendBasketButton";
			this.sendBasketButton.Size = new System.Drawing.Size(75, 23);
			this.sendBasketButton.TabIndex = 6;
			this.sendBasketButton.Text = "Envoyer";
			this.sendBasketButton.UseVisualStyleBackColor = true;
			this.sendBasketButton.Click += new System.EventHandler(this.sendBasketButton_Click);
			// 
			// label2
			// 
			this.label2.BackColor = System.Drawing.Color.DodgerBlue;
			this.label2.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label2.ForeColor = System.Drawing.Color.White;
			this.label2.Location = new System.Drawing.Point(9, 19);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(216, 20);
			this.label2.TabIndex = 31;
			this.label2.Text = "Commentaires du lot";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// commentaireTextBox
			// 
			this.commentaireTextBox.Location = new System.Drawing.Point(9, 39);
			this.commentaireTextBox.Name = "commentaireTextBox";
			this.commentaireTextBox.Size = new System.Drawing.Size(242, 157);
			this.commentaireTextBox.TabIndex = 0;
			this.commentaireTextBox.Text = "";
			// 
			// browseButton
			// 
			this.browseButton.AccessibleDescription = "";
			this.browseButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.browseButton.Location = new System.Drawing.Point(667, 39);
			this.browseButton.Name = "browseButton";
			this.browseButton.Size = new System.Drawing.Size(75, 23);
			this.browseButton.TabIndex = 2;
			this.browseButton.Text = "Parcourir";
			this.browseButton.UseVisualStyleBackColor = true;
			this.browseButton.Click += new System.EventHandler(this.BrowseButton_Click);
			// 
			// basketDataGridVw
			// 
			this.basketDataGridVw.AllowUserToAddRows = false;
			this.basketDataGridVw.AllowUserToDeleteRows = false;
			this.basketDataGridVw.AllowUserToOrderColumns = true;
			this.basketDataGridVw.AllowUserToResizeRows = false;
			dataGridViewCellStyle1.BackColor = System.Drawing.Color.PowderBlue;
			this.basketDataGridVw.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
			this.basketDataGridVw.BackgroundColor = System.Drawing.SystemColors.Window;
			this.basketDataGridVw.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.basketDataGridVw.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
			dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle2.BackColor = System.Drawing.Color.PowderBlue;
			dataGridViewCellStyle2.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.basketDataGridVw.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
			this.basketDataGridVw.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle3.BackColor = System.Drawing.Color.Lavender;
			dataGridViewCellStyle3.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.ControlText;
			dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.basketDataGridVw.DefaultCellStyle = dataGridViewCellStyle3;
			this.basketDataGridVw.GridColor = System.Drawing.Color.Gainsboro;
			this.basketDataGridVw.Location = new System.Drawing.Point(258, 39);
			this.basketDataGridVw.MultiSelect = false;
			this.basketDataGridVw.Name = "basketDataGridVw";
			this.basketDataGridVw.ReadOnly = true;
			this.basketDataGridVw.RowHeadersVisible = false;
			this.basketDataGridVw.RowTemplate.DefaultCellStyle.SelectionBackColor = System.Drawing.Color.DodgerBlue;
			this.basketDataGridVw.RowTemplate.Height = 18;
			this.basketDataGridVw.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.basketDataGridVw.Size = new System.Drawing.Size(402, 157);
			this.basketDataGridVw.TabIndex = 1;
			// 
			// groupBox1
			// 
			this.groupBox1.BackColor = System.Drawing.Color.Transparent;
			this.groupBox1.Controls.Add(this.configurationInterface1);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.groupBox1.Location = new System.Drawing.Point(6, 219);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(746, 266);
			this.groupBox1.TabIndex = 2;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Configuration connexion";
			// 
			// configurationInterface1
			// 
			this.configurationInterface1.BackColor = System.Drawing.Color.Transparent;
			epopClientConfiguration1.DirectConnect = false;
			epopClientConfiguration1.EncryptTransmission = false;
			epopClientConfiguration1.EpmsiPassword = "";
			epopClientConfiguration1.EpmsiURL = "https://203.0.113.10:1444/";
			epopClientConfiguration1.EpmsiUser = "";
			epopClientConfiguration1.EpopServerIP = "203.0.113.10";
			epopClientConfiguration1.EpopServerPort = 3358;
			epopClientConfiguration1.FileName = "cConfClient.sys";
			epopClientConfiguration1.ProxyHost = "";
			epopClientConfiguration1.ProxyPassword = "";
			epopClientConfiguration1.ProxyPort = 0;
			epopClientConfiguration1.ProxyUser = "";
			epopClientConfiguration1.TempPath = "";
			epopClientConfiguration1.UseProxy = false;
			epopClientConfiguration1.UseProxyAutentification = false;
			this.configurationInterface1.Configuration = epopClientConfiguration1;
			this.configurationInterface1.Location = new System.Drawing.Point(8, 16);
			this.configurationInterface1.Name = "configurationInterface1";
			this.configurationInterface1.Size = new System.Drawing.Size(419, 244);
			this.configurationInterface1.TabIndex = 2;
			// 
			// ClientInterface
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.connexionGroupBox);
			this.Name = "ClientInterface";
			this.Size = new System.Drawing.Size(764, 494);
			this.Load += new System.EventHandler(this.ClientInterface_Load);
			this.connexionGroupBox.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.basketDataGridVw)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#endregion

		#region Delegates

			private delegate void MessageHandler(string message);

		#endregion // Delegates
	}

}
