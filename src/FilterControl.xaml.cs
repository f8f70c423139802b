/*
 * Lets the user pick a date range, by default one year back to today, and reports each change to
 * the mail list as old and new bounds; emaillist must be set before a date changes.
 */
using System;
using System.Windows.Controls;

namespace SylaTra
{
    public partial class FilterControl : UserControl
    {
        internal EmailListControl emaillist;

        DateTime _from = DateTime.Today.AddYears(-1);
        DateTime _to = DateTime.Today;

        public FilterControl()
        {
            InitializeComponent();
            _dpFrom.SelectedDate = _from;
            _dpTo.SelectedDate = _to;
            _dpFrom.SelectedDateChanged += DateChanged;
            _dpTo.SelectedDateChanged += DateChanged;
        }

        private void DateChanged(object sender, SelectionChangedEventArgs e)
        {
            // DateRangeChanged casts all four dates: a cleared picker changes nothing
            if (_dpFrom.SelectedDate == null || _dpTo.SelectedDate == null)
                return;

            DateTime from = _dpFrom.SelectedDate.Value;
            DateTime to = _dpTo.SelectedDate.Value;
            // Both To dates are pushed to the last second of their day: 10 March becomes 10 March
            // 23:59:59, while From stays at midnight.
            emaillist.DateRangeChanged(_from, from, _to.AddDays(1).AddSeconds(-1), to.AddDays(1).AddSeconds(-1));
            // Kept after the call so the next change reports these as the old range.
            _from = from;
            _to = to;
        }
    }
}
