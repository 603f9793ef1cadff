/*
 * Takes a password typed twice in masked boxes and, once it is non-empty and both entries match,
 * hands it to Moteur.RenseignerMotDePasse. Only when that call returns true does the dialog report
 * OK and close. The Load handler reads Owner.Icon, so the window expects to be shown with an owner
 * set.
 */
namespace Quatevia.Pmsi.ISatisfaction.UI.Fenetres
{
    using System;
    using System.Windows.Forms;
    using Quatevia.Pmsi.ISatisfaction.Metier;

    /// <summary>
    /// "Mot de passe" window: the password of the exports, typed twice and stored through
    /// Moteur.RenseignerMotDePasse.
    /// </summary>
    public class GestionMdp : Form
    {
        private Label lblMdp;
        private Label lblConfirmation;
        private TextBox txtMdp;
        private TextBox txtConfirmation;
        private Button btnValider;
        private Button btnAnnuler;

        public GestionMdp()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lblMdp = new Label();
            this.lblConfirmation = new Label();
            this.txtMdp = new TextBox();
            this.txtConfirmation = new TextBox();
            this.btnValider = new Button();
            this.btnAnnuler = new Button();
            this.SuspendLayout();
            this.lblMdp.AutoSize = true;
            this.lblMdp.Location = new System.Drawing.Point(12, 18);
            this.lblMdp.Name = "lblMdp";
            this.lblMdp.Text = "Mot de passe :";
            this.txtMdp.Location = new System.Drawing.Point(130, 15);
            this.txtMdp.Name = "txtMdp";
            this.txtMdp.PasswordChar = '*';
            this.txtMdp.Size = new System.Drawing.Size(180, 20);
            this.lblConfirmation.AutoSize = true;
            this.lblConfirmation.Location = new System.Drawing.Point(12, 48);
            this.lblConfirmation.Name = "lblConfirmation";
            this.lblConfirmation.Text = "Confirmation :";
            this.txtConfirmation.Location = new System.Drawing.Point(130, 45);
            this.txtConfirmation.Name = "txtConfirmation";
            this.txtConfirmation.PasswordChar = '*';
            this.txtConfirmation.Size = new System.Drawing.Size(180, 20);
            this.btnValider.Location = new System.Drawing.Point(154, 80);
            this.btnValider.Name = "btnValider";
            this.btnValider.Size = new System.Drawing.Size(75, 23);
            this.btnValider.Text = "Valider";
            this.btnValider.Click += new EventHandler(this.btnValider_Click);
            this.btnAnnuler.DialogResult = DialogResult.Cancel;
            this.btnAnnuler.Location = new System.Drawing.Point(235, 80);
            this.btnAnnuler.Name = "btnAnnuler";
            this.btnAnnuler.Size = new System.Drawing.Size(75, 23);
            this.btnAnnuler.Text = "Annuler";
            this.AcceptButton = this.btnValider;
            this.CancelButton = this.btnAnnuler;
            this.ClientSize = new System.Drawing.Size(324, 115);
            this.Controls.Add(this.lblMdp);
            this.Controls.Add(this.txtMdp);
            this.Controls.Add(this.lblConfirmation);
            this.Controls.Add(this.txtConfirmation);
            this.Controls.Add(this.btnValider);
            this.Controls.Add(this.btnAnnuler);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GestionMdp";
            this.Text = "Mot de passe";
            this.Load += new EventHandler(this.GestionMdp_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void GestionMdp_Load(object sender, EventArgs e)
        {
            Icon = base.Owner.Icon;
            CenterToParent();
        }

        private void btnValider_Click(object sender, EventArgs e)
        {
            // The empty case is tested first, because an empty password with an empty confirmation
            // would pass the comparison below.
            if (txtMdp.Text == string.Empty)
            {
                MessageBox.Show("Le mot de passe ne peut pas être vide.", "Mot de passe", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (txtMdp.Text != txtConfirmation.Text)
            {
                MessageBox.Show("Les deux saisies du mot de passe diffèrent.", "Mot de passe", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // RenseignerMotDePasse shows its own message when the base refuses the password.
            if (Moteur.RenseignerMotDePasse(txtMdp.Text))
            {
                // Reached only on success; on a false result the form stays open with the typed
                // text, so the user can try again.
                MessageBox.Show("Mot de passe enregistré.", "Mot de passe", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                DialogResult = DialogResult.OK;
                Close();
            }
        }
    }
}
