/*
 * Runs the application context, shows any exception that escapes it in an error box, then always
 * shuts down the hardware provider.
 */
using System;
using System.Windows.Forms;

using DRADEREX.Model3500;
using DRADEREX.Model3500.UI;


namespace DRADEREX.Model3500.UI {


    public class Startup {


        [STAThread]
        public static void Main()
        {
            try {
                AppContext ctx = new AppContext();

                Application.Run(ctx);
            } catch (Exception ex) {
                MessageBox.Show("A critical error is halting this program.\n\n" + ex.Message,
                    "Critical Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            } finally {
                try {
                    // Shutdown errors are swallowed so they cannot replace or follow the error
                    // already reported.
                    HardwareProviderFactory.Provider.Shutdown();
                } catch {
                }
            }
        }


        private Startup() {}

    }
}
