/*
 * Main window of the amplifier control panel: it shows the selected instrument or open file, that
 * source's programs, sixteen channel rows and a model-specific global settings panel. All
 * selection and the run and save work go through MainFormPresenter. The form forwards list clicks,
 * menu clicks and button clicks to it, and redraws when it raises SelectedInstrumentChanged or
 * SelectedProgramChanged. The form in turn serves as the presenter's IDialogProvider for save
 * prompts, file dialogs and target pickers. A two-second timer polls the presenter, and the
 * Instruments and Programs menus are rebuilt from current data each time they open.
 */
namespace DRADEREX.Model3500.UI
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Drawing;
    using System.Reflection;
    using System.Text;
    using System.Windows.Forms;

    /// <summary>
    /// Passed to the presenter both as its view and as its IDialogProvider, so the presenter can
    /// raise prompts and file dialogs through the public methods further down.
    /// </summary>
    public class MainForm : Form, IDialogProvider
    {
        /// <summary>
        /// Menu entry for one open file; rebuilt on every Instruments menu popup, so its check mark
        /// matches the selection at that moment.
        /// </summary>
        private class FileMenuItem : MenuItem
        {
            private MainForm form;
            private IFile file;
            public FileMenuItem(IFile file, MainForm form) : base(file.ToString())
            {
                this.file = file;
                this.form = form;
                // Compared with the presenter's SelectedFile, not its SelectedInstrument, so the
                // file entry is ticked when that file is the current source.
                this.Checked = this.form.presenter.SelectedFile == file;
            }

            protected override void OnClick(EventArgs e)
            {
                base.OnClick (e);
                // Files are selected through their Instrument, so choosing a file goes down the
                // same presenter path as choosing a connected instrument.
                this.form.presenter.SelectInstrument(this.file.Instrument, true);
            }
        }


        /// <summary>
        /// Menu entry for one connected instrument; ticked when it is the presenter's
        /// SelectedInstrument, and a click selects it through the presenter.
        /// </summary>
        private class InstrumentMenuItem : MenuItem
        {
            private MainForm form;
            private Instrument instr;
            public InstrumentMenuItem(Instrument instr, MainForm form) : base(instr.ToString())
            {
                this.instr = instr;
                this.form = form;
                this.Checked = (this.form.presenter.SelectedInstrument == instr);
            }

            protected override void OnClick(EventArgs e)
            {
                base.OnClick (e);
                this.form.presenter.SelectInstrument(this.instr, true);
            }
        }


        /// <summary>
        /// Menu entry for one program of the selected instrument; a click goes through
        /// presenter.SelectProgram, whose change event updates the program list and the channel
        /// display.
        /// </summary>
        private class ProgramMenuItem : MenuItem
        {
            private MainForm form;
            private Program program;

            public ProgramMenuItem(Program prog, MainForm form) :
                base(prog.ToString())
            {
                this.form = form;
                this.program = prog;
                this.Checked = form.presenter.SelectedProgram == prog;
            }

            protected override void OnClick(EventArgs e)
            {
                base.OnClick (e);
                this.form.presenter.SelectProgram(this.program, true);
            }
        }


        private ChannelLabels chLabels;
        private MenuItem fileMenu = null;
        private MenuItem instrMenu = null;
        private MenuItem programMenu = null;
        private System.Windows.Forms.Label label1;
        private InstrumentList instrList;
        private System.Windows.Forms.GroupBox channelsBox;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.Label label4;
        private ProgramList programList;
        private System.Windows.Forms.Button DownloadToInstrument;
        private System.Windows.Forms.Button RunOnInstrument;
        private System.Windows.Forms.Button SelectAll;
        private System.Windows.Forms.Button DeselectAll;
        private System.Windows.Forms.ToolTip toolTip;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer timer;
        /// <summary>
        /// Re-entrancy guard for timer_Tick: the presenter's refresh may pump messages, and a
        /// second tick must not start while one is still in progress.
        /// </summary>
        private bool timerTickRunning = false;
        /// <summary>
        /// Once a tick has failed, every later tick returns at once, so a broken link to an
        /// instrument produces one error box rather than one every two seconds.
        /// </summary>
        private bool timerErrorOccurred = false;
        private MainFormPresenter presenter;
        /// <summary>
        /// The sixteen channel rows, indexed by channel number; SelectedChannelsEnumerator reads
        /// this array directly.
        /// </summary>
        private Channel[] channels;
        /// <summary>
        /// Whichever of gc35 and gc36 is visible right now; only one is shown at a time, and both
        /// sit at the same location.
        /// </summary>
        private GlobalControls globalControls;
        private GlobalControls3500 gc35;
        private GlobalControls3600 gc36;

        public MainForm()
        {
            // Created before InitializeComponent, so the handlers below are attached before any
            // control exists.
            this.presenter = new MainFormPresenter(this, this);
            this.presenter.SelectedInstrumentChanged +=
                new EventHandler(presenter_SelectedInstrumentChanged);
            this.presenter.SelectedProgramChanged +=
                new EventHandler(presenter_SelectedProgramChanged);

            //
            // Required for Windows Form Designer support
            //
            this.InitializeComponent();
            // Channels and global controls must exist before DisplayProgram, because it writes the
            // program into every channel and into globalControls.
            InitializeChannels();
            InitializeGlobalControls();
            this.InitializeMenus();

            // Button enablement depends on the instrument list, so every change to that list
            // re-runs RefreshControls.
            Data.Instruments.ListChanged +=
                new EventHandler(Data_Instruments_ListChanged);

            // Shows whatever program the presenter starts with; this may be null, which clears all
            // rows and the global panel.
            this.DisplayProgram(this.presenter.SelectedProgram);
            this.RefreshControls();

            // Polling is switched on last, so the first RefreshData only runs once the form is
            // fully built.
            timer.Enabled = true;
        }


        /// <summary>
        ///		Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Both model panels are built once, stacked at the same spot and then switched by
        /// visibility instead of being recreated.
        /// </summary>
        private void InitializeGlobalControls()
        {
            gc35 = new GlobalControls3500();
            gc35.Location = new System.Drawing.Point(576, 160);
            gc35.Size = new System.Drawing.Size(176, 480);
            this.Controls.Add(gc35);

            gc36 = new GlobalControls3600();
            gc36.Location = new System.Drawing.Point(576, 160);
            gc36.Size = new System.Drawing.Size(176, 480);
            this.Controls.Add(gc36);

            // Seeding globalControls with gc36 gives DisplayGlobalControls a current panel to
            // hide, so the call that follows leaves gc35 shown and gc36 hidden.
            this.globalControls = gc36;
            this.DisplayGlobalControls(gc35);
        }


        /// <summary>
        /// Builds the sixteen channel rows under the chLabels header. Each row gets its own
        /// SelectedChannelsEnumerator over this form, which lets it visit the selected channels.
        /// </summary>
        private void InitializeChannels()
        {
            this.SuspendLayout();
            this.channelsBox.SuspendLayout();
            const int NumChannels = 16;
            this.channels = new Channel[NumChannels];
            for (int ch = 0; ch < NumChannels; ch++)
            {
                Channel chan = new Channel(
                    new SelectedChannelsEnumerator(this));
                chan.ChannelNumber = ch;
                // Rows are 29 pixels apart below the 40-pixel header, so channel 15 starts at 40 +
                // 29*15 = 475 and ends at 504, inside the 512-pixel group box.
                chan.Location = new Point(8, 40 + 29*ch);
                chan.Name = "channel" + ch.ToString();
                chan.Size = new System.Drawing.Size(551, 29);
                // Tab order 5 to 20 places the rows after the program lists and buttons and before
                // Select All and Deselect All (27 and 28).
                chan.TabIndex = ch + 5;
                this.channels[ch] = chan;
                this.channelsBox.Controls.Add(chan);
            }

            this.channelsBox.ResumeLayout();
            this.ResumeLayout(false);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.chLabels = new ChannelLabels();
            this.channelsBox = new System.Windows.Forms.GroupBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.RunOnInstrument = new System.Windows.Forms.Button();
            this.DownloadToInstrument = new System.Windows.Forms.Button();
            this.instrList = new InstrumentList();
            this.programList = new ProgramList();
            this.label1 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.SelectAll = new System.Windows.Forms.Button();
            this.DeselectAll = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.channelsBox.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.SuspendLayout();
            //
            // chLabels
            //
            this.chLabels.Location = new System.Drawing.Point(8, 16);
            this.chLabels.Name = "chLabels";
            this.chLabels.Size = new System.Drawing.Size(549, 24);
            this.chLabels.TabIndex = 0;
            //
            // channelsBox
            //
            this.channelsBox.Anchor =
                ((AnchorStyles.Top | AnchorStyles.Bottom)
                | AnchorStyles.Left)
                | AnchorStyles.Right;
            this.channelsBox.Controls.Add(this.chLabels);
            this.channelsBox.Location = new System.Drawing.Point(8, 168);
            this.channelsBox.Name = "channelsBox";
            this.channelsBox.Size = new System.Drawing.Size(564, 512);
            this.channelsBox.TabIndex = 7;
            this.channelsBox.TabStop = false;
            this.channelsBox.Text = "Channels";
            //
            // groupBox4
            //
            this.groupBox4.Anchor =
                (AnchorStyles.Top | AnchorStyles.Left)
                | AnchorStyles.Right;
            this.groupBox4.Controls.Add(this.RunOnInstrument);
            this.groupBox4.Controls.Add(this.DownloadToInstrument);
            this.groupBox4.Controls.Add(this.instrList);
            this.groupBox4.Controls.Add(this.programList);
            this.groupBox4.Controls.Add(this.label1);
            this.groupBox4.Controls.Add(this.label4);
            this.groupBox4.Location = new System.Drawing.Point(8, 8);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(744, 152);
            this.groupBox4.TabIndex = 8;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Current Program";
            //
            // RunOnInstrument
            //
            this.RunOnInstrument.Anchor =
                AnchorStyles.Top | AnchorStyles.Right;
            this.RunOnInstrument.Location = new System.Drawing.Point(584, 32);
            this.RunOnInstrument.Name = "RunOnInstrument";
            this.RunOnInstrument.Size = new System.Drawing.Size(152, 48);
            this.RunOnInstrument.TabIndex = 3;
            this.RunOnInstrument.Text = "Run On Instrument";
            this.toolTip.SetToolTip(this.RunOnInstrument,
                "Save changes to this program back to flash memory on the instrument.");
            this.RunOnInstrument.Click +=
                new EventHandler(this.RunOnInstrument_Click);
            //
            // DownloadToInstrument
            //
            this.DownloadToInstrument.Anchor =
                    AnchorStyles.Top | AnchorStyles.Right;
            this.DownloadToInstrument.Location = new System.Drawing.Point(584, 88);
            this.DownloadToInstrument.Name = "DownloadToInstrument";
            this.DownloadToInstrument.Size = new System.Drawing.Size(152, 48);
            this.DownloadToInstrument.TabIndex = 4;
            this.DownloadToInstrument.Text = "Save On Instrument...";
            this.toolTip.SetToolTip(this.DownloadToInstrument,
                "Sends the currently displayed program to an instrument.");
            this.DownloadToInstrument.Click +=
                new EventHandler(this.DownloadToInstrument_Click);
            //
            // instrList
            //
            this.instrList.Anchor =
                (AnchorStyles.Top | AnchorStyles.Left)
                | AnchorStyles.Right;
            this.instrList.SelectedInstrument = null;
            this.instrList.Location = new System.Drawing.Point(16, 32);
            this.instrList.Name = "instrList";
            this.instrList.Size = new System.Drawing.Size(236, 108);
            this.instrList.SelectedInstrumentChanged +=
                new EventHandler(this.instrList_SelectedInstrumentChanged);
            //
            // programList
            //
            this.programList.Anchor =
                (AnchorStyles.Top | AnchorStyles.Left)
                | AnchorStyles.Right;
            this.programList.Enabled = false;
            this.programList.Instrument = null;
            this.programList.Location = new System.Drawing.Point(264, 32);
            this.programList.Name = "programList";
            this.programList.SelectedProgram = null;
            this.programList.ShowFlashOnly = false;
            this.programList.Size = new System.Drawing.Size(304, 108);
            this.programList.TabIndex = 2;
            this.programList.SelectedProgramChanged +=
                new EventHandler(this.programList_SelectedProgramChanged);
            //
            // label1
            //
            this.label1.Location = new System.Drawing.Point(16, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(144, 23);
            this.label1.TabIndex = 1;
            this.label1.Text = "Instruments/Files:";
            //
            // label4
            //
            this.label4.Location = new System.Drawing.Point(264, 16);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(120, 23);
            this.label4.TabIndex = 3;
            this.label4.Text = "Programs:";
            //
            // SelectAll
            //
            this.SelectAll.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.SelectAll.Location = new System.Drawing.Point(584, 612);
            this.SelectAll.Name = "SelectAll";
            this.SelectAll.Size = new System.Drawing.Size(168, 23);
            this.SelectAll.TabIndex = 27;
            this.SelectAll.Text = "Select All Channels";
            this.SelectAll.Click +=
                new System.EventHandler(this.SelectAll_Click);
            //
            // DeselectAll
            //
            this.DeselectAll.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.DeselectAll.Location = new System.Drawing.Point(584, 648);
            this.DeselectAll.Name = "DeselectAll";
            this.DeselectAll.Size = new System.Drawing.Size(168, 23);
            this.DeselectAll.TabIndex = 28;
            this.DeselectAll.Text = "Deselect All Channels";
            this.DeselectAll.Click +=
                new System.EventHandler(this.DeselectAll_Click);
            //
            // timer
            //
            this.timer.Interval = 2000;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            //
            // MainForm
            //
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(762, 687);
            this.Controls.Add(this.DeselectAll);
            this.Controls.Add(this.SelectAll);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.channelsBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Amplifier Control Panel - Northwind Labs";
            this.channelsBox.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion


        #region Menu initialization

        /// <summary>
        /// The File, Instruments and Programs menus are kept in fields because their popup handlers
        /// rebuild them or enable their items by position.
        /// </summary>
        private void InitializeMenus()
        {
            Menu = new MainMenu();
            MenuItem.MenuItemCollection mainMenus = Menu.MenuItems;

            fileMenu = InitializeMenus_File();
            mainMenus.Add(this.fileMenu);

            instrMenu = InitializeMenus_Instruments();
            mainMenus.Add(this.instrMenu);

            programMenu = InitializeMenus_Programs();
            mainMenus.Add(this.programMenu);

            mainMenus.Add(InitializeMenus_Tools());

            mainMenus.Add(InitializeMenus_Help());
        }


        private MenuItem InitializeMenus_File()
        {
            MenuItem menu = new MenuItem("&File");
            menu.Popup += new EventHandler(Menu_File__Popup);

            MenuItem item = new MenuItem("&New");
            menu.MenuItems.Add(item);

            MenuItem item2 = new MenuItem("Model 3&500");
            item2.Click += new EventHandler(Menu_File_New_Model3500_Click);
            item.MenuItems.Add(item2);

            item2 = new MenuItem("Model 3&600");
            item2.Click += new EventHandler(Menu_File_New_Model3600_Click);
            item.MenuItems.Add(item2);

            // Item order is New, Open, Save, Save As, Close; Menu_File__Popup addresses Save, Save
            // As and Close by the indexes 2, 3 and 4, so adding or moving items here also means
            // changing those indexes.
            item = new MenuItem("&Open...");
            item.Click += new EventHandler(Menu_File_Open_Click);
            menu.MenuItems.Add(item);

            item = new MenuItem("&Save");
            item.Click += new EventHandler(Menu_File_Save_Click);
            menu.MenuItems.Add(item);

            item = new MenuItem("Save &As...");
            item.Click += new EventHandler(Menu_File_SaveAs_Click);
            menu.MenuItems.Add(item);

            item = new MenuItem("&Close");
            item.Click += new EventHandler(Menu_File_Close_Click);
            menu.MenuItems.Add(item);

            menu.MenuItems.Add("-");

            item = new MenuItem("E&xit");
            item.Click += new EventHandler(Menu_File_Exit_Click);
            menu.MenuItems.Add(item);

            return menu;
        }


        private MenuItem InitializeMenus_Instruments()
        {
            MenuItem menu = new MenuItem("&Instruments");
            menu.Popup += new EventHandler(Menu_Instruments__Popup);
            // A MenuItem with no children is treated as a command and never raises Popup, so this
            // blank item makes the menu open as a submenu; the popup handler then replaces it.
            menu.MenuItems.Add(" ");

            return menu;
        }


        private MenuItem InitializeMenus_Programs()
        {
            MenuItem menu = new MenuItem("&Programs");
            menu.Popup += new EventHandler(Menu_Programs__Popup);
            // Same blank placeholder, so Menu_Programs__Popup runs and fills the menu when it
            // opens.
            menu.MenuItems.Add(" ");

            return menu;
        }


        private MenuItem InitializeMenus_Tools()
        {
            MenuItem menu = new MenuItem("&Tools");

            MenuItem item = new MenuItem("Experiment &Log...");
            item.Click += new EventHandler(Menu_Tools_Log_Click);
            menu.MenuItems.Add(item);

            item = new MenuItem("&Options...");
            item.Click += new EventHandler(Menu_Tools_Options_Click);
            menu.MenuItems.Add(item);

            return menu;
        }


        private MenuItem InitializeMenus_Help()
        {
            MenuItem menu = new MenuItem("&Help");

            MenuItem item = new MenuItem("&About");
            item.Click += new EventHandler(Menu_Help_About_Click);
            menu.MenuItems.Add(item);

            return menu;
        }


        #endregion


        #region Menu event handlers
        /// <summary>
        /// Sets File menu item states just before the menu appears, from the presenter's current
        /// state.
        /// </summary>
        private void Menu_File__Popup(object sender, System.EventArgs e)
        {
            // File|Save
            bool saveEnabled = this.presenter.IsFileBased;
            // Save is only enabled for a file that already has a name and has unsaved changes; an
            // unnamed file has to go through Save As.
            if (saveEnabled)
            {
                saveEnabled =
                    this.presenter.SelectedFile.IsNamedFile &&
                    this.presenter.SelectedFile.IsDirty;
            }
            this.fileMenu.MenuItems[2].Enabled = saveEnabled;

            // File|Save as
            this.fileMenu.MenuItems[3].Enabled = this.presenter.IsProgramSelected;

            // File|Close
            this.fileMenu.MenuItems[4].Enabled = this.presenter.IsFileBased;
        }


        /// <summary>
        /// Creates an empty Model 3500 file-backed instrument, registers it with the open files and
        /// makes it the current source.
        /// </summary>
        private void Menu_File_New_Model3500_Click(object sender, EventArgs e)
        {
            Cursor oldCursor = this.Cursor;
            this.Cursor = Cursors.WaitCursor;
            // DoEvents lets the wait cursor paint before the work that may block.
            Application.DoEvents();
            try
            {
                Model3500FileInstrument instr = new Model3500FileInstrument();
                App.Files.Add(instr);
                presenter.SelectInstrument(instr, true);
            }
            finally
            {
                // The cursor is reset only if it was changed, which keeps the finally block quiet
                // when nothing was altered.
                if (this.Cursor != oldCursor)
                {
                    this.Cursor = oldCursor;
                    Application.DoEvents();
                }
            }
        }


        private void Menu_File_New_Model3600_Click(object sender, EventArgs e)
        {
            Cursor oldCursor = this.Cursor;
            this.Cursor = Cursors.WaitCursor;
            Application.DoEvents();
            try
            {
                Model3600FileInstrument instr = new Model3600FileInstrument();
                App.Files.Add(instr);
                presenter.SelectInstrument(instr, true);
            }
            finally
            {
                if (this.Cursor != oldCursor)
                {
                    this.Cursor = oldCursor;
                    Application.DoEvents();
                }
            }
        }


        /// <summary>
        /// Unlike the New handlers, this one only sets the wait cursor when it is not already
        /// showing, so a nested call does not pump messages a second time.
        /// </summary>
        private void Menu_File_Open_Click(object sender, System.EventArgs e)
        {
            Cursor oldCursor = this.Cursor;
            if (Cursors.WaitCursor != oldCursor)
            {
                this.Cursor = Cursors.WaitCursor;
                Application.DoEvents();
            }
            try
            {
                presenter.OpenFile();
            }
            catch (Exception ex)
            {
                this.ShowError("The file could not be opened.", ex);
            }
            finally
            {
                if (this.Cursor != oldCursor)
                {
                    this.Cursor = oldCursor;
                    Application.DoEvents();
                }
            }
        }


        private void Menu_File_Save_Click(object sender, System.EventArgs e)
        {
            Application.DoEvents();
            bool saved;
            // Save and Save As differ only in this first argument; the result flag is not used,
            // because the presenter deals with any prompts and failures itself.
            presenter.SaveFile(false, true, out saved);
        }


        private void Menu_File_SaveAs_Click(object sender, System.EventArgs e)
        {
            Application.DoEvents();
            bool saved;
            presenter.SaveFile(true, true, out saved);
        }


        private void Menu_File_Close_Click(object sender, System.EventArgs e)
        {
            Application.DoEvents();
            bool closed;
            // The presenter may ask through AskSave whether to save changes first; the closed flag
            // is ignored here.
            presenter.CloseFile(true, out closed);
        }


        private void Menu_File_Exit_Click(object sender, System.EventArgs e)
        {
            Cursor oldCursor = this.Cursor;
            this.Cursor = Cursors.WaitCursor;
            Application.DoEvents();
            try
            {
                // Close raises OnClosing, where the presenter can still cancel the exit.
                this.Close();
            }
            finally
            {
                // Once closed, pumping messages here would take the quit message posted on close.
                if (!this.IsDisposed && this.Cursor != oldCursor)
                {
                    this.Cursor = oldCursor;
                    Application.DoEvents();
                }
            }
        }


        /// <summary>
        /// Rebuilds the whole menu every time it opens: connected instruments first, then open
        /// files, then Refresh, so the items and check marks always match current data.
        /// </summary>
        private void Menu_Instruments__Popup(object sender, System.EventArgs e)
        {
            MenuItem.MenuItemCollection items = this.instrMenu.MenuItems;
            // Clearing also removes the blank placeholder that was added at construction.
            items.Clear();

            foreach (Instrument instr in Data.Instruments)
            {
                items.Add(new InstrumentMenuItem(instr, this));
            }

            // A separator is added only when the group above it has entries, so an empty list
            // never leaves stray separators.
            if (Data.Instruments.Count > 0)
            {
                items.Add("-");
            }

            foreach (IFile file in App.Files)
            {
                items.Add(new FileMenuItem(file, this));
            }

            if (App.Files.Count > 0)
            {
                items.Add("-");
            }

            {
                // Refresh is always the last item and asks the instrument list to reload; the form
                // reacts through the ListChanged handler.
                MenuItem item = new MenuItem("&Refresh");
                item.Click += new EventHandler(Menu_Instruments_Refresh_Click);
                items.Add(item);
            }
        }


        private void Menu_Instruments_Refresh_Click(object sender,
            System.EventArgs e)
        {
            Data.Instruments.Refresh();
        }


        /// <summary>
        /// Lists the programs of the selected instrument, followed by a Refresh item; with no
        /// instrument selected, only the disabled Refresh item is shown.
        /// </summary>
        private void Menu_Programs__Popup(object sender, System.EventArgs e)
        {
            MenuItem.MenuItemCollection items = this.programMenu.MenuItems;
            items.Clear();

            Instrument instr = presenter.SelectedInstrument;
            if (instr != null)
            {
                foreach (Program prog in instr.Programs)
                {
                    items.Add(new ProgramMenuItem(prog, this));
                }

                if (instr.Programs.Length > 0)
                {
                    items.Add("-");
                }
            }

            {
                MenuItem item = new MenuItem("&Refresh");
                item.Click += new EventHandler(Menu_Programs_Refresh_Click);
                // Disabled without a selected instrument, which matches the null check in
                // Menu_Programs_Refresh_Click.
                item.Enabled = ! (null == instr);
                items.Add(item);
            }
        }


        private void Menu_Programs_Refresh_Click(object sender,
            System.EventArgs e)
        {
            Instrument instr = presenter.SelectedInstrument;
            if (instr != null)
            {
                // Refreshes the instrument status before reloading its program list.
                instr.RefreshStatus();
                instr.RefreshProgramList(true);
            }
        }


        private void Menu_Tools_Log_Click(object sender, System.EventArgs e)
        {
            ExperimentLogWindow.ShowLogWindow(this);
        }


        /// <summary>
        /// Shown modally; any settings it changes are handled by that dialog.
        /// </summary>
        private void Menu_Tools_Options_Click(object sender, System.EventArgs e)
        {
            ConfigurationOptions f = new ConfigurationOptions();
            f.ShowDialog();
        }


        private void Menu_Help_About_Click(object sender, System.EventArgs e)
        {
            // The version shown is read at run time from the entry assembly, not hard-coded.
            MessageBox.Show(
                "Northwind Labs Amplifier Control Panel\n\n"
                + "supporting:\n\n"
                + "16 Channel Extracellular Differential Amplifier, Model 3500\n"
                + "16 Channel Extracellular Amplifier with Headstage, Model 3600\n\n"
                + "Control Software Version: "
                + Assembly.GetEntryAssembly().GetName().Version.ToString(),
                "About");
        }
        #endregion


        /// <summary>
        /// Delegates the unsaved-changes check to the presenter; if it reports canceled, for
        /// example because the user picked Cancel in AskSave, the form stays open.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            bool canceled;
            this.presenter.PrepareToClose(out canceled);
            e.Cancel = canceled;
            base.OnClosing(e);
        }


        /// <summary>
        /// Keeps both lists in step with the presenter's selection; the presenter stays the single
        /// owner of what is selected, and the lists only reflect it.
        /// </summary>
        private void presenter_SelectedInstrumentChanged(object sender,
            EventArgs e)
        {
            this.instrList.SelectedInstrument =
                this.presenter.SelectedInstrument;
            this.programList.Instrument = this.presenter.SelectedInstrument;
        }


        /// <summary>
        /// Updates the program list highlight and then redraws the channels and global panel for
        /// the new program, which may be null.
        /// </summary>
        private void presenter_SelectedProgramChanged(object sender,
            EventArgs e)
        {
            this.programList.SelectedProgram =
                this.presenter.SelectedProgram;
            this.DisplayProgram(this.presenter.SelectedProgram);
        }


        private void ShowError(Exception ex)
        {
            this.ShowError(ex.Message);
        }


        /// <summary>
        /// Every error message is written to the experiment log before it is shown in a modal box,
        /// so errors are also kept in the log.
        /// </summary>
        private void ShowError(string msg)
        {
            ExperimentLogWindow.LogError(msg, null);

            MessageBox.Show("Error: " + msg,
                "Error",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }


        private void ShowError(string msg, Exception ex)
        {
            this.ShowError(msg + "\n\n" + ex.Message);
        }


        /// <summary>
        /// Button states come entirely from presenter properties; this runs after each program
        /// display and whenever the instrument list changes.
        /// </summary>
        private void RefreshControls()
        {
            this.RunOnInstrument.Enabled = this.presenter.IsRunOnInstrumentEnabled;
            this.DownloadToInstrument.Enabled = this.presenter.IsDownloadToInstrumentEnabled;
            this.SelectAll.Enabled = this.presenter.IsSelectAllEnabled;
            this.DeselectAll.Enabled = this.presenter.IsDeselectAllEnabled;
        }


        /// <summary>
        /// Hands the program to all sixteen rows, switches the global panel to match the program's
        /// model and then refreshes the buttons.
        /// </summary>
        private void DisplayProgram(Program program)
        {
            for (int ch = 0; ch < channels.Length; ch++)
            {
                this.channels[ch].Program = program;
            }

            if (program != null)
            {
                // Any other instrument type leaves the current panel visible, but that panel is
                // still given the program on the next line.
                switch (program.InstrumentType)
                {
                    case InstrumentType.Model3500:
                        this.DisplayGlobalControls(this.gc35);
                        break;
                    case InstrumentType.Model3600:
                        this.DisplayGlobalControls(this.gc36);
                        break;
                }
                this.globalControls.Program = program;
            }
            else if (null != this.globalControls)
            {
                // With no program, only the panel currently in view is cleared; the hidden one
                // keeps whatever it last held.
                this.globalControls.Program = null;
            }

            this.RefreshControls();
        }


        /// <summary>
        /// No-op when the requested panel is already in view; otherwise hides the old one and shows
        /// the new one.
        /// </summary>
        private void DisplayGlobalControls(GlobalControls gc)
        {
            if (gc != this.globalControls)
            {
                this.globalControls.Visible = false;
                this.globalControls = gc;
                // Tab index 29 puts the global panel after Deselect All (28) in tab order.
                this.globalControls.TabIndex = 29;
                this.globalControls.Visible = true;
            }
        }

        /// <summary>
        /// Builds the save-changes prompt for the presenter and returns the button the user chose.
        /// </summary>
        public DialogResult AskSave(bool lostControl, string name,
            bool allowCancel)
        {
            StringBuilder prompt = new StringBuilder();

            MessageBoxButtons buttons;
            // When the front panel has taken control, there is no Cancel button whatever
            // allowCancel says, because only yes or no makes sense for a program that is no longer
            // held.
            if (lostControl)
            {
                prompt.Append("The front panel has taken control of this")
                    .Append(" instrument.\r\n");
                buttons = MessageBoxButtons.YesNo;
            }
            else
            {
                // Example: lostControl false, allowCancel true and name "Prog1" ask "Do you want
                // to save your changes to 'Prog1'?" with Yes, No and Cancel; a null name asks
                // about "this program" instead.
                buttons = allowCancel ?
                    MessageBoxButtons.YesNoCancel : MessageBoxButtons.YesNo;
            }

            prompt.Append("Do you want to save your changes to ");
            if (name == null)
            {
                prompt.Append("this program?");
            }
            else
            {
                prompt.Append("'").Append(name).Append("'?");
            }

            DialogResult result = MessageBox.Show(prompt.ToString(),
                "Save changes?", buttons, MessageBoxIcon.Question);
            return result;
        }


        /// <summary>
        /// Shows a modal Open dialog for one existing file, seeded with the given name when there
        /// is one.
        /// </summary>
        public string GetOpenFilename(string filename, out bool cancel)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.AddExtension = true;
                dlg.CheckFileExists = true;
                dlg.CheckPathExists = true;
                dlg.DefaultExt = ".xml";
                dlg.DereferenceLinks = true;
                dlg.Filter =
                    "XML Data Files (*.xml)|*.xml|All files (*.*)|*.*";
                dlg.Multiselect = false;
                dlg.ReadOnlyChecked = false;
                dlg.RestoreDirectory = false;
                dlg.ShowHelp = false;
                dlg.ShowReadOnly = false;
                dlg.Title = "Open";
                dlg.ValidateNames = true;
                if (null != filename)
                {
                    dlg.FileName = filename;
                }

                if (DialogResult.OK == dlg.ShowDialog())
                {
                    filename = dlg.FileName;
                    cancel = false;
                }
                else
                {
                    // Dismissing the dialog returns null with cancel set to true, so callers can
                    // test either value.
                    filename = null;
                    cancel = true;
                }
            }
            return filename;
        }



        /// <summary>
        /// Shows a modal Save As dialog; the file does not need to exist yet, but its folder does.
        /// </summary>
        public string GetSaveAsFilename(string filename, out bool cancel)
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.AddExtension = true;
                dlg.CheckFileExists = false;
                dlg.CheckPathExists = true;
                dlg.CreatePrompt = false;
                dlg.DefaultExt = ".xml";
                dlg.DereferenceLinks = true;
                if (null != filename)
                {
                    dlg.FileName = filename;
                }
                dlg.Filter =
                    "XML Data Files (*.xml)|*.xml|All files (*.*)|*.*";
                // Replacing an existing file needs the user's confirmation inside the dialog,
                // before the name is returned.
                dlg.OverwritePrompt = true;
                dlg.RestoreDirectory = false;
                dlg.ShowHelp = false;
                dlg.Title = "Save As";
                dlg.ValidateNames = true;

                if (DialogResult.OK == dlg.ShowDialog())
                {
                    filename = dlg.FileName;
                    cancel = false;
                }
                else
                {
                    filename = null;
                    cancel = true;
                }
            }

            return filename;
        }


        /// <summary>
        /// Runs every 2000 ms on the UI thread and asks the presenter to refresh its data.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            // Skips a tick while another is still in progress, or for good once a tick has failed.
            if (this.timerTickRunning || this.timerErrorOccurred)
            {
                return;
            }
            this.timerTickRunning = true;
            try
            {
                this.presenter.RefreshData();
            }
            catch (Exception ex)
            {
                AppContext.ShowError(ex);
                // Set after the error is shown, so later ticks stay silent instead of showing the
                // same error again.
                this.timerErrorOccurred = true;
            }
            finally
            {
                this.timerTickRunning = false;
            }
        }


        /// <summary>
        /// The list may have gained or lost the instrument the buttons depend on, so their enabled
        /// states are worked out again.
        /// </summary>
        private void Data_Instruments_ListChanged(object sender, EventArgs e)
        {
            this.RefreshControls();
        }


        /// <summary>
        /// Runs the current program through the presenter, with a wait cursor; any exception is
        /// logged and shown instead of escaping the click handler.
        /// </summary>
        private void RunOnInstrument_Click(object sender, EventArgs e)
        {
            Cursor oldCursor = this.Cursor;
            // Same cursor guard as in Open: the cursor is set only when needed and restored in
            // finally, even after an error.
            if (Cursors.WaitCursor != oldCursor)
            {
                this.Cursor = Cursors.WaitCursor;
                Application.DoEvents();
            }
            try
            {
                presenter.RunOnInstrument();
            }
            catch (Exception ex)
            {
                this.ShowError(ex);
            }
            finally
            {
                if (this.Cursor != oldCursor)
                {
                    this.Cursor = oldCursor;
                    Application.DoEvents();
                }
            }
        }


        private void DownloadToInstrument_Click(object sender, EventArgs e)
        {
            Cursor oldCursor = this.Cursor;
            if (Cursors.WaitCursor != oldCursor)
            {
                this.Cursor = Cursors.WaitCursor;
                Application.DoEvents();
            }
            try
            {
                presenter.DownloadToInstrument();
            }
            catch (Exception ex)
            {
                this.ShowError(ex);
            }
            finally
            {
                if (this.Cursor != oldCursor)
                {
                    this.Cursor = oldCursor;
                    Application.DoEvents();
                }
            }
        }


        /// <summary>
        /// Asks the user for a target instrument; a null result means the dialog was dismissed, and
        /// the dialog is disposed either way.
        /// </summary>
        public void SelectTargetInstrument(out Instrument instr)
        {
            using (SelectProgramDialog spd =
                new SelectProgramDialog(null, null, true))
            {
                DialogResult dlgResult = spd.ShowDialog();
                if (dlgResult == DialogResult.OK)
                {
                    instr = spd.SelectedInstrument;
                }
                else
                {
                    instr = null;
                }
            }
        }


        /// <summary>
        /// Asks the user for a target program slot and a name; both outputs are null when the
        /// dialog is not confirmed with OK.
        /// </summary>
        public void SelectTargetInstrumentProgram(out Program program,
            out string name)
        {
            using (SelectProgramDialog spd =
                new SelectProgramDialog(null, null, false))
            {
                DialogResult dlgResult = spd.ShowDialog();
                if (dlgResult == DialogResult.OK)
                {
                    program = spd.SelectedProgram;
                    name = spd.SelectedName;
                }
                else
                {
                    program = null;
                    name = null;
                }
            }
        }


        /// <summary>
        /// User choices in the list go back through the presenter, which raises
        /// SelectedInstrumentChanged and so updates the program list.
        /// </summary>
        private void instrList_SelectedInstrumentChanged(object sender,
            EventArgs e)
        {
            this.presenter.SelectInstrument(this.instrList.SelectedInstrument, true);
        }


        private void programList_SelectedProgramChanged(object sender,
            EventArgs e)
        {
            this.presenter.SelectProgram(
                this.programList.SelectedProgram, true);
        }


        /// <summary>
        /// Selects all sixteen rows; this is what SelectedChannelsEnumerator later walks over.
        /// </summary>
        private void SelectAll_Click(object sender, EventArgs e)
        {
            for (int ch = 0; ch < channels.Length; ch++)
            {
                this.channels[ch].Selected = true;
            }
        }


        private void DeselectAll_Click(object sender, EventArgs e)
        {
            for (int ch = 0; ch < channels.Length; ch++)
            {
                this.channels[ch].Selected = false;
            }
        }


        /// <summary>
        /// Walks the indexes of selected channel rows in ascending order. Each row holds its own
        /// instance, and the scan reads the form's channels array live on every step.
        /// </summary>
        private class SelectedChannelsEnumerator : IEnumerator
        {
            private MainForm form;
            /// <summary>
            /// Starts at -1, before the first channel, so the first MoveNext checks channel 0.
            /// </summary>
            private int ch = -1;
            public SelectedChannelsEnumerator(MainForm f)
            {
                this.form = f;
            }

            public object Current
            {
                get
                {
                    // Returns the channel index as a boxed int, not the Channel control; the value
                    // is -1 before the first MoveNext.
                    return this.ch;
                }
            }


            /// <summary>
            /// Scans forward from the position after the last hit. Example: with channels 2 and 7
            /// selected, the calls return true at 2, then true at 7, then false.
            /// </summary>
            public bool MoveNext()
            {
                Channel[] channels = this.form.channels;
                if (null != channels)
                {
                    for (int nextCh = this.ch + 1;
                        nextCh < channels.Length;
                        nextCh++)
                    {
                        Channel chan = channels[nextCh];
                        if (null != chan && chan.Selected)
                        {
                            this.ch = nextCh;
                            return true;
                        }
                    }
                }

                // Running out of channels leaves ch at the last hit, so later calls keep returning
                // false until Reset is called.
                return false;
            }


            /// <summary>
            /// Must be called before the enumerator can be walked a second time.
            /// </summary>
            public void Reset()
            {
                this.ch = -1;
            }
        }
    }
}
