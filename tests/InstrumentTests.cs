/*
 * Tests the presenter and the instruments against two connected instruments, one of each model,
 * which Rig finds by serial number. Rig.Happen queues something happening at an instrument, and
 * Data.Instruments.Refresh picks it up, called directly or through Rig.Find. Tests that build a
 * presenter store it in the field, so Dispose can deselect its instrument before the shared files
 * are closed.
 */
using System;
using System.IO;
using System.Windows.Forms;
using DRADEREX.Model3500;
using DRADEREX.Model3500.UI;
using Xunit;

namespace DRADEREX.Model3500.Tests
{
	/// <summary>Finding and selecting instruments, saved-program edits, Run and Save On Instrument and the front panel taking control, on the two instruments the device stand-in plays.</summary>
	public class InstrumentTests : IDisposable
	{
		private readonly TestDialogProvider dp = new TestDialogProvider();
		private MainFormPresenter presenter;

		public void Dispose()
		{
			if (presenter != null) presenter.SelectInstrument(null, false);
			Rig.CloseFiles();
		}

		[Fact]
		public void ConnectedInstrumentsAreFoundAndAnUnpluggedOneGoes()
		{
			// Find refreshes the shared collection first, so the result reflects every event
			// queued so far.
			Instrument a = Rig.Find(Rig.Model3500Serial);
			Assert.IsType<P5Instrument>(a);
			Assert.Equal("Rig A", a.Name);
			// This instrument carries customized option labels, read per channel.
			Assert.True(a.Configuration.IsCustomized);
			Assert.Equal("0.3 Hz", a.Configuration.Channels[15].HighPassOptions[0]);
			Assert.Equal("20 k", a.Configuration.Channels[15].GainOptions[12]);

			Instrument b = Rig.Find(Rig.Model3600Serial);
			Assert.IsType<P7Instrument>(b);
			Assert.Equal(InstrumentType.Model3600, b.InstrumentType);
			Assert.Equal("Rig B", b.Name);
			Assert.False(b.Configuration.IsCustomized);
			Assert.Equal(11, b.Configuration.Channels[0].GainOptions.Count);

			// After an unplug, a refresh drops the instrument from the shared collection and
			// leaves one; the plug event brings it back for later tests.
			Rig.Happen(Rig.Model3600Serial, "unplug");
			Assert.Null(Rig.Find(Rig.Model3600Serial));
			Assert.Equal(1, Data.Instruments.Count);
			Rig.Happen(Rig.Model3600Serial, "plug");
			Assert.NotNull(Rig.Find(Rig.Model3600Serial));
		}

		[Fact]
		public void SelectingAnInstrumentTakesControlAndListsItsPrograms()
		{
			Instrument a = Rig.Find(Rig.Model3500Serial);
			// With the front panel in control, the instrument is not remote-controlled until
			// something selects it.
			Rig.Happen(Rig.Model3500Serial, "panel");
			Data.Instruments.Refresh();
			Assert.False(a.IsRemoteControl);

			presenter = new MainFormPresenter(dp, null);
			// Selecting it through the presenter takes control back.
			presenter.SelectInstrument(a, true);
			Assert.True(a.IsRemoteControl);
			// Six programs: index 0 is the running program and 1 to 5 are the saved ones.
			Assert.Equal(6, a.Programs.Length);
			Assert.Equal("Running Program", a.Programs[0].ToString());
			Assert.Equal("Setup 5 (Saved Program #5)", a.Programs[5].ToString());
		}

		[Fact]
		public void UnsavedEditOfASavedProgramIsSavedByYesRevertedByNoAndKeptByCancel()
		{
			presenter = new MainFormPresenter(dp, null);
			Instrument b = Rig.Find(Rig.Model3600Serial);
			presenter.SelectInstrument(b, true);
			Program program = b.Programs[2];
			presenter.SelectProgram(program, true);
			int gain = program.Gain[0];
			// This model has 11 gain options, so modulo 11 keeps the new index in range. The edit
			// marks the program dirty, and its label shows that with a trailing star.
			program.Gain[0] = (gain + 1) % 11;
			Assert.Equal("Setup 2 (Saved Program #2) *", program.ToString());

			dp.Answers.Enqueue(DialogResult.Cancel);
			// Cancel at the save question keeps the changed program selected.
			presenter.SelectProgram(b.Programs[1], true);
			Assert.Same(program, presenter.SelectedProgram);

			dp.Answers.Enqueue(DialogResult.Yes);
			presenter.SelectProgram(b.Programs[1], true);
			Assert.False(program.IsDirty);
			// Yes writes the program to its flash slot, which then reads back the same data.
			Assert.Equal(program.ExportData(), P7Instrument.HW_ReadFlashProgram(b.Handle, 2, ""));

			presenter.SelectProgram(program, true);
			// The old gain now differs from what flash holds, so the program is dirty again. No
			// then reverts it to flash: if gain was 3, flash holds 4 and the program reads 4.
			program.Gain[0] = gain;
			dp.Answers.Enqueue(DialogResult.No);
			presenter.SelectProgram(b.Programs[1], true);
			Assert.False(program.IsDirty);
			Assert.Equal((gain + 1) % 11, program.Gain[0]);
		}

		[Fact]
		public void ExitAsksToSaveTheInstrumentsChangedProgramsAndCancelStopsIt()
		{
			presenter = new MainFormPresenter(dp, null);
			Instrument a = Rig.Find(Rig.Model3500Serial);
			Instrument b = Rig.Find(Rig.Model3600Serial);
			presenter.SelectInstrument(a, true);
			// One saved program on each instrument gets a changed notch.
			a.Programs[3].NotchOn[2] = !a.Programs[3].NotchOn[2];
			presenter.SelectInstrument(b, true);
			b.Programs[3].NotchOn[2] = !b.Programs[3].NotchOn[2];
			bool cancel;

			dp.Answers.Enqueue(DialogResult.Cancel);
			presenter.PrepareToClose(out cancel);
			Assert.True(cancel);
			// Cancel at the first question ends the close at once, so the second program is not
			// asked about.
			Assert.Equal(1, dp.Asked.Count);

			// No answers are queued now, so the provider answers No to both. Two more questions
			// make three, and No reverts both programs.
			presenter.PrepareToClose(out cancel);
			Assert.False(cancel);
			Assert.Equal(3, dp.Asked.Count);
			Assert.False(a.Programs[3].IsDirty || b.Programs[3].IsDirty);
		}

		[Fact]
		public void SaveOnInstrumentDialogShowsTheInstrumentAndProgramItIsGiven()
		{
			Instrument b = Rig.Find(Rig.Model3600Serial);
			using (SelectProgramDialog dialog = new SelectProgramDialog(b, b.Programs[2], false))
			{
				// The dialog is checked through the private list boxes inside its instrument and
				// program lists.
				Assert.Same(b, Rig.Get<ListBox>(Rig.Get<InstrumentList>(dialog, "instrList"), "listBox1").SelectedItem);
				Assert.Same(b.Programs[2], Rig.Get<ListBox>(Rig.Get<ProgramList>(dialog, "programList"), "listBox1").SelectedItem);
			}
		}

		private Program NewFileProgram(IFile file)
		{
			// Each caller gets a fresh presenter, stored in the field so Dispose can reach it.
			presenter = new MainFormPresenter(dp, null);
			App.Files.Add(file);
			presenter.SelectInstrument(file.Instrument, true);
			return presenter.SelectedProgram;
		}

		[Fact]
		public void RunOnInstrumentCopiesTheProgramAndRefusesTheOtherModel()
		{
			Program program = NewFileProgram(new Model3500FileInstrument());
			program.Mode[0] = 2;
			program.MonitorA = 7;
			Instrument a = Rig.Find(Rig.Model3500Serial);

			dp.TargetInstrument = a;
			presenter.RunOnInstrument();
			// Run copies the program into the target's running program and selects that program.
			Assert.Same(a.ActiveProgram, presenter.SelectedProgram);
			Assert.Equal(program.ExportData(), P5Instrument.HW_ReadActiveProgram(a.Handle, ""));

			presenter.SelectProgram(program, true);
			dp.TargetInstrument = Rig.Find(Rig.Model3600Serial);
			// A Model3500 program cannot run on a Model3600 instrument.
			Assert.Throws<ArgumentOutOfRangeException>(() => presenter.RunOnInstrument());
		}

		[Fact]
		public void SaveOnInstrumentWritesTheDataAndNameToTheSlot()
		{
			Program program = NewFileProgram(new Model3600FileInstrument());
			program.Gain[5] = 9;
			Instrument b = Rig.Find(Rig.Model3600Serial);

			dp.TargetProgram = b.Programs[3];
			dp.TargetName = "From file";
			// Save On Instrument takes the slot and the name from the provider.
			presenter.DownloadToInstrument();
			Assert.Same(b.Programs[3], presenter.SelectedProgram);
			Assert.Equal(program.ExportData(), P7Instrument.HW_ReadFlashProgram(b.Handle, 3, ""));
			// The names array counts from 0 while slots count from 1, so slot 3's name is at index
			// 2.
			Assert.Equal("From file", P5Instrument.HW_ReadFlashNames(b.Handle, "")[2]);
		}

		[Fact]
		public void FrontPanelTakingControlDeselectsAndSavesTheChangesToOneFileOnYes()
		{
			// As at the program's start: the presenter is there before the instrument is found.
			presenter = new MainFormPresenter(dp, null);
			// Unplugging and then finding drops the instrument. The one found after plugging in
			// again is therefore new to a presenter that already exists, as at start.
			Rig.Happen(Rig.Model3500Serial, "unplug");
			Rig.Find(Rig.Model3500Serial);
			Rig.Happen(Rig.Model3500Serial, "plug");
			Instrument a = Rig.Find(Rig.Model3500Serial);
			presenter.SelectInstrument(a, true);
			presenter.SelectProgram(a.Programs[1], true);
			bool notch = !a.Programs[1].NotchOn[0];
			a.Programs[1].NotchOn[0] = notch;
			dp.Answers.Enqueue(DialogResult.Yes);
			dp.Filename = Path.GetTempFileName();

			// Losing control deselects the instrument and asks once, with lostControl true and no
			// Cancel allowed; Yes saves the changes to a new file.
			Rig.Happen(Rig.Model3500Serial, "panel");
			Data.Instruments.Refresh();
			Assert.False(a.IsRemoteControl);
			Assert.Null(presenter.SelectedInstrument);
			Assert.Equal(1, dp.Asked.Count);
			Assert.Equal(new object[] { true, a.Programs[1].FullName, false }, (object[])dp.Asked[0]);
			Assert.Equal(1, App.Files.Count);
			// Opening that file makes it the second open file, and it holds the edited notch.
			presenter.OpenFile();
			File.Delete(dp.Filename);
			Assert.Equal(notch, App.Files[1].Program.NotchOn[0]);
		}
	}
}
