// Zastępstwo (stand-in) biblioteki S22.Imap: tylko elementy wołane przez ETL-Lib (DownloadEmail).
// Połączenie IMAP, wyszukiwanie i pobieranie załączników wykonuje MailKit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using MailKit.Security;
using MimeKit;
using MimeKit.Utils;

namespace S22.Imap
{
    public enum AuthMethod
    {
        Login
    }

    public enum ContentDispositionType
    {
        Unknown,
        Inline,
        Attachment
    }

    public delegate bool ExaminePartDelegate(Bodypart part);

    public class ContentDisposition
    {
        public ContentDispositionType Type { get; set; }
    }

    // Opis części wiadomości przekazywany do filtra przed pobraniem jej treści
    public class Bodypart
    {
        public ContentDisposition Disposition { get; } = new ContentDisposition();
        public Dictionary<string, string> Parameters { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public long Size { get; set; }
    }

    public class SearchCondition
    {
        internal SearchQuery Query { get; private set; }
        internal uint? FromUid { get; private set; }

        public static SearchCondition SentSince(DateTime date)
        {
            return new SearchCondition { Query = SearchQuery.SentSince(date) };
        }

        // Wiadomości o UID większym od podanego
        public static SearchCondition GreaterThan(uint uid)
        {
            return new SearchCondition { FromUid = uid + 1 };
        }
    }

    public static class MailMessageExtensions
    {
        private const string DateHeader = "Date";

        public static DateTime? Date(this MailMessage message)
        {
            string value = message.Headers[DateHeader];
            if (value != null && DateUtils.TryParse(value, out DateTimeOffset date))
            {
                return date.LocalDateTime;
            }
            return null;
        }
    }

    public class ImapClient : IDisposable
    {
        private readonly MailKit.Net.Imap.ImapClient client = new MailKit.Net.Imap.ImapClient();
        private IMailFolder inbox;

        /// <summary>
        /// The method argument is ignored here: MailKit's Authenticate picks a SASL mechanism the
        /// server offers, whereas S22.Imap authenticates in the way AuthMethod names.
        /// </summary>
        public ImapClient(string hostname, int port, string username, string password, AuthMethod method, bool ssl)
        {
            client.Connect(hostname, port, ssl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);
            client.Authenticate(username, password);
            inbox = client.Inbox;
            // The inbox is opened read-only, so fetching does not mark messages as seen;
            // S22.Imap's GetMessages marks them seen by default.
            inbox.Open(FolderAccess.ReadOnly);
        }

        public IEnumerable<uint> Search(SearchCondition criteria)
        {
            IList<UniqueId> found = criteria.FromUid.HasValue
                ? inbox.Search(new UniqueIdRange(new UniqueId(criteria.FromUid.Value), UniqueId.MaxValue), SearchQuery.All)
                : inbox.Search(criteria.Query);
            return found.Select(u => u.Id).ToList();
        }

        public IEnumerable<MailMessage> GetMessages(IEnumerable<uint> uids, ExaminePartDelegate callback)
        {
            var messages = new List<MailMessage>();
            var ids = uids.Select(u => new UniqueId(u)).ToList();
            if (ids.Count == 0)
            {
                return messages;
            }
            foreach (var summary in inbox.Fetch(ids, MessageSummaryItems.UniqueId | MessageSummaryItems.Envelope | MessageSummaryItems.BodyStructure))
            {
                // Only sender, subject, the Date header and the parts the callback accepts are
                // filled in; S22.Imap also builds the message body and the other address fields.
                var message = new MailMessage();
                var from = summary.Envelope.From.Mailboxes.FirstOrDefault();
                if (from != null)
                {
                    message.From = new MailAddress(from.Address, from.Name);
                }
                message.Subject = summary.Envelope.Subject ?? string.Empty;
                if (summary.Envelope.Date.HasValue)
                {
                    message.Headers["Date"] = DateUtils.FormatDate(summary.Envelope.Date.Value);
                }
                foreach (var part in summary.BodyParts)
                {
                    var bodypart = new Bodypart { Size = part.Octets };
                    if (part.ContentDisposition != null)
                    {
                        bodypart.Disposition.Type = part.ContentDisposition.IsAttachment ? ContentDispositionType.Attachment : ContentDispositionType.Inline;
                    }
                    string name = part.FileName ?? part.ContentType.Name;
                    if (name != null)
                    {
                        bodypart.Parameters["name"] = name;
                    }
                    if (callback(bodypart))
                    {
                        var mime = (MimePart)inbox.GetBodyPart(summary.UniqueId, part);
                        var content = new MemoryStream();
                        mime.Content.DecodeTo(content);
                        content.Position = 0;
                        message.Attachments.Add(new Attachment(content, name));
                    }
                }
                messages.Add(message);
            }
            return messages;
        }

        public void Logout()
        {
            client.Disconnect(true);
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
