/*
 * Dialog that lists export history. On load it takes its owner's icon and opens a SQLite
 * connection built around paramSQLite.baseSQLite. It fills a DataSet from a query assembled from
 * three string pieces and binds the first table to a grid of six text columns. Failures appear in
 * a warning box rather than propagating, and an open connection is closed afterwards. The form
 * must be shown with an owner, because loading reads Owner.Icon.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.SQLite;
using System.Runtime.CompilerServices;
using Quatevia.Pmsi.Commun;
using System.Data.Common;
using Quatevia.Pmsi.ISatisfaction.Donnees;
using System.ComponentModel;
using System.Drawing;

namespace Quatevia.Pmsi.ISatisfaction.UI.Fenetres
{
	public class HistoExport : Form
	{

        #region Configuration
        IContainer components = null;
		DataGridView dgExports;
		Button btnClose;
		DataGridViewTextBoxColumn colId;
		DataGridViewTextBoxColumn colInfo1;
		DataGridViewTextBoxColumn colInfo2;
		DataGridViewTextBoxColumn colInfo3;
		DataGridViewTextBoxColumn colInfo4;
        DataGridViewTextBoxColumn colInfo5;

        [MethodImpl(MethodImplOptions.NoInlining)]
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
            }
			base.Dispose(disposing);
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		private void InitializeComponent() {
			this.dgExports = new DataGridView();
			this.btnClose = new Button();
			this.colId = new DataGridViewTextBoxColumn();
			this.colInfo1 = new DataGridViewTextBoxColumn();
			this.colInfo2 = new DataGridViewTextBoxColumn();
			this.colInfo3 = new DataGridViewTextBoxColumn();
			this.colInfo4 = new DataGridViewTextBoxColumn();
            this.colInfo5 = new DataGridViewTextBoxColumn();
			((ISupportInitialize)this.dgExports).BeginInit();
			base.SuspendLayout();
			this.dgExports.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dgExports.Columns.AddRange(this.colId, this.colInfo1, this.colInfo2, this.colInfo3, this.colInfo4, this.colInfo5);
			this.dgExports.Location = new Point(12, 12);
			this.dgExports.Name = ResourceStrings.StringTable.nXAgGhLoS(33404);
			this.dgExports.Size = new Size(662, 161);
			this.dgExports.TabIndex = 0;
			this.dgExports.CellContentClick += new DataGridViewCellEventHandler(this.dgExports_CellContentClick);
			this.btnClose.Location = new Point(599, 179);
			this.btnClose.Name = ResourceStrings.StringTable.nXAgGhLoS(33426);
			this.btnClose.Size = new Size(75, 23);
			this.btnClose.TabIndex = 19;
			this.btnClose.Text = ResourceStrings.StringTable.nXAgGhLoS(33446);
			this.btnClose.UseVisualStyleBackColor = true;
			this.btnClose.Click += new EventHandler(this.btnClose_Click);
			this.colId.DataPropertyName = ResourceStrings.StringTable.nXAgGhLoS(33464);
			this.colId.FillWeight = 75f;
			this.colId.Frozen = true;
			this.colId.HeaderText = ResourceStrings.StringTable.nXAgGhLoS(33472);
			this.colId.Name = ResourceStrings.StringTable.nXAgGhLoS(33492);
			this.colId.Visible = false;
			this.colId.Width = 71;
			this.colInfo1.DataPropertyName = ResourceStrings.StringTable.nXAgGhLoS(33500);
			this.colInfo1.HeaderText = ResourceStrings.StringTable.nXAgGhLoS(33524);
			this.colInfo1.Name = ResourceStrings.StringTable.nXAgGhLoS(33560);
			this.colInfo1.ReadOnly = true;
			this.colInfo1.Width = 120;
			this.colInfo2.DataPropertyName = ResourceStrings.StringTable.nXAgGhLoS(33584);
			this.colInfo2.HeaderText = ResourceStrings.StringTable.nXAgGhLoS(33608);
			this.colInfo2.Name = ResourceStrings.StringTable.nXAgGhLoS(33654);
			this.colInfo2.ReadOnly = true;
			this.colInfo2.Width = 90;
			this.colInfo3.DataPropertyName = ResourceStrings.StringTable.nXAgGhLoS(33678);
			this.colInfo3.HeaderText = ResourceStrings.StringTable.nXAgGhLoS(33698);
			this.colInfo3.Name = ResourceStrings.StringTable.nXAgGhLoS(33720);
			this.colInfo3.ReadOnly = true;
			this.colInfo3.Width = 85;
			this.colInfo4.DataPropertyName = ResourceStrings.StringTable.nXAgGhLoS(33740);
			this.colInfo4.HeaderText = ResourceStrings.StringTable.nXAgGhLoS(33764);
			this.colInfo4.Name = ResourceStrings.StringTable.nXAgGhLoS(33792);
			this.colInfo4.ReadOnly = true;
            this.colInfo5.DataPropertyName = ResourceStrings.StringTable.nXAgGhLoS(33816);
			this.colInfo5.HeaderText = ResourceStrings.StringTable.nXAgGhLoS(33838);
			this.colInfo5.Name = ResourceStrings.StringTable.nXAgGhLoS(33880);
			this.colInfo5.Width = 180;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(686, 208);
			this.Controls.Add(this.dgExports);
			this.Controls.Add(this.btnClose);
			this.Name = ResourceStrings.StringTable.nXAgGhLoS(33902);
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = ResourceStrings.StringTable.nXAgGhLoS(33928);
			this.Load += new EventHandler(this.HistoExport_Load);
			((ISupportInitialize)this.dgExports).EndInit();
			base.ResumeLayout(false);
		}
        #endregion

        [MethodImpl (MethodImplOptions.NoInlining)]
		public HistoExport () {
			Utilities.Startup.StartupHelper.Initialize();
            // The DataSet exists before InitializeComponent, so RenseignerDonneesDGExports can
            // reset and refill it on every call.
            this.dsExports = new DataSet();
			this.dtExports = new DataTable();
			this.InitializeComponent();
        }

        #region Déclaration Globale
        public SQLiteDataAdapter daExports;
        public DataSet dsExports;
        public DataTable dtExports;
        #endregion

        #region Evènements
        [MethodImpl(MethodImplOptions.NoInlining)]
		private void HistoExport_Load(object sender, EventArgs e) {
			this.Icon = this.Owner.Icon;
			this.RenseignerDonneesDGExports();
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
		public void RenseignerDonneesDGExports() {
			SQLiteConnection dbconn = null;
            SQLiteCommand dbcmd = null;
            try {
				string connectionString = ResourceStrings.StringTable.nXAgGhLoS(34008) + paramSQLite.baseSQLite + ResourceStrings.StringTable.nXAgGhLoS(34036);
				dbconn = new SQLiteConnection(connectionString);
				dbconn.Open();
				string requete = ResourceStrings.StringTable.nXAgGhLoS(34110);
				requete += ResourceStrings.StringTable.nXAgGhLoS(34138);
				requete += ResourceStrings.StringTable.nXAgGhLoS(34254);
				this.daExports = new SQLiteDataAdapter(requete, dbconn);
				// Reset drops earlier tables so that after Fill the query result is always
				// Tables[0], even when this method is called again to refresh the grid.
				this.dsExports.Reset();
				this.daExports.Fill(this.dsExports);
				// Grid columns bind through their DataPropertyName values, so the query's column
				// names must match them; colId is bound but hidden.
				this.dtExports = this.dsExports.Tables[0];
				this.dgExports.DataSource = this.dtExports;
			}
			catch (Exception ex) {
				// Passes a newline as format argument 0 and the exception message as argument 1 to
				// the looked-up template.
				string messageBoxText = string.Format(ResourceStrings.StringTable.nXAgGhLoS(34282), Environment.NewLine, ex.Message);
				MessageBox.Show(messageBoxText, ResourceStrings.StringTable.nXAgGhLoS(34488), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
            finally {
				if (dbcmd != null) {
                    dbcmd.Dispose();
                }
				// The null and state checks cover a failure in the constructor, which leaves
				// dbconn null, and a failure in Open, which leaves the state not Open.
				if (dbconn != null && dbconn.State == ConnectionState.Open) {
                    dbconn.Close();
                }
			}
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
		private void btnClose_Click(object sender, EventArgs e) {
			this.Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
		private void dgExports_CellContentClick(object sender, DataGridViewCellEventArgs e) {
        }
        #endregion

    }
}
