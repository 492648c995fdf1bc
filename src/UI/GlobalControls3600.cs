/*
 * A panel of global Model3600 program settings: monitors, input bus, calibration signal,
 * stimulation input and headstage gain. RefreshControls copies the bound program's values into the
 * controls, and each control's event handler writes user changes back to the program. The
 * headstage gain is the exception, since it lives on the instrument configuration and is applied
 * inside a batch update. With no program bound, every input control is disabled.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Configuration;

namespace DRADEREX.Model3500.UI
{
	public class GlobalControls3600 : GlobalControls
	{
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox monitorA;
		private System.Windows.Forms.ComboBox monitorB;
		private System.Windows.Forms.ComboBox commonBus;
		private System.Windows.Forms.ComboBox calGain;
		private System.Windows.Forms.CheckBox calOff;
		private System.Windows.Forms.CheckBox calOn;
		private System.Windows.Forms.ComboBox headStageGain;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.GroupBox busGroupBox;
		private System.Windows.Forms.GroupBox monitorsGroupBox;
		private System.Windows.Forms.GroupBox calSigGroupBox;
		private System.Windows.Forms.GroupBox stimGroupBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.RadioButton stim2;
		private System.Windows.Forms.GroupBox headStageGroupBox;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.RadioButton stim1;

		public override InstrumentType InstrumentType { get { return InstrumentType.Model3600; } }

		/// <summary>
		/// Only Model3600Program instances or null are accepted, which makes the casts to
		/// Model3600Program in this class hold.
		/// </summary>
		public override Program Program
		{
			get { return base.Program; }
			set
			{
				if (value != null && !(value is Model3600Program))
					throw new ArgumentOutOfRangeException();

				base.Program = value;
			}
		}

		public GlobalControls3600()
		{
			//
			// Required for Windows.Forms Class Composition Designer support
			//
			InitializeComponent();

			stim1.BackColor = stimGroupBox.BackColor;

			// The headstage gain choices come from a comma-separated app setting and replace the
			// designer list; if the setting is missing or empty, the only choice is 10.
			string gainopts = System.Configuration.ConfigurationSettings.AppSettings["Model3600HeadstageGainOptions"];

			headStageGain.Items.Clear();
			if (gainopts != null && gainopts.Length > 0)
				headStageGain.Items.AddRange(gainopts.Split(','));
			else
				headStageGain.Items.Add(10);

			// Runs once with no program bound, so the panel starts with its controls disabled.
			RefreshControls();
		}

		#region Component Designer generated code
		/// <summary>
		/// This method is required for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.monitorsGroupBox = new System.Windows.Forms.GroupBox();
			this.monitorB = new System.Windows.Forms.ComboBox();
			this.monitorA = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.busGroupBox = new System.Windows.Forms.GroupBox();
			this.commonBus = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.calSigGroupBox = new System.Windows.Forms.GroupBox();
			this.calOn = new System.Windows.Forms.CheckBox();
			this.label8 = new System.Windows.Forms.Label();
			this.calGain = new System.Windows.Forms.ComboBox();
			this.calOff = new System.Windows.Forms.CheckBox();
			this.stimGroupBox = new System.Windows.Forms.GroupBox();
			this.stim2 = new System.Windows.Forms.RadioButton();
			this.stim1 = new System.Windows.Forms.RadioButton();
			this.panel1 = new System.Windows.Forms.Panel();
			this.headStageGain = new System.Windows.Forms.ComboBox();
			this.headStageGroupBox = new System.Windows.Forms.GroupBox();
			this.label5 = new System.Windows.Forms.Label();
			this.monitorsGroupBox.SuspendLayout();
			this.busGroupBox.SuspendLayout();
			this.calSigGroupBox.SuspendLayout();
			this.stimGroupBox.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// monitorsGroupBox
			// 
			this.monitorsGroupBox.Controls.AddRange(new System.Windows.Forms.Control[] {
																						   this.monitorB,
																						   this.monitorA,
																						   this.label3,
																						   this.label2});
			this.monitorsGroupBox.Location = new System.Drawing.Point(8, 8);
			this.monitorsGroupBox.Name = "monitorsGroupBox";
			this.monitorsGroupBox.Size = new System.Drawing.Size(168, 88);
			this.monitorsGroupBox.TabIndex = 4;
			this.monitorsGroupBox.TabStop = false;
			this.monitorsGroupBox.Text = "Output Monitors";
			// 
			// monitorB
			// 
			this.monitorB.Enabled = false;
			this.monitorB.Items.AddRange(new object[] {
														  "1",
														  "2",
														  "3",
														  "4",
														  "5",
														  "6",
														  "7",
														  "8",
														  "9",
														  "10",
														  "11",
														  "12",
														  "13",
														  "14",
														  "15",
														  "16"});
			this.monitorB.Location = new System.Drawing.Point(72, 56);
			this.monitorB.Name = "monitorB";
			this.monitorB.Size = new System.Drawing.Size(64, 21);
			this.monitorB.TabIndex = 21;
			this.monitorB.SelectedIndexChanged += new System.EventHandler(this.monitorB_SelectedIndexChanged);
			// 
			// monitorA
			// 
			this.monitorA.Enabled = false;
			this.monitorA.Items.AddRange(new object[] {
														  "1",
														  "2",
														  "3",
														  "4",
														  "5",
														  "6",
														  "7",
														  "8",
														  "9",
														  "10",
														  "11",
														  "12",
														  "13",
														  "14",
														  "15",
														  "16"});
			this.monitorA.Location = new System.Drawing.Point(72, 24);
			this.monitorA.Name = "monitorA";
			this.monitorA.Size = new System.Drawing.Size(64, 21);
			this.monitorA.TabIndex = 20;
			this.monitorA.SelectedIndexChanged += new System.EventHandler(this.monitorA_SelectedIndexChanged);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 56);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(56, 23);
			this.label3.TabIndex = 1;
			this.label3.Text = "Monitor B:";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 24);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(56, 23);
			this.label2.TabIndex = 0;
			this.label2.Text = "Monitor A:";
			// 
			// busGroupBox
			// 
			this.busGroupBox.Controls.AddRange(new System.Windows.Forms.Control[] {
																					  this.commonBus,
																					  this.label1});
			this.busGroupBox.Location = new System.Drawing.Point(8, 104);
			this.busGroupBox.Name = "busGroupBox";
			this.busGroupBox.Size = new System.Drawing.Size(168, 56);
			this.busGroupBox.TabIndex = 5;
			this.busGroupBox.TabStop = false;
			this.busGroupBox.Text = "(-) Input Bus";
			// 
			// commonBus
			// 
			this.commonBus.Enabled = false;
			this.commonBus.Items.AddRange(new object[] {
														   "1",
														   "2",
														   "3",
														   "4",
														   "5",
														   "6",
														   "7",
														   "8",
														   "9",
														   "10",
														   "11",
														   "12",
														   "13",
														   "14",
														   "15",
														   "16",
														   "REF"});
			this.commonBus.Location = new System.Drawing.Point(64, 24);
			this.commonBus.Name = "commonBus";
			this.commonBus.Size = new System.Drawing.Size(80, 21);
			this.commonBus.TabIndex = 22;
			this.commonBus.SelectedIndexChanged += new System.EventHandler(this.commonBus_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(48, 23);
			this.label1.TabIndex = 24;
			this.label1.Text = "Source:";
			// 
			// calSigGroupBox
			// 
			this.calSigGroupBox.Controls.AddRange(new System.Windows.Forms.Control[] {
																						 this.calOn,
																						 this.label8,
																						 this.calGain,
																						 this.calOff});
			this.calSigGroupBox.Location = new System.Drawing.Point(8, 168);
			this.calSigGroupBox.Name = "calSigGroupBox";
			this.calSigGroupBox.Size = new System.Drawing.Size(168, 104);
			this.calSigGroupBox.TabIndex = 6;
			this.calSigGroupBox.TabStop = false;
			this.calSigGroupBox.Text = "Calibration Signal";
			// 
			// calOn
			// 
			this.calOn.Appearance = System.Windows.Forms.Appearance.Button;
			this.calOn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.calOn.Location = new System.Drawing.Point(79, 72);
			this.calOn.Name = "calOn";
			this.calOn.Size = new System.Drawing.Size(40, 21);
			this.calOn.TabIndex = 25;
			this.calOn.Text = "ON";
			this.calOn.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.calOn.Click += new System.EventHandler(this.calOn_Click);
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(8, 16);
			this.label8.Name = "label8";
			this.label8.TabIndex = 2;
			this.label8.Text = "(mV p-p)";
			// 
			// calGain
			// 
			this.calGain.Enabled = false;
			this.calGain.Items.AddRange(new object[] {
														 "1",
														 "10",
														 "100",
														 "1000"});
			this.calGain.Location = new System.Drawing.Point(24, 40);
			this.calGain.Name = "calGain";
			this.calGain.Size = new System.Drawing.Size(120, 21);
			this.calGain.TabIndex = 23;
			this.calGain.SelectedIndexChanged += new System.EventHandler(this.calGain_SelectedIndexChanged);
			// 
			// calOff
			// 
			this.calOff.Appearance = System.Windows.Forms.Appearance.Button;
			this.calOff.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.calOff.Location = new System.Drawing.Point(40, 72);
			this.calOff.Name = "calOff";
			this.calOff.Size = new System.Drawing.Size(40, 21);
			this.calOff.TabIndex = 24;
			this.calOff.Text = "OFF";
			this.calOff.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.calOff.Click += new System.EventHandler(this.calOff_Click);
			// 
			// stimGroupBox
			// 
			this.stimGroupBox.BackColor = System.Drawing.SystemColors.Control;
			this.stimGroupBox.Controls.AddRange(new System.Windows.Forms.Control[] {
																					   this.stim2,
																					   this.stim1});
			this.stimGroupBox.Location = new System.Drawing.Point(8, 280);
			this.stimGroupBox.Name = "stimGroupBox";
			this.stimGroupBox.Size = new System.Drawing.Size(168, 80);
			this.stimGroupBox.TabIndex = 7;
			this.stimGroupBox.TabStop = false;
			this.stimGroupBox.Text = "Stimulation Input";
			// 
			// stim2
			// 
			this.stim2.Location = new System.Drawing.Point(16, 48);
			this.stim2.Name = "stim2";
			this.stim2.Size = new System.Drawing.Size(64, 24);
			this.stim2.TabIndex = 3;
			this.stim2.Text = "STIM 2";
			this.stim2.CheckedChanged += new System.EventHandler(this.stim2_CheckedChanged);
			// 
			// stim1
			// 
			this.stim1.Location = new System.Drawing.Point(16, 24);
			this.stim1.Name = "stim1";
			this.stim1.Size = new System.Drawing.Size(72, 24);
			this.stim1.TabIndex = 2;
			this.stim1.Text = "STIM 1";
			this.stim1.CheckedChanged += new System.EventHandler(this.stim1_CheckedChanged);
			// 
			// panel1
			// 
			this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.headStageGroupBox,
																				 this.calSigGroupBox,
																				 this.stimGroupBox});
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(184, 480);
			this.panel1.TabIndex = 8;
			// 
			// headStageGain
			// 
			this.headStageGain.Enabled = false;
			this.headStageGain.Items.AddRange(new object[] {
															   "10",
															   "20"});
			this.headStageGain.Location = new System.Drawing.Point(64, 24);
			this.headStageGain.Name = "headStageGain";
			this.headStageGain.Size = new System.Drawing.Size(72, 21);
			this.headStageGain.TabIndex = 22;
			this.headStageGain.SelectedIndexChanged += new System.EventHandler(this.headStageGain_SelectedIndexChanged);
			// 
			// headStageGroupBox
			// 
			this.headStageGroupBox.Controls.AddRange(new System.Windows.Forms.Control[] {
																							 this.headStageGain,
																							 this.label5});
			this.headStageGroupBox.Location = new System.Drawing.Point(8, 368);
			this.headStageGroupBox.Name = "headStageGroupBox";
			this.headStageGroupBox.Size = new System.Drawing.Size(168, 56);
			this.headStageGroupBox.TabIndex = 8;
			this.headStageGroupBox.TabStop = false;
			this.headStageGroupBox.Text = "Headstage";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(16, 24);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(48, 23);
			this.label5.TabIndex = 24;
			this.label5.Text = "Gain:";
			// 
			// GlobalControls3600
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.busGroupBox,
																		  this.monitorsGroupBox,
																		  this.panel1});
			this.Name = "GlobalControls3600";
			this.Size = new System.Drawing.Size(184, 480);
			this.monitorsGroupBox.ResumeLayout(false);
			this.busGroupBox.ResumeLayout(false);
			this.calSigGroupBox.ResumeLayout(false);
			this.stimGroupBox.ResumeLayout(false);
			this.headStageGroupBox.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Each value is assigned only when it differs from the control, so the change handlers,
		/// which write back to the program, run only for real changes.
		/// </summary>
		protected override void RefreshControls()
		{
			bool	haveProgram;

			if (_program == null)
				haveProgram = false;
			else
			{
				haveProgram = true;

				int	i;

				// The ON and OFF buttons act as a pair: exactly one of them is checked, matching
				// CalSignalOn.
				bool	b = _program.CalSignalOn;
				if (calOn.Checked != b)
					calOn.Checked = b;
				if (calOff.Checked == b)
					calOff.Checked = !b;

				// Combo indexes are stored as-is in the program: calibration gain index 2 shows
				// "100", monitor index 0 shows "1", and bus index 16 shows "REF".
				i = _program.CalibrationGain;
				if (i != calGain.SelectedIndex)
					calGain.SelectedIndex = i;

				i = _program.MonitorA;
				if (i != monitorA.SelectedIndex)
					monitorA.SelectedIndex = i;

				i = _program.MonitorB;
				if (i != monitorB.SelectedIndex)
					monitorB.SelectedIndex = i;

				Model3600Program	prog3600 = (Model3600Program) _program;
				i = prog3600.ReferenceChannel;
				if (i != commonBus.SelectedIndex)
					commonBus.SelectedIndex = i;

				b = prog3600.IsStim1;
				if (b != stim1.Checked)
					stim1.Checked = b;
				if (stim2.Checked == b)
					stim2.Checked = !b;


				// The gain is matched by its text; if no item matches, SelectedItem leaves the
				// index at -1 and the first choice is selected.
				headStageGain.SelectedItem = ((Model3600InstrumentConfig)(_program.Instrument.Configuration)).HeadstageGain.ToString();
				if (headStageGain.SelectedIndex == -1)
					headStageGain.SelectedIndex = 0;
			}


			// A darkened control color marks the checked calibration button
			//  while no program is selected.
			System.Drawing.Color	col = SystemColors.Control;
			// Each channel c becomes c - (255 - c)/2, floored at 0; for example c = 212 gives 212
			// - 43/2 = 212 - 21 = 191.
			col = Color.FromArgb(
				Math.Max(0, col.R - (Byte.MaxValue - col.R)/2),
				Math.Max(0, col.G - (Byte.MaxValue - col.G)/2),
				Math.Max(0, col.B - (Byte.MaxValue - col.B)/2)
				);

			if (calOff.Checked)
			{
				if (haveProgram)
					calOff.BackColor = Color.FromArgb(255, 240, 150);
				else
					calOff.BackColor = col;
			}
			else
				calOff.BackColor = SystemColors.Control;

			if (calOn.Checked)
			{
				if (haveProgram)
					calOn.BackColor = Color.FromArgb(255, 240, 150);
				else
					calOn.BackColor = col;
			}
			else
				calOn.BackColor = SystemColors.Control;
			
			monitorA.Enabled = haveProgram;
			monitorB.Enabled = haveProgram;
			calGain.Enabled = haveProgram;
			calOff.Enabled = haveProgram;
			calOn.Enabled = haveProgram;
			commonBus.Enabled = haveProgram;
			stim1.Enabled = haveProgram;
			stim2.Enabled = haveProgram;
			headStageGain.Enabled = haveProgram;
		}

		private void calOff_Click(object sender, System.EventArgs e)
		{
			if (_program != null)
				_program.CalSignalOn = false;
		}

		private void calOn_Click(object sender, System.EventArgs e)
		{
			if (_program != null)
				_program.CalSignalOn = true;
		}

		private void monitorA_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (_program != null)
				_program.MonitorA = monitorA.SelectedIndex;
		}

		private void monitorB_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (_program != null)
				_program.MonitorB = monitorB.SelectedIndex;
		}

		private void calGain_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (_program != null)
				_program.CalibrationGain = calGain.SelectedIndex;
		}

		private void commonBus_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (_program != null)
				((Model3600Program) _program).ReferenceChannel = commonBus.SelectedIndex;
		}

		private void stim1_CheckedChanged(object sender, System.EventArgs e)
		{
			if (_program != null)
				((Model3600Program) _program).IsStim1 = stim1.Checked;
		}

		private void stim2_CheckedChanged(object sender, System.EventArgs e)
		{
			// STIM 2 checked means IsStim1 is false; this keeps the radio pair and the single
			// program flag in agreement.
			if (_program != null)
				((Model3600Program) _program).IsStim1 = stim2.Checked == false;
		}

		private void headStageGain_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				// If the parse or the update throws, the catch block sets the combo back to the
				// configuration's current gain.
				int	gain = int.Parse(headStageGain.SelectedItem.ToString());

				// The gain is set on the instrument configuration inside a program batch update,
				// and the commit runs even if the assignment throws.
				_program.BeginBatchUpdate();
				try
				{
					((Model3600InstrumentConfig)(_program.Instrument.Configuration)).HeadstageGain = gain;
				}
				finally
				{
					_program.CommitBatchUpdate();
				}

			}
			catch
			{
				headStageGain.SelectedItem = ((Model3600InstrumentConfig)(_program.Instrument.Configuration)).HeadstageGain.ToString();
			}
		}
	}
}
