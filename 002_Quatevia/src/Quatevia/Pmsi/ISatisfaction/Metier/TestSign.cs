using System.Windows.Forms;

namespace Quatevia.Pmsi.ISatisfaction.Metier
{
	public class TestSign : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Disposes designer components only on explicit disposal, not during finalization.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Text = "Form1";
		}
		#endregion

		/// <summary>
		/// An empty form; InitializeComponent only sets scaling and the title.
		/// </summary>
		public TestSign()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
	}

}
