/*
 * Draws the column heading row shown above the Channel rows. Fixed labels sit over the matching
 * controls, and a one-pixel bordered panel forms a rule beneath the text. It holds no state and
 * has no behaviour beyond layout.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using DRADEREX.Model3500.UI;

namespace DRADEREX.Model3500.UI
{
	internal class ChannelLabels : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label chNum;
		private System.Windows.Forms.Label highPass;
		private System.Windows.Forms.Label mode;
		private System.Windows.Forms.Label lowPass;
		private System.Windows.Forms.Label gain;
		private System.Windows.Forms.Label notch;
		private System.Windows.Forms.Label reference;
		private System.Windows.Forms.Panel panel1;

		public ChannelLabels()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.chNum = new System.Windows.Forms.Label();
			this.highPass = new System.Windows.Forms.Label();
			this.mode = new System.Windows.Forms.Label();
			this.lowPass = new System.Windows.Forms.Label();
			this.gain = new System.Windows.Forms.Label();
			this.notch = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.reference = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// chNum
			// 
			this.chNum.Location = new System.Drawing.Point(10, 0);
			this.chNum.Name = "chNum";
			this.chNum.Size = new System.Drawing.Size(56, 23);
			this.chNum.TabIndex = 0;
			this.chNum.Text = "Channel #";
			// 
			// highPass
			// 
			this.highPass.Location = new System.Drawing.Point(90, 0);
			this.highPass.Name = "highPass";
			this.highPass.Size = new System.Drawing.Size(80, 23);
			this.highPass.TabIndex = 1;
			this.highPass.Text = "High Pass";
			// 
			// mode
			// 
			this.mode.Location = new System.Drawing.Point(488, 0);
			this.mode.Name = "mode";
			this.mode.Size = new System.Drawing.Size(48, 23);
			this.mode.TabIndex = 2;
			this.mode.Text = "Mode";
			// 
			// lowPass
			// 
			this.lowPass.Location = new System.Drawing.Point(174, 0);
			this.lowPass.Name = "lowPass";
			this.lowPass.Size = new System.Drawing.Size(80, 23);
			this.lowPass.TabIndex = 3;
			this.lowPass.Text = "Low Pass";
			// 
			// gain
			// 
			this.gain.Location = new System.Drawing.Point(264, 0);
			this.gain.Name = "gain";
			this.gain.Size = new System.Drawing.Size(80, 23);
			this.gain.TabIndex = 4;
			this.gain.Text = "Gain";
			// 
			// notch
			// 
			this.notch.Location = new System.Drawing.Point(340, 0);
			this.notch.Name = "notch";
			this.notch.Size = new System.Drawing.Size(48, 23);
			this.notch.TabIndex = 5;
			this.notch.Text = "Notch";
			// 
			// panel1
			// 
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel1.Location = new System.Drawing.Point(0, 16);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(549, 1);
			this.panel1.TabIndex = 6;
			// 
			// reference
			// 
			this.reference.Location = new System.Drawing.Point(404, 0);
			this.reference.Name = "reference";
			this.reference.Size = new System.Drawing.Size(60, 23);
			this.reference.TabIndex = 7;
			this.reference.Text = "Reference";
			// 
			// ChannelLabels
			// 
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.reference);
			this.Controls.Add(this.notch);
			this.Controls.Add(this.gain);
			this.Controls.Add(this.lowPass);
			this.Controls.Add(this.mode);
			this.Controls.Add(this.highPass);
			this.Controls.Add(this.chNum);
			this.Name = "ChannelLabels";
			this.Size = new System.Drawing.Size(549, 24);
			this.ResumeLayout(false);

		}
	}
}
