using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace DRADEREX.Model3500.UI
{
	/// <summary>
	/// Record data of an experiment in a text file.
	/// </summary>
	internal class ExperimentLogWindow : Form, IExperimentLogTextStream
	{
		// This is a "singleton" object, meaning that only one will
		// ever be instantiated in an application at a time.  The private
		// member variable "instance" holds a reference to that single object.
		private static ExperimentLogWindow instance;
		// Log the message using the Experiment Log.
		internal static void LogMessage(string str)
		{
			if (instance != null && instance.IsRunning)
			{
				instance.log.LogMessage(DateTime.Now, str);
			}
		}
		// Log the exception with a custom message using the Experiment Log.
		internal static void LogError(string str, Exception ex)
		{
			if (instance != null && instance.IsRunning)
			{
				instance.log.LogError(DateTime.Now, str, ex);
			}
		}
		// Log the settings of all instruments using the Exeriment log.
		internal static void LogAllInstruments()
		{
			if (instance != null && instance.IsRunning)
			{
				instance.log.LogAllInstruments();
			}
		}
		// Log a single program using the Experiment Log.
		internal static void LogProgram(Program program)
		{
			if (instance != null && instance.IsRunning)
			{
				instance.log.LogProgram(program);
			}
		}
		// Log a singled instrument to the Experiment Log.
		internal static void LogInstrument(Instrument instr)
		{
			if (instance != null && instance.IsRunning)
			{
				instance.log.LogInstrument(instr);
			}
		}
		// Show the window, creating the window object instance if necessary.
		// Only one instance of the window will ever be created, and if it
		// already exists, it will be shown when Show LogWindow is called.
		internal static void ShowLogWindow(MainForm mf)
		{
			lock (typeof(ExperimentLogWindow))
			{
				// If the instance reference has become invalidated, forget about it.
				if (instance != null && instance.IsDisposed)
					instance = null;

				// Create an instance if necessary.
				if (instance == null)
				{
					instance = new ExperimentLogWindow();

					// Position this dialog just inside the right top corner
					// of the main window.
					int x = mf.Location.X + mf.Width; // Default to be just to the right of main window.
					int y = mf.Location.Y; // Default to have the same top as main window.
					Rectangle workingArea = Screen.GetWorkingArea(mf);
					// If out of bounds to the right, move the location left.
					if ((x + instance.Width) > workingArea.Right)
					{
						x = Math.Max(workingArea.Left, workingArea.Right - instance.Width);
					}
					// If out of bounds at the bottom, move the location up.
					if ((y + instance.Height) > workingArea.Bottom)
					{
						y = Math.Max(workingArea.Top, workingArea.Bottom - instance.Height);
					}
					instance.Location = new System.Drawing.Point(x, y);

					// Show it.
					instance.Show();
				}
				// Otherwise, make it visible and bring it to the front.
				else
				{
					instance.Visible = true;
					instance.Activate();
				}
			}
		}


		private ExperimentLog log;

		private bool IsStarted
		{
			get
			{
				if (log == null)
					return false;
				return log.IsStarted;
			}
		}
		private bool IsPaused
		{
			get
			{
				if (log == null)
					return false;
				return log.IsPaused;
			}
		}
		private bool IsRunning
		{
			get
			{
				if (log == null)
					return false;
				return log.IsRunning;
			}
		}


		public ExperimentLogWindow()
		{
			InitializeComponent();
			InitializeMenus();

			RefreshControls();

			Data.Instruments.ListChanged += new EventHandler(Instruments_ListChanged);
			ObserveInstrEvents();
		}


		#region Controls
		
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label status;

		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;

		private System.Windows.Forms.RichTextBox logText;
		private System.Windows.Forms.TextBox newEntryText;
		private System.Windows.Forms.Button addLogEntry;
		private System.Windows.Forms.Button clearText;
		private System.Windows.Forms.Button logInstrSettings;
		
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.status = new System.Windows.Forms.Label();
			this.newEntryText = new System.Windows.Forms.TextBox();
			this.addLogEntry = new System.Windows.Forms.Button();
			this.clearText = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.logText = new System.Windows.Forms.RichTextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.logInstrSettings = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(40, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Status:";
			// 
			// status
			// 
			this.status.Location = new System.Drawing.Point(48, 16);
			this.status.Name = "status";
			this.status.TabIndex = 1;
			this.status.Text = "Stopped";
			// 
			// newEntryText
			// 
			this.newEntryText.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left) 
				| AnchorStyles.Right)));
			this.newEntryText.Location = new System.Drawing.Point(8, 432);
			this.newEntryText.Multiline = true;
			this.newEntryText.Name = "newEntryText";
			this.newEntryText.Size = new System.Drawing.Size(320, 104);
			this.newEntryText.TabIndex = 3;
			this.newEntryText.Text = "";
			// 
			// addLogEntry
			// 
			this.addLogEntry.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right));
			this.addLogEntry.Location = new System.Drawing.Point(344, 432);
			this.addLogEntry.Name = "addLogEntry";
			this.addLogEntry.Size = new System.Drawing.Size(80, 23);
			this.addLogEntry.TabIndex = 4;
			this.addLogEntry.Text = "&Add To Log";
			this.addLogEntry.Click += new System.EventHandler(this.addLogEntry_Click);
			// 
			// clearText
			// 
			this.clearText.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right));
			this.clearText.DialogResult = DialogResult.Cancel;
			this.clearText.Location = new System.Drawing.Point(344, 472);
			this.clearText.Name = "clearText";
			this.clearText.Size = new System.Drawing.Size(80, 23);
			this.clearText.TabIndex = 5;
			this.clearText.Text = "&Clear";
			this.clearText.Click += new System.EventHandler(this.clearText_Click);
			// 
			// label2
			// 
			this.label2.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Left));
			this.label2.Location = new System.Drawing.Point(8, 416);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(160, 23);
			this.label2.TabIndex = 6;
			this.label2.Text = "Add an entry to the log:";
			// 
			// logText
			// 
			this.logText.AcceptsTab = true;
			this.logText.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
				| AnchorStyles.Left) 
				| AnchorStyles.Right)));
			this.logText.BackColor = System.Drawing.SystemColors.Control;
			this.logText.Location = new System.Drawing.Point(8, 64);
			this.logText.Name = "logText";
			this.logText.ReadOnly = true;
			this.logText.Size = new System.Drawing.Size(416, 336);
			this.logText.TabIndex = 7;
			this.logText.Text = "";
			this.logText.WordWrap = false;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 48);
			this.label3.Name = "label3";
			this.label3.TabIndex = 8;
			this.label3.Text = "Experiment log:";
			// 
			// logInstrSettings
			// 
			this.logInstrSettings.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right));
			this.logInstrSettings.Location = new System.Drawing.Point(344, 512);
			this.logInstrSettings.Name = "logInstrSettings";
			this.logInstrSettings.Size = new System.Drawing.Size(80, 23);
			this.logInstrSettings.TabIndex = 9;
			this.logInstrSettings.Text = "Log &Settings";
			this.logInstrSettings.Click += new System.EventHandler(this.logInstrSettings_Click);
			// 
			// ExperimentLogWindow
			// 
			this.AcceptButton = this.addLogEntry;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.clearText;
			this.ClientSize = new System.Drawing.Size(432, 549);
			this.Controls.Add(this.logInstrSettings);
			this.Controls.Add(this.logText);
			this.Controls.Add(this.newEntryText);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.clearText);
			this.Controls.Add(this.addLogEntry);
			this.Controls.Add(this.status);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label3);
			this.Name = "ExperimentLogWindow";
			this.StartPosition = FormStartPosition.Manual;
			this.Text = "Experiment Log - Northwind Labware";
			this.ResumeLayout(false);

		}
		
		#endregion


		#region Menus

		private void InitializeMenus()
		{
			MainMenu mm = new MainMenu();
			this.Menu = mm;
			mm.MenuItems.Add(this.InitializeMenus_File());
			mm.MenuItems.Add(this.InitializeMenus_Log());
			mm.MenuItems.Add(this.InitializeMenus_Tools());
		}


		private MenuItem InitializeMenus_File()
		{
			MenuItem menu = new MenuItem("&File");
			menu.Popup += new EventHandler(Menu_File__Popup);

			MenuItem subMenu = new MenuItem("&New Log");

			MenuItem subSubMenu = new MenuItem("&Text log file...");
			subSubMenu.Click +=new EventHandler(Menu_File_NewText_Click);
			subMenu.MenuItems.Add(subSubMenu);

			subSubMenu = new MenuItem("&XML log file...");
			subSubMenu.Click +=new EventHandler(Menu_File_NewXml_Click);
			subMenu.MenuItems.Add(subSubMenu);

			menu.MenuItems.Add(subMenu);
			
			subMenu = new MenuItem("&Close Log");
			subMenu.Click += new EventHandler(Menu_File_Close_Click);
			menu.MenuItems.Add(subMenu);

			menu.MenuItems.Add("-");

			subMenu = new MenuItem("&Hide");
			subMenu.Click += new EventHandler(Menu_File_Hide_Click);
			menu.MenuItems.Add(subMenu);


			return menu;
		}

		private void Menu_File__Popup(object sender, EventArgs e)
		{
			Menu.MenuItemCollection menus = ((MenuItem) sender).MenuItems;
			bool started = IsStarted;
			menus[0].Enabled = !started;
			menus[1].Enabled = started;
		}

		private void Menu_File_NewText_Click(object sender, EventArgs e)
		{
			// Select and create a log file.
			bool cancel;
			FileStream fs = CreateNewLogFile(true, out cancel);
			// Allow a new log to be started if the user selected a filename.
			if (!cancel)
			{
				ExperimentLog gui = new GuiTextExperimentLog(this);
				log = new TextExperimentLogFile(gui, fs);
				StartLogging();
			}
		}

		private void Menu_File_NewXml_Click(object sender, EventArgs e)
		{
			// Select and create a log file.
			bool cancel;
			FileStream fs = CreateNewLogFile(false, out cancel);
			// Allow a new log to be started if the user selected a filename.
			if (!cancel)
			{
				ExperimentLog gui = new GuiTextExperimentLog(this);
				log = new XmlExperimentLogFile(gui, fs, 
					UserOptions.Instance.IncludeXmlRootNodeInExperimentLog);
				StartLogging();
			}
		}

		private void Menu_File_Close_Click(object sender, EventArgs e)
		{
			StopLogging();
		}

		private void Menu_File_Hide_Click(object sender, EventArgs e)
		{
			Visible = false;
		}


		private MenuItem InitializeMenus_Log()
		{
			MenuItem menu = new MenuItem("&Log");
			menu.Popup += new EventHandler(Menu_Log__Popup);

			MenuItem subMenu = new MenuItem("&Pause");
			subMenu.Click += new EventHandler(Menu_Log_Pause_Click);
			menu.MenuItems.Add(subMenu);

			subMenu = new MenuItem("&Resume");
			subMenu.Click += new EventHandler(Menu_Log_Resume_Click);
			menu.MenuItems.Add(subMenu);

			return menu;
		}

		private void Menu_Log__Popup(object sender, EventArgs e)
		{
			Menu.MenuItemCollection menus = ((MenuItem) sender).MenuItems;
			menus[0].Enabled = (IsStarted && !IsPaused);
			menus[1].Enabled = (IsStarted && IsPaused);
		}

		private void Menu_Log_Pause_Click(object sender, EventArgs e)
		{
			PauseLogging();
		}

		private void Menu_Log_Resume_Click(object sender, EventArgs e)
		{
			ResumeLogging();
		}


		private MenuItem InitializeMenus_Tools()
		{
			MenuItem menu = new MenuItem("&Tools");

			MenuItem subMenu = new MenuItem("&Options...");
			subMenu.Click += new EventHandler(Menu_Tools_Options_Click);
			menu.MenuItems.Add(subMenu);

			return menu;
		}

		private void Menu_Tools_Options_Click(object sender, EventArgs e)
		{
			ExperimentLogOptions dlog = new ExperimentLogOptions();
			dlog.ShowDialog();
		}


		#endregion


		// Dispose
		protected override void Dispose(bool disposing)
		{
			Data.Instruments.ListChanged -= new EventHandler(Instruments_ListChanged);
			try
			{
				try
				{
					StopLogging();
				}
				catch
				{}
			}
			finally
			{
				log = null;
			}

			base.Dispose (disposing);
		}


		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// Cancel the close, hide the window.
			e.Cancel = true;
			this.Visible = false;

			// Allow base behavior as well.
			base.OnClosing (e);
		}


		protected override void OnClosed(EventArgs e)
		{
			StopLogging();
	
			// Allow base behaviro as well
			base.OnClosed (e);
		}


		private void ObserveInstrEvents()
		{
			InstrumentCollection instrs = Data.Instruments;
			lock (instrs.SyncRoot)
			{
				foreach (Instrument instr in instrs)
				{
					if (instr.IsRemoteControl)
					{
						Program program = instr.ActiveProgram;
						if (program != null)
						{
							program.DataChanged -= new EventHandler(program_DataChanged);
							program.DataChanged += new EventHandler(program_DataChanged);
	
							instr.ConfigurationChanged -= new EventHandler(instrument_ConfigurationChanged);
							instr.ConfigurationChanged += new EventHandler(instrument_ConfigurationChanged);
	
							LogProgram(program);
						}
					}
	
					instr.StatusChanged -= new EventHandler(instrument_StatusChanged);
					instr.StatusChanged += new EventHandler(instrument_StatusChanged);
				}
			}
		}


		#region Instrument Management


		private void RefreshControls()
		{
			bool runningAndNotPaused = IsStarted && !IsPaused;
			this.newEntryText.Enabled = runningAndNotPaused;
			this.addLogEntry.Enabled = runningAndNotPaused;
			this.clearText.Enabled = runningAndNotPaused;
			this.logInstrSettings.Enabled = runningAndNotPaused;
		}

		private void StartLogging()
		{
			if (log != null)
			{
				this.log.Start(DateTime.Now);
				this.status.Text = "Started";
			}
			RefreshControls();
		}

		private void StopLogging()
		{
			if (log != null)
			{
				log.Stop(DateTime.Now);
				log.Close();
				log = null;
				this.status.Text = "Stopped";
			}
			RefreshControls();
		}

		private void PauseLogging()
		{
			if (log != null)
			{
				this.log.Pause(DateTime.Now);
				this.status.Text = "Paused";
			}
			RefreshControls();
		}

		private void ResumeLogging()
		{
			if (log != null)
			{
				this.log.Resume(DateTime.Now);
				this.status.Text = "Started";
			}
			RefreshControls();
		}


		// Create a new file to save data.  Return null if user selects Cancel.
		private FileStream CreateNewLogFile(bool textFile, out bool cancel)
		{
			FileStream fs = null;

			StringBuilder buf = new StringBuilder();
			buf.Append("ExperimentLog.");
			buf.Append(DateTime.Now.ToString("s").Replace(':', '.'));

			SaveFileDialog dialog = new SaveFileDialog();
			try
			{
				dialog.AddExtension = true;
				dialog.CheckFileExists = false;
				dialog.CheckPathExists = true;
				dialog.DereferenceLinks = true;
				dialog.FileName = buf.ToString();
				dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				dialog.OverwritePrompt = true;
				dialog.RestoreDirectory = true;
				dialog.Title = "Select a filename to create an Experiment Log file...";
				if (textFile)
				{
					dialog.DefaultExt = "txt";
					dialog.Filter = "Plain text (*.txt)|*.txt|All files|*.*";
				}
				else
				{
					dialog.DefaultExt = "xml";
					dialog.Filter = "XML data file (*.xml)|*.xml|All files|*.*";
				}

				// They may have canceled out.
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					// Create the file.
					try
					{
						fs = File.Create(dialog.FileName);
						cancel = false;
						return fs;
					}
					catch (Exception ex)
					{
						// If there was an error, cancel the file...
						try { fs.Close(); } catch {}
						fs = null;
						cancel = true;
						MessageBox.Show("Error: " + ex.Message);
					}
				}
				else
					cancel = true;
			}
			finally
			{
				if (dialog != null)
					dialog.Dispose();
			}

			return fs;
		}


		private void addLogEntry_Click(object sender, EventArgs e)
		{
			string message = this.newEntryText.Text.Trim();
			if (message.Length > 0)
				LogMessage(message);
			this.newEntryText.Text = String.Empty;
		}

		private void clearText_Click(object sender, EventArgs e)
		{
			this.newEntryText.Text = String.Empty;
		}

		private void logInstrSettings_Click(object sender, EventArgs e)
		{
			LogAllInstruments();
		}


		private void LogHardwareInstrument(Instrument instr)
		{
			// This function is (especially) called by an instrument's
			// changed event, the change may not have been a configuration
			// change by the user, but one by the instrument software.
			// So it may be wise to make sure it was a configuration change.

			if (instr != null)
			{
				if (instr.IsRemoteControl)
				{
					Program program = instr.ActiveProgram;
					if (program != null)
					{
						program.DataChanged -= new EventHandler(program_DataChanged);
						program.DataChanged += new EventHandler(program_DataChanged);
						LogProgram(program);
					}
				}
				else
				{
					LogInstrument(instr);
				}
			}
		}


		private void instrument_StatusChanged(object sender, EventArgs e)
		{
			LogHardwareInstrument(sender as Instrument);
		}

		private void instrument_ConfigurationChanged(object sender, EventArgs e)
		{
			LogHardwareInstrument(sender as Instrument);
		}

		private void program_DataChanged(object sender, EventArgs e)
		{
			// See note in LogHardwareInstrument.
			Program program = sender as Program;
			if (program != null)
				LogProgram(program);
		}


		private void Instruments_ListChanged(object sender, EventArgs e)
		{
			ObserveInstrEvents();
		}


		#endregion
		#region IExperimentLogTextStream Members

		void IExperimentLogTextStream.Close()
		{
		}

		void IExperimentLogTextStream.LogSingleLine(string str)
		{
			((IExperimentLogTextStream) this).LogMultiLine(new string[] {str});
		}

		void IExperimentLogTextStream.LogMultiLine(string[] str)
		{
			// Create a string and separator each line.
			StringBuilder buf = new StringBuilder();
			foreach (string s in str)
			{
				buf.Append(s);
				buf.Append("\r\n");
			}
			// Write the entire string to the experiment log window.
			this.logText.Focus();
			this.logText.AppendText(buf.ToString());
			// Scroll to the bottom.
			this.logText.SelectionStart = this.logText.Text.Length;
			this.logText.SelectionLength = 0;
			this.logText.ScrollToCaret();
			this.newEntryText.Focus();
		}

		#endregion
	}
}
