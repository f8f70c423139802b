using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SylaTra.Tests
{
    internal static class Setup
    {
        // As an installer would: the shipped EmailServices.json goes where Util.MyFolder() looks first,
        // which gives the database and the log one fixed folder; each run starts with a new database.
        [ModuleInitializer]
        internal static void Install()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SylaTraAI");
            Directory.CreateDirectory(folder);
            // Overwriting replaces a copy left by an earlier run.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "SylaTraAI", "EmailServices.json"), Path.Combine(folder, "EmailServices.json"), true);
            // The database is shared by every test class, so each test uses addresses of its own.
            File.Delete(Path.Combine(folder, "SylaTra.db"));
        }
    }
}
