// Stand-in for the Lync SDK's conversations, kept in the client's state file (see ClientState.cs).
using System;
using System.Collections.Generic;

namespace Microsoft.Lync.Model.Conversation
{
    public enum ModalityTypes { InstantMessage }
    public enum InstantMessageContentType { PlainText }

    public class ConversationManager
    {
        readonly ClientState state;
        internal ConversationManager(ClientState state) { this.state = state; }

        public List<Conversation> Conversations { get { return state.Conversations; } }

        public Conversation AddConversation()
        {
            Conversation conversation = state.Open("InstantMessage");
            state.Save();
            return conversation;
        }
    }

    public class Conversation
    {
        internal readonly ClientState State;
        internal String Modality;
        internal readonly List<String> Messages = new List<String>();

        internal Conversation(ClientState state, String modality)
        {
            State = state;
            Modality = modality;
            // Only an instant-message modality exists here, even for Video conversations, unlike
            // the SDK, which also lists audio-video.
            Modalities = new Dictionary<ModalityTypes, InstantMessageModality> { { ModalityTypes.InstantMessage, new InstantMessageModality(this) } };
        }

        public List<Participant> Participants { get; } = new List<Participant>();
        public Dictionary<ModalityTypes, InstantMessageModality> Modalities { get; }

        public Participant AddParticipant(Contact contact)
        {
            Participant participant = new Participant(contact);
            Participants.Add(participant);
            State.Save();
            return participant;
        }
    }

    public class Participant
    {
        internal Participant(Contact contact) { Contact = contact; }

        public Contact Contact { get; }
    }

    public class InstantMessageModality
    {
        readonly Conversation conversation;
        internal InstantMessageModality(Conversation conversation) { this.conversation = conversation; }

        public IAsyncResult BeginSendMessage(String message, AsyncCallback callback, object asyncState)
        {
            conversation.Messages.Add(message);
            conversation.State.Save();
            return ClientState.Complete(callback, asyncState);
        }
    }
}
