/*
 * Keeps each address's password encrypted in two stores: the settings table and the per-user
 * registry key. Save writes the encrypted text to both. Get prefers the table and falls back to
 * the registry; when nothing is found or decryption yields nothing, it logs an error and returns
 * an empty string. Delete clears both stores.
 */
using SylaTra;

namespace SylaTra
{
    internal static class PassMan
    {
        internal static void Save(string address, string password)
        {
            int version = 1;
            Codec cx = new($"SylaTraAI.{address}.{version}");
            string s = cx.Encrypt(password);
            Reggy.SetValue("password." + address, s);

            SettingsTable st = new();

            st.Set("password", address, s);
        }

        internal static string Get(string address)
        {
            int version = 1;
            // Built from the same address and version string as in Save, so the two must change
            // together.
            Codec cx = new($"SylaTraAI.{address}.{version}");

            SettingsTable st = new();
            string s = st.Get("password", address) ?.ToString() ?? "";

            if( s.Length == 0) 
            {
                s = Reggy.GetStringValue("password." + address) ?? "";
            }


            if (s.Length > 0)
            {
                string pass = cx.Decrypt(s) ?? "";
                if(pass.Length > 0) { return pass; }
                else
                { 
                    Logger.Instance.Error("Failed to decrypt password for " + address);    
                }
            }
            else
            {
                Logger.Instance.Error("Failed to find password for " + address);
            }
            return string.Empty;
        }

        internal static void Delete(string email)
        {
            SettingsTable st = new();
            st.Delete(email);
            Reggy.Delete("password." + email);
        }
    }
}
