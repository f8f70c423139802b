/*
 * Integration tests that start a real Dovecot IMAP server once per test class, put messages into
 * an account's Inbox over IMAP, then run MaleService.Download with a Gui that records callbacks.
 * They check what lands in EmailsTable, which mails are handed on, and that a refused sign-in only
 * asks for the password again.
 */
using MailKit;
using MailKit.Net.Imap;
using MimeKit;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace SylaTra.Tests
{
    // Debian's dovecot-imapd on a loopback port, with a config and passwd file of its own in a new temp folder
    public sealed class Dovecot : IDisposable
    {
        /// <summary>
        /// A new, uniquely named temp folder holds the config, password file, runtime state and
        /// mail of this server.
        /// </summary>
        readonly DirectoryInfo _folder = Directory.CreateTempSubdirectory();
        readonly Process _process;
        internal readonly int port;

        public Dovecot()
        {
            // Binding to port 0 lets the OS choose a free port; the listener is stopped again so
            // Dovecot can listen on it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            string dir = _folder.FullName;
            Directory.CreateDirectory(dir + "/home");
            // The folder is opened to all for reading and traversal, and home is given to nobody,
            // the user Dovecot reads and writes mail as under the userdb line below.
            Process.Start("chmod", "755 " + dir).WaitForExit();
            Process.Start("chown", "nobody " + dir + "/home").WaitForExit();
            // Two users with the same plain-scheme password, the one Append signs in with.
            File.WriteAllText(dir + "/passwd", "imap@example.com:{PLAIN}secret\nrefused@example.com:{PLAIN}secret\n");
            // Loopback only, with SSL off and plaintext sign-in allowed so clients log in without
            // TLS; each user's mail is a Maildir under home/%u, %u being the user name.
            File.WriteAllText(dir + "/dovecot.conf", $@"protocols = imap
listen = 127.0.0.1
base_dir = {dir}/run
state_dir = {dir}/state
log_path = /dev/stderr
ssl = no
disable_plaintext_auth = no
default_internal_user = nobody
default_login_user = nobody
passdb {{
  driver = passwd-file
  args = {dir}/passwd
}}
userdb {{
  driver = static
  args = uid=nobody gid=nogroup home={dir}/home/%u mail=maildir:{dir}/home/%u/Maildir
}}
service imap-login {{
  inet_listener imap {{
    port = {port}
  }}
}}
");
            // -F keeps Dovecot in the foreground so this Process is the server and can be killed;
            // its log goes to stderr, read asynchronously so the pipe never fills.
            _process = Process.Start(new ProcessStartInfo("/usr/sbin/dovecot", "-F -c " + dir + "/dovecot.conf") { RedirectStandardError = true });
            _process.BeginErrorReadLine();
            // Polls up to 100 times, 100 ms apart, about ten seconds, until a connection succeeds.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                        return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException("dovecot does not answer on port " + port);
        }

        internal Kitty Account(string address)
        {
            // Points an account at the local server; other fields stay at their defaults.
            return new Kitty { email = address, imap = "127.0.0.1", imap_port = port };
        }

        internal void Append(string address, MimeMessage message)
        {
            using (ImapClient client = new ImapClient())
            {
                client.Connect("127.0.0.1", port);
                client.Authenticate(address, "secret");
                // Appending places the message directly in the Inbox, as if it had been delivered.
                client.Inbox.Append(new AppendRequest(message));
                client.Disconnect(true);
            }
        }

        public void Dispose()
        {
            // Kill(true) ends the whole process tree, Dovecot's child processes included, before
            // the folder is deleted.
            _process.Kill(true);
            _process.WaitForExit();
            _folder.Delete(true);
        }
    }

    /// <summary>
    /// Records MainGui callbacks in lists so tests can check them instead of a window.
    /// </summary>
    internal class Gui : MainGui
    {
        internal List<PkeeMail> mails = new List<PkeeMail>();
        internal List<string> reauths = new List<string>();

        public void YouGotMail(PkeeMail pkee)
        {
            mails.Add(pkee);
        }

        public void Reauth(string address)
        {
            reauths.Add(address);
        }
    }

    public class DownloadTests : IClassFixture<Dovecot>
    {
        /// <summary>
        /// Nine in the morning two days ago, fixed for the run so stored dates can be compared with
        /// it.
        /// </summary>
        static readonly DateTimeOffset Sent = new DateTimeOffset(DateTime.Today.AddDays(-2).AddHours(9));
        readonly Dovecot _dovecot;

        public DownloadTests(Dovecot dovecot)
        {
            _dovecot = dovecot;
        }

        private static MimeMessage Message(string subject, TextPart body, string cc = null)
        {
            MimeMessage message = new MimeMessage { Subject = subject, Date = Sent, Body = body };
            message.From.Add(new MailboxAddress("Ann", "ann@example.com"));
            message.To.Add(new MailboxAddress("", "imap@example.com"));
            if (cc != null)
                message.Cc.Add(MailboxAddress.Parse(cc));
            return message;
        }

        [Fact]
        public async Task NewInboxMailsAreStoredAndHandedOnOnce()
        {
            _dovecot.Append("imap@example.com", Message("html one", new TextPart("html") { Text = "<p>Hi</p>" }));
            _dovecot.Append("imap@example.com", Message("text one", new TextPart("plain") { Text = "line\nnext" }, "cc@example.com"));
            PassMan.Save("imap@example.com", "secret");
            Gui gui = new Gui();

            // The second download must find nothing new: exactly two rows and two callbacks are
            // expected after both.
            await MaleService.Download(_dovecot.Account("imap@example.com"), gui);
            await MaleService.Download(_dovecot.Account("imap@example.com"), gui);

            // With null, GetNewEmails returns every stored mail of the account; ordering by rowid
            // gives the order they were stored.
            var stored = new EmailsTable().GetNewEmails("imap@example.com", null).OrderBy(mail => mail.rowid)
                .Select(mail => (mail.from, mail.to, mail.cc, mail.subject, mail.html, mail.date));
            // From is stored as a quoted name with the address in angle brackets, a missing Cc as
            // "", the HTML body with a trailing newline, plain text as HTML with <br> after each
            // line, and the Date header as local time.
            Assert.Equal(new[]
            {
                ("\"Ann\" <ann@example.com>", "imap@example.com", "", "html one", "<p>Hi</p>\n", Sent.LocalDateTime),
                ("\"Ann\" <ann@example.com>", "imap@example.com", "cc@example.com", "text one", "line<br>next<br>", Sent.LocalDateTime)
            }, stored);
            Assert.Equal(new[] { "html one", "text one" }, gui.mails.Select(mail => mail.subject));
            Assert.Empty(gui.reauths);
        }

        [Fact]
        public async Task RefusedSignInAsksForThePasswordAndStoresNothing()
        {
            _dovecot.Append("refused@example.com", Message("unread", new TextPart("plain") { Text = "x" }));
            // A wrong saved password makes the server refuse sign-in; one Reauth, no mails and no
            // rows are expected.
            PassMan.Save("refused@example.com", "wrong");
            Gui gui = new Gui();

            await MaleService.Download(_dovecot.Account("refused@example.com"), gui);

            Assert.Equal(new[] { "refused@example.com" }, gui.reauths);
            Assert.Empty(gui.mails);
            Assert.Empty(new EmailsTable().GetNewEmails("refused@example.com", null));
        }
    }
}
