/*
 * Drives the shared main window as a user would, through its private controls and click handlers,
 * and checks the programs and instruments behind them. The window, its presenter and its channel
 * rows come from Rig.Form, whose polling timer is off. Instrument events therefore take effect
 * only when a test refreshes Data.Instruments. Dispose clears the channel selection, deselects the
 * instrument and closes the files, so each test starts from an empty window.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using DRADEREX.Model3500;
using DRADEREX.Model3500.UI;
using Xunit;

namespace DRADEREX.Model3500.Tests
{
	/// <summary>Start, viewing and editing programs, the experiment log window, TTL, the Programs menu, About and Exit in the main window, as a user works it.</summary>
	public class WindowTests : IDisposable
	{
		private readonly MainForm form = Rig.Form;
		private readonly MainFormPresenter presenter = Rig.Get<MainFormPresenter>(Rig.Form, "presenter");
		private readonly Channel[] channels = Rig.Get<Channel[]>(Rig.Form, "channels");

		public void Dispose()
		{
			Rig.Click(form, "DeselectAll_Click");
			presenter.SelectInstrument(null, false);
			Rig.CloseFiles();
		}

		private Program SelectRunningProgram(string serial)
		{
			// Selects the instrument and its running program, whose edits go straight to the
			// instrument.
			Instrument instr = Rig.Find(serial);
			presenter.SelectInstrument(instr, true);
			presenter.SelectProgram(instr.ActiveProgram, true);
			return instr.ActiveProgram;
		}

		[Fact]
		public void StartShowsTheMainWindowAfterTheSplashAndExitEndsTheProgram()
		{
			// Constructing the context runs the start. By the time it returns, the splash is gone
			// and a second main window, separate from the shared one, is shown.
			DRADEREX.Model3500.UI.AppContext context = new DRADEREX.Model3500.UI.AppContext();
			MainForm main = null;
			foreach (Form f in Application.OpenForms)
			{
				Assert.IsNotType<SplashScreen>(f);
				if (f is MainForm && f != form) main = (MainForm)f;
			}
			Assert.True(main.Visible);
			// Its timer is turned off so polling does not run during the message loop.
			Rig.Get<Timer>(main, "timer").Enabled = false;

			// File > Exit clicked while the program runs; the guard ends a run that goes on.
			main.BeginInvoke(new MethodInvoker(delegate { Rig.Click(main, "Menu_File_Exit_Click"); }));
			bool ended = true;
			Timer guard = new Timer();
			guard.Interval = 5000;
			// If Exit has not ended the loop within 5 seconds, the guard ends it and records the
			// failure in ended.
			guard.Tick += delegate { ended = false; context.ExitThread(); };
			guard.Start();
			Application.Run(context);
			guard.Dispose();
			Assert.True(ended);
			// Exit must have closed and disposed the window.
			Assert.True(main.IsDisposed);
		}

		[Fact]
		public void ProgramIsShownInChannelRowsAndModelPanelWithHeadstageGainLabels()
		{
			Program program = SelectRunningProgram(Rig.Model3600Serial);
			ComboBox gain = Rig.Get<ComboBox>(channels[4], "gain");
			Assert.Equal(program.Gain[4], gain.SelectedIndex);
			Assert.Equal(program.HighPass[4], Rig.Get<ComboBox>(channels[4], "highPass").SelectedIndex);
			GlobalControls3600 panel = Rig.Get<GlobalControls3600>(form, "gc36");
			Assert.True(panel.Visible);
			Assert.Equal(program.MonitorB, Rig.Get<ComboBox>(panel, "monitorB").SelectedIndex);
			Assert.Equal(((Model3600Program)program).ReferenceChannel, Rig.Get<ComboBox>(panel, "commonBus").SelectedIndex);
			// Gain labels are built from the headstage gain: with 10 the first option reads "10",
			// and switching to 20 relabels it "20".
			Assert.Equal("10", gain.Items[0]);

			Rig.Get<ComboBox>(panel, "headStageGain").SelectedItem = "20";
			Assert.Equal(20, program.Instrument.Configuration.HeadstageGain);
			Assert.Equal("20", gain.Items[0]);
			// Puts the shared instrument configuration back for later tests.
			Rig.Get<ComboBox>(panel, "headStageGain").SelectedItem = "10";
		}

		[Fact]
		public void ChannelEditReachesEverySelectedChannelAndTheInstrument()
		{
			Program program = SelectRunningProgram(Rig.Model3500Serial);
			int before = program.Gain[0];
			// Modulo 13 keeps the index within the 13 gain options of this model.
			int gain = (before + 1) % 13;
			// Clicking the labels selects rows 2 and 9, so an edit in either row applies to both.
			Rig.Click(channels[2], "channelLabel_Click");
			Rig.Click(channels[9], "channelLabel_Click");

			Rig.Get<ComboBox>(channels[2], "gain").SelectedIndex = gain;
			Rig.Get<CheckBox>(channels[9], "refBus").Checked = true;
			Rig.Click(channels[9], "refBus_Click");

			byte[] data = P5Instrument.HW_ReadActiveProgram(program.Instrument.Handle, "");
			// Each channel takes two bytes. Bits 1 to 4 of the second byte hold the gain and bit 7
			// the reference bus, so row 2 is data[5] and row 9 is data[19]. Row 0's data[1] keeps
			// its old gain and a clear bit 7.
			Assert.Equal(gain, (data[2 * 2 + 1] >> 1) & 0x0F);
			Assert.Equal(gain, (data[2 * 9 + 1] >> 1) & 0x0F);
			Assert.Equal(before, (data[1] >> 1) & 0x0F);
			Assert.Equal(0x80, data[2 * 2 + 1] & 0x80);
			Assert.Equal(0, data[1] & 0x80);
			// An edit to the running program goes straight to the instrument, so nothing is left
			// unsaved.
			Assert.False(program.IsDirty);
		}

		[Fact]
		public void SwitchingProgramsLeavesTheSelectedChannelsAsTheyAre()
		{
			Program program = SelectRunningProgram(Rig.Model3500Serial);
			ComboBox highPass = Rig.Get<ComboBox>(channels[2], "highPass");
			int fifth = program.HighPass[4];
			// Row 2 is changed before any row is selected, so only it changes.
			highPass.SelectedIndex = (fifth + 1) % highPass.Items.Count;
			Rig.Click(channels[2], "channelLabel_Click");
			Rig.Click(channels[4], "channelLabel_Click");

			presenter.SelectProgram(program.Instrument.Programs[1], true);
			presenter.SelectProgram(program, true);
			Assert.Equal(fifth, program.HighPass[4]);
			// Leaving and reselecting the program must not copy row 2's value onto the
			// still-selected row 4.
			Assert.Equal((fifth + 1) % highPass.Items.Count, program.HighPass[2]);
		}

		[Fact]
		public void TtlChangeIsShownAtOnceInTheChannelRowsAndTheList()
		{
			Program program = SelectRunningProgram(Rig.Model3500Serial);
			ListBox list = Rig.Get<ListBox>(Rig.Get<InstrumentList>(form, "instrList"), "listBox1");
			ComboBox stimJoin = Rig.Get<ComboBox>(Rig.Get<GlobalControls3500>(form, "gc35"), "stimJoin");
			bool redrawn = false;
			// Invalidated shows that the instrument list was asked to redraw.
			list.Invalidated += delegate { redrawn = true; };

			Rig.Happen(Rig.Model3500Serial, "ttl on");
			Data.Instruments.Refresh();
			// While TTL is on, each row shows its TTL mode box in place of the normal one, and the
			// instrument's label ends in [TTL]. The program stays selected.
			Assert.True(Rig.Get<ComboBox>(channels[0], "modeTTL").Visible);
			Assert.False(Rig.Get<ComboBox>(channels[0], "mode").Visible);
			Assert.True(redrawn);
			Assert.EndsWith(" [TTL]", program.Instrument.ToString());
			Assert.Same(program, presenter.SelectedProgram);
			// The stim join box shows the Control system color while TTL is on and another color
			// once it is off.
			Assert.Equal(System.Drawing.SystemColors.Control, stimJoin.BackColor);

			Rig.Happen(Rig.Model3500Serial, "ttl off");
			Data.Instruments.Refresh();
			Assert.True(Rig.Get<ComboBox>(channels[0], "mode").Visible);
			Assert.NotEqual(System.Drawing.SystemColors.Control, stimJoin.BackColor);
		}

		[Fact]
		public void GlobalSettingsAreEditedInTheModelPanel()
		{
			// The menu handler creates a new file program and selects it.
			Rig.Click(form, "Menu_File_New_Model3500_Click");
			Model3500Program program = (Model3500Program)presenter.SelectedProgram;
			GlobalControls3500 panel = Rig.Get<GlobalControls3500>(form, "gc35");
			Rig.Get<ComboBox>(panel, "monitorA").SelectedIndex = 12;
			Rig.Get<ComboBox>(panel, "commonBus").SelectedIndex = 0;
			Rig.Get<ComboBox>(panel, "stimJoin").SelectedIndex = 0;
			Rig.Get<ComboBox>(panel, "calGain").SelectedIndex = 2;
			Rig.Click(panel, "calOn_Click");
			// Index 0 of the common bus box means the bus is not the BNC, and index 0 of stim join
			// means joined.
			Assert.Equal(new object[] { 12, false, true, 2, true },
				new object[] { program.MonitorA, program.ReferenceBusIsBNC, program.StimJoined, program.CalibrationGain, program.CalSignalOn });

			Rig.Click(form, "Menu_File_New_Model3600_Click");
			Model3600Program program3600 = (Model3600Program)presenter.SelectedProgram;
			GlobalControls3600 panel3600 = Rig.Get<GlobalControls3600>(form, "gc36");
			// On the other model's panel the common bus index is the reference channel itself, and
			// the second stim button clears IsStim1.
			Rig.Get<ComboBox>(panel3600, "commonBus").SelectedIndex = 3;
			Rig.Get<RadioButton>(panel3600, "stim2").Checked = true;
			Assert.Equal(3, program3600.ReferenceChannel);
			Assert.False(program3600.IsStim1);
		}

		[Fact]
		public void ProgramsMenuTicksTheSelectionAndRefreshReloadsNames()
		{
			Instrument b = Rig.Find(Rig.Model3600Serial);
			presenter.SelectInstrument(b, true);
			presenter.SelectProgram(b.Programs[1], true);
			MenuItem menu = Rig.Get<MenuItem>(form, "programMenu");
			// Invoking the popup handler builds the menu; the item at index 1 is ticked because
			// saved program 1 is selected.
			Rig.Click(form, "Menu_Programs__Popup");
			Assert.Equal(8, menu.MenuItems.Count);
			Assert.True(menu.MenuItems[1].Checked);
			Assert.False(menu.MenuItems[2].Checked);

			// Naming slot 4 directly on the instrument, as from its panel, leaves the cached name
			// stale until Refresh reloads it.
			P5Instrument.HW_SaveActiveProgram(b.Handle, 4, "Named at panel", "");
			Rig.Click(form, "Menu_Programs_Refresh_Click");
			Assert.Equal("Named at panel", b.Programs[4].Name);
		}

		[Fact]
		public void ExperimentLogWindowRecordsProgramChangesAsTheyHappen()
		{
			Program program = SelectRunningProgram(Rig.Model3500Serial);
			ExperimentLogWindow.ShowLogWindow(form);
			// The log window is a single instance, read through its private static field.
			ExperimentLogWindow window = (ExperimentLogWindow)typeof(ExperimentLogWindow)
				.GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			MemoryStream stream = new MemoryStream();
			// What File > New Log > Text log file does once a file is chosen.
			typeof(ExperimentLogWindow).GetField("log", BindingFlags.Instance | BindingFlags.NonPublic)
				.SetValue(window, new TextExperimentLogFile(new GuiTextExperimentLog(window), stream));
			// Starting writes the whole program, every channel, before any change.
			Rig.Call(window, "StartLogging");

			program.NotchOn[11] = !program.NotchOn[11];
			Rig.Call(window, "StopLogging");

			// Start logs every channel; the change logs the one that changed.
			string text = Encoding.UTF8.GetString(stream.ToArray());
			// Only the text after the last instrument header is checked; that is the block the
			// notch change wrote.
			string change = text.Substring(text.LastIndexOf("Model3500 'Rig A' (S/N: 35A0417)"));
			Assert.Contains("\tChannel 12 - ", change);
			// Labels count from 1, so index 11 is Channel 12; only it appears in the change, while
			// the start block lists Channel 11 too.
			Assert.DoesNotContain("\tChannel 11 - ", change);
			Assert.Contains("\tChannel 11 - ", text);
			// The window's own text box shows the same entries as the file.
			Assert.Contains("Logging stopped.", Rig.Get<RichTextBox>(window, "logText").Text);
		}
	}
}
