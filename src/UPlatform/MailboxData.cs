/*
 * Parses the server's mailbox reply into mail items and hands the result to a callback, which runs
 * on success and failure alike. On success, ProcessResponse fills the object from the JSON text
 * with MailBodyConverter added, so each MailBody field is built by the converter. The converter
 * loads each body into a JObject, reads its mailType to choose between SupportMailBody and plain
 * MailBody, and then fills the chosen object from that same JObject.
 */
using System;
using System.Collections.Generic;
using CI.HttpClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UPlatform
{
    /// <summary>
    /// Server reply with the unread mail of the user. Each item's body is read as a
    /// SupportMailBody when its mailType is MailItem.ADMIN_MAIL_ITEM, otherwise as a plain
    /// MailBody.
    /// </summary>
    [Serializable]
    public class MailboxData : ReturnedData
    {
        public List<MailItem> mailItems;
        public ProcessMailboxDelegate mailboxDelegate;

        public MailboxData(ProcessMailboxDelegate md)
        {
            mailboxDelegate = md;
        }

        internal void ProcessResponse(HttpResponseMessage<string> responseMessage)
        {
            StatusCode = responseMessage.StatusCode;
            IsSuccessStatusCode = responseMessage.IsSuccessStatusCode;

            if (IsSuccessStatusCode)
            {
                var settings = new JsonSerializerSettings();
                settings.Converters.Add(new MailBodyConverter());
                JsonConvert.PopulateObject(responseMessage.Data, this, settings);
            }

            mailboxDelegate(this);
        }

        private class MailBodyConverter : JsonConverter
        {
            public override bool CanWrite { get { return false; } }

            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(MailBody);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }
                // Loading the whole body first lets mailType be read before the object is created;
                // a missing mailType casts to null, which selects the plain MailBody.
                JObject body = JObject.Load(reader);
                MailBody mailBody = (int?)body["mailType"] == MailItem.ADMIN_MAIL_ITEM ? new SupportMailBody() : new MailBody();
                // CanConvert matches only the exact MailBody type, so filling a SupportMailBody
                // through the same serializer does not call this converter again.
                serializer.Populate(body.CreateReader(), mailBody);
                return mailBody;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
