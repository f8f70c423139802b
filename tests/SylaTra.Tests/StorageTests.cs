/*
 * Tests of AddressBookTable, SettingsTable and EmailsTable against the one database file, which
 * Setup deletes at module start so the run begins with an empty store. The assembly attribute
 * turns off parallel tests, so these tables are never written by two tests at once; each test uses
 * its own addresses so rows from other tests do not disturb its results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace SylaTra.Tests
{
    public class AddressBookTests
    {
        [Fact]
        public void ContactsAreListedByNameFoundUpdatedAndDeleted()
        {
            AddressBookTable tbl = new AddressBookTable();
            // Insert reports success with true.
            Assert.True(tbl.Insert("Zed", "zed@example.com", "", DateTime.UtcNow));
            Assert.True(tbl.Insert("amy", "Amy@example.com", "", DateTime.UtcNow));

            var all = tbl.GetAll();
            // Names sort ignoring case: "amy" comes before "Zed", though ordinal order would put
            // "Z" first.
            Assert.Equal(new[] { "amy", "Zed" }, all.Select(row => (string)row["name"]));
            // The rowid column comes back as long, hence the double cast.
            int amy = (int)(long)all[0]["rowid"];
            Assert.Equal(amy, Util.GetInt(tbl.GetId("amy@example.com")));
            Assert.Equal("amy@example.com", tbl.GetEmail("AMY"));

            // Update is by rowid and can change the name while keeping the address.
            Assert.True(tbl.Update(amy, "Amy Pond", "amy@example.com", ""));
            Assert.Equal("amy@example.com", tbl.GetEmail("amy pond"));

            tbl.Delete((int)(long)all[1]["rowid"]);
            Assert.Equal(new[] { "Amy Pond" }, tbl.GetAll().Select(row => (string)row["name"]));

            // a second contact with the same address gets its own row, and is deleted alone
            Assert.True(tbl.Insert("Amy at work", "amy@example.com", "", DateTime.UtcNow));
            // With two contacts on one address, GetId gives the newer row, which the delete below
            // removes alone.
            int work = Util.GetInt(tbl.GetId("amy@example.com"));
            Assert.NotEqual(amy, work);
            tbl.Delete(work);
            Assert.Equal(new[] { "Amy Pond" }, tbl.GetAll().Select(row => (string)row["name"]));
        }
    }

    public class SettingsTableTests
    {
        [Fact]
        public void AccountIsStoredRenamedAndDeletedWithItsPassword()
        {
            SettingsTable st = new SettingsTable();
            Kitty kitty = new Kitty { name = "Kit", email = "kit@example.com", smtp = "smtp.example.com", smtp_port = 587 };
            // Updating an account with no rowid inserts it and fills in the rowid.
            st.Update(kitty);
            Assert.True(kitty.rowid > 0);

            kitty.name = "Kat";
            st.Update(kitty);
            // A new object with an existing address updates that account's row and takes its
            // rowid; accounts are matched by address.
            Kitty again = new Kitty { name = "Kat", email = "kit@example.com", smtp = "smtp.example.com", smtp_port = 465 };
            st.Update(again);

            Kitty stored = st.Kitties().Single(k => k.email == "kit@example.com");
            Assert.Equal((kitty.rowid, "Kat", "smtp.example.com", 465), (stored.rowid, stored.name, stored.smtp, stored.smtp_port));
            Assert.Equal(kitty.rowid, again.rowid);

            st.Set("password", "kit@example.com", "cipher");
            Assert.Equal("cipher", st.Get("password", "kit@example.com"));
            // An unknown address gives null, not an empty string.
            Assert.Null(st.Get("password", "nobody@example.com"));

            // Deleting an account also deletes its stored password.
            st.Delete("kit@example.com");
            Assert.Null(st.Get("password", "kit@example.com"));
            Assert.DoesNotContain(st.Kitties(), k => k.email == "kit@example.com");
        }
    }

    public class EmailsTableTests
    {
        static readonly DateTime Day = new DateTime(2026, 3, 10);

        private static PkeeMail Store(EmailsTable tbl, string account, DateTime date, string mailbox, string subject)
        {
            PkeeMail mail = new PkeeMail { received_by = account, from = "Ann <ann@example.com>", to = "bob@example.com", subject = subject, html = "<p>" + subject + "</p>", date = date };
            Assert.True(tbl.Insert(mail, mailbox));
            return mail;
        }

        private static string[] Subjects(List<PkeeMail> mails)
        {
            return mails.Select(mail => mail.subject).ToArray();
        }

        [Fact]
        public void AllEmailsAreTheInboxOfTheAccountsWithinTheDates()
        {
            EmailsTable tbl = new EmailsTable();
            // With From the day before Day and To Day at midnight, a mail at 23:00 on Day is
            // included, one five days back is not, and Sent mails and other accounts are left out;
            // null dates remove both bounds and the result is newest first.
            Store(tbl, "in@example.com", Day.AddHours(23), "Inbox", "late on the To day");
            Store(tbl, "in@example.com", Day.AddDays(-5), "Inbox", "before From");
            Store(tbl, "in@example.com", Day.AddHours(1), "Sent", "sent");
            Store(tbl, "other@example.com", Day.AddHours(1), "Inbox", "other account");
            var accounts = new List<Kitty> { new Kitty { email = "in@example.com" } };

            Assert.Equal(new[] { "late on the To day" }, Subjects(tbl.GetAllEmails(accounts, Day.AddDays(-1), Day)));
            Assert.Equal(new[] { "late on the To day", "before From" }, Subjects(tbl.GetAllEmails(accounts, null, null)));
        }

        [Fact]
        public void SentEmailsAreTheStoredSentMailsOfThatAddress()
        {
            EmailsTable tbl = new EmailsTable();
            PkeeMail mail = Store(tbl, "sender@example.com", Day.AddHours(9), "Sent", "sent one");
            Store(tbl, "sender@example.com", Day.AddHours(9), "Inbox", "received");
            Store(tbl, "else@example.com", Day.AddHours(9), "Sent", "sent by another");

            PkeeMail sent = tbl.GetSentEmails("sender@example.com", null, null).Single();
            // A mail stored under "Sent" comes back with sent set, and its date round-trips
            // exactly.
            Assert.Equal((mail.rowid, "Ann <ann@example.com>", "bob@example.com", "<p>sent one</p>", Day.AddHours(9), true),
                (sent.rowid, sent.from, sent.to, sent.html, sent.date, sent.sent));
        }

        [Fact]
        public void NewEmailsAreThoseAboveTheRowidGiven()
        {
            EmailsTable tbl = new EmailsTable();
            PkeeMail first = Store(tbl, "new@example.com", Day, "Inbox", "first");
            Store(tbl, "new@example.com", Day.AddHours(1), "Inbox", "second");

            // Only rows above the given rowid count; null gives all of them, newest first.
            Assert.Equal(new[] { "second" }, Subjects(tbl.GetNewEmails("new@example.com", first.rowid)));
            Assert.Equal(new[] { "second", "first" }, Subjects(tbl.GetNewEmails("new@example.com", null)));
        }

        [Fact]
        public void DeleteRemovesThatMailFromThatMailbox()
        {
            EmailsTable tbl = new EmailsTable();
            PkeeMail kept = Store(tbl, "del@example.com", Day, "Inbox", "kept");
            PkeeMail gone = Store(tbl, "del@example.com", Day, "Inbox", "gone");

            // Delete needs the matching mailbox: the "Sent" delete leaves the Inbox mail in place.
            tbl.Delete(kept.rowid, "Sent");
            tbl.Delete(gone.rowid, "Inbox");
            Assert.Equal(new[] { "kept" }, Subjects(tbl.GetNewEmails("del@example.com", null)));
        }
    }
}
