/*
 * Scans the command-line arguments for the first recognized switch (/SendLyncMessage, /SIPCall or
 * /ChgStatus) and hands the full argument array to the matching handler. It returns the handler's
 * code for /ChgStatus and 0 in every other case.
 */
using Microsoft.Lync.Model;
using System;
using System.Threading;
using System.Windows.Forms;

namespace m_plugin_launcher
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static int Main()
        {
            int ret = 0;
            String[] args = Environment.GetCommandLineArgs();
            foreach (String opt in args)
            {
                if (opt == "/SendLyncMessage")
                {
                    SendMessageHandler handler = new SendMessageHandler();
                    handler.ParseCommandLine(args);
                    handler.Action();
                    break;
                }
                else if (opt == "/SIPCall"
                    && args.Length >= 3)
                {
                    bool createdNew;
                    // The third argument names a system-wide mutex that this process takes
                    // ownership of; if another process already created that name, this launch
                    // exits without calling.
                    Mutex mutex = new Mutex(true, args[2], out createdNew);
                    if (createdNew == false)
                    {
                        break;
                    }
                    SIPCallHandler handler = new SIPCallHandler();
                    handler.ParseCommandLine(args);
                    handler.Action();
                    // Keeps the mutex reachable until the call has been handled, so it is not
                    // collected and released early.
                    GC.KeepAlive(mutex);
                    break;
                }
                else if (opt == "/ChgStatus")
                {
                    ChangeStatusHandler chgStatusHandler = new ChangeStatusHandler();
                    chgStatusHandler.ParseCommandLine(args);
                    ret = chgStatusHandler.Action();
                    break;
                }
            }
            return ret;
        }
    }
}
