/*
 * Backs an account-editing control. On load it fills the name and address boxes from its Kitty,
 * shows the default-sender radio button when the address is non-empty, and applies a stored font
 * size. Typing an address that contains "@" and "." asks MaleService for server settings and fills
 * the IMAP and SMTP boxes. The Advanced button shows or collapses the four server grids together.
 * Button clicks and default-sender changes go to the AccountActionHandler in handler, while a
 * changed name is written straight to SettingsTable. The Kitty must be set through the constructor
 * or Init before Loaded fires, because the load handler reads it.
 */
using System.Windows.Controls;


using System;
using System.Data.SQLite;
using System.Diagnostics.Eventing.Reader;
using System.Net.Mail;
using System.Security.AccessControl;
using System.Security.Authentication;
using System.Security.Policy;
using System.Windows;
using System.Linq;


using System.Windows.Controls.Primitives;


namespace SylaTra
{
    /// <summary>
    /// Interaction logic for UserAccount.xaml
    /// </summary>
    public partial class UserAccount : UserControl
    {
        /// <summary>
        /// Set by the owner to receive Authorize-button clicks and default-sender changes.
        /// </summary>
        internal AccountActionHandler handler { get; set; }

        /// <summary>
        /// Account shown by the control; replaced by the one-argument constructor or by Init.
        /// </summary>
        Kitty kitty = new Kitty();

        public UserAccount()
        {
            InitializeComponent();
        }

        public UserAccount(Kitty kitty)
        {
            InitializeComponent();
            this.kitty = kitty;
        }

        /// <summary>
        /// Copies the account into the boxes and restores display settings. The radio button is
        /// checked only when the value stored under compose.default equals the account's address
        /// exactly, as a case-sensitive string comparison.
        /// </summary>
        private void UserControlLoaded(object sender, RoutedEventArgs e)
        {
            AuthorizeButton.Click += ActionButtonClick;
            AdvancedButton.Click += AdvancedButtonClick;


            usernameTextbox.Text = kitty.name;
            addressTextbox.Text = kitty.email;


            if (!string.IsNullOrEmpty(addressTextbox.Text))
            {
                DefaultSendEmail.Visibility = Visibility.Visible;
                string defaultAddress = Reggy.GetStringValue("compose.default");
                if (!string.IsNullOrEmpty(defaultAddress) && defaultAddress.Equals(kitty.email))
                {
                    DefaultSendEmail.IsChecked = true;
                }
            }

            double fontSize = Reggy.GetDoubleValue("fontsize");
            // A missing value read as 0, and any value outside 8 to 22, leaves the inherited size:
            // 14 is applied, 30 is ignored.
            if (fontSize != 0 && fontSize >= 8 && fontSize <= 22)
            {
                this.FontSize = fontSize;
            }
        }

        internal void Init(Kitty kitty)
        {
            this.kitty = kitty;
        }

        /// <summary>
        /// Passes the clicked button itself to the handler; nothing happens while handler is null.
        /// </summary>
        private void ActionButtonClick(object sender, RoutedEventArgs e)
        {
            if (handler != null)
            {
                handler.ActionButtonClicked(this, sender as Button);
            }
        }

        /// <summary>
        /// The label names the mode a click would switch to, so "Simple" means the grids are
        /// visible. The address handlers read this label to learn the current state.
        /// </summary>
        private void AdvancedButtonClick(object sender, RoutedEventArgs e)
        {
            if (serverGrid1.Visibility == Visibility.Collapsed)
            {
                serverGrid1.Visibility = serverGrid2.Visibility = Visibility.Visible;
                serverGrid3.Visibility = serverGrid4.Visibility = Visibility.Visible;
                AdvancedButton.Content = "Simple";
              
            }
            else
            {
                serverGrid1.Visibility = serverGrid2.Visibility = Visibility.Collapsed;
                serverGrid3.Visibility = serverGrid4.Visibility = Visibility.Collapsed;
                AdvancedButton.Content = "Advanced";
            }
        }

        /// <summary>
        /// Runs on every change of the address text. While the Authorize button's label is anything
        /// other than "authorize" in any case, the password grid stays hidden and nothing else
        /// happens.
        /// </summary>
        private void addressTextboxTextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tbox = sender as TextBox;
            if (tbox == null) return;

            if (!AuthorizeButton.Content.ToString().ToLower().Equals("authorize"))
            {
                passwordGrid.Visibility = Visibility.Collapsed; 
                return;
            }
            passwordGrid.Visibility = Visibility.Visible;


            // Any text holding both characters anywhere passes, e.g. "a.b@c". Found parameters
            // fill the boxes, and if the grids are shown a raised Click collapses them. A null
            // result clears the boxes so the user can type the servers.
            if (tbox.Text.Contains("@") && tbox.Text.Contains("."))
            {
                passwordGrid.Visibility = Visibility.Visible;
                EmailServiceParams esp = MaleService.Server(tbox.Text);
                if (esp != null)
                {
                    imapTextbox.Text = esp.imap;
                    imapPortTextbox.Text = esp.imap_port.ToString();
                    smtpTextbox.Text = esp.smtp;
                    smtpPortTextbox.Text = esp.smtp_port.ToString();

                    if (AdvancedButton.Content.ToString().ToLower().Equals("simple"))
                    {
                        AdvancedButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                    }
                }
                else
                {
                    imapTextbox.Text = imapPortTextbox.Text = string.Empty;
                    smtpTextbox.Text = smtpPortTextbox.Text = string.Empty;

                }
            } else
            {
                // Without "@" and ".", the server boxes are made editable.
                imapTextbox.IsReadOnly = imapPortTextbox.IsReadOnly = false;
                smtpTextbox.IsReadOnly = smtpPortTextbox.IsReadOnly = false;
            }

        }

        private void addressTextboxLostFocus(object sender, RoutedEventArgs e)
        {
            if (passwordGrid.Visibility != Visibility.Visible) return;

            if (!string.IsNullOrEmpty(imapTextbox.Text)) return;

            if (string.IsNullOrEmpty(addressTextbox.Text)) return;

            if (addressTextbox.Text.IndexOf(".") > addressTextbox.Text.IndexOf("@"))
            {
                if (AdvancedButton.Content.ToString().ToLower().Equals("advanced"))  
                {
                        AdvancedButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                    
                }
            }
        }

        /// <summary>
        /// Writes a non-empty name back to the stored account. A negative rowid means the account
        /// is not stored yet, so nothing is written.
        /// </summary>
        private void usernameTextboxLostFocus(object sender, RoutedEventArgs e)
        {
            string username = usernameTextbox.Text;
            if (kitty.rowid < 0  || string.IsNullOrEmpty(username)) return;
            kitty.name = username;
            new SettingsTable().Update(kitty);
        }

        /// <summary>
        /// Reports the new checked state, then stores this address under compose.default whichever
        /// the state. UserControlLoaded compares against that value on the next load.
        /// </summary>
        private void DefaultSendEmailClick(object sender, RoutedEventArgs e)
        {
            handler.ChangeDefault(this, (sender as RadioButton).IsChecked.Value);
            Reggy.SetValue("compose.default", addressTextbox.Text);
        }

        void DefaultSendEmailIsEnabledChanged_not_used(Object sender, DependencyPropertyChangedEventArgs e)
        {
         
          
        }

        /// <summary>
        /// Assigns the size to each listed control individually, unlike the control-wide FontSize
        /// set in UserControlLoaded.
        /// </summary>
        internal void SetFontSize(double fontsize, bool larger)
        {
            usernameTextbox.FontSize = usernameTextblock.FontSize = imapportTextblock.FontSize = smtpportTextblock.FontSize = smtpPortTextbox.FontSize =
            smtpTextbox.FontSize = smtpTextblock.FontSize = passwordTextblock.FontSize = passwordTextbox.FontSize = imapPortTextbox.FontSize =
            imapTextbox.FontSize = imapTextblock.FontSize = addressTextblock.FontSize = addressTextbox.FontSize = DefaultSendEmail.FontSize =
            AuthorizeButton.FontSize = AdvancedButton.FontSize = fontsize;

        }
    }
}
