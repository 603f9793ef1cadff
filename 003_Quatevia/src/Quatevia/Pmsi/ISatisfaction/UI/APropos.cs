namespace Quatevia.Pmsi.ISatisfaction.UI
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// "A Propos de..." window: the product name and its version, in the layout of AideRapide.
    /// </summary>
    public class APropos : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.Button btnFermer;

        public APropos()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lblMessage = new System.Windows.Forms.Label();
            this.btnFermer = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.AutoSize = true;
            this.lblMessage.Location = new System.Drawing.Point(12, 15);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Text = "Version";
            // 
            // btnFermer
            // 
            this.btnFermer.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnFermer.Location = new System.Drawing.Point(246, 90);
            this.btnFermer.Name = "btnFermer";
            this.btnFermer.Size = new System.Drawing.Size(75, 23);
            this.btnFermer.Text = "OK";
            this.btnFermer.Click += new System.EventHandler(this.btnFermer_Click);
            // 
            // APropos
            // 
            this.AcceptButton = this.btnFermer;
            this.ClientSize = new System.Drawing.Size(334, 125);
            this.Controls.Add(this.btnFermer);
            this.Controls.Add(this.lblMessage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "APropos";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "A propos de...";
            this.Load += new System.EventHandler(this.APropos_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void APropos_Load(object sender, System.EventArgs e)
        {
            this.Icon = this.Owner.Icon;
            this.lblMessage.Text = Application.ProductName + Environment.NewLine + Environment.NewLine
                + "Version : " + this.GetType().Assembly.GetName().Version;
        }

        private void btnFermer_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }
    }
}
