// Stand-in for the running Lync client: its state is the plain text file named by the environment
// variable LYNC_CLIENT_STATE, read on each GetClient() and GetAutomation() and written before each callback. Without the
// file no client is running. Lines are key=value: user, availability, activity, note (locale id,
// a space, the text), published, then per [conversation]: modality, participant, message.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Lync.Model.Conversation;

namespace Microsoft.Lync.Model
{
    internal class ClientState
    {
        readonly String path;
        internal String User = "";
        internal ContactAvailability Availability = ContactAvailability.Free;
        internal String Activity = "";
        internal readonly List<LocaleString> Notes = new List<LocaleString>();
        internal readonly List<String> Published = new List<String>();
        internal readonly List<Conversation.Conversation> Conversations = new List<Conversation.Conversation>();

        ClientState(String path) { this.path = path; }

        internal static ClientState Load()
        {
            String path = Environment.GetEnvironmentVariable("LYNC_CLIENT_STATE");
            if (String.IsNullOrEmpty(path) || !File.Exists(path))
            {
                throw new ClientNotFoundException();
            }
            ClientState state = new ClientState(path);
            Conversation.Conversation conversation = null;
            foreach (String line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                if (line.Trim() == "[conversation]")
                {
                    conversation = new Conversation.Conversation(state, "");
                    state.Conversations.Add(conversation);
                }
                if (eq < 0 || line.StartsWith("#"))
                {
                    continue;
                }
                String key = line.Substring(0, eq).Trim();
                String value = line.Substring(eq + 1).Trim();
                switch (key)
                {
                    case "user": state.User = value; break;
                    case "availability": state.Availability = (ContactAvailability)Enum.Parse(typeof(ContactAvailability), value, true); break;
                    case "activity": state.Activity = value; break;
                    case "note":
                        int space = value.IndexOf(' ');
                        state.Notes.Add(new LocaleString { LocaleId = int.Parse(value.Substring(0, space)), Value = value.Substring(space + 1) });
                        break;
                    case "published": state.Published.Add(value); break;
                    case "modality": conversation.Modality = value; break;
                    case "participant": conversation.Participants.Add(new Participant(new Contact(state, value))); break;
                    case "message": conversation.Messages.Add(value); break;
                }
            }
            return state;
        }

        internal void Save()
        {
            List<String> lines = new List<String> { "# Lync client stand-in state (see README.md)", "user=" + User, "availability=" + Availability, "activity=" + Activity };
            foreach (LocaleString note in Notes)
            {
                lines.Add("note=" + note.LocaleId + " " + note.Value);
            }
            foreach (String item in Published)
            {
                lines.Add("published=" + item);
            }
            foreach (Conversation.Conversation conversation in Conversations)
            {
                lines.Add("[conversation]");
                lines.Add("modality=" + conversation.Modality);
                foreach (Participant participant in conversation.Participants)
                {
                    lines.Add("participant=" + participant.Contact.Uri);
                }
                foreach (String message in conversation.Messages)
                {
                    lines.Add("message=" + message);
                }
            }
            File.WriteAllLines(path, lines);
        }

        /// <summary>
        /// Opens a conversation with the signed-in user in it.
        /// </summary>
        internal Conversation.Conversation Open(String modality)
        {
            Conversation.Conversation conversation = new Conversation.Conversation(this, modality);
            conversation.Participants.Add(new Participant(new Contact(this, User)));
            Conversations.Add(conversation);
            return conversation;
        }

        /// <summary>
        /// Every call completes at once: the change is already written when the callback runs.
        /// </summary>
        internal static IAsyncResult Complete(AsyncCallback callback, object asyncState)
        {
            // The callback runs on the calling thread before the Begin call returns, whereas the
            // SDK completes these calls later.
            Task done = new Task(s => { }, asyncState);
            done.RunSynchronously();
            callback?.Invoke(done);
            return done;
        }
    }
}
