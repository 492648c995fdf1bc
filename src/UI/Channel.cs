/*
 * Shows and edits one channel's settings of a Program as a single row of controls. Assigning
 * Program subscribes the row to change events from the program and its instrument; those events
 * refill the option lists and re-sync the controls from the program's per-channel fields. User
 * edits go the other way through SetInt32Field or SetBoolField. These write the field inside a
 * batch update and, when this row is selected, copy the value to every channel the shared
 * enumerator yields. ChannelNumber must be set before Program, because both refresh paths index by
 * it.
 */
using System;
using System.Collections;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using DRADEREX.Model3500.UI;

namespace DRADEREX.Model3500.UI
{
	public class Channel : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// -1 means unset, and the ChannelNumber getter throws while it holds.
		/// </summary>
		private int chNum = -1;
		private Program _program = null;

		private System.Windows.Forms.Panel panel;
		private System.Windows.Forms.ComboBox lowPass;
		private System.Windows.Forms.ComboBox gain;
		private System.Windows.Forms.CheckBox notch;
		private System.Windows.Forms.Label channelLabel;
		private System.Windows.Forms.ComboBox highPass;
		private System.Windows.Forms.CheckBox refCh;
		private System.Windows.Forms.CheckBox refBus;
		private System.Windows.Forms.ComboBox mode;
		private System.Windows.Forms.ComboBox modeTTL;

		/// <summary>
		/// Shared with the other rows. It yields the channel numbers, cast to int, that also
		/// receive a change made in this row while it is selected.
		/// </summary>
		private IEnumerator _selectedChannels;
		private bool selected = false;
		private bool hovering = false;
		/// <summary>
		/// Guard flags that keep mode_SelectedIndexChanged and modeTTL_SelectedIndexChanged from
		/// re-entering themselves while a write is under way.
		/// </summary>
		private bool modeUpdating = false;
		private bool modeTTLUpdating = false;

		public int ChannelNumber
		{
			get
			{
				if (-1 == chNum)
					throw new InvalidOperationException();
				return chNum;
			}

			// Values outside 0 to 15 are ignored without error. The label is one-based: 0 shows as
			// "Channel 1", 15 as "Channel 16".
			set
			{
				if ((value >= 0) && (value <= 15))
				{
					chNum = value;
					value++;
					channelLabel.Text = "Channel " + value.ToString();
				}
			}
		}

		public Program Program
		{
			get
			{
				return _program;
			}
			
			// Handlers are detached from the old program and its instrument before the new one is
			// wired, so the row stops reacting to a program it no longer shows. Assigning null
			// leaves the controls disabled by RefreshControls.
			set
			{
				if (value != _program)
				{
					if (_program != null)
					{
						_program.DataChanged -= new EventHandler(program_DataChanged);
						_program.Instrument.ConfigurationChanged -= new EventHandler (instrument_ConfigurationChanged);
						_program.Instrument.StatusChanged -= new EventHandler (instrument_StatusChanged);
					}

					_program = value;

					if (_program != null)
					{
						_program.DataChanged += new EventHandler(program_DataChanged);
						_program.Instrument.ConfigurationChanged += new EventHandler (instrument_ConfigurationChanged);
						_program.Instrument.StatusChanged += new EventHandler (instrument_StatusChanged);
						RefreshConfigSettings ();
					}

					RefreshControls();
				}
			}
		}

		public bool Hovering
		{
			get
			{
				return hovering;
			}

			set
			{
				if (value != hovering)
				{
					hovering = value;
					RefreshBackground();
				}
			}
		}

		public bool Selected
		{
			get
			{
				return selected;
			}

			set
			{
				if (value != selected)
				{
					selected = value;
					RefreshBackground();
				}
			}
		}

		public Channel(IEnumerator selectedChannels)
		{
			if (null == selectedChannels)
				throw new ArgumentNullException();
			_selectedChannels = selectedChannels;

			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			modeTTL.BackColor = SystemColors.Control;

			// With no program yet, this disables the controls and hides the TTL mode box.
			RefreshControls ();
		}

		private void InitializeComponent()
		{
			this.channelLabel = new System.Windows.Forms.Label();
			this.panel = new System.Windows.Forms.Panel();
			this.modeTTL = new System.Windows.Forms.ComboBox();
			this.refBus = new System.Windows.Forms.CheckBox();
			this.refCh = new System.Windows.Forms.CheckBox();
			this.mode = new System.Windows.Forms.ComboBox();
			this.notch = new System.Windows.Forms.CheckBox();
			this.gain = new System.Windows.Forms.ComboBox();
			this.lowPass = new System.Windows.Forms.ComboBox();
			this.highPass = new System.Windows.Forms.ComboBox();
			this.panel.SuspendLayout();
			this.SuspendLayout();
			// 
			// channelLabel
			// 
			this.channelLabel.Cursor = System.Windows.Forms.Cursors.Hand;
			this.channelLabel.Location = new System.Drawing.Point(8, 4);
			this.channelLabel.Name = "channelLabel";
			this.channelLabel.Size = new System.Drawing.Size(64, 23);
			this.channelLabel.TabIndex = 0;
			this.channelLabel.Text = "label1";
			this.channelLabel.Click += new System.EventHandler(this.channelLabel_Click);
			// 
			// panel
			// 
			this.panel.Controls.Add(this.modeTTL);
			this.panel.Controls.Add(this.refBus);
			this.panel.Controls.Add(this.refCh);
			this.panel.Controls.Add(this.mode);
			this.panel.Controls.Add(this.notch);
			this.panel.Controls.Add(this.gain);
			this.panel.Controls.Add(this.lowPass);
			this.panel.Controls.Add(this.highPass);
			this.panel.Controls.Add(this.channelLabel);
			this.panel.Location = new System.Drawing.Point(0, 0);
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size(549, 29);
			this.panel.TabIndex = 2;
			// 
			// modeTTL
			// 
			this.modeTTL.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.modeTTL.ItemHeight = 13;
			this.modeTTL.Items.AddRange(new object[] {
														 "OFF",
														 "REC",
														 "STIM"});
			this.modeTTL.Location = new System.Drawing.Point(481, 4);
			this.modeTTL.Name = "modeTTL";
			this.modeTTL.Size = new System.Drawing.Size(56, 21);
			this.modeTTL.TabIndex = 9;
			this.modeTTL.SelectedIndexChanged += new System.EventHandler(this.modeTTL_SelectedIndexChanged);
			// 
			// refBus
			// 
			this.refBus.Appearance = System.Windows.Forms.Appearance.Button;
			this.refBus.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.refBus.Location = new System.Drawing.Point(429, 4);
			this.refBus.Name = "refBus";
			this.refBus.Size = new System.Drawing.Size(40, 21);
			this.refBus.TabIndex = 7;
			this.refBus.Text = "BUS";
			this.refBus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.refBus.Click += new System.EventHandler(this.refBus_Click);
			// 
			// refCh
			// 
			this.refCh.Appearance = System.Windows.Forms.Appearance.Button;
			this.refCh.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.refCh.Location = new System.Drawing.Point(390, 4);
			this.refCh.Name = "refCh";
			this.refCh.Size = new System.Drawing.Size(40, 21);
			this.refCh.TabIndex = 6;
			this.refCh.Text = "CH";
			this.refCh.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.refCh.Click += new System.EventHandler(this.refCh_Click);
			// 
			// mode
			// 
			this.mode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.mode.ItemHeight = 13;
			this.mode.Items.AddRange(new object[] {
													  "OFF",
													  "REC",
													  "STIM"});
			this.mode.Location = new System.Drawing.Point(481, 4);
			this.mode.Name = "mode";
			this.mode.Size = new System.Drawing.Size(56, 21);
			this.mode.TabIndex = 8;
			this.mode.SelectedIndexChanged += new System.EventHandler(this.mode_SelectedIndexChanged);
			// 
			// notch
			// 
			this.notch.Appearance = System.Windows.Forms.Appearance.Button;
			this.notch.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.notch.Location = new System.Drawing.Point(332, 4);
			this.notch.Name = "notch";
			this.notch.Size = new System.Drawing.Size(48, 21);
			this.notch.TabIndex = 5;
			this.notch.Text = "OFF";
			this.notch.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.notch.Click += new System.EventHandler(this.notch_Click);
			// 
			// gain
			// 
			this.gain.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.gain.Items.AddRange(new object[] {
													 "2",
													 "4",
													 "10",
													 "20",
													 "50",
													 "100",
													 "200",
													 "500",
													 "1k",
													 "2k",
													 "5k",
													 "10k",
													 "20k"});
			this.gain.Location = new System.Drawing.Point(248, 4);
			this.gain.Name = "gain";
			this.gain.Size = new System.Drawing.Size(72, 21);
			this.gain.TabIndex = 4;
			this.gain.SelectedIndexChanged += new System.EventHandler(this.gain_SelectedIndexChanged);
			// 
			// lowPass
			// 
			this.lowPass.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.lowPass.Items.AddRange(new object[] {
														 "100 Hz",
														 "300 Hz",
														 "500 Hz",
														 "1 kHz",
														 "3 kHz",
														 "5 kHz",
														 "10 kHz",
														 "20 kHz"});
			this.lowPass.Location = new System.Drawing.Point(164, 4);
			this.lowPass.Name = "lowPass";
			this.lowPass.Size = new System.Drawing.Size(72, 21);
			this.lowPass.TabIndex = 3;
			this.lowPass.SelectedIndexChanged += new System.EventHandler(this.lowPass_SelectedIndexChanged);
			// 
			// highPass
			// 
			this.highPass.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.highPass.ItemHeight = 13;
			this.highPass.Items.AddRange(new object[] {
														  "0.3 Hz",
														  "1 Hz",
														  "3 Hz",
														  "10 Hz",
														  "30 Hz",
														  "100 Hz",
														  "300 Hz",
														  "500 Hz"});
			this.highPass.Location = new System.Drawing.Point(80, 4);
			this.highPass.Name = "highPass";
			this.highPass.Size = new System.Drawing.Size(72, 21);
			this.highPass.TabIndex = 2;
			this.highPass.SelectedIndexChanged += new System.EventHandler(this.highPass_SelectedIndexChanged);
			// 
			// Channel
			// 
			this.Controls.Add(this.panel);
			this.Name = "Channel";
			this.Size = new System.Drawing.Size(549, 29);
			this.panel.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Replaces the high pass, low pass and gain lists with the options this channel's
		/// configuration offers, so combo indexes line up with the program's stored indexes. refCh
		/// reads CH or GND by instrument type; any other type keeps the current text.
		/// </summary>
		private void RefreshConfigSettings ()
		{
			if (_program != null)
			{
				ChannelConfig chan_cfg = _program.Instrument.Configuration.Channels [chNum];

				highPass.Items.Clear ();
				highPass.Items.AddRange ((string [])chan_cfg.HighPassOptions.ToArray (typeof (string)));

				lowPass.Items.Clear ();
				lowPass.Items.AddRange ((string [])chan_cfg.LowPassOptions.ToArray (typeof (string)));

				gain.Items.Clear ();
				gain.Items.AddRange ((string [])chan_cfg.GainOptions.ToArray (typeof (string)));

				switch (_program.InstrumentType)
				{
					case InstrumentType.Model3500:
						refCh.Text = "CH";
						break;

					case InstrumentType.Model3600:
						refCh.Text = "GND";
						break;
				}
			}
		}

		private void RefreshControls()
		{
			bool programLoaded, ttlOn;

			if (null == _program)
			{
				programLoaded = false;
				ttlOn = false;
			}
			else
			{
				programLoaded = true;

				Instrument device;
				device = _program.Instrument;
				if (null == device)
					ttlOn = false;
				else
					ttlOn = device.IsTTLOn;

				int i;
				bool b;

				// Each control is written only when it differs. Setting SelectedIndex raises
				// SelectedIndexChanged, and SetInt32Field's equality check then skips the
				// write-back.
				i = _program.HighPass[chNum];
				if (i != highPass.SelectedIndex)
					highPass.SelectedIndex = i;

				i = _program.LowPass[chNum];
				if (i != lowPass.SelectedIndex)
					lowPass.SelectedIndex = i;

				i = _program.Gain[chNum];
				if (i != gain.SelectedIndex)
					gain.SelectedIndex = i;

				b = _program.NotchOn[chNum];
				if (b != notch.Checked)
					notch.Checked = b;

				// refCh and refBus behave as a pair of exclusive buttons: refCh always shows the
				// opposite of RefOnBus.
				b = _program.RefOnBus[chNum];
				if (b != refBus.Checked)
					refBus.Checked = b;
				if (b == refCh.Checked)
					refCh.Checked = !b;

				// Both mode boxes get the same index. Only one is visible, chosen below by whether
				// the instrument reports TTL on.
				i = _program.Mode[chNum];
				if (i != mode.SelectedIndex)
					mode.SelectedIndex = i;

				if (i != modeTTL.SelectedIndex)
					modeTTL.SelectedIndex = i;
			}

			channelLabel.Enabled = 
			mode.Enabled = 
			highPass.Enabled =
			lowPass.Enabled =
			gain.Enabled = programLoaded;

			mode.Visible = !(ttlOn && programLoaded);
			modeTTL.Visible = ttlOn && programLoaded;

			// Dimmed highlight for checked buttons when no program is loaded. Each colour
			// component c becomes c - (255 - c) / 2, floored at 0; for example, 240 becomes 240 -
			// 7 = 233.
			Color c = SystemColors.Control;
			c = Color.FromArgb (Math.Max (0, (int)c.R - (0xFF - (int)c.R) / 2), Math.Max (0, (int)c.G - (0xFF - (int)c.G) / 2), Math.Max (0, (int)c.B - (0xFF - (int)c.B) / 2));

			notch.Enabled = programLoaded;
			if (notch.Checked)
			{
				notch.Text = "ON";
				// Pale yellow marks an active setting while a program is loaded.
				notch.BackColor = programLoaded ? Color.FromArgb (255, 240, 150) : c;
			}
			else
			{
				notch.Text = "OFF";
				notch.BackColor = SystemColors.Control;
			}

			refCh.Enabled = refBus.Enabled = programLoaded;
			refCh.BackColor = refCh.Checked ? (programLoaded ? Color.FromArgb(255, 240, 150) : c) : SystemColors.Control;
			refBus.BackColor = refBus.Checked ? (programLoaded ? Color.FromArgb(255, 240, 150) : c) : SystemColors.Control;

			// Pumps pending window messages so the updated controls repaint at once, which also
			// lets other queued events run inside this call.
			Application.DoEvents ();
		}

		private void RefreshBackground()
		{
			// Only the selected state changes the row colour.
			if (selected)
				panel.BackColor = Color.FromArgb(176, 208, 243);
			else
				panel.BackColor = SystemColors.Control;
		}

		private void SetInt32Field (Program.Int32Field f, int val)
		{
			// A row shown anew already holds the value; only a user's change reaches the selected rows.
			if (null != _program && f [chNum] != val)
			{
				// Batching lets the program commit all the channel writes as one update. The
				// finally block commits even if a write throws.
				_program.BeginBatchUpdate ();
				try
				{
					f [chNum] = val;
					if (Selected)
					{
						// The shared enumerator is reset before each walk, because an earlier walk
						// may have left it at the end.
						_selectedChannels.Reset ();
						while (_selectedChannels.MoveNext ())
						{
							int ch_num = (int)_selectedChannels.Current;
							f [ch_num] = val;
						}
					}
				}
				finally
				{
					_program.CommitBatchUpdate ();
				}
			}
		}

		/// <summary>
		/// Unlike SetInt32Field, this writes even when the value is unchanged and has no null
		/// check, so callers must test _program first.
		/// </summary>
		private void SetBoolField (Program.BoolField f, bool val)
		{
			_program.BeginBatchUpdate ();
			try
			{
				f[chNum] = val;
				if (Selected)
				{
					_selectedChannels.Reset ();
					while (_selectedChannels.MoveNext ())
					{
						int ch_num = (int)_selectedChannels.Current;
						f [ch_num] = val;
					}
				}
			}
			finally
			{
				_program.CommitBatchUpdate ();
			}
		}

		#region Events

		private void program_DataChanged(object sender, EventArgs e)
		{
			RefreshControls();
		}

		private void instrument_ConfigurationChanged (object sender, EventArgs e)
		{
			RefreshConfigSettings ();
			RefreshControls ();
		}

		private void instrument_StatusChanged (object sender, EventArgs e)
		{
			RefreshControls ();
		}

		#endregion

		#region UI Event Handlers

		private void channelLabel_Click(object sender, System.EventArgs e)
		{
			// Clicking the label toggles the row's selection, which here only repaints its
			// background.
			Selected = !selected;
		}

		private void notch_Click(object sender, System.EventArgs e)
		{
			if (null != _program)
			{
				// By the time Click runs, the button has already toggled Checked, so the new state
				// is what gets written.
				SetBoolField (_program.NotchOn, notch.Checked);
			}
		}

		private void refCh_Click(object sender, System.EventArgs e)
		{
			if (null != _program)
			{
				// CH and BUS both write RefOnBus: CH clears it and BUS sets it.
				SetBoolField (_program.RefOnBus, false);
			}
		}

		private void refBus_Click(object sender, System.EventArgs e)
		{
			if (null != _program)
			{
				SetBoolField (_program.RefOnBus, true);
			}
		}

		private void gain_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (null != _program)
			{
				SetInt32Field (_program.Gain, gain.SelectedIndex);
			}
		}

		private void lowPass_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (null != _program)
			{
				SetInt32Field (_program.LowPass, lowPass.SelectedIndex);
			}
		}

		private void highPass_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (null != _program)
			{
				SetInt32Field (_program.HighPass, highPass.SelectedIndex);
			}
		}

		private void mode_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The flag drops a nested SelectedIndexChanged raised while this write is in progress.
			if (!modeUpdating)
			{
				modeUpdating = true;
				try
				{
					if (null != _program)
					{
						SetInt32Field (_program.Mode, mode.SelectedIndex);
					}
				}
				finally
				{
					modeUpdating = false;
				}
			}
		}

		private void modeTTL_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (!modeTTLUpdating)
			{
				modeTTLUpdating = true;
				try
				{
					if (null != _program)
					{
						SetInt32Field (_program.Mode, modeTTL.SelectedIndex);
					}
				}
				finally
				{
					modeTTLUpdating = false;
				}
			}
		}
		#endregion
	}
}
