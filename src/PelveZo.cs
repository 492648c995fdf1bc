/*
 * Wraps the native PelveZo.dll entry points as an IHardwareProvider, turning pointer-based calls
 * into managed arrays and strings. Most calls check the returned status and throw when it is
 * nonzero. Device setup and enumeration raise a plain Exception carrying the code, while
 * per-instrument calls raise InstrumentException with the caller's description.
 */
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
			// Timeouts outside 0 to 5000 milliseconds are rejected before reaching the native
			// code.
			if(timeoutMilliseconds < 0 || timeoutMilliseconds > 5000) {
				throw new ArgumentOutOfRangeException();
			}

			uint status = DRADEREX_Configure(System.Convert.ToUInt32(timeoutMilliseconds));
			ThrowOnError(status);
		}

		public unsafe uint GetDeviceCount() {
			uint count = 0;
			uint status = DRADEREX_GetDeviceCount(&count);
			ThrowOnError(status);
			return count;
		}

		/// <summary>
		/// Asks for the device count, then fills pinned buffers of that size. Each device gets 64
		/// bytes, with the serial in the first 16 and the description in the next 48. Only the
		/// count the native call reports is copied out and returned.
		/// </summary>
		public unsafe uint ListInstrumentDescriptions(out uint[] handles,out byte[] protocol,out string[] sn,out string[] desc) {
			uint max = GetDeviceCount();
			uint count = 0;
			uint[] h = new uint[max];
			byte[] p = new byte[max];
			byte[] buf = new byte[max * 64];
			uint status;
			fixed(uint* pHandle = h) {
				fixed(byte* pProtocol = p,pBuf = buf) {
					status = DRADEREX_GetDeviceDescriptions2(max,&count,pHandle,pProtocol,pBuf);
				}
			}
			ThrowOnError(status);

			handles = new uint[count];
			protocol = new byte[count];
			sn = new string[count];
			desc = new string[count];
			for(int i=0;i<count;i++) {
				handles[i] = h[i];
				protocol[i] = p[i];
				sn[i] = ParseString(buf,i * 64,16);
				desc[i] = ParseString(buf,i * 64 + 16,48);
			}
			return count;
		}

		/// <summary>
		/// The response length is queried first so the output buffer can be sized exactly before
		/// the message is sent.
		/// </summary>
		public unsafe byte[] SendMessage(uint handle,byte verb,byte[] data,string desc) {
			uint length = 0;
			uint status = DRADEREX_GetResponseLength2(handle,verb,&length);
			ThrowOnError(status,desc);

			byte[] response = new byte[length];
			fixed(byte* inData = data,outBuf = response) {
				status = DRADEREX_SendMessage(handle,verb,inData,outBuf);
			}
			ThrowOnError(status,desc);
			return response;
		}

		public void ClearBuffers(uint handle,string desc) {
			uint status = DRADEREX_ClearBuffers(handle);
			ThrowOnError(status,desc);
		}

		/// <summary>
		/// Exceptions from the native shutdown call are swallowed.
		/// </summary>
		public void Shutdown() {
			try {
				DRADEREX_Shutdown();
			}catch {
				//nothing we can do here.
			}
		}

		/// <summary>
		/// Decodes ASCII up to the first zero byte or up to length bytes, whichever comes first, so
		/// a full 16-byte serial needs no terminator.
		/// </summary>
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

		/// <summary>
		/// The status code becomes the exception's message text.
		/// </summary>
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
