/*
 * A WinForms dialog that loads every row of the local SQLite questionnaires table into a DataSet,
 * shows it in a read-only grid, and can write the loaded table to a semicolon-separated CSV file.
 * On Load the form takes its owner's icon, centres on it and calls RenseignerDonneesDataGrid. That
 * method first counts distinct admission numbers into the shared Moteur.EntierNbPatExportes and
 * stops with a message when the count is zero. The export reads dtPatients, not the grid, so it
 * writes whatever the last successful load filled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using Quatevia.Pmsi.ISatisfaction.Donnees;
using Quatevia.Pmsi.ISatisfaction.Metier;

namespace Quatevia.Pmsi.ISatisfaction.UI.Fenetres
{
	public class PatExportes : Form
	{
		public SQLiteDataAdapter daPatients;

		private Dictionary<int, bool> checkedStates;

		/// <summary>
		/// Guards the one-time insertion of the checkbox column so a repeated load does not add a
		/// second one at index 0.
		/// </summary>
		private bool init;

		public DataSet dsPatients;

		public DataTable dtPatients;

		private IContainer components;

		private DataGridView dgdPatients;

		private DataGridViewTextBoxColumn idXChars;

		private DataGridViewTextBoxColumn NUM_ADM;

		private DataGridViewTextBoxColumn EPP_AN;

		private DataGridViewTextBoxColumn EPP_PERIODE;

		private DataGridViewTextBoxColumn EPP_N_CONSO;

		private DataGridViewTextBoxColumn QUESTION_N;

		private DataGridViewTextBoxColumn C_MODE_REPONSE;

		private DataGridViewTextBoxColumn QUESTION_T;

		private DataGridViewTextBoxColumn C_MODE_REPONSE_LIBELLE;

		private DataGridViewTextBoxColumn C_MODE_REPONSE_LIBELLE_COURT;

		private DataGridViewTextBoxColumn C_MODE_REPONSE_NOTE;

		private DataGridViewTextBoxColumn C_MODE_REPONSE_C;

		private DataGridViewTextBoxColumn C_MODE_REPONSE_LIBELLE_C;

		private DataGridViewTextBoxColumn EMAIL_SOURCE;

		private DataGridViewTextBoxColumn EXPORTE;

		private DataGridViewTextBoxColumn GHM;

		private DataGridViewTextBoxColumn CHEMIN;

		private DataGridViewTextBoxColumn NOM;

		private DataGridViewTextBoxColumn PRENOM;

		private DataGridViewTextBoxColumn DANS_PERIODE;

		private DataGridViewTextBoxColumn DATE_FIN;

		private Button btnExporter;

		private Button btnFermer;

		private Label lblNbPat;

		private FolderBrowserDialog folderBrowserDialog1;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public PatExportes()
		{
			dsPatients = new DataSet();
			dtPatients = new DataTable();
			InitializeComponent();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PatExportes_Load(object sender, EventArgs e)
		{
			init = false;
			lblNbPat.Text = string.Empty;
			// Load reads Owner.Icon, so the form is shown with an owner.
			Icon = base.Owner.Icon;
			CenterToParent();
			RenseignerDonneesDataGrid();
		}

		public void RenseignerDonneesDataGrid()
		{
			SQLiteConnection connection = null;
			SQLiteCommand command = null;
			try
			{
				// The database path comes from paramSQLite.baseSQLite.
				string connectionString = "Data Source=" + Quatevia.Pmsi.ISatisfaction.Donnees.paramSQLite.baseSQLite + ";";
				connection = new SQLiteConnection(connectionString);
				connection.Open();
				command = connection.CreateCommand();
				command.CommandText = "select count(distinct NUM_ADMISSION) from questionnaires";
				// The scalar is converted through its string form; the count is of distinct
				// NUM_ADMISSION values, not of rows.
				Moteur.EntierNbPatExportes = Convert.ToInt32(command.ExecuteScalar().ToString());
				// On zero the method returns before the grid is touched, so earlier grid contents
				// stay; the finally block still closes the connection.
				if (Moteur.EntierNbPatExportes == 0)
				{
					string message = "Il n'y a pas de questionnaire a réaliser, pour ce GHM.";
					string titre = "Patients à qui un questionnaire doit être soumis";
					MessageBox.Show(message, titre, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					return;
				}
				string requete = "select familyname, firstname, patientid, ucd, employee, questionnaireversion,";
				requete += "question_number, answer_value, question_text, answer_item, ";
				requete += "answer_text, answer_valeur, answer_id, idQuestionPrecedente, ";
				requete = requete + "question_id, question, answer_item,email, exporte, ghm, chemin, frame,datefin, svid767wf  ";
				requete += "from questionnaires ";
				daPatients = new SQLiteDataAdapter(requete, connection);
				// Reset drops the previous tables so Tables[0] is always the freshly filled result
				// and rows do not pile up across loads.
				dsPatients.Reset();
				daPatients.Fill(dsPatients);
				dtPatients = dsPatients.Tables[0];
				checkedStates = new Dictionary<int, bool>();
				dgdPatients.DataSource = dtPatients;
				dgdPatients.VirtualMode = true;
				// Column 0 is styled on every call but hidden, and it is the only column left
				// editable.
				if (!init)
				{
					dgdPatients.Columns.Insert(0, new DataGridViewCheckBoxColumn());
					init = true;
				}
				dgdPatients.Columns[0].HeaderText = "Choix";
				dgdPatients.Columns[0].Width = 48;
				dgdPatients.Columns[0].Resizable = DataGridViewTriState.False;
				dgdPatients.Columns[0].Frozen = true;
				dgdPatients.Columns[0].DividerWidth = 1;
				dgdPatients.Columns[0].Visible = false;
				foreach (DataGridViewColumn column in dgdPatients.Columns)
				{
					if (column.Index != 0)
					{
						column.ReadOnly = true;
					}
				}
				// Counts grid rows, one per questionnaire row, so it can exceed the
				// distinct-patient count stored above; user-added rows are disabled, so no
				// placeholder row is counted.
				lblNbPat.Text = "Nb. questionnaires = " + dgdPatients.Rows.Count.ToString();
			}
			catch (Exception ex)
			{
				// Any failure is only shown to the user; the method still returns normally.
				string message = string.Format("{0}Exception: {1}", Environment.NewLine, ex.Message);
				MessageBox.Show(message, "Erreur de lecture", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			finally
			{
				// Runs on every path, including the early return, so the connection never stays
				// open.
				command?.Dispose();
				if (connection != null && connection.State == ConnectionState.Open)
				{
					connection.Close();
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void btnExporter_Click(object sender, EventArgs e)
		{
			string fichier = string.Empty;
			folderBrowserDialog1.Description = "Répertoire pour l'export";
			string repertoire;
			// Cancelling writes nothing; otherwise any existing file of the fixed name in the
			// chosen folder is removed first.
			if (folderBrowserDialog1.ShowDialog(this) != DialogResult.Cancel)
			{
				repertoire = folderBrowserDialog1.SelectedPath;
				fichier = repertoire + "\\ListeQuestionnairesAExporter.csv";
				if (File.Exists(fichier))
				{
					File.Delete(fichier);
				}
			}
			else
			{
				return;
			}
			// Encoding.UTF8 makes the writer emit a byte-order mark at the start of the file.
			StreamWriter streamWriter = new StreamWriter(fichier, append: false, Encoding.UTF8);
			int count = dtPatients.Columns.Count;
			for (int i = 0; i < count; i++)
			{
				// The header is each DataColumn's text form, written unquoted.
				streamWriter.Write(dtPatients.Columns[i]);
				if (i < count - 1)
				{
					streamWriter.Write(";");
				}
			}
			streamWriter.Write(streamWriter.NewLine);
			foreach (DataRow row in dtPatients.Rows)
			{
				for (int j = 0; j < count; j++)
				{
					// A DBNull value becomes an empty field; the separator is still written so
					// columns stay aligned.
					// A value holding the separator, a quote or a line break is quoted, its quotes
					// doubled, so fields and rows stay whole.
					if (!Convert.IsDBNull(row[j]))
					{
						// Example: values "a", DBNull, "x;y" give the line a;;"x;y".
						string valeur = row[j].ToString();
						if (valeur.IndexOfAny(new[] { ';', '"', '\r', '\n' }) >= 0)
						{
							valeur = "\"" + valeur.Replace("\"", "\"\"") + "\"";
						}
						streamWriter.Write(valeur);
					}
					if (j < count - 1)
					{
						// Data cells are separated by ';', as the header is.
						streamWriter.Write(";");
					}
				}
				streamWriter.Write(streamWriter.NewLine);
			}
			// Close flushes the buffered text to disk; without it the file could be left
			// incomplete.
			streamWriter.Close();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void btnFermer_Click(object sender, EventArgs e)
		{
			Close();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Each grid column binds to a query column through DataPropertyName, so a grid header can
		/// differ from its data: NUM_ADM shows patientid and DANS_PERIODE shows frame.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void InitializeComponent()
		{
			dgdPatients = new DataGridView();
			idXChars = new DataGridViewTextBoxColumn();
			NUM_ADM = new DataGridViewTextBoxColumn();
			EPP_AN = new DataGridViewTextBoxColumn();
			EPP_PERIODE = new DataGridViewTextBoxColumn();
			EPP_N_CONSO = new DataGridViewTextBoxColumn();
			QUESTION_N = new DataGridViewTextBoxColumn();
			C_MODE_REPONSE = new DataGridViewTextBoxColumn();
			QUESTION_T = new DataGridViewTextBoxColumn();
			C_MODE_REPONSE_LIBELLE = new DataGridViewTextBoxColumn();
			C_MODE_REPONSE_LIBELLE_COURT = new DataGridViewTextBoxColumn();
			C_MODE_REPONSE_NOTE = new DataGridViewTextBoxColumn();
			C_MODE_REPONSE_C = new DataGridViewTextBoxColumn();
			C_MODE_REPONSE_LIBELLE_C = new DataGridViewTextBoxColumn();
			EMAIL_SOURCE = new DataGridViewTextBoxColumn();
			EXPORTE = new DataGridViewTextBoxColumn();
			GHM = new DataGridViewTextBoxColumn();
			CHEMIN = new DataGridViewTextBoxColumn();
			NOM = new DataGridViewTextBoxColumn();
			PRENOM = new DataGridViewTextBoxColumn();
			DANS_PERIODE = new DataGridViewTextBoxColumn();
			DATE_FIN = new DataGridViewTextBoxColumn();
			btnExporter = new Button();
			btnFermer = new Button();
			lblNbPat = new Label();
			folderBrowserDialog1 = new FolderBrowserDialog();
			((ISupportInitialize)dgdPatients).BeginInit();
			SuspendLayout();
			dgdPatients.AllowUserToAddRows = false;
			dgdPatients.AllowUserToDeleteRows = false;
			dgdPatients.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			dgdPatients.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;
			dgdPatients.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			dgdPatients.Columns.AddRange(idXChars, NUM_ADM, EPP_AN, EPP_PERIODE, EPP_N_CONSO, QUESTION_N, C_MODE_REPONSE, QUESTION_T, C_MODE_REPONSE_LIBELLE, C_MODE_REPONSE_LIBELLE_COURT, C_MODE_REPONSE_NOTE, C_MODE_REPONSE_C, C_MODE_REPONSE_LIBELLE_C, EMAIL_SOURCE, EXPORTE, GHM, CHEMIN, NOM, PRENOM, DANS_PERIODE, DATE_FIN);
			dgdPatients.Location = new Point(0, -2);
			dgdPatients.Name = "dgdPatients";
			dgdPatients.RowHeadersWidth = 40;
			dgdPatients.Size = new Size(799, 519);
			dgdPatients.TabIndex = 28;
			idXChars.DataPropertyName = "ID";
			idXChars.HeaderText = "ID";
			idXChars.Name = "idXChars";
			idXChars.Visible = false;
			idXChars.Width = 74;
			NUM_ADM.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
			NUM_ADM.DataPropertyName = "patientid";
			NUM_ADM.FillWeight = 40f;
			NUM_ADM.HeaderText = "NUM_ADM";
			NUM_ADM.Name = "NUM_ADM";
			NUM_ADM.Width = 62;
			EPP_AN.DataPropertyName = "EPP_AN";
			EPP_AN.HeaderText = "EPP_AN";
			EPP_AN.Name = "EPP_AN";
			EPP_AN.Width = 82;
			EPP_PERIODE.DataPropertyName = "EPP_PERIODE";
			EPP_PERIODE.HeaderText = "EPP_PERIODE";
			EPP_PERIODE.Name = "EPP_PERIODE";
			EPP_PERIODE.Width = 95;
			EPP_N_CONSO.DataPropertyName = "EPP_N_CONSO";
			EPP_N_CONSO.HeaderText = "EPP_N_CONSO";
			EPP_N_CONSO.Name = "EPP_N_CONSO";
			EPP_N_CONSO.Width = 94;
			QUESTION_N.DataPropertyName = "question_number";
			QUESTION_N.HeaderText = "QUESTION_N";
			QUESTION_N.Name = "QUESTION_N";
			QUESTION_N.Width = 63;
			C_MODE_REPONSE.DataPropertyName = "answer_value";
			C_MODE_REPONSE.HeaderText = "C_MODE_REPONSE";
			C_MODE_REPONSE.Name = "C_MODE_REPONSE";
			C_MODE_REPONSE.Width = 99;
			QUESTION_T.DataPropertyName = "question_text";
			QUESTION_T.HeaderText = "QUESTION_T";
			QUESTION_T.Name = "QUESTION_T";
			QUESTION_T.Width = 81;
			C_MODE_REPONSE_LIBELLE.DataPropertyName = "answer_text";
			C_MODE_REPONSE_LIBELLE.HeaderText = "C_MODE_REPONSE_LIBELLE";
			C_MODE_REPONSE_LIBELLE.Name = "C_MODE_REPONSE_LIBELLE";
			C_MODE_REPONSE_LIBELLE.Width = 77;
			C_MODE_REPONSE_LIBELLE_COURT.DataPropertyName = "answer_item";
			C_MODE_REPONSE_LIBELLE_COURT.HeaderText = "C_MODE_REPONSE_LIBELLE_COURT";
			C_MODE_REPONSE_LIBELLE_COURT.Name = "C_MODE_REPONSE_LIBELLE_COURT";
			C_MODE_REPONSE_LIBELLE_COURT.Width = 82;
			C_MODE_REPONSE_NOTE.DataPropertyName = "answer_valeur";
			C_MODE_REPONSE_NOTE.HeaderText = "C_MODE_REPONSE_NOTE";
			C_MODE_REPONSE_NOTE.Name = "C_MODE_REPONSE_NOTE";
			C_MODE_REPONSE_NOTE.Width = 80;
			C_MODE_REPONSE_C.DataPropertyName = "answer_id";
			C_MODE_REPONSE_C.HeaderText = "C_MODE_REPONSE_C";
			C_MODE_REPONSE_C.Name = "C_MODE_REPONSE_C";
			C_MODE_REPONSE_C.Width = 56;
			C_MODE_REPONSE_LIBELLE_C.DataPropertyName = "answer_item";
			C_MODE_REPONSE_LIBELLE_C.HeaderText = "C_MODE_REPONSE_LIBELLE_C";
			C_MODE_REPONSE_LIBELLE_C.Name = "C_MODE_REPONSE_LIBELLE_C";
			C_MODE_REPONSE_LIBELLE_C.Width = 129;
			EMAIL_SOURCE.DataPropertyName = "email";
			EMAIL_SOURCE.HeaderText = "EMAIL_SOURCE";
			EMAIL_SOURCE.Name = "EMAIL_SOURCE";
			EMAIL_SOURCE.Width = 151;
			EXPORTE.DataPropertyName = "exporte";
			EXPORTE.HeaderText = "EXPORTE";
			EXPORTE.Name = "EXPORTE";
			EXPORTE.Width = 117;
			GHM.DataPropertyName = "ghm";
			GHM.HeaderText = "GHM";
			GHM.Name = "GHM";
			GHM.Width = 72;
			CHEMIN.DataPropertyName = "chemin";
			CHEMIN.HeaderText = "CHEMIN";
			CHEMIN.Name = "CHEMIN";
			CHEMIN.Width = 75;
			NOM.DataPropertyName = "NOM";
			NOM.HeaderText = "NOM";
			NOM.Name = "NOM";
			NOM.Width = 73;
			PRENOM.DataPropertyName = "PRENOM";
			PRENOM.HeaderText = "PRENOM";
			PRENOM.Name = "PRENOM";
			PRENOM.Width = 73;
			DANS_PERIODE.DataPropertyName = "frame";
			DANS_PERIODE.HeaderText = "DANS_PERIODE";
			DANS_PERIODE.Name = "DANS_PERIODE";
			DANS_PERIODE.Width = 81;
			DATE_FIN.DataPropertyName = "datefin";
			DATE_FIN.HeaderText = "DATE_FIN";
			DATE_FIN.Name = "DATE_FIN";
			DATE_FIN.Width = 51;
			btnExporter.Location = new Point(554, 529);
			btnExporter.Name = "btnExporter";
			btnExporter.Size = new Size(127, 27);
			btnExporter.TabIndex = 29;
			btnExporter.Text = "Exporter la liste";
			btnExporter.UseVisualStyleBackColor = true;
			btnExporter.Click += btnExporter_Click;
			btnFermer.Location = new Point(691, 530);
			btnFermer.Name = "btnFermer";
			btnFermer.Size = new Size(93, 25);
			btnFermer.TabIndex = 30;
			btnFermer.Text = "Fermer";
			btnFermer.UseVisualStyleBackColor = true;
			btnFermer.Click += btnFermer_Click;
			lblNbPat.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			lblNbPat.AutoSize = true;
			lblNbPat.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
			lblNbPat.ForeColor = SystemColors.Desktop;
			lblNbPat.Location = new Point(4, 536);
			lblNbPat.Name = "lblNbPat";
			lblNbPat.Size = new Size(57, 13);
			lblNbPat.TabIndex = 31;
			lblNbPat.Text = "Nb. pat. =";
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(797, 570);
			Controls.Add(lblNbPat);
			Controls.Add(btnFermer);
			Controls.Add(btnExporter);
			Controls.Add(dgdPatients);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			Name = "PatExportes";
			Text = "Patients exportés";
			base.Load += PatExportes_Load;
			((ISupportInitialize)dgdPatients).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
