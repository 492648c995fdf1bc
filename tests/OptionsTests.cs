/*
 * Checks that both options dialogs save through their option classes and that a fresh load reads
 * the saved value. Both classes cache a singleton in a private _instance and keep their file in a
 * private path folder. The helpers reach both through reflection.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DRADEREX.Model3500.UI;
using Xunit;

namespace DRADEREX.Model3500.Tests
{
	/// <summary>The driver library timeout and the experiment log's option: edited in their dialogs, saved, read at the next start.</summary>
	public class OptionsTests
	{
		// The options files are the machine's and the user's: each test puts back what was there.
		private static void KeepingFile(Type options, Action test)
		{
			// Calling the Instance getter to learn the folder also loads the options.
			FieldInfo instance = options.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic);
			string file = Path.Combine(Rig.Get<string>(options.GetProperty("Instance",
				BindingFlags.Static | BindingFlags.NonPublic).GetValue(null), "path"), "Options.xml");
			// null marks a file that did not exist, so the finally deletes it rather than writing
			// it back.
			string saved = File.Exists(file) ? File.ReadAllText(file) : null;
			try
			{
				test();
			}
			finally
			{
				if (saved == null) File.Delete(file);
				else File.WriteAllText(file, saved);
				// Clearing the cache makes the next test load the restored file.
				instance.SetValue(null, null);
			}
		}

		private static void NextStart(Type options)
		{
			// Acts as a restart: the next Instance access reads the file from disk.
			options.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		}

		[Fact]
		public void TimeoutIsSavedForTheNextStartAndOutOfRangeIsRefused()
		{
			KeepingFile(typeof(MachineOptions), () =>
			{
				using (ConfigurationOptions dialog = new ConfigurationOptions())
				{
					Rig.Get<TextBox>(dialog, "timeout").Text = "750";
					// The handler is invoked directly. 750 lies inside 50 to 2000, so the handler
					// saves and sets OK.
					Rig.Click(dialog, "ok_Click");
					Assert.Equal(DialogResult.OK, dialog.DialogResult);
				}
				NextStart(typeof(MachineOptions));
				Assert.Equal(750, MachineOptions.Instance.LibraryTimeoutMilliseconds);

				Assert.Throws<ArgumentOutOfRangeException>(() => MachineOptions.Instance.LibraryTimeoutMilliseconds = 2001);
				Assert.Throws<ArgumentOutOfRangeException>(() => MachineOptions.Instance.LibraryTimeoutMilliseconds = 49);
				// Values just outside the range throw and leave the stored 750 in place.
				Assert.Equal(750, MachineOptions.Instance.LibraryTimeoutMilliseconds);
			});
		}

		[Fact]
		public void XmlRootNodeOptionIsKeptForTheUser()
		{
			KeepingFile(typeof(UserOptions), () =>
			{
				bool before = UserOptions.Instance.IncludeXmlRootNodeInExperimentLog;
				using (ExperimentLogOptions dialog = new ExperimentLogOptions())
				{
					Assert.Equal(before, Rig.Get<CheckBox>(dialog, "rootNode").Checked);
					Rig.Get<CheckBox>(dialog, "rootNode").Checked = !before;
					Rig.Click(dialog, "ok_Click");
				}
				NextStart(typeof(UserOptions));
				// Reading after the simulated restart proves the flipped value was written to the
				// file.
				Assert.Equal(!before, UserOptions.Instance.IncludeXmlRootNodeInExperimentLog);
			});
		}
	}
}
