/*
 * A fixed dialog that takes a port from 1 to 255 and, on Download, opens that port on the ActiveX
 * control held by frmMain, downloads the logger's memory and closes the port. frmMain keeps the
 * control after this dialog closes.
 */
using System;
using System.Windows.Forms;

namespace AlviLor
{
	public class frmTortaVikDownload : System.Windows.Forms.Form
	{
		private frmMain m_main;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.NumericUpDown nUDPort;
		private System.Windows.Forms.Button btnDownload;
		private System.Windows.Forms.StatusStrip statusStrip1;
		internal System.Windows.Forms.ToolStripProgressBar toolStripProgressBar1;

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.nUDPort = new System.Windows.Forms.NumericUpDown();
			this.btnDownload = new System.Windows.Forms.Button();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.toolStripProgressBar1 = new System.Windows.Forms.ToolStripProgressBar();
			((System.ComponentModel.ISupportInitialize)(this.nUDPort)).BeginInit();
			this.statusStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(12, 14);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(40, 20);
			this.label1.Text = "Port";
			// 
			// nUDPort
			// 
			this.nUDPort.Location = new System.Drawing.Point(58, 12);
			this.nUDPort.Minimum = new decimal(1);
			this.nUDPort.Maximum = new decimal(255);
			this.nUDPort.Name = "nUDPort";
			this.nUDPort.Size = new System.Drawing.Size(60, 19);
			this.nUDPort.TabIndex = 0;
			this.nUDPort.Value = new decimal(1);
			// 
			// btnDownload
			// 
			this.btnDownload.Location = new System.Drawing.Point(130, 10);
			this.btnDownload.Name = "btnDownload";
			this.btnDownload.Size = new System.Drawing.Size(75, 23);
			this.btnDownload.TabIndex = 1;
			this.btnDownload.Text = "Download";
			this.btnDownload.Click += new System.EventHandler(this.btnDownload_Click);
			// 
			// statusStrip1
			// 
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripProgressBar1});
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Text = "statusStrip1";
			// 
			// toolStripProgressBar1
			// 
			this.toolStripProgressBar1.Name = "toolStripProgressBar1";
			this.toolStripProgressBar1.Size = new System.Drawing.Size(180, 16);
			// 
			// frmTortaVikDownload
			// 
			this.ClientSize = new System.Drawing.Size(220, 70);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.nUDPort);
			this.Controls.Add(this.btnDownload);
			this.Controls.Add(this.statusStrip1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "frmTortaVikDownload";
			this.Text = "Download";
			((System.ComponentModel.ISupportInitialize)(this.nUDPort)).EndInit();
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		public frmTortaVikDownload(frmMain main) : base()
		{
			m_main = main;
			InitializeComponent();
		}

		private void btnDownload_Click(object sender, System.EventArgs e)
		{
			// The logger is read at a fixed baud rate; its Receiving events move the progress bar.
			if (!m_main.axTortaVikComm1.OpenPort((short)nUDPort.Value, 115200)){
				// The dialog stays open on failure, so the user can pick another port and try
				// again.
				MessageBox.Show("The port could not be opened.");
				return;
			}
			m_main.axTortaVikComm1.download();
			m_main.axTortaVikComm1.ClosePort();
			this.Close();
		}
	}
}
