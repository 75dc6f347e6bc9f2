namespace Daltetia.Dbug
{
    using System;
    using System.IO;

    /// <summary>
    /// Remembers the account last signed in during a debug session, so that the next debug start
    /// (BootstrapProvider) can restore it. Kept in a one-line file under the user's local
    /// application data; no file reads as no account.
    /// </summary>
    public static class DebugSessionMemento
    {
        private static readonly string FilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "System Engineer",
            "debug.session.memento");

        public static string LastAccountId
        {
            get => File.Exists(FilePath) ? File.ReadAllText(FilePath) : null;

            set
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, value ?? string.Empty);
            }
        }
    }
}
