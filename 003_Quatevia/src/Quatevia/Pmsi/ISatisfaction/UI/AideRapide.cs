/*
 * Shows a fixed quick-help dialog. On load it takes the owner's icon and fills two labels with
 * French usage text for the querying, database backup and Finess recovery menus. It also turns the
 * whole text of a link label into a single link whose target is stored in the link itself.
 * Clicking the link hands that stored target to Process.Start, and the OK button closes the form.
 */
namespace Quatevia.Pmsi.ISatisfaction.UI
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Windows.Forms;
	using Quatevia.Pmsi.Commun.Ini;
	using Quatevia.Pmsi.ISatisfaction.Metier;
	using Quatevia.Pmsi.Commun;


	public class AideRapide : System.Windows.Forms.Form
	{
        #region Code généré par le Concepteur Windows Form
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lblMessage1;
        private System.Windows.Forms.Label lblMessage;
		private System.Windows.Forms.Button btnFermer;
		private System.Windows.Forms.LinkLabel LinkLabel1;
		#endregion
        #region Designer

        public AideRapide()
        {
            InitializeComponent();
        }
		/// <summary>
		/// Components are disposed only on an explicit Dispose call (disposing true), not from the
		/// finalizer path, and only if the designer created a container.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing && components!=null)
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
        #endregion

        #region Code généré par le Concepteur Windows Form
        private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AideRapide));
			this.lblMessage = new System.Windows.Forms.Label();
			this.btnFermer = new System.Windows.Forms.Button();
			this.LinkLabel1 = new System.Windows.Forms.LinkLabel();
			this.lblMessage1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblMessage
			// 
			this.lblMessage.AutoSize = true;
			this.lblMessage.Location = new System.Drawing.Point(7, 11);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(42, 13);
			this.lblMessage.TabIndex = 0;
			this.lblMessage.Text = "Version";
			// 
			// btnFermer
			// 
			this.btnFermer.Location = new System.Drawing.Point(591, 260);
			this.btnFermer.Name = "btnFermer";
			this.btnFermer.Size = new System.Drawing.Size(96, 23);
			this.btnFermer.TabIndex = 1;
			this.btnFermer.Text = "OK";
			this.btnFermer.UseVisualStyleBackColor = true;
			this.btnFermer.Click += new System.EventHandler(this.btnFermer_Click);
			// 
			// LinkLabel1
			// 
			this.LinkLabel1.AutoSize = true;
			this.LinkLabel1.Location = new System.Drawing.Point(5, 39);
			this.LinkLabel1.Name = "LinkLabel1";
			this.LinkLabel1.Size = new System.Drawing.Size(66, 13);
			this.LinkLabel1.TabIndex = 2;
			this.LinkLabel1.TabStop = true;
			this.LinkLabel1.Text = "linkLabel1";
			this.LinkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabel1_LinkClicked);
			// 
			// lblMessage1
			// 
			this.lblMessage1.AutoSize = true;
			this.lblMessage1.Location = new System.Drawing.Point(7, 68);
			this.lblMessage1.Name = "lblMessage1";
			this.lblMessage1.Size = new System.Drawing.Size(42, 13);
			this.lblMessage1.TabIndex = 3;
			this.lblMessage1.Text = "Version";
			// 
			// AideRapide
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(696, 291);
			this.Controls.Add(this.lblMessage1);
			this.Controls.Add(this.LinkLabel1);
			this.Controls.Add(this.btnFermer);
			this.Controls.Add(this.lblMessage);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximumSize = new System.Drawing.Size(804, 391);
			this.MinimumSize = new System.Drawing.Size(704, 291);
			this.Name = "AideRapide";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Aide Rapide";
			this.Load += new System.EventHandler(this.AideRapide_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Reads this.Owner.Icon, so the dialog must be shown with an owner or the handler throws
		/// before any text is set.
		/// </summary>
		private void AideRapide_Load(object sender, System.EventArgs e)
		{
			string Message = string.Empty;
			string Message1 = string.Empty;

			this.Icon = this.Owner.Icon;
            Message = "Il est possible de gérer plusieurs Finess sur la même installation du logiciel.";
            Message = Message + Environment.NewLine + "Afin de mettre à jour l'ensemble des données de l'hôpital dont le finess correspond au par défaut.";
            // The two trailing line breaks leave a blank gap under this label's text.
            Message = Message + Environment.NewLine + Environment.NewLine;

            Message1 = "MENU INTERROGATION DES DONNEES";
            Message1 = Message1 + Environment.NewLine + "Recherche du résultat en cliquant sur l'onglet Clinique, puis 'croix' de recherche clinique (Recherche du résultat en cliquant sur l'outil loupe en haut de la grille correspondant à la spécialité trouvée)1.	- MENU INTERROGATION DES DONNEES";
            Message1 = Message1 + Environment.NewLine + "En cas de doute, cliquer soit sur le code QUATEVIA ou sur le libellé d'un résultat pour obtenir les résultats correspondant à l'UF sélectionnée.";
            Message1 = Message1 + Environment.NewLine + "Les résultats s'affichent dans la grille correspondante.";
            Message1 = Message1 + Environment.NewLine + Environment.NewLine;

            Message1 = Message1 + "MENU GESTION DE LA BASE";
            Message1 = Message1 + Environment.NewLine + "Donner un nom de fichier à sauvegarder, sélectionner le répertoire de sauvegarde ou cliquer sur le bouton 'Parcourir' en spécifiant le répertoire de sauvegarde";
            Message1 = Message1 + Environment.NewLine + "Cliquer sur le bouton 'Sauvegarde'";
            Message1 = Message1 + Environment.NewLine + Environment.NewLine;

            Message1 = Message1 + "MENU RECUPERER UNE FINESS";
            Message1 = Message1 + Environment.NewLine + "Cliquer sur l'icône 'STOCK BD' puis double clique sur la ligne de sauvergarde de finess";
            Message1 = Message1 + Environment.NewLine + Environment.NewLine;

            Message1 = Message1 + "Cliquer sur le bouton 'OK' pour fermer cette fenêtre.";

			this.lblMessage.Text = Message;
			  // The leading line break pushes the visible link text one line below the label's top
			  // edge.
			  this.LinkLabel1.Text = Environment.NewLine + "Cliquer ici pour une description plus complète du logiciel.";
			  // Links.Add(0, Text.Length, target) makes every character, the leading line break
			  // included, part of one link, and stores the target as LinkData for the click
			  // handler.
			  this.LinkLabel1.Links.Add(0,this.LinkLabel1.Text.Length,@"http://donnees-publiees.example/content/view/49/86/");

			  this.lblMessage1.Text = Environment.NewLine + Message1;
		}

		private void btnFermer_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		  private void LinkLabel1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			  // The target is read back from the clicked link's LinkData and opened through the
			  // shell with Process.Start.
			  Process.Start(e.Link.LinkData.ToString());
	  }
	}
}
