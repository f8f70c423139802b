using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace SylaTra
{
    internal class EmailServiceParams
    {
        public string imap { get; set; }
        public int imap_port { get; set; }
        public string smtp { get; set; }
        public int smtp_port { get; set; }
    }

    internal static class MaleService
    {
        // EmailServices.json ships in SylaTraAI/ beside the program: { "domain": { "imap": ..., "imap_port": ..., "smtp": ..., "smtp_port": ... } }
        internal static EmailServiceParams Server(string address)
        {
            string domain = address.Substring(address.LastIndexOf('@') + 1).Trim().ToLower();
            try
            {
                string json = File.ReadAllText(Util.MyFolder() + "EmailServices.json");
                var services = JsonSerializer.Deserialize<Dictionary<string, EmailServiceParams>>(json);
                return services.TryGetValue(domain, out EmailServiceParams esp) ? esp : null;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("MaleService.Server(" + address + ") " + ex.Message);
                return null;
            }
        }
    }
}
