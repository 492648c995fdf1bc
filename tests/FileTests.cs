/*
 * Exercises the main window presenter's file handling against the shared App.Files, with a
 * TestDialogProvider that answers every file dialog with one temporary path. xUnit builds a new
 * instance for each test, so each test gets its own path and presenter. Dispose deselects the
 * instrument, closes every open file and deletes the path, leaving the shared state empty for the
 * next test. Round trips save a program under the path, open it again and compare the exported
 * data.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using DRADEREX.Model3500;
using DRADEREX.Model3500.UI;
using Xunit;

namespace DRADEREX.Model3500.Tests
{
	/// <summary>File New, Save As, Open, Close and Exit through the main window's presenter.</summary>
	public class FileTests : IDisposable
	{
		private readonly string path = Path.GetTempFileName();
		private readonly TestDialogProvider dp = new TestDialogProvider();
		private readonly MainFormPresenter presenter;

		public FileTests()
		{
			presenter = new MainFormPresenter(dp, null);
		}

		public void Dispose()
		{
			presenter.SelectInstrument(null, false);
			Rig.CloseFiles();
			File.Delete(path);
		}

		// What File > New does.
		private Program New(IFile file)
		{
			// Adding the file makes its instrument selectable. Selecting that instrument leaves
			// the file's program as the presenter's selected program, which is what New returns.
			App.Files.Add(file);
			presenter.SelectInstrument(file.Instrument, true);
			return presenter.SelectedProgram;
		}

		private void AssertSaveAsThenOpenGivesTheSameProgram(Program program)
		{
			bool cancel;
			dp.Filename = path;
			// The provider returns path as the chosen name, so the save does not wait on a dialog.
			presenter.SaveFile(true, true, out cancel);
			Assert.False(program.IsDirty);

			presenter.OpenFile();
			// Opening appends, so the newest file is the last one in App.Files.
			IFile opened = App.Files[App.Files.Count - 1];
			Assert.Equal(path, opened.Filename);
			Assert.Equal(program.InstrumentType, opened.Program.InstrumentType);
			// ExportData compares every stored setting at once rather than property by property.
			Assert.Equal(program.ExportData(), opened.Program.ExportData());
		}

		[Fact]
		public void Model3500ProgramRoundTripsThroughAFile()
		{
			Model3500Program program = (Model3500Program)New(new Model3500FileInstrument());
			// Several values sit at the ends of their ranges, such as high pass 7 and monitor 15,
			// so a value that did not survive the file would show in the comparison.
			program.HighPass[0] = 7;
			program.LowPass[15] = 2;
			program.Gain[3] = 12;
			program.Mode[4] = 2;
			program.NotchOn[5] = true;
			program.RefOnBus[6] = true;
			program.MonitorA = 15;
			program.CalibrationGain = 3;
			program.CalSignalOn = true;
			program.ReferenceBusIsBNC = false;
			program.StimJoined = true;
			AssertSaveAsThenOpenGivesTheSameProgram(program);
		}

		[Fact]
		public void Model3600ProgramRoundTripsThroughAFile()
		{
			Model3600Program program = (Model3600Program)New(new Model3600FileInstrument());
			program.HighPass[9] = 3;
			program.Gain[10] = 10;
			program.Mode[11] = 1;
			program.RefOnBus[12] = true;
			program.MonitorB = 9;
			program.CalibrationGain = 1;
			program.ReferenceChannel = 16;
			program.IsStim1 = false;
			AssertSaveAsThenOpenGivesTheSameProgram(program);
		}

		[Fact]
		public void SaveAsOfAnInstrumentProgramMakesAFile()
		{
			// This is an instrument's saved program, not a file program. Save As must turn it into
			// a new file, which becomes the first entry in App.Files.
			Instrument b = Rig.Find(Rig.Model3600Serial);
			presenter.SelectInstrument(b, true);
			presenter.SelectProgram(b.Programs[5], true);
			b.Programs[5].EnsureData(); // as the window does when it shows the program
			bool cancel;
			dp.Filename = path;
			presenter.SaveFile(true, true, out cancel);

			IFile file = presenter.SelectedFile;
			Assert.Equal(path, file.Filename);
			Assert.Same(file, App.Files[0]);
			Assert.Equal(b.Programs[5].ExportData(), file.Program.ExportData());
			XmlDocument doc = new XmlDocument();
			doc.Load(path);
			// The root element names the model, which Open reads to choose the program type.
			Assert.Equal("Model3600", doc.DocumentElement.GetAttribute("instrument"));
		}

		[Fact]
		public void DamagedFileReportsEachSettingThatFailed()
		{
			// Four settings are bad: monitorb "x", channel 1 highpass "a" and notch "maybe", and
			// channel 2 highpass "9", beyond the highest index 7.
			File.WriteAllText(path, "<settings instrument=\"Model3500\" monitora=\"3\" monitorb=\"x\" calgain=\"0\""
				+ " calstatus=\"On\" refbus=\"bnc\" stimjoin=\"Stim 1\"><channel number=\"1\" mode=\"1\""
				+ " highpass=\"a\" lowpass=\"1\" gain=\"1\" notch=\"maybe\" reference=\"Bus\" />"
				+ "<channel number=\"2\" mode=\"1\" highpass=\"9\" lowpass=\"1\" gain=\"1\" notch=\"Off\" reference=\"Bus\" /></settings>");
			dp.Filename = path;

			FileParsingException ex = Assert.Throws<FileParsingException>(() => presenter.OpenFile());
			Assert.Equal(4, ex.Errors.Count);
			// A file that reports errors is not added to the open files.
			Assert.Equal(0, App.Files.Count);

			File.WriteAllText(path, "<settings instrument=\"Model9999\" />");
			// An unknown instrument name is refused as a whole rather than setting by setting.
			Assert.Throws<ApplicationException>(() => presenter.OpenFile());

			// A monitor may be given by its option name as well as by its number.
			File.WriteAllText(path, "<settings instrument=\"Model3500\" monitora=\"Channel 3\" monitorb=\"channel 16\" calgain=\"0\""
				+ " calstatus=\"On\" refbus=\"bnc\" stimjoin=\"Stim 1\" />");
			presenter.OpenFile();
			// Option names count from 1 and ignore case, so "Channel 3" gives index 2 and "channel
			// 16" gives 15.
			Assert.Equal(new int[] { 2, 15 }, new int[] { App.Files[0].Program.MonitorA, App.Files[0].Program.MonitorB });
		}

		[Fact]
		public void ASettingOutOfRangeIsRefusedAndLaterChangesAreStillReported()
		{
			Model3600Program program = (Model3600Program)New(new Model3600FileInstrument());
			int changes = 0;
			program.DataChanged += delegate { changes++; };
			// Each refused value is one past a limit: monitors 0 to 15, calibration gain 0 to 3,
			// reference channel up to 16, gain 0 to 10.
			Assert.Throws<ArgumentOutOfRangeException>(() => program.MonitorA = 16);
			Assert.Throws<ArgumentOutOfRangeException>(() => program.MonitorB = -1);
			Assert.Throws<ArgumentOutOfRangeException>(() => program.CalibrationGain = 4);
			Assert.Throws<ArgumentOutOfRangeException>(() => program.ReferenceChannel = 17);
			Assert.Throws<ArgumentOutOfRangeException>(() => program.Gain[0] = 11);
			// A refused set raises no DataChanged and leaves the program clean, and the next valid
			// set still raises exactly one.
			Assert.Equal(0, changes);
			Assert.False(program.IsDirty);

			program.MonitorA = 3;
			Assert.Equal(1, changes);
		}

		[Fact]
		public void ExitAsksToSaveEachChangedFileAndCancelKeepsThemOpen()
		{
			Program changed = New(new Model3600FileInstrument());
			New(new Model3500FileInstrument());
			// Only this program is changed, so closing should ask about it alone.
			changed.MonitorA = 4;
			bool cancel;

			dp.Answers.Enqueue(DialogResult.Cancel);
			presenter.PrepareToClose(out cancel);
			// Cancel stops the close: both files stay open and the edit stays.
			Assert.True(cancel);
			Assert.Equal(2, App.Files.Count);
			Assert.Equal(4, changed.MonitorA);

			dp.Answers.Enqueue(DialogResult.No);
			presenter.PrepareToClose(out cancel);
			Assert.False(cancel);
			Assert.Equal(0, App.Files.Count);
			// No closes every file without saving, and the changed program reads 0. That makes two
			// questions in all, one per close attempt, with none for the unchanged file.
			Assert.Equal(0, changed.MonitorA);
			Assert.Equal(2, dp.Asked.Count);
		}
	}
}
