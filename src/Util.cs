/*
 * Static helpers used across the program, grouped into install-folder lookup, email-header
 * parsing, time formatting, conversion of loosely typed values into strings and numbers,
 * byte-array and gzip handling, file and XML input and output, and string surgery on HTML and chat
 * text. Most methods catch their own exceptions, log them through Logger.Instance, and return
 * null, false, zero or the input unchanged, so callers must check for those values rather than
 * expect an exception. The only shared mutable state is the static writer, which must be opened by
 * StartExportAppend, fed by ExportAppend and released by CloseExporter, in that order. The HTML
 * cleaners are layered: CleanHtmlStrict runs QuickCleanHtml first, which in turn runs
 * RemoveComments, Remove and FixLinks.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace SylaTra 
{
    internal class Util
    {
        /// <summary>
        /// Shared appending writer for the export trio; it stays open between calls, and
        /// CloseExporter closes it but does not set it back to null.
        /// </summary>
        static StreamWriter writer = null;
        static string SylaTraProgramExe = Environment.ProcessPath;


        #region directory methods
        //*****************************************************************************
        // directory operations
        //*****************************************************************************

        internal static string MyFolder()
        {
            // The executable's directory is the fallback base when no shared data folder is found.
            string path = Path.GetDirectoryName(SylaTraProgramExe);
            string appdata = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // The common application data folder wins only when EmailServices.json already exists
            // under its SylaTraAI folder; otherwise the folder beside the executable is used. Both
            // results end in a slash and have backslashes turned into forward slashes, so callers
            // can append file names directly.
            if (File.Exists(appdata + "/SylaTraAI/EmailServices.json"))
                return (appdata + "/SylaTraAI/").Replace("\\", "/");
            else
                return (path + "/SylaTraAI/").Replace("\\", "/");
        }

        internal static bool InDebugMode()
        {
            // Matches "debug" anywhere in the lowercased base directory, but the test is greater
            // than zero, so a match at the very first character would not count.
            return AppContext.BaseDirectory.ToLower().IndexOf("debug") > 0;
        }

        internal static string BrowserFilesFolder()
        {
            // Unlike MyFolder, this always uses the common application data folder, returns no
            // trailing slash, and creates the folder on first use.
            string path = (Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                           "/SylaTraAI/wwwroot/email").Replace("\\", "/");
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            return path;
        }
        #endregion directory methods

        /// <summary>
        /// Splits a header value of the form "Display Name" &lt;box@host&gt; into its parts; with
        /// no angle brackets the whole value is treated as the address and the name stays empty.
        /// </summary>
        internal static void getNameEmail(string source,out string email, out string name)
        {
            // Without an '@' the value is taken as a bare name and the email is left empty.
            if (source.IndexOf('@') < 0)
            {
                //this wasn't an email
                email = string.Empty;
                name = source;
                return;
            }
            else
            {
                name = string.Empty;
                email = source;
            }

            // The name is only taken when '<' appears after position 0; the surrounding double
            // quotes are removed and whitespace trimmed twice so quoted names come out bare.
            int left = source.IndexOf('<');
            if (left > 0)
            {
                name = source.Substring(0, left).Trim().Replace("\"", "").Trim();
            }
            int right = source.IndexOf('>');
            // The non-short-circuit & evaluates all three tests, which is harmless here; the email
            // is replaced only when a '<' precedes a '>'.
            if (left > -1 & right > -1 & left < right)
            {
                email = source.Substring(left + 1, right - left - 1).Trim();
            }
        }

        #region time conversion 
 

        /// <summary>
        /// Reads four bytes big-endian into one 32-bit value packed as year offset (6 bits), month
        /// (4), day (5), hour (5), minute (6) and second (6) from the top down. For a value with
        /// year offset 15, month 3, day 10, hour 8, minute 30 and second 45, the shifts below yield
        /// 2015-03-10 08:30:45.
        /// </summary>
        static DateTime ExtractTimestamp(byte[] data, int location)
        {
            int temp = data[location] * 16777216;
            temp += data[location + 1] * 65536;
            temp += data[location + 2] * 256;
            temp += data[location + 3];

            short year = (short)(2000 + (temp >> 26)); // 6 b at the e
            short month = (short)((temp >> 22) & 0x0000000F); // 4 bits in the middle

            short day = (short)((temp >> 17) & 0x0000001F); // 5 bits in the middle
            short hour = (short)((temp >> 12) & 0x0000001F); // 5 bits in the middle

            short min = (short)((temp >> 6) & 0x0000003F); // 6 bits
            short sec = (short)(temp & 0x0000003F); // 6 bits at the end

            // Each field is clamped separately: a year outside 2009 to 2030 becomes 2000, and any
            // other out-of-range field falls back to its minimum.
            if (year < 2009 || year > 2030)
                year = 2000;
            if (month < 1 || month > 12)
                month = 1;
            if (day < 1 || day > 31)
                day = 1;
            if (hour < 0 || hour > 23)
                hour = 0;
            if (min < 0 || min > 59)
                min = 0;
            if (sec < 0 || sec > 59)
                sec = 0;

            return new DateTime(year, month, day, hour, min, sec);
        }

        static string GetTimestamp(DateTime dt)
        {
            // Always two-digit fields, so 9:05:03 becomes "09:05:03".
            return string.Format("{0:00}:", dt.Hour) +
                   string.Format("{0:00}:", dt.Minute) +
                   string.Format("{0:00}", dt.Second);
        }
        static string GetDateStamp(DateTime dt)
        {
            // The placeholder is argument index zero with no format, so the year is written as
            // plain digits while month and day are zero-padded, giving e.g. "20240307".
            return string.Format("{0000}", dt.Year) +
                   string.Format("{0:00}", dt.Month) +
                   string.Format("{0:00}", dt.Day);
        }
        static string GetTimestamp(int year, int month, int day, int hour, int minute, int second, bool utc)
        {
            // The parts are interpreted as UTC and converted to local time only when utc is false.
            DateTime utctime = new DateTime(year, month, day, hour, minute, second, DateTimeKind.Utc);
            if (!utc)
            {
                DateTime local = utctime.ToLocalTime();
                return GetTimestamp(local);

            }
            return GetTimestamp(utctime);
        }
        static string Format(TimeSpan ts)
        {
            // Only the Hours component is used, so whole days are dropped: a span of one day and
            // two hours prints "02:00:00".
            return string.Format("{0:00}:", ts.Hours) +
                   string.Format("{0:00}:", ts.Minutes) +
                   string.Format("{0:00}", ts.Seconds);
        }

        static string GetTimestamp(bool utc) //true if UTC
        {
            DateTime dt;
            if (utc)
                dt = DateTime.UtcNow;
            else
                dt = DateTime.Now;

            return GetTimestamp(dt);
        }

        static string ConvertTime2Str(DateTime utc, int tzhours, int tzminutes)
        {
            try
            {
                // The offset is added as separate hours and minutes, so a zone such as +5:30 is
                // passed as 5 and 30, and a negative zone needs both parts negative.
                DateTime now = utc.AddHours(tzhours);
                now = now.AddMinutes(tzminutes);
                return now.ToShortDateString() + " " + GetTimestamp(now);
            }
            catch (Exception)
            {
                // Reached when adding the offset moves the value outside the DateTime range; the
                // unshifted time is shown instead, without seconds.
                return utc.ToShortDateString() + " " + utc.ToShortTimeString();
            }
        }

        static DateTime ConvertTime(DateTime utc, int tzhours, int tzminutes)
        {
            try
            {
                DateTime now = utc.AddHours(tzhours);
                now = now.AddMinutes(tzminutes);
                return now;
            }
            catch (Exception)
            {
                // Same fallback as ConvertTime2Str: an out-of-range result returns the input time
                // unchanged.
                return utc;
            }
        }
        #endregion time conversion

        #region conversions
        static string bytesToString(byte[] byteArray)
        {
            return new UTF8Encoding().GetString(byteArray, 0, byteArray.Length);
        }

        static byte[] stringToBytes(string text)
        {
            return new UTF8Encoding().GetBytes(text);
        }

        /// <summary>
        /// Each pair of hex digits becomes one byte, high nibble first; "1F" gives (1 &lt;&lt; 4) +
        /// 15 = 31. The string is expected to have an even length.
        /// </summary>
        static byte[] hexStringToBytes(string text)
        {
            int n = text.Length;
            byte[] bytes = new byte[n / 2];

            for (int i = 0; i < n; i += 2)
            {
                bytes[i / 2] = (byte)((Convert.ToUInt32(text[i] + "", 16) << 4) + Convert.ToUInt32(text[i + 1] + "", 16));
            }
            return bytes;
        }

        /// <summary>
        /// Turns database-style values into text: null and DBNull give an empty string, strings
        /// pass through, byte arrays become uppercase hex, and anything else uses ToString.
        /// </summary>
        internal static string GetString(object thing)
        {
            if (thing == null)
                return string.Empty;
            if (thing.GetType() == typeof(string))
                return (string)thing;
            if (thing.GetType() == typeof(System.DBNull))
                return string.Empty;
            if (thing.GetType() == typeof(byte[]))
            {
                byte[] bb = (byte[])thing;
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < bb.Length; i++)
                {
                    // Bytes below 0x10 get a leading zero so every byte takes exactly two
                    // characters, e.g. {0x0A, 0xFF} gives "0AFF".
                    if (bb[i] < 0x00000010)
                        sb.Append("0" + bb[i].ToString("X"));
                    else
                        sb.Append(bb[i].ToString("X"));
                }
                return sb.ToString();
            }
            return thing.ToString();
        }

        /// <summary>
        /// Numeric values count as true only when they equal 1, so 2 or -1 are false; other types
        /// are true only when their text is "true" in any case, which makes the string "1" false.
        /// </summary>
        internal static bool GetBool(object thing)
        {
            if (thing == null)
                return false;

            if (thing.GetType() == typeof(bool))
                return (bool)thing;

            if (thing.GetType() == typeof(int))
                return GetInt(thing) == 1;

            if (thing.GetType() == typeof(short))
                return GetInt(thing) == 1;

            if (thing.GetType() == typeof(long))
                return (long)thing == 1;

            return thing.ToString().ToLower().Equals("true");
        }

        /// <summary>
        /// Exact runtime type checks are used, so boxed types not listed here, such as decimal or
        /// uint, go through string parsing.
        /// </summary>
        static double GetDouble(object thing)
        {
            if (thing == null)
                return 0.0;
            if (thing.GetType() == typeof(double))
                return (double)thing;
            if (thing.GetType() == typeof(int))
                return (int)thing;
            if (thing.GetType() == typeof(short))
                return (short)thing;
            if (thing.GetType() == typeof(float))
                return (float)thing;
            if (thing.GetType() == typeof(byte))
                return (byte)thing;
            if (thing.GetType() == typeof(long))
                return (long)thing;
            // Parsing uses the current culture, and unparsable text gives 0.0 rather than an
            // error.
            return GetDoubleFromString(thing);
        }

        static float GetFloat(object thing)
        {
            if (thing == null)
                return 0;
            if (thing.GetType() == typeof(Double))
                return (float)(double)thing;
            if (thing.GetType() == typeof(int))
                return (int)thing;
            if (thing.GetType() == typeof(short))
                return (short)thing;
            if (thing.GetType() == typeof(Single))
                return (float)thing;
            if (thing.GetType() == typeof(byte))
                return (byte)thing;
            if (thing.GetType() == typeof(long))
                return (long)thing;
            return (float)GetDoubleFromString(thing);
        }

        /// <summary>
        /// Any parse failure collapses to 0.0, so a caller cannot tell "0" from garbage.
        /// </summary>
        static double GetDoubleFromString(object thing)
        {
            if (thing == null)
                return 0.0;
            try
            {
                return double.Parse(thing.ToString());
            }
            catch (Exception)
            {
                return 0.0;
            }
        }

        /// <summary>
        /// Floating values are cast, which truncates toward zero, so 2.9 gives 2 and -2.9 gives -2;
        /// text that does not parse as an integer, such as "2.5", gives 0.
        /// </summary>
        internal static int GetInt(object thing)
        {
            if (thing == null)
                return 0;
            if (thing.GetType() == typeof(int))
                return (int)thing;
            if (thing.GetType() == typeof(short))
                return (short)thing;
            if (thing.GetType() == typeof(Single))
                return (int)(float)thing;
            if (thing.GetType() == typeof(double))
                return (int)(double)thing;
            if (thing.GetType() == typeof(byte))
                return (byte)thing;
            if (thing.GetType() == typeof(long))
                return (int)(long)thing;
            if (thing.GetType() == typeof(ushort))
                return (ushort)thing;
            try
            {
                if (thing.GetType() == typeof(string))
                    return int.Parse((string)thing);
                return int.Parse(thing.ToString());
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Same pattern as GetInt but widened to long; unsigned types and decimal go through the
        /// string parse branch.
        /// </summary>
        internal static long GetLong(object thing)
        {
            if (thing == null)
                return 0;
            if (thing.GetType() == typeof(int))
                return (int)thing;
            if (thing.GetType() == typeof(long))
                return (long)thing;
            if (thing.GetType() == typeof(short))
                return (short)thing;
            if (thing.GetType() == typeof(Single))
                return (long)(float)thing;
            if (thing.GetType() == typeof(double))
                return (long)(double)thing;
            if (thing.GetType() == typeof(byte))
                return (byte)thing;
            try
            {
                return long.Parse(thing.ToString());
            }
            catch (Exception)
            {
                return 0;
            }
        }

        #endregion conversions

        #region encoding decoding and serialization

        /// <summary>
        /// Produces UTF-16 little-endian bytes of the string; null or empty input returns null
        /// rather than an empty array.
        /// </summary>
        static byte[] SimpleEncrypt(string str)
        {
            if (str == null || str.Length == 0)
                return null;
            return new UnicodeEncoding().GetBytes(str);
        }
        static string SimpleDecrypt(byte[] str)
        {
            if (str != null)
            {
                UnicodeEncoding enc = new UnicodeEncoding();
                // The char buffer is sized from the byte count first so the decoder writes the
                // whole string in one call.
                char[] chars = new char[enc.GetCharCount(str, 0, str.Length)];
                enc.GetDecoder().GetChars(str, 0, str.Length, chars, 0);
                return new string(chars);
            }
            return string.Empty;
        }
        /// <summary>
        /// UTF-16 bytes are gzip-compressed; SimpleDecrypt2 reverses this.
        /// </summary>
        static byte[] SimpleEncrypt2(string str)
        {
            return Compress(SimpleEncrypt(str));
        }
        static string SimpleDecrypt2(byte[] bytes)
        {
            int length;
            // If decompression fails, Decompress returns null with a length of 0, so the loop
            // copies nothing and the result is an empty string.
            byte[] data = Decompress(bytes, out length);
            byte[] right = new byte[length];
            for (int i = 0; i < length; i++)
                right[i] = data[i];
            return SimpleDecrypt(right);
        }
        /// <summary>
        /// When the last space sits at index 100 or later, the text is cut at that space, e.g. a
        /// 150-character string with its last space at 120 keeps 120 characters; otherwise,
        /// including when there is no space, only the final character is dropped.
        /// </summary>
        static string CutOneWord(string text)
        {
            int n = text.LastIndexOf(' ');
            if (n < 100)
                return text.Substring(0, text.Length - 1);
            else
                return text.Substring(0, n);
        }

        static void Save2Disk(string filename, byte[] data)
        {
            try
            {
                // FileMode.Create replaces any existing file; failures are only logged, so callers
                // get no signal.
                using (BinaryWriter writer = new BinaryWriter(new FileStream(filename, FileMode.Create)))
                {
                    writer.Write(data);
                    writer.Close();
                }
            }
            catch (Exception)
            {
                Logger.Instance.Error("Failed to write " + filename);
            }
        }
        /// <summary>
        /// Returns true on success; on any failure it logs and returns false.
        /// </summary>
        static bool Save2Disk(string filename, string data)
        {
            try
            {
                using (FileStream stream = new FileStream(filename, FileMode.Create))
                {
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        writer.Write(data);
                        writer.Close();
                        stream.Close();
                    }
                }
                return true;
            }
            catch (Exception)
            {
                Logger.Instance.Error("Failed to write " + filename);
            }
            return false;
        }

        /// <summary>
        /// Opens the shared writer in append mode, creating the file if needed; it must be called
        /// before ExportAppend has any effect.
        /// </summary>
        static bool StartExportAppend(string filename)
        {
            try
            {
                writer = new StreamWriter(new FileStream(filename, FileMode.Append));
                return true;
            }
            catch (Exception)
            {
                Logger.Instance.Error("Failed to write " + filename);
            }
            return false;
        }
        /// <summary>
        /// A null argument writes a line break, anything else is written without one. It returns
        /// true even when no writer is open, in which case nothing is written.
        /// </summary>
        static bool ExportAppend(string data)
        {
            try
            {
                if (writer != null)
                {
                    if (data == null)
                        writer.WriteLine();
                    else
                        writer.Write(data);
                }
                return true;
            }
            catch (Exception)
            {
                Logger.Instance.Error("Failed to write");
            }
            return false;
        }
        static void CloseExporter()
        {
            try
            {
                if (writer != null)
                    writer.Close();
            }
            catch (Exception)
            {
                Logger.Instance.Error("Failed to close");
            }
        }

        /// <summary>
        /// Expects the table keyed by the strings "0", "1", … up to Count-1 and writes the byte
        /// arrays back to back in that key order.
        /// </summary>
        static void Save2Disk(string filename, System.Collections.Hashtable table)
        {
            try
            {
                using (BinaryWriter writer = new BinaryWriter(new FileStream(filename, FileMode.Create)))
                {
                    for (int i = 0; i < table.Count; i++)
                    {
                        byte[] data = (byte[])table[i.ToString() + ""];
                        writer.Write(data);
                    }
                    writer.Close();
                }
            }
            catch (Exception)
            {
                Logger.Instance.Error("Failed to write " + filename);
            }
        }

        /// <summary>
        /// DateTimeOffset uses the value's Kind: UTC values get a zero offset, local and
        /// unspecified values are treated as local time.
        /// </summary>
        internal static long date2Unix(DateTime dt)
        {
            return new DateTimeOffset(dt).ToUnixTimeSeconds();
        }

        internal static DateTime unix2DateTime(long time_t)
        {
            // FromUnixTimeSeconds yields a UTC offset; its DateTime has Unspecified kind, which
            // ToLocalTime treats as UTC, so the result is local time.
            return DateTimeOffset.FromUnixTimeSeconds(time_t).DateTime.ToLocalTime();
        }

        static byte[] Compress(byte[] data)
        {
            try
            {
                MemoryStream outStream = new MemoryStream();
                // leaveOpen is true so the memory stream survives closing the gzip stream; closing
                // is what flushes the gzip footer, so ToArray must come after Close.
                GZipStream zipStream = new GZipStream(outStream, CompressionMode.Compress, true);
                zipStream.Write(data, 0, data.Length);
                zipStream.Close();
                return outStream.ToArray();
            }
            catch (Exception e)
            {
                Logger.Instance.Error("Compress() " + e);
            }
            return null;
        }

        /// <summary>
        /// Copies into a fresh array of the new size, truncating or zero-padding; e.g. three bytes
        /// resized to five gain two trailing zeros.
        /// </summary>
        static byte[] Resize(byte[] bytes, int newSize)
        {
            byte[] right = new byte[newSize];
            for (int i = 0; i < right.Length; i++)
            {
                if (i < bytes.Length)
                    right[i] = bytes[i];
                else
                    right[i] = 0;
            }
            return right;
        }

        static byte[] concat(byte[] one, byte[] two)
        {
            byte[] right = new byte[one.Length + two.Length];
            int n = 0;
            for (int i = 0; i < one.Length; i++)
            {
                right[n] = one[i];
                n++;
            }
            for (int i = 0; i < two.Length; i++)
            {
                right[n] = two[i];
                n++;
            }
            return right;
        }

        /// <summary>
        /// Overwrites in place starting at start and stops silently at the end of the target; null,
        /// empty or negative-start input does nothing.
        /// </summary>
        static void ReplaceBytes(byte[] bytes, int start, byte[] with)
        {
            if (start < 0 || bytes == null || with == null || bytes.Length < 1 || with.Length < 1)
                return;
            for (int i = 0; i < with.Length && (start + i) < bytes.Length; i++)
            {
                bytes[start + i] = with[i];
            }
        }

        /// <summary>
        /// stop is exclusive, so (bytes, 2, 5) returns three bytes; start &gt;= stop returns null
        /// rather than an empty array.
        /// </summary>
        static byte[] GetBytes(byte[] bytes, int start, int stop)
        {
            if (start >= stop)
                return null;
            byte[] right = new byte[stop - start];
            for (int i = 0; i < right.Length; i++)
            {
                right[i] = bytes[i + start];
            }
            return right;
        }

        static byte[] Concat(byte[] one, byte[] two)
        {
            byte[] bytes = new byte[one.Length + two.Length];
            Array.Copy(one, 0, bytes, 0, one.Length);
            Array.Copy(two, 0, bytes, one.Length, two.Length);
            return bytes;
        }

        /// <summary>
        /// An empty or null list gives an empty array; a one-item list returns that same array, and
        /// longer lists reallocate on every step.
        /// </summary>
        static byte[] Concat(System.Collections.ArrayList byteslist)
        {
            if (byteslist == null || byteslist.Count == 0)
                return new byte[0];

            byte[] bytes = (byte[])byteslist[0];
            for (int i = 1; i < byteslist.Count; i++)
                bytes = Concat(bytes, (byte[])byteslist[i]);
            return bytes;
        }

        /// <summary>
        /// Only backslashes count as separators, and a separator at index 0 is ignored;
        /// "C:\a\b.txt" gives "C:\a".
        /// </summary>
        static string GetPath(string path)
        {
            if (path != null && path.LastIndexOf('\\') > 0)
                return path.Substring(0, path.LastIndexOf('\\'));
            return path;
        }
        /// <summary>
        /// Returns the text after the last backslash, so "C:\a\b.txt" gives "b.txt"; forward-slash
        /// paths come back whole.
        /// </summary>
        static string GetName(string path)
        {
            if (path == null || path.Length < 2)
                return path;
            string file = path;
            if (file.LastIndexOf('\\') > 0)
                file = file.Substring(file.LastIndexOf('\\') + 1);
            return file;
        }

        /// <summary>
        /// Strips the folder part for both separator styles, and null or one-character input gives
        /// "unknown".
        /// </summary>
        static string GetShortName(string path)
        {
            if (path == null || path.Length < 2)
                return "unknown";
            string file = path;
            if (file.LastIndexOf('\\') > 0)
                file = file.Substring(file.LastIndexOf('\\') + 1);
            if (file.LastIndexOf('/') > 0)
                file = file.Substring(file.LastIndexOf('/') + 1);
            return file;
        }

        /// <summary>
        /// Decompresses gzip data and decodes it as UTF-8; unlike Decompress it has no try block,
        /// so bad data throws to the caller.
        /// </summary>
        static string UnGZip(byte[] data)
        {
            MemoryStream gzipStream = new MemoryStream(data);
            GZipStream myGZipStream = new GZipStream(gzipStream, CompressionMode.Decompress);

            MemoryStream decompressed = new MemoryStream();

            myGZipStream.CopyTo(decompressed);

            string text = Encoding.UTF8.GetString(decompressed.ToArray());

            myGZipStream.Close();
            gzipStream.Close();

            myGZipStream.Dispose();
            gzipStream.Dispose();
            return text;
        }

        /// <summary>
        /// On any failure it returns null and sets len to 0, which SimpleDecrypt2 relies on.
        /// </summary>
        static byte[] Decompress(byte[] data, out int len)
        {
            try
            {
                MemoryStream gzipStream = new MemoryStream(data);
                GZipStream myGZipStream = new GZipStream(gzipStream, CompressionMode.Decompress);

                MemoryStream decompressed = new MemoryStream();
                myGZipStream.CopyTo(decompressed);
                byte[] decompressedBytes = decompressed.ToArray();

                len = decompressedBytes.Length;

                myGZipStream.Close();
                gzipStream.Close();

                myGZipStream.Dispose();
                gzipStream.Dispose();
                return decompressedBytes;
            }
            catch (Exception)
            {
                len = 0;
                return null;
            }
        }

        #endregion end encoding decoding and serialization

        static void TestCompression()
        {
        }

        /// <summary>
        /// True only for the five listed codes; every other value is false.
        /// </summary>
        private static bool IsPosition(int rc)
        {
            switch (rc)
            {
                case 0x00: return true;
                case 0x34: return true;
                case 0x81: return true;
                case 0x87: return true;
                case 0xE8: return true;
            }
            return false;
        }

        static void OpenFile(string name)
        {
        }
        /// <summary>
        /// A failed launch is reported to the user through MainWindow.Instance rather than logged.
        /// </summary>
        static void StartApp(string app)
        {
            try
            {
                Process.Start(app);
            }
            catch (Exception)
            {
                MainWindow.Instance.TellUser("Failed", "Unable to launch " + app + ", try opening it manually");
            }
        }
        /// <summary>
        /// Pads to three digits and shows 0 as "360": 7 gives "007", 45 gives "045", 270 stays
        /// "270".
        /// </summary>
        static string FormatHeading(int head)
        {
            if (head == 0)
                return "360";
            else if (head < 10)
                return "00" + head.ToString();
            else if (head < 100)
                return "0" + head.ToString();
            else
                return head.ToString();
        }

        /// <summary>
        /// Returns the whole file, or null after logging when it cannot be read.
        /// </summary>
        static string ReadFile(string filepath)
        {
            try
            {
                using (var sr = new StreamReader(filepath))
                {
                    return sr.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error("ReadFile(" + filepath + ") " + e.Message);
            }
            return null;
        }

        static bool FileExists(string filename)
        {
            return File.Exists(filename);
        }

        /// <summary>
        /// Returns null both when the file is missing and when reading or deserializing fails; only
        /// the failure is logged.
        /// </summary>
        static Object ReadXml(string filename, Type type)
        {
            try
            {
                if (File.Exists(filename))
                {
                    XmlSerializer ss = new XmlSerializer(type);
                    FileStream fs = new FileStream(filename, FileMode.Open);
                    Object o = ss.Deserialize(fs);
                    fs.Close();
                    return o;
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error("Failed to read " + filename + "\n" + e.ToString());
            }
            return null;
        }

        /// <summary>
        /// Any failure is swallowed without logging and reported only through the false result.
        /// </summary>
        static bool WriteXml(string filename, Type type, Object o)
        {
            try
            {
                XmlSerializer ss = new XmlSerializer(type);
                TextWriter w = new StreamWriter(filename);
                ss.Serialize(w, o);
                w.Close();
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
        static byte[] ReadBinary(string filename)
        {
            FileStream fs = null;
            BinaryReader r = null;
            try
            {
                FileInfo fi = new FileInfo(filename);
                fs = File.Open(filename, FileMode.Open);
                r = new BinaryReader(fs);
                // The length is read from FileInfo before opening, and the cast to int limits this
                // to files under 2 GB.
                return r.ReadBytes((int)fi.Length);
            }
            catch (Exception e)
            {
                Logger.Instance.Error("Failed to open " + filename + " for reading " + e);
                return null;
            }
            finally
            {
                // Both the stream and the reader are closed whatever happened, including after the
                // early return.
                if (fs != null)
                    fs.Close();
                if (r != null)
                    r.Close();
            }
        }

        static string ReadFileAsString(string filename)
        {
            StreamReader r = null;
            try
            {
                r = File.OpenText(filename);
                string line = null;
                string data = string.Empty;
                // Lines are joined with no separator, so a file holding "abc" and "def" on two
                // lines returns "abcdef".
                while ((line = r.ReadLine()) != null)
                {
                    data += line;
                }
                return data;
            }
            catch (Exception)
            {
                Logger.Instance.Error("Failed to open " + filename + " for reading");
                return null;
            }
            finally
            {
                if (r != null)
                    r.Close();
            }
        }

        /// <summary>
        /// Only checks that a DNS lookup succeeds, not that any connection can be made.
        /// </summary>
        static bool InternetTest()
        {
            try
            {
                Dns.GetHostEntry("www.google.com");
                return true;
            }
            catch
            {
                return false;
            }
        }

        internal static bool IsEmail(object email)
        {
            if (email == null)
                return false;
            string strRegex = @"^([0-9a-zA-Z]([-\.\w]*[0-9a-zA-Z])*@([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,9})$";
            return Regex.IsMatch(email.ToString(), strRegex);
        }

        /// <summary>
        /// Drops everything up to and including the first occurrence of junk, wherever it appears:
        /// Strip("Re: hi", "Re: ") gives "hi". If junk is absent the text is returned unchanged.
        /// </summary>
        internal static string Strip(string data, string junk)
        {
            int ix = data.IndexOf(junk);
            if (ix < 0 || ix == data.Length)
                return data;
            return data.Substring(ix + junk.Length, data.Length - ix - junk.Length);
        }

        /// <summary>
        /// The ASCII round trip replaces each non-ASCII character with '?', so the result has the
        /// same length but only ASCII characters.
        /// </summary>
        string Clean_use_pkee(string mess)
        {
            if (mess == null || mess.Length == 0)
                return mess;
            try
            {
                byte[] encbytes = System.Text.Encoding.ASCII.GetBytes(mess);
                return new string(System.Text.Encoding.ASCII.GetChars(encbytes));
            }
            catch (Exception e)
            {
                Logger.Instance.Error("Mr.Clean(" + mess + ") " + e);
                return mess;
            }
        }

        /// <summary>
        /// The flag actually means "a swap happened"; passes repeat until one full pass makes no
        /// swap. CompareTo is culture-sensitive, so the order follows the current culture rather
        /// than raw character codes.
        /// </summary>
        static void Sort(string[] names)
        {
            //a simple bubble sort
            bool sorted;
            do
            {
                sorted = false;
                for (int i = 0; i < names.Length - 1; i++)
                {
                    if (names[i].CompareTo(names[i + 1]) > 0)
                    {
                        Swap(names, i);
                        sorted = true;
                    }
                }
            } while (sorted);

        }

        static void Swap(string[] names, int i)
        {
            string temp = names[i];
            names[i] = names[i + 1];
            names[i + 1] = temp;
        }

        /// <summary>
        /// Indexed by bit position within a byte, most significant bit first, so MASK[0] and
        /// SHIFT[0] select the top bit.
        /// </summary>
        static int[] MASK = { 0x80, 0x40, 0x20, 0x10, 0x08, 0x04, 0x02, 0x01 };
        static int[] SHIFT = { 7, 6, 5, 4, 3, 2, 1, 0 };
    
        /// <summary>
        /// Reads len bits starting at bit offset bitidx, most significant first, and assembles them
        /// into an integer. For the byte 0xB4 (10110100), offset 1 and length 3 read 0, 1, 1 and
        /// return 3.
        /// </summary>
        static int ExtractBits(byte[] bytes, int bitidx, int len)
        {
            int result = 0;
            for (int i = 0; i < len; i++)
            {
                int idx = bitidx / 8;
                int mask = bitidx % 8;
                int bite = bytes[idx] & MASK[mask];
                int bit = bite >> SHIFT[mask];
                // Shift binds looser than subtraction, so each bit moves left by len - i - 1,
                // placing the first bit read highest.
                result += bit << len - i - 1;
                bitidx++;
            }
            return result;
        }

        /// <summary>
        /// Moves the bytes from start to end-1 to the front of the same buffer; the bytes after end
        /// - start keep their old values. For start 2 and end 5, buffer[0..2] receive buffer[2..4].
        /// </summary>
        static byte[] ShiftBytes(int start, int end, byte[] buffer)
        {
            for (int i = 0; i < end - start; i++)
                buffer[i] = buffer[i + start];

            return buffer;
        }

        internal static string EscapeSingleQuotes(string html)
        {
            // Each single quote becomes \' and existing backslashes are not doubled.
            return html.Replace("'", "\\'");
        }

        internal static string QuickCleanHtml(string html)
        {
            if (html == null)
                return string.Empty;

            // Comments go first so markers inside them are not processed by the later steps.
            html = RemoveComments(html);

            html = Remove(html, "<grammarly-desktop-integration", "</grammarly-desktop-integration>");

            // Removes from each "<custom" to the next ">", i.e. only the opening tag text, leaving
            // any content and closing tag in place.
            html = Remove(html, "<custom", ">");

            // Plain text replacement, so "o:p" is changed wherever it appears, in text as well as
            // tags, and every reference to the fonts host now points at localhost.
            html = html.Replace("o:p", "span");
            html = html.Replace("fonts.googleapis.com", "localhost");
            html = FixLinks(html);

            return html;
        }

        internal static string CleanExcessiveBreaks(string html)
        {
            // Only the exact lowercase form "<br>" is matched, so "<br/>" or "<BR>" runs are left
            // alone.
            string pattern = @"(<br>\s*){2,}";             // Match 2 or more <br> tags possibly separated by whitespace
            string replacement = "<br><br>";               // Replace with exactly 2 <br> tags
            var regex = new System.Text.RegularExpressions.Regex(pattern);
            return regex.Replace(html, replacement);
        }
        internal static string CleanExcessiveNewLines(string text)
        {
            // Because \s also matches newlines, any run of two or more line breaks with spaces
            // between collapses to two, and spaces after the last break are absorbed: "a\n \n\n b"
            // becomes "a\n\nb".
            string pattern = @"(\n\s*){2,}";             // Match 2 or more newlines possibly separated by whitespace
            string replacement = "\n\n";               // Replace with exactly 2 newlines
            var regex = new System.Text.RegularExpressions.Regex(pattern);
            return regex.Replace(text, replacement);
        }
        internal static string CleanHtmlStrict(string html)
        {
            html = QuickCleanHtml(html);

            // When a body exists only its inner content is kept, which already drops the head and
            // doctype; the next steps handle fragments without a body.
            if (html.Contains("<body"))
                html = RemoveBody(html);

            int dt = html.IndexOf("<!DOCTYPE");
            if (dt == -1)
                dt = html.IndexOf("<!doctype");
            if (dt > -1)
            {
                int gt = html.IndexOf(">", dt);
                if (gt > -1)
                    html = html.Substring(gt+1);
            }
            html = RemoveSomeContent(html, "<head", "</head>");
            html = RemoveSomeContent(html, "<script", "</script>");
            html = RemoveSomeContent(html, "<style", "</style>");
       
            // All line breaks are removed last, after the block removals have used the markup.
            return html.Replace("\r\n", "").Replace("\r", "").Replace("\n", "");
        }

        static string RemoveComments(string html)
        {
            int n = html.IndexOf("<!--");
            while (n > -1)
            {
                // The closing marker is searched from the start of the string, so if a "-->"
                // appears before the first "<!--" the loop stops and that comment stays.
                int stop = html.IndexOf("-->");
                if (stop < n)
                    break;
                string left = html.Substring(0, n);
                string right = html.Substring(stop + 3);
                html = left + right;
                n = html.IndexOf("<!--");
            }
            return html;
        }
        static string FixLinks(string html) 
        {
            //get all <a and add target="_blank" if it is missing from the link
            int idx = html.IndexOf("<a");
            while (idx > -1)
            {
                int end = html.IndexOf(">", idx);
                if (end < 0)
                    break;
                // "_blank" is searched from the tag start; if its first occurrence lies beyond the
                // tag's '>', the attribute is inserted just before '>', so <a href="x"> becomes <a
                // href="x" target="_blank">.
                int target = html.IndexOf("_blank", idx);
                if (target < 0 || target > end)
                {
                    string one = html.Substring(0, end);
                    string two = html.Substring(end);
                    html = one + " target=\"_blank\"" + two;
                }
                // The next search starts at the old '>' position, which still lies inside the
                // rewritten tag, so it cannot find the same tag again.
                idx = html.IndexOf("<a", end);
            }
            return html;
        }
        static string RemoveGrammarly(string html) 
        {
            html = Remove(html, "<grammarly-desktop-integration", "</grammarly-desktop-integration>");
            return html;
        }

        static string StripInlineStyles(string html) 
        {
            while (true)
            {
                int style = html.IndexOf(" style=");
                if (style < 0)
                    return html;
                // The search starts eight characters after the match, just past the opening quote
                // of the value, so the closing quote is found even for an empty value.
                int endQuote = html.IndexOf("\"", style + "style=".Length + 2);
                if (endQuote < style)
                    return html;
                // The leading space is kept and everything through the closing quote is dropped,
                // so <p style="color:red"> becomes <p >.
                string cut1 = html.Substring(0, style + 1);
                string cut2 = html.Substring(endQuote + 1);
                html = cut1 + cut2;
            }
        }

        static string RemoveDiacritics(string text)
        {
            // FormD splits accented letters into a base letter plus combining marks, which the
            // loop then drops: "café" becomes "cafe".
            string normalized = text.Normalize(System.Text.NormalizationForm.FormD);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            foreach (char c in normalized)
            {
                if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c) != System.Globalization.UnicodeCategory.NonSpacingMark)
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }
        static string RemoveBody(string doc)
        {
            int left = doc.IndexOf("<body");
            int right = doc.IndexOf("</body>");
            if (left >= 0 && right > left)
            {
                // The content starts after the '>' that closes the opening body tag, so body
                // attributes are discarded along with the tag.
                left = doc.IndexOf('>', left);
                return doc.Substring(left+1,right-left - 1);
            }
            return doc;
        }
        /// <summary>
        /// Repeatedly deletes from the first start marker through the next end marker, both
        /// included, until no complete pair is left.
        /// </summary>
        static string Remove(string content, string start, string end)
        {
            while (true)
            {
                int begin = content.IndexOf(start);
                // Math.Max keeps the search index valid when start is missing; the break below
                // then ends the loop.
                int stop = content.IndexOf(end, Math.Max(begin, 0));
                if (begin < 0 || stop < 0 || begin > stop) break;
                

                string cut1 = content.Substring(0, begin);
                string cut2 = content.Substring(stop + end.Length);
                content = cut1 + cut2;
            }
            return content;
        }

        /// <summary>
        /// Same result as Remove, cutting start marker through end marker inclusive on each pass;
        /// an unmatched start marker stops the loop.
        /// </summary>
        internal static string RemoveSomeContent(string content, string start, string end)
        {
            int ptr;
            while ((ptr = content.IndexOf(start)) >= 0)
            {
                int stop = content.IndexOf(end, ptr);
                if (stop < 0)
                    break;
                stop += end.Length;
                content = content.Remove(ptr, stop - ptr);
            }
            return content;
        }

        /// <summary>
        /// Removes each start-to-end span, both markers included, until no complete pair remains; a
        /// span at position 0 is cut by keeping only the text after it.
        /// </summary>
        string RemoveTag(string content, string start, string end)
        {
            while (true)
            {
                int begin = content.IndexOf(start);
                if (begin < 0)
                    return content;
                int stop = content.IndexOf(end, begin);
                if (stop < 0)
                    return content;

                if (begin == 0)
                {
                    content = content.Substring(stop + end.Length);
                }
                else
                {
                    if (begin < 0 || stop < 0 || begin == stop)
                        return content;
                    string cut1 = content.Substring(0, begin);
                    string cut2 = content.Substring(stop + end.Length);
                    content = cut1 + cut2;
                }
            }
        }

        /// <summary>
        /// Puts the insert right after the opening body tag's '&gt;', or in front of the whole text
        /// when there is no body tag or it is unterminated.
        /// </summary>
        internal static string InsertAtTop(string insert, string html) 
        {
            int left = html.IndexOf("<body");
            if (left< 0)
                return insert + html;
            int right = html.IndexOf(">",left);
            if (right < 0)
                return insert + html;
            string one = html.Substring(0,right+1);
            string two = html.Substring(right+1);
            return one + insert + two;
        }
        internal static string InsertAtBottom(string insert, string html) 
        {
            // Uses the last closing body tag, so the insert lands just before it; without one the
            // insert is appended.
            int right = html.LastIndexOf("</body");
            if (right < 0)
                return html + insert;
            string one = html.Substring(0,right);
            string two = html.Substring(right);
            return one + insert + two;
        }

        /// <summary>
        /// Returns the text between the first '&lt;' and the first '&gt;', e.g. the address part of
        /// Name &lt;box@host&gt;; input without a '&lt;' comes back unchanged.
        /// </summary>
        internal static string Strip(string address)
        {
            if (address == null || address.IndexOf("<")< 0)
                return address;
            int left = address.IndexOf('<');
            int right = address.IndexOf('>');
            if (right > left)
                return address.Substring(left + 1, right - left - 1);
            return address;
        }

        internal static string ReduceBlankLines(string text)
        {
            // Only runs of three or more line breaks are collapsed to two, so a single blank line
            // survives, and the result is trimmed at both ends.
            string pattern = "(\\n\\s*){3,}";
            string replacement = "\n\n";
            text = System.Text.RegularExpressions.Regex.Replace(text, pattern, replacement);
            return text.Trim();
        }

        /// <summary>
        /// Greedy word wrap on single spaces: a new line starts when the current line plus the next
        /// word reaches the width. Every word is followed by a space, so lines keep a trailing
        /// space. With width 10, "aaaa bbbb cc" gives "aaaa bbbb " and "cc ".
        /// </summary>
        internal static string FormatParagraph(string paragraph, int terminalWidth)
        {
            string[] words = paragraph.Split(new[] { ' ' });
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            System.Text.StringBuilder line = new System.Text.StringBuilder();

            foreach (string word in words)
            {
                // A word at least as long as the width, met while the line is still empty, first
                // emits an empty line and then sits on a line of its own.
                if (line.Length + word.Length >= terminalWidth)
                {
                    sb.AppendLine(line.ToString());
                    line.Clear();
                }
                line.Append($"{word} ");
            }

            if (line.Length > 0)
                sb.AppendLine(line.ToString());
            return sb.ToString();
        }

        internal static string CleanText(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            // Turns literal backslash-n and backslash-t sequences into real newline and tab
            // characters before trimming.
            text = text.Replace("\\n", "\n");
            text = text.Replace("\\t", "\t");
            text = text.Trim();
            // Only one double quote is removed from each end, and trimming happens on both sides
            // of that step, so a value with spaces outside its quotes is unwrapped too.
            if (text.StartsWith("\""))
                text = text.Substring(1);
            if (text.EndsWith("\""))
                text = text.Substring(0, text.Length-1);
            text = text.Trim();
            return text;
        }

        internal static string Text2Html(string text)
        {
            // CRLF is replaced first so that each Windows line break yields one <br> rather than
            // two.
            return text.Replace("\r\n", "<br>").Replace("\r", "<br>").Replace("\n", "<br>");
        }

        internal static string CleanChatResponse(string html)
        {
            // Each fence marker is removed only in its exact form; a fence with other text or
            // "\r\n" after the backticks stays in place.
            if (html.StartsWith("```html\n"))
                html = html.Substring(8);
            if (html.StartsWith("```\n"))
                html = html.Substring(4);
            if (html.EndsWith("\n```"))
                html = html.Substring(0, html.Length - 4);

            return html;
        }

        internal static string HHMMSSTimeStamp()
        {
            // Each field reads the clock on its own, unlike GetTimestamp(DateTime), which formats
            // one snapshot.
            return string.Format("{0:00}", DateTime.Now.Hour) + ":" +
                   string.Format("{0:00}", DateTime.Now.Minute) + ":" +
                   string.Format("{0:00}", DateTime.Now.Second);
        }
    }
 
}
