/*
 * Wraps the Lync client API for three actions: sending an instant message to a set of contacts,
 * starting a video conversation, and publishing a status derived from a numeric code. Each public
 * method fetches the running client itself and only starts an asynchronous operation. One of the
 * callbacks signals completion by setting the shared _done flag, which callers poll through Done.
 * setStatus keeps its chosen availability in lyncAvailability_ToBeSet so a caller can compare it
 * later with getCurrentStatus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model.Extensibility;

namespace m_plugin_launcher
{
    class LyncCommunicator
    {
        LyncClient _client;
        /// <summary>
        /// Set by any completion callback and never reset, so one instance tracks a single
        /// operation.
        /// </summary>
        bool _done = false;
        public bool Done
        {
            get { return _done; }
        }
        /// <summary>
        /// Free is only a starting value; setStatus overwrites it with Busy or None before
        /// publishing anything.
        /// </summary>
        public Microsoft.Lync.Model.ContactAvailability lyncAvailability_ToBeSet= Microsoft.Lync.Model.ContactAvailability.Free ;

        /// <summary>
        /// Compares the arrays as multisets: lengths must match, then both are sorted in place and
        /// matched element by element with ordinal string equality. For example, {b,a} and {a,b}
        /// both sort to {a,b} and match, while {a,a} and {a,b} do not. The only caller passes fresh
        /// ToArray copies, so the in-place sort touches nothing else.
        /// </summary>
        private bool EqualContacts(String[] contacts1, String[] contacts2)
        {
            bool ret = true;
            if (contacts1.Length != contacts2.Length)
            {
                ret = false;
            }
            else
            {
                Array.Sort(contacts1);
                Array.Sort(contacts2);
                for (int i = 0; i < contacts1.Length; i++)
                {
                    if (contacts1[i] != contacts2[i])
                    {
                        ret = false;
                        break;
                    }
                }
            }
            return ret;
        }
        public bool SendMessage(String host, String[] contacts, string message)
        {
            bool ret = false;
            try
            {
                _client = LyncClient.GetClient();
                List<String> contactList = new List<String>();
                foreach (String ctt in contacts)
                {
                    // Resolving each URI through the contact manager makes the comparison below
                    // use the URI the client reports, the same source as the participant URIs.
                    Contact ctct = _client.ContactManager.GetContactByUri(ctt);
                    contactList.Add(ctct.Uri);
                }
                Conversation conv = null;
                foreach (Conversation c in _client.ConversationManager.Conversations)
                {
                    List<String> convContactList = new List<String>();
                    foreach (Participant p in c.Participants)
                    {
                        String name = p.Contact.Uri;
                        // The local user, passed as host, is skipped so a conversation matches
                        // when its other participants are exactly the requested contacts.
                        if (name != host)
                        {
                            convContactList.Add(name);
                        }
                    }
                    bool isEqual = EqualContacts(convContactList.ToArray(), contactList.ToArray());
                    if (isEqual)
                    {
                        conv = c;
                        break;
                    }
                }
                if (conv == null)
                {
                    conv = _client.ConversationManager.AddConversation();
                    foreach (String ctt in contacts)
                    {
                        Contact ctct = _client.ContactManager.GetContactByUri(ctt);
                        conv.AddParticipant(ctct);
                    }
                }

                // The dictionary travels only as the async state object; the text itself is the
                // first argument of BeginSendMessage.
                Dictionary<Microsoft.Lync.Model.Conversation.InstantMessageContentType, string> dictionary = new Dictionary<Microsoft.Lync.Model.Conversation.InstantMessageContentType, string>();
                dictionary.Add(Microsoft.Lync.Model.Conversation.InstantMessageContentType.PlainText, message);
                ((InstantMessageModality)conv.Modalities[ModalityTypes.InstantMessage]).BeginSendMessage(message, new AsyncCallback(BeginSendMessageCallback), dictionary);
                // True means the send was started, not delivered. Only ClientNotFoundException is
                // caught, so any other failure propagates to the caller.
                ret = true;
            }
            catch (ClientNotFoundException exp)
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Asks the automation interface to open a video conversation with the given URIs and no
        /// extra modality settings. Returns true once the request is started, and AVCallback later
        /// sets _done. Returns false if no automation object exists or any exception occurs; in
        /// that case the exception message is written to the console.
        /// </summary>
        public bool LaunchVideoCall(String[] contacts)
        {
            try
            {
                Automation automation = LyncClient.GetAutomation();

                if (automation != null)
                {
                    Dictionary<AutomationModalitySettings, object> mediaConfigurations = new Dictionary<AutomationModalitySettings, object>();
                    List<String> contactList = new List<String>();
                    foreach (String c in contacts)
                    {
                        contactList.Add(c);
                    }
                    automation.BeginStartConversation(AutomationModalities.Video, contactList, mediaConfigurations, AVCallback, null);
                    

                    return true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Catch clause caught : {0} \n", ex.Message);
            }
            return false;
        }
        private void BeginSendMessageCallback(IAsyncResult r)
        {
            _done = true;
        }

        private void AVCallback(IAsyncResult r)
        {
            _done = true;
        }

        private void ChgStatusCallBack(IAsyncResult r)
        {
            _done = true;
        }

        /// <summary>
        /// Codes 3 and 8 set the target to Busy and publish calendar data 1 or 2 respectively. Any
        /// other code leaves the target None and publishes only if a locale-1033 note equals one of
        /// two fixed phrases. Returns true whenever no exception occurs, even when nothing was
        /// published, and then no callback fires and _done stays false.
        /// </summary>
        public bool setStatus(int zoomStatus)
        {
            bool bRes = false;
            bool b_In_Other_App = false;
            try
            {
                this._client = LyncClient.GetClient();
                Microsoft.Lync.Model.ContactAvailability availabilityToSet = Microsoft.Lync.Model.ContactAvailability.None;
                if (zoomStatus == 3 || zoomStatus == 8)
                {
                    availabilityToSet = Microsoft.Lync.Model.ContactAvailability.Busy ;
                }
                else
                {
                    Microsoft.Lync.Model.ContactAvailability lyncAvailability = (Microsoft.Lync.Model.ContactAvailability)_client.Self.Contact.GetContactInformation(ContactInformationType.Availability);
                    string ActivityString = _client.Self.Contact.GetContactInformation(ContactInformationType.Activity).ToString();
                    // The cast to List<object> throws if the client returns another type; the
                    // catch then makes the method return false.
                    List<object> ps = (List<object>)_client.Self.Contact.GetContactInformation(ContactInformationType.Notes);
                    foreach (Microsoft.Lync.Model.LocaleString p in ps)
                    {
                        if (p.LocaleId == 1033)
                        {
                            if ("In a Zoom meeting" == p.Value || "In a Zoom meeting - Presenting" == p.Value)
                            {
                                b_In_Other_App = true;
                                break;
                            }
                        }
                    }
                }
                lyncAvailability_ToBeSet = availabilityToSet;
                if (zoomStatus == 3)
                {
                    Dictionary<PublishableContactInformationType, object> dictionary = new Dictionary<PublishableContactInformationType, object>();
                    dictionary.Add(PublishableContactInformationType.CalendarData, 1);
                    this._client.Self.BeginPublishContactInformation(dictionary, new AsyncCallback(ChgStatusCallBack), null);
                }
                else if (zoomStatus == 8)
                {
                    Dictionary<PublishableContactInformationType, object> dictionary = new Dictionary<PublishableContactInformationType, object>();
                    dictionary.Add(PublishableContactInformationType.CalendarData, 2);
                    this._client.Self.BeginPublishContactInformation(dictionary, new AsyncCallback(ChgStatusCallBack), null);
                }
                else if (b_In_Other_App)
                {
                    Dictionary<PublishableContactInformationType, object> dictionary = new Dictionary<PublishableContactInformationType, object>();
                    // On this path lyncAvailability_ToBeSet is always None, since codes 3 and 8
                    // never reach this branch.
                    dictionary.Add(PublishableContactInformationType.Availability, lyncAvailability_ToBeSet);
                    this._client.Self.BeginPublishContactInformation(dictionary, new AsyncCallback(ChgStatusCallBack), null);
                }
                bRes = true;
            }
            catch (Exception e)
            {
                bRes = false;
            }
            return bRes;
        }

        /// <summary>
        /// Writes the signed-in user's availability into the ref argument; on any exception it
        /// returns false and leaves the argument unchanged.
        /// </summary>
        public bool getCurrentStatus(ref ContactAvailability lyncAvailability)
        {
            bool bRes = false;
            try
            {
                this._client = LyncClient.GetClient();
                Object status = _client.Self.Contact.GetContactInformation(ContactInformationType.Availability);
                lyncAvailability = (Microsoft.Lync.Model.ContactAvailability)status;
                bRes = true;
            }
            catch (Exception e)
            {
                bRes = false;
            }
            return bRes;
        }
    }
}
