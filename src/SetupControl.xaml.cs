/*
 * Shows one editable row per saved account, plus an empty row for adding another, and acts on each
 * row's button. Authorize validates the address, saves the account and its password, and turns the
 * row into a removable one. It then appends a fresh empty row and starts a mail check. Remove
 * deletes the password, the row and that address's listed mails. When focus leaves the control,
 * edited names are written back for rows whose address matches a stored account.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SylaTra
{
    public partial class SetupControl : UserControl, AccountActionHandler
    {
        public SetupControl()
        {
            InitializeComponent();
            foreach (Kitty kitty in new SettingsTable().Kitties())
            {
                AddAccount(kitty);
            }
            // AddAccount relabels only rows with rowid >= 0, so this blank row keeps its designed
            // button label.
            AddAccount(new Kitty());
        }

        private void AddAccount(Kitty kitty)
        {
            UserAccount ua = new UserAccount(kitty);
            ua.handler = this;
            if (kitty.rowid >= 0)
            {
                ua.AuthorizeButton.Content = "Remove";
            }
            emailAddressStack.Children.Add(ua);
        }

        public async void ActionButtonClicked(UserAccount au, Button button)
        {
            string address = au.addressTextbox.Text.Trim();
            // The button's label selects the action, so relabelling to "Remove" switches its next
            // click to the removal branch.
            if (button.Content.ToString() == "Authorize")
            {
                if (!Util.IsEmail(address))
                {
                    MainWindow.Instance.TellUser("Authorize", "\"" + address + "\" is not an email address");
                    return;
                }
                Kitty kitty = new Kitty
                {
                    name = au.usernameTextbox.Text,
                    email = address,
                    imap = au.imapTextbox.Text,
                    imap_port = Util.GetInt(au.imapPortTextbox.Text),
                    smtp = au.smtpTextbox.Text,
                    smtp_port = Util.GetInt(au.smtpPortTextbox.Text)
                };
                // Saving first gives the new Kitty its rowid before the row is re-initialised with
                // it.
                new SettingsTable().Update(kitty);
                PassMan.Save(address, au.passwordTextbox.Password);
                au.Init(kitty);
                button.Content = "Remove";
                au.passwordGrid.Visibility = Visibility.Collapsed;
                au.DefaultSendEmail.Visibility = Visibility.Visible;
                AddAccount(new Kitty());
                await MainWindow.Instance.CheckMail();
            }
            else
            {
                PassMan.Delete(address);
                emailAddressStack.Children.Remove(au);
                MainWindow.Instance.emailList.DeleteEmail(address);
            }
        }

        public void GoogleArgh(bool isgoogle)
        {
        }

        public void ChangeDefault(UserAccount ua, bool ischecked)
        {
            // Unchecks the default box on every other account row, so at most the clicked row
            // stays checked.
            foreach (var x in emailAddressStack.Children)
            {
                if (x is UserAccount other && other != ua)
                {
                    other.DefaultSendEmail.IsChecked = false;
                }
            }
        }

        internal void SetupControlLostFocus(object sender, RoutedEventArgs e)
        {
            // Returns early while focus is still inside the control, so names are saved only once
            // focus has left it entirely.
            if (IsKeyboardFocusWithin)
                return;

            SettingsTable st = new SettingsTable();
            List<Kitty> kitties = st.Kitties();
            foreach (var x in emailAddressStack.Children)
            {
                UserAccount ua = (UserAccount)x;
                Kitty kitty = kitties.Find(k => k.email == ua.addressTextbox.Text.Trim());
                // An empty name field never overwrites a stored name, and an unchanged name causes
                // no write.
                if (kitty != null && !string.IsNullOrEmpty(ua.usernameTextbox.Text) && kitty.name != ua.usernameTextbox.Text)
                {
                    kitty.name = ua.usernameTextbox.Text;
                    st.Update(kitty);
                }
            }
        }
    }
}
