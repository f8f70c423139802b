/*
 * Stores a name and password per email in a SQLite ConnectionData table, using the base table's
 * query helpers. InsertOrUpdate looks up the email's row first, then inserts or updates it.
 */
using System;

namespace SylaTra
{
    internal class ConnectionDataTableNotUsed : SqliteTable
    {
        string USERDATA = "CREATE TABLE [ConnectionData] (" +
            "\t[name] VARCHAR NULL," +
            "\t[email] VARCHAR NOT NULL," +
            "\t[pass] VARCHAR NOT NULL," +
            "\t[pop] VARCHAR," +
            "\t[imap] VARCHAR," +
            "\t[smtp] VARCHAR NULL," +
            "\tPRIMARY KEY ([email]))";

        /// <summary>
        /// Null becomes an empty string; other values are cast, so a non-string value throws.
        /// </summary>
        private string cfw(object? text)
        {
            if(text == null)
            {
                return string.Empty;
            }
            else
            {
                return (string)text;
            }
        }
        public bool Insert(string imap, string smtp, string display, string user, string pass)
        {
            return false;
        }

        internal void InsertOrUpdate( string name, string email, string pass)
        {
            string sql;
            // Doubling quotes turns O'Neil into 'O''Neil' inside the literal.
            object? o = SelectOne("Select rowid From ConnectionData Where email = '" + (email ?? "").Replace("'", "''") + "'");
            object[] parms = new object[] { name, email, pass, o };

            // The found rowid is passed as @p3, which only the update uses, to target the existing
            // row.
            if (o == null) { sql = "Insert Into ConnectionData (name, email, pass) Values (@p0, @p1, @p2)"; }
            else { sql = "Update ConnectionData Set name = @p0, pass = @p2 Where rowid = @p3"; }
            Execute(sql, parms);
        }

    }
}
