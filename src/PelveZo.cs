namespace DRADEREX.Model3500 {
	using System;
	using System.Text;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Low-level interface to the C-based DLL that loosely mimics the C function calls
	/// exactly.  If you are using this class, you are doing something wrong.
	/// </summary>

	public class PelveZo : IHardwareProvider {
		private const string DllName = "PelveZo.dll";

		[DllImport(DllName,EntryPoint="DRADEREX_Configure")]
			private static extern uint DRADEREX_Configure(uint timeoutMilliseconds);

		[DllImport(DllName,EntryPoint="DRADEREX_GetDeviceCount")]
			private static extern unsafe uint DRADEREX_GetDeviceCount(uint* count);

		[DllImport(DllName,EntryPoint="DRADEREX_GetDeviceDescriptions2")]
			private static extern unsafe uint DRADEREX_GetDeviceDescriptions2(
			uint maxDevices,
			uint* count,
			uint* pHandle,
			byte* pProtocol,
			byte* pBuf);

		[DllImport(DllName,EntryPoint="DRADEREX_GetResponseLength2")]
			private static extern unsafe uint DRADEREX_GetResponseLength2(uint handle,byte verb,uint* length);

		[DllImport(DllName,EntryPoint="DRADEREX_ClearBuffers")]
			private static extern uint DRADEREX_ClearBuffers(uint handle);

		[DllImport(DllName,EntryPoint="DRADEREX_SendMessage")]
			private static extern unsafe uint DRADEREX_SendMessage(uint handle,byte verb,byte* inData,byte *outBuf);

		[DllImport(DllName,EntryPoint="DRADEREX_Shutdown")]
			private static extern uint DRADEREX_Shutdown();

		public void Configure(int timeoutMilliseconds) {
			if(timeoutMilliseconds < 0 || timeoutMilliseconds > 5000) {
				throw new ArgumentOutOfRangeException();
			}

			uint status = DRADEREX_Configure(System.Convert.ToUInt32(timeoutMilliseconds));
			ThrowOnError(status);
		}

		public void ClearBuffers(uint handle,string desc) {
			uint status = DRADEREX_ClearBuffers(handle);
			ThrowOnError(status,desc);
		}

		public void Shutdown() {
			try {
				DRADEREX_Shutdown();
			}catch {
				//nothing we can do here.
			}
		}

		public string ParseString(byte[] data,int offset,int length) {
			int i;
			for(i=0;i<length;i++) {
				if(data[i + offset] == 0) {
					break;
				}
			}

			System.Text.ASCIIEncoding ae = new System.Text.ASCIIEncoding();
			return ae.GetString(data,offset,i);
		}

		private void ThrowOnError(uint status) {
			if(status != 0) {
				throw new Exception(status.ToString());
			}
		}

		private void ThrowOnError(uint status,string desc) {
			if(status != 0) {
				throw new InstrumentException(status,desc);
			}
		}
	}
}
