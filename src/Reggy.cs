/*
 * Reads and writes application settings under HKCU\Software\SylaTraAI\<user>, where the user is
 * the current login name. Every accessor reopens that key through get(), which creates any missing
 * level and caches the username after the first call. Booleans are stored as "1"/"0" strings,
 * doubles as text, and window bounds as four integers. When a value is absent, numeric reads fall
 * back to 0 and string reads return null.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using static System.Net.Mime.MediaTypeNames;

namespace SylaTra
{
    internal class Setting
    {
        internal string name = string.Empty;
        internal string value = string.Empty;
    }

    public class Reggy
    {
        static string _username;
        static RegistryKey get()
        {
            // Resolved once and reused by every later call.
            if (_username == null) { _username = Username(); }
            return Registry.CurrentUser.CreateSubKey("Software").CreateSubKey("SylaTraAI").CreateSubKey(_username);
        }

        internal static string Username()
        {
            string s = Environment.UserName;
            if (string.IsNullOrEmpty(s))
            {
                // Takes the part after the backslash, so DOMAIN\bob yields bob; with no backslash,
                // s stays empty and "Unknown" is returned.
                string s2 = WindowsIdentity.GetCurrent().Name;
                if (s2.Contains('\\'))
                {
                    string[] bits = s2.Split('\\');
                    s = bits[1];
                }
            }
            if (string.IsNullOrEmpty(s)) { return "Unknown"; }

            return s;
        }

        internal static bool GetBoolValue(string field, bool defaul = false)
        {
            RegistryKey rk = get();
            // An absent value reads as 0, which gives false.
            object o = rk.GetValue(field, 0);
            if (o == null) { return defaul; }
            return int.Parse(o.ToString()) == 1;
        }

        internal static double GetDoubleValue(string field)
        {
            RegistryKey rk = get();
            object o = rk.GetValue(field, 0);
            if (o == null) { return 0; }
            return double.Parse(o.ToString());
        }

        internal static string? GetStringValue(string field)
        {
            RegistryKey rk = get();
            object o = rk.GetValue(field);
            if (o != null) { return o.ToString(); }
            return null;
        }

        internal static void SetValue(string field, string value)
        {
            RegistryKey rk = get();
            rk.SetValue(field, value);
        }

        internal static void SetValue(string field, bool value)
        {
            RegistryKey rk = get();
            rk.SetValue(field, value ? "1" : "0");
        }

        internal static void SetValue(string field, double value)
        {
            RegistryKey rk = get();
            // RegistryKey stores a double as its string form, which GetDoubleValue parses back.
            rk.SetValue(field, value);
        }

        internal static void SaveSizeLocation(int w, int h, int x, int y)
        {
            RegistryKey rk = get();
            rk.SetValue("w", w);
            rk.SetValue("h", h);
            rk.SetValue("x", x);
            rk.SetValue("y", y);
        }

        internal static void GetSizeLocation(out int w, out int h, out int x, out int y)
        {
            RegistryKey rk = get();
            // The casts rely on SaveSizeLocation having stored ints; absent values read as 0.
            w = (int)rk.GetValue("w", 0);
            h = (int)rk.GetValue("h", 0);
            x = (int)rk.GetValue("x", 0);
            y = (int)rk.GetValue("y", 0);
        }

        internal static void Delete(string value)
        {
            RegistryKey rk = get();
            // DeleteValue throws for a value that does not exist, and the exception is swallowed,
            // so deleting an absent value does nothing.
            try { rk.DeleteValue(value); }
            catch (Exception) { }
        }


    }
}
