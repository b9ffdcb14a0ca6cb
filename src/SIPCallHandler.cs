/*
 * Starts a video call to the contacts named in a sip: argument. If the automation interface cannot
 * start the call, it launches the executable registered for the sip protocol with the original
 * arguments instead. ParseCommandLine must run first to fill contacts and commandline, which
 * Action then reads.
 */
using Microsoft.Lync.Model;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Security.Principal;

namespace m_plugin_launcher
{
    class SIPCallHandler
    {
        String contacts = "";
        String commandline = "";
        public void ParseCommandLine(String[] args)
        {
            foreach (String arg in args)
            {
                // Keeps every argument except /SIPCall and any containing plugin_launcher.exe
                // after its first character, such as a full executable path; the kept arguments
                // are rejoined with leading spaces for the fallback launch.
                if (arg.IndexOf("plugin_launcher.exe") <= 0 && arg != "/SIPCall")
                {
                    commandline += " ";
                    commandline += arg;
                    String unquoted = arg.TrimStart(new char[] { '"' });
                    unquoted = unquoted.TrimEnd(new char[] { '"' });
                    if (unquoted.StartsWith("sip:"))
                    {
                        // The comma-separated text after sip: becomes the contact list; a later
                        // sip: argument replaces an earlier one.
                        contacts = unquoted.Substring("sip:".Length);
                    }
                }
            }
        }

        public void Action()
        {
            String[] contactList = contacts.Split(new char[] { ',' });
            LyncCommunicator communicator = new LyncCommunicator();
            if (communicator.LaunchVideoCall(contactList))
            {
                DateTime t1 = DateTime.Now;
                while (!communicator.Done)
                {
                    System.Threading.Thread.Sleep(500);
                    TimeSpan ts = DateTime.Now.Subtract(t1);
                    if (ts.TotalSeconds > 20)
                    {
                        break;
                    }
                }
            }
            else
            {
                // The path is cut after the last lync.exe: "c:\apps\lync.exe",1 becomes
                // c:\apps\lync.exe. If the default icon value is missing or empty, the lyncbak
                // value under the open command is reduced the same way.
                String lyncPath = getValueRegEdit(@"SOFTWARE\Classes\sip\DefaultIcon", "");
                if (lyncPath.Length > 0)
                {
                    lyncPath = lyncPath.ToLower();
                    lyncPath = lyncPath.TrimStart(new char[] { '"' });
                    int pos = lyncPath.LastIndexOf("lync.exe");
                    lyncPath = pos >= 0 ? lyncPath.Substring(0, pos + "lync.exe".Length) : "";
                }
                else
                {
                    lyncPath = getValueRegEdit(@"SOFTWARE\Classes\sip\shell\open\command", "lyncbak");
                    lyncPath = lyncPath.ToLower();
                    lyncPath = lyncPath.TrimStart(new char[] { '"' });
                    int pos = lyncPath.LastIndexOf("lync.exe");
                    lyncPath = pos >= 0 ? lyncPath.Substring(0, pos + "lync.exe".Length) : "";
                }
                if (lyncPath.Length > 0)
                {
                    ExecuteApp(lyncPath, commandline);
                }
            }
        }

        /// <summary>
        /// Returns the value as text, or an empty string when the key or value is missing or
        /// reading fails; an empty name reads the key's default value.
        /// </summary>
        public String getValueRegEdit(String path, String name)
        {
            String value;
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path))
                {
                    value = key.GetValue(name).ToString();
                }
            }
            catch (Exception e)
            {
                return "";
            }
            return value;
        }

        /// <summary>
        /// Launches without waiting and disposes the process handle at once; launch failures are
        /// ignored.
        /// </summary>
        static void ExecuteApp(String exe, String arguments)
        {
            ProcessStartInfo procInfo = new ProcessStartInfo();
            procInfo.FileName = exe;
            procInfo.Arguments = arguments;
            procInfo.WindowStyle = ProcessWindowStyle.Normal;
            try
            {
                using (Process.Start(procInfo))
                {
                }
            }
            catch
            {
                // ignored
            }
        }
    }
}
