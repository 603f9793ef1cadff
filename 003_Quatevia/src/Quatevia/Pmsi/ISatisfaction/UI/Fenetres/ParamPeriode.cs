/*
 * Lets the user pick the current period. On load, once GestionPeriodes.PeriodeEnCours succeeds,
 * the combo is filled from Moteur.ChainesPeriodes and the periods before the current one are
 * hidden. On Valider the chosen number is written to PARAMETRES under PERIODEENC in the SQLite
 * base, and GestionPeriodes is called again before the dialog returns OK.
 */
namespace Quatevia.Pmsi.ISatisfaction.UI.Fenetres
{
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Windows.Forms;
    using Quatevia.Pmsi.ISatisfaction.Donnees;
    using Quatevia.Pmsi.ISatisfaction.Metier;

    /// <summary>
    /// "Périodes" window: the current period is chosen among the PERIODES rows and stored in
    /// PARAMETRES as PERIODEENC. The periods before the current one are greyed.
    /// </summary>
    public class ParamPeriode : Form
    {
        private Label lblPeriode;
        private ComboBox_Grise cbPeriodes;
        private Button btnValider;
        private Button btnAnnuler;
        /// <summary>
        /// Period keys in the combo's order: item k is stored as numPeriodes[k], which Valider
        /// writes back, so both lists must stay in step.
        /// </summary>
        private readonly List<string> numPeriodes = new List<string>();

        public ParamPeriode()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lblPeriode = new Label();
            this.cbPeriodes = new ComboBox_Grise();
            this.btnValider = new Button();
            this.btnAnnuler = new Button();
            this.SuspendLayout();
            this.lblPeriode.AutoSize = true;
            this.lblPeriode.Location = new System.Drawing.Point(12, 18);
            this.lblPeriode.Name = "lblPeriode";
            this.lblPeriode.Text = "Période en cours :";
            this.cbPeriodes.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbPeriodes.Location = new System.Drawing.Point(120, 15);
            this.cbPeriodes.Name = "cbPeriodes";
            this.cbPeriodes.Size = new System.Drawing.Size(260, 21);
            this.btnValider.Location = new System.Drawing.Point(224, 52);
            this.btnValider.Name = "btnValider";
            this.btnValider.Size = new System.Drawing.Size(75, 23);
            this.btnValider.Text = "Valider";
            this.btnValider.Click += new EventHandler(this.btnValider_Click);
            this.btnAnnuler.DialogResult = DialogResult.Cancel;
            this.btnAnnuler.Location = new System.Drawing.Point(305, 52);
            this.btnAnnuler.Name = "btnAnnuler";
            this.btnAnnuler.Size = new System.Drawing.Size(75, 23);
            this.btnAnnuler.Text = "Annuler";
            this.AcceptButton = this.btnValider;
            this.CancelButton = this.btnAnnuler;
            this.ClientSize = new System.Drawing.Size(394, 87);
            this.Controls.Add(this.lblPeriode);
            this.Controls.Add(this.cbPeriodes);
            this.Controls.Add(this.btnValider);
            this.Controls.Add(this.btnAnnuler);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ParamPeriode";
            this.Text = "Périodes";
            this.Load += new EventHandler(this.ParamPeriode_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void ParamPeriode_Load(object sender, EventArgs e)
        {
            Icon = base.Owner.Icon;
            CenterToParent();
            if (!GestionPeriodes.PeriodeEnCours())
            {
                return;
            }
            // The rows "1" to "4" are the periods; the others hold the labels' texts.
            for (int i = 1; Moteur.ChainesPeriodes.ContainsKey(i.ToString()); i++)
            {
                numPeriodes.Add(i.ToString());
                cbPeriodes.Items.Add(i + " : " + Moteur.ChainesPeriodes[i.ToString()]);
            }
            // With keys 1 to 4 and current "3", index 2 is selected and items 0 and 1 are hidden;
            // a current key not in the list gives -1, so nothing is selected or hidden.
            int enCours = numPeriodes.IndexOf(Moteur.ChaineNumPeriode);
            cbPeriodes.SelectedIndex = enCours;
            for (int i = 0; i < enCours; i++)
            {
                cbPeriodes.HideItem(i);
            }
        }

        private void btnValider_Click(object sender, EventArgs e)
        {
            // Catches the case where nothing is selected, for example when the load returned
            // before filling the list.
            if (cbPeriodes.SelectedIndex < 0)
            {
                MessageBox.Show("Choisissez une période.", "Périodes", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            try
            {
                using (SQLiteConnection cnx = new SQLiteConnection("Data Source=" + paramSQLite.baseSQLite + ";Version=3;"))
                {
                    cnx.Open();
                    using (SQLiteCommand cmd = cnx.CreateCommand())
                    {
                        // Only an existing PERIODEENC row changes; no row is inserted when it is
                        // missing.
                        cmd.CommandText = "UPDATE PARAMETRES SET VAL = @val WHERE CLE = 'PERIODEENC'";
                        cmd.Parameters.AddWithValue("@val", numPeriodes[cbPeriodes.SelectedIndex]);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Enregistrement de la période impossible." + Environment.NewLine + Environment.NewLine + ex.Message,
                    "Périodes", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Reloads the current period and colours the main window's period labels with it.
            GestionPeriodes.PeriodeEnCours();
            GestionPeriodes.GestionCouleursPeriodes();
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
