/*
 * Sends an instant message built from command-line arguments. Message=, Contacts= and Host= values
 * lose their surrounding quotes, and contacts and host also lose angle brackets. Action then sends
 * the message, publishes status code 3 and waits up to 20 seconds for completion.
 */
using System;
using System.Threading;

namespace m_plugin_launcher
{
    class SendMessageHandler
    {
        String message = "";
        String contacts = "";
        String host = "";
        public void ParseCommandLine(String[] args)
        {
            foreach (String arg in args)
            {
                if (arg.StartsWith("Message="))
                {
                    message = arg.Substring("Message=".Length);
                    message = message.TrimStart(new char[] { '"' });
                    message = message.TrimEnd(new char[] { '"' });
                }
                if (arg.StartsWith("Contacts="))
                {
                    contacts = arg.Substring("Contacts=".Length);
                    contacts = contacts.TrimStart(new char[] { '"' });
                    contacts = contacts.TrimEnd(new char[] { '"' });
                    // This turns a value like <sip:x>,<sip:y> into the plain list sip:x,sip:y.
                    contacts = contacts.Replace("<", "");
                    contacts = contacts.Replace(">", "");
                }
                if (arg.StartsWith("Host="))
                {
                    host = arg.Substring("Host=".Length);
                    host = host.TrimStart(new char[] { '"' });
                    host = host.TrimEnd(new char[] { '"' });
                    host = host.Replace("<", "");
                    host = host.Replace(">", "");
                }
            }
        }

        public void Action()
        {
            String[] contactList = contacts.Split(new char[] { ',' });
            LyncCommunicator communicator = new LyncCommunicator();
            communicator.SendMessage(host, contactList, message);
            // Both callbacks set the same _done flag, so the wait ends as soon as either the send
            // or the status publish completes. The result of SendMessage is not checked.
            communicator.setStatus(3);
            DateTime t1 = DateTime.Now;
            while (!communicator.Done)
            {
                Thread.Sleep(500);
                TimeSpan ts = DateTime.Now.Subtract(t1);
                if (ts.TotalSeconds > 20)
                {
                    break;
                }
            }
        }


    }
}
