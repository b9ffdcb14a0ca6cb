/*
 * Handles the status-change command. It reads a numeric code from a "Status=" argument, asks
 * LyncCommunicator to publish it, and waits up to about ten seconds for the publish callback. It
 * returns 0 on success or when there is nothing to verify, -1 when the client's availability does
 * not match the target, and -2 when setStatus fails.
 */
using Microsoft.Lync.Model;
using System;

namespace m_plugin_launcher
{
    class ChangeStatusHandler
    {
        String statusStr = "";
        public static Microsoft.Lync.Model.ContactAvailability lyncAvailability;
        int status;

        public void ParseCommandLine(String[] args)
        {
            foreach (String arg in args)
            {
                if (arg.StartsWith("Status="))
                {
                    statusStr = arg.Substring("Status=".Length).Trim();
                    // int.Parse throws on an empty or non-numeric value, and nothing here catches
                    // it; if several Status= arguments appear, the last one wins.
                    status = int.Parse(statusStr);
                }
            }
        }

        public int Action()
        {
            LyncCommunicator communicator = new LyncCommunicator();
            int ret = -1;
            if (!communicator.setStatus(status))
            {
                return -2;
            }
            DateTime t1 = DateTime.Now;
            // For codes that trigger no publish, no callback ever sets Done, so this loop runs its
            // full ten seconds.
            while (!communicator.Done)
            {
                System.Threading.Thread.Sleep(500);
                TimeSpan ts = DateTime.Now.Subtract(t1);
                if (ts.TotalSeconds > 10)
                {
                    break;
                }
            }
            System.Threading.Thread.Sleep(100);
            // setStatus sets the target to None for every code except 3 and 8, so only those two
            // (target Busy) are checked against the current availability.
            if (communicator.lyncAvailability_ToBeSet == Microsoft.Lync.Model.ContactAvailability.None)
            {
                ret = 0;
            }
            else
            {
                ContactAvailability currentStatus = ContactAvailability.None;
                if (communicator.getCurrentStatus(ref currentStatus))
                {
                    if (currentStatus == communicator.lyncAvailability_ToBeSet)
                    {
                        ret = 0;
                    }
                }
            }
            return ret;
        }
    }
}
