/*
 * Hosts the scrolling stack of email views for the main window. It loads sent and received mails
 * from the database, keeps them ordered newest first, and shows or hides them by mailbox, keyword
 * filter and date range. Received mails are added at startup in small timer-driven batches, and
 * every System.Timers callback marshals onto the UI thread with Dispatcher.Invoke before it
 * touches controls. OptimizeSizes rebalances the recipient column width of every header after
 * loads, removals and debounced resizes. The settings, address book and filter panels are also
 * toggled here, and settings opens at load when no accounts are stored.
 */
using Microsoft.Win32;
using MimeKit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using static SylaTra.MainWindow;

namespace SylaTra;

public partial class EmailListControl : UserControl
{
    public static string _copyright = "Copyright (c) 2013-2023 quillworks.example all rights reserved";

    /// <summary>
    /// Debounce timer for window resizes: WindowSizeChanged restarts it, so OptimizeSizes runs
    /// once, 50 ms after the last resize event.
    /// </summary>
    Timer wsiztimer = new Timer(50);

    internal static bool _inbox = true;

    public EmailListControl()
    {
        InitializeComponent();
        // Elapsed runs on a thread-pool thread, so the work is pushed onto the UI thread. The
        // timer is stopped first so it fires only once per burst of resizes.
        wsiztimer.Elapsed += async (sender, args) =>
        {
            await _emailStack.Dispatcher.Invoke(async () =>
            {
                wsiztimer.Stop();
                OptimizeSizes();
            });
        };
    }

    private void EmailListControlLoaded(object sender, RoutedEventArgs e)
    {
        AddHelp();

        InitFilter();

        settingscontrol.Visibility = Visibility.Collapsed;
        addresscontrol.Visibility = Visibility.Collapsed;

        // With no stored accounts, the settings panel and its email address section open at once,
        // and no mail is loaded below.
        if (new SettingsTable().Kitties().Count == 0)
        {
            settingscontrol.Visibility = Visibility.Visible;
            settingscontrol.emailAddressStack.Visibility = Visibility.Visible;
        }

        filtercontrol.Visibility = Visibility.Collapsed;
        filtercontrol.HorizontalAlignment = HorizontalAlignment.Right;
        filtercontrol.HorizontalContentAlignment = HorizontalAlignment.Right;

        // Sent mails are added collapsed, because the inbox is shown first. Received mails then
        // load in the background in batches.
        List<Kitty> accounts = new SettingsTable().Kitties();
        if (accounts.Count > 0)
        {
            LoadSentEmails(accounts, true);
            LoadEmailsFromDbAtStartup(accounts);
        }
    }

    internal void LoadEmailsFromDbAtStartup(List<Kitty> accounts, DateTime? dt = null)
    {
        if (accounts == null || accounts.Count == 0)
            return;

        // The lower bound is dt when given, otherwise the filter's from date. The upper bound is
        // always the filter's to date.
        List<PkeeMail> rows = new EmailsTable().GetAllEmails(accounts, dt ?? filtercontrol._dpFrom.SelectedDate, filtercontrol._dpTo.SelectedDate);

        // i and position are captured by the timer callback and persist across ticks. position is
        // the next row to add, and i counts the rows added in the current tick.
        int i = 0;
        int position = 0;
        int addthismanyatatime = 2;
        var timer = new System.Timers.Timer(5);
        // Each 5 ms tick stops the timer, adds up to two rows, then restarts the timer until every
        // row is placed. Example: 5 rows are added as 2, 2 and 1 over three ticks; on the third
        // tick position reaches 5 and the final branch runs. Stopping first keeps ticks from
        // overlapping while a batch is inserted.
        timer.Elapsed += async (sender, args) =>
        {
            timer.Stop();
            i = 0;
            await Dispatcher.Invoke(async () =>
            {
                while (i++ < addthismanyatatime && position < rows.Count)
                {
                    AddEmail2List(rows[position++]);
                }
                OptimizeSizes();
            });
            if (position < rows.Count)
            {
                if (!timer.Enabled)
                {
                    timer.Start();
                }
            }
            else
            {
                // After the last batch, widths are rebalanced once more and fonts are applied to
                // the newly created views.
                Dispatcher.Invoke(() =>
                {
                    OptimizeSizes();
                    MainWindow.Instance.InitFonts();
                });
            }
        };
        timer.Start();
    }

    internal void LoadSentEmails(List<Kitty> accounts, bool hidden)
    {
        if (accounts.Count == 0)
            return;

        foreach (var acc in accounts)
        {
            // The upper bound here is the to-picker's DisplayDate, not its SelectedDate. Rows are
            // added without the rowid check that MaybeAdd2ListControl does.
            List<PkeeMail> rows = new EmailsTable().GetSentEmails(acc.email, filtercontrol._dpFrom.SelectedDate, filtercontrol._dpTo.DisplayDate);
            foreach (var row in rows)
            {
                // Sent rows are forced to read, and flagged sent so Switch2 can separate them from
                // the inbox.
                row.sent = true;
                row.read = true;
                AddEmail2List(row, hidden);
            }
        }
    }

    /// <summary>
    /// Returns how many rows were actually added. Rows whose rowid is already shown are skipped and
    /// not counted.
    /// </summary>
    internal int LoadNewlyDownloadedEmails(string address, int? lastrowid)
    {
        int count = 0;
        List<PkeeMail> rows = new EmailsTable().GetNewEmails(address, lastrowid);

        foreach (var row in rows)
        {
            if (MaybeAdd2ListControl(row))
                count++;
        }
        return count;
    }

    /// <summary>
    /// Restarting an enabled timer pushes its deadline back. Example: resize events every 20 ms
    /// never let the 50 ms timer elapse until they stop.
    /// </summary>
    internal void WindowSizeChanged()
    {
        if (wsiztimer.Enabled)
        {
            wsiztimer.Stop();
            wsiztimer.Start();
        }
        else
        {
            wsiztimer.Start();
        }
    }

    /// <summary>
    /// Each call creates its own one-shot 100 ms timer, so calls are not merged; three calls lead
    /// to three OptimizeSizes runs.
    /// </summary>
    internal void OptimizeSizesSoon()
    {
        var siztimer = new Timer(100);
        siztimer.Elapsed += (sender, args) =>
        {
            siztimer.Stop();
            Dispatcher.Invoke(() =>
            {
                OptimizeSizes();
            });
        };
        siztimer.Start();
    }

    /// <summary>
    /// Two passes. The first measures visible views only; the second applies the result to every
    /// view, hidden ones too.
    /// </summary>
    public void OptimizeSizes()
    {
        // Widths start at 10, which serves as "nothing measured". max_cc and maxwidth_lbdate only
        // feed the early return below.
        double max = 10;
        double max_cc = 10;
        double maxwidth_lbdate = 10;

        var children = _emailStack.Children;
        foreach (var x in children)
        {
            if (x.GetType() == typeof(EmailView))
            {
                var ec = (EmailView)x;
                if (ec.Visibility == Visibility.Collapsed || ec.Visibility == Visibility.Hidden)
                {
                    continue;
                }
                double widthdate = ec._emailTop.lbDate.ActualWidth;
                if (widthdate > maxwidth_lbdate) maxwidth_lbdate = widthdate;

                // The comparison uses the stack's ActualWidth, but the stored value is whatever
                // _toWidth returns.
                if (ec._emailTop.toStack.ActualWidth > max)
                    max = ec._emailTop._toWidth();

                if (ec._emailTop.ccStack.ActualWidth > max_cc)
                    max_cc = ec._emailTop._ccWidth();
            }
        }

        double maxwidth = ActualWidth * 0.3;

        // Nothing visible, or nothing wider than 10, leaves the existing widths untouched.
        if (max == 10 && max_cc == 10 && maxwidth_lbdate == 10)
            return;

        // The width is clamped to at least 50, then to at most 30% of this control's width; the
        // cap is applied last and wins. Example: ActualWidth 1000 gives a cap of 300, so 420
        // becomes 300 and 30 becomes 50. With ActualWidth 100, the result is 30.
        if (max < 50)
            max = 50;
        if (max > maxwidth)
            max = maxwidth;

        foreach (var x in children)
        {
            if (x.GetType() == typeof(EmailView))
            {
                EmailView ec = (EmailView)x;
                ec._emailTop.toStack.MinWidth = ec._emailTop.toStack.MaxWidth = max;
                bool hasSave = ec._emailTop.SaveButton.Visibility == Visibility.Visible;
                bool hasSend = ec._emailTop.SendButton.Visibility == Visibility.Visible;

                // Only open views with neither a Save nor a Send button visible have their browser
                // resized; views being composed are left alone.
                if (ec._open && !hasSave && !hasSend)
                {
                    ec.ResizeBrowser();
                }
            }
        }
    }

    /// <summary>
    /// Sums the header heights, paddings and margins of the email views before target. If target is
    /// not in the stack, the total over all views is returned.
    /// </summary>
    private double _findHeight(EmailView target)
    {
        double sum = 0;
        foreach (var x in _emailStack.Children)
        {
            if (x.GetType() == typeof(EmailView))
            {
                EmailView ec = (EmailView)x;
                if (ec.Equals(target))
                    return sum;
                sum += ec._emailTop.ActualHeight + ec._emailTop.Padding.Top + ec._emailTop.Padding.Bottom + ec._emailTop.Margin.Top + ec._emailTop.Margin.Bottom;
                sum += ec.edgeBorder.Margin.Top + ec.edgeBorder.Margin.Bottom + ec.edgeBorder.Padding.Top + ec.edgeBorder.Padding.Bottom;
            }
        }
        return sum;
    }

    /// <summary>
    /// Each mail gets a new view. The insertion point keeps the stack sorted by date, newest first.
    /// </summary>
    internal void AddEmail2List(PkeeMail mail, bool hidden = false)
    {
        EmailView ec = new EmailView(-1);
        ec.SetEmail(mail);
        ec._parentList = this;
        if (hidden)
        {
            ec.Visibility = Visibility.Collapsed;
        }
        for (int i = 0; i < _emailStack.Children.Count; i++)
        {
            var child = _emailStack.Children[i];
            if (child != null && child is EmailView)
            {
                // The view goes in before the first view with a strictly older date, so mails with
                // equal dates keep arrival order. Example: dates 10, 8, 5 and a new mail dated 8
                // land at index 2. Children that are not email views are skipped.
                if ((child as EmailView)?._pkee.date < ec._pkee.date)
                {
                    _emailStack.Children.Insert(i, ec);
                    // Text extraction and the AI call run only for received mails not yet
                    // processed by AI. This happens once, on whichever insertion path is taken.
                    if (!ec._pkee.ai && !ec._pkee.sent)
                    {
                        ec.MaybeExtractTextMaybeInvokeAI();
                    }
                    return;
                }
            }
        }
        // No older mail was found, so this one goes last.
        if (!ec._pkee.ai && !ec._pkee.sent)
        {
            ec.MaybeExtractTextMaybeInvokeAI();
        }
        _emailStack.Children.Add(ec);
    }

    internal void Compose(PkeeMail reply = null)
    {
        // Free height is the stack's height minus the desired heights of existing views. Under 500
        // it falls to 300, it is then raised to at least 70% of the control, and over 2000 it
        // becomes 1024. Example: a control 800 high, a stack of 1200 and views of 1000 give 200,
        // then 300, then 560.
        double sum = 0;
        foreach (UIElement child in _emailStack.Children)
        {
            if (child.GetType() == typeof(EmailView))
            {
                sum += child.DesiredSize.Height;
            }
        }
        double height = _emailStack.ActualHeight - sum;
        if (height < 500)
            height = 300;
        if (height < ActualHeight * 0.7)
            height = ActualHeight * .7;
        if (height > 2000)
            height = 1024;

        EmailView ec = new EmailView(height);
        ec._parentList = this;

        // The compose view goes before the first email view, at the top of the mail list, and the
        // list scrolls up to it. If there are no email views, the Parent check appends it instead.
        for (int i = 0; i < _emailStack.Children.Count; i++)
        {
            if (_emailStack.Children[i].GetType() == typeof(EmailView))
            {
                _emailStack.Children.Insert(i, ec);
                _emailScrollViewer.ScrollToTop();
                break;
            }
        }
        if (ec.Parent == null)
            _emailStack.Children.Add(ec);

        ec._emailTop.SetFrom(Reggy.GetStringValue("compose.default"));

        // ec.Compose runs 500 ms later on the UI thread, passing reply through. Until then the
        // view holds only the default sender.
        Timer timer = new Timer(500);
        timer.Elapsed += async (sender, args) =>
        {
            timer.Stop();
            await Dispatcher.Invoke(async () =>
            {
                ec.Compose(reply);
            });
        };
        timer.Start();
    }

    /// <summary>
    /// Brings the following view into view first, then the target itself after a short delay. If
    /// the target is the last email view, the list scrolls to the bottom.
    /// </summary>
    internal async void _scrollTo(EmailView ec)
    {
        bringnextintoview(ec);

        await Task.Delay(TimeSpan.FromMilliseconds(2));
        if (bringcurrentintoview(ec))
            _emailScrollViewer.ScrollToBottom();
    }

    /// <summary>
    /// Does nothing if target is the last email view or is not in the stack.
    /// </summary>
    private void bringnextintoview(EmailView target)
    {
        bool found = false;
        foreach (var x in _emailStack.Children)
        {
            if (x.GetType() == typeof(EmailView))
            {
                EmailView ec = (EmailView)x;
                if (found)
                {
                    ec._emailTop.BringIntoView();
                    return;
                }
                if (ec.Equals(target))
                {
                    found = true;
                }
            }
        }
    }

    /// <summary>
    /// Returns true when target is the last email view. It also returns true when there are no
    /// email views at all, because both counters are then 0.
    /// </summary>
    private bool bringcurrentintoview(EmailView target)
    {
        int cnt = 0;
        int target_position = 0;
        foreach (var x in _emailStack.Children)
        {
            if (x.GetType() == typeof(EmailView))
            {
                cnt++;
                EmailView ec = (EmailView)x;
                if (ec.Equals(target))
                {
                    ec._emailTop.BringIntoView();
                    target_position = cnt;
                }
            }
        }
        return target_position == cnt;
    }

    private void _scrollTo(double offset)
    {
        _emailScrollViewer.ScrollToVerticalOffset(offset);
    }

    private void AddAddressBook()
    {

    }

    /// <summary>
    /// All four text boxes share one handler, so any edit re-evaluates every criterion. The filter
    /// control gets a back-reference to this list.
    /// </summary>
    private void InitFilter()
    {
        filtercontrol.emaillist = this;
        filtercontrol.days1.Click += DaysClick;
        filtercontrol.fromTextbox.TextChanged += FromTextboxChanged;
        filtercontrol.toTextbox.TextChanged += FromTextboxChanged;
        filtercontrol.subjectTextbox.TextChanged += FromTextboxChanged;
        filtercontrol.bodyTextbox.TextChanged += FromTextboxChanged;
    }

    /// <summary>
    /// Shows a view only if all four fields match. This sets visibility without regard to the inbox
    /// or sent split, or to the date range, so a matching sent mail becomes visible too.
    /// </summary>
    private void FromTextboxChanged(object sender, TextChangedEventArgs e)
    {
        foreach (var x in _emailStack.Children)
        {
            if (x.GetType() == typeof(EmailView))
            {
                EmailView ec = (EmailView)x;
                bool passed = Search(filtercontrol.fromTextbox.Text, ec._pkee.from)
                    && Search(filtercontrol.toTextbox.Text, ec._pkee.to)
                    && Search(filtercontrol.subjectTextbox.Text, ec._pkee.subject)
                    && Search(filtercontrol.bodyTextbox.Text, ec._pkee.html);

                ec.Visibility = passed ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }

    /// <summary>
    /// An empty keyword string matches anything. Otherwise the keywords are split on single spaces
    /// and each must be a case-insensitive substring of body, in any order. Example: "foo bar"
    /// matches "Bar of foo". body must not be null.
    /// </summary>
    private bool Search(string keywords, string body)
    {
        if (keywords.Length == 0)
            return true;
        string[] kws = keywords.ToLower().Split(' ');
        string search = body.ToLower();
        foreach (var kw in kws)
        {
            if (!search.Contains(kw))
                return false;
        }
        return true;
    }

    /// <summary>
    /// With order set, the keywords must appear left to right without overlapping. Example: "a b"
    /// in "b a b" finds a at 2, then searches for b from 3 and finds it at 4, so the result is
    /// true. There is no empty-keyword shortcut, but an empty keyword is contained in any string.
    /// </summary>
    private bool Search(string keywords, string body, bool order)
    {
        string[] kws = keywords.ToLower().Split(' ');
        string search = body.ToLower();
        if (order)
        {
            int startindex = 0;
            foreach (var kw in kws)
            {
                int i0 = search.IndexOf(kw, startindex);
                if (i0 == -1)
                    return false;
                startindex = i0 + kw.Length;
            }
            return true;
        }
        foreach (var kw in kws)
        {
            if (!search.Contains(kw))
                return false;
        }
        return true;
    }

    private void DaysClick(object sender, RoutedEventArgs e)
    {
        // Only a button whose text contains "24" acts. It sets the range from yesterday to today.
        var txt = (sender as Button).Content.ToString();
        if (txt.Contains("24"))
        {
            filtercontrol._dpFrom.SelectedDate = DateTime.Today.AddDays(-1);
            filtercontrol._dpTo.SelectedDate = DateTime.Today;
        }
    }
    private void AddHelp()
    {
    }

    /// <summary>
    /// Adds each row only if its rowid is not already shown, then rebalances widths once for the
    /// whole batch.
    /// </summary>
    private void Update(List<PkeeMail> rows)
    {

        foreach (var dr in rows)
        {
            MaybeAdd2ListControl(dr);
        }

        OptimizeSizes();
    }

    internal bool MaybeAdd2ListControl(PkeeMail mail)
    {
        if (AlreadyInList(mail.rowid))
            return false;
        AddEmail2List(mail);
        return true;
    }

    /// <summary>
    /// Linear scan over the stack, comparing rowids. Views without a mail are ignored.
    /// </summary>
    private bool AlreadyInList(int rowid)
    {
        foreach (var x in _emailStack.Children)
        {
            if (x.GetType() == typeof(EmailView))
            {
                EmailView ec = (EmailView)x;
                if (ec != null && ec._pkee!= null && ec._pkee.rowid == rowid)
                {
                    return true;
                }
            }
        }
        return false;
    }

    internal void RemoveWindow(EmailView ec)
    {
        _emailStack.Children.Remove(ec);
    }

    /// <summary>
    /// Removing a view can change the widest recipient column, so widths are recomputed.
    /// </summary>
    internal void EmailNotSent(EmailView ec)
    {
        _emailStack.Children.Remove(ec);
        OptimizeSizes();
    }

    internal void CloseSetup()
    {
        settingscontrol.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Toggles the panel, scrolling to the top before it is shown.
    /// </summary>
    internal void ShowSetup()
    {
        if (settingscontrol.Visibility == Visibility.Collapsed)
        {
            _emailScrollViewer.ScrollToTop();
            settingscontrol.Visibility = Visibility.Visible;
        }
        else
        {
            settingscontrol.Visibility = Visibility.Collapsed;
        }
    }

    internal void CloseAddressbook()
    {
        addresscontrol.Visibility = Visibility.Collapsed;
        // The panel is hidden before the address book is saved.
        addresscontrol._save();
    }

    internal void ShowHelp()
    {

    }
    internal void ShowAddressbook()
    {
        if (addresscontrol.Visibility == Visibility.Collapsed)
        {
            _emailScrollViewer.ScrollToTop();
            addresscontrol.Visibility = Visibility.Visible;
        }
        else
        {
            addresscontrol.Visibility = Visibility.Collapsed;
        }
    }

    internal void ShowFilter()
    {
        if (filtercontrol.Visibility == Visibility.Collapsed)
        {
            _emailScrollViewer.ScrollToTop();
            filtercontrol.Visibility = Visibility.Visible;
        }
        else
        {
            filtercontrol.Visibility = Visibility.Collapsed;
        }
    }

    internal void CloseFilter()
    {
        filtercontrol.Visibility = Visibility.Collapsed;
    }

    internal void ShowPasswords()
    { 
    }

    internal void ClosePasswords()
    { 
    }

    /// <summary>
    /// The view is removed first. The database row is then deleted using the current mailbox name
    /// from the main window.
    /// </summary>
    internal void DeleteEmail(EmailView emailControl, PkeeMail mail)
    {
        _emailStack.Children.Remove(emailControl);
        new EmailsTable().Delete(mail.rowid, MainWindow.Instance.mailbox());
    }

    internal void _scroll2Top(EmailView ec)
    {
        _scrollTo(ec);
    }

    internal void _closing()
    {

    }

    /// <summary>
    /// When hiding, the settings control's lost-focus handler is invoked directly with null
    /// arguments. Every email view is then collapsed while settings are open and made visible
    /// otherwise, which discards any mailbox, filter or date visibility.
    /// </summary>
    internal void ShowHideSettings()
    {
        if (settingscontrol.Visibility == Visibility.Visible)
        {
            settingscontrol.Visibility = Visibility.Collapsed;
            settingscontrol.SetupControlLostFocus(null, null);
        }
        else
        {
            settingscontrol.Visibility = Visibility.Visible;
        }

        foreach (UIElement x in _emailStack.Children)
        {
            if (x.GetType() == typeof(EmailView))
            {
                if (settingscontrol.Visibility != Visibility.Visible)
                {
                    x.Visibility = Visibility.Visible;
                }
                else
                {
                    x.Visibility = Visibility.Collapsed;
                }
            }
        }
    }

    internal void ShowSettings()
    {
        settingscontrol.Visibility = Visibility.Visible;
    }

    internal void MakeBigger(EmailView that)
    {
        // Grows the view to 400 above its current rendered height. The height is then fixed, no
        // longer automatic.
        that.Height = that.ActualHeight + 400;
    }

    /// <summary>
    /// All four dates must be non-null; casting a null nullable DateTime throws
    /// InvalidOperationException.
    /// </summary>
    internal void DateRangeChanged(DateTime? oldFrom, DateTime? newFrom, DateTime? oldTo, DateTime? newTo)
    {
        long u_oldFrom = Util.date2Unix((DateTime)oldFrom);
        long u_newFrom = Util.date2Unix((DateTime)newFrom);
        long u_oldTo = Util.date2Unix((DateTime)oldTo);
        long u_newTo = Util.date2Unix((DateTime)newTo);

        // A range that narrows or stays the same only collapses views outside it, since the loaded
        // rows already cover it; it never makes views visible. Example: going from the 1st–10th to
        // the 3rd–8th collapses mails from days 1–2 and 9–10. Any widening, such as the 1st–12th,
        // reloads everything.
        if (u_newFrom >= u_oldFrom && u_newTo <= u_oldTo)
        {
            foreach (var x in _emailStack.Children)
            {
                if (x.GetType() == typeof(EmailView))
                {
                    EmailView ec = (EmailView)x;

                    var u_Date = Util.date2Unix(ec._pkee.date);
                    if (u_Date < u_newFrom || u_Date > u_newTo)
                    {
                        ec.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }
        else
        {
            // The loop runs backwards so removals don't shift the indices still to be visited.
            // Views with a negative rowid stay in the stack.
            for (int i = _emailStack.Children.Count - 1; i >= 0; i--)
            {
                UIElement child = _emailStack.Children[i];
                if (child.GetType() == typeof(EmailView) && (child as EmailView)._pkee.rowid >= 0)
                {
                    _emailStack.Children.Remove(child);
                }
            }

            var accounts = new SettingsTable().Kitties();
            // Sent mails are reloaded collapsed when the main window's mailbox is "Inbox".
            // Received mails then reload in batches.
            LoadSentEmails(accounts, MainWindow.Instance.mailbox() == "Inbox");
            LoadEmailsFromDbAtStartup(accounts);
        }
    }

    internal void DeleteEmail(string email)
    {
        // Removes every view received by the given address, iterating backwards for safe removal.
        for (int i = _emailStack.Children.Count - 1; i >= 0; i--)
        {
            UIElement child = _emailStack.Children[i];
            if (child.GetType() == typeof(EmailView))
            {
                EmailView view = child as EmailView;
                if (view._pkee.received_by == email)
                {
                    _emailStack.Children.Remove(child);
                }
            }
        }
    }

    internal void Switch2Box(string selected)
    {
        // Any box name not containing "inbox", in any letter case, is treated as sent.
        bool sent = !selected.ToLower().Contains("inbox");
        Switch2(sent);
    }

    /// <summary>
    /// Shows only the views whose sent flag equals sent, and collapses all the others.
    /// </summary>
    internal void Switch2(bool sent)
    {
        foreach (var x in _emailStack.Children)
        {
            if (x.GetType() == typeof(EmailView))
            {
                var view = x as EmailView;
                if (view._pkee.sent == sent)
                {
                    view.Visibility = Visibility.Visible;
                }
                else
                {
                    view.Visibility = Visibility.Collapsed;
                }
            }
        }
    }

    internal void AddSent(PkeeMail mail)
    {
        // Dispatcher.Invoke lets callers on background threads add a sent mail. It is added
        // collapsed.
        Dispatcher.Invoke(() =>
        {
            AddEmail2List(mail, true);
        });
    }

    internal void SetFontSize(double fontsize)
    {
        // Exact type checks are used, so only the three listed child types get the new size, and
        // subclasses of them do not.
        foreach (var x in _emailStack.Children)
        {
            if (x.GetType() == typeof(EmailView))
            {
                (x as EmailView).SetFontSize(fontsize);
            }
            else if (x.GetType() == typeof(AddressBookControl))
            {
                (x as AddressBookControl).FontSize = fontsize;
            }
            else if (x.GetType() == typeof(FilterControl))
            {
                (x as FilterControl).FontSize = fontsize;
            }
        }
    }
}
