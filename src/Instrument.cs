/*
 * Base class for a connected instrument that caches its name, its remote-control and TTL state,
 * and six Program objects, and reads the hardware through abstract members implemented per
 * protocol. CreateNew reads the configuration block and picks the subclass from the protocol byte.
 * Reads go through RefreshStatus first, which drops the cached name and flash names once the
 * instrument no longer reports remote control. A nonzero stored status makes RefreshName and
 * RefreshStatus throw on every later call. Changes are reported through three events whose
 * handlers are isolated from each other's exceptions.
 */
namespace DRADEREX.Model3500 {
	using System;
	using System.Text;

	public abstract class Instrument {
		public event EventHandler ProgramListChanged;

		public event EventHandler StatusChanged;

		public event EventHandler ConfigurationChanged;

		internal uint draderexHandle = 0;
		internal string usbSerialNumber = String.Empty;
		internal string usbDescription = String.Empty;
		private bool remoteControl = false;		
		private bool ttlOn = false;		
		private string name = null;
		private bool nameValid = false;
		private bool flashNamesValid = false;
		/// <summary>
		/// Set from a caught InstrumentException in Name; once nonzero, nothing here clears it.
		/// </summary>
		private uint status = 0;
		protected Program[] _programs = null;
		private InstrumentConfig config;

		public abstract byte Protocol {
			get;
		}

		public abstract InstrumentType InstrumentType {
			get;
		}

		public abstract bool IsHardwareBased {
			get;
		}

		public uint Handle {
			get {return draderexHandle;}
		}

		public string SerialNumber {
			get {return usbSerialNumber;}
		}

		/// <summary>
		/// Re-reads when the cached name is invalid or empty. A failure records its status code,
		/// and the getter then returns the old name or empty instead of throwing.
		/// </summary>
		public virtual string Name {
			get {
				if(!nameValid || name == null || name.Length < 1) {
					try {
						RefreshName();	
					} catch (InstrumentException ie) {
						status = ie.StatusCode;
					}
				}

				return (name == null) ? String.Empty : name;
			}
		}

		/// <summary>
		/// With name Rig, type text X and serial 123 this yields Rig (X S/N: 123); without a name
		/// it yields X (S/N: 123); with neither, it yields just X.
		/// </summary>
		public virtual string FullName {
			get {
				StringBuilder sb = new StringBuilder(this.Name);
				bool first = (sb.Length > 0);

				if(first) {
					sb.Append(" (");
				}

				sb.Append(this.InstrumentType.ToString());
				string sn = this.SerialNumber;
				
				if(sn.Length > 0) {
					sb.Append(" ");
					if(!first) {
						sb.Append("(");
						first = true;
					}

					sb.Append("S/N: ");
					sb.Append(this.SerialNumber);
				}

				if(first) {
					sb.Append(")");
				}

				return sb.ToString();
			}
		}

		public InstrumentConfig Configuration {
			get {return config;}
		}

		public virtual bool IsRemoteControl {
			get {return remoteControl;}
		}

		public virtual bool IsTTLOn {
			get {return (remoteControl && ttlOn);}
		}

		/// <summary>
		/// Slot 0 of the program list holds the active program; slots 1 to 5 hold the flash
		/// programs.
		/// </summary>
		public virtual Program ActiveProgram {
			get {return this.Programs[0];}
		}

		/// <summary>
		/// Builds the list on first access and returns an empty array if it is still null
		/// afterwards.
		/// </summary>
		public Program[] Programs {
			get {
				if(_programs == null) {
					RefreshProgramList();
				}
				if(_programs == null) {
					return new Program[0];
				}
				return _programs;
			}
		}

		protected Instrument(InstrumentType type,InstrumentConfig config) {
			this.config = config;
			this.config.GainMultiplierChanged += new EventHandler(instrumentConfig_GainMultiplierChanged);
		}

		/// <summary>
		/// The serial must be non-null and non-empty before trimming; a null config fails on the
		/// event subscription.
		/// </summary>
		protected Instrument(uint handle,string sn,string desc,InstrumentConfig config) {
			if(sn == null || desc == null) {
				throw new ArgumentNullException();
			}
			if(sn.Length < 1) {
				throw new ArgumentOutOfRangeException();
			}

			this.draderexHandle = handle;
			this.usbSerialNumber = sn.Trim();
			this.usbDescription = desc.Trim();
			this.config = config;
			this.config.GainMultiplierChanged += new EventHandler(instrumentConfig_GainMultiplierChanged);
		}

		/// <summary>
		/// The configuration block is read before the protocol is checked, so an unknown protocol
		/// still costs one hardware read before ArgumentOutOfRangeException. P5 and P6 use
		/// Model3500 configurations, and P7 uses a Model3600 one.
		/// </summary>
		public static Instrument CreateNew(uint handle,byte protocol,string sn,string desc) {
			byte[] buf = P5Instrument.HW_ReadHardwareConfig(handle,"Unable to read configuration settings from the instrument.");

			switch(protocol) {
				case P5Instrument.P5Protocol: {
					Model3500InstrumentConfig ic = (Model3500InstrumentConfig)InstrumentConfig.CreateNew(P5Instrument.P5Protocol,buf);
					return new P5Instrument(handle,sn,desc,ic);
				}
				case P6Instrument.P6Protocol: {
					Model3500InstrumentConfig ic = (Model3500InstrumentConfig)InstrumentConfig.CreateNew(P6Instrument.P6Protocol,buf);
					return new P6Instrument(handle,sn,desc,ic);
				}
				case P7Instrument.P7Protocol: {
					Model3600InstrumentConfig ic = (Model3600InstrumentConfig)InstrumentConfig.CreateNew(P7Instrument.P7Protocol,buf);
					return new P7Instrument(handle,sn,desc,ic);
				}
				default: {
					throw new ArgumentOutOfRangeException();
				}
			}			
		}

		/// <summary>
		/// RefreshStatus runs first so that a loss of remote control clears nameValid and forces a
		/// fresh read.
		/// </summary>
		public virtual void RefreshName() {
			if(status != 0) {
				throw new InstrumentException(this.status,this.SerialNumber);
			}

			RefreshStatus();
			if(!nameValid) {
				string str = ReadInstrumentName();
				UpdateName(str);
			}
		}

		/// <summary>
		/// Cached programs are invalidated after taking control. StatusChanged fires in finally, so
		/// listeners hear of the new control state even if refreshing the name throws.
		/// </summary>
		public virtual void EnsureControl() {
			RefreshStatus();
			if(!IsRemoteControl) {
				TakeControl(out ttlOn);
				remoteControl = true;
				
				try {
					if(_programs != null) {
						foreach(Program p in _programs) {
							p.InvalidateData();
						}
					}
					RefreshName();	
				}finally {
					OnStatusChanged();
				}
			}
		}

		/// <summary>
		/// Queries the instrument only while remote control is believed held. In that state a
		/// differing control flag can only mean control was lost, so both name caches are
		/// invalidated.
		/// </summary>
		public virtual void RefreshStatus() {
			if(status != 0) {
				throw new InstrumentException(this.status,ToString());
			}

			if(remoteControl) {
				bool _remoteControl,_ttlOn;
				ReadControlStatus(out _remoteControl,out _ttlOn);

				bool changed;
				if(_remoteControl != remoteControl) {
					remoteControl = false;
					nameValid = false;
					flashNamesValid = false;
					changed = true;
				}else {
					changed = false;
				}

				if(_ttlOn != ttlOn) {
					ttlOn = _ttlOn;
					changed = true;
				}

				if(changed) {
					OnStatusChanged();
				}
			}
		}

		public virtual void RefreshProgramList() {
			RefreshProgramList(false);
		}

		/// <summary>
		/// The program array is created once under a double-checked lock. Flash names are read when
		/// forced or after control loss, and ReadFlashNames must return at least five entries, one
		/// for each of slots 1 to 5.
		/// </summary>
		public virtual void RefreshProgramList(bool forceReload) {
			bool changed = false;

			if(_programs == null) {			
				lock(this) {
					if(_programs == null) {
						Program[] programs = new Program[6];
						changed = true;

						for(int i=0;i<6;i++) {
							Program p = CreateProgram(i);
							p.DirtyStateChanged += new EventHandler(program_DirtyStateChanged);
							programs[i] = p;
						}
						this._programs = programs;
					}
				}
			}

			if(forceReload || !flashNamesValid) {
				string[] names = ReadFlashNames();
				for(int i=1;i<=5;i++) {
					string str = names[i - 1];
					Program p = _programs[i];
					if(p.Name != str) {
						changed = true;
						p.BeginHardwareUpdate();
						p.Name = str;
						p.EndHardwareUpdate();
					}
				}

				flashNamesValid = true;
			}

			if(changed) {
				OnProgramListChanged();
			}
		}

		/// <summary>
		/// Called once for each slot index from 0 to 5 when the program array is first built.
		/// </summary>
		protected abstract Program CreateProgram(int index);

		public abstract void WriteActiveProgram(byte[] buf);
		
		public abstract byte[] ReadActiveProgram();
		
		public abstract void SaveActiveProgram(int slot,string name);

		public abstract void WriteFlashProgram(int slot,byte[] buf,string name);
		
		public abstract byte[] ReadFlashProgram(int slot);

		public abstract string[] ReadFlashNames();

		public abstract byte[] LoadFlashProgram(int slot);

		public abstract string ReadInstrumentName();

		public abstract void TakeControl(out bool ttlOn);

		public abstract void ReadControlStatus(out bool remoteControl,out bool ttlOn);

		public override string ToString() {
			if(this.IsTTLOn) {
				return this.FullName + " [TTL]";
			}
			return this.FullName;
		}

		private void UpdateName(string str) {
			if(str == null) {
				name = null;
				nameValid = false;
				return;
			}

			name = str.Trim();
			nameValid = true;
		}

		private void OnProgramListChanged() {
			RaiseEvent(ProgramListChanged);
		}

		private void OnStatusChanged() {
			RaiseEvent(StatusChanged);
		}

		protected virtual void OnConfigurationChanged(EventArgs e) {
			RaiseEvent(ConfigurationChanged);
		}

		/// <summary>
		/// Each handler is called separately with EventArgs.Empty and its exceptions are swallowed,
		/// so one failing subscriber does not stop the rest or the caller.
		/// </summary>
		private void RaiseEvent(EventHandler handler) {
			if(handler != null) {
				foreach(EventHandler h in handler.GetInvocationList()) {
					try {
						h(this,System.EventArgs.Empty);
					}catch {
						//eat away exceptions from delegates
					}
				}
			}
		}

		/// <summary>
		/// A dirty-state change in any program is reported as a program list change.
		/// </summary>
		private void program_DirtyStateChanged(object sender,EventArgs e) {
			OnProgramListChanged();
		}

		private void instrumentConfig_GainMultiplierChanged(object sender,EventArgs e) {
			OnConfigurationChanged(EventArgs.Empty);
		}
	}
}
