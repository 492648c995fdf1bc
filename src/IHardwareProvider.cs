using DRADEREX.Model3500;


namespace DRADEREX.Model3500 {
    public interface IHardwareProvider {

        // Configure
        void Configure(int timeoutMilliseconds);


        // Open Connection(s)
        uint GetDeviceCount();
        uint ListInstrumentDescriptions(out uint[] handles, out byte[] protocol, out string[] sn, out string[] desc); 


        // Clear any unread buffers
        void ClearBuffers(uint handle, string desc);


        // Send a message packet to the hardware and wait for a response
        byte[] SendMessage(uint handle, byte verb, byte[] data, string desc);


        // Close Connections
        void Shutdown();


        string ParseString(byte[] data, int offset, int length);
    }
}
