/*
 * Small window with a fixed title and one message line, centered on screen and without a control
 * box, so the user cannot close it. SetMessage replaces the message text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DRADEREX.Model3500.UI
{
	/// <summary>
	/// Shown while the program starts and searches for instruments.
	/// </summary>
	public class SplashScreen : Form
	{
		private Label title;
		private Label message;

		public SplashScreen()
		{
			this.title = new Label();
			this.message = new Label();
			this.SuspendLayout();
			this.title.Font = new Font(this.Font.FontFamily, 14F, FontStyle.Bold);
			this.title.Location = new Point(16, 24);
			this.title.Size = new Size(368, 32);
			this.title.Text = "Amplifier Control Panel";
			this.message.Location = new Point(16, 80);
			this.message.Size = new Size(368, 23);
			this.ClientSize = new Size(400, 120);
			this.Controls.Add(this.title);
			this.Controls.Add(this.message);
			this.ControlBox = false;
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Amplifier Control Panel";
			this.ResumeLayout(false);
		}

		public void SetMessage(string text)
		{
			this.message.Text = text;
			// Refresh paints the new text at once, so it appears even while the caller keeps the
			// UI thread busy and no messages are pumped.
			this.message.Refresh();
		}
	}
}
