using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;

using DRADEREX.Model3500.UI;

namespace DRADEREX.Model3500.UI
{
	public class AppContext : ApplicationContext
	{
		private const int splashTime = 1500;
		private const int minSplashTime = 3000;

		private ArrayList mainForms = new ArrayList();

		public AppContext()
		{
			DateTime t0 = DateTime.Now;

			Cursor oldCursor = Cursor.Current;
			Cursor.Current = Cursors.AppStarting;

			Application.DoEvents();

			SplashScreen splash = null;
			MainForm appMainForm = null;

			try
			{
				TimeSpan elapsed;
				int sleepFor;

				try
				{
					// Create, draw, and pump a few messages into the splash screen window so it appears
					splash = new SplashScreen();
					splash.Show();

					Application.DoEvents();

					elapsed = DateTime.Now - t0;
					sleepFor = AppContext.splashTime - (int)elapsed.TotalMilliseconds;
					if (sleepFor > 0)
						Thread.Sleep(sleepFor);
				}
				catch (Exception ex)
				{
					ShowError (ex);
				}

				try
				{
					// Update the splash window message
					splash.SetMessage("Searching for connected instruments ...");

					try
					{
						HardwareProviderFactory.Provider.Configure(MachineOptions.Instance.LibraryTimeoutMilliseconds);
						uint count = HardwareProviderFactory.Provider.GetDeviceCount();

						Thread.Sleep (750);

						if (count > 0)
						{
							splash.SetMessage ("Requesting configuration for " + count.ToString () + (count > 1 ? " instruments..." : " instrument..."));
						}
					}
					catch
					{
						// If this bombs, just go on
					}

					// Create the main form and show it
					appMainForm = CreateMainForm();

					elapsed = DateTime.Now - t0;
					sleepFor = AppContext.minSplashTime - (int)elapsed.TotalMilliseconds;
					if (sleepFor > 0)
						Thread.Sleep(sleepFor);
				}
				catch
				{
					// There is no main form to go on with: the outer catch reports it and ends the start.
					throw;
				}

				try
				{
					splash.Visible = false;
					appMainForm.Show();
					splash.Dispose();
				}
				catch (Exception ex)
				{
					ShowError (ex);
				}

			}
			catch(Exception ex)
			{
				ShowError (ex);
				if (appMainForm != null)
				{
					try
					{
						appMainForm.Close();
					}
					catch { }
				}

				if (splash != null)
				{
					try
					{
						splash.Close();
					}
					catch { }
				}
				
				throw ex;
			}
			finally
			{
				Cursor.Current = oldCursor;
			}
		}

		public MainForm CreateMainForm()
		{
			MainForm newMainForm = new MainForm();
			newMainForm.Closed += new EventHandler(MainForm_Closed);
			mainForms.Add(newMainForm);
			return newMainForm;
		}

		// When the user closes the application, dispose of the library.
		private void MainForm_Closed(object sender, EventArgs e)
		{
			mainForms.Remove(sender);
			if (mainForms.Count == 0)
			{
				HardwareProviderFactory.Provider.Shutdown();
				ExitThread();
			}
		}

		internal static void ShowError (Exception ex)
		{
			MessageBox.Show("An error has occurred. The error message is:\n\n" + ex.Message,
									"Error",
									MessageBoxButtons.OK,
									MessageBoxIcon.Error);
		}
	}
}
