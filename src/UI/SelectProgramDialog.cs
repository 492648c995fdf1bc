/*
 * Dialog in which the user picks an instrument and, unless limited to the running program, a flash
 * slot and a name for it. The decision state lives in SelectProgramDialogPresenter. Control events
 * forward the user's choices to it, and its change events push the selection back into the
 * instrument list, the program list and the name box, after which RefreshControls re-evaluates
 * what is enabled. Callers read the outcome through SelectedInstrument, SelectedProgram and
 * SelectedName.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace DRADEREX.Model3500.UI
{
	/// <summary>
	/// Summary description for SelectProgramDialog.
	/// </summary>
	public class SelectProgramDialog : System.Windows.Forms.Form
	{
		private InstrumentList instrList;
		private ProgramList programList;
		private System.Windows.Forms.Button OK;
		private System.Windows.Forms.Button Cancel;
		
        private SelectProgramDialogPresenter presenter;
        private Label label1;
        private Label label2;
        private Label labelProgName;
        private TextBox progName;

        public Instrument SelectedInstrument { get { return presenter.SelectedInstrument; } }
        public Program SelectedProgram { get { return presenter.SelectedProgram; } }
        public string SelectedName { get { return presenter.ProgramName; } }

        public SelectProgramDialog(Instrument instr, Program program, bool limitToRunningProgram)
        {
            // The handlers are attached before InitializeComponent, but the presenter is driven
            // only after it, because the handlers touch controls that exist only then.
            presenter = new SelectProgramDialogPresenter(limitToRunningProgram);
            presenter.SelectedInstrumentChanged +=
                new System.EventHandler(presenter_SelectedInstrumentChanged);
            presenter.SelectedProgramChanged +=
                new System.EventHandler(presenter_SelectedProgramChanged);
            presenter.SelectedNameChanged +=
                new System.EventHandler(presenter_SelectedNameChanged);

            InitializeComponent();
            
            // Only hardware instruments are listed in either mode.
            instrList.ShowHardwareOnly = true;

            if (limitToRunningProgram)
                Text = "Select an instrument to run this program ...";
            else {
                Text = "Select an instrument and storage location to save this program ...";
                // Storing a program targets flash slots, so only flash programs are listed.
                programList.ShowFlashOnly = true;
            }
            
            // The instrument is selected first. Its change handler gives the program list that
            // instrument, in which the program is then looked up.
            presenter.SelectInstrument(instr, true);
            presenter.SelectProgram(program, true);
			// Called directly, so the enabled states are set even if no change event fired.
			RefreshControls();
        }

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.instrList = new InstrumentList();
			this.OK = new System.Windows.Forms.Button();
			this.Cancel = new System.Windows.Forms.Button();
			this.programList = new ProgramList();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.labelProgName = new System.Windows.Forms.Label();
            this.progName = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // instrList
            // 
            this.instrList.Location = new System.Drawing.Point(16, 24);
            this.instrList.Name = "instrList";
            this.instrList.Size = new System.Drawing.Size(264, 134);
            this.instrList.TabIndex = 0;
            this.instrList.SelectedInstrumentChanged += new System.EventHandler(this.instrList_SelectedInstrumentChanged);
            // 
            // OK
            // 
            this.OK.Location = new System.Drawing.Point(184, 216);
            this.OK.Name = "OK";
            this.OK.TabIndex = 2;
            this.OK.Text = "&OK";
            this.OK.Click += new System.EventHandler(this.OK_Click);
            // 
            // Cancel
            // 
            this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Cancel.Location = new System.Drawing.Point(312, 216);
            this.Cancel.Name = "Cancel";
            this.Cancel.TabIndex = 3;
            this.Cancel.Text = "&Cancel";
            this.Cancel.Click += new System.EventHandler(this.Cancel_Click);
            // 
            // programList
            // 
            this.programList.Location = new System.Drawing.Point(296, 24);
            this.programList.Name = "programList";
            this.programList.Size = new System.Drawing.Size(272, 134);
            this.programList.TabIndex = 4;
            this.programList.SelectedProgramChanged += new System.EventHandler(this.programList_SelectedProgramChanged);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(16, 8);
            this.label1.Name = "label1";
            this.label1.TabIndex = 5;
            this.label1.Text = "Instruments:";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(296, 8);
            this.label2.Name = "label2";
            this.label2.TabIndex = 6;
            this.label2.Text = "Programs:";
            // 
            // labelProgName
            // 
            this.labelProgName.Location = new System.Drawing.Point(296, 168);
            this.labelProgName.Name = "labelProgName";
            this.labelProgName.TabIndex = 7;
            this.labelProgName.Text = "Program Name:";
            // 
            // progName
            // 
            this.progName.Location = new System.Drawing.Point(376, 168);
            this.progName.Name = "progName";
            this.progName.Size = new System.Drawing.Size(192, 20);
            this.progName.TabIndex = 8;
            this.progName.Text = "";
            this.progName.LostFocus += new System.EventHandler(this.progName_LostFocus);
            // 
            // SelectProgramDialog
            // 
            this.AcceptButton = this.OK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(584, 253);
            this.ControlBox = false;
            this.Controls.Add(this.progName);
            this.Controls.Add(this.labelProgName);
            this.Controls.Add(this.programList);
            this.Controls.Add(this.Cancel);
            this.Controls.Add(this.OK);
            this.Controls.Add(this.instrList);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectProgramDialog";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);

		}
		#endregion

		private void RefreshControls()
		{
            programList.Enabled = presenter.IsProgramListEnabled;
            progName.Enabled = presenter.IsProgramNameEnabled;
            // OK is usable only once the presenter reports a complete selection.
            OK.Enabled = presenter.IsSelectionComplete;
		}

		#region Event Handlers

        private void presenter_SelectedInstrumentChanged(object sender, EventArgs e)
        {
            instrList.SelectedInstrument = presenter.SelectedInstrument;
            programList.Instrument = presenter.SelectedInstrument;
			RefreshControls();
        }
        private void presenter_SelectedProgramChanged(object sender, EventArgs e)
        {
            programList.SelectedProgram = presenter.SelectedProgram;
            RefreshControls();
        }
        void presenter_SelectedNameChanged(object sender, EventArgs e)
        {
            this.progName.Text = presenter.ProgramName;
            RefreshControls();
        }

		private void OK_Click(object sender, System.EventArgs e)
		{
			if (presenter.IsSelectionComplete)
			{
				// The dialog is hidden rather than closed, so the caller can still read the
				// selection through the properties.
				DialogResult = DialogResult.OK;
				Visible = false;
			}
		}
		private void Cancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		private void instrList_SelectedInstrumentChanged(object sender, System.EventArgs e)
		{
			// The presenter's change event then mirrors the choice into the program list and
			// refreshes the controls.
			presenter.SelectInstrument(instrList.SelectedInstrument, true);
		}
		private void programList_SelectedProgramChanged(object sender, System.EventArgs e)
		{
			presenter.SelectProgram(programList.SelectedProgram, true);
		}
		private void progName_LostFocus(object sender, System.EventArgs e)
		{
			// The text is sent only when the box loses focus. The presenter trims it or drops it,
			// and its SelectedNameChanged handler writes the result back into the box.
			presenter.ProgramName = progName.Text;
		}
		#endregion
	}
}
