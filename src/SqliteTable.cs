/*
 * Gives the table classes one shared SQLite connection, opened on first use, and wrappers that
 * bind positional parameters and catch errors. Parameters are named @p0, @p1 and so on by array
 * position, so the SQL text must use those names in that order. Failures are logged and turned
 * into 0, null or an empty list rather than thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;

namespace SylaTra
{
    internal class SqliteTable
    {
        /// <summary>
        /// Static, so every table object reuses the same open connection for the life of the
        /// process.
        /// </summary>
        static SQLiteConnection _connection;

        private static SQLiteConnection Connection()
        {
            if (_connection == null)
            {
                _connection = new SQLiteConnection("Data Source=" + Util.MyFolder() + "SylaTra.db");
                _connection.Open();
            }
            return _connection;
        }

        private static SQLiteCommand Command(string sql, object[] parms)
        {
            SQLiteCommand cmd = new SQLiteCommand(sql, Connection());
            for (int i = 0; i < parms.Length; i++)
            {
                // A null value is bound as DBNull, so it is stored as SQL NULL.
                cmd.Parameters.AddWithValue("@p" + i, parms[i] ?? DBNull.Value);
            }
            return cmd;
        }

        protected void CreateTable(string name, string sql)
        {
            // Creates the table only when sqlite_master has no table of that name. An existing
            // table is left as it is, even if its columns differ.
            if (SelectOne("Select name From sqlite_master Where type = 'table' And name = '" + name + "'") == null)
            {
                Execute(sql, new object[0]);
            }
        }

        protected int Execute(string sql, object[] parms)
        {
            try
            {
                using (SQLiteCommand cmd = Command(sql, parms))
                {
                    return cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("Execute(" + sql + ") " + ex.Message);
                // A failure returns 0, which Insert reads as no row affected.
                return 0;
            }
        }

        protected object SelectOne(string sql)
        {
            try
            {
                using (SQLiteCommand cmd = Command(sql, new object[0]))
                {
                    return cmd.ExecuteScalar();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("SelectOne(" + sql + ") " + ex.Message);
                return null;
            }
        }

        protected List<Hashtable> Select(string sql, object[] parms)
        {
            List<Hashtable> rows = new List<Hashtable>();
            try
            {
                using (SQLiteCommand cmd = Command(sql, parms))
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Hashtable row = new Hashtable();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            row[reader.GetName(i)] = reader.GetValue(i);
                        }
                        rows.Add(row);
                    }
                }
            }
            catch (Exception ex)
            {
                // Rows read before an error are still returned.
                Logger.Instance.Error("Select(" + sql + ") " + ex.Message);
            }
            return rows;
        }
    }
}
