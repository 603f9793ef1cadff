/*
 * Main window for loading a patient file, picking which imported patients to send, and exporting
 * them. Most state is shared through the static Moteur class (FINESS number, file paths, counters,
 * flags) and through the ini file, so the other dialogs opened from the menus can change what this
 * form shows. Load initialises the engine and may reset the base first. Import then asks Moteur to
 * load the file, and the grid is filled from a SQLite query. Ticks in the grid's checkbox column
 * are kept in a dictionary keyed by the hidden Num cell, and Save or Export writes them into
 * pt_trans.transmit before Moteur generates the export.
 */
namespace Quatevia.Pmsi.ISatisfaction.UI
{
    using Quatevia.Pmsi.Commun;
    using Quatevia.Pmsi.Commun.Ini;
    using Quatevia.Pmsi.ISatisfaction.Donnees;
    using Quatevia.Pmsi.ISatisfaction.Metier;
    using Quatevia.Pmsi.ISatisfaction.UI.Fenetres;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Data.SQLite;
    using System.Diagnostics;
    using System.Drawing;
    using System.Reflection;
    using System.Windows.Forms;

    public class frmIsatisf : Form
    {
        private IContainer components;
        private GroupBox gbFicPatEtab;
        private TextBox tbFicPatEtab;
        private TextBox IDfiness;
        private Label label1;
        private MenuStrip MainMenu1;
        private ToolStripMenuItem menuItem1;
        private ToolStripMenuItem menuFichierQuitter;
        private ToolStripMenuItem menuDOutilsOrigines;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem mnuGuideUtilisateur;
        private Label lblInfos;
        private GroupBox gbFicDest;
        private Button btnOuvrirDossier;
        private TextBox tbDossier;
        private ToolStripMenuItem menuAccueilParamFTP;
        private ToolStripMenuItem menuGestionMdp;
        private Button btnQuitter;
        private Button btnSauvegarder;
        private Button button1;
        private ToolStripMenuItem mnuAuteurDeveloppeur;
        private Button btnImporter;
        private Button btnExporter;
        private ToolStripMenuItem menuJournaux;
        private DataGridView grdNumFiness;
        private Label lblCritSelect;
        private DataGridViewTextBoxColumn Num;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn5;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn6;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn7;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn8;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn9;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn10;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn11;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn12;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn13;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn14;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn15;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn16;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn17;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn18;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn19;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn20;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn21;
        private Label lblPeriodesEnCours;
        private Label lblPeriodesEnCours1;
        private Label lblPeriodesEnCours2;
        private Label lblPeriodesEnCours3;
        private ToolStripMenuItem menuFichierJournal;
        private ToolStripMenuItem menuFichierErreurs;
        private ToolStripMenuItem menuBientotcomptes;
        private ToolStripMenuItem menuConsultExportes;
        private ToolStripMenuItem menuParamPeriodes;
        private ToolStripMenuItem mnuPassRapide;
        private ToolStripMenuItem mnuInfosSysteme;
        private Button button2;
        private ToolStripMenuItem rubriqueToolStripMenuItem;
        private ToolStripMenuItem menuStripMultiFiness;
        /// <summary>
        /// Ini reader/writer built once in the constructor from the path Moteur held at that
        /// moment; Load and Import open their own instances on the same path instead.
        /// </summary>
        private IniFile gestIni;
        /// <summary>
        /// Adapter recreated on every grid fill and bound to that fill's connection, which is
        /// closed again once the fill ends.
        /// </summary>
        public SQLiteDataAdapter daPatients;
        /// <summary>
        /// Reused across fills; Reset() before each Fill keeps Tables[0] equal to the latest query
        /// result.
        /// </summary>
        public DataSet dsPatients;
        public DataTable dtPatients;
        /// <summary>
        /// Tick state of the checkbox column, keyed by the integer in each row's hidden Num cell.
        /// It stays null until a grid fill gets past the zero-import check, and each refill
        /// replaces it, dropping earlier ticks. Rows never ticked or unticked have no entry.
        /// </summary>
        private Dictionary<int, bool> DictCocheCasesGrdNumFiness;
        /// <summary>
        /// True once the checkbox column has been inserted at index 0, so later fills reuse it
        /// instead of adding another.
        /// </summary>
        private bool boolChkColGrd;

        /// <summary>
        /// The ini object and the empty data containers are created before InitializeComponent, so
        /// they already exist when Load and the other handlers first use them.
        /// </summary>
        public frmIsatisf()
        {
            gestIni = new IniFile(Moteur.FichierIniISatisfaction);
            dsPatients = new DataSet();
            dtPatients = new DataTable();
            InitializeComponent();
        }

        /// <summary>
        /// Frees the designer's component container along with the form when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if ((disposing && (components != null)))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and wires every handler used below. The grid's text columns bind by
        /// DataPropertyName to query column names. Column "Num" is hidden and supplies the key that
        /// the checkbox handlers look up by name, so renaming it breaks them.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmIsatisf));
            this.gbFicPatEtab = new GroupBox();
            this.button2 = new Button();
            this.button1 = new Button();
            this.btnImporter = new Button();
            this.tbFicPatEtab = new TextBox();
            this.IDfiness = new TextBox();
            this.label1 = new Label();
            this.MainMenu1 = new MenuStrip();
            this.menuItem1 = new ToolStripMenuItem();
            this.menuFichierQuitter = new ToolStripMenuItem();
            this.menuJournaux = new ToolStripMenuItem();
            this.menuFichierJournal = new ToolStripMenuItem();
            this.menuFichierErreurs = new ToolStripMenuItem();
            this.menuBientotcomptes = new ToolStripMenuItem();
            this.menuConsultExportes = new ToolStripMenuItem();
            this.rubriqueToolStripMenuItem = new ToolStripMenuItem();
            this.menuStripMultiFiness = new ToolStripMenuItem();
            this.menuAccueilParamFTP = new ToolStripMenuItem();
            this.menuGestionMdp = new ToolStripMenuItem();
            this.menuParamPeriodes = new ToolStripMenuItem();
            this.menuDOutilsOrigines = new ToolStripMenuItem();
            this.toolStripMenuItem1 = new ToolStripSeparator();
            this.mnuPassRapide = new ToolStripMenuItem();
            this.mnuGuideUtilisateur = new ToolStripMenuItem();
            this.mnuAuteurDeveloppeur = new ToolStripMenuItem();
            this.mnuInfosSysteme = new ToolStripMenuItem();
            this.lblInfos = new Label();
            this.gbFicDest = new GroupBox();
            this.btnOuvrirDossier = new Button();
            this.btnExporter = new Button();
            this.tbDossier = new TextBox();
            this.btnSauvegarder = new Button();
            this.btnQuitter = new Button();
            this.grdNumFiness = new DataGridView();
            this.Num = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn4 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn5 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn6 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn7 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn8 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn9 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn10 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn11 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn12 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn13 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn14 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn15 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn16 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn17 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn18 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn19 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn20 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn21 = new DataGridViewTextBoxColumn();
            this.lblCritSelect = new Label();
            this.lblPeriodesEnCours = new Label();
            this.lblPeriodesEnCours1 = new Label();
            this.lblPeriodesEnCours2 = new Label();
            this.lblPeriodesEnCours3 = new Label();
            this.gbFicPatEtab.SuspendLayout();
            this.MainMenu1.SuspendLayout();
            this.gbFicDest.SuspendLayout();
            ((ISupportInitialize)this.grdNumFiness).BeginInit();
            base.SuspendLayout();
            this.gbFicPatEtab.Controls.Add(this.button2);
            this.gbFicPatEtab.Controls.Add(this.button1);
            this.gbFicPatEtab.Controls.Add(this.btnImporter);
            this.gbFicPatEtab.Controls.Add(this.tbFicPatEtab);
            this.gbFicPatEtab.Location = new Point(19, 94);
            this.gbFicPatEtab.Name = "gbFicPatEtab";
            this.gbFicPatEtab.Size = new Size(619, 88);
            this.gbFicPatEtab.TabIndex = 13;
            this.gbFicPatEtab.TabStop = false;
            this.gbFicPatEtab.Text = "Chargement des patients";
            this.button2.FlatStyle = FlatStyle.Flat;
            this.button2.ImageAlign = ContentAlignment.MiddleLeft;
            this.button2.Location = new Point(14, 56);
            this.button2.Name = "button2";
            this.button2.Size = new Size(273, 23);
            this.button2.TabIndex = 33;
            this.button2.Text = "Export Qualipass";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new EventHandler(this.button2_Click);
            this.button1.FlatStyle = FlatStyle.Flat;
            this.button1.Image = (Image)resources.GetObject("button1.Image");
            this.button1.Location = new Point(578, 22);
            this.button1.Name = "button1";
            this.button1.Size = new Size(29, 29);
            this.button1.TabIndex = 15;
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.btnOuvrirFichierClick);
            this.btnImporter.FlatStyle = FlatStyle.Flat;
            this.btnImporter.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnImporter.Location = new Point(291, 56);
            this.btnImporter.Name = "btnImporter";
            this.btnImporter.Size = new Size(273, 23);
            this.btnImporter.TabIndex = 32;
            this.btnImporter.Text = "Importer le fichier patients";
            this.btnImporter.UseVisualStyleBackColor = true;
            this.btnImporter.Click += new EventHandler(this.btnImporterClick);
            this.tbFicPatEtab.BorderStyle = BorderStyle.FixedSingle;
            this.tbFicPatEtab.Location = new Point(14, 27);
            this.tbFicPatEtab.Name = "tbFicPatEtab";
            this.tbFicPatEtab.Size = new Size(550, 20);
            this.tbFicPatEtab.TabIndex = 13;
            this.IDfiness.BorderStyle = BorderStyle.FixedSingle;
            this.IDfiness.Location = new Point(19, 49);
            this.IDfiness.MaxLength = 9;
            this.IDfiness.Name = "IDfiness";
            this.IDfiness.Size = new Size(93, 20);
            this.IDfiness.TabIndex = 0;
            this.IDfiness.TextChanged += new EventHandler(this.IDfiness_TextChanged);
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.label1.Location = new Point(16, 30);
            this.label1.Name = "label1";
            this.label1.Size = new Size(50, 15);
            this.label1.TabIndex = 0;
            this.label1.Text = "FINESS";
            this.MainMenu1.Items.AddRange(new ToolStripItem[] { this.menuItem1, this.menuJournaux, this.menuBientotcomptes, this.rubriqueToolStripMenuItem, this.menuAccueilParamFTP, this.menuDOutilsOrigines });
            this.MainMenu1.Location = new Point(0, 0);
            this.MainMenu1.Name = "MainMenu1";
            this.MainMenu1.Size = new Size(651, 24);
            this.MainMenu1.TabIndex = 16;
            this.MainMenu1.Text = "mainMenu1";
            this.menuItem1.DropDownItems.AddRange(new ToolStripItem[] { this.menuFichierQuitter });
            this.menuItem1.Name = "menuItem1";
            this.menuItem1.Size = new Size(50, 20);
            this.menuItem1.Text = "&Menu";
            this.menuFichierQuitter.Name = "menuFichierQuitter";
            this.menuFichierQuitter.Size = new Size(119, 22);
            this.menuFichierQuitter.Text = "Fermer";
            this.menuFichierQuitter.Click += new EventHandler(this.menuFichierQuitter_Click);
            this.menuJournaux.DropDownItems.AddRange(new ToolStripItem[] { this.menuFichierJournal, this.menuFichierErreurs });
            this.menuJournaux.Name = "menuJournaux";
            this.menuJournaux.Size = new Size(51, 20);
            this.menuJournaux.Text = "Journaux";
            this.menuFichierJournal.Name = "menuFichierJournal";
            this.menuFichierJournal.Size = new Size(276, 22);
            this.menuFichierJournal.Text = "Consulter le journal";
            this.menuFichierJournal.Click += new EventHandler(this.menuFJournauxAfficherClick);
            this.menuFichierErreurs.Name = "menuFichierErreurs";
            this.menuFichierErreurs.Size = new Size(276, 22);
            this.menuFichierErreurs.Text = "Consulter les erreurs";
            this.menuFichierErreurs.Click += new EventHandler(this.menuFichierErreurs_Click);
            this.menuBientotcomptes.DropDownItems.AddRange(new ToolStripItem[] { this.menuConsultExportes });
            this.menuBientotcomptes.Name = "menuBientotcomptes";
            this.menuBientotcomptes.Size = new Size(51, 20);
            this.menuBientotcomptes.Text = "Patients";
            this.menuConsultExportes.Name = "menuConsultExportes";
            this.menuConsultExportes.Size = new Size(193, 22);
            this.menuConsultExportes.Text = "Patients exportés";
            this.menuConsultExportes.Click += new EventHandler(this.menuConsultExportes_Click);
            this.rubriqueToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.menuStripMultiFiness });
            this.rubriqueToolStripMenuItem.Name = "rubriqueToolStripMenuItem";
            this.rubriqueToolStripMenuItem.Size = new Size(75, 20);
            this.rubriqueToolStripMenuItem.Text = "Rubrique";
            this.menuStripMultiFiness.Name = "menuStripMultiFiness";
            this.menuStripMultiFiness.Size = new Size(174, 22);
            this.menuStripMultiFiness.Text = "Activer le multi-FINESS";
            this.menuStripMultiFiness.Click += new EventHandler(this.menuStripMultiFiness_Click);
            this.menuAccueilParamFTP.DropDownItems.AddRange(new ToolStripItem[] { this.menuGestionMdp, this.menuParamPeriodes });
            this.menuAccueilParamFTP.Name = "menuAccueilParamFTP";
            this.menuAccueilParamFTP.Size = new Size(81, 20);
            this.menuAccueilParamFTP.Text = "Paramètrage FTP";
            this.menuGestionMdp.ImageTransparentColor = Color.Magenta;
            this.menuGestionMdp.Name = "menuGestionMdp";
            this.menuGestionMdp.Size = new Size(177, 22);
            this.menuGestionMdp.Text = "Mot de passe";
            this.menuGestionMdp.Click += new EventHandler(this.menuGestionMdp_Click);
            this.menuParamPeriodes.Name = "menuParamPeriodes";
            this.menuParamPeriodes.Size = new Size(177, 22);
            this.menuParamPeriodes.Text = "Périodes";
            this.menuParamPeriodes.Click += new EventHandler(this.btnParamPeriodesClick);
            this.menuDOutilsOrigines.DropDownItems.AddRange(new ToolStripItem[] { this.toolStripMenuItem1, this.mnuPassRapide, this.mnuGuideUtilisateur, this.mnuAuteurDeveloppeur, this.mnuInfosSysteme });
            this.menuDOutilsOrigines.Name = "menuDOutilsOrigines";
            this.menuDOutilsOrigines.Size = new Size(24, 20);
            this.menuDOutilsOrigines.Text = "Aides";
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new Size(151, 6);
            this.mnuPassRapide.Name = "mnuPassRapide";
            this.mnuPassRapide.Size = new Size(154, 22);
            this.mnuPassRapide.Text = "&Passage rapide";
            this.mnuPassRapide.Click += new EventHandler(this.mnuPassRapide_Click);
            this.mnuGuideUtilisateur.Name = "mnuGuideUtilisateur";
            this.mnuGuideUtilisateur.Size = new Size(154, 22);
            this.mnuGuideUtilisateur.Text = "Guide de l'utilisateur";
            this.mnuGuideUtilisateur.Click += new EventHandler(this.mnuGuideUtilisateur_Click);
            this.mnuAuteurDeveloppeur.Name = "mnuAuteurDeveloppeur";
            this.mnuAuteurDeveloppeur.Size = new Size(154, 22);
            this.mnuAuteurDeveloppeur.Text = "A Propos de...";
            this.mnuAuteurDeveloppeur.Click += new EventHandler(this.mnuAuteurDeveloppeur_Click);
            this.mnuInfosSysteme.Name = "mnuInfosSysteme";
            this.mnuInfosSysteme.Size = new Size(154, 22);
            this.mnuInfosSysteme.Text = "Système";
            this.mnuInfosSysteme.Click += new EventHandler(this.mnuInfosSysteme_Click);
            this.lblInfos.AutoSize = true;
            this.lblInfos.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblInfos.Location = new Point(132, 30);
            this.lblInfos.Name = "lblInfos";
            this.lblInfos.Size = new Size(129, 16);
            this.lblInfos.TabIndex = 18;
            this.lblInfos.Text = "lblInfos";
            this.gbFicDest.Controls.Add(this.btnOuvrirDossier);
            this.gbFicDest.Controls.Add(this.btnExporter);
            this.gbFicDest.Controls.Add(this.tbDossier);
            this.gbFicDest.Location = new Point(19, 190);
            this.gbFicDest.Name = "gbFicDest";
            this.gbFicDest.Size = new Size(620, 94);
            this.gbFicDest.TabIndex = 24;
            this.gbFicDest.TabStop = false;
            this.gbFicDest.Text = "Chemin vers le fichier transmis";
            this.btnOuvrirDossier.Anchor = AnchorStyles.Right;
            this.btnOuvrirDossier.FlatStyle = FlatStyle.Flat;
            this.btnOuvrirDossier.Image = (Image)resources.GetObject("btnOuvrirDossier.Image");
            this.btnOuvrirDossier.Location = new Point(578, 22);
            this.btnOuvrirDossier.Name = "btnOuvrirDossier";
            this.btnOuvrirDossier.Size = new Size(29, 29);
            this.btnOuvrirDossier.TabIndex = 14;
            this.btnOuvrirDossier.UseVisualStyleBackColor = true;
            this.btnOuvrirDossier.Click += new EventHandler(this.btnOuvrirDossier_Click);
            this.btnExporter.FlatStyle = FlatStyle.Flat;
            this.btnExporter.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnExporter.Location = new Point(291, 58);
            this.btnExporter.Name = "btnExporter";
            this.btnExporter.Size = new Size(271, 23);
            this.btnExporter.TabIndex = 31;
            this.btnExporter.Text = "Exporter";
            this.btnExporter.UseVisualStyleBackColor = true;
            this.btnExporter.Click += new EventHandler(this.btnExporter_Click);
            this.tbDossier.BorderStyle = BorderStyle.FixedSingle;
            this.tbDossier.Location = new Point(10, 28);
            this.tbDossier.Name = "tbDossier";
            this.tbDossier.Size = new Size(552, 20);
            this.tbDossier.TabIndex = 13;
            this.btnSauvegarder.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnSauvegarder.FlatStyle = FlatStyle.Flat;
            this.btnSauvegarder.ForeColor = Color.Red;
            this.btnSauvegarder.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnSauvegarder.Location = new Point(402, 584);
            this.btnSauvegarder.Name = "btnSauvegarder";
            this.btnSauvegarder.Size = new Size(236, 23);
            this.btnSauvegarder.TabIndex = 26;
            this.btnSauvegarder.Text = "Enregistrer la sélection";
            this.btnSauvegarder.UseVisualStyleBackColor = true;
            this.btnSauvegarder.Click += new EventHandler(this.btnSauvegarder_Click);
            this.btnQuitter.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnQuitter.FlatStyle = FlatStyle.Flat;
            this.btnQuitter.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnQuitter.Location = new Point(402, 616);
            this.btnQuitter.Name = "btnQuitter";
            this.btnQuitter.Size = new Size(236, 23);
            this.btnQuitter.TabIndex = 25;
            this.btnQuitter.Text = "Fermer";
            this.btnQuitter.UseVisualStyleBackColor = true;
            this.btnQuitter.Click += new EventHandler(this.menuFichierQuitter_Click);
            this.grdNumFiness.AllowUserToAddRows = false;
            this.grdNumFiness.AllowUserToDeleteRows = false;
            this.grdNumFiness.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.grdNumFiness.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;
            this.grdNumFiness.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.grdNumFiness.Columns.AddRange(new DataGridViewColumn[] { this.Num, this.dataGridViewTextBoxColumn1, this.dataGridViewTextBoxColumn2, this.dataGridViewTextBoxColumn4, this.dataGridViewTextBoxColumn5, this.dataGridViewTextBoxColumn6, this.dataGridViewTextBoxColumn7, this.dataGridViewTextBoxColumn8, this.dataGridViewTextBoxColumn9, this.dataGridViewTextBoxColumn10, this.dataGridViewTextBoxColumn11, this.dataGridViewTextBoxColumn12, this.dataGridViewTextBoxColumn13, this.dataGridViewTextBoxColumn14, this.dataGridViewTextBoxColumn15, this.dataGridViewTextBoxColumn16, this.dataGridViewTextBoxColumn17, this.dataGridViewTextBoxColumn18, this.dataGridViewTextBoxColumn19, this.dataGridViewTextBoxColumn20, this.dataGridViewTextBoxColumn21 });
            this.grdNumFiness.Location = new Point(19, 296);
            this.grdNumFiness.Name = "grdNumFiness";
            this.grdNumFiness.RowHeadersWidth = 40;
            this.grdNumFiness.Size = new Size(620, 273);
            this.grdNumFiness.TabIndex = 27;
            this.grdNumFiness.CellValueChanged += new DataGridViewCellEventHandler(this.grdNumFiness_CellValueChanged);
            this.grdNumFiness.CellValueNeeded += new DataGridViewCellValueEventHandler(this.grdNumFiness_CellValueNeeded);
            this.grdNumFiness.CellValuePushed += new DataGridViewCellValueEventHandler(this.grdNumFiness_CellValuePushed);
            this.grdNumFiness.CellContentClick += new DataGridViewCellEventHandler(this.grdNumFiness_CellContentClick);
            this.Num.DataPropertyName = "epphId";
            this.Num.HeaderText = "Motif sortie";
            this.Num.Name = "Num";
            this.Num.Visible = false;
            this.Num.Width = 74;
            this.dataGridViewTextBoxColumn1.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            this.dataGridViewTextBoxColumn1.DataPropertyName = "no";
            this.dataGridViewTextBoxColumn1.FillWeight = 40f;
            this.dataGridViewTextBoxColumn1.HeaderText = "N°";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.Width = 62;
            this.dataGridViewTextBoxColumn2.DataPropertyName = "nom";
            this.dataGridViewTextBoxColumn2.HeaderText = "Nom";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.Width = 82;
            this.dataGridViewTextBoxColumn4.DataPropertyName = "prenom";
            this.dataGridViewTextBoxColumn4.HeaderText = "Prénom";
            this.dataGridViewTextBoxColumn4.Name = "dataGridViewTextBoxColumn4";
            this.dataGridViewTextBoxColumn4.Width = 95;
            this.dataGridViewTextBoxColumn5.DataPropertyName = "dateNaissance";
            this.dataGridViewTextBoxColumn5.HeaderText = "Naissance";
            this.dataGridViewTextBoxColumn5.Name = "dataGridViewTextBoxColumn5";
            this.dataGridViewTextBoxColumn5.Width = 94;
            this.dataGridViewTextBoxColumn6.DataPropertyName = "modeEntree";
            this.dataGridViewTextBoxColumn6.HeaderText = "M.entrée";
            this.dataGridViewTextBoxColumn6.Name = "dataGridViewTextBoxColumn6";
            this.dataGridViewTextBoxColumn6.Width = 63;
            this.dataGridViewTextBoxColumn7.DataPropertyName = "dateEntree";
            this.dataGridViewTextBoxColumn7.HeaderText = "D.entrée";
            this.dataGridViewTextBoxColumn7.Name = "dataGridViewTextBoxColumn7";
            this.dataGridViewTextBoxColumn7.Width = 99;
            this.dataGridViewTextBoxColumn8.DataPropertyName = "modeSortie";
            this.dataGridViewTextBoxColumn8.HeaderText = "M.sortie";
            this.dataGridViewTextBoxColumn8.Name = "dataGridViewTextBoxColumn8";
            this.dataGridViewTextBoxColumn8.Width = 81;
            this.dataGridViewTextBoxColumn9.DataPropertyName = "dateSortie";
            this.dataGridViewTextBoxColumn9.HeaderText = "D.sortie";
            this.dataGridViewTextBoxColumn9.Name = "dataGridViewTextBoxColumn9";
            this.dataGridViewTextBoxColumn9.Width = 77;
            this.dataGridViewTextBoxColumn10.DataPropertyName = "UF_Presence";
            this.dataGridViewTextBoxColumn10.HeaderText = "UF_Presence";
            this.dataGridViewTextBoxColumn10.Name = "dataGridViewTextBoxColumn10";
            this.dataGridViewTextBoxColumn10.Width = 82;
            this.dataGridViewTextBoxColumn11.DataPropertyName = "idEpisode";
            this.dataGridViewTextBoxColumn11.HeaderText = "ID EPISODE";
            this.dataGridViewTextBoxColumn11.Name = "dataGridViewTextBoxColumn11";
            this.dataGridViewTextBoxColumn11.Width = 80;
            this.dataGridViewTextBoxColumn12.DataPropertyName = "UF_Accouchement";
            this.dataGridViewTextBoxColumn12.HeaderText = "UF_Accou";
            this.dataGridViewTextBoxColumn12.Name = "dataGridViewTextBoxColumn12";
            this.dataGridViewTextBoxColumn12.Width = 56;
            this.dataGridViewTextBoxColumn13.DataPropertyName = "periode";
            this.dataGridViewTextBoxColumn13.HeaderText = "periode";
            this.dataGridViewTextBoxColumn13.Name = "dataGridViewTextBoxColumn13";
            this.dataGridViewTextBoxColumn13.Width = 129;
            this.dataGridViewTextBoxColumn14.DataPropertyName = "genre";
            this.dataGridViewTextBoxColumn14.HeaderText = "genre";
            this.dataGridViewTextBoxColumn14.Name = "dataGridViewTextBoxColumn14";
            this.dataGridViewTextBoxColumn14.Width = 151;
            this.dataGridViewTextBoxColumn15.DataPropertyName = "cmu";
            this.dataGridViewTextBoxColumn15.HeaderText = "cmu";
            this.dataGridViewTextBoxColumn15.Name = "dataGridViewTextBoxColumn15";
            this.dataGridViewTextBoxColumn15.Width = 117;
            this.dataGridViewTextBoxColumn16.DataPropertyName = "ghm";
            this.dataGridViewTextBoxColumn16.HeaderText = "ghm";
            this.dataGridViewTextBoxColumn16.Name = "dataGridViewTextBoxColumn16";
            this.dataGridViewTextBoxColumn16.Width = 72;
            this.dataGridViewTextBoxColumn17.DataPropertyName = "jourDep";
            this.dataGridViewTextBoxColumn17.HeaderText = "jourDep";
            this.dataGridViewTextBoxColumn17.Name = "dataGridViewTextBoxColumn17";
            this.dataGridViewTextBoxColumn17.Width = 75;
            this.dataGridViewTextBoxColumn18.DataPropertyName = "pour";
            this.dataGridViewTextBoxColumn18.HeaderText = "pour";
            this.dataGridViewTextBoxColumn18.Name = "dataGridViewTextBoxColumn18";
            this.dataGridViewTextBoxColumn18.Width = 73;
            this.dataGridViewTextBoxColumn19.DataPropertyName = "jourHosp";
            this.dataGridViewTextBoxColumn19.HeaderText = "jourHosp";
            this.dataGridViewTextBoxColumn19.Name = "dataGridViewTextBoxColumn19";
            this.dataGridViewTextBoxColumn19.Width = 73;
            this.dataGridViewTextBoxColumn20.DataPropertyName = "hospitalisePp";
            this.dataGridViewTextBoxColumn20.HeaderText = "hospitalisePp";
            this.dataGridViewTextBoxColumn20.Name = "dataGridViewTextBoxColumn20";
            this.dataGridViewTextBoxColumn20.Width = 81;
            this.dataGridViewTextBoxColumn21.DataPropertyName = "nbGrossesses";
            this.dataGridViewTextBoxColumn21.HeaderText = "nbGrossesses";
            this.dataGridViewTextBoxColumn21.Name = "dataGridViewTextBoxColumn21";
            this.dataGridViewTextBoxColumn21.Width = 51;
            this.lblCritSelect.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.lblCritSelect.AutoSize = true;
            this.lblCritSelect.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.lblCritSelect.ForeColor = SystemColors.Desktop;
            this.lblCritSelect.Location = new Point(17, 585);
            this.lblCritSelect.Name = "lblCritSelect";
            this.lblCritSelect.Size = new Size(54, 13);
            this.lblCritSelect.TabIndex = 30;
            this.lblCritSelect.Text = ".";
            this.lblPeriodesEnCours.AutoSize = true;
            this.lblPeriodesEnCours.Location = new Point(356, 30);
            this.lblPeriodesEnCours.Name = "lblPeriodesEnCours";
            this.lblPeriodesEnCours.Size = new Size(71, 13);
            this.lblPeriodesEnCours.TabIndex = 31;
            this.lblPeriodesEnCours.Text = "Période1;";
            this.lblPeriodesEnCours1.AutoSize = true;
            this.lblPeriodesEnCours1.Location = new Point(356, 43);
            this.lblPeriodesEnCours1.Name = "lblPeriodesEnCours1";
            this.lblPeriodesEnCours1.Size = new Size(71, 13);
            this.lblPeriodesEnCours1.TabIndex = 32;
            this.lblPeriodesEnCours1.Text = "Période2;";
            this.lblPeriodesEnCours2.AutoSize = true;
            this.lblPeriodesEnCours2.Location = new Point(356, 56);
            this.lblPeriodesEnCours2.Name = "lblPeriodesEnCours2";
            this.lblPeriodesEnCours2.Size = new Size(71, 13);
            this.lblPeriodesEnCours2.TabIndex = 33;
            this.lblPeriodesEnCours2.Text = "Période3;";
            this.lblPeriodesEnCours3.AutoSize = true;
            this.lblPeriodesEnCours3.Location = new Point(356, 69);
            this.lblPeriodesEnCours3.Name = "lblPeriodesEnCours3";
            this.lblPeriodesEnCours3.Size = new Size(71, 13);
            this.lblPeriodesEnCours3.TabIndex = 34;
            this.lblPeriodesEnCours3.Text = "Période4;";
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.BackColor = Color.Gainsboro;
            base.ClientSize = new Size(651, 644);
            base.Controls.Add(this.lblPeriodesEnCours3);
            base.Controls.Add(this.lblPeriodesEnCours2);
            base.Controls.Add(this.lblPeriodesEnCours1);
            base.Controls.Add(this.lblPeriodesEnCours);
            base.Controls.Add(this.lblCritSelect);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.IDfiness);
            base.Controls.Add(this.grdNumFiness);
            base.Controls.Add(this.btnSauvegarder);
            base.Controls.Add(this.btnQuitter);
            base.Controls.Add(this.gbFicDest);
            base.Controls.Add(this.lblInfos);
            base.Controls.Add(this.gbFicPatEtab);
            base.Controls.Add(this.MainMenu1);
            base.Icon = (Icon)resources.GetObject("$this.Icon");
            base.MainMenuStrip = this.MainMenu1;
            base.Name = "frmIsatisf";
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "XXX";
            base.Load += new EventHandler(this.frmMenuAccueil_Load);
            base.Activated += new EventHandler(this.frmIsatisf_Activated);
            this.gbFicPatEtab.ResumeLayout(false);
            this.gbFicPatEtab.PerformLayout();
            this.MainMenu1.ResumeLayout(false);
            this.MainMenu1.PerformLayout();
            this.gbFicDest.ResumeLayout(false);
            this.gbFicDest.PerformLayout();
            ((ISupportInitialize)this.grdNumFiness).EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>
        /// Runs once when the form first loads. The period labels must reach Moteur and the engine
        /// must be initialised before the title, FINESS and period colours are read from it. If
        /// resetting the base fails, the method returns early, so period colouring and the
        /// quick-help prompt are skipped for that load.
        /// </summary>
        private void frmMenuAccueil_Load(object sender, EventArgs e)
        {
            // Cleared so the first grid fill inserts the checkbox column.
            this.boolChkColGrd = false;
            Quatevia.Pmsi.ISatisfaction.Metier.Moteur.BoolExport = false;
            Quatevia.Pmsi.ISatisfaction.Metier.Moteur.BoolListeFINESS = false;

            string infos = @"Outil ISATISFACTION";
            infos += Environment.NewLine + @" Client Lourd ";
            lblInfos.Text = infos;

            lblCritSelect.Text = @"Action requise :" + Environment.NewLine;
            lblCritSelect.Text += @"Pour consulter les patients, configurer les paramètres puis importer un fichier patients.";
            this.AffecterLabelsPeriodes();

            Init.InitialiserMoteur();
            this.Text = this.RenvoiTitreFenetre();

            IniFile fichierIni = new IniFile(Moteur.FichierIniISatisfaction);
            IDfiness.Text = Moteur.ChaineNoFiness;
            tbFicPatEtab.Text = fichierIni.Lit("FINESS", "filefiness");

            // Fichier ini si utilisateur réinitialise la base
            string ini = string.Empty;
            // A missing or empty BoolReinitBase key forces a reset of transmitted patients.
            // Writing "0" after a successful reset makes the key non-empty, so the next load no
            // longer forces one.
            ini = fichierIni.Lit("FINESS", "BoolReinitBase");
            if ((ini == string.Empty) || ini.Length == 0)
            {
                Moteur.BoolReinitBase = true;
            }
            if (Moteur.BoolReinitBase)
            {
                if (!Quatevia.Pmsi.ISatisfaction.Donnees.GestionBase.ReinitialiserPatientsTransmis()) { return; }
                fichierIni.Ecrit("FINESS", "BoolReinitBase", "0");
            }

            // Only changes the hint text; export stays enabled and is checked again when it runs.
            if (!Moteur.BoolExportPossible)
            {
                lblCritSelect.Text = @"ATTENTION :" + Environment.NewLine;
                lblCritSelect.Text += @"Le fichier patients transmis correspondant à votre jeu de paramètres est introuvable. L'export n'est pas possible actuellement.";
            }

            Quatevia.Pmsi.ISatisfaction.Metier.GestionPeriodes.GestionCouleursPeriodes();

            string iniBoolAffPassRapide = string.Empty;
            // Same pattern as BoolReinitBase: an empty key forces the quick help to show, and
            // writing "0" afterwards stops the forcing on later loads.
            iniBoolAffPassRapide = fichierIni.Lit("FINESS", "BoolAffichePasseRapide");
            if ((iniBoolAffPassRapide == string.Empty) || iniBoolAffPassRapide.Length == 0)
            {
                Moteur.BoolAfficheAideRapide = true;
            }
            if (Moteur.BoolAfficheAideRapide)
            {
                AideRapide aideRapide = new AideRapide();
                aideRapide.ShowDialog(this);
                fichierIni.Ecrit("FINESS", "BoolAffichePasseRapide", "0");
            }
        }

        /// <summary>
        /// Passes the four period labels to static fields on Moteur so code outside this form can
        /// reach them. Load calls this before initialising the engine and before the period colours
        /// are applied.
        /// </summary>
        private void AffecterLabelsPeriodes()
        {
            Moteur.lblPeriode1 = lblPeriodesEnCours;
            Moteur.lblPeriode2 = lblPeriodesEnCours1;
            Moteur.lblPeriode3 = lblPeriodesEnCours2;
            Moteur.lblPeriode4 = lblPeriodesEnCours3;
        }

        /// <summary>
        /// Shows a file picker limited to .txt files. On OK, the path goes into the text box, into
        /// Moteur, and at once into the ini key that Load reads on the next start. On Cancel
        /// nothing changes.
        /// </summary>
        private void btnOuvrirFichierClick(object sender, EventArgs e)
        { //ouvrir un fichier Finess par l'explorateur de fichier
            OpenFileDialog fileDialog1 = new OpenFileDialog
            {
                Title = "Sélectionnez le fichier Finess Patients",
                InitialDirectory = @"C:/",
                Filter = "Fichiers texte (*.txt) | *.txt"
            };
            if (fileDialog1.ShowDialog() == DialogResult.OK)
            {
                tbFicPatEtab.Text = fileDialog1.FileName;
                Moteur.FicPatientsEtab = this.tbFicPatEtab.Text;
                gestIni.Ecrit("FINESS", "filefiness", Moteur.FicPatientsEtab);
            }
        }

        /// <summary>
        /// Even after Cancel, a non-empty box is written back to the ini with a trailing backslash,
        /// so "D:\Data" is stored as "D:\Data\". Moteur is then re-read from the ini, so it always
        /// matches the stored value rather than the raw box text.
        /// </summary>
        private void btnOuvrirDossier_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folder = new FolderBrowserDialog
            {
                Description = "Selectionner le dossier ou Isatis accedera aux fichiers du FINESS et ou seront generees les analyses"
            };

            if (folder.ShowDialog(this) == DialogResult.OK)
            {
                tbDossier.Text = folder.SelectedPath;
            }

            if (tbDossier.Text != string.Empty)
            {
                gestIni.Ecrit("Main", "DossFicInstitut", tbDossier.Text + @"\");
            }

            Moteur.DossFicInstitut = gestIni.Lit("Main", "DossFicInstitut");
        }

        /// <summary>
        /// Import flow: re-initialise the engine, push both text boxes into Moteur, save them to
        /// the ini, then import. The grid is refilled only when the import reports success. With 12
        /// patients kept out of 15 lines read, the summary says "12 patient(s) importé(s) sur un
        /// total de 15 ligne(s) lues." Any exception is shown in a message box, and the cursor is
        /// restored in every case.
        /// </summary>
        private void btnImporterClick(object sender, EventArgs e)
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;
                Init.InitialiserMoteur();
                Moteur.FicPatientsEtab = tbFicPatEtab.Text;
                Moteur.ChaineNoFiness = IDfiness.Text;
                IniFile ini = new IniFile(Moteur.FichierIniISatisfaction);

                ini.Ecrit("FINESS", "filefiness", Moteur.FicPatientsEtab);
                ini.Ecrit(Constantes.IniSection_USERAPPDATAFINESS, Constantes.IniFileData_NOFINESS, Moteur.ChaineNoFiness);

                if (Moteur.ImporterFicPatEtab())
                {
                    RenseignerDonneesDataGrid();
                    if (Moteur.EntierNbPatImportes != 0)
                    {
                        // Variabilisation message
                        var strMessage = Moteur.EntierNbPatImportes + " patient(s) importé(s) sur un total de " + Moteur.EntierNbLigLuesFicPatEtab + " ligne(s) lues.";
                        MessageBox.Show(strMessage, "Fin d'opération", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
            }
            catch (Exception exp)
            {
                String messageErrer = String.Format("ICI Message :" + "{0}" + "{1} ", Environment.NewLine, exp.Message);
                MessageBox.Show(messageErrer, "Erreur Importer", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Loads the current patient rows from the SQLite base into the grid. When Moteur reports
        /// zero imported patients, it shows the file-format reminder and returns before querying,
        /// leaving the grid as it was. Errors are reported in a message box, and the connection is
        /// closed whenever it was left open.
        /// </summary>
        public void RenseignerDonneesDataGrid()
        {
            SQLiteConnection dbcon = null;
            SQLiteCommand cmd = null;
            try
            {
                string cs = "URI=file:" + paramSQLite.baseSQLite;
                dbcon = new SQLiteConnection(cs);
                dbcon.Open();

                if (Moteur.EntierNbPatImportes == 0)
                {
                    string message;
                    string strMessage;

                    message = "Importer un fichier patient pour accéder à la liste des patients.";
                    message = message + Environment.NewLine + Environment.NewLine;
                    message += @" Pour rappel le fichier patients transmis doit être un fichier type Finess 
  (aptoDispo.e20...txt) de tout l'établissement. Il comporte 54 colonnes sans entête avec séparateur | (pipe).";
                    strMessage = "Fichier Patients Transmis";
                    MessageBox.Show(message, strMessage, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
                // The query starts from pt_trans joined to pt_episode on num, so each row needs
                // both. The left joins keep a row even when no period, ghs or count_t3a_mode entry
                // matches, leaving those columns null. Periods are matched on the first four
                // characters of the episode period plus a direction. With LIKE, '_' stands for any
                // single character, so a depday of "AB0001CD" gives '+' and "AB0002CD" gives '-'.
                string sql = "";
                sql = "select 0 select_epp, e.codGeo, u.period as periode,e.periode origin,u.venue,g.busines as genre ";
                sql = sql + ",transmit as lastState ";
                sql = sql + ",t.cmu hasCmu,case when t.cmu = 0 and t.cmu_1 = 1 then 1 else t.cmu_1 end as hadCmu ";
                sql = sql + ",t.ghm curGhm, g.ghm oriGhm ";
                sql = sql + ",t.depDay day3U,t.hospDay hospTime2 ";
                sql = sql + ",t.codeDms, M.num amoNum, t.dtHosp, t.* ";
                sql = sql + "FROM pt_trans t inner join pt_episode e on t.num = e.num ";
                sql = sql + "  left join period_unit u on substr(e.periode,1,4) = u.origin and case when t.depday like '__0001__' then '+' else '-' end = u.move ";
                sql = sql + "  left join ghs g on e.numghs = g.num ";
                sql = sql + "  left join count_t3a_mode M on t.codTvx = M.num";

                daPatients = new SQLiteDataAdapter(sql, dbcon);

                dsPatients.Reset();
                daPatients.Fill(dsPatients);
                dtPatients = dsPatients.Tables[0];
                // A fresh dictionary per fill means ticks made before a re-import are not carried
                // over.
                this.DictCocheCasesGrdNumFiness = new Dictionary<int, bool>();

                grdNumFiness.DataSource = dtPatients;
                // Virtual mode lets the checkbox column, which has no data column behind it, get
                // and store its values through the CellValueNeeded and CellValuePushed handlers.
                grdNumFiness.VirtualMode = true;

                if (this.boolChkColGrd == false)
                {
                    this.grdNumFiness.Columns.Insert(0, new DataGridViewCheckBoxColumn());
                    this.boolChkColGrd = true;
                }
                this.grdNumFiness.Columns[0].HeaderText = "Tout cocher";
                this.grdNumFiness.Columns[0].Width = 48;
                this.grdNumFiness.Columns[0].Resizable = DataGridViewTriState.False;
                this.grdNumFiness.Columns[0].Frozen = true;
                this.grdNumFiness.Columns[0].DividerWidth = 1;
                // Every column except the checkbox at index 0 is read-only, so the tick is the
                // only thing the user can edit.
                foreach (DataGridViewColumn column in grdNumFiness.Columns)
                {
                    if (column.Index != 0)
                    {
                        column.ReadOnly = true;
                    }
                }

                lblCritSelect.Text = "Patients importés   : " + grdNumFiness.Rows.Count.ToString();
            }
            catch (Exception exc)
            {
                String messageErrer2 = String.Format("Une erreur est survenue lors de l'affichage des patients dans la fenetre accueil : " + "{0}" + "{1} ", Environment.NewLine, exc.Message);
                MessageBox.Show(messageErrer2, "Erreur Affichage", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
                if (dbcon != null && dbcon.State == ConnectionState.Open)
                    dbcon.Close();
            }
        }

        private void btnSauvegarder_Click(object sender, EventArgs e)
        {
            if (ConfirmerExport())
            {
                MessageBox.Show("Sélection des patients enregistrée.", "Enregistrement", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Writes the grid selection to pt_trans: a ticked entry sets transmit to 0 and an unticked
        /// one sets it to 2. Only rows present in the dictionary are updated; rows never toggled
        /// keep their stored value. Returns true after the loop and false on any exception, for
        /// example when no fill has created the dictionary yet and the loop meets a null.
        /// </summary>
        private bool ConfirmerExport()
        {
            string message = string.Empty;
            SQLiteConnection dbcon = null;
            SQLiteCommand cmd = null;
            try
            {
                // Only shows a notice; the method then goes on to open the base and run the
                // updates.
                if (!Moteur.BoolImportOK)
                {
                    message = @"ATTENTION : Aucun patient n'est importé.
                      Cliquez sur Patients inclus (menu Rubrique) pour visualiser les patients inclus.";
                    string strMessage = "Exportation institutionnelle";
                    MessageBox.Show(message, strMessage, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }

                Cursor.Current = Cursors.WaitCursor;
                string cs = "URI=file:" + paramSQLite.baseSQLite;

                dbcon = new SQLiteConnection(cs);
                dbcon.Open();

                cmd = dbcon.CreateCommand();

                foreach (KeyValuePair<int, bool> entry in DictCocheCasesGrdNumFiness)
                {
                    if (entry.Value == true)
                    {
                        cmd.CommandText = "update pt_trans set transmit = 0 where num = @num";
                        // The same command object is reused for every row, so parameters are
                        // cleared before each one to avoid a duplicate @num.
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@num", entry.Key);
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        cmd.CommandText = "update pt_trans set transmit = 2 where num = @num";
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@num", entry.Key);
                        cmd.ExecuteNonQuery();
                    }
                }

                return true;
            }
            catch (Exception exp)
            {
                String messageErrer = "Impossible de sauvegarder l'action souhaitée : " + System.Environment.NewLine + System.Environment.NewLine + exp.Message;
                MessageBox.Show(messageErrer, "Erreur de sauvegarde", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
                dbcon.Close();
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// When patients are imported, the selection is saved first and the export stops if that
        /// save fails. With nothing imported, Moteur generates the export without a save.
        /// </summary>
        private void btnExporter_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                if (Moteur.EntierNbPatImportes != 0)
                {
                    if (!ConfirmerExport())
                    {
                        return;
                    }
                }

                if (Moteur.GenererFicInstSondage())
                {
                    lblCritSelect.Text = "Export effectué sur "
                                    + Moteur.EntierNbPatDernierExport + System.Environment.NewLine;

                    // Remaining quota is the configured maximum minus both the earlier total and
                    // this run's count. With 100, 30 and 20 it shows 50.
                    int quotaRestant = Moteur.EntierNbPatMaxParametres - (Moteur.EntierNbPatExportes + Moteur.EntierNbPatDernierExport);

                    lblCritSelect.Text = lblCritSelect.Text + "Possibilité d'exporter " + quotaRestant;

                    MessageBox.Show("Export institutionnel effectué.", "Fin d'exécution", MessageBoxButtons.OK
                        , MessageBoxIcon.Asterisk);
                }
            }
            catch (Exception exc)
            {
                String messageErrer2 = "Export institutionnel impossible : "
                                        + System.Environment.NewLine
                                        + System.Environment.NewLine
                                        + exc.Message;

                string captionErrer2 = "Erreur d'export de fichier";

                MessageBox.Show(messageErrer2, captionErrer2, MessageBoxButtons.OK
                    , MessageBoxIcon.Asterisk);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Used by both the Fermer menu item and the Fermer button. Answering No keeps the
        /// application open; Yes ends the whole application, not just this form.
        /// </summary>
        private void menuFichierQuitter_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(
                "Confirmez-vous la fermeture de l'application ?",
                "Confirmez", MessageBoxButtons.YesNo,
                MessageBoxIcon.Asterisk) == DialogResult.No)
            {
                return;
            }
            Application.Exit();
        }

        /// <summary>
        /// Opens the import log only when Moteur has a log path; a null path gives the error box
        /// instead.
        /// </summary>
        private void menuFJournauxAfficherClick(object sender, EventArgs e)
        {
            if (Moteur.FicPatientsEtabImportLog != null)
            {
                Routines.AfficheFichier(Moteur.FicPatientsEtabImportLog);
                return;
            }
            string message = "Impossible d'ouvrir le 'Journal'";
            MessageBox.Show(message, "ERREUR", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Opens the error file without any prior check on its path.
        /// </summary>
        private void menuFichierErreurs_Click(object sender, EventArgs e)
        {
            Routines.AfficheFichier(Moteur.FicPatientsEtabImportErr);
        }

        private void menuConsultExportes_Click(object sender, EventArgs e)
        {
            HistoExport histoExport = new HistoExport();
            histoExport.ShowDialog(this);
        }

        private void menuStripMultiFiness_Click(object sender, EventArgs e)
        {
            MultiFiness multiFiness = new MultiFiness();
            multiFiness.ShowDialog(this);
        }

        private void menuGestionMdp_Click(object sender, EventArgs e)
        {
            GestionMdp gestionMdp = new GestionMdp();
            gestionMdp.ShowDialog(this);
        }

        /// <summary>
        /// Process.Start opens the guide path with the program Windows associates to it. Any
        /// failure shows one generic message.
        /// </summary>
        private void mnuGuideUtilisateur_Click(object sender, EventArgs e)
        {
            try
            {
                Process.Start(Moteur.FicGuideUtilisation);
            }
            catch
            {
                MessageBox.Show("Impossible d'ouvrir le 'Guide de l'utilisateur'", "ERREUR", MessageBoxButtons.OK
                        , MessageBoxIcon.Exclamation);
            }
        }

        private void mnuAuteurDeveloppeur_Click(object sender, EventArgs e)
        {
            APropos aPropos = new APropos();
            aPropos.ShowDialog(this);
        }

        /// <summary>
        /// In virtual mode, the grid hands over a committed checkbox value here. The value is
        /// stored against the row's Num key, adding the entry the first time and overwriting it
        /// afterwards.
        /// </summary>
        private void grdNumFiness_CellValuePushed(object sender, DataGridViewCellValueEventArgs e)
        {
            // Valider / dévalider la ligne (case à cocher)
            if (e.ColumnIndex == 0)
            {
                int num = Convert.ToInt32(grdNumFiness.Rows[e.RowIndex].Cells["Num"].Value);
                if (!DictCocheCasesGrdNumFiness.ContainsKey(num))
                {
                    DictCocheCasesGrdNumFiness.Add(num, (bool)e.Value);
                }
                else
                {
                    DictCocheCasesGrdNumFiness[num] = (bool)e.Value;
                }
            }
        }

        /// <summary>
        /// Copies the checkbox's pending edited value into the cell right away, so a click raises
        /// CellValueChanged and updates the count without waiting for the cell to lose focus.
        /// </summary>
        private void grdNumFiness_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == 0)
            {
                grdNumFiness.Rows[e.RowIndex].Cells[0].Value = Convert.ToBoolean(grdNumFiness.Rows[e.RowIndex].Cells[0].EditedFormattedValue);
            }
        }

        /// <summary>
        /// RowIndex -1 is the header row, which has no Num cell, so it is excluded. The indexer
        /// adds or replaces the entry, and the selection count on the label is then refreshed.
        /// </summary>
        private void grdNumFiness_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Valider / dévalider la ligne (case à cocher)
            if (e.ColumnIndex == 0 & e.RowIndex != -1)
            {
                int num = Convert.ToInt32(grdNumFiness.Rows[e.RowIndex].Cells["Num"].Value);
                DictCocheCasesGrdNumFiness[num] = Convert.ToBoolean(grdNumFiness.Rows[e.RowIndex].Cells[0].Value);
                AfficherNbPatientsSelectionnes();
            }
        }

        /// <summary>
        /// Supplies checkbox values on demand: the stored tick when the row's key is known,
        /// otherwise false, so untouched rows show unticked.
        /// </summary>
        private void grdNumFiness_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.ColumnIndex == 0)
            {
                int num = Convert.ToInt32(grdNumFiness.Rows[e.RowIndex].Cells["Num"].Value);
                if (DictCocheCasesGrdNumFiness.ContainsKey(num))
                {
                    e.Value = DictCocheCasesGrdNumFiness[num];
                }
                else
                {
                    e.Value = false;
                }
            }
        }

        /// <summary>
        /// Counts true values in the dictionary against all grid rows. With {5:true, 8:false,
        /// 9:true} and 40 rows, the label reads "Nbr sélectionné  : 2 parmi 40".
        /// </summary>
        void AfficherNbPatientsSelectionnes()
        {
            int nbCoches = 0;
            foreach (bool coche in DictCocheCasesGrdNumFiness.Values)
            {
                if (coche)
                {
                    nbCoches += 1;
                }
            }
            lblCritSelect.Text = "Nbr sélectionné  : " + nbCoches.ToString() + " parmi " + grdNumFiness.Rows.Count.ToString();
        }

        /// <summary>
        /// Builds the title as the trimmed product name followed by " (version :" and the assembly
        /// version. It also stores that version string in Moteur as a side effect.
        /// </summary>
        public string RenvoiTitreFenetre()
        {
            Assembly assembly = base.GetType().Assembly;
            string name = @Application.ProductName.Trim();
            Moteur.ChaineVersion = assembly.GetName().Version.ToString();
            return string.Concat(name, @" (version :", Moteur.ChaineVersion, ")");
        }

        private void btnParamPeriodesClick(object sender, EventArgs e)
        {
            ParamPeriode paramPeriode = new ParamPeriode();
            paramPeriode.ShowDialog(this);
            // Repaints the form once the period dialog closes.
            this.Refresh();
        }

        private void mnuPassRapide_Click(object sender, EventArgs e)
        {
            AideRapide aideRapide = new AideRapide();
            aideRapide.ShowDialog(this);
        }

        private void mnuInfosSysteme_Click(object sender, EventArgs e)
        {
            InfosSysteme frmInfos = new InfosSysteme();
            frmInfos.ShowDialog(this);
        }

        /// <summary>
        /// Opens the transmitted-patients dialog modally over this form.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        { //Patients transmis
            PatExportes fp = new PatExportes();
            fp.ShowDialog(this);
        }

        /// <summary>
        /// Keeps Moteur's FINESS in line with the box, so that Activated gives the typed number
        /// back after a dialog closes.
        /// </summary>
        private void IDfiness_TextChanged(object sender, EventArgs e)
        {
            Moteur.ChaineNoFiness = IDfiness.Text;
        }

        /// <summary>
        /// Runs each time the form regains focus, for instance after a modal dialog closes. It
        /// reloads the FINESS box from Moteur, which may have been changed meanwhile, and
        /// re-applies the period colours. Setting the text raises TextChanged, which writes the
        /// same value back.
        /// </summary>
        private void frmIsatisf_Activated(object sender, EventArgs e)
        {
            IDfiness.Text = Moteur.ChaineNoFiness;
            Quatevia.Pmsi.ISatisfaction.Metier.GestionPeriodes.GestionCouleursPeriodes();
        }
    }
}
