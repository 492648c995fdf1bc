namespace DRADEREX.Model3500 {
	using System;
	using System.Collections;

	public class InstrumentCollection : EventCollectionBase {
		protected Hashtable _instrumentsByHandle = new Hashtable();

		public Instrument this[int index] {
			get {return (Instrument)_list[index];}
		}

		public virtual void Refresh() {
			bool changed = false;

			uint[] handles;
			byte[] protocols;
			string[] sns;
			string[] descs;
			int found = Convert.ToInt32(HardwareProviderFactory.Provider.ListInstrumentDescriptions(out handles,out protocols,out sns,out descs));

			lock(SyncRoot) {
				ArrayList removed = new ArrayList();

				foreach(uint key in _instrumentsByHandle.Keys) {
					bool listed = false;
					for(int i=0;i<handles.Length;i++) {
						if(key == handles[i]) {
							listed = true;
							break;
						}
					}

					if(!listed) {
						Instrument i = _instrumentsByHandle[key] as Instrument;
						removed.Add(i);
					}
				}

				foreach(Instrument i in removed) {
					_instrumentsByHandle.Remove(i.Handle);
					_list.Remove(i);
					changed = true;
				}
			}

			for(int i=0;i<found;i++) {
				uint handle = handles[i];
				string sn = sns[i];
				string desc = descs[i];

				if(!_instrumentsByHandle.ContainsKey(handle)) {
					//this call must be outside of the syncroot block in this method,
					//since it might take a really long time.
					Instrument ins = Instrument.CreateNew(handle,protocols[i],sn,desc);

					lock(SyncRoot) {
						//check to see if the instrument is still not in the table.
						//another thread could have pre-empted between releasing the
						//lock and acquiring it again.
						if(!_instrumentsByHandle.ContainsKey(handle)) {
							_instrumentsByHandle[handle] = ins;
							_list.Add(ins);
							changed = true;
						}
					}
				}
			}

			lock(SyncRoot) {
				foreach(Instrument ins in _list) {
					ins.RefreshStatus();
				}
			}

			if(changed) {
				OnListChanged(System.EventArgs.Empty);
			}
		}
	}
}
