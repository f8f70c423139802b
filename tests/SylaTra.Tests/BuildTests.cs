/*
 * Tests for Reggy values and window place, a logged error reaching the log file, and Util and
 * Utility helpers: address splitting, address checks, HTML cleaning and number conversions.
 */
using System.IO;
using Xunit;

namespace SylaTra.Tests
{
    public class ReggyTests
    {
        [Fact]
        public void ValuesAndWindowPlaceComeBack()
        {
            Reggy.SetValue("test.text", "hello");
            Reggy.SetValue("test.flag", true);
            Reggy.SetValue("test.size", 13.5);
            // Read back with GetSizeLocation, the pair MainWindow uses for its size and position.
            Reggy.SaveSizeLocation(800, 600, 10, 20);

            Reggy.GetSizeLocation(out int w, out int h, out int x, out int y);
            Assert.Equal("hello", Reggy.GetStringValue("test.text"));
            Assert.True(Reggy.GetBoolValue("test.flag"));
            Assert.Equal(13.5, Reggy.GetDoubleValue("test.size"));
            Assert.Equal((800, 600, 10, 20), (w, h, x, y));
        }

        [Fact]
        public void DeletedValueIsGone()
        {
            Reggy.SetValue("test.gone", "soon");
            Reggy.Delete("test.gone");
            Assert.Null(Reggy.GetStringValue("test.gone"));
        }
    }

    public class LoggerTests
    {
        [Fact]
        public void ErrorLineStandsInTheLogFile()
        {
            Logger.Instance.Error("logger test line");
            string path = Logger.Path();
            // FileShare.ReadWrite lets the file be read while the logger may still hold it open
            // for writing.
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                // The level word precedes the message, with a space before it.
                Assert.Contains(" Error logger test line", reader.ReadToEnd());
            }
        }
    }

    public class UtilTests
    {
        [Fact]
        public void GetNameEmailSplitsNameFromAddress()
        {
            Util.getNameEmail("\"Ann Lee\" <ann@example.com>", out string email, out string name);
            Assert.Equal(("ann@example.com", "Ann Lee"), (email, name));

            Util.getNameEmail("Ann Lee", out email, out name);
            // Without angle brackets the whole text is taken as a name and the address is empty.
            Assert.Equal(("", "Ann Lee"), (email, name));
        }

        [Fact]
        public void IsEmailTellsAddressesFromOtherText()
        {
            Assert.True(Util.IsEmail("ann.lee@mail.example.com"));
            // A domain without a dot is not accepted.
            Assert.False(Util.IsEmail("ann.lee@example"));
        }

        [Fact]
        public void QuickCleanHtmlDropsCommentsAndOpensLinksInANewWindow()
        {
            string html = Util.QuickCleanHtml("<p><!-- note -->Hi <a href=\"x\">x</a></p>");
            Assert.Equal("<p>Hi <a href=\"x\" target=\"_blank\">x</a></p>", html);
            // An unknown tag is removed while the text around it stays.
            Assert.Equal("<p>Hi</p>", Util.QuickCleanHtml("<p>Hi<custom tag=\"1\"></p>"));
        }

        [Fact]
        public void NumbersBeyondIntKeepTheirValue()
        {
            // 1700000000000 is far beyond int's maximum of 2147483647, so equality shows the value
            // is not narrowed to int on the way.
            Assert.Equal(1700000000000.0, Utility.GetDouble(1700000000000L));
            Assert.Equal(1.7e12f, Utility.GetFloat(1700000000000L));
            Assert.Equal(2.5, Utility.GetDouble(2.5f));
            Assert.Equal(2.5f, Utility.GetFloat(2.5f));
        }

        [Fact]
        public void CleanHtmlStrictKeepsOnlyTheBody()
        {
            // The head, script, style, body tags and trailing newline all go; only the body's
            // content remains.
            string html = Util.CleanHtmlStrict("<html><head><title>t</title></head><body class=\"b\"><script>s()</script><style>p{}</style><p>Hi</p>\n</body></html>");
            Assert.Equal("<p>Hi</p>", html);
        }
    }
}
