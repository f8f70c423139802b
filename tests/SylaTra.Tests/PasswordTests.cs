/*
 * Tests that PassMan stores passwords encrypted in SettingsTable and returns "" for unknown or
 * deleted addresses, and that MaleService.Server gives a listed provider's hosts and ports and
 * null for an unlisted domain.
 */
using Xunit;

namespace SylaTra.Tests
{
    public class PasswordTests
    {
        [Fact]
        public void SavedPasswordComesBackAndIsStoredEncrypted()
        {
            // Non-ASCII and longer than one cipher block, so multi-block and UTF-8 handling are
            // both exercised.
            string password = "s3cret påss longer than one block";
            PassMan.Save("pw@example.com", password);

            string stored = new SettingsTable().Get("password", "pw@example.com").ToString();
            Assert.Equal(password, PassMan.Get("pw@example.com"));
            Assert.DoesNotContain("s3cret", stored);
            // A Codec made from a key string for a different address must not recover the
            // password.
            Assert.NotEqual(password, new Codec("SylaTraAI.other@example.com.1").Decrypt(stored));
        }

        [Fact]
        public void PasswordOfUnknownOrDeletedAddressIsEmpty()
        {
            PassMan.Save("gone@example.com", "password");
            PassMan.Delete("gone@example.com");

            Assert.Equal("", PassMan.Get("gone@example.com"));
            // Deleted and never-saved addresses both give the empty string, not null.
            Assert.Equal("", PassMan.Get("never@example.com"));
        }

        [Fact]
        public void ServerGivesAListedProvidersHostsAndNullForAnUnknownDomain()
        {
            EmailServiceParams esp = MaleService.Server("someone@gmail.com");

            Assert.Equal(("imap.gmail.com", 993, "smtp.gmail.com", 587), (esp.imap, esp.imap_port, esp.smtp, esp.smtp_port));
            // A domain missing from the service list gives null.
            Assert.Null(MaleService.Server("someone@unknown.example"));
        }
    }
}
