/*
 * Dialog with one check box for whether XML experiment logs get a root node. The box starts from
 * the user's current option. OK writes the box's state into UserOptions, saves the file and closes
 * with OK, while Cancel closes without writing anything.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DRADEREX.Model3500.UI
{
	/// <summary>
	/// Edits the user's experiment log options.
	/// </summary>
	public class ExperimentLogOptions : Form
	{
		private CheckBox rootNode;
		private Button ok;
		private Button cancel;

		public ExperimentLogOptions()
		{
			this.rootNode = new CheckBox();
			this.ok = new Button();
			this.cancel = new Button();
			this.SuspendLayout();
			// Read once at construction, so a change made elsewhere while the dialog is open is
			// not shown.
			this.rootNode.Checked = UserOptions.Instance.IncludeXmlRootNodeInExperimentLog;
			this.rootNode.Location = new Point(16, 16);
			this.rootNode.Size = new Size(264, 24);
			this.rootNode.Text = "Include a root node in XML log files";
			this.ok.Location = new Point(120, 56);
			this.ok.Text = "&OK";
			this.ok.Click += new EventHandler(this.ok_Click);
			this.cancel.DialogResult = DialogResult.Cancel;
			this.cancel.Location = new Point(205, 56);
			this.cancel.Text = "&Cancel";
			this.AcceptButton = this.ok;
			this.CancelButton = this.cancel;
			this.ClientSize = new Size(296, 92);
			this.Controls.Add(this.rootNode);
			this.Controls.Add(this.ok);
			this.Controls.Add(this.cancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Experiment Log Options";
			this.ResumeLayout(false);
		}

		private void ok_Click(object sender, EventArgs e)
		{
			// The option is set before saving, because SaveData writes whatever the in-memory
			// document holds at that moment.
			UserOptions.Instance.IncludeXmlRootNodeInExperimentLog = this.rootNode.Checked;
			UserOptions.Instance.SaveData();
			this.DialogResult = DialogResult.OK;
		}
	}
}
