/*
 * Keeps mail accounts and a section/key/value settings store in the shared SQLite database, and
 * creates both tables on construction. Accounts are read back in rowid order as Kitty objects.
 * Update inserts a row for a new account before writing every field. Delete removes an account
 * together with its settings row in section "password".
 */
using System.Collections;
using System.Collections.Generic;

namespace SylaTra
{
    public class Kitty
    {
        public int rowid = -1;
        public string name = string.Empty;
        public string email = string.Empty;
        public string imap = string.Empty;
        public int imap_port;
        public string smtp = string.Empty;
        public int smtp_port;

        public Kitty() { }

        internal Kitty(Hashtable row)
        {
            rowid = Util.GetInt(row["rowid"]);
            name = Util.GetString(row["name"]);
            email = Util.GetString(row["email"]);
            imap = Util.GetString(row["imap"]);
            imap_port = Util.GetInt(row["imap_port"]);
            smtp = Util.GetString(row["smtp"]);
            smtp_port = Util.GetInt(row["smtp_port"]);
        }
    }

    internal class SettingsTable : SqliteTable
    {
        string ACCOUNTS = "CREATE TABLE [Accounts] (\t[name] VARCHAR NULL,\t[email] VARCHAR NOT NULL,\t[imap] VARCHAR NULL,\t[imap_port] INTEGER NULL,\t[smtp] VARCHAR NULL,\t[smtp_port] INTEGER NULL,\tPRIMARY KEY ([email]))";
        string SETTINGS = "CREATE TABLE [Settings] (\t[section] VARCHAR NOT NULL,\t[key] VARCHAR NOT NULL,\t[value] VARCHAR NULL,\tPRIMARY KEY ([section],[key]))";

        public SettingsTable()
        {
            CreateTable("Accounts", ACCOUNTS);
            CreateTable("Settings", SETTINGS);
        }

        internal List<Kitty> Kitties()
        {
            List<Kitty> kitties = new List<Kitty>();
            foreach (Hashtable row in Select("Select rowid,name,email,imap,imap_port,smtp,smtp_port From Accounts order by rowid", new object[0]))
            {
                kitties.Add(new Kitty(row));
            }
            return kitties;
        }

        internal void Update(Kitty kitty)
        {
            // A negative rowid marks an unsaved account. The email is inserted, or ignored if
            // already present, and the rowid is then looked up by email. An address already stored
            // therefore reuses its existing row and gets its fields overwritten below.
            if (kitty.rowid < 0)
            {
                Execute("Insert Or Ignore Into Accounts (email) Values (@p0)", new object[] { kitty.email });
                kitty.rowid = Util.GetInt(SelectOne("Select rowid From Accounts Where email = '" + kitty.email.Replace("'", "''") + "'"));
            }
            string sql = "Update Accounts Set name = @p0, email = @p1, imap = @p2, imap_port = @p3, smtp = @p4, smtp_port = @p5 Where rowid = @p6";
            Execute(sql, new object[] { kitty.name, kitty.email, kitty.imap, kitty.imap_port, kitty.smtp, kitty.smtp_port, kitty.rowid });
        }

        /// <summary>
        /// Replacing on the section/key primary key makes this an upsert: a second Set for the same
        /// pair overwrites the value.
        /// </summary>
        internal void Set(string section, string key, string value)
        {
            Execute("Insert Or Replace Into Settings (section, key, value) Values (@p0, @p1, @p2)", new object[] { section, key, value });
        }

        /// <summary>
        /// Returns the raw scalar, or null when no row matches or the query fails.
        /// </summary>
        internal object Get(string section, string key)
        {
            return SelectOne("Select value From Settings Where section = '" + section.Replace("'", "''") + "' And key = '" + key.Replace("'", "''") + "'");
        }

        internal void Delete(string email)
        {
            // The password setting is keyed by email address, so it is removed along with the
            // account row.
            Execute("Delete From Settings Where section = 'password' And key = @p0", new object[] { email });
            Execute("Delete From Accounts Where email = @p0", new object[] { email });
        }
    }
}
