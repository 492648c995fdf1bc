/*
 * Dialog that shows the driver library timeout from the machine options in a text box and writes
 * it back on OK. The OK handler parses the text and hands it to MachineOptions; only when that
 * assignment succeeds does it save the options and close with OK. Cancel closes through its own
 * DialogResult without touching them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DRADEREX.Model3500.UI
{
	/// <summary>
	/// Edits the machine options: the timeout of the driver library.
	/// </summary>
	public class ConfigurationOptions : Form
	{
		private Label label1;
		private TextBox timeout;
		private Button ok;
		private Button cancel;

		public ConfigurationOptions()
		{
			this.label1 = new Label();
			this.timeout = new TextBox();
			this.ok = new Button();
			this.cancel = new Button();
			this.SuspendLayout();
			this.label1.Location = new Point(16, 19);
			this.label1.Size = new Size(200, 23);
			this.label1.Text = "USB timeout (50 - 2000 ms):";
			this.timeout.Location = new Point(216, 16);
			this.timeout.Size = new Size(64, 20);
			// Shows the current value, so OK with no edit writes the same number back.
			this.timeout.Text = MachineOptions.Instance.LibraryTimeoutMilliseconds.ToString();
			this.ok.Location = new Point(120, 56);
			this.ok.Text = "&OK";
			this.ok.Click += new EventHandler(this.ok_Click);
			this.cancel.DialogResult = DialogResult.Cancel;
			this.cancel.Location = new Point(205, 56);
			this.cancel.Text = "&Cancel";
			this.AcceptButton = this.ok;
			this.CancelButton = this.cancel;
			this.ClientSize = new Size(296, 92);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.timeout);
			this.Controls.Add(this.ok);
			this.Controls.Add(this.cancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Options";
			this.ResumeLayout(false);
		}

		private void ok_Click(object sender, EventArgs e)
		{
			// A parse failure (empty, non-numeric or too large for an int) lands in the catch, and
			// so does a value the setter refuses, such as 2001 or 49.
			try
			{
				MachineOptions.Instance.LibraryTimeoutMilliseconds = int.Parse(this.timeout.Text.Trim());
			}
			catch
			{
				MessageBox.Show("The timeout must be a whole number of milliseconds from 50 to 2000.",
					"Options", MessageBoxButtons.OK, MessageBoxIcon.Error);
				// Leaving DialogResult unset keeps the dialog open for another try, and nothing is
				// saved.
				return;
			}
			MachineOptions.Instance.SaveData();
			this.DialogResult = DialogResult.OK;
		}
	}
}
