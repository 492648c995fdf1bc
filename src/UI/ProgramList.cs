/*
 * A list-box user control showing the programs of one Instrument, optionally only its flash
 * programs, and tracking a selected program reported through SelectedProgramChanged. Setting
 * Instrument moves the ProgramListChanged subscription, rebuilds the list, and auto-selects when
 * the instrument has exactly one program. Two reentrancy flags stop BuildProgramList, the
 * SelectedProgram setter and the list box's SelectedValueChanged from recursing into one another.
 * Program-list events from other threads are marshalled onto the control's thread before
 * rebuilding.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace DRADEREX.Model3500.UI
{
	/// <summary>
	/// Summary description for ProgramList.
	/// </summary>
	public class ProgramList : System.Windows.Forms.UserControl
	{
		#region Fields

		private System.Windows.Forms.ListBox listBox1;

		private bool flashOnly = false;
		public bool ShowFlashOnly { get { return flashOnly; }
			// Rebuilds at once. The current selection is kept only if it still passes the filter.
			set { flashOnly = value; BuildProgramList(); }
		}

		/// <summary>
		/// refreshingList guards the rebuild; refreshingSelection guards the SelectedProgram setter
		/// and the list box event it triggers.
		/// </summary>
		private bool refreshingList = false;
		private bool refreshingSelection = false;

        private Instrument _instr = null;
        public Instrument Instrument {
			get { return _instr; }
			set {
				if (value != _instr)
				{
					if (null != _instr)
					{
						_instr.ProgramListChanged -= new EventHandler(Instrument_ProgramListChanged);
					}
					_instr = value;
					listBox1.Items.Clear();
					Program p = null;
					if (null != _instr)
					{
						_instr.ProgramListChanged += new EventHandler(Instrument_ProgramListChanged);
						// An instrument with a single program, such as a file, gets that program
						// selected; otherwise nothing is selected.
						if (1 == _instr.Programs.Length)
							p = _instr.Programs[0];
					}
					BuildProgramList();
					SelectedProgram = p;
					RefreshControls();
				}
			}
		}

		private Program _prog = null;
		public Program SelectedProgram {
			get { return _prog; }
			// Re-entry is ignored, because setting listBox1.SelectedItem raises
			// SelectedValueChanged, which calls back into this setter.
			set { if (!refreshingSelection) {
				refreshingSelection = true;
				try {
					// Worked out before state changes. The event fires only after the list and
					// _prog agree.
					bool raise = value != _prog;
					if (null == value) {
						listBox1.SelectedItem = null;
						_prog = null;
					} else if (listBox1.Items.Contains(value)) {
						listBox1.SelectedItem = value;
						_prog = value;
					} else {
						// The nested SelectedProgram assignment inside the rebuild is ignored
						// while this flag is set. So the second Contains check is what decides.
						BuildProgramList(value);
						if (listBox1.Items.Contains(value)) {
							listBox1.SelectedItem = value;
							_prog = value;
						} else {
                            // The value could not be shown. The event fires only if something was
                            // selected before.
                            raise = null != _prog;
							listBox1.SelectedItem = null;
							_prog = null;
						}
					}
					if (raise) OnSelectedProgramChanged(EventArgs.Empty);
				} finally { refreshingSelection = false; }
			} } }

        #endregion

		public ProgramList()
		{
			InitializeComponent();
			// Guarantee that the control's handle has been created; this
            // is a workaround to a framework bug; see
			// http://support.microsoft.com/kb/319000.
			IntPtr h = listBox1.Handle;

			// There is no instrument yet, so the control starts disabled.
			RefreshControls();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && null != _instr)
				_instr.ProgramListChanged -= new EventHandler(Instrument_ProgramListChanged);
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.listBox1 = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			// 
			// listBox1
			// 
			this.listBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listBox1.Location = new System.Drawing.Point(0, 0);
			this.listBox1.Name = "listBox1";
			this.listBox1.Size = new System.Drawing.Size(150, 147);
			this.listBox1.TabIndex = 0;
			this.listBox1.SelectedValueChanged += new System.EventHandler(this.listBox1_SelectedValueChanged);
			// 
			// ProgramList
			// 
			this.Controls.Add(this.listBox1);
			this.Name = "ProgramList";
			this.ResumeLayout(false);

		}
		#endregion

		private void BuildProgramList() { BuildProgramList(_prog); }
		private void BuildProgramList(Program program)
		{
			if (!refreshingList)
			{
				refreshingList = true;
				try {
					System.Windows.Forms.Cursor save = this.Cursor;
					// DoEvents lets the wait cursor appear before a possibly slow refresh.
					if (Cursors.WaitCursor != save)
					{
						this.Cursor = Cursors.WaitCursor;
						System.Windows.Forms.Application.DoEvents();
					}
					try {
						System.Windows.Forms.ListBox.ObjectCollection col = this.listBox1.Items;
						col.Clear();
						if (null != _instr)
						{
							_instr.RefreshProgramList();
							Program[] programs = _instr.Programs;
							if (programs.Length < 1)
							{
								// A placeholder string that is not a Program. Picking it yields
								// null through the "as Program" cast.
								col.Add("< requesting program list >");
							} else {
								for (int i = 0; i < programs.Length; i++)
								{
									Program p = programs[i];
									if (!flashOnly || p.IsFlashProgram)
										col.Add(p);
								}
								// Reapplies the wanted selection after the rebuild. If the filter
								// hid the program, the selection becomes null.
								this.SelectedProgram = program;
							}
						}
					} finally {
						if (this.Cursor != save)
						{
							this.Cursor = save;
							System.Windows.Forms.Application.DoEvents();
						}
					}
				} finally { refreshingList = false; }
			}
		}

		private void RefreshControls()
		{
			// Disabled when there is no instrument or the instrument has no programs.
			bool enable = null != _instr;
			if (enable)
				enable = _instr.Programs.Length > 0;
			this.Enabled = enable;
		}

		#region Events

		public event EventHandler SelectedProgramChanged;

		#endregion

		#region Event Handlers

		private void Instrument_ProgramListChanged(object sender, System.EventArgs e)
		{
			if (InvokeRequired)
			{
				Invoke(new EventHandler(Instrument_ProgramListChanged),
					new object[] {sender, e});
				return;
			}

			BuildProgramList();
		}
		private void listBox1_SelectedValueChanged(object sender, System.EventArgs e)
		{
            // Clicks that arrive while the setter is running are ignored, since the setter already
            // controls the list box.
            if (!refreshingSelection)
                SelectedProgram = listBox1.SelectedItem as Program;
		}

		#endregion
		#region Event Raisers

		private void OnSelectedProgramChanged(EventArgs e)
		{
			if (null != SelectedProgramChanged)
				SelectedProgramChanged(this, e);
		}

		#endregion
    }
}
