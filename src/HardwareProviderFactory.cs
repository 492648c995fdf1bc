/*
 * Holds the single process-wide hardware provider and creates a PelveZo instance on first read.
 * The setter works only before any read or earlier set, and it rejects null.
 */
namespace DRADEREX.Model3500 {
	using System;

	public class HardwareProviderFactory {
		private static IHardwareProvider _provider = null;

		public static IHardwareProvider Provider {
			get {
				if(_provider == null) {
					_provider = new PelveZo();
				}
				return _provider;
			}
			set {
				if(_provider != null) {
					throw new InvalidOperationException();
				}

				if(value == null) {
					throw new ArgumentNullException();
				}

				_provider = value;
			}
		}

		private HardwareProviderFactory() {
		}
	}
}
