/*
 * Shows one mail in the list, either a stored mail with a header and an HTML body that opens on
 * click, or a compose form that sends over SMTP. SetEmail fills the header and hooks the header
 * click, and TopClicked then shows or hides the browser. Compose turns the view into a form,
 * optionally quoting a reply. SendClick copies the form into _pkee, sends it with MailKit using
 * the stored account whose address matches From, stores it under "Sent" and reports back to
 * _parentList. Every button and header handler calls through _parentList, so the owner must set it
 * before the view can be used.
 */
using MailKit.Net.Smtp;
using MimeKit;
using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SylaTra
{
    public partial class EmailView : UserControl
    {
        /// <summary>
        /// Starts as an empty mail so a compose view has an object for SendClick to fill; SetEmail
        /// replaces it with the stored mail.
        /// </summary>
        internal PkeeMail _pkee = new PkeeMail();
        /// <summary>
        /// Nothing in this class assigns it; the reply, delete, send and header handlers all
        /// dereference it.
        /// </summary>
        internal EmailListControl _parentList;
        internal bool _open;

        // height: -1 for a stored mail, the view's height for a compose view
        public EmailView(double height)
        {
            InitializeComponent();
            // A height of 0 or less, such as -1 for a stored mail, leaves Height unset so the
            // layout sizes the view.
            if (height > 0)
            {
                Height = height;
            }
            // The lambdas read _pkee when clicked, so they see the mail set later by SetEmail.
            _emailTop.ReplyButton.Click += (sender, e) => _parentList.Compose(_pkee);
            _emailTop.DeleteButton.Click += (sender, e) => _parentList.DeleteEmail(this, _pkee);
            _emailTop.SendButton.Click += SendClick;
        }

        internal void SetEmail(PkeeMail mail)
        {
            _pkee = mail;
            _emailTop.SetFrom(mail.from);
            _emailTop.subjectText.Text = mail.subject;
            _emailTop.lbDate.Content = mail.date.ToString("g");
            ShowAddresses(_emailTop.toStack, mail.to);
            ShowAddresses(_emailTop.ccStack, mail.cc);
            // The header click is hooked only here, so only views given a mail can toggle their
            // body.
            _emailTop.MouseLeftButtonUp += TopClicked;
        }

        private static void ShowAddresses(StackPanel stack, string addresses)
        {
            // Splits on commas and drops empty pieces, so an empty string adds nothing; each entry
            // shows the name getNameEmail finds, or else the address, with the whole trimmed entry
            // as tooltip.
            foreach (string address in addresses.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                Util.getNameEmail(address.Trim(), out string email, out string name);
                stack.Children.Add(new TextBlock { Text = name.Length > 0 ? name : email, ToolTip = address.Trim() });
            }
        }

        private void TopClicked(object sender, MouseButtonEventArgs e)
        {
            _open = !_open;
            browser.Visibility = _open ? Visibility.Visible : Visibility.Collapsed;
            if (_open)
            {
                // WebBrowser refuses an empty string: an empty body opens as an empty page
                string html = Util.QuickCleanHtml(_pkee.html);
                browser.NavigateToString(html.Length > 0 ? html : " ");
                // Sized after it becomes visible, so the header's ActualHeight is used in the
                // calculation.
                ResizeBrowser();
                _parentList._scrollTo(this);
            }
        }

        internal void ResizeBrowser()
        {
            // Fills the list height minus the header and a 20-unit margin, never below 200: a list
            // of 700 with a header of 120 gives 560, and a list of 300 with a header of 150 gives
            // 130, raised to 200.
            browser.Height = Math.Max(200, _parentList.ActualHeight - _emailTop.ActualHeight - 20);
        }

        internal void SetFontSize(double fontsize)
        {
            FontSize = fontsize;
        }

        internal void MaybeExtractTextMaybeInvokeAI()
        {
            // The preview is the plain text flattened onto one line.
            _emailTop.textPreview.Text = PlainText(_pkee.html).Replace("\n", " ");
        }

        private static string PlainText(string html)
        {
            // A newline goes before each <br, <p and <div so line and block breaks survive once
            // the text between < and > is handed to RemoveSomeContent; the result is then
            // HTML-decoded (&amp; becomes &) and its blank lines reduced.
            string text = Util.CleanHtmlStrict(html).Replace("<br", "\n<br").Replace("<p", "\n<p").Replace("<div", "\n<div");
            return Util.ReduceBlankLines(WebUtility.HtmlDecode(Util.RemoveSomeContent(text, "<", ">")));
        }

        internal void Compose(PkeeMail reply)
        {
            // Without a From, the first stored account is used; with no accounts FirstOrDefault
            // gives null and SetFrom gets null.
            if (string.IsNullOrEmpty(_emailTop.fromText.Text))
            {
                _emailTop.SetFrom(new SettingsTable().Kitties().FirstOrDefault()?.email);
            }
            _emailTop.ReplyButton.Visibility = Visibility.Collapsed;
            _emailTop.SendButton.Visibility = Visibility.Visible;
            composePanel.Visibility = Visibility.Visible;
            if (reply != null)
            {
                toTextbox.Text = reply.from;
                subjectTextbox.Text = "Re: " + reply.subject;
                // The original text is quoted below two empty lines, each of its lines prefixed
                // with "> ": "Hi\nBye" becomes "> Hi\n> Bye".
                textTextbox.Text = "\n\n" + reply.from + " wrote:\n> " + PlainText(reply.html).Replace("\n", "\n> ");
            }
            toTextbox.Focus();
        }

        /// <summary>
        /// _pkee is filled before sending, so the filled values stay in it even if sending fails;
        /// the stored copy gets HTML built from the text, while the sent message carries the plain
        /// text.
        /// </summary>
        private async void SendClick(object sender, RoutedEventArgs e)
        {
            string from = _emailTop.fromText.Text;
            _pkee.received_by = _pkee.from = from;
            _pkee.to = toTextbox.Text;
            _pkee.subject = subjectTextbox.Text;
            _pkee.html = Util.Text2Html(textTextbox.Text);
            _pkee.date = DateTime.Now;
            _pkee.sent = _pkee.read = true;
            try
            {
                // The account is matched by exact address; no match throws into the catch below,
                // so the user sees "Not sent".
                Kitty kitty = new SettingsTable().Kitties().Find(k => k.email == from) ?? throw new InvalidOperationException("\"" + from + "\" is not a stored account");
                MimeMessage message = new MimeMessage();
                message.From.Add(new MailboxAddress(kitty.name, from));
                // Parse throws on a malformed To line, which also ends in the catch.
                message.To.AddRange(InternetAddressList.Parse(_pkee.to));
                message.Subject = _pkee.subject;
                message.Body = new TextPart("plain") { Text = textTextbox.Text };
                using (SmtpClient client = new SmtpClient())
                {
                    // Connects to the account's SMTP host and port, then signs in with the
                    // password PassMan holds for that address.
                    await client.ConnectAsync(kitty.smtp, kitty.smtp_port);
                    await client.AuthenticateAsync(from, PassMan.Get(from));
                    await client.SendAsync(message);
                    await client.DisconnectAsync(true);
                }
                // The mail is stored only after the server accepted it; the list then adds it and
                // drops this compose view.
                new EmailsTable().Insert(_pkee, "Sent");
                _parentList.AddSent(_pkee);
                _parentList.RemoveWindow(this);
            }
            catch (Exception ex)
            {
                // Any failure, from account lookup to SMTP, is logged, shown to the user and
                // handed to the list.
                Logger.Instance.Error("send " + ex.Message);
                MainWindow.Instance.TellUser("Not sent", ex.Message);
                _parentList.EmailNotSent(this);
            }
        }
    }
}
