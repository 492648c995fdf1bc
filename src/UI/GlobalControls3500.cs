/*
 * A Windows Forms user control that shows and edits the global settings of a model 3500 program:
 * output monitors A and B, the common reference bus, the calibration signal and its gain, and how
 * the stimulation inputs are joined. Edits travel through event handlers that write a combo index
 * or an on/off state into the attached program. RefreshControls reads those values back into the
 * controls and changes a selection only where it differs. With no program attached, every input is
 * disabled.
 */
using System;
using Drawing = System.Drawing;
using Forms = System.Windows.Forms;

namespace DRADEREX.Model3500.UI
{
	#region GlobalControls3500 class

	/// <summary>
	/// User interface control for the global portions of model 35xx programs.
	/// </summary>
	public class GlobalControls3500 : GlobalControls
	{
		#region Constuctors

		/// <summary>
		/// Default constructor.
		/// </summary>
		public GlobalControls3500()
		{
			// The controls must exist before RefreshControls runs, because it reads and sets their
			// state.
			InitializeComponent();
			RefreshControls();
		}

		#endregion
		#region Wizard Panel stuff

		private Forms.Label label2;
		private Forms.Label label3;
		/// <summary>
		/// The monitor combos hold items "1" to "16" at indices 0 to 15, and that zero-based index
		/// is what passes to and from MonitorA and MonitorB.
		/// </summary>
		private Forms.ComboBox monitorA;
		private Forms.ComboBox monitorB;
		private Forms.ComboBox commonBus;
		private Forms.ComboBox calGain;
		private Forms.CheckBox calOff;
		private Forms.CheckBox calOn;
		private Forms.Label label5;
		private Forms.Label label6;
		private Forms.Label label7;
		private Forms.Label label8;
		private Forms.ComboBox stimJoin;
		private Forms.Panel panel1;
		private Forms.GroupBox busGroupBox;
		private Forms.GroupBox monitorsGroupBox;
		private Forms.GroupBox calSigGroupBox;
		private Forms.GroupBox stimGroupBox;

		/// <summary>
		/// Initializes the structure of the control.
		/// </summary>
		private void InitializeComponent()
		{
			this.monitorsGroupBox = new Forms.GroupBox();
			this.monitorB = new Forms.ComboBox();
			this.monitorA = new Forms.ComboBox();
			this.label3 = new Forms.Label();
			this.label2 = new Forms.Label();
			this.busGroupBox = new Forms.GroupBox();
			this.commonBus = new Forms.ComboBox();
			this.calSigGroupBox = new Forms.GroupBox();
			this.calOn = new Forms.CheckBox();
			this.label8 = new Forms.Label();
			this.calGain = new Forms.ComboBox();
			this.calOff = new Forms.CheckBox();
			this.stimGroupBox = new Forms.GroupBox();
			this.label7 = new Forms.Label();
			this.label6 = new Forms.Label();
			this.label5 = new Forms.Label();
			this.stimJoin = new Forms.ComboBox();
			this.panel1 = new Forms.Panel();
			this.monitorsGroupBox.SuspendLayout();
			this.busGroupBox.SuspendLayout();
			this.calSigGroupBox.SuspendLayout();
			this.stimGroupBox.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// monitorsGroupBox
			// 
			this.monitorsGroupBox.Controls.Add(this.monitorB);
			this.monitorsGroupBox.Controls.Add(this.monitorA);
			this.monitorsGroupBox.Controls.Add(this.label3);
			this.monitorsGroupBox.Controls.Add(this.label2);
			this.monitorsGroupBox.Location = new Drawing.Point(8, 8);
			this.monitorsGroupBox.Name = "monitorsGroupBox";
			this.monitorsGroupBox.Size = new Drawing.Size(168, 88);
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
			this.monitorB.Location = new Drawing.Point(72, 56);
			this.monitorB.Name = "monitorB";
			this.monitorB.Size = new Drawing.Size(64, 21);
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
			this.monitorA.Location = new Drawing.Point(72, 24);
			this.monitorA.Name = "monitorA";
			this.monitorA.Size = new Drawing.Size(64, 21);
			this.monitorA.TabIndex = 20;
			this.monitorA.SelectedIndexChanged += new System.EventHandler(this.monitorA_SelectedIndexChanged);
			// 
			// label3
			// 
			this.label3.Location = new Drawing.Point(16, 56);
			this.label3.Name = "label3";
			this.label3.Size = new Drawing.Size(56, 23);
			this.label3.TabIndex = 1;
			this.label3.Text = "Monitor B:";
			// 
			// label2
			// 
			this.label2.Location = new Drawing.Point(16, 24);
			this.label2.Name = "label2";
			this.label2.Size = new Drawing.Size(56, 23);
			this.label2.TabIndex = 0;
			this.label2.Text = "Monitor A:";
			// 
			// busGroupBox
			// 
			this.busGroupBox.Controls.Add(this.commonBus);
			this.busGroupBox.Location = new Drawing.Point(8, 104);
			this.busGroupBox.Name = "busGroupBox";
			this.busGroupBox.Size = new Drawing.Size(168, 56);
			this.busGroupBox.TabIndex = 5;
			this.busGroupBox.TabStop = false;
			this.busGroupBox.Text = "Common Reference Bus";
			// 
			// commonBus
			// 
			this.commonBus.Enabled = false; 
			this.commonBus.Items.AddRange(new object[] {
					 "Amplifier Ground",
					 "External Reference BNC"});
			this.commonBus.Location = new Drawing.Point(12, 24);
			this.commonBus.Name = "commonBus";
			this.commonBus.Size = new Drawing.Size(144, 21);
			this.commonBus.TabIndex = 22;
			this.commonBus.SelectedIndexChanged += new System.EventHandler(this.commonBus_SelectedIndexChanged);
			// 
			// calSigGroupBox
			// 
			this.calSigGroupBox.Controls.Add(this.calOn);
			this.calSigGroupBox.Controls.Add(this.label8);
			this.calSigGroupBox.Controls.Add(this.calGain);
			this.calSigGroupBox.Controls.Add(this.calOff);
			this.calSigGroupBox.Location = new Drawing.Point(8, 168);
			this.calSigGroupBox.Name = "calSigGroupBox";
			this.calSigGroupBox.Size = new Drawing.Size(168, 104);
			this.calSigGroupBox.TabIndex = 6;
			this.calSigGroupBox.TabStop = false;
			this.calSigGroupBox.Text = "Calibration Signal";
			// 
			// calOn
			// 
			this.calOn.Appearance = Forms.Appearance.Button;
			this.calOn.FlatStyle = Forms.FlatStyle.Flat;
			this.calOn.Location = new Drawing.Point(79, 72);
			this.calOn.Name = "calOn";
			this.calOn.Size = new Drawing.Size(40, 21);
			this.calOn.TabIndex = 25;
			this.calOn.Text = "ON";
			this.calOn.TextAlign = Drawing.ContentAlignment.MiddleCenter;
			this.calOn.Click += new System.EventHandler(this.calOn_Click);
			// 
			// label8
			// 
			this.label8.Location = new Drawing.Point(8, 16);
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
			this.calGain.Location = new Drawing.Point(24, 40);
			this.calGain.Name = "calGain";
			this.calGain.Size = new Drawing.Size(120, 21);
			this.calGain.TabIndex = 23;
			this.calGain.SelectedIndexChanged += new System.EventHandler(this.calGain_SelectedIndexChanged);
			// 
			// calOff
			// 
			this.calOff.Appearance = Forms.Appearance.Button;
			this.calOff.FlatStyle = Forms.FlatStyle.Flat;
			this.calOff.Location = new Drawing.Point(40, 72);
			this.calOff.Name = "calOff";
			this.calOff.Size = new Drawing.Size(40, 21);
			this.calOff.TabIndex = 24;
			this.calOff.Text = "OFF";
			this.calOff.TextAlign = Drawing.ContentAlignment.MiddleCenter;
			this.calOff.Click += new System.EventHandler(this.calOff_Click);
			// 
			// stimGroupBox
			// 
			this.stimGroupBox.Controls.Add(this.label7);
			this.stimGroupBox.Controls.Add(this.label6);
			this.stimGroupBox.Controls.Add(this.label5);
			this.stimGroupBox.Controls.Add(this.stimJoin);
			this.stimGroupBox.Location = new Drawing.Point(8, 280);
			this.stimGroupBox.Name = "stimGroupBox";
			this.stimGroupBox.Size = new Drawing.Size(168, 80);
			this.stimGroupBox.TabIndex = 7;
			this.stimGroupBox.TabStop = false;
			this.stimGroupBox.Text = "Stimulation Inputs";
			// 
			// label7
			// 
			this.label7.Location = new Drawing.Point(64, 24);
			this.label7.Name = "label7";
			this.label7.Size = new Drawing.Size(42, 23);
			this.label7.TabIndex = 3;
			this.label7.Text = "STIM 1";
			// 
			// label6
			// 
			this.label6.Location = new Drawing.Point(8, 48);
			this.label6.Name = "label6";
			this.label6.Size = new Drawing.Size(56, 23);
			this.label6.TabIndex = 2;
			this.label6.Text = "Ch 9 - 16:";
			this.label6.TextAlign = Drawing.ContentAlignment.TopRight;
			// 
			// label5
			// 
			this.label5.Location = new Drawing.Point(8, 24);
			this.label5.Name = "label5";
			this.label5.Size = new Drawing.Size(56, 23);
			this.label5.TabIndex = 1;
			this.label5.Text = "Ch 1 - 8:";
			this.label5.TextAlign = Drawing.ContentAlignment.TopRight;
			// 
			// stimJoin
			// 
			this.stimJoin.Enabled = false; 
			this.stimJoin.Items.AddRange(new object[] {
					 "STIM 1",
					 "STIM 2"});
			this.stimJoin.Location = new Drawing.Point(64, 48);
			this.stimJoin.Name = "stimJoin";
			this.stimJoin.Size = new Drawing.Size(72, 21);
			this.stimJoin.TabIndex = 26;
			this.stimJoin.SelectedIndexChanged += new System.EventHandler(this.stimJoin_SelectedIndexChanged);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.calSigGroupBox);
			this.panel1.Controls.Add(this.stimGroupBox);
			this.panel1.Location = new Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new Drawing.Size(184, 480);
			this.panel1.TabIndex = 8;
			// 
			// GlobalControls3500
			// 
			this.Controls.Add(this.busGroupBox);
			this.Controls.Add(this.monitorsGroupBox);
			this.Controls.Add(this.panel1);
			this.Name = "GlobalControls3500";
			this.Size = new Drawing.Size(184, 480);
			this.monitorsGroupBox.ResumeLayout(false);
			this.busGroupBox.ResumeLayout(false);
			this.calSigGroupBox.ResumeLayout(false);
			this.stimGroupBox.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion
		#region Properties

		/// <summary>
		/// Instrument that owns this control.
		/// </summary>
		/// <value>
		/// Model 3500.
		/// </value>
		public override InstrumentType InstrumentType
		{
			get { return InstrumentType.Model3500; }
		}

		/// <summary>
		/// Gets or sets the <see cref="Program"/> associated with this control.
		/// </summary>
		/// <value>
		/// <see cref="Model3500Program"/> or <see langword="null"/>.  When set your program type is checked.
		/// </value>
		/// <exception cref="ArgumentOutOfRangeException">Value is not of a correct type.</exception>
		/// <seealso cref="DRADEREX.Model3500"/>
		/// <seealso cref="Model3500Program"/>
		public override Program Program
		{
			get { return base.Program; }
			set
			{
				// Null is accepted so the control can be detached. Any other program type is
				// rejected, which is what makes the Model3500Program casts in this class succeed.
				if ((value != null) && !(value is Model3500Program))
				{
					throw new ArgumentOutOfRangeException();
				}
				base.Program = value;
			}
		}

		#endregion
		#region Supporting methods

		/// <summary>
		/// Update the information displayed on the controls.
		/// </summary>
		protected override void RefreshControls()
		{
			bool enable;
			int select;
			bool onoff;
			Model3500Program amp;
			Instrument inst;

			if (_program != null)
			{
				enable = true;

				onoff = _program.CalSignalOn;
				// calOn and calOff are always set to opposite states, so the two buttons act as
				// one toggle.
				if (calOn.Checked != onoff)
				{
					calOn.Checked = onoff;
				}
				if (calOff.Checked == onoff)
				{
					calOff.Checked = !onoff;
				}

				select = _program.CalibrationGain;
				if (select != calGain.SelectedIndex)
				{
					// Changing SelectedIndex raises SelectedIndexChanged, whose handler writes the
					// same value back into the program.
					calGain.SelectedIndex = select;
				}

				select = _program.MonitorA;
				if (select != monitorA.SelectedIndex)
				{
					monitorA.SelectedIndex = select;
				}
				select = _program.MonitorB;
				if (select != monitorB.SelectedIndex)
				{
					monitorB.SelectedIndex = select;
				}

				amp = (Model3500Program)_program;
				// Index 1 is "External Reference BNC" and index 0 is "Amplifier Ground", which
				// matches the test in commonBus_SelectedIndexChanged.
				select = amp.ReferenceBusIsBNC ? 1 : 0;
				if (select != commonBus.SelectedIndex)
				{
					commonBus.SelectedIndex = select;
				}

				// The mapping is inverted: joined selects index 0 ("STIM 1") and separate selects
				// index 1 ("STIM 2").
				select = amp.StimJoined ? 0 : 1;
				if (select != stimJoin.SelectedIndex)
				{
					stimJoin.SelectedIndex = select;
				}

				inst = _program.Instrument;
				if (inst != null)
				{
					// When TTL is on, stimJoin gets the plain control color; otherwise it borrows
					// monitorA's background.
					if (inst.IsTTLOn)
					{
						stimJoin.BackColor = Drawing.SystemColors.Control;
					}
					else
					{
						stimJoin.BackColor = monitorA.BackColor;
					}
				}

			}
			else
			{
				enable = false;
			}

			Drawing.Color col = Drawing.SystemColors.Control;
			// Each channel drops by half its distance from 255, floored at 0. For example, a
			// channel of 240 gives 240 - 15/2 = 233 in integer math.
			col = Drawing.Color.FromArgb(Math.Max(0, col.R - (255 - col.R) / 2),
										 Math.Max(0, col.G - (255 - col.G) / 2),
										 Math.Max(0, col.B - (255 - col.B) / 2));
			// A checked button shows pale yellow while enabled and the darker shade while
			// disabled; an unchecked button shows the plain control color.
			if (calOff.Checked)
			{
				calOff.BackColor = enable ? Drawing.Color.FromArgb(255, 240, 150) : col;
			}
			else
			{
				calOff.BackColor = Drawing.SystemColors.Control;
			}
			if (calOn.Checked)
			{
				calOn.BackColor = enable ? Drawing.Color.FromArgb(255, 240, 150) : col;
			}
			else
			{
				calOn.BackColor = Drawing.SystemColors.Control;
			}

			monitorA.Enabled =
				monitorB.Enabled =
				calGain.Enabled =
				calOff.Enabled =
				calOn.Enabled =
				commonBus.Enabled =
				stimJoin.Enabled = enable;

		}

		/// <summary>
		/// Turn calibration input off.
		/// </summary>
		private void calOff_Click(object sender, System.EventArgs e)
		{
			// Clicks with no program attached change nothing in the model.
			if (_program != null)
			{
				_program.CalSignalOn = false;
			}
		}

		/// <summary>
		/// Turn calibration input on.
		/// </summary>
		private void calOn_Click(object sender, System.EventArgs e)
		{
			if (_program != null)
			{
				_program.CalSignalOn = true;
			}
		}

		/// <summary>
		/// Change the front panel monitor A.
		/// </summary>
		private void monitorA_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (_program != null)
			{
				_program.MonitorA = monitorA.SelectedIndex;
			}
		}

		/// <summary>
		/// Change the front panel monitor B.
		/// </summary>
		private void monitorB_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (_program != null)
			{
				_program.MonitorB = monitorB.SelectedIndex;
			}
		}

		/// <summary>
		/// Change the calibration gain.
		/// </summary>
		private void calGain_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (_program != null)
			{
				_program.CalibrationGain = calGain.SelectedIndex;
			}
		}

		/// <summary>
		/// Change the common reference bus.
		/// </summary>
		private void commonBus_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Index 1 means the BNC reference; any other index, including -1 for no selection,
			// means amplifier ground.
			if (_program != null)
			{
				((Model3500Program)_program).ReferenceBusIsBNC = 1 == commonBus.SelectedIndex;
			}
		}

		/// <summary>
		/// Change whether STIM 1 and 2 are joined to STIM 1.
		/// </summary>
		private void stimJoin_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (_program != null)
			{
				((Model3500Program)_program).StimJoined = 0 == stimJoin.SelectedIndex;
			}
		}

		#endregion
	}

	#endregion
}
