/*
 * Holds a fixed array of channel configurations for indexed and enumerated access. IsCustomized is
 * computed once in the constructor and is true when at least one channel reports IsCustomized.
 */
namespace DRADEREX.Model3500 {
	using System.Collections;

	public class ChannelConfigCollection : IEnumerable {
		private ChannelConfig[] channels;
		private bool _isCustomized = false;

		public ChannelConfig this[int i] {
			get {return channels[i];}
		}

		public int Count {
			get {return channels.Length;}
		}

		public bool IsCustomized {
			get {return _isCustomized;}
		}

		public ChannelConfigCollection(ChannelConfig[] channels) {
			this.channels = channels;
			for(int i=0;i<this.channels.Length;i++) {
				if(this.channels[i].IsCustomized) {
					_isCustomized = true;
					break;
				}
			}
		}

		public IEnumerator GetEnumerator() {
			return channels.GetEnumerator();
		}
	}
}
