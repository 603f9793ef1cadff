/*
 * Lets the user manage several Finess numbers from zip backups found by
 * OutilsFiness.RecupSauvegardes. The grid shows Finess, period and date cut from each archive's
 * file name, and listeFiness keeps the full paths so the handlers can match a grid row back to its
 * archive. Restoring unzips the chosen archive into Rep.Wks, copies its SQLite base into Rep.Bd,
 * writes the Finess to the ini file and reruns Init.InitialiserMoteur. Deleting takes the typed
 * number and refuses it when it has a backup or fails Moteur.ControlFINESS. Otherwise it writes
 * the number to the ini, deletes the base file paramSQLite points to, and reinitialises.
 * Moteur.ChaineNoFiness is the shared active number that both paths set.
 */
namespace Quatevia.Pmsi.ISatisfaction.UI.Fenetres
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using System.Data.SQLite;

    using Quatevia.Pmsi.ISatisfaction.Metier;
    using Quatevia.Pmsi.ISatisfaction.Donnees;
    using Quatevia.Pmsi.Commun.Ini;
    using Quatevia.Pmsi.Commun;
    using Quatevia.Outils.ZipLib;

	public class MultiFiness : System.Windows.Forms.Form
	{
		private System.Windows.Forms.DataGridView dgFiness;
		private System.Windows.Forms.DataGridViewTextBoxColumn noFiness;
		private System.Windows.Forms.DataGridViewTextBoxColumn Periode;
		private System.Windows.Forms.DataGridViewTextBoxColumn DteDernSauv;
		private System.Windows.Forms.Button btnFermeture;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBoxNoFiness;
		private System.Windows.Forms.Button btnRecupSauv;
		private System.Windows.Forms.Button btnSupprimerNoFiness;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label_NoFiness;
        public SQLiteDataAdapter daExports;
        public DataSet dsExports;
        public DataTable dtExports;
        /// <summary>
        /// Full archive paths from the last grid refresh; the delete and restore handlers scan it
        /// by the first 9 characters of each file name.
        /// </summary>
        public List<string> listeFiness;

        #region Designer
		///<summary>Nettoyer les ressources utilisées.</summary>
		protected override void Dispose(bool disposing)
		{
            if (disposing && (components != null))
            {
                components.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
        #endregion

        /// <summary>
        /// The list is created before InitializeComponent so that handlers never see it null, even
        /// if no refresh has run.
        /// </summary>
        public MultiFiness()
        {
            dsExports = new DataSet();
            dtExports = new DataTable();
            listeFiness = new List<string>();
            InitializeComponent();
        }

        #region Code généré par le Concepteur Windows Form
		private void InitializeComponent()
		{
            this.dgFiness = new System.Windows.Forms.DataGridView();
            this.noFiness = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Periode = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DteDernSauv = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnFermeture = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxNoFiness = new System.Windows.Forms.TextBox();
            this.btnRecupSauv = new System.Windows.Forms.Button();
            this.btnSupprimerNoFiness = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.label_NoFiness = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.dgFiness)).BeginInit();
            this.SuspendLayout();
            // 
            // dgFiness
            // 
            this.dgFiness.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgFiness.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.noFiness,
            this.Periode,
            this.DteDernSauv});
            this.dgFiness.Location = new System.Drawing.Point(12, 57);
            this.dgFiness.Name = "dgFiness";
            this.dgFiness.Size = new System.Drawing.Size(662, 161);
            this.dgFiness.TabIndex = 0;
            this.dgFiness.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgFiness_CellClick);
            // 
            // noFiness
            // 
            this.noFiness.DataPropertyName = "Finess";
            this.noFiness.HeaderText = "No Finess";
            this.noFiness.Name = "noFiness";
            this.noFiness.ReadOnly = true;
            this.noFiness.Width = 120;
            // 
            // Periode
            // 
            this.Periode.DataPropertyName = "Periode";
            this.Periode.HeaderText = "Période";
            this.Periode.Name = "Periode";
            this.Periode.ReadOnly = true;
            this.Periode.Width = 120;
            // 
            // DteDernSauv
            // 
            this.DteDernSauv.DataPropertyName = "Date";
            this.DteDernSauv.HeaderText = "Dern. Sauvegarde";
            this.DteDernSauv.Name = "DteDernSauv";
            this.DteDernSauv.ReadOnly = true;
            this.DteDernSauv.Width = 120;
            // 
            // btnFermeture
            // 
            this.btnFermeture.Location = new System.Drawing.Point(599, 230);
            this.btnFermeture.Name = "btnFermeture";
            this.btnFermeture.Size = new System.Drawing.Size(75, 23);
            this.btnFermeture.TabIndex = 19;
            this.btnFermeture.Text = "Fermeture";
            this.btnFermeture.UseVisualStyleBackColor = true;
            this.btnFermeture.Click += new System.EventHandler(this.btnFermeture_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(93, 13);
            this.label1.TabIndex = 20;
            this.label1.Text = "Finess à ajouter :";
            // 
            // textBoxNoFiness
            // 
            this.textBoxNoFiness.Location = new System.Drawing.Point(114, 17);
            this.textBoxNoFiness.MaxLength = 9;
            this.textBoxNoFiness.Name = "textBoxNoFiness";
            this.textBoxNoFiness.Size = new System.Drawing.Size(143, 20);
            this.textBoxNoFiness.TabIndex = 1;
            // 
            // btnRecupSauv
            // 
            this.btnRecupSauv.Location = new System.Drawing.Point(336, 230);
            this.btnRecupSauv.Name = "btnRecupSauv";
            this.btnRecupSauv.Size = new System.Drawing.Size(252, 23);
            this.btnRecupSauv.TabIndex = 21;
            this.btnRecupSauv.Text = "Récupérer une sauvegarde par No FINESS";
            this.btnRecupSauv.UseVisualStyleBackColor = true;
            this.btnRecupSauv.Click += new System.EventHandler(this.btnRecupSauv_Click);
            // 
            // btnSupprimerNoFiness
            // 
            this.btnSupprimerNoFiness.Location = new System.Drawing.Point(270, 16);
            this.btnSupprimerNoFiness.Name = "btnSupprimerNoFiness";
            this.btnSupprimerNoFiness.Size = new System.Drawing.Size(252, 23);
            this.btnSupprimerNoFiness.TabIndex = 22;
            this.btnSupprimerNoFiness.Text = "Sélectionner le No FINESS avant de le supprimer";
            this.btnSupprimerNoFiness.UseVisualStyleBackColor = true;
            this.btnSupprimerNoFiness.Click += new System.EventHandler(this.btnSupprimerNoFiness_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(119, 235);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(124, 13);
            this.label2.TabIndex = 23;
            this.label2.Text = "No FINESS Sélectionné :";
            // 
            // label_NoFiness
            // 
            this.label_NoFiness.AutoSize = true;
            this.label_NoFiness.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_NoFiness.Location = new System.Drawing.Point(253, 235);
            this.label_NoFiness.Name = "label_NoFiness";
            this.label_NoFiness.Size = new System.Drawing.Size(40, 13);
            this.label_NoFiness.TabIndex = 24;
            this.label_NoFiness.Text = "XXXX";
            // 
            // MultiFiness
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(686, 264);
            this.Controls.Add(this.label_NoFiness);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnSupprimerNoFiness);
            this.Controls.Add(this.btnRecupSauv);
            this.Controls.Add(this.textBoxNoFiness);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.dgFiness);
            this.Controls.Add(this.btnFermeture);
            this.Name = "MultiFiness";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Gestions de No finess multiples";
            this.Load += new System.EventHandler(this.GestionNoFinessMulti_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dgFiness)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

        /// <summary>
        /// Clears the designer placeholder text first, so the label stays empty when no backup
        /// exists; the owner's icon is required here.
        /// </summary>
        private void GestionNoFinessMulti_Load(object sender, EventArgs e)
        {
            this.Icon = this.Owner.Icon;
            this.label_NoFiness.Text = string.Empty;
            this.RenseignerDonneesDGFiness();
        }
        #endregion

        /// <summary>
        /// Rebuilds the grid and listeFiness from the backups on disk. Any exception, including a
        /// file name too short for the fixed offsets, is shown as a warning and leaves the grid as
        /// it was.
        /// </summary>
        public void RenseignerDonneesDGFiness()
        {
            ArrayList listeTablePeriodeEtab = new ArrayList();
            string periode = string.Empty;
            string message;
            try
            {
                List<string> listeFil = new List<string>();
                OutilsFiness.RecupSauvegardes(listeFil);
                listeFiness = listeFil;
                if (listeFil.Count > 0)
                {
                    foreach (string nomFichierZip in listeFil)
                    {
                        // Keeps only the file name after the last backslash. For example,
                        // "FFFFFFFFF_PPP_DDDDDDDDDDDDDD.zip" gives Finess = chars 0–8, period =
                        // chars 10–12, date = chars 14–27. The characters at index 9 and 13 are
                        // skipped, so names shorter than 28 characters throw.
                        periode = nomFichierZip.Substring(nomFichierZip.LastIndexOf(@"\") + 1);
                        listeTablePeriodeEtab.Add(new PeriodeEtab(periode.Substring(0, 9),periode.Substring(10, 3),periode.Substring(14, 14)));
                    }
                    // The grid columns bind through their DataPropertyName values Finess, Periode
                    // and Date.
                    this.dgFiness.DataSource = listeTablePeriodeEtab;
                    // Reached only when at least one archive was found, so row 0 exists; it is
                    // selected so the label and the restore button have a row to work on.
                    this.dgFiness.Rows[0].Selected = true;
                    this.label_NoFiness.Text = this.dgFiness.Rows[this.dgFiness.SelectedRows[0].Index].Cells[0].Value.ToString();
                }
            }
            catch (Exception e)
            {
                message = string.Format("Erreur lors de la récupération des finess existant:{0}{1}", Environment.NewLine, e.Message);
                MessageBox.Show(message, Constantes.AppCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void btnFermeture_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void btnSupprimerNoFiness_Click(object sender, EventArgs e)
        {
            string noFiness = string.Empty;
            string message;
            // The delete path continues only when the text box holds something. The number typed
            // is stored in Moteur before any of the checks below run, and the active one comes
            // back when a check refuses it.
            string finessActif = Moteur.ChaineNoFiness;
            // An empty text box stops here with a warning, so Moteur.ChaineNoFiness is untouched
            // on that path.
            if (this.textBoxNoFiness.Text != "" || this.textBoxNoFiness.Text != string.Empty)
            {
                Moteur.ChaineNoFiness = this.textBoxNoFiness.Text;
            }
            else
            {
                message = "Il faut renseigner le champs No FINESS pour supprimer un établissement diffférent de l'établissement par défaut.";
                MessageBox.Show(message, Constantes.AppCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (listeFiness.Count > 0)
            {
                foreach (string nomFichierZip in listeFiness)
                {
                    // Compares the first 9 characters of each archive's file name, the same Finess
                    // slice the grid shows.
                    noFiness = nomFichierZip.Substring(nomFichierZip.LastIndexOf(@"\") + 1).Substring(0, 9);
                    if (noFiness == Moteur.ChaineNoFiness)
                    {
                        Moteur.ChaineNoFiness = finessActif;
                        message = "Il n'est pas possible de supprimer les informations si le no FINESS a une sauvegarde. Supprimer la sauvegarde de ce FINESS avant.";
                        MessageBox.Show(message, Constantes.AppCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                }
            }
            // On failure the active number is restored and nothing is written or deleted.
            if (!Moteur.ControlFINESS())
            {
                Moteur.ChaineNoFiness = finessActif;
                return;
            }

            //Il faut changer les infos du fichier .ini
            IniFile ini = new IniFile(Moteur.FichierIniISatisfaction);
            // The ini is written before the base path is recalculated and before the engine is
            // reinitialised.
            ini.Ecrit(Constantes.IniSection_USERAPPDATAFINESS, Constantes.IniFileData_NOFINESS, Moteur.ChaineNoFiness);

            //Il faut effacer la base du fichier.ini avant de quitter.
            string fichierAppData = paramSQLite.RecalculeCheminBase();
            // File.Delete does not throw when the file is absent, but does throw if its directory
            // is missing; nothing here catches that.
            File.Delete(fichierAppData);

            //Initialisation du moteur
            Init.InitialiserMoteur();
            
            // Moteur.ChaineNoFiness still holds the typed number here, so the message names the
            // establishment that was deleted.
            message = string.Format("l'établissement {0} a été supprimée.", Moteur.ChaineNoFiness);
            MessageBox.Show(message, Constantes.AppCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Restores the base of the Finess in the selected grid row from the first archive whose
        /// file name starts with it. Any failure in the unzip, delete, copy or ini steps lands in
        /// the catch and is reported as a warning.
        /// </summary>
        private void btnRecupSauv_Click(object sender, EventArgs e)
        {
            string noFiness = string.Empty;
            string finessAppData;
            string message;
            QuateviaZipNetLib objZip;
            string sousDossier;
            try
            {
                if (dgFiness.CurrentRow.Index != -1)
                { // No que l'on prend c'est celui mis en focus!
                    // The Finess comes from the first cell of the first selected row, not from the
                    // text box.
                    finessAppData = this.dgFiness.Rows[this.dgFiness.SelectedRows[0].Index].Cells[0].Value.ToString();
                    // The break after a restore means only the first matching archive is used,
                    // even if several share the Finess.
                    foreach (string listeFinessStr in listeFiness)
                    {
                        noFiness = listeFinessStr.Substring(listeFinessStr.LastIndexOf(@"\") + 1);
                        if (noFiness.Substring(0, 9) == finessAppData)
                        {
                            objZip = new QuateviaZipNetLib();
                            // The archive is extracted under Rep.Wks; the base is then expected in
                            // a sub-folder named after the file name's first 13 characters.
                            objZip.OutputFolder = Rep.Wks;
                            objZip.ZipFileName = listeFinessStr;
                            objZip.Unzip();

                            // For "FFFFFFFFF_PPP_…" this is "FFFFFFFFF_PPP": the Finess, the
                            // separator and the period.
                            sousDossier = noFiness.Substring(0, 13);
                            //Le fichier peut déjà exister : it is deleted only when the saved base is there to replace it
                            if (File.Exists(Rep.Wks + @"\" + sousDossier + @"\" + Constantes.DbaseSqlite))
                                File.Delete(Rep.Bd + @"\" + Constantes.DbaseSqlite);
                            //wks : répertoire de travail complet
                            //sousDossier = nom du sous dossier
                            File.Copy(Rep.Wks + @"\" + sousDossier + @"\" + Constantes.DbaseSqlite, Rep.Bd + @"\" + Constantes.DbaseSqlite);

                            //Il faut modifier le dernier No Finess, du fichier .ini pour mettre à jour dans l'appli.
                            Moteur.ChaineNoFiness = finessAppData;
                            // The ini must hold the restored Finess before Init.InitialiserMoteur
                            // runs so the engine picks it up.
                            IniFile ini = new IniFile(Moteur.FichierIniISatisfaction);
                            ini.Ecrit(Constantes.IniSection_USERAPPDATAFINESS, Constantes.IniFileData_NOFINESS, Moteur.ChaineNoFiness);
                            //Relancer l'initialisation de l'environnement
                            Init.InitialiserMoteur();
                            break;
                        }
                    }
                    // After a match and break, noFiness still holds that archive's file name, so
                    // its first 9 characters name the restored Finess.
                    message = string.Format("Le finess {0} a été recharger comme finess actif.", noFiness.Substring(0, 9));
                    MessageBox.Show(message, Constantes.AppCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                // noFiness may still be empty if the error occurred before the loop assigned it,
                // so Substring is only applied when at least 9 characters exist.
                string finessErreur = noFiness.Length >= 9 ? noFiness.Substring(0, 9) : noFiness;
                message = string.Format("Une erreur est survenue lors du chargement des données du {0} comme finess actif. Erreur : {1}.", finessErreur, ex.Message);
                MessageBox.Show(message, Constantes.AppCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void dgFiness_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                // Throws when no row is selected or the cell value is null; the catch turns that
                // into a warning and the label keeps its previous text.
                this.label_NoFiness.Text = this.dgFiness.Rows[this.dgFiness.SelectedRows[0].Index].Cells[0].Value.ToString();
            }
            catch
            {
                string message = "Une erreur est survenue en sélectionnant le finess en cours.";
                MessageBox.Show(message, Constantes.AppCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
