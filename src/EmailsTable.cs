/*
 * Stores fetched and sent mails in one SQLite table, identified by the table's implicit rowid, and
 * turns rows back into PkeeMail objects. Each query starts from the shared COLUMNS select and adds
 * a mailbox and address filter with @pN parameters. It then goes through Rows, which appends
 * optional date bounds and newest-first order. Insert writes a mail and copies the new rowid back
 * into the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SylaTra
{
    internal class PkeeMail
    {
        public int rowid = -1;
        public string received_by = string.Empty;
        public string from = string.Empty;
        public string to = string.Empty;
        public string cc = string.Empty;
        public string subject = string.Empty;
        public string html = string.Empty;
        public DateTime date = DateTime.Now;
        public bool read;
        public bool ai;
        public bool sent;

        public PkeeMail() { }

        /// <summary>
        /// Reads a row returned by Select. The sent flag has no column of its own; it is derived
        /// from the mailbox value being "Sent".
        /// </summary>
        internal PkeeMail(Hashtable row)
        {
            rowid = Util.GetInt(row["rowid"]);
            received_by = Util.GetString(row["received_by"]);
            from = Util.GetString(row["from"]);
            to = Util.GetString(row["to"]);
            cc = Util.GetString(row["cc"]);
            subject = Util.GetString(row["subject"]);
            html = Util.GetString(row["html"]);
            date = Util.unix2DateTime(Util.GetLong(row["date"]));
            read = Util.GetBool(row["read"]);
            ai = Util.GetBool(row["ai"]);
            sent = Util.GetString(row["mailbox"]) == "Sent";
        }
    }

    internal class EmailsTable : SqliteTable
    {
        string EMAILS = "CREATE TABLE [Emails] (\t[mailbox] VARCHAR NOT NULL,\t[received_by] VARCHAR NOT NULL,\t[from] VARCHAR NULL,\t[to] VARCHAR NULL,\t[cc] VARCHAR NULL,\t[subject] VARCHAR NULL,\t[html] VARCHAR NULL,\t[date] INTEGER NOT NULL,\t[read] INTEGER NOT NULL,\t[ai] INTEGER NOT NULL)";
        string COLUMNS = "Select rowid,mailbox,received_by,[from],[to],cc,subject,html,date,read,ai From Emails ";

        public EmailsTable()
        {
            CreateTable("Emails", EMAILS);
        }

        internal bool Insert(PkeeMail mail, string mailbox)
        {
            string sql = "Insert Into Emails values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)";
            // Values follow the table's column order, with mailbox first, so they must match
            // EMAILS. The date is stored as a Unix value.
            object[] parms = { mailbox, mail.received_by, mail.from, mail.to, mail.cc, mail.subject, mail.html, Util.date2Unix(mail.date), mail.read, mail.ai };
            if (Execute(sql, parms) != 1)
                return false;
            // The object gets its rowid only after exactly one row was inserted; on failure it
            // keeps -1.
            mail.rowid = Util.GetInt(SelectOne("Select last_insert_rowid()"));
            return true;
        }

        internal List<PkeeMail> GetAllEmails(List<Kitty> accounts, DateTime? from, DateTime? to)
        {
            List<object> parms = new List<object>();
            List<string> names = new List<string>();
            // Each account takes the next placeholder name, so two accounts yield "@p0,@p1" with
            // their addresses in the same order.
            foreach (Kitty kitty in accounts)
            {
                names.Add("@p" + parms.Count);
                parms.Add(kitty.email);
            }
            string sql = COLUMNS + "Where mailbox = 'Inbox' And received_by In (" + string.Join(",", names) + ")";
            return Rows(sql, parms, from, to);
        }

        internal List<PkeeMail> GetSentEmails(string address, DateTime? from, DateTime? to)
        {
            return Rows(COLUMNS + "Where mailbox = 'Sent' And received_by = @p0", new List<object> { address }, from, to);
        }

        internal List<PkeeMail> GetNewEmails(string address, int? lastrowid)
        {
            // A null lastrowid becomes 0, so the query starts from the beginning of the table.
            return Rows(COLUMNS + "Where mailbox = 'Inbox' And received_by = @p0 And rowid > @p1", new List<object> { address, lastrowid ?? 0 }, null, null);
        }

        internal void Delete(int rowid, string mailbox)
        {
            Execute("Delete From Emails Where rowid = @p0 And mailbox = @p1", new object[] { rowid, mailbox });
        }

        /// <summary>
        /// Date placeholders are numbered from the current parameter count, so they follow any
        /// already in the list. The parms list is extended in place.
        /// </summary>
        private List<PkeeMail> Rows(string sql, List<object> parms, DateTime? from, DateTime? to)
        {
            if (from != null)
            {
                sql += " And date >= @p" + parms.Count;
                parms.Add(Util.date2Unix(from.Value));
            }
            if (to != null)
            {
                sql += " And date < @p" + parms.Count;
                // The upper bound is midnight after the given day and is exclusive. A value in the
                // afternoon of some day becomes the start of the next day, so the whole day is
                // included.
                parms.Add(Util.date2Unix(to.Value.Date.AddDays(1)));
            }
            List<PkeeMail> mails = new List<PkeeMail>();
            foreach (Hashtable row in Select(sql + " order by date desc", parms.ToArray()))
            {
                mails.Add(new PkeeMail(row));
            }
            return mails;
        }
    }
}
