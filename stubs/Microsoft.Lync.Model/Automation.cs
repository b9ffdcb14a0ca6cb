// Stand-in for the Lync SDK's Automation, which opens conversations in the client's state file
// (see ClientState.cs).
using System;
using System.Collections.Generic;

namespace Microsoft.Lync.Model.Extensibility
{
    public enum AutomationModalities { Video }
    public enum AutomationModalitySettings { }

    public class Automation
    {
        readonly ClientState state;
        internal Automation(ClientState state) { this.state = state; }

        /// <summary>
        /// Settings are ignored here, unlike the SDK, which applies them to the new conversation.
        /// </summary>
        public IAsyncResult BeginStartConversation(AutomationModalities modalities, IEnumerable<String> participantUris, IDictionary<AutomationModalitySettings, object> settings, AsyncCallback callback, object asyncState)
        {
            Conversation.Conversation conversation = state.Open(modalities.ToString());
            foreach (String uri in participantUris)
            {
                conversation.Participants.Add(new Conversation.Participant(new Contact(state, uri)));
            }
            state.Save();
            return ClientState.Complete(callback, asyncState);
        }
    }
}
