using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace m_plugin_launcher.Tests
{
    /// <summary>
    /// Runs the built m_plugin_launcher.exe under Mono as a user would, against a client state file.
    /// </summary>
    public class LauncherTests : IDisposable
    {
        // Lower-case, because /SIPCall lower-cases the client path that it reads from the registry.
        readonly String dir = Path.Combine(Path.GetTempPath(), "launcher-" + Guid.NewGuid().ToString("n"));
        readonly String state;

        public LauncherTests()
        {
            Directory.CreateDirectory(dir);
            state = Path.Combine(dir, "client.state");
            // Seeds a signed-in, free client; a test needing other state rewrites the whole file
            // with WriteState.
            WriteState("availability=Free");
        }

        public void Dispose()
        {
            // The recursive delete also removes the fake client script and the registry tree that
            // some tests create.
            Directory.Delete(dir, true);
        }

        void WriteState(params String[] lines)
        {
            File.WriteAllText(state, "user=sip:me@example.com\nactivity=Available\n" + String.Join("\n", lines) + "\n");
        }

        String ReadState()
        {
            return File.ReadAllText(state);
        }

        int Run(String arguments, String stateFile = null)
        {
            String exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "m_plugin_launcher.exe");
            // Only the exe path is quoted, so a base directory with spaces stays one argument; the
            // test's arguments go through with their own quoting.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments);
            info.UseShellExecute = false;
            info.EnvironmentVariables["LYNC_CLIENT_STATE"] = stateFile ?? state;
            info.EnvironmentVariables["HOME"] = dir;
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        // /SendLyncMessage

        [Fact]
        public void SendLyncMessage_OpensConversationWithBothContacts_AndShowsBusy()
        {
            // The contacts come in angle brackets but are stored without them; the host is the
            // signed-in user that opening a conversation adds, so it comes first, followed by the
            // contacts in order.
            Assert.Equal(0, Run("/SendLyncMessage \"Host=<sip:me@example.com>\" \"Contacts=<sip:a@example.com>,<sip:b@example.com>\" \"Message=Hello both\""));
            String text = ReadState();
            Assert.Contains("[conversation]\nmodality=InstantMessage\nparticipant=sip:me@example.com\nparticipant=sip:a@example.com\nparticipant=sip:b@example.com\nmessage=Hello both\n", text);
            Assert.Contains("availability=Busy\n", text);
        }

        [Fact]
        public void SendLyncMessage_UsesOpenConversationWithExactlyThoseContacts()
        {
            // The first open conversation holds only the host and a; the second holds host, a and
            // b in another order, so only the second matches.
            WriteState("availability=Free",
                "[conversation]", "participant=sip:me@example.com", "participant=sip:a@example.com",
                "[conversation]", "participant=sip:b@example.com", "participant=sip:me@example.com", "participant=sip:a@example.com");
            Assert.Equal(0, Run("/SendLyncMessage Host=sip:me@example.com Contacts=sip:a@example.com,sip:b@example.com Message=Hi"));
            String text = ReadState();
            // The message ends the file, so it went to the second conversation, and the count of
            // exactly 2 shows no new conversation was opened.
            Assert.EndsWith("participant=sip:a@example.com\nmessage=Hi\n", text);
            Assert.Equal(2, text.Split(new[] { "[conversation]" }, StringSplitOptions.None).Length - 1);
        }

        // /SIPCall

        [Theory]
        [InlineData("sip:a@example.com,b@example.com")]
        [InlineData("'\"sip:a@example.com,b@example.com\"'")]
        public void SIPCall_StartsVideoConversationThroughAutomation(String sipArgument)
        {
            // Both inline forms give the same list, one bare and one wrapped in quotes, and must
            // yield the same participants.
            Assert.Equal(0, Run("/SIPCall conf-1 " + sipArgument));
            // Entries without a sip: prefix are kept as given; Video comes from Automation, which
            // also puts the signed-in user first.
            Assert.Contains("modality=Video\nparticipant=sip:me@example.com\nparticipant=a@example.com\nparticipant=b@example.com\n", ReadState());
        }

        [Theory]
        [InlineData("{0}/lync.exe,-1")]
        [InlineData("&quot;{0}/lync.exe&quot;,-1")]
        public void SIPCall_WithoutClient_StartsTheClientNamedInTheRegistry(String iconValue)
        {
            // Mono keeps registry keys as directories under ~/.mono with a values.xml file; the
            // default icon value is path,index, and the second form wraps the path in quotes
            // written as XML entities.
            String key = Path.Combine(dir, ".mono/registry/CurrentUser/software/classes/sip/defaulticon");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"\" type=\"string\">" + String.Format(iconValue, dir) + "</value></values>");
            String script = Path.Combine(dir, "lync.exe");
            String recorded = Path.Combine(dir, "args.txt");
            // The fake client records its arguments to a temporary file and then renames it, so
            // the test never reads a half-written file.
            File.WriteAllText(script, "#!/bin/sh\necho \"$@\" > " + recorded + ".tmp && mv " + recorded + ".tmp " + recorded + "\n");
            Process.Start("chmod", "+x " + script).WaitForExit();

            // Without a running client the launcher starts the program named in the registry and
            // still exits with 0.
            Assert.Equal(0, Run("/SIPCall conf-1 sip:a@example.com", Path.Combine(dir, "missing.state")));
            // The client is started without being waited for, so the test polls up to 100 times at
            // 100 ms, about ten seconds.
            for (int i = 0; i < 100 && !File.Exists(recorded); i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal("conf-1 sip:a@example.com\n", File.ReadAllText(recorded));
        }

        // /ChgStatus

        [Fact]
        public void ChgStatus_MeetingCode_ShowsBusy()
        {
            Assert.Equal(0, Run("/ChgStatus Status=3"));
            String text = ReadState();
            Assert.Contains("availability=Busy\n", text);
            Assert.Contains("published=CalendarData 1\n", text);
        }

        [Fact]
        public void ChgStatus_OtherCodeDuringMeetingNote_HandsAvailabilityBack()
        {
            WriteState("availability=Busy", "note=1033 In a Zoom meeting");
            Assert.Equal(0, Run("/ChgStatus Status=0"));
            String text = ReadState();
            Assert.Contains("availability=Free\n", text);
            Assert.Contains("published=Availability None\n", text);
        }

        [Fact]
        public void ChgStatus_WithoutClient_ExitsMinusTwo()
        {
            // A process exit status on Unix is one byte, so an exit code of -2 reads as 254.
            Assert.Equal(254, Run("/ChgStatus Status=3", Path.Combine(dir, "missing.state")));
        }
    }
}
