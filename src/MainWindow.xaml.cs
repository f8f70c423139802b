/*
 * Main window that restores its saved size, checks mail on load and every five minutes, and
 * forwards toolbar clicks and MainGui callbacks to emailList. CheckMail runs on the UI thread,
 * whether called at load or from the timer through the Dispatcher, and _checking keeps the timer
 * from starting a second download while one is still awaited. On closing it saves its normal-state
 * bounds and tells the list.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;

namespace SylaTra
{
    public partial class MainWindow : Window, MainGui
    {
        /// <summary>
        /// Set by the constructor; other classes reach the window through it, for example to call
        /// TellUser.
        /// </summary>
        internal static MainWindow Instance { get; private set; }

        /// <summary>
        /// 5 × 60 × 1000 ms is 300000 ms, five minutes; System.Timers.Timer fires on a pool thread,
        /// hence Dispatcher.Invoke in WindowLoaded.
        /// </summary>
        Timer _mailtimer = new Timer(5 * 60 * 1000);
        bool _checking;

        public MainWindow()
        {
            Instance = this;
            InitializeComponent();

            Reggy.GetSizeLocation(out int w, out int h, out int x, out int y);
            // A saved size with zero width or height leaves the XAML size and position.
            if (w > 0 && h > 0)
            {
                Width = w;
                Height = h;
                Left = x;
                Top = y;
            }
        }

        internal void InitFonts()
        {
            double fontsize = Reggy.GetDoubleValue("fontsize");
            // Values outside 8 to 22, including 0, which FontSizeClick treats as unset, leave
            // fonts as they are.
            if (fontsize < 8 || fontsize > 22)
                return;

            emailList.SetFontSize(fontsize);
            foreach (var x in emailList.settingscontrol.emailAddressStack.Children)
            {
                (x as UserAccount)?.SetFontSize(fontsize, false);
            }
        }

        // downloads each stored account's new mail, one account after another, one check at a time
        internal async Task CheckMail()
        {
            // Download awaits, so the timer can fire mid-check; the flag makes that call return at
            // once.
            if (_checking)
                return;

            _checking = true;
            foreach (Kitty kitty in new SettingsTable().Kitties())
            {
                await MaleService.Download(kitty, this);
            }
            _checking = false;
        }

        void MainGui.YouGotMail(PkeeMail pkee)
        {
            // Passing the rowid just below the new mail makes the list load from that mail on, as
            // rows above the given rowid count as new.
            emailList.LoadNewlyDownloadedEmails(pkee.received_by, pkee.rowid - 1);
        }

        void MainGui.Reauth(string address)
        {
            TellUser("Sign-in refused", "The mail server refused the password of " + address);
            emailList.ShowSettings();
        }

        internal string mailbox()
        {
            // IsChecked is a nullable bool; null counts as unchecked and gives "Sent".
            return inboxRadio.IsChecked == true ? "Inbox" : "Sent";
        }

        internal void TellUser(string title, string message)
        {
            MessageBox.Show(this, message, title);
        }

        private void ComposeClick(object sender, RoutedEventArgs e)
        {
            emailList.Compose();
        }

        private void MailboxClick(object sender, RoutedEventArgs e)
        {
            emailList.Switch2Box(mailbox());
        }

        private void FilterClick(object sender, RoutedEventArgs e)
        {
            emailList.ShowFilter();
        }

        private void AddressbookClick(object sender, RoutedEventArgs e)
        {
            emailList.ShowAddressbook();
        }

        private void SettingsClick(object sender, RoutedEventArgs e)
        {
            emailList.ShowHideSettings();
        }

        private void FontSizeClick(object sender, RoutedEventArgs e)
        {
            double fontsize = Reggy.GetDoubleValue("fontsize");
            if (fontsize == 0)
                fontsize = FontSize;
            // With nothing stored and a window font size of 12, the larger button gives 13; the
            // clamp keeps the stored value within InitFonts' range.
            fontsize += sender == largerButton ? 1 : -1;
            Reggy.SetValue("fontsize", Math.Clamp(fontsize, 8, 22));
            InitFonts();
        }

        private async void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // Invoke runs CheckMail on the UI thread and returns its Task, which is awaited so
            // _checking is only touched there.
            _mailtimer.Elapsed += async (o, args) => await Dispatcher.Invoke(CheckMail);
            _mailtimer.Start();
            await CheckMail();
        }

        private void WindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            emailList.WindowSizeChanged();
        }

        private void WindowClosing(object sender, CancelEventArgs e)
        {
            // RestoreBounds holds the normal-window bounds even when maximized or minimized;
            // casting to int truncates the fractions.
            Rect bounds = RestoreBounds;
            Reggy.SaveSizeLocation((int)bounds.Width, (int)bounds.Height, (int)bounds.Left, (int)bounds.Top);
            emailList._closing();
        }
    }
}
