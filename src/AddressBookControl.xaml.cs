/*
 * A WPF user control shows address-book contacts in an editable two-column grid backed by a SQLite
 * table. On construction it loads every row into an observable collection of Contact objects bound
 * to the grid. Removing a row from that collection deletes it from the table at once, while new
 * and edited rows are written only by _save, which runs once keyboard focus has left the whole
 * control. AddressBookTable wraps the table, calls CreateTable each time it is constructed, and
 * identifies rows by SQLite's rowid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace SylaTra
{
    public partial class AddressBookControl : UserControl
    {
        #region PROPERTIES

        public static string _copyright = "Copyright (c) 2013 CyteVan.net all rights reserved";

        public Window parent_ { get; set; }

        #endregion

        #region CTOR/INIT
        public AddressBookControl()
        {
            InitializeComponent();
            // _FillGrid uses addressGrid, which only exists after InitializeComponent.
            _FillGrid();
        }

        private void _FillGrid()
        {
            var observableCollection = new ObservableCollection<Contact>();
            // Binding the empty collection first means the Adds below appear in the grid without
            // rebinding.
            addressGrid.ItemsSource = observableCollection;

            addressGrid.ColumnWidth = DataGridLength.SizeToCells;
            addressGrid.Columns.Add
           (
               new DataGridTextColumn
               {
                   Header = "Name",
                   Binding = new Binding(nameof(Contact.name)),
                   MinWidth = 182
               }
           );

            addressGrid.Columns.Add
            (
                new DataGridTextColumn
                {
                    Header = "Email",
                    Binding = new Binding(nameof(Contact.email)),
                    MinWidth = 182,
                    Width = new DataGridLength(1, DataGridLengthUnitType.Star)
                }
            );


            AddressBookTable tbl = new AddressBookTable();
            var list = tbl.GetAll();
            foreach (var val in list)
            {
                Contact ct = new Contact(val);
                observableCollection.Add(ct);
            }
            // The handler is attached after the loading loop, so the initial Adds never reach
            // TableChanged.
            observableCollection.CollectionChanged += TableChanged;
        }

        #endregion

        #region EVENT HANDLERS

        private void ABLostFocus(object sender, RoutedEventArgs e)
        {
            // LostFocus also arrives when focus moves between cells inside the control; saving is
            // skipped until focus leaves the control entirely.
            if (((UserControl)sender).IsKeyboardFocusWithin)
                return;
            _save();
        }

        private void addressGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
        }

        private void addressGrid_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Rows with an empty name or email are skipped. A row with id below zero is inserted and
        /// then gets its rowid looked up by email. Any other complete row is updated, even if
        /// unchanged, and its key is set to an empty string.
        /// </summary>
        public void _save()
        {
            AddressBookTable tbl = new AddressBookTable();
            var list = addressGrid.ItemsSource.GetEnumerator();
            while (list.MoveNext())
            {
                try
                {
                    Contact ct = (Contact)list.Current;
                    if (ct.id < 0 && !string.IsNullOrEmpty(ct.name) && !string.IsNullOrEmpty(ct.email))
                    {
                        // The try block sits inside the loop, so a failing row is logged and the
                        // remaining rows are still saved.
                        if (tbl.Insert(ct.name, ct.email, "", DateTime.UtcNow))
                            ct.id = Util.GetInt(tbl.GetId(ct.email));
                    }
                    else if (!string.IsNullOrEmpty(ct.name) && !string.IsNullOrEmpty(ct.email))
                        tbl.Update(ct.id, ct.name, ct.email, "");
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error("save address book " + ex.Message);
                }
            }
        }

        public void TableChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            AddressBookTable tbl = new AddressBookTable();
            // Only removals are handled; adds and edits are left to _save.
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var obj in e.OldItems)
                {
                    var c = (Contact)obj;
                    // Delete ignores negative ids, so removing a row that was never saved touches
                    // no data.
                    tbl.Delete(c.id);
                }
            }
        }

        #endregion

        #region INNER CLASS
        internal class Contact
        {
            /// <summary>
            /// A Contact created without a row keeps id -1, which _save reads as not yet stored.
            /// </summary>
            public int id = -1;
            public Contact() { }
            public Contact(Hashtable row)
            {
                // The rowid arrives boxed as a long and must be unboxed as long before narrowing;
                // a direct int cast would throw.
                id = (int)(long)row["rowid"];
                name = row["name"] as string;
                email = row["email"] as string;
            }
            public string name { get; set; }
            public string email { get; set; }
        }
        #endregion

    }

    internal class AddressBookTable : SqliteTable
    {
        /// <summary>
        /// The key spans name, email and created, so the same name and email may appear more than
        /// once with different creation times.
        /// </summary>
        string ADDRESSBOOK = "CREATE TABLE [AddressBook] (\t[name] VARCHAR NOT NULL,\t[email] VARCHAR NOT NULL,\t[key] VARCHAR NULL,\t[created] INTEGER NOT NULL,\tPRIMARY KEY ([name],[email],[created]))";

        public AddressBookTable()
        {
            CreateTable("AddressBook", ADDRESSBOOK);
        }

        public bool Insert(string name, string email, string key, DateTime when)
        {
            string sql = "Insert Into AddressBook values (@p0, @p1, @p2, @p3)";
            // Success means exactly one row was affected.
            return Execute(sql, new object[] { name, email, key, Util.date2Unix(when) }) == 1;
        }

        internal object GetKey(string email)
        {
            // Matching ignores case, and doubled single quotes keep an address such as o'neil@x
            // inside the literal.
            string sql = "Select key From AddressBook Where LOWER(email) = '" + email.ToLower().Replace("'", "''") + "'";
            return SelectOne(sql);
        }
        internal object GetId(string email)
        {
            string sql = "Select rowid From AddressBook Where LOWER(email) = '" + email.ToLower().Replace("'", "''") + "' order by rowid desc";
            return SelectOne(sql);
        }

        internal object GetEmail(string name)
        {
            // A null or whitespace-only name returns null without querying.
            if (name == null || name.Trim().Length == 0)
                return null;

            string sql = "Select LOWER(email) From AddressBook Where LOWER(name) = '" + name.ToLower().Replace("'", "''") + "'";
            return SelectOne(sql);
        }

        public bool Update(int id, string name, string email, string key)
        {
            string sql = "Update AddressBook Set name = @p0, email = @p1, key = @p2 Where rowid = " + id.ToString();
            return Execute(sql, new object[] { name, email, key }) == 1;
        }

        public List<Hashtable> GetAll()
        {
            // The case-insensitive name order here is the grid's initial row order.
            string sql = "Select rowid,name,email,key,created From AddressBook order by LOWER(name)";
            return Select(sql, new object[0]);
        }

        internal void Delete(int id)
        {
            if (id < 0)
                return;
            string sql = "Delete From AddressBook Where rowid = @p0";
            Execute(sql, new object[] { id });
        }
    }

}
