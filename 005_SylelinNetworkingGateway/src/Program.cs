/*
 * Lets only one copy run: a later launch signals the running copy to show itself and quits, while
 * the first runs the configuration form.
 */
using System;
using System.Windows.Forms;
using SYLELIN.Utility.Logging;

namespace Sylelin.Networking.Gateway
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            if (!SingleInstance.Start())
            {
                SingleInstance.ShowFirstInstance();
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            
            try
            {
                Application.Run(new NimConfigurationControl());
            }
            catch (Exception e)
            {
                // Exceptions tagged with error code -1003 exit silently; any others, untagged ones
                // included, are logged first.
                if ((string) e.Data["GatewayErrorCode"] != "-1003")
                {
                    Logger.Log.Error(@"An exception was caught in Main.", e);
                }
                Application.Exit();
            }
        }
    }
}
