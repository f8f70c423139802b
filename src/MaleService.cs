/*
 * Finds mail server settings for an address's domain, and fetches new Inbox messages over IMAP
 * into the local emails table. Download opens the inbox read-only and compares each UID with the
 * one stored in settings under section "uid". For each newer message it inserts the mail, records
 * its UID and hands it to the GUI. Login failures go to the GUI for reauthorisation; other errors
 * are logged.
 */
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using MailKit.Security;
using MimeKit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace SylaTra
{
    internal class EmailServiceParams
    {
        public string imap { get; set; }
        public int imap_port { get; set; }
        public string smtp { get; set; }
        public int smtp_port { get; set; }
    }

    internal static class MaleService
    {
        // EmailServices.json ships in SylaTraAI/ beside the program: { "domain": { "imap": ..., "imap_port": ..., "smtp": ..., "smtp_port": ... } }
        internal static EmailServiceParams Server(string address)
        {
            // The text after the last '@', trimmed and lowercased, is the lookup key. With no '@',
            // LastIndexOf gives -1 and the whole address is used.
            string domain = address.Substring(address.LastIndexOf('@') + 1).Trim().ToLower();
            try
            {
                string json = File.ReadAllText(Util.MyFolder() + "EmailServices.json");
                var services = JsonSerializer.Deserialize<Dictionary<string, EmailServiceParams>>(json);
                // An unknown domain returns null, the same as a read or parse failure.
                return services.TryGetValue(domain, out EmailServiceParams esp) ? esp : null;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("MaleService.Server(" + address + ") " + ex.Message);
                return null;
            }
        }

        // downloads the INBOX mails of the last year (the filter's default range) above the last UID had for that address
        internal static async Task Download(Kitty kitty, MainGui gui)
        {
            try
            {
                using (ImapClient client = new ImapClient())
                {
                    await client.ConnectAsync(kitty.imap, kitty.imap_port);
                    await client.AuthenticateAsync(kitty.email, PassMan.Get(kitty.email));
                    await client.Inbox.OpenAsync(FolderAccess.ReadOnly);

                    SettingsTable st = new SettingsTable();
                    EmailsTable et = new EmailsTable();
                    long lastuid = Util.GetLong(st.Get("uid", kitty.email));
                    foreach (UniqueId uid in await client.Inbox.SearchAsync(SearchQuery.DeliveredAfter(DateTime.Today.AddYears(-1))))
                    {
                        // A UID at or below the stored one was already handled by an earlier run.
                        if (uid.Id <= lastuid)
                            continue;

                        MimeMessage message = await client.Inbox.GetMessageAsync(uid);
                        PkeeMail mail = new PkeeMail
                        {
                            received_by = kitty.email,
                            from = message.From.ToString(),
                            to = message.To.ToString(),
                            cc = message.Cc.ToString(),
                            subject = message.Subject ?? string.Empty,
                            html = message.HtmlBody ?? Util.Text2Html(message.TextBody ?? string.Empty),
                            date = message.Date.LocalDateTime
                        };
                        et.Insert(mail, "Inbox");
                        // The UID is saved after each message rather than at the end, so an
                        // interrupted run resumes after the last stored mail.
                        st.Set("uid", kitty.email, uid.Id.ToString());
                        gui.YouGotMail(mail);
                    }
                    await client.DisconnectAsync(true);
                }
            }
            catch (AuthenticationException)
            {
                gui.Reauth(kitty.email);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("MaleService.Download(" + kitty.email + ") " + ex.Message);
            }
        }
    }
}
