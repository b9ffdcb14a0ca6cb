// Stand-in for the Lync SDK and the running Lync client, which cannot be had here. The client's
// state is the plain text file named by LYNC_CLIENT_STATE (see ClientState.cs and README.md).
using System;
using System.Collections.Generic;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model.Extensibility;

namespace Microsoft.Lync.Model
{
    /// <summary>
    /// Only three of the SDK's availability values exist here; an availability line naming another
    /// value, such as Away, makes ClientState.Load throw.
    /// </summary>
    public enum ContactAvailability { None, Free, Busy }
    public enum ContactInformationType { Availability, Activity, Notes }
    public enum PublishableContactInformationType { Availability, CalendarData }

    public class ClientNotFoundException : Exception
    {
        public ClientNotFoundException() : base("No Lync client is running.") { }
    }

    public class LocaleString
    {
        public int LocaleId { get; set; }
        public String Value { get; set; }
    }

    public class LyncClient
    {
        readonly ClientState state;
        LyncClient(ClientState state) { this.state = state; }

        /// <summary>
        /// Each call rereads the state file into a new object, so a client obtained earlier misses
        /// later writes, unlike the SDK's client, which tracks the running client.
        /// </summary>
        public static LyncClient GetClient() { return new LyncClient(ClientState.Load()); }
        public static Automation GetAutomation() { return new Automation(ClientState.Load()); }

        public ContactManager ContactManager { get { return new ContactManager(state); } }
        public ConversationManager ConversationManager { get { return new ConversationManager(state); } }
        public Self Self { get { return new Self(state); } }
    }

    public class ContactManager
    {
        readonly ClientState state;
        internal ContactManager(ClientState state) { this.state = state; }

        public Contact GetContactByUri(String uri) { return new Contact(state, uri); }
    }

    public class Contact
    {
        readonly ClientState state;
        internal Contact(ClientState state, String uri) { this.state = state; Uri = uri; }

        public String Uri { get; }

        /// <summary>
        /// The client knows the presence of the signed-in user only.
        /// </summary>
        public object GetContactInformation(ContactInformationType type)
        {
            if (Uri != state.User)
            {
                return null;
            }
            switch (type)
            {
                case ContactInformationType.Availability: return state.Availability;
                case ContactInformationType.Activity: return state.Activity;
                default: return new List<object>(state.Notes);
            }
        }
    }

    public class Self
    {
        readonly ClientState state;
        internal Self(ClientState state) { this.state = state; }

        public Contact Contact { get { return new Contact(state, state.User); } }

        /// <summary>
        /// Calendar data 1 or 2 puts the user in a meeting (Busy); Availability sets it, and None
        /// hands it back to the client, which shows Free.
        /// </summary>
        public IAsyncResult BeginPublishContactInformation(IDictionary<PublishableContactInformationType, object> items, AsyncCallback callback, object asyncState)
        {
            foreach (KeyValuePair<PublishableContactInformationType, object> item in items)
            {
                state.Published.Add(item.Key + " " + item.Value);
                if (item.Key == PublishableContactInformationType.CalendarData && (Equals(item.Value, 1) || Equals(item.Value, 2)))
                {
                    state.Availability = ContactAvailability.Busy;
                }
                else if (item.Key == PublishableContactInformationType.Availability)
                {
                    ContactAvailability availability = (ContactAvailability)item.Value;
                    state.Availability = availability == ContactAvailability.None ? ContactAvailability.Free : availability;
                }
            }
            state.Save();
            return ClientState.Complete(callback, asyncState);
        }
    }
}
