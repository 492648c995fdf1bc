using System;
using System.Text;

namespace DRADEREX.Model3500
{
	/// <summary>
	/// Abstraction of basic <see cref="Model3500HardwareProgram" /> and definition of class used for non-hardware-based instruments.
	/// </summary>
	public abstract class Program
	{
		#region Fields

		private Instrument _instrument;

		private int _slot;

		private string _name;

		private bool _dirty;

		private int _eventsSuspendedCount = 0;

		private bool _dataChangedResuming = false;
		private bool _dataChangedEventWaiting = false;
		private bool _dirtyStateChangedEventWaiting = false;

		/// <summary>
		/// Active program data bytes. The variable name is lower-cased to 
		/// avoid confusion with the public data accessors.
		/// <br/>
		/// The name actually stands for active data (intentionally ambiguous),
		/// not for "data."
		/// </summary>
		protected byte[] _data;

		/// <summary>
		/// Original program data bytes.
		/// </summary>
		protected byte[] _originalData;

		protected readonly int DataOffset_MonitorA = 32;
		protected readonly int DataOffset_MonitorB = 33;
		protected readonly int DataOffset_GlobalBits = 34;

		protected int _dataLength;

		protected readonly int MinHighPassSetting = (int)Model3500HighPassSetting.OriginalLowPass;
		protected readonly int MaxHighPassSetting = (int)Model3500HighPassSetting.LowPass3;

		protected readonly int MinLowPassSetting = (int)Model3500LowPassSetting.OriginalLowPass;
		protected readonly int MaxLowPassSetting = (int)Model3500LowPassSetting.LowPass3;

		protected abstract int MaxGainSetting { get; }
		protected readonly int MinGainSetting = (int)Model3500GainSetting.X1;

		protected readonly int MinModeSetting = (int)Model3500Mode.Off;
		protected readonly int MaxModeSetting = (int)Model3500Mode.ExtStim;

		protected readonly int MinCalGainSetting = (int)Model3500CalibrationGainSetting.OneMillivolt;
		protected readonly int MaxCalGainSetting = (int)Model3500CalibrationGainSetting.OneVolt;

		private bool _hwUpdateInProgress;

		/// <summary>
		/// Provides a notification to listeners when a program's data array has changed.
		/// This includes changes initiated via methods as well as properties.
		/// </summary>
		private event EventHandler _dataChanged;

		event EventHandler _dirtyStateChanged;

		// Indexed properties
		private Int32Field _modeField;
		private Int32Field _highPassField;
		private Int32Field _lowPassField;
		private Int32Field _gainField;
		private BoolField _notchOnField;
		private BoolField _refOnBusField;

		#endregion Fields

		#region Constructors
		
		/// <summary>
		/// Initializes a new instance with the specified values.
		/// </summary>
		/// <param name="dataLength">Size of data array.</param>
		/// <param name="slot">Zero-based storage index of this program.</param>
		/// <param name="instr">Instrument to which this program belongs.</param>
		protected Program(int dataLength, int slot, Instrument instr)
		{
			_instrument = instr;
			_slot = slot;
			_dirty = false;
			_dataLength = dataLength;

			_modeField = new Int32Field(this.MinModeSetting, this.MaxModeSetting, mode_Get, mode_Set);
			_highPassField = new Int32Field(this.MinHighPassSetting, this.MaxHighPassSetting, highPass_Get, highPass_Set);
			_lowPassField = new Int32Field(this.MinLowPassSetting, this.MaxLowPassSetting, lowPass_Get, lowPass_Set);
			_gainField = new Int32Field(this.MinGainSetting, this.MaxGainSetting, gain_Get, gain_Set);
			_notchOnField = new BoolField(notchOn_Get, notchOn_Set);
			_refOnBusField = new BoolField(refOnBus_Get, refOnBus_Set);

			_instrument.StatusChanged += new EventHandler(instrument_StatusChanged);
		}
	
		#endregion
	
		#region Events
	
		/// <summary>
		/// Called when content of data array changes.
		/// </summary>
		public event EventHandler DataChanged
		{
			add { this._dataChanged += value; }
			remove { this._dataChanged -= value; }
		}

		/// <summary>
		/// Called when IsDirty property changes.
		/// </summary>
		public event EventHandler DirtyStateChanged
		{
			add { this._dirtyStateChanged += value; }
			remove { this._dirtyStateChanged -= value; }
		}

		#endregion Events

		#region Abstract members

		/// <summary>
		/// Gets the type of instrument this program belongs to.
		/// </summary>
		public abstract InstrumentType InstrumentType { get; }

		/// <summary>
		/// Gets a boolean value indicating whether this is the active program.
		/// </summary>
		public abstract bool IsActiveProgram { get; }

		/// <summary>
		/// Gets a boolean value indicating whether this program is stored in flash.
		/// </summary>
		public abstract bool IsFlashProgram { get; }

		/// <summary>
		/// Saves this program.
		/// </summary>
		public abstract void Save();

		/// <summary>
		/// Ensures that the program data is available.
		/// </summary>
		public abstract void EnsureData();

		#endregion Abstract members

		#region Properties

		/// <summary>
		/// Gets the instrument to which this program belongs.
		/// </summary>
		public Instrument Instrument
		{
			get { return _instrument; }
		}

		/// <summary>
		/// Gets the size of the program array.
		/// </summary>
		public int DataLength
		{
			get { return _dataLength; }
		}

		/// <summary>
		/// Gets a boolean value indicating whether event notification
		/// is temporarily suspended for tis program. The implementation
		/// is totally nested.
		/// </summary>
		public bool EventsSuspended
		{
			get { return _eventsSuspendedCount > 0; }
		}

		/// <summary>
		/// Gets a boolean value indicating whether there is a 
		/// hardware update currently in process.
		/// </summary>
		public bool HardwareUpdateInProcess
		{
			get	{ return _hwUpdateInProgress; }
		}

		/// <summary>
		/// Gets the storage slot of this program.
		/// </summary>
		public int StorageSlot
		{
			get { return _slot; }
		}

		/// <summary>
		/// Gets a boolean value indicating whether this program
		/// is non-active, yet not an exact copy of whatever
		/// program is currently stored in that slot.
		/// </summary>
		public bool IsDirty
		{
			get { return _dirty; }
			
			set
			{
				if(!_hwUpdateInProgress && value != _dirty)
				{
					_dirty = value;
					OnDirtyStateChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the descriptive name. Both internal and non-internal
		/// programs can have a name.
		/// </summary>
		public virtual string Name
		{
			get
			{
				if(_name == null) return string.Empty;
				return _name;
			}
			
			set
			{
				if(value == null) throw new ArgumentNullException();

				if(value != _name)
				{
					_name = value;

					// If starting a batch update, only update IsDirty once
					if(!this.HardwareUpdateInProcess)
					{
						if(this.IsFlashProgram)
						{
							// Name is a non-volatile attribute
							this.IsDirty = true;
						}

						OnDataChanged();
					}
				}
			}
		}

		/// <summary>
		/// Returns <see cref="Instrument.FullName"/> + Name.
		/// </summary>
		public virtual string FullName
		{
			get { return this.Instrument.FullName + " :: " + Name; }
		}

		public Int32Field Mode
		{
			get { return _modeField; }
		}

		public Int32Field HighPass
		{
			get { return _highPassField; }
		}

		public Int32Field LowPass
		{
			get { return _lowPassField; }
		}

		public Int32Field Gain
		{
			get { return _gainField; }
		}

		public BoolField NotchOn
		{
			get { return _notchOnField; }
		}

		public BoolField RefOnBus
		{
			get { return _refOnBusField; }
		}

		/// <summary>
		/// Gets or sets the monitor routing setting of the A output.
		/// </summary>
		public int MonitorA
		{
			get
			{
				EnsureData();
				return _data[DataOffset_MonitorA];
			}
			
			set
			{
				if(value < (int)Model3500MonitorRoutingSetting.Channel1 || value > (int)Model3500MonitorRoutingSetting.Channel16)
					throw new ArgumentOutOfRangeException();

				SuspendEvents();
				
				EnsureData();

				if(value != _data[DataOffset_MonitorA])
				{
					_data[DataOffset_MonitorA] = (byte)value;
					this.IsDirty = true;
					OnDataChanged();
				}
				
				ResumeEvents();
			}
		}

		/// <summary>
		/// Gets or sets the monitor routing setting of the B output.
		/// </summary>
		public int MonitorB
		{
			get
			{
				EnsureData();
				return _data[DataOffset_MonitorB];
			}
			
			set
			{
				if(value < (int)Model3500MonitorRoutingSetting.Channel1 || value > (int)Model3500MonitorRoutingSetting.Channel16)
					throw new ArgumentOutOfRangeException();

				SuspendEvents();
				
				EnsureData();

				if(value != _data[DataOffset_MonitorB])
				{
					_data[DataOffset_MonitorB] = (byte)value;
					this.IsDirty = true;
					OnDataChanged();
				}
				
				ResumeEvents();
			}
		}

		/// <summary>
		/// Gets or sets the calibration signal gain for this program.
		/// </summary>
		public int CalibrationGain
		{
			get
			{
				EnsureData();
				int setting = (int)((_data[DataOffset_GlobalBits] >> 3) & 3);
				setting = ConvertCalGain(setting);
				return setting;
			}
			
			set
			{
				if(value < MinCalGainSetting || value > MaxCalGainSetting)
					throw new ArgumentOutOfRangeException();

				SuspendEvents();
				
				EnsureData();

				if(value != this.CalibrationGain)
				{
					value = ConvertCalGain(value);

					int bits = (int)_data[DataOffset_GlobalBits];
					bits &= 0xE7;	// 1110 0111
					bits |= (value << 3);
					_data[DataOffset_GlobalBits] = (byte)bits;

					IsDirty = true;
					OnDataChanged();
				}

				ResumeEvents();
			}
		}

		/// <summary>
		/// Gets or sets a boolean value indicating whether the
		/// calibration signal is on for this program.
		/// </summary>
		public bool CalSignalOn
		{
			get
			{
				EnsureData();
				return (int)Model3500CalibrationState.On == (_data[DataOffset_GlobalBits] & (int)Model3500CalibrationState.On);
			}
			
			set
			{
				SuspendEvents();
				
				EnsureData();
				if(value != this.CalSignalOn)
				{
					int bits = (int)_data[DataOffset_GlobalBits];
					bits &= 0xFD;	// 1111 1101
					if(value) bits |= (int)Model3500CalibrationState.On;
					_data[DataOffset_GlobalBits] = (byte)bits;

					IsDirty = true;
					OnDataChanged();
				}
				
				ResumeEvents();
			}
		}

		#endregion
	
		#region Methods

		public virtual void BeginBatchUpdate()
		{
			SuspendEvents();
		}

		public virtual void CommitBatchUpdate()
		{
			ResumeEvents();
		}

		/// <summary>
		/// Temporarily suspends event notification.
		/// <br/>
		/// Always ensure that a call to this method is balanced by a call
		/// to <see cref="ResumeEvents" />, ideally from a finally block.
		/// <br/>
		/// The implementation is not thread-safe, in other words, only one 
		/// thread can call this method at a time or behavior is undefined.
		/// </summary>
		protected void SuspendEvents()
		{
			_eventsSuspendedCount++;
		}

		/// <summary>
		/// Re-enables event notification. The first call will un-suspend
		/// event notification (if it is not suspended). Every subsequent
		/// call will decrement a counter. When the counter is zero, event
		/// notification resumes. Whether or not notification is actually
		/// being performed, the state of <see cref="EventsSuspended" /> 
		/// will always reflect the state as each call is made.
		/// <br/>
		/// The implementation totally nested.
		/// </summary>
		protected void ResumeEvents()
		{
			_eventsSuspendedCount--;
			if(_eventsSuspendedCount < 1)
			{
				_eventsSuspendedCount = 0;

				if(_dataChangedEventWaiting)
				{
					try
					{
						this._dataChangedResuming = true;
						OnDataChanged();
					}
					finally
					{
						this._dataChangedResuming = false;
					}

				}

				if(_dirtyStateChangedEventWaiting)
				{
					// IsDirty must not be used in this manner
					OnDirtyStateChanged();
				}
			}
		}

		/// <summary>
		/// Suppresses certain notifications that normally occur
		/// when the the instrument changes its configuration. This
		/// is used to suppress notifications when the software is
		/// changing the configuration (for example, this method is
		/// called by the instrument during a LoadFlashProgram() 
		/// operation). It is not meant for use by other classes.
		/// </summary>
		public void BeginHardwareUpdate()
		{
			_hwUpdateInProgress = true;
		}

		/// <summary>
		/// Clears a boolean flag that suppresses certain update
		/// notifications. See <see cref="BeginHardwareUpdate()"/> for
		/// more info.
		/// </summary>
		public void EndHardwareUpdate()
		{
			_hwUpdateInProgress = false;
		}

		/// <summary>
		/// If this program <see cref="IsDirty" />, reverts any changes made to
		/// the state of this program. The state will reflect the state of
		/// this program when its original data was last imported.
		/// </summary>
		public void RevertChanges()
		{
			if(this.IsDirty)
			{
				SuspendEvents();
				
				// restore original values
				_originalData.CopyTo(_data, 0);
				
				_dirty = false;
				OnDataChanged();
				OnDirtyStateChanged();
				
				ResumeEvents();
			}
		}

		/// <summary>
		/// Makes a copy of all data from another program.
		/// </summary>
		/// <param name="other">Source program.</param>
		public void CopyFrom(Program other)
		{
			if(other.InstrumentType != this.InstrumentType)
				throw new ArgumentOutOfRangeException();

			this.ImportData(other.ExportData(), 0);
		}

		/// <summary>
		/// Sets the name of this program and saves it.
		/// <br/>
		/// This method simply calls the Name setter and then calls Save().
		/// </summary>
		public void SaveAs(string name)
		{
			this.Name = name;
			this.Save();
		}

		/// <summary>
		/// Returns a copy of this instance's internal byte array.
		/// </summary>
		/// <returns>Internal data array, cloned.</returns>
		public byte[] ExportData()
		{
			return (byte[])_data.Clone();
		}

		public void ImportData(byte[] buf, int offset)
		{
			ImportData(buf, offset, false);
		}

		public void ImportData(byte[] buf, int offset, bool asOriginal)
		{
			if(offset < 0)
				throw new ArgumentOutOfRangeException();
			if(offset > (buf.Length - _dataLength))
				throw new ArgumentOutOfRangeException();

			// Look for changes in computed bytes
			bool hasChange = false;
			bool hasDataChange = false;

			if(_data == null)
			{
				_data = new byte[_dataLength];
				hasDataChange = true;
			}

			if(_originalData == null)
			{
				asOriginal = true;

				_originalData = new byte[_dataLength];
				hasChange = true;
			}
			
			if(!hasDataChange || !hasChange)
			{
				for(int i=0; i < _data.Length; ++i)
				{
					byte b = buf[i + offset];
					if(_data[i] != b) hasDataChange = true;
					if(_originalData[i] != b) hasChange = true;

					if(hasChange)
					{
						if(hasDataChange) break;
					}
				}
			}

			// Notify that we are updating
			SuspendEvents();
			
			if(asOriginal)
			{
				Array.Copy(buf, offset, _originalData, 0, _dataLength);
				IsDirty = false;
			}
			else if(hasChange)
			{
				IsDirty = true;
			}
			
			Array.Copy(buf, offset, _data, 0, _dataLength);
			
			if(hasDataChange)
			{
				OnDataChanged();
			}
			
			ResumeEvents();
		}

		public virtual object GetStateCheckpoint()
		{
			if(_data == null) return null;
			bool ttlState = this.Instrument.IsTTLOn;
			return new object[] {_data.Clone(), ttlState};
		}

		public virtual bool[] GetDataChangedFlags(object state)
		{
			bool stateOk = false;
			bool ttlState = false;
			byte[] oldBuf = null;
			if(state != null)
			{
				try
				{
					object[] t = (object[])state;
					oldBuf = (byte[])t[0];
					ttlState = (bool)t[1];
					stateOk = true;
				}
				catch {;}
			}

			bool[] changedFlags = new bool[17];

			if(oldBuf == null)
			{
				for(int i=0; i < 17; ++i)
				{
					changedFlags[i] = true;
				}
			}
			else
			{
				for(int i=0; i < 16; ++i)
				{
					// spacing: 16 channel configs plus 1 pseudo-channel for global bits,
					//          each channel is described by 2 bytes
					changedFlags[i] = (oldBuf[2*i] != _data[2*i]) || (oldBuf[2*i + 1] != _data[2*i + 1]);
				}

				changedFlags[16] = false;
				for(int i=DataOffset_MonitorA; i < _data.Length; ++i)
				{
					if(oldBuf[i] != _data[i])
					{
						changedFlags[16] = true;
						break;
					}
				}


				if(!changedFlags[16])
				{
					// No data change, but did the state of the TTL input change?
					changedFlags[16] = !(ttlState == this.Instrument.IsTTLOn);
				}
			}

			return changedFlags;
		}

		/// <summary>
		/// Calls the DataChanged event handler.
		/// </summary>
		protected virtual void OnDataChanged()
		{
			if(this.Instrument.IsHardwareBased && !this.Instrument.IsRemoteControl)
			{
				// Mute the instrument while directly controlling it
				_dataChangedEventWaiting = false;
				return;
			}

			// Just let one event handler handle every possible change instead of bloating the code and the number of callbacks. Besides, we'll probably only need one anyway.
			
			// Don't fire the OnDataChange handler if the hardware is updating. We don't want to 
			// cause each property to fire an update. We only want one OnDataChange event after the
			// import is finished.
			if(!HardwareUpdateInProcess)
			{
				if(EventsSuspended)
				{
					// Don't fire event while suspended -- fire it after we resume instead
					_dataChangedEventWaiting = true;
				}
				else
				{
					_dataChangedEventWaiting = false;
					if(_dataChanged != null)
					{
						_dataChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		/// <summary>
		/// Calls the DirtyStateChanged event handler.
		/// </summary>
		protected virtual void OnDirtyStateChanged()
		{
			if(!this.Instrument.IsRemoteControl)
			{
				// Mute the instrument while directly controlling it
				_dirtyStateChangedEventWaiting = false;
				return;
			}

			if(EventsSuspended || _dataChangedResuming)
			{
				// Don't fire event while suspended or while resuming event notification.
				// In the latter instance, we don't want IsDirty = true, which indicates
				// that we changed a local value, when really we resumed an earlier event.
				// Don't fire event while suspended -- fire it after we resume instead
				_dirtyStateChangedEventWaiting = true;
			}
			else
			{
				_dirtyStateChangedEventWaiting = false;
				if(_dirtyStateChanged != null)
				{
					_dirtyStateChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Invalidates data without calling the ExportData-related methods. This should only be used in circumstances
		/// where data is set to be imported shortly afterward and calling the export methods would be a redundant step.
		/// </summary>
		public virtual void InvalidateData()
		{
			_data = null;
			_originalData = null;
			this.IsDirty = false;

			_dataChangedEventWaiting = false;
			_dirtyStateChangedEventWaiting = false;
		}

		/// <summary>
		/// Overridden to provide the program's non-fully-qualified name
		/// along with a flag indicating that the program has been edited
		/// yet not saved (does not apply to non-editable programs).
		/// <br/>Override if you override the Name property.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append(this.Name);
			if(sb.Length < 1) sb.Append("<program name not available>");

			if(IsFlashProgram)
			{
				bool bLenNonZero = false;
				if(sb.Length > 0)
				{
					bLenNonZero = true;
					sb.Append(" (");
				}

				sb.Append("Saved Program #");
				sb.Append(this.StorageSlot.ToString());

				if(bLenNonZero)
				{
					sb.Append(")");
				}
			}

			if(this.IsDirty) sb.Append(" *");

			return sb.ToString();
		}

		/// <summary>
		/// Returns the gain value represnted by the calibration
		/// integer value as represented by the hardware.
		/// </summary>
		/// <param name="val">Integer value of hardware-based
		/// calibration gain</param>
		/// <returns>Equivalent calibration gain value.</returns>
		private int ConvertCalGain(int val)
		{
			switch(val)
			{
				case 0:
					return 3;

				case 1:
					return 2;

				case 2:
					return 1;

				case 3:
					return 0;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		#endregion

		private void instrument_StatusChanged(object sender, EventArgs e)
		{
			if(!_instrument.IsRemoteControl)
				InvalidateData();
		}

		#region Indexed Property Handlers

		private int mode_Get(int channel)
		{
			EnsureData();
			
			int offset = (channel*2) + 1;
			int val = (int)_data[offset];
			
			val &= 0x60;
			val >>= 5;
			
			return val;
		}

		private void mode_Set(int channel, int val)
		{
			SuspendEvents();

			EnsureData();

			int offset = (channel*2) + 1;
			int oldVal = (int)_data[offset];

			oldVal &= 0x60;
			oldVal >>= 5;

			if(oldVal != val)
			{
				oldVal = (int)_data[offset];
				oldVal &= ~0x60;
				oldVal |= (int)(val << 5);
				_data[offset] = (byte)oldVal;
				
				this.IsDirty = true;
				OnDataChanged();
			}

			ResumeEvents();
		}

		private int highPass_Get(int channel)
		{
			EnsureData();
			
			int offset = channel * 2;
			int val = (int)_data[offset];
			
			val >>= 4;
			val &= 0x07;

			return val;
		}
		
		private void highPass_Set(int channel, int val)
		{
			SuspendEvents();

			EnsureData();

			int offset = channel * 2;
			int oldVal = (int)_data[offset];

			oldVal >>= 4;
			oldVal &= 0x07;

			if(oldVal != val)
			{
				oldVal = (int)_data[offset];
				oldVal &= ~(int)(0x07 << 4);

				oldVal |= (int)(val << 4);
				_data[offset] = (byte)oldVal;
				
				this.IsDirty = true;
				OnDataChanged();
			}

			ResumeEvents();
		}

		private int lowPass_Get(int channel)
		{
			EnsureData();
			
			int offset = channel * 2;
			int val = (int)_data[offset];
			
			val >>= 1;
			val &= 0x07;

			return val;
		}
		
		private void lowPass_Set(int channel, int val)
		{
			SuspendEvents();

			EnsureData();

			int offset = channel * 2;
			int oldVal = (int)_data[offset];

			oldVal >>= 1;
			oldVal &= 0x07;

			if(oldVal != val)
			{
				oldVal = (int)_data[offset];
				oldVal &= ~(int)(0x07 << 1);

				oldVal |= (int)(val << 1);
				_data[offset] = (byte)oldVal;
				
				this.IsDirty = true;
				OnDataChanged();
			}

			ResumeEvents();
		}

		private int gain_Get(int channel)
		{
			EnsureData();
			
			int offset = (channel*2) + 1;
			int val = (int)_data[offset];
			
			val >>= 1;
			val &= 0x0F;
			
			return val;
		}

		private void gain_Set(int channel, int val)
		{
			SuspendEvents();

			EnsureData();

			int offset = (channel * 2) + 1;
			int oldVal = (int)_data[offset];

			oldVal >>= 1;
			oldVal &= 0x0F;

			if(oldVal != val)
			{
				oldVal = (int)_data[offset];
				oldVal &= ~(int)(0x0F << 1);

				oldVal |= (int)(val << 1);
				_data[offset] = (byte)oldVal;
				
				this.IsDirty = true;
				OnDataChanged();
			}

			ResumeEvents();
		}


		private bool notchOn_Get(int channel)
		{
			EnsureData();
			
			int offset = (channel * 2);
			int val = (int)_data[offset];
			
			val &= 0x80;

			return (0x80 == val);
		}

		private void notchOn_Set(int channel, bool val)
		{
			SuspendEvents();

			EnsureData();

			int offset = (channel * 2);
			int oldVal = (int)_data[offset];

			bool oldBoolVal = (0x80 == (oldVal & 0x80));
			if(oldBoolVal != val)
			{
				oldVal = (int)_data[offset];
				oldVal &= 0x7F;

				if(val) oldVal |= 0x80;

				_data[offset] = (byte)oldVal;
				
				this.IsDirty = true;
				OnDataChanged();
			}

			ResumeEvents();
		}

		private bool refOnBus_Get(int channel)
		{
			EnsureData();
			
			int offset = (channel*2) + 1;
			int val = (int)_data[offset];
			
			val &= 0x80;

			return (0x80 == val);
		}

		private void refOnBus_Set(int channel, bool val)
		{
			SuspendEvents();

			EnsureData();

			int offset = (channel * 2) + 1;
			int oldVal = (int)_data[offset];

			bool oldBoolVal = (0x80 == (oldVal & 0x80));
			if(oldBoolVal != val)
			{
				oldVal = (int)_data[offset];
				oldVal &= 0x7F;

				if(val) oldVal |= 0x80;

				_data[offset] = (byte)oldVal;
				
				this.IsDirty = true;
				OnDataChanged();
			}

			ResumeEvents();
		}

		#endregion

		#region Nested delegate types

		public delegate int GetInt32Handler(int channel);
		public delegate bool GetBoolHandler(int channel);
		public delegate void SetInt32Handler(int channel, int val);
		public delegate void SetBoolHandler(int channel, bool val);

		#endregion

		#region Nested indexed property class types

		/// <summary>
		/// Provides indexed access to Int32 properties.
		/// </summary>
		public class Int32Field
		{
			private GetInt32Handler _get;
			private SetInt32Handler _set;
			private int _min;
			private int _max;

			public int this[int channel]
			{
				get
				{
					if(channel < (int)Model3500Channel.Channel1 || channel > (int)Model3500Channel.Channel16)
						throw new ArgumentOutOfRangeException();

					return _get(channel);
				}

				set
				{
					if(channel < (int)Model3500Channel.Channel1 || channel > (int)Model3500Channel.Channel16)
						throw new ArgumentOutOfRangeException();
					if(value < _min || value > _max)
						throw new ArgumentOutOfRangeException();
					
					_set(channel, value);
				}
			}

			public Int32Field(int minValue, int maxValue, GetInt32Handler getHandler, SetInt32Handler setHandler)
			{
				_min = minValue;
				_max = maxValue;
				_get = getHandler;
				_set = setHandler;
			}
		}

		/// <summary>
		/// Provides indexed access to Boolean properties.
		/// </summary>
		public class BoolField
		{
			private GetBoolHandler _get;
			private SetBoolHandler _set;

			public bool this[int channel]
			{
				get
				{
					if(channel < (int)Model3500Channel.Channel1 || channel > (int)Model3500Channel.Channel16)
						throw new ArgumentOutOfRangeException();

					return _get(channel);
				}

				set
				{
					if(channel < (int)Model3500Channel.Channel1 || channel > (int)Model3500Channel.Channel16)
						throw new ArgumentOutOfRangeException();
					
					_set(channel, value);
				}
			}

			public BoolField(GetBoolHandler getHandler, SetBoolHandler setHandler)
			{
				_get = getHandler;
				_set = setHandler;
			}
		}

		#endregion
	}
}
