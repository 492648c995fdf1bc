/*
 * Base for collections kept in the protected _list, exposing count, enumeration and the list's
 * SyncRoot for locking; subclasses call OnListChanged to raise ListChanged after changing _list.
 */
namespace DRADEREX.Model3500 {
	using System;
	using System.Collections;

	public class EventCollectionBase {
		public event EventHandler ListChanged;
		protected ArrayList _list = new ArrayList();

		public int Count {
			get {return _list.Count;}
		}

		public object SyncRoot {
			get {return _list.SyncRoot;}
		}

		public IEnumerator GetEnumerator() {
			return _list.GetEnumerator();
		}

		protected virtual void OnListChanged(EventArgs e) {
			if(ListChanged != null) {
				ListChanged(this,e);
			}
		}
	}
}
