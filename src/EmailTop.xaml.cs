/*
 * Measures the recipient rows of an email header so callers can size columns to fit, and sets the
 * sender text. Both width queries share NeededWidth.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SylaTra
{
    public partial class EmailTop : UserControl
    {
        public EmailTop()
        {
            InitializeComponent();
        }

        internal double _toWidth()
        {
            return NeededWidth(toStack);
        }

        internal double _ccWidth()
        {
            return NeededWidth(ccStack);
        }

        /// <summary>
        /// Measuring with infinite space makes each child report its full natural width. The widest
        /// child wins, and an empty stack gives 0.
        /// </summary>
        private static double NeededWidth(StackPanel stack)
        {
            double width = 0;
            foreach (UIElement child in stack.Children)
            {
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                width = Math.Max(width, child.DesiredSize.Width);
            }
            return width;
        }

        internal void SetFrom(string address)
        {
            fromText.Text = address;
        }
    }
}
