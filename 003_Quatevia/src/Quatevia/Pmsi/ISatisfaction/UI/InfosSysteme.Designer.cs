using System;
using System.ComponentModel;
using System.Drawing;
using System.Security.Principal;
using System.Windows.Forms;

using Quatevia.Pmsi.ISatisfaction.Donnees;
using Quatevia.Pmsi.ISatisfaction.Metier;

namespace Quatevia.Pmsi.ISatisfaction.UI
{
  public class InfosSysteme : Form
  {
    private System.Windows.Forms.Label lblUtilisateur;
    private System.Windows.Forms.Label lblNomMachine;
    private System.Windows.Forms.Label lblMachine;
    private System.Windows.Forms.Label lblNomUtilisateur;
    private System.Windows.Forms.Button btnOK;
    private System.Windows.Forms.Label lblVersionNet;
    private System.Windows.Forms.Label lblVersion;
    private System.Windows.Forms.Label lblChargeCPU;
    private System.Windows.Forms.Label lblCPU;
    private System.Windows.Forms.Label lblVersionDotNet;
    private System.Windows.Forms.Label lblVersionType;
    private System.Windows.Forms.Label lblServicePack;
    private System.Windows.Forms.RichTextBox txtRepTravail;
    private System.Windows.Forms.RichTextBox txtRepSauv;
    private System.ComponentModel.IContainer components = null;

    public InfosSysteme()
    {
      InitializeComponent();
    }

    #region Composants

    private void InitializeComponent()
    {
      this.lblUtilisateur = new System.Windows.Forms.Label();
      this.lblNomMachine = new System.Windows.Forms.Label();
      this.lblMachine = new System.Windows.Forms.Label();
      this.lblNomUtilisateur = new System.Windows.Forms.Label();
      this.lblCPU = new System.Windows.Forms.Label();
      this.lblChargeCPU = new System.Windows.Forms.Label();
      this.btnOK = new System.Windows.Forms.Button();
      this.lblVersionType = new System.Windows.Forms.Label();
      this.lblServicePack = new System.Windows.Forms.Label();
      this.lblVersion = new System.Windows.Forms.Label();
      this.lblVersionDotNet = new System.Windows.Forms.Label();
      this.lblVersionNet = new System.Windows.Forms.Label();
      this.txtRepTravail = new System.Windows.Forms.RichTextBox();
      this.txtRepSauv = new System.Windows.Forms.RichTextBox();
      this.SuspendLayout();
      // 
      // lblUtilisateur
      // 
      this.lblUtilisateur.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.lblUtilisateur.Location = new System.Drawing.Point(14, 96);
      this.lblUtilisateur.Name = "lblUtilisateur";
      this.lblUtilisateur.Size = new System.Drawing.Size(133, 20);
      this.lblUtilisateur.TabIndex = 0;
      this.lblUtilisateur.Text = "Utilisateur                    :";
      // 
      // lblNomMachine
      // 
      this.lblNomMachine.Location = new System.Drawing.Point(13, 10);
      this.lblNomMachine.Name = "lblNomMachine";
      this.lblNomMachine.Size = new System.Drawing.Size(130, 16);
      this.lblNomMachine.TabIndex = 1;
      this.lblNomMachine.Text = "Système d\'exploitation    :";
      // 
      // lblMachine
      // 
      this.lblMachine.Location = new System.Drawing.Point(14, 37);
      this.lblMachine.Name = "lblMachine";
      this.lblMachine.Size = new System.Drawing.Size(72, 17);
      this.lblMachine.TabIndex = 2;
      this.lblMachine.Text = "Version          :";
      // 
      // lblNomUtilisateur
      // 
      this.lblNomUtilisateur.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.lblNomUtilisateur.Location = new System.Drawing.Point(159, 96);
      this.lblNomUtilisateur.Name = "lblNomUtilisateur";
      this.lblNomUtilisateur.Size = new System.Drawing.Size(71, 16);
      this.lblNomUtilisateur.TabIndex = 3;
      this.lblNomUtilisateur.Text = "Label_User";
      // 
      // btnOK
      // 
      this.btnOK.Location = new System.Drawing.Point(394, 271);
      this.btnOK.Name = "btnOK";
      this.btnOK.Size = new System.Drawing.Size(110, 25);
      this.btnOK.TabIndex = 4;
      this.btnOK.Text = "&Fermer";
      this.btnOK.Click += new System.EventHandler(this.btnFermer_Click);
      // 
      // lblVersionType
      // 
      this.lblVersionType.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.lblVersionType.Location = new System.Drawing.Point(162, 39);
      this.lblVersionType.Name = "lblVersionType";
      this.lblVersionType.Size = new System.Drawing.Size(345, 21);
      this.lblVersionType.TabIndex = 5;
      this.lblVersionType.Text = "Label_Machine";
      // 
      // lblServicePack
      // 
      this.lblServicePack.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.lblServicePack.Location = new System.Drawing.Point(162, 11);
      this.lblServicePack.Name = "lblServicePack";
      this.lblServicePack.Size = new System.Drawing.Size(346, 17);
      this.lblServicePack.TabIndex = 6;
      this.lblServicePack.Text = "Label_Domaine";
      // 
      // lblVersion
      // 
      this.lblVersion.Location = new System.Drawing.Point(12, 67);
      this.lblVersion.Name = "lblVersion";
      this.lblVersion.Size = new System.Drawing.Size(79, 19);
      this.lblVersion.TabIndex = 7;
      this.lblVersion.Text = "Service Pack   :";
      // 
      // lblVersionDotNet
      // 
      this.lblVersionDotNet.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.lblVersionDotNet.Location = new System.Drawing.Point(159, 67);
      this.lblVersionDotNet.Name = "lblVersionDotNet";
      this.lblVersionDotNet.Size = new System.Drawing.Size(349, 20);
      this.lblVersionDotNet.TabIndex = 8;
      this.lblVersionDotNet.Text = "Label_OS";
      // 
      // lblVersionNet
      // 
      this.lblVersionNet.Location = new System.Drawing.Point(14, 128);
      this.lblVersionNet.Name = "lblVersionNet";
      this.lblVersionNet.Size = new System.Drawing.Size(132, 18);
      this.lblVersionNet.TabIndex = 9;
      this.lblVersionNet.Text = "Répertoire Travail     :";
      // 
      // lblCPU
      // 
      this.lblCPU.Location = new System.Drawing.Point(14, 178);
      this.lblCPU.Name = "lblCPU";
      this.lblCPU.Size = new System.Drawing.Size(130, 19);
      this.lblCPU.TabIndex = 10;
      this.lblCPU.Text = "Répertoire Sauvegarde :";
      // 
      // lblChargeCPU
      // 
      this.lblChargeCPU.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.lblChargeCPU.ForeColor = System.Drawing.SystemColors.Desktop;
      this.lblChargeCPU.Location = new System.Drawing.Point(13, 228);
      this.lblChargeCPU.Name = "lblChargeCPU";
      this.lblChargeCPU.Size = new System.Drawing.Size(469, 28);
      this.lblChargeCPU.TabIndex = 13;
      this.lblChargeCPU.Text = "*Le répertoire est modifiable avec l\'option Configuration du menu Paramétrage.";
      // 
      // txtRepTravail
      // 
      this.txtRepTravail.Location = new System.Drawing.Point(158, 123);
      this.txtRepTravail.Name = "txtRepTravail";
      this.txtRepTravail.ReadOnly = true;
      this.txtRepTravail.Size = new System.Drawing.Size(348, 44);
      this.txtRepTravail.TabIndex = 14;
      this.txtRepTravail.Text = "";
      // 
      // txtRepSauv
      // 
      this.txtRepSauv.Location = new System.Drawing.Point(159, 178);
      this.txtRepSauv.Name = "txtRepSauv";
      this.txtRepSauv.ReadOnly = true;
      this.txtRepSauv.Size = new System.Drawing.Size(348, 44);
      this.txtRepSauv.TabIndex = 15;
      this.txtRepSauv.Text = "";
      // 
      // InfosSysteme
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.BackColor = System.Drawing.Color.AliceBlue;
      this.ClientSize = new System.Drawing.Size(518, 306);
      this.Controls.Add(this.txtRepSauv);
      this.Controls.Add(this.txtRepTravail);
      this.Controls.Add(this.lblChargeCPU);
      this.Controls.Add(this.lblCPU);
      this.Controls.Add(this.lblVersionNet);
      this.Controls.Add(this.lblVersionDotNet);
      this.Controls.Add(this.lblVersion);
      this.Controls.Add(this.lblServicePack);
      this.Controls.Add(this.lblVersionType);
      this.Controls.Add(this.btnOK);
      this.Controls.Add(this.lblNomUtilisateur);
      this.Controls.Add(this.lblMachine);
      this.Controls.Add(this.lblNomMachine);
      this.Controls.Add(this.lblUtilisateur);
      this.Name = "InfosSysteme";
      this.Text = "Informations système";
      this.Load += new System.EventHandler(this.InfosSysteme_Load);
      this.ResumeLayout(false);

    }

    private void InfosSysteme_Load(object sender, EventArgs e)
    {
      this.BackColor = this.Owner.BackColor;
      this.Icon = this.Owner.Icon;
      CenterToParent();

      #region Informations d'environnement

      lblServicePack.Text = OSInfo.GetOSName() + " " + OSInfo.GetOSProductType();

      lblVersionType.Text = OSInfo.OSMajorVersion + "." + OSInfo.OSMinorVersion + "." + OSInfo.OSRevisionVersion;

      lblVersionDotNet.Text = OSInfo.GetOSServicePack();

      if (IsAnAdministrator())
      {
        lblNomUtilisateur.Text = "Droits d'accès maximum";
      }
      else
      {
        lblNomUtilisateur.Text = "Droits d'accès restreints";
      }

      #endregion Informations d'environnement

      this.txtRepTravail.Text = Rep.RepTravail;
      this.txtRepSauv.Text = Rep.RepSauvegarde;

    }

    #endregion Composants

    #region Evénements
    /* Méthodes Publiques: Evénements */

    /// <summary>
    /// Vérifie si l'utilisateur est un administrateur
    /// </summary>
    /// <returns>Vrai ou Faux</returns>
    public static bool IsAnAdministrator()
    {
        try
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
        }
        catch (Exception ex)
        {
          string msg = "Une exception s'est produite durant la vérification de" + Environment.NewLine;
            msg += "l'autorisation d'exécuter une fonction privilégiée";
            msg = msg + Environment.NewLine + Environment.NewLine + ex.Message;
            MessageBox.Show(msg, "Important", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            return false;
        }
    }

    /// <summary>
    /// Evènement 'Click' du bouton: 'Fermer'
    /// </summary>
    private void btnFermer_Click(object sender, EventArgs e)
    {
      Close();
    }

    #endregion Evénements

    #region Evénements
    /* Méthodes Protégées: Evénements */

    /// <summary>
    /// Libère les ressources
    /// </summary>
    /// <param name="disposing">Vrai/Faux</param>
    protected override void Dispose(bool disposing)
    {
      // SI la collection pointe bien vers quelque chose ...
      if (disposing && (this.components != null))
        // Libère sa mémoire
        this.components.Dispose();

      base.Dispose(disposing);
    }

    #endregion Evénements
  }
}
