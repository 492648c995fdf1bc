namespace DRADEREX.Model3500.UI
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// A list of all instruments connected or not.
	/// </summary>
	public class InstrumentList : System.Windows.Forms.UserControl
	{
		public InstrumentList()
		{
			InitializeComponent();
			IntPtr retainDeferHandleCreation = this.listBox1.Handle;
			Data.Instruments.ListChanged += new System.EventHandler(this.Data_Instrument_ListChanged);
			App.Files.ListChanged += new System.EventHandler(this.App_Files_ListChanged);
			BuildInstrumentList();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Data.Instruments.ListChanged -= new System.EventHandler(this.Data_Instrument_ListChanged);
				App.Files.ListChanged -= new System.EventHandler(this.App_Files_ListChanged);
				foreach (Instrument instr in Data.Instruments)
					instr.StatusChanged -= new System.EventHandler(this.Instrument_StatusChanged);
			}
			base.Dispose(disposing);
		}

		#region Events
		#region SelectedInstrumentChanged
		private event System.EventHandler _selectedInstrumentChanged;
		/// <summary>
		/// Occurs when the <see cref="SelectedInstrument"/> property changes.
		/// </summary>
		public event System.EventHandler SelectedInstrumentChanged
		{
			add
			{
				this._selectedInstrumentChanged += value;
			}
			remove
			{
				this._selectedInstrumentChanged -= value;
			}
		}

		/// <summary>
		/// Occurs when the <see cref="SelectedInstrument"/> property changes.
		/// </summary>
		/// <param name="e">Event args.</param>
		private void OnSelectedInstrumentChanged(System.EventArgs e)
		{
			if (this._selectedInstrumentChanged != null) 
			{
				this._selectedInstrumentChanged(this, e);
			}
		}
		#endregion SelectedInstrumentChanged
		#endregion Events

		#region Properties
		bool hardwareOnly = false;
		/// <summary>
		/// Specifies if the instrument list should only show instruments connected to hardware.
		/// </summary>
		/// <remarks>Default value is <c>false</c>, meaning all instruments will be
		/// displayed whether they are hardware-based (e.g. part of the <see cref="Data.Instruments"/> collection, 
		/// or if they are otherwise associated with the app, e.g. part 
		/// of the <see cref="App.Files"/> collection.
		/// <para>Set to <c>true</c> to only show instruments actively connected
		/// to the workstation.</para>
		/// </remarks>
		public bool ShowHardwareOnly
		{
			get
			{
				return this.hardwareOnly;
			}
			set
			{
				this.hardwareOnly = value;
				this.BuildInstrumentList();
			}
		}

		bool refreshingList = false;
		bool refreshingSelection = false;
		Instrument _instr = null;
		/// <summary>
		/// Specifies the selected instrument.
		/// </summary>
		/// <remarks>
		/// This property can be set to <c>null</c> in which case
		/// no instruments will be selected.
		/// </remarks>
		public Instrument SelectedInstrument
		{
			get
			{
				return this._instr;
			}
			set 
			{
				if (!refreshingSelection)
				{
					refreshingSelection = true;
					try
					{
						bool changed = this._instr != value;
						if (value == null)
						{
							this.listBox1.SelectedItem = null;
							this._instr = null;
						}
						else if (this.listBox1.Items.Contains(value))
						{
							this.listBox1.SelectedItem = value;
							this._instr = value;
						}
						else
						{
							BuildInstrumentList(value);
							if (this.listBox1.Items.Contains(value))
							{
								this.listBox1.SelectedItem = value;
								this._instr = value;
							}
							else
							{
								changed = this._instr != null;
								this.listBox1.SelectedItem = null;
								this._instr = null;
							}
						}

						if (changed)
						{
							OnSelectedInstrumentChanged(EventArgs.Empty);
						}
					}
					finally
					{
						refreshingSelection = false;
					}
				}
			}
		}
		#endregion

		private System.Windows.Forms.ListBox listBox1;

		private void InitializeComponent()
		{
			this.listBox1 = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			// 
			// listBox1
			// 
			this.listBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listBox1.Location = new System.Drawing.Point(0, 0);
			this.listBox1.Name = "listBox1";
			this.listBox1.Size = new System.Drawing.Size(150, 147);
			this.listBox1.TabIndex = 0;
			this.listBox1.SelectedValueChanged += new System.EventHandler(this.listBox1_SelectedValueChanged);
			this.listBox1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listBox1_MouseUp);
			// 
			// InstrumentList
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.listBox1});
			this.Name = "InstrumentList";
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Fill the list with instruments and 
		/// highlight the currently selected one
		/// </summary>
		private void BuildInstrumentList()
		{
			BuildInstrumentList(_instr);
		}
		
		private void BuildInstrumentList(Instrument instrument)
		{
			if (!refreshingList)
			{
				refreshingList = true;
				try
				{
				    Cursor origCursor = this.Cursor;
				    if (Cursors.WaitCursor != origCursor)
				    {
				        this.Cursor = Cursors.WaitCursor;				
						Application.DoEvents();
				    }
					
				    try
				    {
				        ListBox.ObjectCollection items = this.listBox1.Items;
				        items.Clear();
						foreach (Instrument instr in Data.Instruments)
						{
							items.Add(instr);
							instr.StatusChanged -= new System.EventHandler(this.Instrument_StatusChanged);
							instr.StatusChanged += new System.EventHandler(this.Instrument_StatusChanged);
						}
						if (!this.hardwareOnly)
						{
							foreach (IFile file in App.Files)
							{
								items.Add(file);
							}
						}
				        SelectedInstrument = instrument;
				    }
				    finally
				    {
				        if (this.Cursor != origCursor)
				        {
				            this.Cursor = origCursor;
				            Application.DoEvents();
				        }
				    }
				}
				finally
				{
					refreshingList = false;
				}
			}
		}

		private void TakeControl(Instrument instr)
		{
			if (instr != null)
			{
				bool _normalSync;
			    instr.TakeControl(out _normalSync);
			}
		}

		private void Data_Instrument_ListChanged(object sender, System.EventArgs e)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new EventHandler(Data_Instrument_ListChanged), new object[]{sender, e});
				return;				
			}
			this.BuildInstrumentList();
		}

		// The list shows "[TTL]" after an instrument's name while its TTL input is on.
		private void Instrument_StatusChanged(object sender, EventArgs e)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new EventHandler(this.Instrument_StatusChanged), new object[]{sender, e});
				return;
			}
			this.BuildInstrumentList();
		}

		private void App_Files_ListChanged(object sender, EventArgs e)
		{
			if (!this.hardwareOnly)
			{
				if (this.InvokeRequired)
				{
					this.Invoke(new EventHandler(this.App_Files_ListChanged), new object[]{sender, e});
					return;				
				}
				this.BuildInstrumentList();
			}
		}

		private void listBox1_SelectedValueChanged(object sender, System.EventArgs e)
		{
			this.SelectedInstrument = this.listBox1.SelectedItem as Instrument;
		}

		private void listBox1_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Instrument instr = this.listBox1.SelectedItem as Instrument;
			if (instr != null)
			{
				if (instr.IsHardwareBased)
				{
					TakeControl(this.listBox1.SelectedItem as Instrument);				
				}
			}
		}
	}
}
