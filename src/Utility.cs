/*
 * Holds shared helpers. Codec encrypts strings with AES under a key made from an ASCII string.
 * Utility converts loosely typed values, such as database fields, to int, string, bool, double and
 * float, and slices, resizes and patches byte arrays. Settings keeps one lazily created instance
 * of mail server fields, and two interfaces declare callbacks for the account control and the main
 * window. Codec.Encrypt turns text into UTF-8 bytes, zero-pads them to a multiple of 16, encrypts
 * each 16-byte block and returns uppercase hex through Utility.GetString. Decrypt reverses this
 * with HexStringToBytes and trims the zero padding.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using MimeKit;
using MimeKit.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.IO;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;




namespace SylaTra
{
    internal class Codec
    {
        /// <summary>
        /// All three are built from one key in Init, so calling Init again switches the key for
        /// every later call.
        /// </summary>
        KeyParameter key_;
        IBufferedCipher encryptCipher_;
        IBufferedCipher decryptCipher_;

        internal Codec(string key)
        {
            Init(key);
        }

        internal string Encrypt(string text)
        {
            return Utility.GetString(Encrypt(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>
        /// Returns null for null, empty or undecodable hex, or when a block cannot be read in full.
        /// Trailing "\0" characters are trimmed because Encrypt padded with zero bytes, so any
        /// trailing NUL characters of the original text are removed as well.
        /// </summary>
        internal string Decrypt(string hex)
        {
            byte[] plainbytes = Decrypt(Utility.HexStringToBytes(hex));
            if (plainbytes == null)
                return null;
            return Encoding.UTF8.GetString(plainbytes).TrimEnd('\0');
        }

        internal void Init(string key)
        {
            Init(StringToBytes(key));
        }

        /// <summary>
        /// Unless the key is 2048 to 2055 bytes long (the only lengths where length / 8 is 256),
        /// Realloc cuts or zero-pads the key to 32 bytes, so AES gets a 256-bit key. The
        /// 5-character key "hello" becomes its 5 ASCII bytes followed by 27 zeros.
        /// </summary>
        private void Init(byte[] keyBytes)
        {
            if (keyBytes.Length / 8 != 256)
            {
                keyBytes = Utility.Realloc(keyBytes, 32);
            }

            key_ = ParameterUtilities.CreateKeyParameter("AES", keyBytes);

            // With NoPadding, each cipher accepts only whole 16-byte blocks, which Resize16
            // guarantees for Encrypt. ECB encrypts each block on its own under the same key.
            encryptCipher_ = CipherUtilities.GetCipher("AES/ECB/NoPadding");
            encryptCipher_.Init(true, key_);

            decryptCipher_ = CipherUtilities.GetCipher("AES/ECB/NoPadding");
            decryptCipher_.Init(false, key_);
        }

        /// <summary>
        /// The .NET ASCII encoder turns characters outside ASCII into "?" bytes.
        /// </summary>
        private static byte[] StringToBytes(string key)
        {
            return System.Text.Encoding.ASCII.GetBytes(key);
        }

        /// <summary>
        /// Pads to a block multiple, then encrypts each 16-byte slice and writes it back in place:
        /// 20 bytes become 32, encrypted as two blocks. When no padding is needed, Resize16 returns
        /// the caller's own array, so that array is overwritten with ciphertext. Empty input comes
        /// back empty.
        /// </summary>
        public byte[] Encrypt(byte[] data)
        {
            byte[] buf = Resize16(data);
            for (int i = 0; i < buf.Length; i += 16)
            {
                byte[] data16 = Utility.GetBytes(buf, i, i + 16);
                data16 = Encrypt16(data16);
                if (data16 == null)
                {
                    return null;
                }
                else
                {
                    Utility.ReplaceBytes(buf, i, data16);
                }
            }
            return buf;
        }

        /// <summary>
        /// Decrypts into a copy, so the caller's array stays unchanged. The length must be a
        /// multiple of 16: GetBytes reads all 16 bytes of the final slice, and a shorter tail reads
        /// past the end and throws.
        /// </summary>
        public byte[] Decrypt(byte[] data)
        {
            if (data == null)
                return null;

            byte[] plainbytes = new byte[data.Length];

            for (int i = 0; i < data.Length; i++)
            {
                plainbytes[i] = data[i];
            }

            for (int i = 0; i < data.Length; i += 16)
            {
                byte[] buf16 = Utility.GetBytes(data, i, i + 16);
                buf16 = Decrypt16(buf16);
                if (buf16 == null)
                {
                    return null;
                }
                else
                {
                    Utility.ReplaceBytes(plainbytes, i, buf16);
                }
            }

            return plainbytes;
        }

        /// <summary>
        /// For 20 bytes, m is 4, so the array grows by 12 to 32 with zeros at the end.
        /// </summary>
        private byte[] Resize16(byte[] data)
        {
            int m = data.Length % 16;
            if (m == 0)
            {
                return data;
            }

            return Utility.Realloc(data, data.Length + (16 - m));
        }

        /// <summary>
        /// Feeds the block through a CipherStream in two halves: byte by byte, then in a single
        /// Write. Close makes the cipher emit its final output into the memory stream, so ToArray
        /// is read only after Close.
        /// </summary>
        private byte[] Encrypt16(byte[] data)
        {
            MemoryStream outputStream = new MemoryStream();
            var wrapStream = new CipherStream(outputStream, null, encryptCipher_);
            for (int i = 0; i != data.Length / 2; i++)
            {
                wrapStream.WriteByte(data[i]);
            }
            wrapStream.Write(data, data.Length / 2, data.Length - data.Length / 2);
            wrapStream.Close();

            return outputStream.ToArray();
        }

        /// <summary>
        /// Reads the first half byte by byte and the rest with ReadBytes. ReadBytes returns fewer
        /// bytes at the end of the stream, and that is treated as a failure that yields null.
        /// </summary>
        private byte[] Decrypt16(byte[] data)
        {
            var cipherStream = new CipherStream(new MemoryStream(data, false), decryptCipher_, null);
            BinaryReader br = new BinaryReader(cipherStream);

            byte[] outputBytes = new byte[data.Length];

            for (int i = 0; i != data.Length / 2; i++)
            {
                outputBytes[i] = br.ReadByte();
            }

            int remaining = outputBytes.Length - data.Length / 2;


            byte[] rr = br.ReadBytes(remaining);
            if (rr.Length < remaining)
            {
                return null;
            }

            rr.CopyTo(outputBytes, data.Length / 2);

            return outputBytes;
        }
    }

    public class Utility
    {
        /// <summary>
        /// Tests write access by creating and deleting a temporary file in the working directory. A
        /// denied access returns false. Any other exception is printed, and since fs stays null,
        /// that also returns false.
        /// </summary>
        public static bool CanWriteToCurrentFolder()
        {
            string path = ".\\tmpfileonly23.tmp";

            FileStream fs = null;

            try
            {
                fs = File.OpenWrite(path);
            }
            catch (UnauthorizedAccessException ex)
            {
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            if (fs == null) return false;
            fs.Close();
            File.Delete(path);

            return true;
        }


        /// <summary>
        /// Replaces any existing target. A missing source does nothing and leaves the old target in
        /// place.
        /// </summary>
        internal static void Backup(string from, string to)
        {
            if (!File.Exists(from)) return;
            if (File.Exists(to)) File.Delete(to);
            File.Copy(from, to);
        }

        /// <summary>
        /// The checks match exact types, so an unlisted boxed type such as decimal or uint falls
        /// through to parsing its ToString. Floats and doubles are truncated toward zero, so 2.9
        /// gives 2. Longs outside the int range wrap in the unchecked cast. Text that fails to
        /// parse, "2.5" included, gives 0.
        /// </summary>
        public static int GetInt(object thing)
        {
            if (thing == null) return 0;

            if (thing.GetType() == typeof(int)) return (int)thing;

            if (thing.GetType() == typeof(short)) return (short)thing;

            if (thing.GetType() == typeof(float)) return (int)(float)thing;

            if (thing.GetType() == typeof(double)) return (int)(double)thing;

            if (thing.GetType() == typeof(byte)) return (byte)thing;

            if (thing.GetType() == typeof(long)) return (int)(long)thing;

            if (thing.GetType() == typeof(ushort)) return (ushort)thing;

            try
            {
                if (thing.GetType() == typeof(string)) return int.Parse((string)thing);
                else return int.Parse(thing.ToString());
            }
            catch (Exception ex)
            {

            }

            return 0;

        }

        /// <summary>
        /// Null and DBNull give an empty string. Byte arrays become uppercase hex with two digits
        /// per byte: {10, 255} gives "0AFF", the form Codec.Encrypt returns and HexStringToBytes
        /// reads back.
        /// </summary>
        public static string GetString(object thing)
        {
            if (thing == null) return string.Empty;

            if (thing.GetType() == typeof(string)) return (string)thing;

            if (thing.GetType() == typeof(DBNull))
            {
                return string.Empty;
            }

            if (thing.GetType() == typeof(byte[]))
            {
                byte[] bytes = (byte[])thing;
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    if (bytes[i] < 16)
                    {
                        sb.Append("0" + bytes[i].ToString("X"));
                    }
                    else
                    {
                        sb.Append(bytes[i].ToString("X"));
                    }
                }
                return sb.ToString();
            }

            return thing.ToString();
        }

        /// <summary>
        /// A non-bool value is true only when its text is "true" in any case, so "1" or "yes" give
        /// false.
        /// </summary>
        public static bool GetBool(object thing)
        {
            if (thing == null) return false;

            if (thing.GetType() == typeof(bool)) return (bool)thing;

            return thing.ToString().ToLower().Equals("true");
        }

        /// <summary>
        /// Other types, such as strings or decimal, go through GetDoubleFromString, so text that
        /// cannot be parsed gives 0 instead of throwing.
        /// </summary>
        internal static double GetDouble(object thing)
        {
            if (thing == null) return 0;

            if (thing.GetType() == typeof(double)) return (double)thing;

            if (thing.GetType() == typeof(int)) return (int)thing;

            if (thing.GetType() == typeof(short)) return (short)thing;

            if (thing.GetType() == typeof(float)) return (float)thing;

            if (thing.GetType() == typeof(byte)) return (byte)thing;

            if (thing.GetType() == typeof(long)) return (long)thing;

            return GetDoubleFromString(thing);
        }

        /// <summary>
        /// Follows the same rules as GetDouble; doubles and longs are narrowed to float and may
        /// lose precision.
        /// </summary>
        internal static float GetFloat(object thing)
        {
            if (thing == null) return 0;

            if (thing.GetType() == typeof(double)) return (float)(double)thing;

            if (thing.GetType() == typeof(int)) return (int)thing;

            if (thing.GetType() == typeof(short)) return (short)thing;

            if (thing.GetType() == typeof(float)) return (float)thing;

            if (thing.GetType() == typeof(byte)) return (byte)thing;

            if (thing.GetType() == typeof(long)) return (long)thing;

            return (float)GetDoubleFromString(thing);
        }

        /// <summary>
        /// double.Parse uses the current culture, so whether "1.5" parses depends on that culture's
        /// decimal separator.
        /// </summary>
        private static double GetDoubleFromString(object thing)
        {
            if (thing == null) return 0;

            try
            {
                return double.Parse(thing.ToString());
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        /// <summary>
        /// Copies with into bytes at start in place and stops at the end of bytes instead of
        /// growing it: 4 bytes at start 14 of a 16-byte array write only 2. A negative start, or a
        /// null or empty array, does nothing.
        /// </summary>
        internal static void ReplaceBytes(byte[] bytes, int start, byte[] with)
        {
            if (start < 0) return;

            if (bytes == null || with == null) return;

            if (bytes.Length < 1 || with.Length < 1) return;

            for (int i = 0; i < with.Length; i++)
            {
                if (start + i >= bytes.Length) break;

                bytes[start + i] = with[i];
            }
        }

        /// <summary>
        /// Returns the slice from start up to but excluding stop, or null when start is not below
        /// stop. There is no bounds check, so a stop past the end throws IndexOutOfRangeException.
        /// </summary>
        public static byte[] GetBytes(byte[] bytes, int start, int stop)
        {
            if (start >= stop) return null;

            byte[] b = new byte[stop - start];
            for (int i = 0; i < b.Length; i++)
            {
                b[i] = bytes[i + start];
            }

            return b;
        }

        /// <summary>
        /// Copies into a new array of newSize, truncating or zero-filling, and leaves the input
        /// unchanged. Five bytes resized to 32 keep those 5 and gain 27 zeros.
        /// </summary>
        public static byte[] Realloc(byte[] bytes, int newSize)
        {
            byte[] b = new byte[newSize];
            for (int i = 0; i < b.Length; i++)
            {
                if (i < bytes.Length)
                {
                    b[i] = bytes[i];
                }
                else
                {
                    b[i] = 0;
                }
            }
            return b;
        }

        /// <summary>
        /// Null or empty text returns null. Text that the BouncyCastle Hex decoder rejects is
        /// logged to the console and also returns null.
        /// </summary>
        public static byte[] HexStringToBytes(string text)
        {
            if (text == null || text.Length == 0) return null;
            try
            {
                return Org.BouncyCastle.Utilities.Encoders.Hex.Decode(text);
            }
            catch (Exception ex)
            {
                Console.WriteLine("HexStringToBytes failed " + ex.Message);
                return null;
            }
        }

       
    }

    /// <summary>
    /// One shared instance, created on the first read of Instance; the private constructor prevents
    /// any other. The string fields start empty.
    /// </summary>
    public class Settings
    {
        public string name = string.Empty;
        public string popserver = string.Empty;
        public string popuser = string.Empty;
        public string poppass = string.Empty;
        public string smtpserver = string.Empty;
        public string smtpuser = string.Empty;
        public string smtppass = string.Empty;
        public DateTime lastCheck_ = new DateTime(2010, 1, 1);
        private static Settings instance_;

        private Settings() { }

        public static void Init()
        {
        }

        private void Write2Disk()
        {
        }

        public static Settings Instance
        {
            get
            {
                if (instance_ == null)
                {
                    instance_ = new Settings();
                }
                return instance_;
            }
        }

        internal void Save()
        {
            object[] values = { name, popserver, popuser, poppass, smtpserver, smtpuser, smtppass };
        }
    }



    /// <summary>
    /// Implemented by the owner of UserAccount controls. UserAccount calls ActionButtonClicked for
    /// the Authorize button and ChangeDefault for the default-sender radio button.
    /// </summary>
    interface AccountActionHandler
    {
        void ActionButtonClicked(UserAccount au, Button button);
        void GoogleArgh(bool isgoogle);
        void ChangeDefault(UserAccount ua, bool ischecked);
    }

    interface MainGui
    {
        void YouGotMail(PkeeMail pkee);
        void Reauth(string address);
    }
}
